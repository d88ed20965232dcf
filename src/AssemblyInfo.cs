using UnityEngine;
using System.Security.Cryptography;
using System;

internal class AssemblyInfo
{
    private static string version;

    public static string Version
    {
        get
        {
            if (version == null)
            {
                version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            if(version == null)
                version = string.Empty;

            return version;
        }
    }
}
