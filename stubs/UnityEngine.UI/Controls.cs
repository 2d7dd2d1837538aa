// Stands in for the UnityEngine.UI value controls (Slider, Scrollbar, ScrollRect, Dropdown, InputField) and the canvas
// components (CanvasScaler, GraphicRaycaster): they hold their values, kept in range as the controls keep them.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        float min, max = 1f, current;

        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }
        public float value { get { return current; } set { current = Mathf.Clamp(value, min, max); } }
    }

    public class Scrollbar : Selectable { }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        int selected;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }

        public int value
        {
            get { return selected; }
            // Unity's setter also refreshes the caption and raises onValueChanged; this stub only
            // clamps.
            set { selected = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1)); }
        }

        // The caption shows the text of the chosen option.
        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = selected < options.Count && options[selected] != null ? options[selected].text : "";
        }

        public void ClearOptions()
        {
            // Unity also refreshes the caption here; this stub does not.
            options.Clear();
            selected = 0;
        }
    }

    public class InputField : Selectable
    {
        string content = "";

        public string text { get { return content; } set { content = value ?? ""; } }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }
}
