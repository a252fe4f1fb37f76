// Stand-in for UnityEngine.Collider, SphereCollider, BoxCollider and MeshCollider (Unity's engine API): shapes in world space
// for the stand-in physics' raycasts and contacts. (Unity's Collider is a Component with its own enabled; Behaviour gives us that.)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        // Unity gives a collider without a material its own copy of the default material when this is read.
        public PhysicMaterial material
        {
            get
            {
                // Only a missing material is created here; a collider that already has a
                // sharedMaterial gets that same object back, so edits made through material reach
                // every collider sharing it, whereas Unity duplicates a shared material on this
                // read and assigns the copy to the collider.
                if (sharedMaterial == null)
                {
                    sharedMaterial = new PhysicMaterial("Default (Instance)");
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public abstract Bounds bounds { get; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float distance;
            Vector3 normal;
            if (RaycastShape(ray.origin, ray.direction, maxDistance, out distance, out normal))
            {
                hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = this };
                return true;
            }
            return false;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 normal;
            return ClosestPoint(position, out normal);
        }

        internal abstract bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal);

        // The nearest point of the shape to a position, and the shape's outward normal there.
        internal abstract Vector3 ClosestPoint(Vector3 position, out Vector3 normal);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter
        {
            get { return transform.TransformPoint(center); }
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public override Bounds bounds
        {
            get { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); }
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 m = origin - c;
            float b = Vector3.Dot(m, direction);
            float cc = Vector3.Dot(m, m) - r * r;
            distance = 0f;
            normal = Vector3.zero;
            if (cc <= 0f || b > 0f)
            {
                return false; // a ray that starts inside does not hit, as in Unity
            }
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }
            distance = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            normal = (origin + direction * distance - c).normalized;
            return distance <= maxDistance;
        }

        /// <summary>
        /// A position inside the sphere is moved out to the surface here, so the centre itself maps
        /// to the centre plus up times the radius, whereas Unity's ClosestPoint returns a position
        /// inside a collider unchanged.
        /// </summary>
        internal override Vector3 ClosestPoint(Vector3 position, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            Vector3 d = position - c;
            normal = d.sqrMagnitude > 0f ? d.normalized : Vector3.up;
            return c + normal * WorldRadius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
                }
                return b;
            }
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            // Slab test in the box's own space.
            Vector3 o = transform.InverseTransformPoint(origin) - center;
            Vector3 d = transform.InverseTransformPoint(origin + direction) - center - o;
            Vector3 half = size * 0.5f;
            float tMin = 0f, tMax = float.MaxValue;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi)
                    {
                        distance = 0f;
                        normal = Vector3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                tMax = Mathf.Min(tMax, t2);
            }
            Vector3 localNormal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            normal = axis < 0 ? -direction : (transform.rotation * localNormal).normalized;
            distance = tMin;
            return axis >= 0 && tMin <= tMax && tMin <= maxDistance;
        }

        internal override Vector3 ClosestPoint(Vector3 position, out Vector3 normal)
        {
            Vector3 p = transform.InverseTransformPoint(position) - center;
            Vector3 half = size * 0.5f;
            Vector3 q = new Vector3(Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));
            Vector3 world = transform.TransformPoint(q + center);
            Vector3 d = position - world;
            normal = d.sqrMagnitude > 0f ? d.normalized : Vector3.up;
            return world;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        [NonSerialized] private Vector3[] _world;
        [NonSerialized] private Bounds[] _triBounds;
        [NonSerialized] private Bounds _bounds;
        [NonSerialized] private Mesh _cachedMesh;
        [NonSerialized] private int _cachedVersion = -1;
        [NonSerialized] private Vector3 _cachedPos;
        [NonSerialized] private Quaternion _cachedRot;
        [NonSerialized] private Vector3 _cachedScale;

        public override Bounds bounds
        {
            get
            {
                Refresh();
                return _bounds;
            }
        }

        // World-space triangles, rebuilt when the mesh or the transform changes.
        private void Refresh()
        {
            Transform t = transform;
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            // A change of the mesh's Version, which its vertices and triangles setters raise,
            // makes the next query rebuild the world triangles here; in Unity, edits to a mesh
            // already assigned to a MeshCollider take effect only once sharedMesh is assigned
            // again.
            if (_world != null && _cachedMesh == sharedMesh && sharedMesh != null && _cachedVersion == sharedMesh.Version
                && pos == _cachedPos && rot == _cachedRot && scale == _cachedScale)
            {
                return;
            }
            _cachedMesh = sharedMesh;
            _cachedPos = pos;
            _cachedRot = rot;
            _cachedScale = scale;
            if (sharedMesh == null || sharedMesh._vertices == null || sharedMesh._triangles == null)
            {
                _world = new Vector3[0];
                _triBounds = new Bounds[0];
                _bounds = new Bounds(pos, Vector3.zero);
                return;
            }
            _cachedVersion = sharedMesh.Version;
            Vector3[] verts = sharedMesh._vertices;
            int[] tris = sharedMesh._triangles;
            _world = new Vector3[tris.Length];
            _triBounds = new Bounds[tris.Length / 3];
            _bounds = new Bounds(t.TransformPoint(verts.Length > 0 ? verts[0] : Vector3.zero), Vector3.zero);
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    _world[i + k] = t.TransformPoint(verts[tris[i + k]]);
                }
                Bounds b = new Bounds(_world[i], Vector3.zero);
                b.Encapsulate(_world[i + 1]);
                b.Encapsulate(_world[i + 2]);
                _triBounds[i / 3] = b;
                _bounds.Encapsulate(b);
            }
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            Refresh();
            distance = float.MaxValue;
            normal = Vector3.zero;
            for (int i = 0; i + 2 < _world.Length; i += 3)
            {
                Vector3 a = _world[i], b = _world[i + 1], c = _world[i + 2];
                Vector3 n = Vector3.Cross(b - a, c - a);
                if (Vector3.Dot(n, direction) >= 0f)
                {
                    continue; // back faces are not hit, as in Unity
                }
                // Moller-Trumbore.
                Vector3 e1 = b - a, e2 = c - a;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f)
                {
                    continue;
                }
                float inv = 1f / det;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f)
                {
                    continue;
                }
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(direction, q) * inv;
                if (v < 0f || u + v > 1f)
                {
                    continue;
                }
                float dist = Vector3.Dot(e2, q) * inv;
                if (dist >= 0f && dist <= maxDistance && dist < distance)
                {
                    distance = dist;
                    normal = n.normalized;
                }
            }
            return distance != float.MaxValue;
        }

        internal override Vector3 ClosestPoint(Vector3 position, out Vector3 normal)
        {
            return ClosestPoint(position, float.MaxValue, out normal);
        }

        // The nearest point within range (triangles farther than range are skipped by their bounds).
        internal Vector3 ClosestPoint(Vector3 position, float range, out Vector3 normal)
        {
            Refresh();
            float best = float.MaxValue;
            Vector3 result = position + Vector3.up * float.MaxValue;
            normal = Vector3.up;
            Bounds probe = new Bounds(position, Vector3.one * (range == float.MaxValue ? float.MaxValue : 2f * range));
            for (int i = 0; i + 2 < _world.Length; i += 3)
            {
                if (range != float.MaxValue && !_triBounds[i / 3].Intersects(probe))
                {
                    continue;
                }
                Vector3 cp = ClosestPointOnTriangle(position, _world[i], _world[i + 1], _world[i + 2]);
                float d = (cp - position).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    result = cp;
                    Vector3 n = Vector3.Cross(_world[i + 1] - _world[i], _world[i + 2] - _world[i]).normalized;
                    normal = Vector3.Dot(n, position - cp) < 0f ? -n : n;
                }
            }
            return result;
        }

        private static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
