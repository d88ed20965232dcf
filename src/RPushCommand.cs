/*
 * Plain holder that pairs a PUSHTYPE command with string data, a byte array and a second string,
 * all set by the constructor.
 */
using UnityEngine;
using Steamworks;
using System.Security.Cryptography;

public class RPushCommand
{
    public PUSHTYPE cmd;
    public string data;
    public byte[] bytes;
    public string current;

    public RPushCommand(PUSHTYPE c, string d, byte[] b, string m)
    {
        cmd = c;
        data = d;
        bytes = b;
        current = m;        
    }
}
