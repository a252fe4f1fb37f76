using System;
using UnityEngine;

// Game time (stops while paused) and real time (ignores pause and time scale).
public static class TimeHelper
{
    public class Clock
    {
        private readonly Func<float> _deltaTime;

        public Clock(Func<float> deltaTime)
        {
            _deltaTime = deltaTime;
        }

        public float DeltaTime { get { return _deltaTime(); } }
    }

    public static bool Paused;
    public static readonly Clock GameTime = new Clock(() => Paused ? 0f : Time.deltaTime);
    public static readonly Clock RealTime = new Clock(() => Time.unscaledDeltaTime);
}
