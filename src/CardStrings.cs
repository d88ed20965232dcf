/*
 * Holds the ability table read from a CSV file and the per-card ability entries built from it.
 * CardStrings.ReadStrings fills a dictionary keyed by ABILITY with ABILITYSTRING rows, and
 * Card.ParseCardAbilities asks AbilityFromString about each name, so an ability must be loaded
 * here before any card that uses it is parsed. ABILITYLIST holds one parsed entry with its
 * parameters and display state, and MakeHash gives it an identity string built from the fields
 * that define it.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

[System.Serializable]
public class ABILITYLIST
{
    public ABILITY ability;
    public string abilityStr;
    public string infoStr;
    public int value;
    /// <summary>
    /// Set from IsAbilityIncrementable by the three-argument constructor; keyword text shows the
    /// value when it is true.
    /// </summary>
    public bool incrementable;
    public string valueStr;
    public List<RESSOURCELIST> cost;
    public string costStr;
    public List<RESSOURCELIST> reward1;
    public string reward1Str;
    public List<RESSOURCELIST> reward2;
    public string reward2Str;
    public uint cardRef;
    public string cardRefStr;
    public bool inherit;   //Should I copy properties from the table based on the value of inheritAbility?
    public ABILITY inheritAbility;
    public string inheritAbilityStr;
    public ABILITY addAbility;
    public string addAbilityStr;
    /// <summary>
    /// enabled, visible and temporary decide whether an entry is drawn in Card's text builders, and
    /// in which colour.
    /// </summary>
    public bool enabled;
    public bool visible;
    public bool temporary;
    /// <summary>
    /// Lower-case hex SHA-256 written by MakeHash; empty until that is called.
    /// </summary>
    public string hash;


    public ABILITYLIST()
    {
        ability = ABILITY.INVALID;
        abilityStr = "";
        infoStr = "";
        value = 0;
        incrementable = false;
        valueStr = "";
        cost = new List<RESSOURCELIST>();
        costStr = "";
        reward1 = new List<RESSOURCELIST>();
        reward1Str = "";
        reward2 = new List<RESSOURCELIST>();
        reward2Str = "";
        cardRef = 0;
        cardRefStr = "";
        inherit = false;
        inheritAbility = ABILITY.INVALID;
        inheritAbilityStr = "";
        addAbility = ABILITY.INVALID;
        addAbilityStr = "";
        enabled = true;
        visible = true;
        temporary = false;
        hash = "";
    }

    /// <summary>
    /// Only the eight abilities listed here carry a number that the keyword text shows after their
    /// name.
    /// </summary>
    public static bool IsAbilityIncrementable(ABILITY a)
    {
        switch (a)
        {
            case ABILITY.KA_ARMORY:
            case ABILITY.KA_CREW:
            case ABILITY.KA_INFECT:
            case ABILITY.KA_LOOT:
            case ABILITY.KA_POISON:
            case ABILITY.KA_SHELTER:
            case ABILITY.KA_STORAGE:
            case ABILITY.KA_TOXIC:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike the parameterless constructor, sets incrementable from the ability. All parameters
    /// start empty and are filled afterwards by Card.ParseCardAbilities.
    /// </summary>
    public ABILITYLIST(ABILITY a, string aStr, string iStr)
    {
        ability = a;
        abilityStr = aStr;
        infoStr = iStr;
        value = 0;
        incrementable = IsAbilityIncrementable(a);
        valueStr = "";
        cost = new List<RESSOURCELIST>();
        costStr = "";
        reward1 = new List<RESSOURCELIST>();
        reward1Str = "";
        reward2 = new List<RESSOURCELIST>();
        reward2Str = "";
        cardRef = 0;
        cardRefStr = "";
        inherit = false;
        inheritAbility = ABILITY.INVALID;
        inheritAbilityStr = "";
        addAbility = ABILITY.INVALID;
        addAbilityStr = "";
        enabled = true;
        visible = true;
        temporary = false;
        hash = "";
    }

    /// <summary>
    /// Builds "ability;cost;reward1;reward2;cardRef;inherit;add;" from integer values and hashes
    /// its ASCII bytes with SHA-256. The result is stored and returned as 64 lower-case hex
    /// characters. value, the flags and the raw strings are not part of it, so entries that differ
    /// only in value get the same hash.
    /// </summary>
    public string MakeHash()
    {
        string buf = ((int)ability).ToString() + ";";
        buf += this.ConvertListToString(cost) + ";";
        buf += this.ConvertListToString(reward1) + ";";
        buf += this.ConvertListToString(reward2) + ";";
        buf += cardRef.ToString() + ";";
        buf += ((int)inheritAbility).ToString() + ";";
        buf += ((int)addAbility).ToString() + ";";



        SHA256 SHA256 = SHA256Managed.Create();
        if (buf == "")
        {
            return "0"; //Zero hash
        }
        else
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(buf);
            byte[] hashResult = SHA256.ComputeHash(bytes);

            hash = System.BitConverter.ToString(hashResult, 0).ToLower().Replace("-", string.Empty);
            return hash;
        }
    }

    /// <summary>
    /// Writes each entry as "wildcard multiplier type " with 1 or 0 for the flag and the enum's
    /// integer for the type, so plain GOLD x2 becomes "0 2 " followed by GOLD's number and a space.
    /// </summary>
    public string ConvertListToString(List<RESSOURCELIST> input)
    {

        string output = "";

        for (int i = 0; i < input.Count; i++)        
        {
            output += ((input[i].wildcard==true) ? "1" : "0") + " ";
            output += input[i].multiplier + " ";
            output += ((int)input[i].type) + " ";
        }

        return output;
    }

}

public class CardStrings
{
    /// <summary>
    /// Ability table keyed by ABILITY; only the first row read for each key is kept.
    /// </summary>
    public Dictionary<ABILITY, ABILITYSTRING> str;
    public CardStrings()
    {
        str = new Dictionary<ABILITY, ABILITYSTRING>();
    }

    /// <summary>
    /// Reads rows of at least four columns: name, text, info and an implemented flag of "1",
    /// followed by an optional locked flag, source number, helper and opValue; shorter rows are
    /// skipped. A name that is not an ABILITY member gives INVALID, so the first such row is stored
    /// under INVALID and later ones are dropped. source uses int.Parse and throws on non-numeric
    /// text.
    /// </summary>
    public void ReadStrings(TextAsset csv)
    {
        CSVParserScript r = new CSVParserScript(csv, 0);
        for (int i = 0; i < r.csvData.Count; i++)
        {
            if (r.csvData[i].Count >= 4)
            {
                ABILITY aID = AddAbilityFromString(r.csvData[i][0]); //ADD ability even if not implemented!
                if (!str.ContainsKey(aID))
                {
                    ABILITYSTRING a = new ABILITYSTRING();
                    a.id = (int)aID;
                    a.str = r.csvData[i][0];
                    a.text = r.csvData[i][1];
                    a.info = r.csvData[i][2];
                    a.implemented = (r.csvData[i][3]=="1") ? true : false;
                    a.locked = (r.csvData[i].Count >= 5 && r.csvData[i][4] == "1") ? true : false;
                    if (r.csvData[i].Count >= 6)
                    {
                        a.source = int.Parse(r.csvData[i][5]);
                    }
                    if (r.csvData[i].Count >= 7)
                    {
                        a.helper = r.csvData[i][6];
                    }
                    else
                    {
                        a.helper = "";
                    }
                    if (r.csvData[i].Count >= 8)
                    {
                        a.opValue = r.csvData[i][7];
                    }
                    else
                    {
                        a.opValue = "";
                    }

                    str.Add(aID, a);
                }
            }
        }
    }

    public ABILITY AddAbilityFromString(string a)
    {
        if (System.Enum.TryParse(a, out ABILITY ab))
        {
            return ab;
        }

        return ABILITY.INVALID;
    }

    /// <summary>
    /// Unlike AddAbilityFromString, this also requires the ability to be loaded in str. The enum
    /// match is case-sensitive, and Card upper-cases names before calling it.
    /// </summary>
    public ABILITY AbilityFromString(string a)
    {
        if (System.Enum.TryParse(a, out ABILITY ab))
        {
            if (str.ContainsKey(ab))
            {
                return ab;
            }
            else
            {
                return ABILITY.INVALID;
            }            
        }

        return ABILITY.INVALID;       
    }

    /// <summary>
    /// Both lookups give an empty string for an ability that was not loaded, and the keyword
    /// builder then skips that entry.
    /// </summary>
    public string GetAbilityString(ABILITY a)
    {
        if (str.ContainsKey(a))
        {
            return str[a].text;
        }

        return "";
    }

    public string GetAbilityInfo(ABILITY a)
    {
        if (str.ContainsKey(a))
        {
            return str[a].info;
        }

        return "";
    }

}
