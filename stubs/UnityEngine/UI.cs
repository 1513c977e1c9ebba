// Stand-in for Unity's UI API (the engine is not available here): the UI components keep what the game
// sets on them and draw nothing; events run their listeners when invoked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // The transform of a UI object (the lead's GameObject makes it the transform when asked).
    public class RectTransform : Transform
    {
        // The rect's width and height (its anchors together).
        public Vector2 sizeDelta { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A list of listeners called in order by Invoke. Listeners added at run time are not copied by Instantiate.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    // The same with one argument, handed to each listener.
    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic { }

    public class Selectable : UIBehaviour
    {
        // The object's own Image.
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        // Invoked with the new value whenever the value changes.
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        float minValueField, maxValueField = 1f, valueField;
        bool wholeNumbersField;

        public float minValue { get => minValueField; set { minValueField = value; Set(valueField); } }
        public float maxValue { get => maxValueField; set { maxValueField = value; Set(valueField); } }
        public bool wholeNumbers { get => wholeNumbersField; set { wholeNumbersField = value; Set(valueField); } }

        // Kept between minValue and maxValue, and rounded when wholeNumbers.
        public float value
        {
            get => wholeNumbersField ? Mathf.Round(valueField) : valueField;
            set => Set(value);
        }

        void Set(float v)
        {
            v = Mathf.Clamp(v, minValueField, maxValueField);
            if (wholeNumbersField) v = Mathf.Round(v);
            if (v == valueField) return;
            valueField = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        float valueField;

        // The handle's position, 0 to 1.
        public float value { get => valueField; set => valueField = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public Scrollbar verticalScrollbar { get; set; }

        // The scrollbar follows the content: 1 with its top at the view's top, 0 when it is scrolled up by
        // its height beyond the view's (the view is the scroll rect's own rect; pivots at the top).
        void LateUpdate()
        {
            if (content == null || verticalScrollbar == null) return;
            float range = content.sizeDelta.y - ((RectTransform)transform).sizeDelta.y;
            verticalScrollbar.value = 1f - content.localPosition.y / range;
        }
    }
}
