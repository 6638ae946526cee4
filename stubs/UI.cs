// Stand-in for Unity's UGUI package (UnityEngine.UI) and the engine's Canvas: graphics, buttons and the
// horizontal layout group. Under a Canvas, RectTransforms are in screen pixels; a Graphic under no Canvas is world UI.
using System.Globalization;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;

        // The `screen` command's wording of a colour.
        internal static string Colour(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", color.r, color.g, color.b, color.a);
        }
    }

    public class Image : Graphic, IScreenItem
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        string IScreenItem.ScreenLine()
        {
            string shown = sprite == null ? "" : $" sprite \"{sprite.name}\"";
            return string.Format(CultureInfo.InvariantCulture, "Image \"{0}\" fill {1:0.00} colour {2}{3}", name, fillAmount, Colour(color), shown);
        }
    }

    public class RawImage : Graphic, IScreenItem
    {
        string IScreenItem.ScreenLine()
        {
            return $"RawImage \"{name}\" colour {Colour(color)}";
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler, IScreenItem
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (isActiveAndEnabled && interactable)
                onClick.Invoke();
        }

        string IScreenItem.ScreenLine()
        {
            return $"Button \"{name}\" {(interactable ? "interactable" : "not interactable")}";
        }
    }

    // Lays out its active children from left to right inside its rect, each as wide as its sizeDelta, centred in height.
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        private const float spacing = 8f;

        private void LateUpdate()
        {
            var rect = (RectTransform)transform;
            float x = rect.position.x - rect.sizeDelta.x / 2;
            foreach (Transform child in transform)
            {
                if (!(child is RectTransform childRect) || !child.gameObject.activeSelf)
                    continue;
                float width = childRect.sizeDelta.x;
                childRect.position = new Vector3(x + width / 2, rect.position.y, rect.position.z);
                x += width + spacing;
            }
        }
    }
}
