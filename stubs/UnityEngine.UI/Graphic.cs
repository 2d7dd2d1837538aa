// Stands in for the UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text): they hold what they would
// draw (colour, sprite, fill, text); nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public RectTransform rectTransform => transform as RectTransform;

        // There is no renderer to rebuild.
        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        string content = "";

        public virtual string text { get { return content; } set { content = value ?? ""; } }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
    }
}
