using System;
using UnityEngine;

// One entry of TerrainConfig.TerrainTiles: a surface kind, its atlas cell and its data.
[Serializable]
public class TerrainTile
{
    public enum ETileType
    {
        None,
        Grass,
        CutGrass,
        Rock,
        Water,
        Edge,
        OutOfBounds
    }

    public ETileType TileType;
    public SurfaceData SurfaceData;
    public WaterBlock Block;
    public int Index;
    public MeshFilter FringeMesh;
    public ETileType[] FringeAgainst;
}
