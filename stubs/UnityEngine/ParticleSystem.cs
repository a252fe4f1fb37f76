// Stand-in for UnityEngine.ParticleSystem (Unity's engine API): keeps the particles emitted, with play state; no simulation or drawing.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Legacy start values (Unity's defaults), used for what an Emit leaves unset.
        public float startSize = 1f;
        public float startLifetime = 5f;
        public Color startColor = Color.white;
        private float _startSpeed = 5f;
        // An array (not a List) so that Instantiate gives a copy its own particles.
        private Particle[] _particles = new Particle[0];
        private int _count;

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public int particleCount { get { return _count; } }
        public MainModule main { get { return new MainModule(this); } }

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Clear()
        {
            _count = 0;
        }

        // Emitting works whatever the play state, as in Unity.
        public void Emit(EmitParams emitParams, int count)
        {
            if (_count + count > _particles.Length)
            {
                Array.Resize(ref _particles, Math.Max(_particles.Length * 2, _count + count));
            }
            for (int i = 0; i < count; i++)
            {
                _particles[_count++] = new Particle
                {
                    position = emitParams.position,
                    velocity = emitParams.velocity,
                    rotation3D = emitParams.rotation3D,
                    startSize = emitParams._sizeSet ? emitParams.startSize : startSize,
                    startLifetime = emitParams._lifetimeSet ? emitParams.startLifetime : startLifetime,
                    startColor = emitParams._colorSet ? emitParams.startColor : startColor
                };
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _count);
            Array.Copy(_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles = new Particle[size];
            Array.Copy(particles, _particles, size);
            _count = size;
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 rotation3D;
            public float startSize;
            public float startLifetime;
            public Color32 startColor;
        }

        // Like Unity's, it remembers which values were set; the others come from the system.
        public struct EmitParams
        {
            /// <summary>
            /// In this stub only size, lifetime and colour record that they were set; an unset
            /// position or velocity reads as the zero vector and Emit copies it as is, whereas
            /// Unity takes an unset position and velocity from the system's shape and start speed.
            /// </summary>
            internal bool _sizeSet, _lifetimeSet, _colorSet;
            private float _startSize, _startLifetime;
            private Color32 _startColor;

            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float startSize { get { return _startSize; } set { _startSize = value; _sizeSet = true; } }
            public float startLifetime { get { return _startLifetime; } set { _startLifetime = value; _lifetimeSet = true; } }
            public Color32 startColor { get { return _startColor; } set { _startColor = value; _colorSet = true; } }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve startSpeed
            {
                get { return _system._startSpeed; }
                set { _system._startSpeed = value.constant; }
            }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve { constant = constant };
            }
        }
    }
}
