// Stand-in for TextMeshPro (TMPro): text, input field and dropdown as plain holders that keep their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";

        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public float fontSizeMax = 72f;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_SubMeshUI : MaskableGraphic
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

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

        public void ActivateInputField()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class TMP_Dropdown : Selectable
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

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        /// <summary>
        /// Clamped to the options' indexes when there are options.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            // TMP_Dropdown here has no onValueChanged, so a new value notifies no listener, unlike
            // TextMeshPro, which fires it on a change.
            set { m_Value = m_Options.Count > 0 ? Mathf.Clamp(value, 0, m_Options.Count - 1) : value; }
        }
    }
}
