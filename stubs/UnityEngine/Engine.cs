// The host's side of the Unity stand-in (Unity itself does this): the scene's objects, their messages, the frame loop, coroutines and destroys.
// The host (example or test) calls Engine.Step to advance one frame, Engine.Prefab to make an asset that is not in the scene,
// Engine.Clear to unload a scene, and Engine.SetLayerName for the project's layer settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> _pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        private static float _fixedAccumulator;

        internal static bool BuildingAsset;

        // Exceptions thrown by scripts' messages: Unity logs them and goes on with the frame.
        public static readonly List<Exception> Errors = new List<Exception>();

        // Builds a prefab (an asset, outside the scene: no messages, not found by FindObjectsOfType).
        public static GameObject Prefab(string name, params Type[] components)
        {
            BuildingAsset = true;
            try
            {
                return new GameObject(name, components);
            }
            finally
            {
                BuildingAsset = false;
            }
        }

        public static void SetLayerName(int layer, string name)
        {
            LayerMask.SetName(layer, name);
        }

        // Unloads the scene: destroys every object not kept with DontDestroyOnLoad.
        public static void Clear(bool keepPersistent = true)
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (go.transform.parent == null && !(keepPersistent && go._keepOnLoad))
                {
                    DestroyNow(go);
                }
            }
            _pendingDestroys.Clear();
            Time.timeSinceLevelLoad = 0f;
        }

        // Advances one frame by deltaTime seconds of unscaled time.
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // Time.realtimeSinceStartup moves forward by the step's deltaTime here, unlike Unity,
            // where it reads the real time elapsed since startup.
            Time.realtimeSinceStartup += deltaTime;
            float scaled = deltaTime * Time.timeScale;
            Time.time += scaled;
            Time.timeSinceLevelLoad += scaled;

            SendStarts();
            _fixedAccumulator += scaled;
            // The number of fixed steps per frame has no cap here: a long deltaTime runs as many
            // FixedUpdate and physics steps as fit. Unity limits the time fed to fixed steps in
            // one frame by Time.maximumDeltaTime.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = scaled;
            SendStarts();
            Broadcast("Update");
            RunCoroutines();
            Broadcast("LateUpdate");
            RunDestroys(scaled);
            Input.EndFrame();
            SceneManagement.SceneManager.EndFrame();
        }

        // Runs frames of deltaTime for the given number of seconds.
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime)
            {
                Step(deltaTime);
            }
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static List<GameObject> SceneObjects()
        {
            return _objects;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> result = new List<MonoBehaviour>();
            foreach (GameObject go in _objects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go._components)
                    {
                        if (c is MonoBehaviour mb && mb.enabled && mb._awoken)
                        {
                            result.Add(mb);
                        }
                    }
                }
            }
            return result;
        }

        private static void SendStarts()
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (!mb._started && mb.isActiveAndEnabled && !mb._destroyed)
                {
                    mb._started = true;
                    Send(mb, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb._started && mb.isActiveAndEnabled && !mb._destroyed)
                {
                    Send(mb, message);
                }
            }
        }

        // Calls a script's message by name, as Unity does, whatever its access; a message with no parameters may still be called with arguments.
        public static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            string key = type.FullName + "." + message + "/" + args.Length;
            MethodInfo method;
            if (!_methods.TryGetValue(key, out method))
            {
                method = FindMethod(type, message, args.Length) ?? (args.Length > 0 ? FindMethod(type, message, 0) : null);
                _methods[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException);
                Console.Error.WriteLine("Exception in " + type.Name + "." + message + ": " + e.InnerException);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == paramCount)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // Awake (once) then OnEnable for a component whose object is active.
        internal static void Activate(Component c)
        {
            if (c._destroyed)
            {
                return;
            }
            if (!c._awoken)
            {
                c._awoken = true;
                if (c is MonoBehaviour)
                {
                    Send(c, "Awake");
                }
            }
            if (c is Behaviour b && b.enabled && !c._enableSent && c.gameObject.activeInHierarchy && !c._destroyed)
            {
                c._enableSent = true;
                if (c is MonoBehaviour)
                {
                    Send(c, "OnEnable");
                }
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c._enableSent)
            {
                c._enableSent = false;
                if (c is MonoBehaviour)
                {
                    Send(c, "OnDisable");
                }
            }
        }

        // An object's active state changed (SetActive or a new parent): send the messages to its hierarchy.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive)
            {
                return;
            }
            foreach (GameObject child in Hierarchy(go))
            {
                if (isActive && child.activeInHierarchy)
                {
                    foreach (Component c in child._components.ToArray())
                    {
                        Activate(c);
                    }
                }
                else if (!isActive)
                {
                    foreach (Component c in child._components.ToArray())
                    {
                        Deactivate(c);
                    }
                    foreach (Coroutine co in _coroutines)
                    {
                        if (co.Owner.gameObject == child)
                        {
                            co.Done = true;
                        }
                    }
                }
            }
        }

        internal static List<GameObject> Hierarchy(GameObject root)
        {
            List<GameObject> result = new List<GameObject> { root };
            for (int i = 0; i < result.Count; i++)
            {
                foreach (Transform child in result[i].transform._children)
                {
                    result.Add(child.gameObject);
                }
            }
            return result;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            _pendingDestroys.Add(new KeyValuePair<Object, float>(obj, delay));
        }

        private static void RunDestroys(float deltaTime)
        {
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = _pendingDestroys.Count - 1; i >= 0; i--)
            {
                KeyValuePair<Object, float> entry = _pendingDestroys[i];
                if (entry.Value <= 0f)
                {
                    due.Insert(0, entry);
                    _pendingDestroys.RemoveAt(i);
                }
                else
                {
                    _pendingDestroys[i] = new KeyValuePair<Object, float>(entry.Key, entry.Value - deltaTime);
                }
            }
            foreach (KeyValuePair<Object, float> entry in due)
            {
                DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> all = Hierarchy(go);
                foreach (GameObject child in all)
                {
                    foreach (Component c in child._components.ToArray())
                    {
                        DestroyComponent(c);
                    }
                }
                foreach (GameObject child in all)
                {
                    child._destroyed = true;
                    _objects.Remove(child);
                }
                Transform parent = go.transform.parent;
                if (parent != null)
                {
                    parent._children.Remove(go.transform);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    throw new InvalidOperationException("Can't destroy Transform component of '" + c.name + "'.");
                }
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            Deactivate(c);
            if (c._awoken && c is MonoBehaviour)
            {
                Send(c, "OnDestroy");
            }
            c._destroyed = true;
            foreach (Coroutine co in _coroutines)
            {
                if (co.Owner == c)
                {
                    co.Done = true;
                }
            }
        }

        internal static void StartCoroutine(Coroutine co)
        {
            _coroutines.Add(co);
            co.LastFrame = Time.frameCount;
            Resume(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (co.Owner == owner && (routine == null || co.Routine == routine))
                {
                    co.Done = true;
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (!co.Done && co.LastFrame != Time.frameCount)
                {
                    co.LastFrame = Time.frameCount;
                    Resume(co);
                }
            }
            _coroutines.RemoveAll(c => c.Done);
        }

        // Runs a coroutine until it yields something to wait for.
        private static void Resume(Coroutine co)
        {
            while (!co.Done && co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack.Peek();
                if (top is Waiter waiter && waiter.Waiting())
                {
                    return;
                }
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Errors.Add(e);
                    Console.Error.WriteLine("Exception in coroutine of " + co.Owner.GetType().Name + ": " + e);
                    co.Done = true;
                    return;
                }
                if (!more)
                {
                    co.Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(nested is CustomYieldInstruction))
                {
                    co.Stack.Push(nested);
                    continue;
                }
                if (current != null)
                {
                    co.Stack.Push(new Waiter(current));
                }
                return;
            }
            co.Done = true;
        }

        // What a coroutine waits for: a time, another coroutine or a custom instruction; a frame passes first.
        private sealed class Waiter : IEnumerator
        {
            private readonly object _what;
            private readonly float _until;
            private readonly int _frame = Time.frameCount;

            public Waiter(object what)
            {
                _what = what;
                if (what is WaitForSeconds wait)
                {
                    _until = Time.time + wait.Seconds;
                }
            }

            public bool Waiting()
            {
                if (Time.frameCount == _frame)
                {
                    return true;
                }
                if (_what is WaitForSeconds)
                {
                    return Time.time < _until;
                }
                if (_what is Coroutine other)
                {
                    return !other.Done;
                }
                if (_what is CustomYieldInstruction custom)
                {
                    return custom.keepWaiting;
                }
                return false;
            }

            public object Current
            {
                get { return null; }
            }

            public bool MoveNext()
            {
                return false;
            }

            public void Reset()
            {
            }
        }
    }
}
