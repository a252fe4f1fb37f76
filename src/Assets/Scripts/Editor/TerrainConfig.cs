/*
 * Holds shared terrain settings: the texture atlas and its configured size for UV cells, prefab
 * references, and the tile list that TerrainBlock.TileIndex points into. Lookups return null or
 * report out of bounds for indices outside the list rather than throwing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TerrainCr;

public class TerrainConfig : MonoBehaviour
{
    public Texture2D SourceTexture;
    public int TextureSourceWidth;
    public int TextureSourceHeight;
    public int TileWidth = 64;

    public MeshFilter ShadowMeshPrefab = null;
    public MeshFilter CornerShadowMeshPrefab = null;
    public TerrainBlock TerrainBlockCombinedPrefab = null;
    public TerrainBlock TerrainHitsCombinedPrefab = null;
    public TerrainBlock TerrainWallsCombinedPrefab = null;
    public TerrainBlock TerrainBlockPrefab = null;

    public GameObject TerrainShadowMenuReplacement;

    public List<TerrainTile> TerrainTiles = new List<TerrainTile>();
    public List<TerrainProp> TerrainTrees = new List<TerrainProp>();
    /// <summary>
    /// Null for an index outside the list or a null tile entry.
    /// </summary>
    public SurfaceData GetSurfaceDataFromIndex(int index)
    {
        if (index >= 0 && index < TerrainTiles.Count)
        {
            TerrainTile tile = TerrainTiles[index];
            if (tile == null)
                return null;
            return tile.SurfaceData;
        }
        return null;
    }

    /// <summary>
    /// Returns the first tile of that type, or null if none.
    /// </summary>
    public SurfaceData GetSurfaceDataFromSurfaceType(TerrainTile.ETileType SurfaceType)
    {
        for (int i = 0; i < TerrainTiles.Count; i++)
        {
            if (TerrainTiles[i].TileType == SurfaceType)
            {
                return TerrainTiles[i].SurfaceData;
            }
        }

        return null;
    }

    /// <summary>
    /// Indices outside the list count as out of bounds, as do OutOfBounds tiles.
    /// </summary>
    public bool TileIsOutOfBounds(int index)
    {
        if (index < 0 || index >= TerrainTiles.Count)
            return true;
        return TerrainTiles[index].TileType == TerrainTile.ETileType.OutOfBounds;
    }
}
