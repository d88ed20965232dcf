using System;

/// <summary>
/// A card or pack the player has put on the market; type tells which of card/pack is set.
/// </summary>
[Serializable]
public class ROffer
{
    public uint amount;
    public RTYPE type;
    public RCard card;
    public RPack pack;

    public ROffer(uint a, RCard c)
    {
        amount = a;
        type = RTYPE.R_CARD;
        card = c;
        pack = null;
    }

    public ROffer(uint a, RPack p)
    {
        amount = a;
        type = RTYPE.R_PACK;
        card = null;
        pack = p;
    }
}
