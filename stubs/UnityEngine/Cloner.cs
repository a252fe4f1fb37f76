// Part of the Unity stand-in: Instantiate's copy of an object, as Unity does it. A GameObject's hierarchy is copied with its
// components' serialized fields, and every reference that led inside the original points to the matching copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly _engine = typeof(Object).Assembly;

        public static Object Instantiate(Object original, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
            {
                Object copy = (Object)CopyValue(original, null, true);
                // Unity appends "(Clone)" to the name of such a copy, as it does for a GameObject.
                // This stub keeps the original name.
                copy.name = original.name;
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> originals = Engine.Hierarchy(root);
            foreach (GameObject go in originals)
            {
                Transform t = (Transform)Activator.CreateInstance(go.transform.GetType(), true);
                GameObject clone = new GameObject(t, false);
                clone.name = go == root ? go.name + "(Clone)" : go.name;
                clone.layer = go.layer;
                clone.tag = go.tag;
                if (!go.activeSelf)
                {
                    clone.SetActive(false);
                }
                map[go] = clone;
                map[go.transform] = t;
                foreach (Component c in go._components)
                {
                    if (!(c is Transform))
                    {
                        Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                        cc._gameObject = clone;
                        clone._components.Add(cc);
                        map[c] = cc;
                    }
                }
            }
            foreach (GameObject go in originals)
            {
                foreach (Component c in go._components)
                {
                    CopyFields(c, map[c], map, c is Transform);
                }
                Transform copyParent = go == root ? parent : (Transform)map[go.transform.parent];
                if (copyParent != null)
                {
                    Transform t = (Transform)map[go.transform];
                    t.SetParentRaw(copyParent);
                }
            }
            foreach (GameObject go in originals)
            {
                Engine.Register((GameObject)map[go]);
            }
            foreach (GameObject go in originals)
            {
                GameObject clone = (GameObject)map[go];
                if (clone.activeInHierarchy)
                {
                    foreach (Component c in clone._components.ToArray())
                    {
                        Engine.Activate(c);
                    }
                }
            }
            return map[original];
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, bool isTransform)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == _engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engineType)
                    {
                        continue;
                    }
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    if (!Serializable(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(target, CopyValue(f.GetValue(source), map, false));
                }
            }
        }

        private static bool Serializable(Type type)
        {
            // This stub copies every struct field. Unity copies a struct of the game's own only if
            // it is marked [Serializable], and leaves other structs at their defaults.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType
                || typeof(Object).IsAssignableFrom(type) || type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                || type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool asset)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object obj && !asset)
            {
                Object mapped;
                return map != null && map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, false), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, false));
                }
                return copy;
            }
            if (type.IsValueType && type.Assembly == _engine)
            {
                return value;
            }
            object target = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, target, map, false);
            return target;
        }
    }
}
