/*
 * Plain data holders: ABILITYSTRING keeps one row of the ability table as CardStrings.ReadStrings
 * fills it, and OPVALUES groups cost, harvest, power and ability scores with a ratio, a rarity, a
 * colour and a type.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

[Serializable]
public class ABILITYSTRING
{
    public int id;
    public string str;
    public string text;
    public string info;
    public bool implemented;
    public bool locked;
    public int source;
    public string helper;
    public string opValue;
    public ABILITYSTRING()
    {
    }
}

public class OPVALUES
{
    public uint id = 0;
    public int costValue = 0;
    public int harvValue = 0;
    public int powrValue = 0;
    public int abilityValue = 0;
    public float cardRatio = 0;
    public RARITY rarity = RARITY.COMMON;
    public RESSOURCE color = RESSOURCE.GOLD;
    public TYPE type = TYPE.None;
}
