// Stand-in for UnityEngine's Mesh, MeshFilter and BoneWeight (plain: the arrays are kept, nothing drawn).
// As in Unity, the array properties hand out and take copies; RecalculateNormals averages face normals.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        /// <summary>
        /// Only the first bone index and weight are kept; Unity's BoneWeight also has slots 1 to 3.
        /// </summary>
        public int boneIndex0;
        public float weight0;
    }

    public class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];

        public Mesh() { }

        public Vector3[] vertices { get { return Copy(v); } set { v = Copy(value); } }
        public Vector3[] normals { get { return Copy(n); } set { n = Copy(value); } }
        public Vector2[] uv { get { return Copy(uvs); } set { uvs = Copy(value); } }
        public int[] triangles { get { return Copy(tris); } set { tris = Copy(value); subMeshCount = 1; } }
        public BoneWeight[] boneWeights { get { return Copy(weights); } set { weights = Copy(value); } }
        public Matrix4x4[] bindposes { get { return Copy(poses); } set { poses = Copy(value); } }
        public int subMeshCount { get; set; } = 1;

        public void SetVertices(List<Vector3> inVertices) { v = inVertices.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored and the list replaces all triangles; Unity sets only
        /// that submesh's list.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) { tris = triangles.ToArray(); }

        public void RecalculateNormals()
        {
            var sum = new Vector3[v.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                var f = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                sum[tris[i]] += f; sum[tris[i + 1]] += f; sum[tris[i + 2]] += f;
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            n = sum;
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Gives the shared mesh itself; Unity's MeshFilter.mesh makes an instance copy on first
        /// access.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }
}
