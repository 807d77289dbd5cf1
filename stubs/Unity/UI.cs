// Stand-in for Unity's UI (UnityEngine.UI) and TextMesh Pro (TMPro): the components' values and their
// change events; Describe is what the renderer's stand-in shows of each.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1);
        public RectTransform rectTransform => (RectTransform)transform;
        public override string Describe() => color.ToString();
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
        public override string Describe() => texture == null ? null : $"image {texture.width}x{texture.height} shown {rectTransform.rect.width:0.##}x{rectTransform.rect.height:0.##}";
    }

    public class Toggle : Behaviour
    {
        /// <summary>
        /// A plain field: setting it fires no change event, unlike Unity's Toggle, whose isOn
        /// setter invokes onValueChanged.
        /// </summary>
        public bool isOn;
        public override string Describe() => $"isOn {isOn}";
    }

    public class Slider : Behaviour
    {
        /// <summary>
        /// No clamping to the range and no event here, unlike Unity's Slider, which clamps value
        /// and invokes onValueChanged.
        /// </summary>
        public float value;
        public float maxValue = 1;
        public override string Describe() => $"value {value:0.##}/{maxValue:0.##}";
    }

    /// <summary>
    /// It only holds these values; unlike Unity's GridLayoutGroup, it positions no child.
    /// </summary>
    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize;
        public Vector2 spacing;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
        public override string Describe() => $"\"{text}\" {color}";
    }

    public class TMP_InputField : Behaviour
    {
        private string value = "";
        public bool interactable = true;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onSelect = new UnityEvent<string>();
        public UnityEvent<string> onDeselect = new UnityEvent<string>();

        public string text
        {
            get => value;
            set
            {
                if (this.value == (value ?? "")) { return; }
                this.value = value ?? "";
                onValueChanged.Invoke(this.value);
            }
        }

        public void OnSelect(BaseEventData _eventData = null) => onSelect.Invoke(value);
        public void OnDeselect(BaseEventData _eventData = null) => onDeselect.Invoke(value);
        public override string Describe() => $"input \"{value}\"" + (interactable ? "" : " (locked)");
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string _text) { text = _text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        private int current;

        public int value
        {
            get => current;
            set
            {
                value = Mathf.Clamp(value, 0, options.Count - 1);
                if (current == value) { return; }
                current = value;
                onValueChanged.Invoke(current);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
        }

        public void AddOptions(List<OptionData> _options) => options.AddRange(_options);
        public void RefreshShownValue() { }
        public override string Describe() => options.Count == 0 ? "dropdown" : $"dropdown {current}: {options[current].text}";
    }
}
