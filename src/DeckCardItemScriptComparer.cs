/*
 * Orders deck-list rows by converted cost, then by the length of the cost string, then by the type
 * of the first fullCost entry when both rows have one, and finally by name with case ignored. Each
 * step returns a plain difference, so for converted costs 2 and 5 the result is -3 and x sorts
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class DeckCardItemScriptComparer : IComparer<DeckCardItemScript>
{
    // Calls CaseInsensitiveComparer.Compare.
    public int Compare(DeckCardItemScript x, DeckCardItemScript y)
    {
        int compare = x.convertedCost - y.convertedCost;

        if (compare != 0)
        {
            return compare;
        }
        compare = x.cardCost.Length - y.cardCost.Length;
        if (compare != 0)
        {
            return compare;
        }

        if (x.fullCost != null && x.fullCost.Count > 0 && y.fullCost != null && y.fullCost.Count > 0)
        {
            // This step is skipped whenever either row has an empty or null fullCost.
            compare = (int)x.fullCost[0].type - (int)y.fullCost[0].type;
            if (compare != 0)
            {
                return compare;
            }
        }

        return new CaseInsensitiveComparer().Compare(x.cardName, y.cardName);
    }
}
