/*
 * Computes per-vertex tangents in place on a mesh. For each triangle it works out, from the edge
 * vectors and their uv differences, the surface directions in which u and v grow. It adds both
 * directions to the triangle's three vertices. Then, for each vertex, it makes the summed u
 * direction perpendicular to the normal and writes it to mesh.tangents, with a handedness sign
 * taken from the summed v direction. The mesh needs normals and uvs with one entry for each
 * vertex.
 */
using UnityEngine;

public static class TangentSolver
{
    // Per-vertex tangents from the mesh's uvs (Lengyel's method); w holds the bitangent's handedness.
    public static void calculateMeshTangents(Mesh mesh)
    {
        int[] tris = mesh.triangles;
        Vector3[] verts = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector2[] uvs = mesh.uv;

        Vector3[] tan1 = new Vector3[verts.Length];
        Vector3[] tan2 = new Vector3[verts.Length];
        for (int i = 0; i < tris.Length; i += 3)
        {
            int i1 = tris[i];
            int i2 = tris[i + 1];
            int i3 = tris[i + 2];

            Vector3 e1 = verts[i2] - verts[i1];
            Vector3 e2 = verts[i3] - verts[i1];
            Vector2 w1 = uvs[i2] - uvs[i1];
            Vector2 w2 = uvs[i3] - uvs[i1];

            // det is zero when the triangle's uvs are collinear or coincide. In that case r
            // becomes 0 and the triangle adds nothing, which avoids a division by zero.
            float det = w1.x * w2.y - w2.x * w1.y;
            float r = det == 0f ? 0f : 1f / det;
            Vector3 sdir = (e1 * w2.y - e2 * w1.y) * r;
            Vector3 tdir = (e2 * w1.x - e1 * w2.x) * r;

            // A vertex shared by several triangles collects a contribution from each of them, so
            // its tangent blends those faces.
            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;
            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;
        }

        Vector4[] tangents = new Vector4[verts.Length];
        for (int i = 0; i < verts.Length; i++)
        {
            Vector3 n = normals[i];
            Vector3 t = tan1[i];
            // Gram-Schmidt: make the tangent perpendicular to the normal.
            Vector3 tangent = (t - n * Vector3.Dot(n, t)).normalized;
            // w is -1 where the v direction runs opposite to cross(normal, tangent), as happens
            // with mirrored uvs. Everywhere else it is +1.
            float w = Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0f ? -1f : 1f;
            tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z, w);
        }
        mesh.tangents = tangents;
    }
}
