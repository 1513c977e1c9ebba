// Stand-in for Unity's UI API (the engine is not available here): the UI components keep what the game
// sets on them and draw nothing; events run their listeners when invoked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>The transform of a UI object (the lead's GameObject makes it the transform when asked).</summary>
    public class RectTransform : Transform { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A list of listeners called in order by Invoke. Listeners added at run time are not copied by Instantiate.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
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
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }

        /// <summary>How much of the image shows, 0 to 1.</summary>
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        Image imageValue;

        public bool interactable { get; set; } = true;

        /// <summary>The image set here, else the object's own Image.</summary>
        public Image image
        {
            get { return imageValue != null ? imageValue : GetComponent<Image>(); }
            set { imageValue = value; }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float minValueField, maxValueField = 1f, valueField;
        bool wholeNumbersField;

        public float minValue { get { return minValueField; } set { minValueField = value; Set(valueField); } }
        public float maxValue { get { return maxValueField; } set { maxValueField = value; Set(valueField); } }
        public bool wholeNumbers { get { return wholeNumbersField; } set { wholeNumbersField = value; Set(valueField); } }

        /// <summary>Kept between minValue and maxValue, and rounded when wholeNumbers.</summary>
        public float value
        {
            get { return wholeNumbersField ? Mathf.Round(valueField) : valueField; }
            set { Set(value); }
        }

        void Set(float v)
        {
            v = Mathf.Clamp(v, minValueField, maxValueField);
            valueField = wholeNumbersField ? Mathf.Round(v) : v;
        }
    }

    public class Scrollbar : Selectable
    {
        float valueField, sizeField = 0.2f;

        /// <summary>The handle's position, 0 to 1.</summary>
        public float value { get { return valueField; } set { valueField = Mathf.Clamp01(value); } }

        /// <summary>The handle's size as a fraction of the bar, 0 to 1.</summary>
        public float size { get { return sizeField; } set { sizeField = Mathf.Clamp01(value); } }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
    }
}
