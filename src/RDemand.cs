using System;

/// <summary>
/// A bid the player has placed on the market for an NFT.
/// </summary>
[Serializable]
public class RDemand
{
    public uint amount;
    public RNFT nft;

    public RDemand(uint a, RNFT n)
    {
        amount = a;
        nft = n;
    }
}
