/*
 * Builds meshes from vertex, triangle and UV lists that the caller fills one quad at a time with
 * AddQuadUVs and AddQuadTris. AssignMesh or CreateMeshObject then turn the finished lists into a
 * new Mesh through BuildMesh. GetComponentInChildrenIgnoring and TransformSetY are separate small
 * helpers.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ObjectHelper
{
    // UVs for a quad whose verts go (0,0), (1,0), (1,1), (0,1).
    public static void AddQuadUVs(List<Vector2> uvs, float u0, float v0, float u1, float v1)
    {
        uvs.Add(new Vector2(u0, v0));
        uvs.Add(new Vector2(u1, v0));
        uvs.Add(new Vector2(u1, v1));
        uvs.Add(new Vector2(u0, v1));
    }

    public static void AddQuadTris(List<int> tris, int firstVert)
    {
        // Uses vertices firstVert to firstVert+3 in order; with firstVert 4 this appends 7,6,4 and
        // then 6,5,4.
        AddQuadTris(tris, firstVert, 0, 1, 2, 3);
    }

    // Same winding as Terrain.BuildQuad: (d, c, a) and (c, b, a).
    public static void AddQuadTris(List<int> tris, int baseIdx, int a, int b, int c, int d)
    {
        tris.Add(baseIdx + d);
        tris.Add(baseIdx + c);
        tris.Add(baseIdx + a);
        tris.Add(baseIdx + c);
        tris.Add(baseIdx + b);
        tris.Add(baseIdx + a);
    }

    public static void AssignMesh(MeshFilter filter, string meshName, List<Vector3> verts, List<int> tris, List<Vector2> uvs)
    {
        filter.sharedMesh = BuildMesh(meshName, verts, tris, uvs);
    }

    // Instantiates the prefab and gives its MeshFilter a new mesh built from the lists (uvs may be null).
    public static T CreateMeshObject<T>(T prefab, string name, List<Vector3> verts, List<int> tris, List<Vector2> uvs) where T : Component
    {
        T instance = Object.Instantiate(prefab);
        instance.name = name;
        // The mesh is built fresh on every call, so two instances never share one.
        instance.GetComponent<MeshFilter>().sharedMesh = BuildMesh(name, verts, tris, uvs);
        return instance;
    }

    public static T GetComponentInChildrenIgnoring<T>(Transform root, T ignore) where T : Component
    {
        // GetComponentsInChildren includes root itself and, by default, only active objects; it
        // returns the first match other than ignore, or null if there is none.
        foreach (T component in root.GetComponentsInChildren<T>())
        {
            if (component != ignore)
            {
                return component;
            }
        }
        return null;
    }

    public static void TransformSetY(RectTransform t, float y)
    {
        // anchoredPosition returns a copy, so the copy is changed and then assigned back.
        Vector2 pos = t.anchoredPosition;
        pos.y = y;
        t.anchoredPosition = pos;
    }

    private static Mesh BuildMesh(string name, List<Vector3> verts, List<int> tris, List<Vector2> uvs)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;
        // The vertices go in before the triangles, because Unity rejects triangle indices beyond
        // the current vertex count.
        mesh.vertices = verts.ToArray();
        if (uvs != null)
        {
            mesh.uv = uvs.ToArray();
        }
        mesh.triangles = tris.ToArray();
        // Normals and bounds are computed only after the triangles are set, since both depend on
        // them.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
