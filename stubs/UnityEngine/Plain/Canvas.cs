// Stand-in for UnityEngine's Canvas (plain: values kept, nothing laid out or drawn).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float referencePixelsPerUnit = 100f;
        public float scaleFactor = 1f;

        // The canvas closest to the root among this one and its parents.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }
}
