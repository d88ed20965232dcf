/*
 * When the dropdown is clicked, scrolls its opened list so the selected option is in view. It
 * supports both a TMP_Dropdown and a legacy Dropdown, and uses the TMP one when both exist. The
 * selected index is mapped to a scrollbar value of value / (count - 1). For example, option 1 of 5
 * gives 0.25, and 0.75 when the scrollbar runs bottom to top.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AutoscrollDropdown : MonoBehaviour, IPointerClickHandler
{
    private TMP_Dropdown target;
    private Dropdown targetOld;

    public void Awake()
    {
        target = GetComponent<TMP_Dropdown>();
        targetOld = GetComponent<Dropdown>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (target != null)
        {
            // Ignores clicks whose selected object contains a Scrollbar, and clicks on a dropdown
            // that is inactive or not interactable.
            if (eventData.selectedObject.GetComponentInChildren<Scrollbar>() != null || !target.IsActive() || !target.IsInteractable())
            {
                return;
            }

            Scrollbar verticalScrollbar = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
            if (target.options.Count > 1 && verticalScrollbar != null)
            {
                float numerator = target.value;
                // Lists with a single option are skipped, which also avoids dividing by zero.
                float denominator = target.options.Count - 1;

                float scrollBarPos = numerator / denominator;

                float value = verticalScrollbar.direction == Scrollbar.Direction.TopToBottom ? scrollBarPos : 1 - scrollBarPos; // take into account direction
                verticalScrollbar.value = Mathf.Max(0.001f, value); // any value <= 0 goes to the end of the list
            }
        }
        else if (targetOld != null)
        {
            // The same steps as the TMP branch, applied to the legacy Dropdown.
            if (eventData.selectedObject.GetComponentInChildren<Scrollbar>() != null || !targetOld.IsActive() || !targetOld.IsInteractable())
            {
                return;
            }

            Scrollbar verticalScrollbar = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
            if (targetOld.options.Count > 1 && verticalScrollbar != null)
            {
                float numerator = targetOld.value;
                float denominator = targetOld.options.Count - 1;

                float scrollBarPos = numerator / denominator;

                float value = verticalScrollbar.direction == Scrollbar.Direction.TopToBottom ? scrollBarPos : 1 - scrollBarPos; // take into account direction
                verticalScrollbar.value = Mathf.Max(0.001f, value); // any value <= 0 goes to the end of the list
            }
        }
    }
}
