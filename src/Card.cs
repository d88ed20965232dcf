/*
 * Turns one row of a card table into a CardInfo and builds the text shown for it. The constructor
 * picks fields out of the row by CARDFIELD index and hands them to ParseCard, which runs one
 * static parser per field. Cost and harvest go through GetRessourceList, which reads codes such as
 * "2%G" into RESSOURCELIST entries. Abilities are looked up in the CardStrings held by the
 * GameControllerScript, so that table must be loaded before any card is parsed. Every text builder
 * ends with ReplaceSymbols, which turns the same % codes into TextMeshPro sprite tags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using System;

/// <summary>
/// Holds the parsed CardInfo; most members are static helpers that work on any CardInfo or resource
/// string.
/// </summary>
public class Card
{
    public uint setCardID;
    public CardInfo cardInfo;

    /// <summary>
    /// Expects the row already split into columns. The numeric columns use Parse, so a non-numeric
    /// id, tested flag, image or max-deck value throws FormatException and no card is built.
    /// </summary>
    public Card(GameControllerScript gcs, CardSet cs, List<string> data)
    {
        string s = data[(int)CARDFIELD.Source];
        uint id = uint.Parse(data[(int)CARDFIELD.CardUniqueID]);
        int tst = int.Parse(data[(int)CARDFIELD.Tested]);
        int img = int.Parse(data[(int)CARDFIELD.Image]);

        string cat = data[(int)CARDFIELD.Category];
        string rar = data[(int)CARDFIELD.Rarity];
        uint max = uint.Parse(data[(int)CARDFIELD.MaxDeck]);

        string nam = data[(int)CARDFIELD.Name];
        string typ = data[(int)CARDFIELD.Types];
        string cos = data[(int)CARDFIELD.Cost];
        string pow = data[(int)CARDFIELD.Power];
        string har = data[(int)CARDFIELD.Harvest];

        // Everything from the Abilities column to the end of the row is joined back with commas,
        // because splitting the row also cut the ability list at its commas; the columns "ONE V:2"
        // and "TWO" give "ONE V:2,TWO".
        string abi = "";
        for (int i = (int)CARDFIELD.Abilities; i < data.Count; i++)
        {
            abi += data[i];
            if (i < data.Count - 1) abi += ",";
        }

        cardInfo = new CardInfo();

        ParseCard(gcs, cardInfo, s, cs, id, img, cat, rar, max, nam, typ, cos, pow, har, abi);
        // Any value other than 1 counts as untested.
        cardInfo.tested = tst == 1 ? true : false;
    }

    /// <summary>
    /// Fills cardInfo in an order the steps depend on. ParseCardIcon reads the categoryID set by
    /// ParseCardCategory, and ParseCardAbilities comes last because the keyword and ability text it
    /// builds quotes cardInfo.name and looks cards up in sourceSet. It can also be called directly
    /// with values that did not come from a table row.
    /// </summary>
    public static void ParseCard(GameControllerScript gcs, CardInfo cardInfo, string source, CardSet sourceSet, uint ID, int imageID, 
                                 string cat, string rar, uint max, string nam, string typ, string cos, string pow, string har, 
                                 string abi)
    {
        cardInfo.source = source;
        cardInfo.sourceSet = sourceSet;

        cardInfo.setCardID = ID;
        cardInfo.sprite = imageID;
        cardInfo.artistID = ID;

        ParseCardCategory(cardInfo, cat);
        ParseCardRarity(cardInfo, rar);
        ParseCardIcon(cardInfo);

        cardInfo.maxDeckCards = max;

        cardInfo.name = nam;
        ParseCardTypes(cardInfo, typ);
        ParseCardCost(cardInfo, cos);
        ParseCardPower(cardInfo, pow);
        ParseCardHarvest(cardInfo, har);

        ParseCardAbilities(gcs, cardInfo, abi);
    }

    /// <summary>
    /// Turns the % codes used in card data into TextMeshPro sprite tags or a line break; "" and "0"
    /// come back unchanged. Two-letter codes are replaced before one-letter ones, because "%M"
    /// would otherwise turn "%MA" into the single sprite followed by a stray "A". Both letter
    /// orders of a pair give the same sprite. Callers must fill their own placeholders first, since
    /// "%ADD" would be read as "%AD" plus "D" and "%NAME" as a line break plus "AME".
    /// </summary>
    public static string ReplaceSymbols(string input)
    {
        string output = input;

        if (output == "" || output == "0") return output;

        output = output.Replace("%MA", "<sprite=6>");
        output = output.Replace("%AM", "<sprite=6>");
        output = output.Replace("%BA", "<sprite=7>");
        output = output.Replace("%AB", "<sprite=7>");
        output = output.Replace("%EA", "<sprite=8>");
        output = output.Replace("%AE", "<sprite=8>");
        output = output.Replace("%DA", "<sprite=9>");
        output = output.Replace("%AD", "<sprite=9>");
        output = output.Replace("%BM", "<sprite=10>");
        output = output.Replace("%MB", "<sprite=10>");
        output = output.Replace("%EM", "<sprite=11>");
        output = output.Replace("%ME", "<sprite=11>");
        output = output.Replace("%DM", "<sprite=12>");
        output = output.Replace("%MD", "<sprite=12>");
        output = output.Replace("%EB", "<sprite=13>");
        output = output.Replace("%BE", "<sprite=13>");
        output = output.Replace("%DB", "<sprite=14>");
        output = output.Replace("%BD", "<sprite=14>");
        output = output.Replace("%DE", "<sprite=15>");
        output = output.Replace("%ED", "<sprite=15>");
        output = output.Replace("%G", "<sprite=0>");
        output = output.Replace("%A", "<sprite=1>");
        output = output.Replace("%M", "<sprite=2>");
        output = output.Replace("%B", "<sprite=3>");
        output = output.Replace("%E", "<sprite=4>");
        output = output.Replace("%D", "<sprite=5>");
        output = output.Replace("%X", "<sprite=16>");

        output = output.Replace("%T", "<sprite=17>");
        output = output.Replace("%H", "<sprite=18>");
        output = output.Replace("%P", "<sprite=19>");

        output = output.Replace("%I", "<sprite=31>");
        output = output.Replace("%O", "   <sprite=32>");

        output = output.Replace("%N", "\n");

        return output;
    }
    /// <summary>
    /// Maps a resource to its % code, using one fixed letter order for dual resources such as
    /// "%MA"; values with no case give an empty string, so they add nothing to a built string.
    /// </summary>
    public static string ConvertTypeToSymbol(RESSOURCE r)
    {
        switch(r)
        {
            case RESSOURCE.GOLD:
                return "%G";
            case RESSOURCE.ABYSS:
                return "%A";
            case RESSOURCE.MACHINES:
                return "%M";
            case RESSOURCE.BLOOD:
                return "%B";
            case RESSOURCE.ENERGY:
                return "%E";
            case RESSOURCE.DREAM:
                return "%D";
            case RESSOURCE.ANY:
                return "%X";
            case RESSOURCE.MACABY:
                return "%MA";
            case RESSOURCE.BLOABY:
                return "%BA";
            case RESSOURCE.ENEABY:
                return "%EA";
            case RESSOURCE.DREABY:
                return "%DA";
            case RESSOURCE.BLOMAC:
                return "%BM";
            case RESSOURCE.ENEMAC:
                return "%EM";
            case RESSOURCE.DREMAC:
                return "%DM";
            case RESSOURCE.ENEBLO:
                return "%EB";
            case RESSOURCE.DREBLO:
                return "%DB";
            case RESSOURCE.DREENE:
                return "%DE";
            case RESSOURCE.TAP:
                return "%T";
            case RESSOURCE.HP:
                return "%H";
            case RESSOURCE.POWER:
                return "%P";
            case RESSOURCE.WORSHIP:
                return "%W";
            default:
                return "";
        }
    }
    /// <summary>
    /// Writes a resource list back as text: each code is preceded by its multiplier when that is
    /// above 1, and entries are separated by a space before ReplaceSymbols runs. GOLD x2 and BLOOD
    /// x1 build "2%G %B" and return "2&lt;sprite=0&gt; &lt;sprite=3&gt;".
    /// </summary>
    public static string GetRessourceString(List<RESSOURCELIST> res)
    {
        string s = "";

        for (int i = 0; i < res.Count; i++)
        {
            RESSOURCELIST rl = res[i];
            string r = ConvertTypeToSymbol(rl.type);

            if (rl.multiplier > 1)
            {
                s += rl.multiplier.ToString() + r;
            }
            else
            {
                s += r;
            }

            if(i < res.Count - 1) s += " ";
        }

        return ReplaceSymbols(s);
    }
    /// <summary>
    /// Reads a cost or harvest string into RESSOURCELIST entries, one % code at a time from the
    /// left. Digits or an X right before a % are read as its multiplier, and X marks the entry as a
    /// wildcard: "2%G" is two gold, "X%B" is one wildcard blood and "2X%B" is two wildcard blood.
    /// "" and "0" give an empty list, and an unknown code becomes GOLD through
    /// ConvertRessourceSymbol.
    /// </summary>
    public static List<RESSOURCELIST> GetRessourceList(string costStr)
    {
        List<RESSOURCELIST> rl = new List<RESSOURCELIST>();

        if (costStr == "" || costStr == "0") return rl;

        while (costStr.Contains("%"))
        {
            int symbol = costStr.IndexOf('%');
            if (symbol != -1)
            {
                bool isWildcard = false;
                int mult = 1;

                if (symbol > 0)
                {
                    string multStr = "";

                    // Only the two characters before the % are looked at, so "12%G" reads 12 while
                    // "123%G" reads 23.
                    if (char.IsDigit(costStr[symbol - 1]) || costStr[symbol - 1] == 'X') multStr = costStr[symbol - 1] + multStr;

                    if (symbol > 1)
                    {
                        if (char.IsDigit(costStr[symbol - 2]) || costStr[symbol - 2] == 'X') multStr = costStr[symbol - 2] + multStr;
                    }

                    if (multStr != "")
                    {
                        if(multStr.Contains("X"))
                        {
                            isWildcard = true;
                            // With an X and no digits, as in "X%G", the multiplier stays 1.
                            multStr = multStr.Replace("X", "");

                            if (multStr == "")
                            {
                                mult = 1;
                            }
                            else
                            {
                                mult = int.Parse(multStr);
                            }
                        }
                        else
                        {
                            isWildcard = false;
                            mult = int.Parse(multStr);
                        }
                    }
                }

                string ress = "";

                if (costStr.Length > symbol + 1)
                {
                    ress += costStr[symbol + 1];

                    // A second letter is taken only to form a pair such as "%MA". X is excluded so
                    // that in "%GX%B" the X stays in front of the next % as its wildcard mark,
                    // which gives plain gold and then wildcard blood.
                    if (symbol + 2 < costStr.Length && char.IsLetter(costStr[symbol + 2]) && costStr[symbol + 2] != 'X')
                    {
                        ress += costStr[symbol + 2];
                    }

                    RESSOURCELIST ress1 = new RESSOURCELIST();
                    ress1.wildcard = isWildcard;
                    ress1.multiplier = mult;
                    // Upper-casing lets lower-case codes such as "%g" match.
                    ress1.type = ConvertRessourceSymbol(ress.ToUpper());

                    bool found = false;
                    for (int j = 0; j < rl.Count; j++)
                    {
                        // A plain entry is added to a plain entry of its type already in the list
                        // ("%G%G" gives one GOLD of 2). Wildcards are always added as their own entry.
                        if (rl[j].type == ress1.type)
                        {
                            if (!ress1.wildcard && !rl[j].wildcard)
                            {
                                found = true;
                                RESSOURCELIST temp = rl[j];
                                temp.multiplier += ress1.multiplier;
                                rl[j] = temp;
                            }
                        }
                    }

                    if (found == false)
                    {
                        rl.Add(ress1);
                    }

                    // Cuts the "%" and its code, so no letter of it is read as the next
                    // multiplier ("%X%G" is any, then plain gold); the loop ends when no "%" is
                    // left.
                    costStr = costStr.Substring(symbol + 1 + ress.Length);
                }
                else
                {
                    // A % at the very end has no code after it. Dropping every remaining % ends
                    // the loop and keeps the entries found so far.
                    costStr = costStr.Replace("%", "");
                }
            }
        }

        return rl;
    }
    /// <summary>
    /// Sums the multipliers of the non-wildcard entries only: "2%G%B" gives 3 and "X%G" gives 0,
    /// while "%X" counts as 1 because the wildcard flag comes only from an X before the %.
    /// </summary>
    public static int GetConvertedCost(List<RESSOURCELIST> cost)
    {
        int con = 0;

        for (int i = 0; i < cost.Count; i++)
        {
            if (!cost[i].wildcard) con += cost[i].multiplier;
        }

        return con;
    }

    /// <summary>
    /// Breaks a dual resource into its two single ones, such as BLOOD and ABYSS for BLOABY. Single
    /// resources and ANY come back alone, and any other value, such as TAP or HP, gives GOLD.
    /// </summary>
    public static List<RESSOURCE> SplitMultiRessource(RESSOURCE ressource)
    {
        List<RESSOURCE> split = new List<RESSOURCE>();

        switch (ressource)
        {
            case RESSOURCE.GOLD:
                split.Add(RESSOURCE.GOLD);
                break;
            case RESSOURCE.ABYSS:
                split.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.MACHINES:
                split.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.BLOOD:
                split.Add(RESSOURCE.BLOOD);
                break;
            case RESSOURCE.ENERGY:
                split.Add(RESSOURCE.ENERGY);
                break;
            case RESSOURCE.DREAM:
                split.Add(RESSOURCE.DREAM);
                break;
            case RESSOURCE.MACABY:
                split.Add(RESSOURCE.MACHINES);
                split.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.BLOABY:
                split.Add(RESSOURCE.BLOOD);
                split.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.ENEABY:
                split.Add(RESSOURCE.ENERGY);
                split.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.DREABY:
                split.Add(RESSOURCE.DREAM);
                split.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.BLOMAC:
                split.Add(RESSOURCE.BLOOD);
                split.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.ENEMAC:
                split.Add(RESSOURCE.ENERGY);
                split.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.DREMAC:
                split.Add(RESSOURCE.DREAM);
                split.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.ENEBLO:
                split.Add(RESSOURCE.ENERGY);
                split.Add(RESSOURCE.BLOOD);
                break;
            case RESSOURCE.DREBLO:
                split.Add(RESSOURCE.DREAM);
                split.Add(RESSOURCE.BLOOD);
                break;
            case RESSOURCE.DREENE:
                split.Add(RESSOURCE.DREAM);
                split.Add(RESSOURCE.ENERGY);
                break;
            case RESSOURCE.ANY:
                split.Add(RESSOURCE.ANY);
                break;
            default:
                split.Add(RESSOURCE.GOLD);
                break;
        }

        return split;
    }

    /// <summary>
    /// Expects an upper-case code without its %. Both orders of a pair give the same dual resource,
    /// and anything unknown, an empty string included, falls back to GOLD.
    /// </summary>
    public static RESSOURCE ConvertRessourceSymbol(string ressource)
    {
        switch (ressource)
        {
            case "G":
                return RESSOURCE.GOLD;
            case "A":
                return RESSOURCE.ABYSS;
            case "M":
                return RESSOURCE.MACHINES;
            case "B":
                return RESSOURCE.BLOOD;
            case "E":
                return RESSOURCE.ENERGY;
            case "D":
                return RESSOURCE.DREAM;
            case "MA":
                return RESSOURCE.MACABY;
            case "AM":
                return RESSOURCE.MACABY;
            case "BA":
                return RESSOURCE.BLOABY;
            case "AB":
                return RESSOURCE.BLOABY;
            case "EA":
                return RESSOURCE.ENEABY;
            case "AE":
                return RESSOURCE.ENEABY;
            case "DA":
                return RESSOURCE.DREABY;
            case "AD":
                return RESSOURCE.DREABY;
            case "BM":
                return RESSOURCE.BLOMAC;
            case "MB":
                return RESSOURCE.BLOMAC;
            case "EM":
                return RESSOURCE.ENEMAC;
            case "ME":
                return RESSOURCE.ENEMAC;
            case "DM":
                return RESSOURCE.DREMAC;
            case "MD":
                return RESSOURCE.DREMAC;
            case "EB":
                return RESSOURCE.ENEBLO;
            case "BE":
                return RESSOURCE.ENEBLO;
            case "DB":
                return RESSOURCE.DREBLO;
            case "BD":
                return RESSOURCE.DREBLO;
            case "DE":
                return RESSOURCE.DREENE;
            case "ED":
                return RESSOURCE.DREENE;
            case "X":
                return RESSOURCE.ANY;
            case "T":
                return RESSOURCE.TAP;
            case "H":
                return RESSOURCE.HP;
            case "P":
                return RESSOURCE.POWER;
            default:
                return RESSOURCE.GOLD;
        }
    }

    /// <summary>
    /// Keeps the raw text and the TYPE it names. Enum.Parse is case-sensitive here, so "ally" or an
    /// empty string lands in the catch, logs a line and sets TYPE.None.
    /// </summary>
    public static void ParseCardCategory(CardInfo cardInfo, string cat)
    {
        cardInfo.category = cat;

        try
        {
            cardInfo.categoryID = (TYPE)Enum.Parse(typeof(TYPE), cat);
        }
        catch (ArgumentException)
        {
            Debug.Log("Cannot convert " + cat + " to enum TYPE");
            cardInfo.categoryID = TYPE.None;
        }
    }

    /// <summary>
    /// Picks the card line from categoryID, so it must run after ParseCardCategory. Orb and Reaper
    /// share LINE_REAPER, and any other category, None included, leaves lineType unchanged.
    /// </summary>
    public static void ParseCardIcon(CardInfo cardInfo)
    {
        switch(cardInfo.categoryID)
        {
            case TYPE.Ally:
                cardInfo.lineType = CARDLINE.LINE_ALLY;
                break;
            case TYPE.Construct:
                cardInfo.lineType = CARDLINE.LINE_CONSTRUCT;
                break;
            case TYPE.Equipment:
                cardInfo.lineType = CARDLINE.LINE_EQUIPMENT;
                break;
            case TYPE.Modifier:
                cardInfo.lineType = CARDLINE.LINE_MODIFIER;
                break;
            case TYPE.Action:
                cardInfo.lineType = CARDLINE.LINE_ACTION;
                break;
            case TYPE.Item:
                cardInfo.lineType = CARDLINE.LINE_ITEM;
                break;
            case TYPE.Orb:
                cardInfo.lineType = CARDLINE.LINE_REAPER;
                break;
            case TYPE.Reaper:
                cardInfo.lineType = CARDLINE.LINE_REAPER;
                break;
        }
    }

    /// <summary>
    /// Matching is case-sensitive, so "Rare" gives RARE while "rare" gives COMMON.
    /// </summary>
    public static void ParseCardRarity(CardInfo cardInfo, string rar)
    {
        try
        {
            // Only the first letter counts, and unknown letters and an empty string give COMMON.
            switch (rar[0])
            {
                case 'C':
                    cardInfo.rarity = RARITY.COMMON;
                    break;
                case 'U':
                    cardInfo.rarity = RARITY.UNCOMMON;
                    break;
                case 'R':
                    cardInfo.rarity = RARITY.RARE;
                    break;
                case 'S':
                    cardInfo.rarity = RARITY.SPECIAL;
                    break;
                default:
                    cardInfo.rarity = RARITY.COMMON;
                    break;
            }
        }
        catch (IndexOutOfRangeException)
        {
            Debug.Log("Cannot convert " + rar + " to enum RARITY");
            cardInfo.rarity = RARITY.COMMON;
        }
    }

    /// <summary>
    /// Splits the type line on single spaces and adds each known TYPE to cardInfo.types in order.
    /// Empty pieces from double spaces are skipped, and unknown names are logged and left out, so
    /// "Ally  Foo" adds only Ally.
    /// </summary>
    public static void ParseCardTypes(CardInfo cardInfo, string typ)
    {
        cardInfo.typeRawStr = typ;

        string[] typeStr = cardInfo.typeRawStr.Split(' ');
        for (int i = 0; i < typeStr.Length; i++)
        {
            if (typeStr[i] != "")
            {
                try
                {
                    cardInfo.types.Add((TYPE)Enum.Parse(typeof(TYPE), typeStr[i]));
                }
                catch (ArgumentException)
                {
                    Debug.Log("Cannot convert " + typeStr[i] + " to TYPE");
                }
            }
        }
    }

    /// <summary>
    /// Keeps the raw cost, its parsed list, the converted total and a display string with a leading
    /// space. "2%G" gives one GOLD entry of 2, convertedCost 2 and " 2&lt;sprite=0&gt;".
    /// </summary>
    public static void ParseCardCost(CardInfo cardInfo, string cos)
    {
        cardInfo.costRawStr = cos;
        cardInfo.cost = GetRessourceList(cardInfo.costRawStr);
        cardInfo.convertedCost = GetConvertedCost(cardInfo.cost);
        cardInfo.costStr = " " + ReplaceSymbols(cardInfo.costRawStr);
    }

    /// <summary>
    /// Reads the power text into flags and a number. A "*", "X" or "%H" anywhere marks the power as
    /// a wildcard, "X" marks it as paid and "-X" as negative. "" and a bare "*" count as having no
    /// power.
    /// </summary>
    public static void ParseCardPower(CardInfo cardInfo, string pow)
    {
        cardInfo.powerRawStr = pow;
        cardInfo.powerStr = cardInfo.powerRawStr;
        cardInfo.hasPower = cardInfo.powerStr != "" && cardInfo.powerStr != "*";
        cardInfo.powerWildcard = cardInfo.powerStr.Contains("*") || cardInfo.powerStr.Contains("X") || cardInfo.powerStr.Contains("%H");
        cardInfo.powerPaid = cardInfo.powerStr.Contains("X");
        cardInfo.powerNegative = cardInfo.powerStr.Contains("-X");
        // Strips every marker to leave the fixed part: "2+*" leaves "2" and gives power 2, and
        // "-X" leaves "" and gives power 0. If what is left is not a number, TryParse sets power
        // to 0.
        string pwrTrim = cardInfo.powerStr.Replace("*", "").Replace("+", "").Replace("-X", "").Replace("X", "").Replace("%H", "");

        if (pwrTrim != "")
        {
            int.TryParse(pwrTrim, out cardInfo.power);
        }
        else
        {
            cardInfo.power = 0;
        }

        // powerStr held the raw text while the flags were set; only now is it replaced by the
        // display form.
        cardInfo.powerStr = " " + ReplaceSymbols(cardInfo.powerRawStr);
    }

    /// <summary>
    /// Follows the same pattern as the cost. Any non-empty raw text sets hasHarvest, and a "*"
    /// anywhere marks the harvest as a wildcard.
    /// </summary>
    public static void ParseCardHarvest(CardInfo cardInfo, string har)
    {
        cardInfo.harvestRawStr = har;
        cardInfo.harvest = GetRessourceList(cardInfo.harvestRawStr);
        cardInfo.hasHarvest = cardInfo.harvestRawStr != "";
        cardInfo.harvestWildcard = cardInfo.harvestRawStr.Contains("*");
        cardInfo.harvestStr = " " + ReplaceSymbols(cardInfo.harvestRawStr);
    }

    /// <summary>
    /// Reads the comma-separated ability list after upper-casing it. Each entry is an ability name
    /// followed by space-separated parameters: V:value, C:cost, R:reward, R2:second reward, T:card
    /// id, I:inherited ability and A:added ability, so "KA_POISON V:2" becomes an entry with value
    /// 2. A name that AbilityFromString does not find in gcs.cardStrings is logged and left out of
    /// both the list and abilitiesRawStr.
    /// </summary>
    public static void ParseCardAbilities(GameControllerScript gcs, CardInfo cardInfo, string abi)
    {
        string abiStr = "";

        string[] abilities = abi.ToUpper().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        for(int i = 0; i < abilities.Length; i++)
        {
            if (abilities[i] != "")
            {
                string[] a = abilities[i].Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                ABILITY aID = gcs.cardStrings.AbilityFromString(a[0]);

                if(aID != ABILITY.INVALID)
                {
                    string aInfo = gcs.cardStrings.GetAbilityInfo(aID);
                    ABILITYLIST c = new ABILITYLIST(aID, a[0], aInfo);

                    for (int k = 1; k < a.Length; k++)
                    {
                        string param = a[k];
                        // A parameter shorter than three characters, such as "V:", stops the
                        // reading of every remaining parameter of this entry, not just that one.
                        if (param.Length < 3)
                        {
                            break;
                        }

                        if (param[0] == 'V' && param[1] == ':')
                        {
                            string valueStr = param.Substring(2);
                            // int.Parse throws on a non-numeric value such as "V:X".
                            c.value = int.Parse(valueStr);
                            c.valueStr = valueStr;
                        }
                        else if (param[0] == 'C' && param[1] == ':')
                        {
                            string costStr = param.Substring(2);
                            c.cost = GetRessourceList(costStr);
                            c.costStr = costStr;
                        }
                        else if (param[0] == 'R' && param[1] == ':')
                        {
                            string rewardStr = param.Substring(2);
                            c.reward1 = GetRessourceList(rewardStr);
                            c.reward1Str = rewardStr;
                        }
                        else if (param[0] == 'R' && param[1] == '2')
                        {
                            string rewardStr = param.Substring(3);
                            c.reward2 = GetRessourceList(rewardStr);
                            c.reward2Str = rewardStr;
                        }
                        else if (param[0] == 'T' && param[1] == ':')
                        {
                            string cardStr = param.Substring(2);
                            // uint.Parse throws on a non-numeric or negative id.
                            c.cardRef = uint.Parse(cardStr);
                            c.cardRefStr = cardStr;
                        }
                        else if (param[0] == 'I' && param[1] == ':')
                        {
                            string inheritStr = param.Substring(2);
                            if (inheritStr != "")
                            {
                                // An unknown name still sets inherit, with inheritAbility left as
                                // INVALID.
                                c.inherit = true;
                                c.inheritAbility = gcs.cardStrings.AbilityFromString(inheritStr);
                                c.inheritAbilityStr = inheritStr;
                            }
                        }
                        else if (param[0] == 'A' && param[1] == ':')
                        {
                            string addStr = param.Substring(2);
                            if (addStr != "")
                            {
                                c.addAbility = gcs.cardStrings.AbilityFromString(addStr);
                                c.addAbilityStr = addStr;
                            }
                        }
                    }

                    // The hash is made only after every parameter is set, since it covers the
                    // cost, the rewards, the card reference and the inherited and added abilities.
                    // abilitiesRawStr then keeps the accepted entry, upper-cased, followed by a
                    // comma.
                    c.MakeHash();
                    abiStr += abilities[i] + ",";
                    cardInfo.abilities.Add(c);

                    //ABILITY Changers needs to add cost to the goal
                    if (c.ability == ABILITY.AA_TRANSFORM)
                    {
                        // A transform entry without a C: parameter gives an empty goal.
                        cardInfo.goal = c.cost;
                    }
                }
                else
                {
                    Debug.Log("Ability \"" + a[0] + "\" was not found! " + gcs.cardStrings.str.Count);
                }
            }
        }

        // Both display strings are built from the finished list, while every entry still has the
        // constructor defaults of enabled, visible and not temporary.
        cardInfo.abilitiesRawStr = abiStr;
        cardInfo.keywordsStr = GenerateKeywordsString(gcs, cardInfo);
        cardInfo.abilitiesStr = GenerateAbilitiesString(gcs, cardInfo);
    }

    /// <summary>
    /// Builds the text for the first entry whose ability equals a, or returns "" when the card has
    /// none. It starts from the CardStrings text and appends the value for incrementable abilities
    /// whose names start with K. When inherit is set, it replaces the whole text with "%I" plus the
    /// inherited ability's text. It then fills the placeholders and ends with ReplaceSymbols.
    /// </summary>
    public static string GetAbilityText(GameControllerScript gcs, CardInfo cardInfo, ABILITY a)
    {
        for(int i = 0; i < cardInfo.abilities.Count; i++)
        {
            if(cardInfo.abilities[i].ability == a)
            {
                string txt = gcs.cardStrings.GetAbilityString(cardInfo.abilities[i].ability);

                if(cardInfo.abilities[i].ability.ToString()[0] == 'K' && cardInfo.abilities[i].value > 0 && ABILITYLIST.IsAbilityIncrementable(cardInfo.abilities[i].ability))
                {
                    txt += " " + cardInfo.abilities[i].value.ToString();
                }

                if (cardInfo.abilities[i].inherit)
                {
                    if (cardInfo.abilities[i].value > 0 &&  ABILITYLIST.IsAbilityIncrementable(cardInfo.abilities[i].inheritAbility))
                    {
                        txt = "%I " + gcs.cardStrings.GetAbilityString(cardInfo.abilities[i].inheritAbility) + " " + cardInfo.abilities[i].value.ToString();
                    }
                    else
                    {
                        txt = "%I " + gcs.cardStrings.GetAbilityString(cardInfo.abilities[i].inheritAbility);
                    }
                }

                // Placeholders are filled before ReplaceSymbols runs. The added ability's value is
                // shown only when that ability is incrementable and the value is above 0.
                if (txt.Contains("%ADD"))
                {
                    if (cardInfo.abilities[i].value > 0 && ABILITYLIST.IsAbilityIncrementable(cardInfo.abilities[i].addAbility))
                    {
                        txt = txt.Replace("%ADD", "\"" + gcs.cardStrings.GetAbilityString(cardInfo.abilities[i].addAbility) + " " + cardInfo.abilities[i].value.ToString() + "\"");
                    }
                    else
                    {
                        txt = txt.Replace("%ADD", "\"" + gcs.cardStrings.GetAbilityString(cardInfo.abilities[i].addAbility) + "\"");
                    }
                }

                if (txt.Contains("%VALUE"))
                {
                    txt = txt.Replace("%VALUE", cardInfo.abilities[i].value + "");
                }

                if (txt.Contains("%COST"))
                {
                    txt = txt.Replace("%COST", GetListString(cardInfo.abilities[i].cost));
                }

                // %REWARD2 must be replaced before %REWARD, because replacing %REWARD first would
                // turn "%REWARD2" into the first reward followed by a stray "2".
                if (txt.Contains("%REWARD2"))
                {
                    txt = txt.Replace("%REWARD2", GetListString(cardInfo.abilities[i].reward2));
                }

                if(txt.Contains("%REWARD"))
                {
                    txt = txt.Replace("%REWARD", GetListString(cardInfo.abilities[i].reward1));
                }

                // If the referenced card is not in sourceSet, the %CARD placeholder stays in the
                // text.
                if (txt.Contains("%CARD"))
                {
                    if (cardInfo.sourceSet.GetCard(cardInfo.abilities[i].cardRef) != null)
                    {
                        txt = txt.Replace("%CARD", "\"" + cardInfo.sourceSet.GetCard(cardInfo.abilities[i].cardRef).cardInfo.name + "\"");
                    }
                }

                if (txt.Contains("%NAME"))
                {
                    txt = txt.Replace("%NAME", "\"" + cardInfo.name + "\"");
                }

                return ReplaceSymbols(txt);
            }
        }

        return "";
    }

    /// <summary>
    /// Joins the visible keyword entries into one centred bold line. Only entries whose name starts
    /// with K and that have text in CardStrings are included. Each keyword gets a colour from the
    /// flags as they are at call time: #AAF when temporary and enabled, gray when disabled, #EEE
    /// otherwise. The "&lt;#EEE&gt;, " separator draws each comma in #EEE whatever colour the
    /// keyword before it had. Incrementable keywords show their value, even 0, and placeholders are
    /// filled as in GetAbilityText.
    /// </summary>
    public static string GenerateKeywordsString(GameControllerScript gcs, CardInfo cardInfo)
    {
        string s = "";

        for (int i = 0; i < cardInfo.abilities.Count; i++)
        {
            if (cardInfo.abilities[i].abilityStr[0] == 'K')
            {
                ABILITYLIST k = cardInfo.abilities[i];

                string txt = gcs.cardStrings.GetAbilityString(k.ability);
                if (txt != "")
                {
                    if (k.visible)
                    {
                        string ability = "";
                     
                        if (k.temporary && k.enabled)
                        {
                            ability += "<#AAF>";
                        }
                        else if(!k.enabled)
                        {
                            ability += "<#666>"; //Gray = #666
                        }
                        else
                        {
                            ability += "<#EEE>";
                        }

                        ability += txt;

                        if (k.incrementable)
                        {
                            ability += " " + k.value;
                        }

                        if (k.inherit)
                        {
                            if (k.value > 0 && ABILITYLIST.IsAbilityIncrementable(k.inheritAbility))
                            {
                                ability += "%I " + gcs.cardStrings.GetAbilityString(k.inheritAbility) + " " + k.value.ToString();
                            }
                            else
                            {
                                ability += "%I " + gcs.cardStrings.GetAbilityString(k.inheritAbility);
                            }
                        }

                        if (ability.Contains("%ADD"))
                        {
                            if (k.value > 0 && ABILITYLIST.IsAbilityIncrementable(k.addAbility))
                            {
                                ability = ability.Replace("%ADD", "\"" + gcs.cardStrings.GetAbilityString(k.addAbility) + " " + k.value.ToString() + "\"");
                            }
                            else
                            {
                                ability = ability.Replace("%ADD", "\"" + gcs.cardStrings.GetAbilityString(k.addAbility) + "\"");
                            }
                        }

                        if (ability.Contains("%VALUE"))
                        {
                            ability = ability.Replace("%VALUE", k.value + "");
                        }

                        if (ability.Contains("%COST"))
                        {
                            ability = ability.Replace("%COST", GetListString(k.cost));
                        }

                        if (ability.Contains("%REWARD2"))
                        {
                            ability = ability.Replace("%REWARD2", GetListString(k.reward2));
                        }

                        if (ability.Contains("%REWARD"))
                        {
                            ability = ability.Replace("%REWARD", GetListString(k.reward1));
                        }

                        if (ability.Contains("%CARD"))
                        {
                            if (cardInfo.sourceSet.GetCard(k.cardRef) != null)
                            {
                                ability = ability.Replace("%CARD", "\"" + cardInfo.sourceSet.GetCard(k.cardRef).cardInfo.name + "\"");
                            }
                        }

                        if (ability.Contains("%NAME"))
                        {
                            ability = ability.Replace("%NAME", "\"" + cardInfo.name + "\"");
                        }

                        if (s != "") s += "<#EEE>, ";
                        s += ability;
                    }
                }
            }
        }

        // The tags are returned even when no keyword qualifies; alignment is set back to left for
        // the text that follows.
        return "<align=center><b>" + ReplaceSymbols(s) + "</b><align=left>";
    }

    /// <summary>
    /// Builds the rule text for every entry whose name starts with neither B nor K, one per line,
    /// with colours and placeholders handled as in GenerateKeywordsString. An entry with no text of
    /// its own is still shown when it inherits, so its "%I" line appears.
    /// </summary>
    public static string GenerateAbilitiesString(GameControllerScript gcs, CardInfo cardInfo)
    {
        string s = "";

        for (int i = 0; i < cardInfo.abilities.Count; i++)
        {
            if (cardInfo.abilities[i].abilityStr[0] != 'B' &&
                cardInfo.abilities[i].abilityStr[0] != 'K')
            {
                ABILITYLIST c = cardInfo.abilities[i];

                string txt = gcs.cardStrings.GetAbilityString(c.ability);
                if (txt != "" || c.inherit)
                {
                    if (c.visible)
                    {
                        string ability = "";

                        if (c.temporary && c.enabled)
                        {
                            ability += "<#AAF>";
                        }
                        else if (!c.enabled)
                        {
                            ability += "<#666>"; //Gray = #666
                        }
                        else
                        {
                            ability += "<#EEE>";
                        }

                        ability += txt;

                        if (c.inherit)
                        {
                            if (c.value > 0 && ABILITYLIST.IsAbilityIncrementable(c.inheritAbility))
                            {
                                ability += "%I " + gcs.cardStrings.GetAbilityString(c.inheritAbility) + " " + c.value.ToString();
                            }
                            else
                            {
                                ability += "%I " + gcs.cardStrings.GetAbilityString(c.inheritAbility);
                            }
                        }

                        if (ability.Contains("%ADD"))
                        {
                            if (c.value > 0 && ABILITYLIST.IsAbilityIncrementable(c.addAbility))
                            {
                                ability = ability.Replace("%ADD", "\"" + gcs.cardStrings.GetAbilityString(c.addAbility) + " " + c.value.ToString() + "\"");
                            }
                            else
                            {
                                ability = ability.Replace("%ADD", "\"" + gcs.cardStrings.GetAbilityString(c.addAbility) + "\"");
                            }
                        }

                        if (ability.Contains("%VALUE"))
                        {
                            ability = ability.Replace("%VALUE", c.value + "");
                        }

                        if (ability.Contains("%COST"))
                        {
                            ability = ability.Replace("%COST", GetListString(c.cost));
                        }

                        if (ability.Contains("%REWARD2"))
                        {
                            ability = ability.Replace("%REWARD2", GetListString(c.reward2));
                        }

                        if (ability.Contains("%REWARD"))
                        {
                            ability = ability.Replace("%REWARD", GetListString(c.reward1));
                        }

                        if (ability.Contains("%CARD"))
                        {
                            if(cardInfo.sourceSet.GetCard(c.cardRef) != null)
                            {
                                ability = ability.Replace("%CARD", "\"" + cardInfo.sourceSet.GetCard(c.cardRef).cardInfo.name + "\"");
                            }
                        }

                        if (ability.Contains("%NAME"))
                        {
                            ability = ability.Replace("%NAME", "\"" + cardInfo.name + "\"");
                        }

                        // The 130% line height applies only to the line break between two entries
                        // and is set back to 100% before the next text.
                        if (s != "") s += "<line-height=130%>\n<line-height=100%>";
                        s += ability;
                    }
                }
            }
        }

        return ReplaceSymbols(s);
    }

    /// <summary>
    /// Writes a resource list directly as sprite tags, using the RESSOURCE integer value as the
    /// sprite index instead of going through % codes. A multiplier above 1 goes in front and X
    /// marks a wildcard. Entries are not separated, and entries with a multiplier of 0 or less are
    /// left out.
    /// </summary>
    public static string GetListString(List<RESSOURCELIST> list)
    {
        string str = "";

        for (int i = 0; i < list.Count; i++)
        {
            string wild = "";
            if (list[i].wildcard) wild = "X";

            string mult = "";
            if (list[i].multiplier > 1) mult = list[i].multiplier + "";
            if (list[i].multiplier > 0) str += mult + wild + "<sprite=" + (int)list[i].type + ">";
        }

        return str;
    }

    /// <summary>
    /// Base power and harvest as parsed from the card data.
    /// </summary>
    public int GetBasePower()
    {
        return cardInfo.power;
    }

    public List<RESSOURCELIST> GetBaseHarvest()
    {
        return cardInfo.harvest;
    }

    /// <summary>
    /// Ignores cardState and returns the base value; GetHarvest does the same for the harvest.
    /// </summary>
    public int GetPower(CardState cardState)
    {
        return GetBasePower();
    }

    public List<RESSOURCELIST> GetHarvest(CardState cardState)
    {
        return GetBaseHarvest();
    }
}
