// Stand-in for UnityEngine's Transform and RectTransform (real): hierarchy with local position/rotation/scale
// and the world ones derived from it, euler angles, directions, point transforms, matrices, SetParent,
// children, sibling index, Find, Translate, RotateAround; RectTransform with anchors and pivot at the centre.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp = Vector3.zero;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform p;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => Q.ToEuler(lr); set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => p is null ? lp : p.TransformPoint(lp);
            set => lp = p is null ? value : p.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => p is null ? lr : Q.Mul(p.rotation, lr);
            set => lr = p is null ? value : Q.Mul(Q.Inv(p.rotation), value);
        }
        public Vector3 eulerAngles { get => Q.ToEuler(rotation); set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => p is null ? ls : Q.Scale(p.lossyScale, ls);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Q.FromRight(value); }
        /// <summary>
        /// up and forward are read-only here; Unity lets both be set, turning the transform to face
        /// the given direction.
        /// </summary>
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 position)
        {
            var v = lp + lr * Q.Scale(ls, position);
            return p is null ? v : p.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (!(p is null)) position = p.InverseTransformPoint(position);
            return Q.Unscale(Q.Inv(lr) * (position - lp), ls);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(lp, lr, ls); return p is null ? m : p.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Q.Unscale(Vector3.one, ls))
                      * Matrix4x4.TRS(Vector3.zero, Q.Inv(lr), Vector3.one)
                      * Matrix4x4.TRS(-lp, Quaternion.identity, Vector3.one);
                return p is null ? m : m * p.worldToLocalMatrix;
            }
        }

        public Transform parent { get => p; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        /// <summary>
        /// The two-argument SetParent is internal in this stub, while Unity makes it public.
        /// </summary>
        internal void SetParent(Transform np, bool worldPositionStays)
        {
            if (ReferenceEquals(np, p)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            if (!(p is null))
            {
                if (np is null) go.sceneData = go.RootGo.sceneData;
                p.children.RemoveAt(p.children.FindIndex(x => ReferenceEquals(x, this)));
            }
            p = np;
            if (!(np is null)) np.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p is null ? ws : Q.Unscale(ws, p.lossyScale);
            }
            bool now = go.activeInHierarchy;
            if (was != now) { if (now) PlayerLoop.Activate(go); else PlayerLoop.Deactivate(go); }
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = t.children.Find(c => c.go.name == part);
                if (t is null) return null;
            }
            return t;
        }
        /// <summary>
        /// A root gives 0 here and SetSiblingIndex leaves roots unmoved; in Unity a root's index is
        /// its place among the scene's root objects and can be changed.
        /// </summary>
        public int GetSiblingIndex() => p is null ? 0 : p.children.FindIndex(x => ReferenceEquals(x, this));
        public void SetSiblingIndex(int index)
        {
            if (p is null) return;
            p.children.RemoveAt(GetSiblingIndex());
            p.children.Insert(Math.Max(0, Math.Min(index, p.children.Count)), this);
        }

        public void Translate(Vector3 translation) => position = position + rotation * translation;
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = Q.Mul(q, rotation);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 sd = new Vector2(100f, 100f);
        // Anchors and pivot at the centre: anchoredPosition is the local position's x and y.
        public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
        public Vector2 sizeDelta { get => sd; set => sd = value; }
        public Rect rect => new Rect(-sd.x * 0.5f, -sd.y * 0.5f, sd.x, sd.y);
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            float x = sd.x * 0.5f, y = sd.y * 0.5f;
            fourCornersArray[0] = TransformPoint(-x, -y, 0f);
            fourCornersArray[1] = TransformPoint(-x, y, 0f);
            fourCornersArray[2] = TransformPoint(x, y, 0f);
            fourCornersArray[3] = TransformPoint(x, -y, 0f);
        }
    }

    // Quaternion and vector helpers the Transform needs beyond the math types' public API (Unity conventions:
    // Hamilton product, Euler angles in degrees applied Z, then X, then Y, read back in [0, 360)).
    internal static class Q
    {
        public static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion
        {
            x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z,
        };

        public static Quaternion Inv(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f) return q;
            return new Quaternion { x = -q.x / n, y = -q.y / n, z = -q.z / n, w = q.w / n };
        }

        public static Vector3 ToEuler(Quaternion q)
        {
            double x = q.x, y = q.y, z = q.z, w = q.w;
            double sx = 2 * (w * x - y * z), ex, ey, ez;
            if (Math.Abs(sx) < 0.999999)
            {
                ex = Math.Asin(sx);
                ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
            }
            else
            {
                ex = Math.Sign(sx) * Math.PI / 2;
                ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                ez = 0;
            }
            return new Vector3(Deg(ex), Deg(ey), Deg(ez));
        }

        static float Deg(double r)
        {
            double d = r * 180.0 / Math.PI % 360.0;
            if (d < 0) d += 360.0;
            float f = (float)d;
            return f >= 360f ? 0f : f;
        }

        // The rotation taking Vector3.right to v (Quaternion.FromToRotation); opposite: half a turn about z.
        public static Quaternion FromRight(Vector3 v)
        {
            double l = Math.Sqrt((double)v.x * v.x + (double)v.y * v.y + (double)v.z * v.z);
            if (l == 0) return Quaternion.identity;
            double bx = v.x / l, by = v.y / l, bz = v.z / l, w = 1 + bx;
            if (w < 1e-6) return new Quaternion { x = 0f, y = 0f, z = 1f, w = 0f };
            double n = Math.Sqrt(w * w + bz * bz + by * by);
            return new Quaternion { x = 0f, y = (float)(-bz / n), z = (float)(by / n), w = (float)(w / n) };
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Unscale(Vector3 a, Vector3 s)
            => new Vector3(s.x == 0f ? 0f : a.x / s.x, s.y == 0f ? 0f : a.y / s.y, s.z == 0f ? 0f : a.z / s.z);
    }
}
