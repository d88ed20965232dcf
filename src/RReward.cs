using System;

/// <summary>
/// What one rewarded NFT became: the card, pack or XP that type names.
/// </summary>
[Serializable]
public class RReward
{
    public RTYPE type;
    public RCard card;
    public RPack pack;
    public RXp xp;

    public RReward()
    {
        type = RTYPE.R_INVALID;
    }
}
