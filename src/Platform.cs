/*
 * Drives a 2D platform whose shape is an EdgeCollider2D. It can build a band-shaped mesh around
 * the collider line, and move the platform along a chain of cubic Bezier curves that loop,
 * ping-pong or play once. It can also switch the platform on and off on timers, and reshape its
 * edge and another edge where the two overlap. Start prepares the curve control points, the
 * rigidbody and padded point arrays, then launches MovementFixedUpdate. Every N fixed steps that
 * coroutine calls Movement and, when the platform has shifted, CollidersConnectionControl.
 * Movement hands off to ApplyNextCurve whenever the normalised curve time leaves 0..1, and both
 * share currentCurve, p0..p3, movementTime and pingPong.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;


public class Platform : Materia
{

    public static int defaultEdgeQuality = 8;

    public static int defaultMeshQuality = 19;

    /// <summary>
    /// Global switch read by OnBecameInvisible and OnBecameVisible; while false, visibility changes
    /// leave colliders as they are.
    /// </summary>
    public static bool isCollidersControls = true;

    /// <summary>
    /// DEATH and SPRITE change components through the Type setter, MOVING starts the curve movement
    /// in Start and OnEnable, and HINGE_LIGHT turns the edge into a trigger and keeps
    /// insideOtherPlatform from being updated.
    /// </summary>
    public enum PlatformType { STATIC, MOVING, REVERSE, JUMPER, DEATH, NO_SWAP, HINGE_LIGHT, SPRITE, MULTIPLATFORM, MULTISPRITE, NONE }
    [SerializeField]
    public PlatformType type;

    /// <summary>
    /// Read only in Start, where HINGE_LIGHT here makes the edge a trigger just as the main type
    /// would.
    /// </summary>
    public PlatformType extraModificator = PlatformType.NONE;

    /// <summary>
    /// Supplies the curve list (three control points, a duration and a cos flag per curve),
    /// wrapMode, startTime, pathTime and rayInPathDirection; its own transform position is the
    /// start point of the first curve.
    /// </summary>
    public AnimationPath animationPath;

    public bool optimized;
    public List<int> curvesQuality;
    public List<int> curvesQualityForMesh;

    #region IsActiveConrols
    /// <summary>
    /// Time of being visible
    /// </summary>
	public float lifetime;
    /// <summary>
    /// Time of being invisible
    /// </summary>
    public float unseenTime;
    #endregion

    /// <summary>
    /// When true and a rigidbody exists, movement goes through Rigidbody2D.MovePosition, and the
    /// coroutine reshapes edges against other.
    /// </summary>
    public bool interactive = true;

    /// <summary>
    /// Gates Movement inside the coroutine; WrapMode.Once clears it at the end of the path and
    /// BeginMovement sets it again.
    /// </summary>
    public bool playAnimationAtStart = true;

    public bool isShuriken;

    bool isConnected;

    public bool isMoving;

    /// <summary>
    /// проверять на пересечения с другими платформами каждый N фиксед апдейт (по умолчанию 1)
    /// для оптимизации проверки стыкования.
    /// </summary>
    public int movingPlatformDoEveryNFixedUpdate = 1;

    /// <summary>
    /// When true, CollidersConnectionControl does not trim this edge and decides the connection
    /// from the other edge's indices instead.
    /// </summary>
    public bool fusionWithMovingPlatform;

    /// <summary>
    /// Fluid game object at the platform
    /// </summary>
    public FluidEdge fluid;

    /// <summary>
    /// Position at the last overlap check; the coroutine reshapes edges only when the position
    /// differs from it, and in ping-pong mode the difference gives the ray direction.
    /// </summary>
    UnityEngine.Vector3 previousPosition = UnityEngine.Vector3.zero;

    Rigidbody2D rigidbody;

    /// <summary>
    /// Rotates 90 degrees clockwise, so (1,0) becomes (0,-1); normalised, it gives the sideways
    /// offset of each collider segment.
    /// </summary>
    static Vector2 Perpendicular2d(Vector2 v)
    {
        return new Vector2(v.y, -v.x);
    }




    /// <summary>
    /// Child name that lets RemoveDistanceMesh find the generated mesh object again.
    /// </summary>
    const string DISTANCE_MESH_GAME_OBJECT_NAME = "distance_mesh";

    /// <summary>
    /// Destroys every direct child with that name; DestroyImmediate shrinks the child list at once,
    /// so i-- makes the loop re-check the index that the next child has moved into.
    /// </summary>
    public void RemoveDistanceMesh()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (transform.GetChild(i).name == DISTANCE_MESH_GAME_OBJECT_NAME)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
                i--;
            }
        }
    }

    /// <summary>
    /// Sets z scale to 1 on the object and on each ancestor up to the root, so the new child's
    /// world z placement is not scaled by any parent.
    /// </summary>
    void AlignZ(Transform obj)
    {
        if (obj.localScale.z != 1f)
            obj.localScale = new Vector3(obj.localScale.x, obj.localScale.y, 1);
        if (obj.parent != null)
        {
            AlignZ(obj.parent);
        }
    }
    /// <summary>
    /// Builds a strip of width distanceMeshSize on both sides of the collider polyline, with uv 0
    /// on the line and uv 1 at the outer rim, so the material can shade by distance. Any earlier
    /// strip is removed first, and the method stops with a warning when there is no edge collider.
    /// </summary>
    public void GenerateDistanceMesh(float distanceMeshSize, Material distanceMeshMaterial, float fluidZ)
    {
        RemoveDistanceMesh();
        EdgeCollider2D collider = GetComponent<EdgeCollider2D>();
        if (collider == null)
        {
            Debug.LogWarning("Missing platform collider");
            return;
        }
        AlignZ(transform);
        GameObject platformsDistanceGameObject = new GameObject(DISTANCE_MESH_GAME_OBJECT_NAME);
        platformsDistanceGameObject.transform.parent = gameObject.transform;

        // Zero local position keeps x and y on the platform; the next line then sets world depth
        // to fluidZ.
        platformsDistanceGameObject.transform.localPosition = new Vector3(0, 0, 0);
        platformsDistanceGameObject.transform.position = new Vector3(platformsDistanceGameObject.transform.position.x, platformsDistanceGameObject.transform.position.y, fluidZ);
        platformsDistanceGameObject.transform.localEulerAngles = new Vector3(0, 0, 0);
        platformsDistanceGameObject.transform.localScale = new Vector3(1, 1, 1);

        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        // Appends a vertex with a normal fixed along -z and returns its index for use in
        // triangles.
        Func<Vector2, Vector2, int> addVertex = (v, uvCoords) =>
        {
            vertices.Add(new Vector3(v.x, v.y));
            normals.Add(new Vector3(0, 0, -1));
            uv.Add(uvCoords);
            return vertices.Count - 1;
        };

        List<int> triangles = new List<int>();
        // Stores the indices in reverse, so each triangle winds opposite to the argument order.
        Action<int, int, int> addTriangle = (i1, i2, i3) =>
        {
            triangles.Add(i3);
            triangles.Add(i2);
            triangles.Add(i1);
        };

        // a and d lie on the line with uv (0,0), b and c on the rim with uv (1,1); the quad is
        // split into triangles a-b-c and c-d-a.
        Action<Vector2, Vector2, Vector2, Vector2> addQuad = (a, b, c, d) =>
        {
            int aIndex = addVertex(a, new Vector2(0, 0));
            int bIndex = addVertex(b, new Vector2(1, 1));
            int cIndex = addVertex(c, new Vector2(1, 1));
            int dIndex = addVertex(d, new Vector2(0, 0));
            addTriangle(aIndex, bIndex, cIndex);
            addTriangle(cIndex, dIndex, aIndex);
        };

        // Collider points are local, so the world width is divided by world x scale, and that one
        // factor is used for both axes; size 2 with lossyScale.x of -4 gives 0.5 local units.
        float distanceMeshAbsoluteSize = distanceMeshSize / Mathf.Abs(transform.lossyScale.x);

        List<Vector2> perps = new List<Vector2>();
        // Each segment gets one quad on its +perp side and one on its -perp side; the second quad
        // lists its corners in reverse so both halves end up with the same facing.
        for (int i = 0; i < collider.pointCount - 1; ++i)
        {
            Vector2 current = collider.points[i];
            Vector2 next = collider.points[i + 1];
            Vector2 perp = Perpendicular2d(next - current).normalized;
            Vector2 current2 = current + perp * distanceMeshAbsoluteSize;
            Vector2 next2 = next + perp * distanceMeshAbsoluteSize;
            addQuad(current, current2, next2, next);

            Vector2 current3 = current - perp * distanceMeshAbsoluteSize;
            Vector2 next3 = next - perp * distanceMeshAbsoluteSize;
            addQuad(next, next3, current3, current);
            perps.Add(perp);
        }
        // Gives the last point a following normal: its wedge spans from the last segment's normal
        // to the first segment's, which closes the corner where the line's end meets its start.
        perps.Add(perps[0]);

        // Segments meeting at an angle leave a wedge-shaped gap between their bands; each point
        // gets one fan triangle per side from its own position to the two offset corners, with rim
        // uvs of 1.
        for (int i = 1; i < collider.pointCount; ++i)
        {
            Vector2 linePoint = collider.points[i];
            Vector2 a = linePoint + perps[i - 1] * distanceMeshAbsoluteSize;
            Vector2 b = linePoint + perps[i] * distanceMeshAbsoluteSize;
            int linePointIndex = addVertex(linePoint, new Vector2(0, 0));
            int aIndex = addVertex(a, new Vector2(1, 1));
            int bIndex = addVertex(b, new Vector2(1, 1));
            addTriangle(linePointIndex, aIndex, bIndex);

            Vector2 a1 = linePoint - perps[i - 1] * distanceMeshAbsoluteSize;
            Vector2 b1 = linePoint - perps[i] * distanceMeshAbsoluteSize;
            int a1Index = addVertex(a1, new Vector2(1, 1));
            int b1Index = addVertex(b1, new Vector2(1, 1));
            addTriangle(linePointIndex, b1Index, a1Index);
        }

        platformsDistanceGameObject.AddComponent<MeshRenderer>();
        platformsDistanceGameObject.AddComponent<MeshFilter>();

        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.normals = normals.ToArray();
        mesh.uv = uv.ToArray();
        platformsDistanceGameObject.GetComponent<MeshFilter>().mesh = mesh;

        platformsDistanceGameObject.GetComponent<MeshRenderer>().material = distanceMeshMaterial;
    }
    /// <summary>
    /// Written by CollidersConnectionControl on both this platform and the one it overlaps.
    /// </summary>
    public bool connectedWithOtherPlatform
    {
        get { return isConnected; }
        set { isConnected = value; }
    }

    /// <summary>
    /// Combined edge might be null
    /// </summary>
    public EdgeCollider2D combineEdge;

    /// <summary>
    /// True when this edge has been squeezed entirely inside other; if it is already true at Start,
    /// all points are collapsed onto the middle one.
    /// </summary>
    public bool insideOtherPlatform;
    /// <summary>
    /// Awake switches off the edge colliders of these platforms.
    /// </summary>
    public Platform[] children;
    public EdgeCollider2D edge;
    public EdgeCollider2D lastActiveEdge;
    [SerializeField]
    public EdgeUtil edgeProperties;

    [Serializable]
    public struct EdgeUtil
    {
        public int quality;
        public int pointCount;
        public int start;
        public Vector2[] points;
    }

    /// <summary>
    /// Edge this platform merges with; Start points the other platform's own other field back here
    /// and appends its first point to its end, closing its outline.
    /// </summary>
    public EdgeCollider2D other;
    public EdgeCollider2D[] others;
    /// <summary>
    /// Reference copy of the points; reshaping writes points back from here when they come out of
    /// the overlap. Start pads this platform's copy with a duplicate at each end.
    /// </summary>
    public Vector2[] originalPoints;

    /// <summary>
    /// Indices of the first and last points of this edge that lie outside other; points before the
    /// start index or after the finish index are collapsed onto them. The other* pair does the same
    /// for the other edge.
    /// </summary>
    int currentPointFromStart;
    int currentPointFromFinish;
    int otherCurrentPointFromStart;
    int otherCurrentPointFromFinish;

    Vector2[] points;

    /// <summary>
    /// DEATH makes the current edge a trigger, SPRITE removes the edge collider immediately, and
    /// any other value only stores the type.
    /// </summary>
    public PlatformType Type
    {
        get { return type; }
        set
        {
            type = value;
            switch (type)
            {
                case PlatformType.DEATH:

                    if (GetComponent<EdgeCollider2D>())
                    {
                        GetComponent<EdgeCollider2D>().isTrigger = true;
                    }
                    break;
                case PlatformType.STATIC:

                    if (GetComponent<EdgeCollider2D>())
                    {
                    }
                    break;
                case PlatformType.SPRITE:

                    if (GetComponent<EdgeCollider2D>())
                    {
                        DestroyImmediate(GetComponent<EdgeCollider2D>());
                    }
                    break;
                case PlatformType.MOVING:

                    break;
                case PlatformType.HINGE_LIGHT:

                    break;
            }
        }
    }

    public bool mainPlatform;

    bool isDisabledOnAwake;

    DynamicEdgeUtil util;

    /// <summary>
    /// Starts a path that was held back; gravity is set only when interactive and a rigidbody has
    /// been found.
    /// </summary>
    public void BeginMovement()
    {
        isMoving = true;
        playAnimationAtStart = true;
        if (interactive && rigidbody)
        {
            rigidbody.gravityScale = 1;
        }
    }
    /// <summary>
    /// Sums the durations of all curves; durations 2, 3 and 1.5 give 6.5.
    /// </summary>
    public float GetFullTimeOfAnimation()
    {
        float time = 0;
        foreach (var p in animationPath.animationPath)
        {
            time += p.time;
        }
        return time;
    }
    /// <summary>
    /// Places the platform at an absolute path time. Times past the total are wrapped for PingPong
    /// and Loop; for any other wrap mode the platform stays where it is. The loop then subtracts
    /// curve durations until one contains the time, and evaluates that curve at the time scaled to
    /// 0..1.
    /// </summary>
    public void SetPosition(float time)
    {
        float fullTimeOfAnimation = GetFullTimeOfAnimation();

        if (time > fullTimeOfAnimation)
        {
            if (animationPath.wrapMode == WrapMode.PingPong)
            {
                // With a total of 6, time 14 gives wrapValue 2 (even), so time becomes 2; time 9
                // gives wrapValue 1 (odd), so it mirrors to 6-(9-6)=3, running back along the
                // path.
                int wrapValue = (int)(time / fullTimeOfAnimation);
                if (wrapValue % 2 == 0)
                {
                    time -= fullTimeOfAnimation * wrapValue;
                }
                else
                {
                    time = fullTimeOfAnimation - (time - fullTimeOfAnimation * wrapValue);
                }
            }
            else if (animationPath.wrapMode == WrapMode.Loop)
            {
                int wrapValue = (int)(time / fullTimeOfAnimation);
                time -= fullTimeOfAnimation * wrapValue;
            }
            else return;
        }
        for (int i = 0; i < animationPath.animationPath.Count; ++i)
        {
            if (time > animationPath.animationPath[i].time)
            {
                time -= animationPath.animationPath[i].time;
                continue;
            }
            else
            {
                time = time * (1 / animationPath.animationPath[i].time);

                // Each curve starts at the previous curve's third control point, or at the path's
                // transform for the first, so the curves chain end to start; t here is linear,
                // without the cos easing Movement applies.
                Vector3 position = CalculateBezierPoint(time,
                    i == 0 ? animationPath.transform.position : animationPath.animationPath[(i - 1)].points[2].transform.position,
                    animationPath.animationPath[i].points[0].transform.position, animationPath.animationPath[i].points[1].transform.position,
                    animationPath.animationPath[i].points[2].transform.position);
                // Keeps the platform's own depth, since the control points carry their own z.
                position.z = transform.position.z;
                transform.position = position;

                break;
            }
        }
    }

    #region IsActiveControls
    /// <summary>
    /// Current visible state of a timed platform; Start applies it before the first switch.
    /// </summary>
    public bool activity = true;
    /// <summary>
    /// Flips the collider and renderer, then schedules itself again by name, after lifetime once
    /// shown or after unseenTime once hidden, so the cycle keeps going after Start's first Invoke.
    /// </summary>
    private void SwitchActivity()
    {
        activity = !activity;
        MeshRenderer mesh = GetComponent<MeshRenderer>();
        GetComponent<EdgeCollider2D>().enabled = activity;
        mesh.enabled = activity;
        if (!activity)
        {
            // On hiding, the character's world flag is changed only when this platform was the
            // last it left: out of the black world for a BLACK platform, into it for a WHITE one.
            if ((Character.lastExitPlatform == this))
            {
                if (Character.Instance.InBlackWorld)
                {
                    if (color == Colour.BLACK)
                        Character.Instance.InBlackWorld = false;
                }
                else if (color == Colour.WHITE)
                    Character.Instance.InBlackWorld = true;
            }
        }
        else
        {
            // On reappearing around the character, the world flag flips for a black or white
            // platform, and this platform is recorded as the last one the character left.
            if (Character.Instance.IntoContour(GetComponent<EdgeCollider2D>(), false))
            {
                if (Character.Instance.InBlackWorld)
                {
                    if (color == Colour.BLACK)
                    {
                        Character.Instance.InBlackWorld = false;
                        Character.lastExitPlatform = this;
                    }
                    else if (color == Colour.WHITE)
                    {
                        Character.Instance.InBlackWorld = false;
                        Character.lastExitPlatform = this;
                    }
                }
                else
                {
                    if (color == Materia.Colour.WHITE)
                    {
                        Character.Instance.InBlackWorld = true;
                        Character.lastExitPlatform = this;
                    }
                    else if (color == Materia.Colour.BLACK)
                    {
                        Character.Instance.InBlackWorld = true;
                        Character.lastExitPlatform = this;
                    }
                }
            }
        }
        Invoke("SwitchActivity", activity ? lifetime : unseenTime);
    }
    #endregion

    /// <summary>
    /// Reshapes this edge and the other edge where they overlap. Parity ray tests find the points
    /// of each edge that lie inside the other outline. Points that go inside are stacked on the
    /// nearest outside point, and points that come back out are restored from originalPoints.
    /// Finally the method updates insideOtherPlatform and the connection flags, and when the two
    /// are connected it moves this edge's end points onto the other edge's boundary points.
    /// </summary>
    void CollidersConnectionControl(Vector2 dir, bool moving = true)
    {
        EdgeCollider2D edge = GetComponent<EdgeCollider2D>();
        bool moved = false; bool deminished = false;

        points = edge.points;

        // The other edge's first point is made equal to its last, which Start set to the closing
        // copy of the first point, so its outline stays closed.
        Vector2[] otherPoints = other.points;
        otherPoints[0] = otherPoints[otherPoints.Length - 1];
        other.points = otherPoints;

        // Clamps indices left over from earlier calls so that they index inside the array.
        if (currentPointFromStart >= points.Length)
            currentPointFromStart = points.Length - 1;

        if (currentPointFromFinish < 0)
            currentPointFromFinish = 0;

        // Start padded originalPoints with a duplicate at each end, so slots 0 and Length-1 are
        // free to follow the current start and finish points.
        points[0] = originalPoints[currentPointFromStart];
        points[points.Length - 1] = originalPoints[currentPointFromFinish];

        /*Часть идентификации точек с которыми будет соединяться this*/
        if (!fusionWithMovingPlatform)
        {
            // Walks the start index inward while its point lies inside other; it stops on meeting
            // the finish index so the two cannot cross.
            while (IntoContour(other, transform.TransformPoint(points[currentPointFromStart].x, points[currentPointFromStart].y, 0), dir))
            {
                if (currentPointFromStart == currentPointFromFinish)
                    break;

                currentPointFromStart++;
                moved = true;

                if (currentPointFromStart >= points.Length)
                {
                    currentPointFromStart = points.Length - 1;
                    break;
                }
            }

            while (IntoContour(other, transform.TransformPoint(points[currentPointFromFinish].x, points[currentPointFromFinish].y, 0), dir))
            {
                if (currentPointFromFinish == currentPointFromStart)
                    break;

                currentPointFromFinish--;
                deminished = true;

                if (currentPointFromFinish < 0)
                {
                    currentPointFromFinish = 0;
                    break;
                }
            }

            // Points 1 up to start-1 are collapsed onto the start point; slot 0 was already set
            // above.
            if (moved)
            {
                for (int i = 1; i < currentPointFromStart; i++)
                {
                    points[i] = points[currentPointFromStart];
                }
            }
            else
            {
                // The start point is outside, so the index steps back toward 0 while earlier
                // original points are outside too. With start 5, points 4 and 3 outside and point
                // 2 inside, start becomes 3, points 3..5 are restored, and points 1..2 are set to
                // point 3.
                if (currentPointFromStart > 0)
                {
                    int oldCurrentPointFromStart = currentPointFromStart;
                    while (!IntoContour(other, transform.TransformPoint(originalPoints[currentPointFromStart - 1].x, originalPoints[currentPointFromStart - 1].y, 0), dir))
                    {
                        currentPointFromStart--;
                        moved = true;
                        if (currentPointFromStart <= 0)
                            break;
                        if (currentPointFromStart == currentPointFromFinish) break;
                    }
                    if (moved)
                    {
                        for (int i = oldCurrentPointFromStart; i >= currentPointFromStart; i--)
                        {
                            points[i] = originalPoints[i];

                        }
                        for (int i = 1; i < currentPointFromStart; i++)
                        {
                            points[i] = points[currentPointFromStart];

                        }
                    }

                }
            }

            // Mirrors the start side; the loops stop at pointCount-2 so the last slot stays free
            // for the end point.
            if (deminished)
            {
                for (int i = edge.pointCount - 2; i > currentPointFromFinish; i--)
                {
                    points[i] = points[currentPointFromFinish];
                }
            }
            else
            {
                if (currentPointFromFinish < points.Length - 1)
                {

                    int oldCurrentPointFromFinish = currentPointFromFinish;
                    while (!IntoContour(other, transform.TransformPoint(originalPoints[currentPointFromFinish + 1].x, originalPoints[currentPointFromFinish + 1].y, 0), dir))
                    {
                        currentPointFromFinish++;

                        deminished = true;
                        if (currentPointFromFinish >= points.Length - 1)
                            break;
                        if (currentPointFromFinish == currentPointFromStart) break;
                    }
                    if (deminished)
                    {
                        for (int i = oldCurrentPointFromFinish; i <= currentPointFromFinish; i++)
                        {
                            points[i] = originalPoints[i];

                        }
                        for (int i = edge.pointCount - 2; i > currentPointFromFinish; i--)
                        {
                            points[i] = points[currentPointFromFinish];
                        }

                    }
                }
            }


        }

        edge.points = points;

        // The reverse test casts from the other edge toward this one, so the ray is flipped unless
        // the path says to cast along the direction of travel.
        if (!animationPath.rayInPathDirection)
            dir = -dir;
        Platform otherPlatformScript = other.gameObject.GetComponent<Platform>();
        otherPoints[0] = otherPlatformScript.originalPoints[otherCurrentPointFromStart];

        moved = deminished = false;

        while (IntoContour(edge, other.transform.TransformPoint(otherPoints[otherCurrentPointFromStart].x, otherPoints[otherCurrentPointFromStart].y, 0), dir))
        {

            otherCurrentPointFromStart++;
            moved = true;
            if (otherCurrentPointFromStart >= otherPoints.Length)
            {
                otherCurrentPointFromStart = otherPoints.Length - 1;
                break;
            }
        }
        int touched1 = 0;
        int touched2 = 0;

        // A finish index past the end of the other edge's points is reset to 0 before the tests.
        if (otherCurrentPointFromFinish >= otherPoints.Length)
            otherCurrentPointFromFinish = 0;

        while (IntoContour(edge, other.transform.TransformPoint(otherPoints[otherCurrentPointFromFinish].x, otherPoints[otherCurrentPointFromFinish].y, 0), dir, out touched1))
        {
            touched2 = touched1;
            otherCurrentPointFromFinish--;
            deminished = true;
            if (otherCurrentPointFromFinish < 0)
            {
                otherCurrentPointFromFinish = 0;
                break;
            }
        }

        touched1 = touched2;
        if (moved)
        {
            for (int i = 0; i < otherCurrentPointFromStart; i++)
            {
                otherPoints[i] = otherPoints[otherCurrentPointFromStart];
            }
        }
        else
        {
            if (otherCurrentPointFromStart > 0)
            {
                int oldOtherCurrentPointFromStart = otherCurrentPointFromStart;
                while (!IntoContour(edge, other.transform.TransformPoint(otherPlatformScript.originalPoints[otherCurrentPointFromStart - 1].x,
                    otherPlatformScript.originalPoints[otherCurrentPointFromStart - 1].y, 0), dir))
                {
                    otherCurrentPointFromStart--;
                    moved = true;
                    if (otherCurrentPointFromStart <= 0)
                        break;
                }
                if (moved)
                {
                    for (int i = oldOtherCurrentPointFromStart; i >= otherCurrentPointFromStart; i--)
                    {
                        otherPoints[i] = otherPlatformScript.originalPoints[i];

                    }
                }
            }
        }

        if (deminished)
        {
            for (int i = other.pointCount - 1; i > otherCurrentPointFromFinish; i--)
            {
                otherPoints[i] = otherPoints[otherCurrentPointFromFinish];
            }
        }
        else
        {
            if (otherCurrentPointFromFinish < other.pointCount - 1)
            {
                int oldOtherCurrentPointFromFinish = otherCurrentPointFromFinish;
                while (!IntoContour(edge, other.transform.TransformPoint(otherPlatformScript.originalPoints[otherCurrentPointFromFinish + 1].x,
                    otherPlatformScript.originalPoints[otherCurrentPointFromFinish + 1].y, 0), dir))
                {
                    otherCurrentPointFromFinish++;

                    deminished = true;
                    if (otherCurrentPointFromFinish >= otherPoints.Length - 1)
                        break;
                }
                if (deminished)
                {

                    for (int i = oldOtherCurrentPointFromFinish; i <= otherCurrentPointFromFinish; i++)
                    {
                        otherPoints[i] = otherPlatformScript.originalPoints[i];

                    }
                }
            }
        }

        // This edge counts as inside when both indices have met, or when start reached the end
        // while finish reached 0; entering that state also clears the connection.
        if (type != PlatformType.HINGE_LIGHT)
            if ((currentPointFromFinish == 0 && currentPointFromStart == points.Length - 1) || (currentPointFromStart == currentPointFromFinish))
            {
                if (!insideOtherPlatform)
                {
                    insideOtherPlatform = true;
                    connectedWithOtherPlatform = false;
                }
            }
            else
            {
                if (insideOtherPlatform)
                {
                    insideOtherPlatform = false;
                }
            }

        other.points = otherPoints;

        // A connection exists when the deciding edge has been trimmed at all (fused platforms look
        // at the other edge, others at this one); an untrimmed edge means no connection on both
        // platforms.
        if (fusionWithMovingPlatform)
        {
            if (insideOtherPlatform == false)
            {
                if (otherCurrentPointFromStart == 0 && otherCurrentPointFromFinish == otherPoints.Length - 1)
                {
                    if (connectedWithOtherPlatform == true)
                        connectedWithOtherPlatform = false;
                    if (other.GetComponent<Platform>().connectedWithOtherPlatform == true)
                        other.GetComponent<Platform>().connectedWithOtherPlatform = false;
                }
                else
                {
                    if (connectedWithOtherPlatform == false)
                        connectedWithOtherPlatform = true;
                    if (other.GetComponent<Platform>().connectedWithOtherPlatform == false)
                        other.GetComponent<Platform>().connectedWithOtherPlatform = true;
                    // Converts other-local boundary points to this local space: the first point
                    // goes to other's finish point and the last to other's start point, so the two
                    // outlines join across the overlap.
                    points[0] = this.transform.InverseTransformPoint(other.transform.TransformPoint(otherPoints[otherCurrentPointFromFinish]));
                    points[points.Length - 1] = this.transform.InverseTransformPoint(other.transform.TransformPoint(otherPoints[otherCurrentPointFromStart]));
                }
            }
            else
            {
                if (connectedWithOtherPlatform == true)
                    connectedWithOtherPlatform = false;
                if (other.GetComponent<Platform>().connectedWithOtherPlatform == true)
                    other.GetComponent<Platform>().connectedWithOtherPlatform = false;
            }

        }
        else
        {
            if (insideOtherPlatform == false)
            {
                if (currentPointFromStart == 0 && currentPointFromFinish == points.Length - 1)
                {
                    if (connectedWithOtherPlatform == true)
                        connectedWithOtherPlatform = false;
                    if (other.GetComponent<Platform>().connectedWithOtherPlatform == true)
                        other.GetComponent<Platform>().connectedWithOtherPlatform = false;
                }
                else
                {
                    if (connectedWithOtherPlatform == false)
                        connectedWithOtherPlatform = true;
                    if (other.GetComponent<Platform>().connectedWithOtherPlatform == false)
                        other.GetComponent<Platform>().connectedWithOtherPlatform = true;
                    points[0] = this.transform.InverseTransformPoint(other.transform.TransformPoint(otherPoints[otherCurrentPointFromFinish]));
                    points[points.Length - 1] = this.transform.InverseTransformPoint(other.transform.TransformPoint(otherPoints[otherCurrentPointFromStart]));
                }
            }
            else
            {
                if (connectedWithOtherPlatform == true)
                    connectedWithOtherPlatform = false;
                if (other.GetComponent<Platform>().connectedWithOtherPlatform == true)
                    other.GetComponent<Platform>().connectedWithOtherPlatform = false;
            }
        }

        // Written a second time because the end points may have changed after the write above.
        edge.points = points;
        return;
    }
    /// <summary>
    /// Even-odd inside test against one collider. The collider moves onto the TempPlatform layer,
    /// which is the only layer the ray can hit. The ray is recast from 0.0001 past each hit until
    /// it misses, and the layer is restored afterward. Two crossings mean outside and three mean
    /// inside; each cast reaches only 100 units from its origin.
    /// </summary>
    public bool IntoContour(Collider2D edge, Vector2 origin, Vector2 dir)
    {
        int layer = edge.gameObject.layer;
        edge.gameObject.layer = LayerMask.NameToLayer("TempPlatform");
        bool found = false;
        int number = 0;

        while (!found)
        {
            RaycastHit2D hit = Physics2D.Raycast(origin, dir, 100, 1 << LayerMask.NameToLayer("TempPlatform"));
            if (hit)
            {
                number++;
                origin = hit.point + (dir * 0.0001f);

            }
            else found = true;//do not visit end of collider, cause it can be two intersections

        }
        edge.gameObject.layer = layer;
        return (number % 2) == 0 ? false : true;
    }
    /// <summary>
    /// Same test, also reporting the crossing count through touchContour, which stays 0 when
    /// nothing was hit.
    /// </summary>
    bool IntoContour(Collider2D edge, Vector2 origin, Vector2 dir, out int touchContour)
    {
        int layer = edge.gameObject.layer;
        edge.gameObject.layer = LayerMask.NameToLayer("TempPlatform");
        bool found = false;
        int number = 0;
        touchContour = 0;
        while (!found)
        {
            RaycastHit2D hit = Physics2D.Raycast(origin, dir, 100, 1 << LayerMask.NameToLayer("TempPlatform"));
            if (hit)
            {
                number++;
                origin = hit.point + (dir * 0.0001f);


            }
            else found = true;//do not visit end of collider, cause it can be two intersections

        }
        edge.gameObject.layer = layer;
        if (number > 0)
            touchContour = number;
        return (number % 2) == 0 ? false : true;
    }
    bool isRunningCoroutine;
    IEnumerator movement;

    /// <summary>
    /// Turns off the edge colliders of child platforms and logs the name of any child that has
    /// none. It then fixes a zero z scale, remembers whether the collider started disabled so the
    /// visibility callbacks leave it alone, and caches the rigidbody.
    /// </summary>
    void Awake()
    {
        if (children != null)
        {
            try
            {

                foreach (Platform p in children)
                {
                    if (!p.GetComponent<EdgeCollider2D>())
                    {
                        Debug.LogError(p.name);
                        continue;
                    }
                    if (p.GetComponent<EdgeCollider2D>().enabled)
                    {
                        p.GetComponent<EdgeCollider2D>().enabled = false;
                    }
                }

            }
            catch (Exception)
            {
                Debug.LogError(name);
            }
        }

        if (transform.localScale.z == 0)
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);
        }



        Collider2D collider = GetComponent<Collider2D>();
        if (collider)
        {
            isDisabledOnAwake = !collider.enabled;
        }
        rigidbody = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Disables the collider while no camera renders this object, unless it started disabled or the
    /// global switch is off.
    /// </summary>
    void OnBecameInvisible()
    {
        if (!isDisabledOnAwake && isCollidersControls)
        {
            Collider2D collider = GetComponent<Collider2D>();
            if (collider)
            {
                collider.enabled = false;
            }
        }
    }

    void OnBecameVisible()
    {
        if (!isDisabledOnAwake && isCollidersControls)
        {
            Collider2D collider = GetComponent<Collider2D>();
            if (collider)
            {
                collider.enabled = true;
            }
        }
    }

    /// <summary>
    /// OnDisable and OnEnable stop and restart the movement coroutine of a moving platform;
    /// isRunningCoroutine keeps Start and OnEnable from starting a second copy.
    /// </summary>
    void OnDisable()
    {
        if (type == PlatformType.MOVING)
        {
            if (isRunningCoroutine)
            {
                isRunningCoroutine = false;
                StopCoroutine(movement);
            }
        }
    }

    void OnEnable()
    {
        if (type == PlatformType.MOVING)
        {
            if (!isRunningCoroutine)
            {
                isRunningCoroutine = true;
                StartCoroutine(movement = MovementFixedUpdate());
            }
        }
    }

    void Start()
    {

        // Hinge-light platforms use a trigger edge, so they report contacts without blocking
        // movement.
        if (type == PlatformType.HINGE_LIGHT || extraModificator == PlatformType.HINGE_LIGHT)
        {
            GetComponent<EdgeCollider2D>().isTrigger = true;
        }

        if (type == PlatformType.MOVING)
        {

            // Loads the control points of the current curve only in play mode.
            if (Application.isPlaying)
            {
                p0 = animationPath.transform.position;
                p1 = animationPath.animationPath[currentCurve].points[0].transform.position;
                p2 = animationPath.animationPath[currentCurve].points[1].transform.position;
                p3 = animationPath.animationPath[currentCurve].points[2].transform.position;
                limitTimeForCurrentCurve = animationPath.animationPath[currentCurve].time;
            }

            if (gameObject.CompareTag("Death"))
            {
                GetComponent<Collider2D>().isTrigger = true;
            }

            // Interactive platforms get a kinematic body with zero gravity so that MovePosition
            // alone moves them.
            if (interactive)
            {
                if (!rigidbody)
                {

                    rigidbody = gameObject.AddComponent<Rigidbody2D>();
                }

                if (!playAnimationAtStart)
                {
                    rigidbody.gravityScale = 0;
                }
                else
                {
                    isMoving = true;
                }
                rigidbody.isKinematic = true;
                rigidbody.gravityScale = 0;

            }

            previousPosition = transform.position;

            // Starts partway along the path. For curves of 2 and 3 seconds, a startTime of 3
            // selects curve 1 at animationTime 1/3. SetPosition places the platform there, the
            // curve's control points are reloaded, and previousPosition is reset so the first step
            // does not count as movement.
            if (animationPath.startTime > 0)
            {
                float startTime = animationPath.startTime;
                for (int i = 0; i < animationPath.animationPath.Count; ++i)
                {
                    if (startTime > animationPath.animationPath[i].time)
                    {
                        startTime -= animationPath.animationPath[i].time;
                        continue;
                    }
                    else
                    {
                        animationTime = startTime * (1 / animationPath.animationPath[i].time);
                        currentCurve = i;
                        SetPosition(animationPath.startTime);

                        if (i > 0)
                        {
                            p0 = animationPath.animationPath[currentCurve - 1].points[2].transform.position;
                        }
                        p1 = animationPath.animationPath[currentCurve].points[0].transform.position;
                        p2 = animationPath.animationPath[currentCurve].points[1].transform.position;
                        p3 = animationPath.animationPath[currentCurve].points[2].transform.position;
                        limitTimeForCurrentCurve = animationPath.animationPath[currentCurve].time;
                        previousPosition = transform.position;
                        break;

                    }

                }
            }

            util = GetComponent<DynamicEdgeUtil>();

            // Connects the overlap partners: each partner edge points back here, gets its first
            // point appended, and keeps that array as its originals. This edge is padded with a
            // duplicate at each end, so points [a,b,c,d] become [a,a,b,c,d,d].
            if (other)
            {
                currentPointFromFinish = GetComponent<EdgeCollider2D>().pointCount - 1;
                otherCurrentPointFromFinish = other.pointCount - 1;

                if (util != null && util.enabled)
                {
                    foreach (DynamicEdgeUtil.Iteration i in util.iter)
                    {
                        EdgeCollider2D edge = i.edge;
                        edge.GetComponent<Platform>().other = GetComponent<EdgeCollider2D>();

                        List<Vector2> list = new List<Vector2>(edge.points);
                        list.Add(edge.points[0]);
                        Platform otherScript = edge.GetComponent<Platform>();

                        Vector2[] ar = list.ToArray();
                        edge.points = ar;
                        otherScript.originalPoints = ar;
                    }
                }
                else
                {
                    other.GetComponent<Platform>().other = GetComponent<EdgeCollider2D>();

                    List<Vector2> list = new List<Vector2>(other.points);
                    list.Add(other.points[0]);
                    Platform otherScript = other.GetComponent<Platform>();

                    Vector2[] ar = list.ToArray();
                    other.points = ar;
                    otherScript.originalPoints = ar;
                }

                originalPoints = new Vector2[GetComponent<EdgeCollider2D>().pointCount + 2];
                Array.Copy(GetComponent<EdgeCollider2D>().points, 0, originalPoints, 1, GetComponent<EdgeCollider2D>().pointCount);
                originalPoints[0] = originalPoints[1];
                originalPoints[originalPoints.Length - 1] = originalPoints[originalPoints.Length - 2];
                GetComponent<EdgeCollider2D>().points = originalPoints;
                // A platform that starts inside the other collapses all points onto the middle
                // one, index 3 for six points, and both indices start there.
                if (insideOtherPlatform)
                {
                    Vector2[] v = GetComponent<EdgeCollider2D>().points;

                    currentPointFromStart = currentPointFromFinish = v.Length / 2;
                    for (int i = 0; i < v.Length; i++)
                    {
                        v[i] = v[currentPointFromStart];
                    }
                    GetComponent<EdgeCollider2D>().points = v;



                }

            }

            if (!isRunningCoroutine)
            {
                isRunningCoroutine = true;
                StartCoroutine(movement = MovementFixedUpdate());
            }
        }
        else
        {
            // A non-moving platform switches this component off when the character raises
            // CollectedFinalSymbolEvent.
            if (Character.Instance != null)
                Character.Instance.CollectedFinalSymbolEvent += () =>
                {
                    this.enabled = false;
                };
        }

        #region IsActive Controls
        // Timed switching runs only when both durations are positive; an active platform first
        // switches after lifetime.
        if (lifetime > 0 && unseenTime > 0)
        {
            MeshRenderer mesh = GetComponent<MeshRenderer>();
            GetComponent<EdgeCollider2D>().enabled = activity;
            mesh.enabled = activity;
            Invoke("SwitchActivity", activity ? lifetime : unseenTime);
        }
        #endregion

        // Shuriken scaling tweens back to this x scale after shrinking.
        originalScale = transform.localScale.x;
    }

    /// <summary>
    /// Waits N fixed steps between runs, so with N 3 and a fixed step of 0.02 it runs every 0.06
    /// seconds; Movement multiplies its step by N to keep the same speed.
    /// </summary>
    IEnumerator MovementFixedUpdate()
    {
        while (isRunningCoroutine)
        {
            for (int i = 0; i < movingPlatformDoEveryNFixedUpdate; ++i)
            {
                yield return new WaitForFixedUpdate ();
            }

            if (playAnimationAtStart)
            {
                Movement();
            }

            if (interactive && other && previousPosition != transform.position)
            {

                // By default the ray points toward the other platform's centre; for ping-pong
                // paths with rays along the direction of travel it follows the latest motion,
                // flipped during the forward leg or according to util.Current.
                Vector3 dir = (other.transform.position - transform.position).normalized;
                if (animationPath.rayInPathDirection && animationPath.wrapMode == WrapMode.PingPong)
                {
                    if (util != null && util.enabled)
                    {
                        dir = (transform.position - previousPosition).normalized;
                        if ((pingPong && util.Current == 0) || (!pingPong && util.Current == 1))
                            dir = -dir;
                    }
                    else
                    {
                        dir = (transform.position - previousPosition).normalized;
                        if (pingPong)
                            dir = -dir;
                    }
                }
                previousPosition = transform.position;
                Debug.DrawLine(transform.position, transform.position + dir * 5);

                CollidersConnectionControl(dir);

            }

        }
    }

    bool pingPong = true;

    /// <summary>
    /// Loads the next curve after one finishes. Loop and Default wrap from the last curve to curve
    /// 0 and snap to the path start. PingPong holds the last curve at time 1 and runs backward, and
    /// it turns forward again past curve 0. Once stops the animation and removes the rigidbody,
    /// returning before any control points are reloaded.
    /// </summary>
    void ApplyNextCurve()
    {

        switch (animationPath.wrapMode)
        {
            case WrapMode.Default:
            case WrapMode.Loop:

                animationTime = 0;
                currentCurve++;
                if (currentCurve >= animationPath.animationPath.Count)
                {
                    currentCurve = 0;
                    p0 = animationPath.transform.position;
                    movementTime = 0;
                    SetPosition(animationTime);
                }
                else
                {
                    p0 = animationPath.animationPath[currentCurve - 1].points[2].transform.position;
                }
                break;
            case WrapMode.PingPong:

                if (pingPong)
                {
                    backPong = false;
                    animationTime = 0;
                    currentCurve++;
                    if (currentCurve >= animationPath.animationPath.Count)
                    {
                        animationTime = 1;
                        currentCurve = animationPath.animationPath.Count - 1;
                        pingPong = false;
                        // Reversing starts from the total path time, so the time passed to the
                        // fluid counts back down from pathTime.
                        movementTime = animationPath.pathTime;
                    }

                    // With one curve the start point comes from this platform's parent position.
                    if (animationPath.animationPath.Count == 1)
                    {
                        p0 = base.transform.parent.position;
                    }
                    else
                    {
                        p0 = animationPath.animationPath[currentCurve > 0 ? currentCurve - 1 : currentCurve].points[2].transform.position;
                    }
                }
                else
                {
                    backPong = true;
                    animationTime = 1;
                    currentCurve--;

                    if (currentCurve < 0)
                    {
                        animationTime = 0;
                        currentCurve = 0;
                        p0 = animationPath.transform.position;
                        pingPong = true;
                        movementTime = 0;
                    }
                    else if (currentCurve == 0)
                    {
                        p0 = animationPath.transform.position;
                    }
                    else
                    {
                        p0 = animationPath.animationPath[currentCurve - 1].points[2].transform.position;
                    }
                }
                break;
            case WrapMode.Once:
                animationTime = 0;
                currentCurve++;
                if (currentCurve >= animationPath.animationPath.Count)
                {
                    currentCurve--;
                    playAnimationAtStart = false;
                    Destroy(rigidbody);
                    return;
                }
                else
                {
                    p0 = animationPath.animationPath[currentCurve - 1].points[2].transform.position;
                }
                break;
        }
        // Keeps the DynamicEdgeUtil component's current index in step with the active curve;
        // MovementFixedUpdate reads it back to choose the ray direction.
        if (util != null && util.enabled)
        {
            util.Current = currentCurve;
        }
        p1 = animationPath.animationPath[currentCurve].points[0].transform.position;
        p2 = animationPath.animationPath[currentCurve].points[1].transform.position;
        p3 = animationPath.animationPath[currentCurve].points[2].transform.position;
        limitTimeForCurrentCurve = animationPath.animationPath[currentCurve].time;
        if (isShuriken)
        {
            transform.DOKill();
            transform.DOScale(originalScale, 1);
        }

    }

    /// <summary>
    /// animationTime is the normalised 0..1 position on curve currentCurve, and
    /// limitTimeForCurrentCurve is that curve's duration in seconds.
    /// </summary>
    int currentCurve;
    float animationTime;
    bool backPong;
    float limitTimeForCurrentCurve = 1f;

    UnityEngine.Vector2 p0, p1, p2, p3;
    float time;

    float originalScale = 1;

    /// <summary>
    /// movementTime is the path time at the start of the current curve; moveTime adds progress
    /// within the curve and is passed to the fluid.
    /// </summary>
    float movementTime;
    float moveTime;

    /// <summary>
    /// Each step advances along the current curve, moves the platform, and reports overall path
    /// time to the fluid. When animationTime has left 0..1, the finished curve's duration is added
    /// to or subtracted from movementTime and ApplyNextCurve loads the next curve. If that ends a
    /// Once path, the step returns without moving.
    /// </summary>
    void Movement()
    {

        if (animationTime > 1 || animationTime < 0)
        {
            if (animationPath.wrapMode == WrapMode.PingPong && pingPong == false)
            {
                movementTime -= animationPath.animationPath[currentCurve].time;
            }
            else
            {
                movementTime += animationPath.animationPath[currentCurve].time;
            }
            ApplyNextCurve();
            if (!playAnimationAtStart)
            {
                return;
            }
            time = limitTimeForCurrentCurve / 10;
        }
        if (isShuriken)
        {
            // From 90% of a curve, a shuriken shrinks to zero over 1.5 seconds; the scale check
            // starts the tween only once per curve.
            if (animationTime >= 0.9f)
            {

                if (transform.localScale.x == originalScale)
                {
                    transform.DOKill();
                    transform.DOScale(0, 1.5f);
                }
            }
        }

        // The cos flag eases the curve in and out: animationTime 0.25 gives 0.5 - cos(pi/4)/2,
        // about 0.146.
        float t = animationPath.animationPath[currentCurve].cos ? 0.5f - Mathf.Cos(Mathf.PI * animationTime) / 2 : animationTime;

        if (interactive && rigidbody)
        {
            // A lerp factor of 1 returns the Bezier point itself.
            rigidbody.MovePosition(Vector2.Lerp(transform.position, CalculateBezierPoint(t, p0, p1, p2, p3), 1f));

        }
        else
        {
            transform.position = Vector2.Lerp(transform.position, CalculateBezierPoint(t, p0, p1, p2, p3), 1f);

        }

        moveTime = 0;
        if (animationPath.wrapMode == WrapMode.PingPong && pingPong == false)
        {

            // Backward, the time left on the curve is subtracted: movementTime 5, duration 2 and
            // animationTime 0.25 give 5 - 1.5 = 3.5; forward the same numbers give 5.5.
            moveTime = movementTime - (animationPath.animationPath[currentCurve].time - animationPath.animationPath[currentCurve].time * animationTime);

        }
        else
        {
            moveTime = movementTime + animationPath.animationPath[currentCurve].time * animationTime;
        }

        if (fluid != null)
        {
            fluid.Move(moveTime);
        }
        if (animationPath.wrapMode == WrapMode.PingPong && pingPong == false)
        {
            // The step is fixedDeltaTime*N/duration; 0.02 with N 1 on a 2-second curve gives 0.01,
            // or 100 steps per curve.
            animationTime -= Time.fixedDeltaTime * movingPlatformDoEveryNFixedUpdate / limitTimeForCurrentCurve;
        }
        else
        {
            animationTime += Time.fixedDeltaTime * movingPlatformDoEveryNFixedUpdate / limitTimeForCurrentCurve;

        }
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t 0 gives p0, t 1 gives p3, and t 0.5 gives (p0 + 3p1 + 3p2
    /// + p3)/8.
    /// </summary>
    static Vector2 CalculateBezierPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {

        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector2 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }

    /// <summary>
    /// Отключает компонент платформы.
    /// </summary>
    private void DisableAfterCombine()
    {
        // Disabling triggers OnDisable, which stops the movement coroutine of a moving platform.
        this.enabled = false;
    }
}
