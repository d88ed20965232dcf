/*
 * Sits on an element inside a scrolling list and passes its drag and scroll events up to
 * parentScrollRect, so the list still scrolls when the drag starts on the element. During a drag,
 * it also sets the dragging flag on each of the deck card, card UI and ability items that is
 * assigned, and clears it when the drag ends. Unassigned references are skipped, because of
 * Unity's object-to-bool check.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FixScrollRect : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    public ScrollRect parentScrollRect;
    public DeckCardItemScript parentCardDeckItem;
    public CardUIScript parentCardUIItem;
    public PackUIScript parentPackUIItem;
    public AbilityScript parentAbilityItem;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (parentScrollRect)
        {
            parentScrollRect.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The flag is set on every drag frame, not only at the start of the drag.
        if (parentCardDeckItem)
        {
            parentCardDeckItem.dragging = true;
        }
        if (parentCardUIItem)
        {
            parentCardUIItem.dragging = true;
        }
        if (parentAbilityItem)
        {
            parentAbilityItem.dragging = true;
        }
        if (parentScrollRect)
        {
            parentScrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (parentCardDeckItem)
        {
            parentCardDeckItem.dragging = false;
        }
        if (parentCardUIItem)
        {
            parentCardUIItem.dragging = false;
        }
        if (parentAbilityItem)
        {
            parentAbilityItem.dragging = false;
        }
        if (parentScrollRect)
        {
            parentScrollRect.OnEndDrag(eventData);
        }
    }

    public void OnScroll(PointerEventData data)
    {
        if (parentScrollRect)
        {
            parentScrollRect.OnScroll(data);
        }
    }
}
