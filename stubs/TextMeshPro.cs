// Stand-in for the TextMeshPro package (TMPro): the UI text, the dropdown and the input field.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Unlike Unity's TextMeshProUGUI, this stub draws nothing: text is only stored and read back
    /// by ScreenLine.
    /// </summary>
    public class TextMeshProUGUI : Graphic, IScreenItem
    {
        public string text { get; set; } = "";

        string IScreenItem.ScreenLine()
        {
            return $"Text \"{name}\" \"{text.Replace("\n", "\\n")}\"";
        }
    }

    public class TMP_Dropdown : Selectable, IScreenItem
    {
        public class OptionData
        {
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int m_Value;
        private string shownText = "";

        public List<OptionData> options { get; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        // Like Unity's, the value stays within the options, and a change shows the new option and raises onValueChanged.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                    return;
                m_Value = System.Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            if (options.Count > 0)
                m_Value = System.Math.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
        }

        /// <summary>
        /// The shown option is kept only in shownText for ScreenLine; unlike Unity's TMP_Dropdown,
        /// no caption text or image component is written.
        /// </summary>
        public void RefreshShownValue()
        {
            shownText = m_Value < options.Count ? options[m_Value].text : "";
        }

        string IScreenItem.ScreenLine()
        {
            return $"Dropdown \"{name}\" \"{shownText}\" {(interactable ? "interactable" : "not interactable")}";
        }
    }

    public class TMP_InputField : Selectable, IScreenItem
    {
        private string m_Text = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        // Like Unity's, a change of text raises onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (value == m_Text)
                    return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        string IScreenItem.ScreenLine()
        {
            return $"InputField \"{name}\" \"{text}\"";
        }
    }
}
