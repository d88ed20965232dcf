using System;

/// <summary>
/// A pack owned by the player; mirrors RCard.
/// </summary>
[Serializable]
public class RPack
{
    public RNFT nft;

    public RPack(uint i, uint p, int l)
    {
        nft = new RNFT();
        nft.type = RTYPE.R_PACK;
        nft.ID = i;
        nft.print = p;
        nft.level = l;
        nft.UUID = RCrypto.GenerateHash(nft.Print());
        nft.txHash = "";
        nft.ownerKey = "";
    }
}
