/*
 * Parses the flat string arguments of each kind of ledger transaction into typed records, and
 * builds for each record the text that its Data method returns. Every TxData constructor walks
 * args with a running cursor c that starts at 1, so element 0 is never read. Fields are consumed
 * strictly in wire order, with each list written as a count followed by that many items.
 * RBlockTransaction hashes the raw transaction text, picks the matching TxData class by TXID and
 * passes it that hash along with the args. The constructors then stamp that hash onto most of the
 * RNFT values they create. RCard, RChoice and RBlockSync are small holders built around RNFT
 * values or block positions.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Miner record. An NFT is always read as six consecutive elements: type, UUID, ID, print, level
/// and artist, parsed in that order.
/// </summary>
[System.Serializable]
public class TxDataMiner : Tx
{
	public List<string> addresses;
    public List<RNFT> nfts;
    public string gameHash;
    /// <summary>
    /// Layout after the skipped element 0 is numA, then numA addresses, then numN, then numN
    /// six-field NFTs, then gameHash. For example {t,"1","K","0","G"} gives one address K, no NFTs
    /// and gameHash G. A short array throws IndexOutOfRangeException, a non-numeric count throws
    /// FormatException from Int32.Parse, and a negative count simply skips its loop.
    /// </summary>
    public TxDataMiner(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            // addresses[0] is only read when at least one NFT is present, so an empty address list
            // fails here and nowhere else in this constructor.
            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            nfts.Add(outNFT);
        }
        gameHash = args[c];
    }
    /// <summary>
    /// Returns an empty string whatever str holds, so a miner record contributes no data text.
    /// </summary>
    public string Data(string str)
    {
        return "";
    }
}
/// <summary>
/// Game result record. Layout after the addresses is gameId, gameHash, winner, the NFT list,
/// signature, a counted list of burn XP values, and choice.
/// </summary>
[System.Serializable]
public class TxDataGame : Tx
{    
	public List<string> addresses;
	public UInt32 gameId;
    public string gameHash;
    public int winner;
    public List<RNFT> nfts;
    public string signature;
    public List<UInt32> burnXPs;
    
    public int choice;
    public TxDataGame(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
		gameId = UInt32.Parse(args[c]); c++;
        gameHash = args[c]; c++;
        winner = Int32.Parse(args[c]); c++;
        // The NFT owner depends on winner: 0 selects addresses[1], and any other value, negatives
        // included, selects addresses[2]. A game therefore needs at least two addresses when
        // winner is 0 and three otherwise. Too few addresses throw ArgumentOutOfRangeException
        // even when there are no NFTs.
        string winnerKey = addresses[0];
        if (winner == 0)
        {
            winnerKey = addresses[1];
        }
        else
        {
            winnerKey = addresses[2];
        }
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, winnerKey);
            nfts.Add(outNFT);
        }
        // The signature sits between the NFT list and the burn XP list, so these reads must stay
        // in exactly this order.
        signature = args[c]; c++;
        int numB = Int32.Parse(args[c]); c++;
        burnXPs = new List<UInt32>();
        for (int i = 0; i < numB; i++)
        {
            UInt32 burnXP = UInt32.Parse(args[c]); c++;
            burnXPs.Add(burnXP);
        }
        // choice is the last element consumed; anything after it in args is ignored.
        choice = Int32.Parse(args[c]);
    }
    /// <summary>
    /// Returns an empty string regardless of str, like the miner record.
    /// </summary>
    public string Data(string str)
    {
        return "";
    }
}
/// <summary>
/// Choice record, tied to one earlier input transaction.
/// </summary>
[System.Serializable]
public class TxDataChoice : Tx
{
    public List<string> addresses;
    public string inputTransaction;
    public int choice;
    public List<RNFT> nfts;
    public UInt32 changeXp;
    public string signature;

    public TxDataChoice(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        // After the addresses come the input transaction, choice, the NFT list, changeXp and then
        // the signature, in that order.
        inputTransaction = args[c]; c++;
        choice = Int32.Parse(args[c]); c++;
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            // The NFTs are owned by the first address, so any NFT in the list requires at least
            // one address.
            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            nfts.Add(outNFT);
        }
        changeXp = UInt32.Parse(args[c]); c++;
        signature = args[c];
    }
    /// <summary>
    /// Concatenates the first address, the input transaction, choice and changeXp as decimal text
    /// with no separators. For example "K", "T", 2 and 10 give "KT210". Other addresses, the NFTs
    /// and the signature do not affect the result.
    /// </summary>
    public string Data(string str)
    {
        return addresses[0] + inputTransaction + choice.ToString() + changeXp.ToString();
    }
}
/// <summary>
/// Pack opening record: the packs consumed, the random values used and the cards produced.
/// </summary>
[System.Serializable]
public class TxDataPackOpen : Tx
{
	public List<string> addresses;
	public List<string> inputs;
    public List<RNFT> packs;
    public List<int> openRands;
    public List<RNFT> cards;
	public string signature;

	public TxDataPackOpen(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        int numI = Int32.Parse(args[c]); c++;
        inputs = new List<string>();
		for (int i = 0; i < numI; i++)
		{
            string inTx = args[c]; c++;
			inputs.Add (inTx);
		}
        // Packs follow the input list and are matched to it by position.
        int numP = Int32.Parse(args[c]); c++;
        packs = new List<RNFT>();
        for (int i = 0; i < numP; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            // Pack i takes its txHash from inputs[i], tying each pack to an input transaction, so
            // numP must not exceed numI or the index throws.
            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, inputs[i], addresses[0]);
            packs.Add(outNFT);
        }
        // Random values are stored exactly as parsed; nothing here checks their count against the
        // packs or cards.
        int numR = Int32.Parse(args[c]); c++;
        openRands = new List<int>();
        for (int i = 0; i < numR; i++)
        {
            int randInt = Int32.Parse(args[c]); c++;
            openRands.Add(randInt);
        }
        int numC = Int32.Parse(args[c]); c++;
        cards = new List<RNFT>();
        for (int i = 0; i < numC; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            // Cards, unlike packs, carry this transaction's own hash.
            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            cards.Add(outNFT);
        }
        signature = args[c];
	}  
	/// <summary>
	/// Returns the first address, every input hash and each pack's RNFT.Data() concatenated in
	/// order. Cards, random values and the signature are left out.
	/// </summary>
	public string Data(string str)
    {
		string allInputs = "";
		for (int i = 0; i < inputs.Count; i++) {
			allInputs += inputs [i];
		}
        string allPackData = "";
        for (int i = 0; i < packs.Count; i++)
        {
            allPackData += packs[i].Data();
        }
        return addresses [0] + allInputs + allPackData;
    }
}
/// <summary>
/// Upgrade record: inputs, resulting NFTs, a list of output strings and an XP change.
/// </summary>
[System.Serializable]
public class TxDataUpgrade : Tx
{
	public List<string> addresses;
	public List<string> inputs;
    public List<RNFT> nfts;
    public List<string> txos;
	public string signature;
	public UInt32 changeXp;
    public TxDataUpgrade(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        int numI = Int32.Parse(args[c]); c++;
        inputs = new List<string>();
		for (int i = 0; i < numI; i++)
		{
			string inTx = args[c]; c++;
			inputs.Add (inTx);
		}
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            nfts.Add(outNFT);
        }
        // txos are kept as raw strings with no parsing.
        int numT = Int32.Parse(args[c]); c++;
        txos = new List<string>();
		for (int i = 0; i < numT; i++) {
			txos.Add (args[c]); c++;
		}
        // The signature comes before changeXp here, the reverse of the order in TxDataChoice.
        signature = args[c]; c++;
        changeXp = UInt32.Parse(args[c]); c++;
	}  
	/// <summary>
	/// Concatenates the first address, the inputs, each NFT's RNFT.Data(), the txos and changeXp,
	/// with no separators between items.
	/// </summary>
	public string Data(string str)
    {
		string allInputs = "";
		for (int i = 0; i < inputs.Count; i++) {
			allInputs += inputs [i];
		}        
        string allNFTs = "";
        for (int i = 0; i < nfts.Count; i++)
        {
            allNFTs += nfts[i].Data();
        }
        string allTXOs = "";
		for (int i = 0; i < txos.Count; i++) {
			allTXOs += txos [i];
		}
        return addresses [0] + allInputs + allNFTs + allTXOs + changeXp.ToString();
    }
}
/// <summary>
/// Send record: addresses, inputs and the NFTs being transferred.
/// </summary>
[System.Serializable]
public class TxDataSend : Tx {
    public List<string> addresses;
    public List<string> inputs;
    public List<RNFT> nfts;

    public string signature;
	
    public TxDataSend(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        int numI = Int32.Parse(args[c]); c++;
        inputs = new List<string>();
		for (int i = 0; i < numI; i++)
		{
			string inTx = args[c]; c++;
			inputs.Add (inTx);
		}
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            // Every sent NFT is recorded with the first address as owner, and this transaction's
            // hash as its txHash.
            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            nfts.Add(outNFT);
        }

        signature = args[c];
	}
	public string Data(string str)
    {
		string allAddrs = "";
		for (int i = 0; i < addresses.Count; i++) {
			allAddrs += addresses [i];
		}
		string allInputs = "";
		for (int i = 0; i < inputs.Count; i++) {
			allInputs += inputs [i];
		}
        string allNFTs = "";
        for (int i = 0; i < nfts.Count; i++)
        {
            allNFTs += nfts[i].Data();
        }

        return allAddrs + allInputs + allNFTs;
    }
}
/// <summary>
/// Offer record. It holds one NFT plus currency amounts and counted output lists.
/// </summary>
[System.Serializable]
public class TxDataOffer : Tx
{
    public List<string> addresses;
    public string inputTransaction;    
	public string signature;
	public UInt32 amount;
	public UInt32 fee;
	public UInt32 change;
	public List<int> outputKeys;
	public List<UInt32> outputAmounts;
    public RNFT nft;
    public string demandUtxo;
    public int demandKey;
	public TxDataOffer(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }

        // Fixed fields follow the addresses: input transaction, signature, amount, fee and change.
        // Next come two separately counted lists of keys and amounts, whose counts need not match.
        inputTransaction = args[c]; c++;
        signature = args[c]; c++;
        amount = UInt32.Parse(args[c]); c++;
        fee = UInt32.Parse(args[c]); c++;
        change = UInt32.Parse(args[c]); c++;
        int numList = Int32.Parse(args[c]); c++;

        outputKeys = new List<int>();
		for (int i = 0; i < numList; i++) {
			int keyInt = Int32.Parse (args [c]); c++;
			outputKeys.Add (keyInt);
		}
        numList = Int32.Parse(args[c]); c++;
        outputAmounts = new List<UInt32>();
        for (int i = 0; i < numList; i++)
        {
            UInt32 amtInt = UInt32.Parse(args[c]); c++;
            outputAmounts.Add(amtInt);
        }
        // The NFT is filled field by field instead of through the six-argument constructor,
        // because demandUtxo and demandKey follow it in args.
        nft = new RNFT();
        nft.type = (RTYPE)Int32.Parse(args[c]); c++;
        nft.UUID = args[c]; c++;
        nft.ID = UInt32.Parse(args[c]); c++;
        nft.print = UInt32.Parse(args[c]); c++;
        nft.level = Int32.Parse(args[c]); c++;
        nft.artist = UInt32.Parse(args[c]); c++;
        demandUtxo = args[c]; c++;
        demandKey = Int32.Parse(args[c]);
        nft.txHash = txHash;
        nft.ownerKey = addresses[0];
        // When demandUtxo is non-empty the owner becomes addresses[demandKey], so demandKey must
        // index into addresses. Otherwise the owner stays addresses[0]. For example addresses
        // {S,B}, demandUtxo "U" and demandKey 1 give owner B.
        if (demandUtxo != "")
        {
            nft.ownerKey = addresses[demandKey];
        }
	}  
	/// <summary>
	/// Concatenates the first address, the input transaction, the NFT's RNFT.Data() and amount.
	/// Fee, change and the output lists are not included.
	/// </summary>
	public string Data(string str)
    {
        return addresses [0] + inputTransaction + nft.Data() + amount.ToString();
    }
}
/// <summary>
/// Demand record. It holds one NFT and several currency inputs, each given as a transaction and an
/// index.
/// </summary>
[System.Serializable]
public class TxDataDemand : Tx
{
    public List<string> addresses;
	public List<string> inputTransactions;
	public List<int> inputIndexes;
    public string signature;
	public UInt32 amount;
	public UInt32 fee;
	public UInt32 change;
	public List<int> outputKeys;
	public List<UInt32> outputAmounts;
    public RNFT nft;
    public string offerUtxo;
    public int offerKey;
    public TxDataDemand(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        int numIn = Int32.Parse(args[c]); c++;
		inputTransactions = new List<string> ();
		inputIndexes = new List<int> ();
		// Each input takes two elements, a hash and then an index, so inputTransactions and
		// inputIndexes always have the same length. Data relies on that when it indexes both lists
		// by i.
		for (int i = 0; i < numIn; i++) {
			inputTransactions.Add (args [c]); c++;
			inputIndexes.Add (Int32.Parse (args [c])); c++;
		}
       
        signature = args[c]; c++;
        amount = UInt32.Parse(args[c]); c++;
        fee = UInt32.Parse(args[c]); c++;
        change = UInt32.Parse(args[c]); c++;
        int numO = Int32.Parse(args[c]); c++;
  
		outputKeys = new List<int> ();
        for (int i = 0; i < numO; i++) {
			int key = Int32.Parse (args [c]); c++;
			outputKeys.Add (key);
		}
        numO = Int32.Parse(args[c]); c++;
        outputAmounts = new List<uint>();
        for (int i = 0; i < numO; i++)
        {
            // This local amount hides the field only inside the loop; the field amount parsed
            // earlier keeps its value.
            uint amount = UInt32.Parse(args[c]); c++;
            outputAmounts.Add(amount);
        }
        nft = new RNFT();
        nft.type = (RTYPE)Int32.Parse(args[c]); c++;
        nft.UUID = args[c]; c++;
        nft.ID = UInt32.Parse(args[c]); c++;
        nft.print = UInt32.Parse(args[c]); c++;
        nft.level = Int32.Parse(args[c]); c++;
        nft.artist = UInt32.Parse(args[c]); c++;
        offerUtxo = args[c]; c++;
        offerKey = Int32.Parse(args[c]);

        // The NFT's txHash stays empty unless offerUtxo is non-empty, in which case it becomes
        // this transaction's hash. The owner is addresses[0] either way.
        nft.txHash = "";
        nft.ownerKey = addresses[0];
        if (offerUtxo != "")
        {
            nft.txHash = txHash;
            nft.ownerKey = addresses[0];
        }
    }
    /// <summary>
    /// Each input is written as hash then index with no separator. For example, first address K,
    /// inputs (H,0) and (J,3), amount 50 and fee 1 give "KH0J3501" followed by the NFT's data.
    /// </summary>
    public string Data(string str)
    {
        string allIns = "";
        for (int i = 0; i < inputTransactions.Count; i++) {
			allIns = allIns + inputTransactions [i] + inputIndexes[i].ToString();
		}
        return addresses [0] + allIns + amount.ToString() + fee.ToString() + nft.Data() ;
    }
}
/// <summary>
/// Cancel record for an earlier transaction named by inputTransaction.
/// </summary>
[System.Serializable]
public class TxDataCancel : Tx
{
    public List<string> addresses;
    public string inputTransaction;
    public string signature;
    public RTYPE type;
	public List<int> outputKeys;
	public List<UInt32> outputAmounts;
    public RNFT nft;
    public TxDataCancel(string tx, string[] args)
    { 
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }

        inputTransaction = args[c]; c++;
        signature = args[c]; c++;
        // This type is read separately from the NFT's own type further on, and it alone decides
        // the form of Data.
        type = (RTYPE)Int32.Parse(args[c]); c++;
        int numList = Int32.Parse(args[c]); c++;
        outputKeys = new List<int>();
        for (int i = 0; i < numList; i++)
        {
            int keyInt = Int32.Parse(args[c]); c++;
            outputKeys.Add(keyInt);
        }
        numList = Int32.Parse(args[c]); c++;
        outputAmounts = new List<UInt32>();
        for (int i = 0; i < numList; i++)
        {
            UInt32 amtInt = UInt32.Parse(args[c]); c++;
            outputAmounts.Add(amtInt);
        }
        nft = new RNFT();
        nft.type = (RTYPE)Int32.Parse(args[c]); c++;
        nft.UUID = args[c]; c++;
        nft.ID = UInt32.Parse(args[c]); c++;
        nft.print = UInt32.Parse(args[c]); c++;
        nft.level = Int32.Parse(args[c]); c++;
        // artist is the final element; unlike offers and demands, no utxo or key fields follow the
        // NFT.
        nft.artist = UInt32.Parse(args[c]);

        nft.txHash = txHash;
        nft.ownerKey = addresses[0];
    }
    /// <summary>
    /// For R_OFFER the caller's str goes between the input transaction and the first address; other
    /// types ignore str. With "T", "X" and "K" that gives "TXK" for an offer and "TK" otherwise.
    /// </summary>
    public string Data(string str)
    {
		if(type == RTYPE.R_OFFER)
		{
			return inputTransaction + str + addresses [0];
		}
		return inputTransaction + addresses [0];
    }
}
/// <summary>
/// Gold transfer record: inputs as hash and index pairs, counted output keys and amounts, then
/// amount and fee.
/// </summary>
[System.Serializable]
public class TxDataGold : Tx
{
    public List<string> addresses;
	public List<string> inputTransactions;
	public List<int> inputIndexes;
    public string signature;
    public List<int> outputKeys;
    public List<UInt32> outputAmounts;
    public UInt32 amount;
    public UInt32 fee;
	public TxDataGold(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        int numIn = Int32.Parse(args[c]); c++;
        inputTransactions = new List<string>();
        inputIndexes = new List<int>();
        for (int i = 0; i < numIn; i++)
        {
            inputTransactions.Add(args[c]); c++;
            inputIndexes.Add(Int32.Parse(args[c])); c++;
        }

        signature = args[c]; c++;
        int numO = Int32.Parse(args[c]); c++;

        outputKeys = new List<int>();
        for (int i = 0; i < numO; i++)
        {
            int key = Int32.Parse(args[c]); c++;
            outputKeys.Add(key);
        }
        numO = Int32.Parse(args[c]); c++;
        outputAmounts = new List<UInt32>();
        for (int i = 0; i < numO; i++)
        {
            UInt32 amtInt = UInt32.Parse(args[c]); c++;
            outputAmounts.Add(amtInt);
        }
        // amount and fee come after the output lists here, unlike offers and demands where they
        // precede them.
        amount = UInt32.Parse(args[c]); c++;
        fee = UInt32.Parse(args[c]);
    }
    public string Data(string str)
    {
        string addrs = "";
        for (int i = 0; i < addresses.Count; i++)
        {
            addrs += addresses[i];
        }
        string allIns = "";
        for (int i = 0; i < inputTransactions.Count; i++)
        {
            allIns = allIns + inputTransactions[i] + inputIndexes[i].ToString();
        }
        // Each output list is prefixed with its count before its items. For example keys {0,1}
        // give "201".
        string strOKeys = outputKeys.Count.ToString();
        for (int i = 0; i < outputKeys.Count; i++)
        {
            strOKeys += outputKeys[i].ToString();
        }
        string strOAmounts = outputAmounts.Count.ToString();
        for (int i = 0; i < outputAmounts.Count; i++)
        {
            strOAmounts += outputAmounts[i].ToString();
        }
        // amount + fee is computed in UInt32. Unless the code is compiled in a checked context, a
        // sum above UInt32.MaxValue wraps around. For example 100 and 5 give "105".
        UInt32 tAmount = amount + fee;
        return addrs + allIns + strOKeys + strOAmounts + tAmount.ToString();
    }
}
/// <summary>
/// Deposit record: addresses, output amounts, a list of signatures, a total and a block ID.
/// </summary>
[System.Serializable]
public class TxDataDeposit : Tx
{
    public List<string> addresses;
    public List<UInt32> outputAmounts;
    public List<string> signatures;
    public UInt32 totalDeposit;
	public UInt32 blockID;
	public TxDataDeposit(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }

        int numO = Int32.Parse(args[c]); c++;
        outputAmounts = new List<uint>();
        for (int i = 0; i < numO; i++)
        {
            outputAmounts.Add(UInt32.Parse(args[c])); c++;
        }
        // Several signatures are read as a counted list here, where other records read a single
        // signature string.
        int numS = Int32.Parse(args[c]); c++;
        signatures = new List<string>();
        for (int i = 0; i < numS; i++)
        {
            signatures.Add(args[c]); c++;
        }
        totalDeposit = UInt32.Parse(args[c]); c++;
        // blockID is the last element consumed.
        blockID = UInt32.Parse(args[c]);
    }
    /// <summary>
    /// Returns an empty string regardless of str.
    /// </summary>
    public string Data(string str)
    {
        return "";
    }
}
/// <summary>
/// Withdraw record, identified by withdrawID and funded by hash and index input pairs.
/// </summary>
[System.Serializable]
public class TxDataWithdraw : Tx
{
    public List<string> addresses;
    public string withdrawID;
    public List<string> inputTransactions;
	public List<int> inputIndexes;
    public UInt32 amount;
    public UInt32 fee;
	public List<int> outputKeys;
	public List<UInt32> outputAmounts;
    public string signature;
    public TxDataWithdraw(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }
        // withdrawID comes directly after the addresses, before the input list.
        withdrawID = args[c]; c++;
        int numIn = Int32.Parse(args[c]); c++;
        inputTransactions = new List<string>();
        inputIndexes = new List<int>();
        for (int i = 0; i < numIn; i++)
        {
            inputTransactions.Add(args[c]); c++;
            inputIndexes.Add(Int32.Parse(args[c])); c++;
        }
        amount = UInt32.Parse(args[c]); c++;
        fee = UInt32.Parse(args[c]); c++;
        int numO = Int32.Parse(args[c]); c++;
        outputKeys = new List<int>();
        for (int i = 0; i < numO; i++)
        {
            int key = Int32.Parse(args[c]); c++;
            outputKeys.Add(key);
        }
        numO = Int32.Parse(args[c]); c++;
        outputAmounts = new List<uint>();
        for (int i = 0; i < numO; i++)
        {
            // This local amount hides the field inside the loop; the field set from args earlier
            // is unaffected.
            UInt32 amount = UInt32.Parse(args[c]); c++;
            outputAmounts.Add(amount);
        }
        signature = args[c];
    }
    /// <summary>
    /// Starts with the input count. For example inputs (H,0) and (J,1), amount 20 and first address
    /// K give "2H0J120K".
    /// </summary>
    public string Data(string str)
    {
        string allIns = inputTransactions.Count.ToString();
        for (int i = 0; i < inputTransactions.Count; i++) {
			allIns = allIns + inputTransactions [i] + inputIndexes[i].ToString();
		}
        return allIns + amount.ToString () + addresses [0];
    }
}
/// <summary>
/// Pack purchase record: currency inputs, the pack NFTs bought, the outputs and the amount paid.
/// </summary>
[System.Serializable]
public class TxDataBuyPack : Tx
{
    public List<string> addresses;
    public List<string> inputTransactions;
    public List<int> inputIndexes;
    public string signature;
    public List<RNFT> nfts;
    public List<int> outputKeys;
    public List<UInt32> outputAmounts;
    public UInt32 amount;
    public TxDataBuyPack(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }

        int numIn = Int32.Parse(args[c]); c++;
        inputTransactions = new List<string>();
        inputIndexes = new List<int>();
        for (int i = 0; i < numIn; i++)
        {
            inputTransactions.Add(args[c]); c++;
            inputIndexes.Add(Int32.Parse(args[c])); c++;
        }

        signature = args[c]; c++;
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            // Bought packs are owned by the first address and carry this transaction's hash.
            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            nfts.Add(outNFT);
        }
        int numO = Int32.Parse(args[c]); c++;
        outputKeys = new List<int>();
        for (int i = 0; i < numO; i++)
        {
            int key = Int32.Parse(args[c]); c++;
            outputKeys.Add(key);
        }
        numO = Int32.Parse(args[c]); c++;
        outputAmounts = new List<uint>();
        for (int i = 0; i < numO; i++)
        {
            UInt32 amount = UInt32.Parse(args[c]); c++;
            outputAmounts.Add(amount);
        }
        // amount is the last element here, after both output lists.
        amount = UInt32.Parse(args[c]);
    }
    /// <summary>
    /// Builds the same shape as the withdraw text: input count, inputs, amount, then the first
    /// address. NFTs and outputs are not included.
    /// </summary>
    public string Data(string str)
    {
        string allIns = inputTransactions.Count.ToString();
        for (int i = 0; i < inputTransactions.Count; i++)
        {
            allIns = allIns + inputTransactions[i] + inputIndexes[i].ToString();
        }
        return allIns + amount.ToString() + addresses[0];
    }
}
/// <summary>
/// Burn record: inputs and NFTs being destroyed, plus an amount of XP.
/// </summary>
[System.Serializable]
public class TxDataBurn : Tx
{
    public List<string> addresses;
    public List<string> inputs;
    public List<RNFT> nfts;
    public UInt32 burnXP;
    public string signature;
	
	public TxDataBurn(string tx, string[] args)
    {
        txHash = tx;
        int c = 0;

        //RTYPE //0
        c++;
        int numA = Int32.Parse(args[c]); c++;
        addresses = new List<string>();
        for (int i = 0; i < numA; i++)
        {
            string addr = args[c]; c++;
            addresses.Add(addr);
        }

        int numI = Int32.Parse(args[c]); c++;
        inputs = new List<string>();
		for (int i = 0; i < numI; i++)
		{
			string inTx = args[c]; c++;
			inputs.Add (inTx);
		}
        int numN = Int32.Parse(args[c]); c++;
        nfts = new List<RNFT>();
        for (int i = 0; i < numN; i++)
        {
            int rtype = Int32.Parse(args[c]); c++;
            string uuid = args[c]; c++;
            UInt32 tid = UInt32.Parse(args[c]); c++;
            UInt32 print = UInt32.Parse(args[c]); c++;
            int lvl = Int32.Parse(args[c]); c++;
            UInt32 artist = UInt32.Parse(args[c]); c++;

            RNFT outNFT = new RNFT((RTYPE)rtype, uuid, tid, print, lvl, artist, txHash, addresses[0]);
            nfts.Add(outNFT);
        }
        burnXP = UInt32.Parse(args[c]); c++;
        // The burned XP is added as an extra R_XP NFT whose UUID is the tx argument and whose ID
        // is burnXP, with print, level and artist all zero. This line reads addresses[0]
        // unconditionally, and nfts ends up with numN + 1 entries.
        RNFT burnXPNFT = new RNFT(RTYPE.R_XP, tx, burnXP, 0, 0, 0, txHash, addresses[0]);
        nfts.Add(burnXPNFT);
        signature = args[c];
	}
	public string Data(string str)
    {
        string allAddrs = "";
        for (int i = 0; i < addresses.Count; i++) {
			allAddrs += addresses [i];
		}

		string allInputs = "";
		for (int i = 0; i < inputs.Count; i++) {
			allInputs += inputs [i];
		}
        string allNFTs = "";
        for (int i = 0; i < nfts.Count; i++)
        {
            allNFTs += nfts[i].Data();
        }
        // The returned text is every address, every input and burnXP as decimal text.
        return allAddrs + allInputs + burnXP.ToString();
    }
}
/// <summary>
/// Block sync position: a block ID, a maximum and the block's text. The empty constructor leaves
/// the numbers at 0 and blockString null.
/// </summary>
public class RBlockSync
{
    public UInt32 blockID;
    public UInt32 blockMax;
	public string blockString;
	public RBlockSync()
	{

	}
}
/// <summary>
/// One transaction inside a block: its kind, time, block height, content hash and the parsed
/// record.
/// </summary>
[System.Serializable]
public class RBlockTransaction
{
	public TXID txId;
	public DateTime timestamp;
	public UInt32 txBlock;
	public string txHash;
    public Tx txData;
    public RBlockTransaction(string origStr, DateTime txtTime, TXID id, UInt32 bh, string [] args)
    {
		txId = id;
		txBlock = bh;
		timestamp = txtTime;
		// The hash comes from the original text, not from args, so identical text always gives an
		// identical hash. That hash is passed into the TxData constructor so the parsed record
		// uses the same value.
		txHash = RCrypto.GenerateHash(origStr);
        // A TXID with no case here leaves txData null, so callers must handle a null record.
        switch (id) {
        case TXID.TX_CHANGESET:
            txData = new TxDataChangeSet (txHash, args);
            break;
        case TXID.TX_GAME:
            txData = new TxDataGame (txHash, args);
            break;
        case TXID.TX_MINER:
            txData = new TxDataMiner (txHash, args);
            break;
        case TXID.TX_PACKOPEN:
            txData = new TxDataPackOpen (txHash, args);
            break;
        case TXID.TX_UPGRADE:
            txData = new TxDataUpgrade (txHash, args);
            break;
        case TXID.TX_SEND:
            txData = new TxDataSend (txHash, args);
            break;
        case TXID.TX_OFFER:
            txData = new TxDataOffer (txHash, args);
            break;
        case TXID.TX_DEMAND:
            txData = new TxDataDemand (txHash, args);
            break;
        case TXID.TX_CANCEL:
            txData = new TxDataCancel (txHash, args);
            break;
        case TXID.TX_GOLD:
            txData = new TxDataGold (txHash, args);
            break;
        case TXID.TX_DEPOSIT:
            txData = new TxDataDeposit (txHash, args);
            break;
        case TXID.TX_WITHDRAW:
            txData = new TxDataWithdraw (txHash, args);
            break;
        case TXID.TX_BUYPACK:
            txData = new TxDataBuyPack (txHash, args);
            break;
        case TXID.TX_BURN:
            txData = new TxDataBurn (txHash, args);
            break;
        case TXID.TX_CHOICE:
            txData = new TxDataChoice (txHash, args);
            break;
        default:
            break;


        }
    }
}
/// <summary>
/// Card holder wrapping an RNFT of type R_CARD.
/// </summary>
[System.Serializable]
public class RCard
{
    public RNFT nft;
    public RCard(UInt32 i, UInt32 p, int l)
    {
        nft = new RNFT();
        nft.type = RTYPE.R_CARD;
        nft.ID = i;
        nft.print = p;
        nft.level = l;
        // The UUID hashes the Print() text, which holds only ID and print, so level never changes
        // it. For example ID 5 and print 2 hash "ID: 5\nPrint: 2". This works because ID and print
        // are set above before Print is called.
        nft.UUID = RCrypto.GenerateHash(Print());
        // A new card starts with an empty txHash and ownerKey.
        nft.txHash = "";
        nft.ownerKey = "";
    }
    public string Print()
    {
        return "ID: " + nft.ID.ToString() + "\nPrint: " + nft.print.ToString();
    }
}

/// <summary>
/// Choice holder: starts with empty nfts and amounts lists, plus the given transaction hash and
/// owner key. Nothing here keeps the two lists the same length.
/// </summary>
[System.Serializable]
public class RChoice
{    
    public List<RNFT> nfts;
    public List<UInt32> amounts;
    public string txHash;
    public string ownerKey;

    public RChoice(string t, string o)
    {
        nfts = new List<RNFT>();
        amounts = new List<UInt32>();
        txHash = t;
        ownerKey = o;
    }
}
