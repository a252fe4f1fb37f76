// Stand-in for UnityEngine.Rigidbody (Unity's engine API): a body the stand-in physics moves; it sleeps and wakes as in Unity.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 _velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        public float sleepThreshold = 0.005f;
        [NonSerialized] internal bool _sleeping;
        [NonSerialized] internal int _lowEnergySteps;

        public Vector3 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                if (value.sqrMagnitude > 0f)
                {
                    _sleeping = false;
                }
            }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public bool IsSleeping()
        {
            return _sleeping;
        }

        public void Sleep()
        {
            _sleeping = true;
            _velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public void WakeUp()
        {
            _sleeping = false;
            _lowEnergySteps = 0;
        }

        public void MovePosition(Vector3 newPosition)
        {
            // The position is set at once, while Unity moves the body there during the next
            // physics step.
            transform.position = newPosition;
            WakeUp();
        }
    }
}
