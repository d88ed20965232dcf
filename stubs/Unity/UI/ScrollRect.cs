// Stand-in for Unity (UnityEngine.UI): a scroll view that keeps its scroll position; drags and scrolls move nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public bool horizontal = true;
        public bool vertical = true;
        public Scrollbar verticalScrollbar;
        public float horizontalNormalizedPosition;
        /// <summary>
        /// Setting a position leaves verticalScrollbar's value as it was; Unity keeps the two in
        /// step.
        /// </summary>
        public float verticalNormalizedPosition = 1f;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnScroll(PointerEventData data)
        {
        }
    }
}
