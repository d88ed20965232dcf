/*
 * Holds one block of a hash-linked chain: the constructor takes height and previous hash from the
 * prior block, or height 0 and a constant when there is none, and GenerateMerkleRoot hashes the
 * concatenated transaction hashes in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System;

[System.Serializable]
public class RBlock
{
	public string blockHash;
	public uint   blockHeight;
	public RBlockHeader header;
	public List<RBlockTransaction> tx;

	public RBlock(RBlock prevBlock)
	{
		blockHash   = "";
		if(prevBlock == null)
		{
			blockHeight = 0;
		}
		else
		{
			blockHeight = prevBlock.blockHeight + 1;
		}

		header = new RBlockHeader();
		header.versionId = 1;
		header.setId = 0;
		header.time = DateTime.Now;

		if (prevBlock == null)
		{
			header.prevBlock = "0000000000000000000000000000000000000000000000000000000000000000";
		}
		else
		{
			header.prevBlock = prevBlock.blockHash;
		}

		tx = new List<RBlockTransaction>();
	}

	public void GenerateMerkleRoot()
	{
		// An empty transaction list gives an empty root instead of a hash.
		if (tx.Count == 0)
		{
			header.merkleRoot = "";
			return;
		}

		string txBlock = "";
		for (int t = 0; t < tx.Count; t++)
		{
			txBlock += tx[t].txHash;
		}

		header.merkleRoot = RCrypto.GenerateHash(txBlock);
	}
}
