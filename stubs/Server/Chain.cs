// Stand-in for the game's servers (not the real service): block texts of the chain, built with the project's RBlock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static class Chain
{
    /// <summary>A block with no transactions at this height.</summary>
    public static RBlock EmptyBlock(uint height)
    {
        var b = new RBlock(null);
        b.blockHeight = height;
        b.header.versionId = 0;
        b.header.time = DateTime.UtcNow;
        // an empty root would leave "MerkleRoot: " with no word after it
        b.header.merkleRoot = "0";
        b.blockHash = RCrypto.GenerateHash(b.header.GetHash());
        return b;
    }

    /// <summary>The block after prev (null for the first) holding these tx lines, its root and hash made with the project's code.</summary>
    public static RBlock Seal(RBlock prev, List<string> txLines, uint setId)
    {
        var b = new RBlock(prev);
        if (prev == null) { b.blockHeight = 1; }
        b.header.setId = setId;
        foreach (string line in txLines)
        {
            b.tx.Add(new RBlockTransaction(line, DateTime.UtcNow, TXID.TX_INVALID, b.blockHeight, new string[0]));
        }
        b.GenerateMerkleRoot();
        b.blockHash = RCrypto.GenerateHash(b.header.GetHash());
        return b;
    }

    /// <summary>A tx line "&lt;timestamp&gt;,&lt;TXID&gt;,&lt;fields&gt;" stamped now (milliseconds keep equal lines apart).</summary>
    public static string TxLine(TXID id, string fields)
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "," + (int)id + "," + fields;
    }

    /// <summary>The addresses a tx line names (every TXID starts its fields with the count-prefixed list).</summary>
    public static List<string> Addresses(string txLine)
    {
        string[] f = txLine.Split(',');
        var list = new List<string>();
        int n = int.Parse(f[2]);
        for (int i = 0; i < n; i++) { list.Add(f[3 + i]); }
        return list;
    }

    /// <summary>Count-prefixed list "n,a,b,…" ("0" when empty).</summary>
    public static string List<T>(IList<T> items)
    {
        return items.Count == 0 ? "0" : items.Count + "," + string.Join(",", items);
    }

    /// <summary>
    /// The block text CheckpointScript.ReadBlock reads: Block, Height, a header label line, the header
    /// fields, "Transactions: N", then the N transaction lines (no empty line anywhere).
    /// </summary>
    public static string BlockText(RBlock b, List<string> txLines)
    {
        var s = new StringBuilder();
        s.Append("Block: " + b.blockHash + "\n");
        s.Append("Height: " + b.blockHeight + "\n");
        s.Append("Header:\n");
        s.Append(b.header.Print());
        s.Append("Transactions: " + txLines.Count);
        foreach (string line in txLines) { s.Append("\n" + line); }
        return s.ToString();
    }
}
