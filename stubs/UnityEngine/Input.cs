// Stand-in for UnityEngine.Input (Unity's engine API): the state the host sets before a frame (mouse, touches, axes, buttons, keys);
// "Down" and "Up" hold for the frame the state changed in.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<string> _now = new HashSet<string>();
        private static readonly HashSet<string> _before = new HashSet<string>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static Touch[] touches
        {
            get { return (Touch[])_touches.Clone(); }
        }

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        public static void SetTouches(params Touch[] touches)
        {
            _touches = touches;
        }

        public static void SetMouseButton(int button, bool down)
        {
            Set("mouse" + button, down);
        }

        public static void SetButton(string buttonName, bool down)
        {
            Set("button" + buttonName, down);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            Set("key" + key, down);
        }

        public static void SetAxis(string axisName, float value)
        {
            _axes[axisName] = value;
        }

        public static bool GetMouseButton(int button)
        {
            return _now.Contains("mouse" + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Down("mouse" + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Up("mouse" + button);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return Down("button" + buttonName);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Down("key" + key);
        }

        /// <summary>
        /// The value set by SetAxis is returned as it is, with no smoothing, and GetAxisRaw gives
        /// the same value, unlike Unity, where GetAxis smooths keyboard and joystick input and
        /// GetAxisRaw does not.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return _axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        // Called by the engine at the end of each frame.
        internal static void EndFrame()
        {
            _before.Clear();
            _before.UnionWith(_now);
            mouseScrollDelta = Vector2.zero;
        }

        private static void Set(string name, bool down)
        {
            if (down)
            {
                _now.Add(name);
            }
            else
            {
                _now.Remove(name);
            }
        }

        private static bool Down(string name)
        {
            return _now.Contains(name) && !_before.Contains(name);
        }

        private static bool Up(string name)
        {
            return !_now.Contains(name) && _before.Contains(name);
        }
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
    }

    public enum KeyCode
    {
        Escape = 27,
        Return = 13
    }
}
