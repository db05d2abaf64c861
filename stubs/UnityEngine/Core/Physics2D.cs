// Stand-in for Unity's 2D physics (real, without contact solving): Rigidbody2D integrates gravity and velocity
// at each fixed step (MovePosition/MoveRotation apply at the next step); Physics2D.Raycast tests the enabled
// edge, box, circle and polygon colliders of active objects on the mask's layers; IgnoreCollision is
// remembered (plain); LayerMask names; Collision2D for the host to send collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public sealed class Rigidbody2D : Component
    {
        internal Vector2? movePosition;
        internal float? moveRotation;

        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        /// <summary>
        /// Constraints, interpolation and collision detection mode are only stored, and
        /// Rigidbody2D.Step reads none of them, while Unity's simulation uses them.
        /// </summary>
        public RigidbodyConstraints2D constraints { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        /// <summary>
        /// Setting position (and rotation below) moves the Transform at once here, while Unity
        /// writes it to the Transform only after the next physics simulation step.
        /// </summary>
        public Vector2 position
        {
            get { var p = transform.position; return new Vector2(p.x, p.y); }
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, value));
        }

        // Mass is 1: Force adds F * fixedDeltaTime to the velocity, Impulse adds F. Kinematic bodies ignore forces.
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        /// <summary>
        /// The new velocity can be read right after the call here; in Unity a Force-mode force only
        /// reaches the velocity during the next simulation step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (!isKinematic) velocity = velocity + (mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime);
        }
        public void MovePosition(Vector2 position) => movePosition = position;
        public void MoveRotation(float angle) => moveRotation = angle;

        // Dynamic bodies fall (gravity * gravityScale); both dynamic and kinematic ones move by their velocity.
        internal void Step(float dt)
        {
            if (moveRotation.HasValue) { rotation = moveRotation.Value; moveRotation = null; }
            if (!isKinematic) velocity = velocity + Physics2D.gravity * gravityScale * dt;
            if (movePosition.HasValue) { position = movePosition.Value; movePosition = null; }
            else if (velocity.x != 0f || velocity.y != 0f) position = position + velocity * dt;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        internal (double x, double y) World(Vector2 p)
        {
            var w = transform.TransformPoint(new Vector3(p.x + offset.x, p.y + offset.y, 0f));
            return (w.x, w.y);
        }
        internal virtual void Cast(ref Physics2D.Ray ray) { }

        internal void CastPath(ref Physics2D.Ray ray, IList<Vector2> pts, bool closed)
        {
            if (pts.Count < 2) return;
            var w = new (double x, double y)[pts.Count];
            for (int i = 0; i < w.Length; i++) w[i] = World(pts[i]);
            if (closed && Physics2D.Inside(ray.ox, ray.oy, w)) { ray.Hit(this, 0, -ray.dx, -ray.dy); return; }
            for (int i = 0; i + 1 < w.Length; i++) ray.Segment(this, w[i], w[i + 1]);
            if (closed) ray.Segment(this, w[w.Length - 1], w[0]);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override void Cast(ref Physics2D.Ray ray)
        {
            float x = size.x / 2, y = size.y / 2;
            CastPath(ref ray, new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) }, true);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override void Cast(ref Physics2D.Ray ray)
        {
            var c = World(Vector2.zero);
            var s = transform.lossyScale;
            double r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            double fx = ray.ox - c.x, fy = ray.oy - c.y, b = fx * ray.dx + fy * ray.dy, k = fx * fx + fy * fy - r * r;
            if (k <= 0) { ray.Hit(this, 0, -ray.dx, -ray.dy); return; }
            double disc = b * b - k;
            if (disc < 0 || r == 0) return;
            double t = -b - Math.Sqrt(disc);
            if (t >= 0) ray.Hit(this, t, (fx + t * ray.dx) / r, (fy + t * ray.dy) / r);
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        Vector2[] pts = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => (Vector2[])pts.Clone(); set => pts = (Vector2[])value.Clone(); }
        public int pointCount => pts.Length;
        internal override void Cast(ref Physics2D.Ray ray) => CastPath(ref ray, pts, false);
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        Vector2[] pts = new Vector2[0];
        public Vector2[] points { get => (Vector2[])pts.Clone(); set => pts = (Vector2[])value.Clone(); }
        internal override void Cast(ref Physics2D.Ray ray) => CastPath(ref ray, pts, true);
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider2D collider { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Collision2D
    {
        public Collision2D(Collider2D collider) { this.collider = collider; }   // host-side: the incoming collider
        public Collider2D collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
            { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
        static int next = 8;
        /// <summary>
        /// A layer name not yet known is given the next number from 8 up and remembered, unlike
        /// Unity, which returns -1 for a name not defined in its layer settings.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out var layer)) layers[layerName] = layer = next++;
            return layer;
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }
        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => ignored.Contains((collider1, collider2));

        // The nearest hit along the ray; a ray starting inside a closed collider hits it at the origin (Unity's
        // queriesStartInColliders), and triggers are hit too.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            double len = Math.Sqrt((double)direction.x * direction.x + (double)direction.y * direction.y);
            if (len == 0) return default(RaycastHit2D);
            var ray = new Ray { ox = origin.x, oy = origin.y, dx = direction.x / len, dy = direction.y / len, max = distance, t = double.MaxValue };
            foreach (var c in PlayerLoop.colliders)
                if (!c.destroyed && c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
                    c.Cast(ref ray);
            if (ray.collider is null) return default(RaycastHit2D);
            return new RaycastHit2D
            {
                collider = ray.collider,
                distance = (float)ray.t,
                point = new Vector2((float)(ray.ox + ray.dx * ray.t), (float)(ray.oy + ray.dy * ray.t)),
                normal = new Vector2((float)ray.nx, (float)ray.ny),
            };
        }

        internal struct Ray
        {
            public double ox, oy, dx, dy, max, t, nx, ny;
            public Collider2D collider;

            public void Hit(Collider2D c, double at, double nx, double ny)
            {
                if (at < 0 || at > max || at >= t) return;
                t = at; this.nx = nx; this.ny = ny; collider = c;
            }

            public void Segment(Collider2D c, (double x, double y) a, (double x, double y) b)
            {
                double ex = b.x - a.x, ey = b.y - a.y, den = dx * ey - dy * ex;
                if (Math.Abs(den) < 1e-12) return;
                double wx = a.x - ox, wy = a.y - oy;
                double at = (wx * ey - wy * ex) / den, u = (wx * dy - wy * dx) / den;
                if (u < 0 || u > 1) return;
                double l = Math.Sqrt(ex * ex + ey * ey), nx = -ey / l, ny = ex / l;
                if (nx * dx + ny * dy > 0) { nx = -nx; ny = -ny; }
                Hit(c, at, nx, ny);
            }
        }

        internal static bool Inside(double x, double y, (double x, double y)[] poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > y) != (poly[j].y > y) &&
                    x < (poly[j].x - poly[i].x) * (y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }

        internal static void Step(float dt)
        {
            foreach (var b in PlayerLoop.bodies.ToArray())
                if (!b.destroyed && b.simulated && b.gameObject.activeInHierarchy) b.Step(dt);
        }

        internal static void Reset()
        {
            ignored.Clear();
            gravity = new Vector2(0f, -9.81f);
        }
    }
}
