using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// The scene's part for a screen's many serialized fields (DESIGN.md allows it): each unset reference field of a component
// gets a fresh object of its type, as the scene would hold one: a child object with the component (on a RectTransform), a
// blank sprite, a prefab (an asset) for fields named ...Prefab, and arrays of arraySize unless the component sizes them.
// The game's widgets made so are filled in turn. Views are not made up: the host links them.
public static class SceneFill
{
    public static void Fill(Component owner, int arraySize = 3)
    {
        Fill(owner, arraySize, false, 0);
    }

    // A child UI object with a T, filled.
    public static T Child<T>(Component parent, string name, int arraySize = 3) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        T c = go.AddComponent<T>();
        Fill(c, arraySize);
        return c;
    }

    private static void Fill(Component owner, int arraySize, bool ownerIsAsset, int depth)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || !IsReference(type))
            {
                continue;
            }
            bool asset = ownerIsAsset || field.Name.EndsWith("Prefab");
            if (field.FieldType.IsArray)
            {
                Array array = (Array)field.GetValue(owner) ?? Array.CreateInstance(type, arraySize);
                for (int i = 0; i < array.Length; i++)
                {
                    if ((Object)array.GetValue(i) == null)
                    {
                        array.SetValue(Make(owner, type, field.Name + i, asset, ownerIsAsset, depth), i);
                    }
                }
                field.SetValue(owner, array);
            }
            else if ((Object)field.GetValue(owner) == null)
            {
                field.SetValue(owner, Make(owner, type, field.Name, asset, ownerIsAsset, depth));
            }
        }
    }

    private static bool IsReference(Type type)
    {
        return (type == typeof(GameObject) || type == typeof(Sprite) || typeof(Component).IsAssignableFrom(type)) && !typeof(View).IsAssignableFrom(type);
    }

    private static Object Make(Component owner, Type type, string name, bool asset, bool ownerIsAsset, int depth)
    {
        if (type == typeof(Sprite))
        {
            return new Sprite { name = name };
        }
        GameObject go = asset ? Engine.Prefab(name, typeof(RectTransform)) : new GameObject(name, typeof(RectTransform));
        if (asset == ownerIsAsset)
        {
            go.transform.SetParent(owner.transform, false);
        }
        if (type == typeof(GameObject))
        {
            return go;
        }
        if (typeof(Transform).IsAssignableFrom(type))
        {
            return go.transform;
        }
        Component c = go.AddComponent(type);
        if (depth < 3)
        {
            Fill(c, 3, asset, depth + 1);
        }
        return c;
    }
}
