/*
 * Describes a path as a serializable list of curve segments with wrap and timing settings, and
 * holds data only, with no update logic of its own. Each PathCurve creates its own "Curve"
 * GameObject with point children: three points for BEZIER and one for LINE.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationPath : MonoBehaviour {

    public enum CurveType { BEZIER, LINE }
    public WrapMode wrapMode;
    public bool rayInPathDirection;

    public float startTime;
    public float pathTime;

    [SerializeField]
    public List<PathCurve> animationPath = new List<PathCurve>();

    [System.Serializable]
    public class PathCurve
    {
        public GameObject curve;
        public CurveType type;
        public GameObject[] points;
        public bool isLine = false;
        public bool magnet = false;
        public bool cos = false;
        public float time = 1;

        public PathCurve(CurveType curveType)
        {
            type = curveType;

            // The constructor creates scene objects, so each new PathCurve adds a root "Curve"
            // object to the open scene.
            curve = new GameObject("Curve");

            if (type == CurveType.BEZIER)
            {
                points = new GameObject[3];
            }
            else
            {
                points = new GameObject[1];
            }

            // Points are named "Point 0", "Point 1" and so on, and are parented under curve so
            // they move with it.
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new GameObject("Point " + i.ToString());
                points[i].transform.parent = curve.transform;
            }
        }
    }
}
