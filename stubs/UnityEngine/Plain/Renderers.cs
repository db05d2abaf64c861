// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer and
// ParticleRenderer (plain: values kept, nothing drawn). Renderer.material makes an instance copy of
// the shared material on first access, as Unity does; bounds come from the mesh's vertices.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];

        public bool enabled = true;

        // Set by the host (Unity sets it when a camera sees the renderer).
        public bool isVisible { get; set; }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material material
        {
            get { return shared.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Own(i); return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        Material Own(int i)
        {
            Material m = shared[i];
            if (m != null && m.owner != this) { m = new Material(m); m.owner = this; shared[i] = m; }
            return m;
        }

        internal virtual Mesh BoundsMesh() { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; }

        // World-space box around the mesh's vertices (a point at the position without a mesh).
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh();
                Vector3[] v = mesh != null ? mesh.vertices : new Vector3[0];
                if (v.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = transform.TransformPoint(v[0]), hi = lo;
                foreach (Vector3 p in v)
                {
                    Vector3 w = transform.TransformPoint(p);
                    lo = new Vector3(Math.Min(lo.x, w.x), Math.Min(lo.y, w.y), Math.Min(lo.z, w.z));
                    hi = new Vector3(Math.Max(hi.x, w.x), Math.Max(hi.y, w.y), Math.Max(hi.z, w.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;

        internal override Mesh BoundsMesh() => sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f;

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public class ParticleRenderer : Renderer { }
}
