// Stand-in for UnityEngine.Physics (Unity's engine API), plain: raycasts and sphere casts against enabled colliders of active
// objects, and a step that moves awake non-kinematic bodies under gravity by their velocity, keeps their sphere out of other
// colliders (the velocity into the surface removed, the rest slowed by the materials' dynamic friction) and sends the
// collision and trigger messages. Bounces and rolling rules are the game's own code.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static readonly Dictionary<Rigidbody, Dictionary<Collider, ContactPoint>> _contacts = new Dictionary<Rigidbody, Dictionary<Collider, ContactPoint>>();
        private static readonly Dictionary<Rigidbody, HashSet<Collider>> _triggers = new Dictionary<Rigidbody, HashSet<Collider>>();

        private static List<Collider> Colliders(int layerMask)
        {
            List<Collider> result = new List<Collider>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                {
                    foreach (Component c in go._components)
                    {
                        if (c is Collider col && col.enabled)
                        {
                            result.Add(col);
                        }
                    }
                }
            }
            return result;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Colliders(layerMask))
            {
                RaycastHit hit;
                if (c.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        // Every collider the sphere meets while moving along the ray, at the first distance it touches each.
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float step = Mathf.Max(radius * 0.5f, 0.005f);
            foreach (Collider c in Colliders(layerMask))
            {
                for (float t = 0f; t <= maxDistance + step; t += step)
                {
                    float d = Mathf.Min(t, maxDistance);
                    Vector3 normal;
                    Vector3 point = Closest(c, ray.GetPoint(d), radius, out normal);
                    if ((point - ray.GetPoint(d)).sqrMagnitude <= radius * radius)
                    {
                        // Refine the first touching distance between the last free and this touching position.
                        float lo = Mathf.Max(0f, d - step), hi = d;
                        for (int i = 0; i < 12 && d > 0f; i++)
                        {
                            float mid = (lo + hi) * 0.5f;
                            Vector3 p = Closest(c, ray.GetPoint(mid), radius, out normal);
                            if ((p - ray.GetPoint(mid)).sqrMagnitude <= radius * radius)
                            {
                                hi = mid;
                            }
                            else
                            {
                                lo = mid;
                            }
                        }
                        // A collider the sphere already touches at distance 0 gets, here, the
                        // closest point and a normal measured from the start position; Unity
                        // instead gives such a hit the zero vector as its point and a normal
                        // opposite to the sweep.
                        point = Closest(c, ray.GetPoint(hi), radius * 2f, out normal);
                        hits.Add(new RaycastHit { point = point, normal = (ray.GetPoint(hi) - point).normalized, distance = hi, collider = c });
                        break;
                    }
                    if (d >= maxDistance)
                    {
                        break;
                    }
                }
            }
            return hits.ToArray();
        }

        private static Vector3 Closest(Collider c, Vector3 position, float range, out Vector3 normal)
        {
            return c is MeshCollider mesh ? mesh.ClosestPoint(position, range, out normal) : c.ClosestPoint(position, out normal);
        }

        // One physics step for every awake, non-kinematic body with a sphere collider.
        internal static void Simulate(float dt)
        {
            List<Collider> all = Colliders(AllLayers);
            foreach (Collider own in all.ToArray())
            {
                Rigidbody body = own.GetComponent<Rigidbody>();
                SphereCollider sphere = own as SphereCollider;
                if (body == null || sphere == null || body._destroyed || body._sleeping)
                {
                    continue;
                }
                if (body.isKinematic)
                {
                    // A kinematic body is moved by its scripts; it still meets triggers.
                    SendTriggers(body, sphere, Overlapping(sphere, all, true));
                    continue;
                }
                Step(body, sphere, all, dt);
            }
        }

        private static void Step(Rigidbody body, SphereCollider sphere, List<Collider> all, float dt)
        {
            // Mass and angularVelocity play no part in this step, and the body's rotation is never
            // changed, unlike Unity, which turns bodies by their angular velocity.
            Vector3 v = body.velocity;
            if (body.useGravity)
            {
                v += gravity * dt;
            }
            v *= Mathf.Clamp01(1f - body.drag * dt);

            float r = sphere.WorldRadius;
            Vector3 center = sphere.WorldCenter;
            Vector3 offset = body.transform.position - center;
            Vector3 move = v * dt;
            int steps = Mathf.Clamp(Mathf.CeilToInt(move.magnitude / (r * 0.5f)), 1, 200);
            Dictionary<Collider, ContactPoint> contacts = new Dictionary<Collider, ContactPoint>();
            HashSet<Collider> triggers = new HashSet<Collider>();
            for (int s = 0; s < steps; s++)
            {
                center += v * (dt / steps);
                foreach (Collider c in all)
                {
                    if (c == sphere || !c.enabled || !c.gameObject.activeInHierarchy || c.attachedRigidbody == body)
                    {
                        continue;
                    }
                    Bounds b = c.bounds;
                    b.Expand(2f * r);
                    if (!b.Contains(center))
                    {
                        continue;
                    }
                    Vector3 normal;
                    Vector3 point = Closest(c, center, r * 2f, out normal);
                    Vector3 d = center - point;
                    if (d.sqrMagnitude >= r * r)
                    {
                        continue;
                    }
                    if (c.isTrigger)
                    {
                        triggers.Add(c);
                        continue;
                    }
                    float dist = d.magnitude;
                    Vector3 n = dist > 1e-6f ? d / dist : normal;
                    center += n * (r - dist);
                    float into = Vector3.Dot(v, n);
                    if (into < 0f)
                    {
                        v -= n * into;
                        float friction = (sphere.material.dynamicFriction + (c.sharedMaterial != null ? c.sharedMaterial.dynamicFriction : 0.6f)) * 0.5f;
                        float speed = v.magnitude;
                        if (speed > 0f)
                        {
                            v *= Mathf.Max(0f, speed + friction * into) / speed;
                        }
                    }
                    contacts[c] = new ContactPoint { point = point, normal = n, thisCollider = sphere, otherCollider = c, separation = dist - r };
                }
            }
            body.transform.position = center + offset;
            body.velocity = v;
            if (v.sqrMagnitude * 0.5f < body.sleepThreshold)
            {
                if (++body._lowEnergySteps >= 10)
                {
                    body.Sleep();
                }
            }
            else
            {
                body._lowEnergySteps = 0;
            }
            SendCollisions(body, sphere, contacts, v);
            SendTriggers(body, sphere, triggers);
        }

        private static HashSet<Collider> Overlapping(SphereCollider sphere, List<Collider> all, bool triggers)
        {
            HashSet<Collider> result = new HashSet<Collider>();
            Vector3 center = sphere.WorldCenter;
            float r = sphere.WorldRadius;
            foreach (Collider c in all)
            {
                Vector3 normal;
                if (c != sphere && c.isTrigger == triggers && c.enabled && (Closest(c, center, r * 2f, out normal) - center).sqrMagnitude < r * r)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        private static void SendCollisions(Rigidbody body, SphereCollider sphere, Dictionary<Collider, ContactPoint> now, Vector3 v)
        {
            Dictionary<Collider, ContactPoint> before;
            if (!_contacts.TryGetValue(body, out before))
            {
                before = new Dictionary<Collider, ContactPoint>();
            }
            _contacts[body] = now;
            foreach (KeyValuePair<Collider, ContactPoint> pair in now)
            {
                string message = before.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                Notify(body, sphere, pair.Key, message, pair.Value, v);
            }
            foreach (KeyValuePair<Collider, ContactPoint> pair in before)
            {
                if (!now.ContainsKey(pair.Key) && pair.Key != null)
                {
                    Notify(body, sphere, pair.Key, "OnCollisionExit", pair.Value, v);
                }
            }
        }

        private static void Notify(Rigidbody body, SphereCollider sphere, Collider other, string message, ContactPoint contact, Vector3 v)
        {
            // relativeVelocity here is only this body's velocity after the step, with the other
            // collider's own motion left out, whereas in Unity it is the relative linear velocity
            // of the two colliding objects.
            Collision forBody = new Collision { collider = other, contacts = new[] { contact }, relativeVelocity = v };
            ContactPoint flipped = new ContactPoint { point = contact.point, normal = -contact.normal, thisCollider = other, otherCollider = sphere, separation = contact.separation };
            Collision forOther = new Collision { collider = sphere, contacts = new[] { flipped }, relativeVelocity = -v };
            SendToObject(body.gameObject, message, forBody);
            if (other.gameObject != body.gameObject)
            {
                SendToObject(other.gameObject, message, forOther);
            }
        }

        private static void SendTriggers(Rigidbody body, SphereCollider sphere, HashSet<Collider> now)
        {
            HashSet<Collider> before;
            if (!_triggers.TryGetValue(body, out before))
            {
                before = new HashSet<Collider>();
            }
            _triggers[body] = now;
            foreach (Collider c in now)
            {
                string message = before.Contains(c) ? "OnTriggerStay" : "OnTriggerEnter";
                SendToObject(body.gameObject, message, c);
                SendToObject(c.gameObject, message, sphere);
            }
            foreach (Collider c in before)
            {
                if (!now.Contains(c) && c != null)
                {
                    SendToObject(body.gameObject, "OnTriggerExit", c);
                    SendToObject(c.gameObject, "OnTriggerExit", sphere);
                }
            }
        }

        private static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go._components.ToArray())
            {
                // Disabled or inactive behaviours get no collision or trigger message in this
                // stub, unlike Unity, which also sends these events to disabled MonoBehaviours.
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled && !mb._destroyed)
                {
                    Engine.Send(mb, message, arg);
                }
            }
        }
    }
}
