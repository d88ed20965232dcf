// Stand-in for Unity (UnityEngine.UI): selectable widgets as plain holders that keep their values and fire their events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        private ColorBlock m_Colors = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = Color.white,
            pressedColor = Color.white,
            selectedColor = Color.white,
            disabledColor = Color.white
        };

        public bool interactable = true;

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public virtual bool IsInteractable()
        {
            return interactable;
        }

        public virtual void Select()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// No layout here: "down" is the next active, interactable Selectable in hierarchy order under the
        /// nearest ancestor that holds more than this one; null at the last.
        /// </summary>
        public Selectable FindSelectableOnDown()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                List<Selectable> all = new List<Selectable>();
                foreach (Selectable s in t.GetComponentsInChildren<Selectable>())
                {
                    if (s == this || (s.IsActive() && s.IsInteractable())) all.Add(s);
                }
                if (all.Count > 1)
                {
                    int i = all.IndexOf(this);
                    return i >= 0 && i + 1 < all.Count ? all[i + 1] : null;
                }
            }
            return null;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// <summary>
        /// Nothing here invokes onClick, since Button has no click or submit handler in this stub;
        /// in Unity a click or submit on an interactable button fires it.
        /// </summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>
        /// A change fires onValueChanged.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        /// <summary>
        /// Changing minValue or maxValue leaves value as stored; Unity re-clamps value when a bound
        /// changes.
        /// </summary>
        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>
        /// Clamped to minValue..maxValue; a change fires onValueChanged.
        /// </summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        private float m_Value;

        public Direction direction = Direction.LeftToRight;

        public float value
        {
            get { return m_Value; }
            // Clamped but silent, since this stub has no onValueChanged, where Unity's Scrollbar
            // fires one on a change.
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private Graphic m_Placeholder;

        /// <summary>
        /// Only stored: text set here is not filtered by it, while Unity drops the characters its
        /// content type forbids.
        /// </summary>
        public ContentType contentType = ContentType.Standard;
        public bool readOnly;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        /// <summary>Fired with the text when the player ends editing (Enter).</summary>
        public OnChangeEvent onEndEdit = new OnChangeEvent();

        /// <summary>
        /// Setting a different text fires onValueChanged with it.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// The hint shown while empty: a child object with a Text, made on first use when none was set.
        /// </summary>
        public Graphic placeholder
        {
            get
            {
                // Unity returns null when no placeholder was assigned.
                if (m_Placeholder == null)
                {
                    GameObject go = new GameObject("Placeholder");
                    go.transform.SetParent(transform);
                    m_Placeholder = go.AddComponent<Text>();
                }
                return m_Placeholder;
            }
            set { m_Placeholder = value; }
        }

        public void ActivateInputField()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Empty here; Unity's ends the edit and fires onEndEdit, which nothing in this stub
        /// invokes.
        /// </summary>
        public void DeactivateInputField()
        {
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        /// <summary>
        /// Clamped to the options' indexes when there are options; a change fires onValueChanged.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                int v = m_Options.Count > 0 ? Mathf.Clamp(value, 0, m_Options.Count - 1) : value;
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) m_Options.Add(new OptionData(s));
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void RefreshShownValue()
        {
        }
    }
}
