using System;

/// <summary>
/// An XP output owned by the player.
/// </summary>
[Serializable]
public class RXp
{
    public uint amount;
    public string txHash;
    public string ownerKey;
    public uint blockHeight;

    public RXp(uint a)
    {
        amount = a;
        txHash = "";
        ownerKey = "";
        blockHeight = 0;
    }
}
