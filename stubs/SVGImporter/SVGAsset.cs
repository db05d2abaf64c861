// Stand-in for SVG Importer's SVGAsset, SVGImage and SVGRenderer (SVGImporter) (plain: an asset with a name,
// and components that keep the vector graphic and colour they are given; nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter
{
    public class SVGAsset : Object { }

    public class SVGImage : Graphic
    {
        public SVGAsset vectorGraphics { get; set; }
    }

    public class SVGRenderer : MonoBehaviour
    {
        public SVGAsset vectorGraphics { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
