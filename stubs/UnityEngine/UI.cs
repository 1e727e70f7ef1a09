// Stand-in for the Unity engine (not Unity itself): the UI components the game's scripts use. Nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        internal float fadedAlpha = 1;

        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        // Kept as the alpha it fades to.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => fadedAlpha = alpha;
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { fontSize = fontSize };
    }

    public class Selectable : MonoBehaviour
    {
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Any value is kept, with no clamp, while Unity clamps to the slider's min and max. As in
        /// Unity, setting the same value raises no event.
        /// </summary>
        public float value
        {
            get => current;
            set
            {
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition { get; set; }
    }
}
