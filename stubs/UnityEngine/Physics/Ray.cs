// Stand-in for UnityEngine.Ray, RaycastHit, Collision and ContactPoint (Unity's engine API).
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 direction
        {
            get { return _direction; }
            set { _direction = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return origin + _direction * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            // The result is always the collider's own transform, while Unity gives the attached
            // Rigidbody's transform when the collider has one.
            get { return collider == null ? null : collider.transform; }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
        public float separation;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public Vector3 relativeVelocity;

        public Transform transform
        {
            get { return collider.transform; }
        }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }
}
