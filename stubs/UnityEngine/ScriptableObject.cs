// Stand-in for UnityEngine.ScriptableObject (Unity's engine API): a data asset.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T obj = (T)Activator.CreateInstance(typeof(T), true);
            obj.name = typeof(T).Name;
            return obj;
        }
    }
}
