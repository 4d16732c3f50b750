// Stand-in for TextMesh Pro (TMPro): TMP_Text / TextMeshProUGUI holding their text and settings,
// TMP_Dropdown with its options and value, TMP_TextUtilities. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        // There is no mesh to rebuild.
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        TMP_Text m_CaptionText;
        int m_Value;

        // The label showing the chosen option; a child "Label" is made when the scene set none.
        public TMP_Text captionText
        {
            get
            {
                if (m_CaptionText == null)
                {
                    var label = new GameObject("Label", typeof(RectTransform));
                    label.transform.SetParent(transform, false);
                    m_CaptionText = label.AddComponent<TextMeshProUGUI>();
                }
                return m_CaptionText;
            }
            set { m_CaptionText = value; }
        }

        // Clamped to the options; a change shows the option's text and fires onValueChanged.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (options.Count == 0 || Mathf.Clamp(value, 0, options.Count - 1) == m_Value) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_Value >= 0 && m_Value < options.Count) captionText.text = options[m_Value].text;
        }
    }

    public static class TMP_TextUtilities
    {
        // Nothing is drawn, so no link lies under any point.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
    }
}
