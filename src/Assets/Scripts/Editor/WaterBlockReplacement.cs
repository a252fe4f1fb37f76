using UnityEngine;

// Combined water of a terrain: surface, foam fringe and fake-depth edge meshes.
public class WaterBlockReplacement : MonoBehaviour
{
    public float FoamLength = 0.1f;
    public GameObject LowQualityVersion;
    public GameObject Prefab; // source prefab, so the quality variant can be picked again
    public MeshFilter Filter;
    public MeshFilter FringesFilter;
    public MeshFilter EdgesFilter;
}
