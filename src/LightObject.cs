/*
 * Two linked platforms change which edge point their colliders start from. Switch flips an index
 * between 0 and 1. It then rebuilds this platform's EdgeCollider2D and the one on its other
 * platform, each from its own pair of start points.
 */
using UnityEngine;

public class LightObject : MonoBehaviour
{
    public enum LightType
    {
        HINGE
    }

    public LightType type;
    public Platform platform;

    private int index;

    public int[] startPointOfLight = new int[2];
    public int[] startPointOfOther = new int[2];

    public void Start()
    {
        if (platform == null)
        {
            platform = GetComponent<Platform>();
        }
    }

    public void Switch()
    {
        if (index == 0) index = 1;
        else index = 0;
        ChangeStartPoint(startPointOfLight[index], platform);
        ChangeStartPoint(startPointOfOther[index], platform.other.GetComponent<Platform>());
    }

    public static void ChangeStartPoint(int startPoint, Platform platform)
    {
        var edgeCollider = platform.gameObject.GetComponent<EdgeCollider2D>();
        platform.edgeProperties.start = startPoint;
        var points = platform.edgeProperties.points;
        var rotatedPoints = new Vector2[platform.edgeProperties.pointCount];
        // k counts the points beyond pointCount, and l is the length of the tail run that is
        // copied first. With 10 points, pointCount 8 and start 3, k is 2 and l is 5, so the
        // collider gets points 5 to 9 and then 2 to 4.
        var k = points.Length - rotatedPoints.Length;
        var l = platform.edgeProperties.points.Length - startPoint - k;
        var ostOfStartPoint = startPoint + k;
        if (ostOfStartPoint >= points.Length)
            ostOfStartPoint -= points.Length;
        System.Array.Copy(points, ostOfStartPoint, rotatedPoints, 0, l >= 0 ? l : 0);
        // The head copy starts at index k, after the dropped extra points.
        System.Array.Copy(points, l >= 0 ? k : Mathf.Abs(l), rotatedPoints, l >= 0 ? l : 0, l >= 0 ? startPoint : rotatedPoints.Length);
        edgeCollider.points = rotatedPoints;
    }
}
