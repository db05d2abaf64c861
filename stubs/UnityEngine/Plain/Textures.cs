// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and Sprite (plain: sizes and
// references kept; the host sets them, nothing is loaded or drawn).
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture { }

    public class RenderTexture : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }
}
