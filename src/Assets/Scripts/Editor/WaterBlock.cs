using UnityEngine;

// Water piece put on a water block; Terrain merges them into one Replacement mesh.
public class WaterBlock : MonoBehaviour
{
    public string UID;
    public WaterBlockReplacement Replacement;
}
