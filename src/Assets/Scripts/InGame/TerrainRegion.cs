using UnityEngine;

// An out-of-bounds area on the terrain: a polygon in XZ, points local to this transform.
public class TerrainRegion : MonoBehaviour
{
    public Vector3[] Points;

    // Even-odd test in XZ.
    public bool PointInPolygon(Vector3 pos)
    {
        bool inside = false;
        Vector3 b = transform.TransformPoint(Points[Points.Length - 1]);
        for (int i = 0; i < Points.Length; i++)
        {
            Vector3 a = transform.TransformPoint(Points[i]);
            if ((a.z > pos.z) != (b.z > pos.z) &&
                pos.x < a.x + (b.x - a.x) * (pos.z - a.z) / (b.z - a.z))
            {
                inside = !inside;
            }
            b = a;
        }
        return inside;
    }
}
