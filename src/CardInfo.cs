/*
 * Holds one card's data as public fields, and Unity can serialize it because of the attribute,
 * with text fields kept beside typed enums and lists for the same card properties. The default
 * constructor gives the fields empty or starting values. The copy constructor builds a copy with
 * its own lists. Contains looks up an ability by scanning the ability list.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]

public class CardInfo
{
    public string source;
    public CardSet sourceSet;
    public uint setCardID;
    public uint maxDeckCards;
    public bool shared;
    public bool tested;
    public int sprite;
    public uint artistID;
    public string artistName;
    public string line;
    public CARDLINE lineType;
    public string category;
    public TYPE categoryID;
    public RARITY rarity;
    public string name;
    public string typeRawStr;
    public List<TYPE> types;
    public List<RESSOURCELIST> cost;
    public int convertedCost;
    public string costRawStr;
    public string costStr;

    public bool hasPower;
    public bool powerWildcard;
    public bool powerPaid;
    public bool powerNegative;
    public int power;
    public string powerRawStr;
    public string powerStr;

    public bool hasHarvest;
    public bool harvestWildcard;
    public List<RESSOURCELIST> harvest;
    public string harvestRawStr;
    public string harvestStr;

    public string targetsStr;
    public List<ABILITYLIST> abilities;
    public string abilitiesRawStr;
    public string keywordsStr;
    public string abilitiesStr;
    public List<RESSOURCELIST> goal;

    /// <summary>
    /// Every list starts as a new empty list rather than null, so Contains and the copy constructor
    /// can read Count or copy the lists of a freshly built card without null checks.
    /// </summary>
    public CardInfo()
    {
        source = "";
        sourceSet = null;
        tested = false;
        setCardID = 0;
        maxDeckCards = 3;
        shared = false;
        sprite = -1;
        artistID = 1;
        artistName = "";
        line = "";
        lineType = CARDLINE.INVALID;
        category = "";
        categoryID = TYPE.None;
        rarity = RARITY.COMMON;
        name = "";
        typeRawStr = "";
        types = new List<TYPE>();
        cost = new List<RESSOURCELIST>();
        convertedCost = 0;
        costRawStr = "";
        costStr = "";
        hasPower = false;
        powerPaid = false;
        powerNegative = false;
        powerWildcard = false;
        power = 0;
        powerStr = "";
        hasHarvest = false;
        harvestWildcard = false;
        harvest = new List<RESSOURCELIST>();
        harvestRawStr = "";
        harvestStr = "";
        targetsStr = "";
        abilities = new List<ABILITYLIST>();
        abilitiesRawStr = "";
        keywordsStr = "";
        abilitiesStr = "";
        goal = new List<RESSOURCELIST>();
    }

    /// <summary>
    /// c must not be null, and its types, cost, harvest, abilities and goal lists must not be null
    /// either, because new List&lt;T&gt;(null) throws ArgumentNullException. Enums, numbers and
    /// flags are copied by value, while strings and sourceSet are copied as references, so both
    /// cards point to the same CardSet object.
    /// </summary>
    public CardInfo(CardInfo c)
    {
        source = c.source;
        sourceSet = c.sourceSet;
        tested = c.tested;
        setCardID = c.setCardID;
        maxDeckCards = c.maxDeckCards;
        shared = c.shared;
        sprite = c.sprite;
        artistID = c.artistID;
        artistName = c.artistName;
        line = c.line;
        lineType = c.lineType;
        category = c.category;
        categoryID = c.categoryID;
        rarity = c.rarity;
        name = c.name;
        typeRawStr = c.typeRawStr;
        // Each list is a new List built from the source's list, so adding or removing entries on
        // the copy leaves the original card's list unchanged, and the reverse is also true.
        types = new List<TYPE>(c.types);
        cost = new List<RESSOURCELIST>(c.cost);
        convertedCost = c.convertedCost;
        costRawStr = c.costRawStr;
        costStr = c.costStr;
        hasPower = c.hasPower;
        powerPaid = c.powerPaid;
        powerNegative = c.powerNegative;
        powerWildcard = c.powerWildcard;
        power = c.power;
        powerRawStr = c.powerRawStr;
        powerStr = c.powerStr;
        hasHarvest = c.hasHarvest;
        harvestWildcard = c.harvestWildcard;
        harvest = new List<RESSOURCELIST>(c.harvest);
        harvestRawStr = c.harvestRawStr;
        harvestStr = c.harvestStr;
        targetsStr = c.targetsStr;
        abilities = new List<ABILITYLIST>(c.abilities);
        abilitiesRawStr = c.abilitiesRawStr;
        keywordsStr = c.keywordsStr;
        abilitiesStr = c.abilitiesStr;
        goal = new List<RESSOURCELIST>(c.goal);
    }

    /// <summary>
    /// Scans abilities in order and returns true at the first entry whose ability equals a. For
    /// example, with abilities holding entries for X and Y, Contains(Y) checks X and then Y and
    /// returns true. An empty list returns false.
    /// </summary>
    public bool Contains(ABILITY a)
    {
        for (int i = 0; i < abilities.Count; i++)
        {
            if (abilities[i].ability == a)
                return true;
        }
        return false;
    }
}
