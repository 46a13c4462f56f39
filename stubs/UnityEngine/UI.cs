// Stand-in for the Unity engine (not Unity's code): uGUI components, Canvas and CanvasGroup.
// Plain: values are kept, nothing is laid out or drawn. Setting a Toggle's isOn or a Slider's value
// raises onValueChanged when the value changes, as in Unity.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        /// <summary>
        /// Always the whole screen here, whatever renderMode and worldCamera say; in Unity the rect
        /// follows the canvas's camera and mode.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1;
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        Image target;
        // A scene sets the target graphic in the inspector; here it defaults to the object's own image.
        public Image image { get => target ? target : (target = GetComponent<Image>()); set => target = value; }
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f) };

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);

        // Automatic navigation, simplified: the nearest active, interactable selectable below this one.
        public Selectable FindSelectableOnDown()
        {
            Selectable best = null;
            float bestDistance = float.MaxValue;
            foreach (var s in FindObjectsOfType<Selectable>())
            {
                var d = s.transform.position - transform.position;
                if (s == this || !s.IsActive() || !s.interactable || d.y >= 0 || d.sqrMagnitude >= bestDistance) continue;
                best = s;
                bestDistance = d.sqrMagnitude;
            }
            return best;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => on;
            // There is no toggle group here, so turning one toggle on never turns others off;
            // Unity's Toggle can belong to a ToggleGroup that does so.
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => current;
            set { value = Mathf.Clamp(value, minValue, maxValue); if (current == value) return; current = value; onValueChanged.Invoke(value); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;
            public string text { get; set; }
        }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public void AddOptions(List<string> options) { foreach (var o in options) this.options.Add(new OptionData(o)); }
        public void ClearOptions() => options.Clear();
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Does nothing here; in Unity a click on the field activates it for typing.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { }
    }
}
