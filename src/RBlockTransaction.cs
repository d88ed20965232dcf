/*
 * Parses tokenized change-set arguments into a transaction record. args[0] is skipped; then come a
 * count and that many addresses, a count and that many signatures, newSet, blockID, an NFT count,
 * six fields per NFT, and finally wanted. NFTs and wanted are read only when the first address
 * equals the local player's public key; otherwise nfts stays empty and wanted stays 0.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System;

[System.Serializable]
public class Tx
{
	public string       txHash;
}

[System.Serializable]
public class TxDataChangeSet : Tx
{
	public List<string> addresses;
	public List<string> signatures;
	public uint newSet;
	public uint blockID;
	public List<RNFT>   nfts;
	public uint wanted;

	public TxDataChangeSet(string tx, string[] args)
	{
		txHash = tx;

		// phrUsed is the read position in args and advances by one for each token consumed.
		int phrUsed = 0;
		phrUsed++; //set

		int numberOfAddresses = int.Parse(args[phrUsed]);
		phrUsed++; //numberOfAddresses
		addresses = new List<string>();
		for (int i = 0; i < numberOfAddresses; i++)
		{
			string addr = args[phrUsed];
			phrUsed++; //Address
			addresses.Add(addr);
		}

		int numberOfSignatures = int.Parse(args[phrUsed]);
		phrUsed++; //numberOfSignatures
		signatures = new List<string>();
		for (int i = 0; i < numberOfSignatures; i++)
		{
			string sig = args[phrUsed];
			phrUsed++; //Signature
			signatures.Add(sig);
		}

		newSet = uint.Parse(args[phrUsed]);
		phrUsed++; //newSet
		blockID = uint.Parse(args[phrUsed]);
		phrUsed++; //blockID

		nfts = new List<RNFT>();
		wanted = 0;

		GameControllerScript gc = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameControllerScript>();

		if (addresses[0] != gc.checkpoint.playerPublicKey)
		{
			return;
		}
		int numberOfNfts = int.Parse(args[phrUsed]);
		phrUsed++; //numberOfNfts
        for (int i = 0; i < numberOfNfts; i++)
		{
			// Seven tokens must remain: the six fields of one NFT plus the trailing wanted value.
			if(args.Length - phrUsed < 7)
			{
				Debug.Log("Breaking here " + phrUsed.ToString() + " " + args[phrUsed]);
				break; //Workaround for not always succesful spawnset commands
			}

			int type = int.Parse(args[phrUsed]);
			phrUsed++; //TYPE
			string hash = args[phrUsed];
			phrUsed++; //HASH
			uint blockId = uint.Parse(args[phrUsed]);
			phrUsed++;  //BLOCKID
			uint setId = uint.Parse(args[phrUsed]);
			phrUsed++;  //SETID
			int level = int.Parse(args[phrUsed]);
			phrUsed++; //LEVEL
			uint specificNum = uint.Parse(args[phrUsed]);
			phrUsed++;  //Specific Number
			

			RNFT nft = new RNFT((RTYPE)type, hash, blockId, setId, level, specificNum, txHash, addresses[0]);
			nfts.Add(nft);
		}
        // wanted is read from the token right after the last parsed NFT.
        wanted = uint.Parse(args[phrUsed]);
	}

	public string Data(string str)
	{
		return "";
	}
}
