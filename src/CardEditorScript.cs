using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Card editor (optional scene): keeps the ability items listed under abilityList, which
/// AbilityItemScript moves, deletes and selects by their sibling index.
/// </summary>
public class CardEditorScript : MonoBehaviour
{
    public Transform abilityList;
    public Dictionary<int, string> types = new Dictionary<int, string>();
    public Dictionary<int, ABILITYSTRING> abilities = new Dictionary<int, ABILITYSTRING>();
    public int selectedItem = -1;

    /// <summary>
    /// Moves the item by direction places, kept inside the list.
    /// </summary>
    public void MoveItem(int siblingIndex, int direction)
    {
        if (siblingIndex < 0 || siblingIndex >= abilityList.childCount) return;

        int newIndex = Mathf.Clamp(siblingIndex + direction, 0, abilityList.childCount - 1);
        abilityList.GetChild(siblingIndex).SetSiblingIndex(newIndex);
        if (selectedItem == siblingIndex)
        {
            selectedItem = newIndex;
        }
    }

    public void DeleteItem(int siblingIndex)
    {
        if (siblingIndex < 0 || siblingIndex >= abilityList.childCount) return;

        Destroy(abilityList.GetChild(siblingIndex).gameObject);
        if (selectedItem == siblingIndex)
        {
            selectedItem = -1;
        }
    }

    public void SelectItem(int siblingIndex)
    {
        selectedItem = siblingIndex;
    }
}
