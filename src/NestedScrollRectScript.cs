using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// For a scroll view inside another one: a drag mostly along the outer view's only axis is given to
/// the outer view, any other drag to this one.
/// </summary>
public class NestedScrollRectScript : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
    private ScrollRect mParentScrollRect;
    private ScrollRect mScrollRect;
    private bool dragging;

    void Awake()
    {
        mParentScrollRect = GetScrollParentRecursive(transform);
        mScrollRect = GetComponent<ScrollRect>();
        dragging = false;
    }

    /// <summary>
    /// Finds the nearest ancestor with a ScrollRect, or null if there is none.
    /// </summary>
    private ScrollRect GetScrollParentRecursive(Transform t)
    {
        if (t.parent != null)
        {
            ScrollRect comp = t.parent.GetComponent<ScrollRect>();
            if (comp == null)
            {
                return GetScrollParentRecursive(t.parent);
            }
            return comp;
        }
        return null;
    }

    private bool IsPotentialParentDrag(Vector2 inputDelta)
    {
        if (mParentScrollRect != null)
        {
            // Horizontal-only parent: the drag goes to it when x movement is larger than y.
            if (mParentScrollRect.horizontal && !mParentScrollRect.vertical)
            {
                return (Mathf.Abs(inputDelta.x) > Mathf.Abs(inputDelta.y));
            }
            else if (!mParentScrollRect.horizontal && mParentScrollRect.vertical)
            {
                return (Mathf.Abs(inputDelta.x) < Mathf.Abs(inputDelta.y));
            }
            // A parent that scrolls both ways, or neither, always takes the drag.
            return true;
        }
        return false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (IsPotentialParentDrag(eventData.delta))
        {
            mParentScrollRect.OnBeginDrag(eventData);
            dragging = true;
        }
        else
        {
            mScrollRect.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Need to check if we are currently BeginDrag'ed on Parent
        // Some other slider may become interactable between OnBeginDrag and OnDrag, and it shouldn't move
        if (dragging)
        {
            mParentScrollRect.OnDrag(eventData);
        }
        else
        {
            mScrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The inner view always gets OnEndDrag, even when the parent handled the drag.
        mScrollRect.OnEndDrag(eventData);

        // Need to check if we are currently BeginDrag'ed on Parent
        // Some other slider may become interactable between OnBeginDrag and OnEndDrag, and it shouldn't move
        if (mParentScrollRect != null && dragging)
        {
            dragging = false;
            mParentScrollRect.OnEndDrag(eventData);
        }
    }

    public void ResetScroll()
    {
        GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }
}
