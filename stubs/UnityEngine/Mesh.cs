// Stand-in for UnityEngine.Mesh (Unity's engine API): holds the mesh data; getters return copies, as Unity's do.
namespace UnityEngine
{
    public class Mesh : Object
    {
        // Read without copying by the physics stand-in, which caches by Version.
        internal Vector3[] _vertices = new Vector3[0];
        internal int[] _triangles = new int[0];
        internal int Version;
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector4[] _tangents = new Vector4[0];
        private Bounds _bounds;

        public Vector3[] vertices
        {
            get { return Copy(_vertices); }
            set { _vertices = Copy(value); Version++; }
        }

        public int[] triangles
        {
            get { return Copy(_triangles); }
            // Unity recalculates the bounds when triangles are assigned.
            set { _triangles = Copy(value); Version++; RecalculateBounds(); }
        }

        public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
        public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
        public Bounds bounds { get { return _bounds; } }

        // Each vertex gets the normalized sum of the (area-weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            _normals = normals;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds();
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // An unset (null) array reads back empty, as in Unity.
        private static T[] Copy<T>(T[] array)
        {
            return array == null ? new T[0] : (T[])array.Clone();
        }
    }
}
