using System;

/// <summary>
/// A gold output owned by the player, identified by its tx hash and output index.
/// </summary>
[Serializable]
public class RGold
{
    public uint amount;
    public string txHash;
    public int txIndex;
    public string ownerKey;

    public RGold(uint a, string tx, int index, string owner)
    {
        amount = a;
        txHash = tx;
        txIndex = index;
        ownerKey = owner;
    }
}
