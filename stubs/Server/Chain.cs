// Stand-in for the game's servers (not the real service): block texts of the chain (protocol.md §2.5), built with the project's RBlock.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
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
        b.blockHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(b.header.Print()))).ToLowerInvariant();
        return b;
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
