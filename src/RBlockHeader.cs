/*
 * Holds the header fields of a block; Print writes each field on its own tab-indented line,
 * includes SetID only when versionId is 1, and GetHash returns that same text.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;


[System.Serializable]
public class RBlockHeader
{
	public uint   versionId;
	public uint setId;
	public DateTime time;
	public string prevBlock;
	public string merkleRoot;

	public string Print()
	{
		string dateTimeStr = time.ToString("yyyy-MM-dd HH:mm:ss");
		if (versionId == 1)
		{
			return "\tVersion: " + versionId.ToString() + "\n"+
        		   "\tSetID: " + setId.ToString() + "\n" +
				   "\tTime: " + dateTimeStr + "\n" +
				   "\tPrevious: " + prevBlock + "\n" +
				   "\tMerkleRoot: " + merkleRoot + "\n";
		}

		return "\tVersion: " + versionId.ToString() + "\n" +
			   "\tTime: " + dateTimeStr + "\n" +
			   "\tPrevious: " + prevBlock + "\n" +
			   "\tMerkleRoot: " + merkleRoot + "\n";
	}

	public string GetHash()
	{
		return Print();
	}
}
