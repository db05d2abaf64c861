// Stand-in for UnityEngine.UI's Graphic, Image and Text, with UnityEngine's HorizontalWrapMode and
// VerticalWrapMode (plain: values kept, nothing laid out or drawn).
namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform => GetComponent<RectTransform>();

        public virtual void SetNativeSize() { }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        // The sprite's texture size, in canvas units at 100 pixels per unit.
        public override void SetNativeSize()
        {
            if (sprite != null && sprite.texture != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height);
        }
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value; } }
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }
}
