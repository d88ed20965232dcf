using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

// The harvestCounter Script (on the harvestCounter Game Object) handles the mouse and hover inputs.

public class harvestCounterScript : MonoBehaviour
{
    /// <summary>
    /// Card that handles the click; must be assigned.
    /// </summary>
    public CardScript parent;

    public void OnPointerClick()
    {
        parent.ClickHarvestCounter();
    }
}
