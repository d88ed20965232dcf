using System;

/// <summary>
/// One token of the chain: a card, a pack or an XP amount, with the tx that last moved it and its
/// owner's key.
/// </summary>
[Serializable]
public class RNFT
{
    public RTYPE type;
    public string UUID;
    public uint ID;
    public uint print;
    public int level;
    public uint artist;
    public string txHash;
    public string ownerKey;

    public RNFT()
    {
        type = RTYPE.R_INVALID;
        UUID = "";
        txHash = "";
        ownerKey = "";
    }

    public RNFT(RTYPE t, string uuid, uint id, uint p, int l, uint a, string tx, string owner)
    {
        type = t;
        UUID = uuid;
        ID = id;
        print = p;
        level = l;
        artist = a;
        txHash = tx;
        ownerKey = owner;
    }

    /// <summary>
    /// The six NFT fields of a tx line, comma separated: "type,uuid,id,print,level,artist".
    /// </summary>
    public string Print()
    {
        return ((int)type).ToString() + "," + UUID + "," + ID.ToString() + "," + print.ToString() + "," + level.ToString() + "," + artist.ToString();
    }

    /// <summary>
    /// The same six fields concatenated with no separator, as used in signed texts.
    /// </summary>
    public string Data()
    {
        return ((int)type).ToString() + UUID + ID.ToString() + print.ToString() + level.ToString() + artist.ToString();
    }
}
