// Stand-in for Unity UI Extensions' UICircle and UILineRenderer (UnityEngine.UI.Extensions) (plain: keep
// their thickness and points; nothing is drawn).
namespace UnityEngine.UI.Extensions
{
    public class UICircle : MonoBehaviour
    {
        public float Thickness { get; set; }
    }

    public class UILineRenderer : MonoBehaviour
    {
        public Vector2[] Points { get; set; }
    }
}
