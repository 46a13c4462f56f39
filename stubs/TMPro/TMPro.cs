// Stand-in for TextMeshPro (not its code): text components, input field and dropdown. Plain: values
// are kept, nothing is laid out or drawn. Setting an input field's text or a dropdown's value raises
// onValueChanged when the value changes, as TextMeshPro does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        string current = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text
        {
            get => current;
            set { value ??= ""; if (current == value) return; current = value; onValueChanged.Invoke(value); }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        // As in TextMeshPro: ignored while there are no options, clamped to them otherwise.
        public int value
        {
            get => current;
            set
            {
                if (value == current || options.Count == 0) return;
                current = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(current);
            }
        }
        public void AddOptions(List<string> options) { foreach (var o in options) this.options.Add(new OptionData(o)); }
        public void ClearOptions() { options.Clear(); current = 0; }
    }
}

namespace TMPro.Examples
{
    // Only the using directive of HoleInTheWall.cs needs this namespace; nothing in it is called.
    public class TextConsoleSimulator : MonoBehaviour { }
}
