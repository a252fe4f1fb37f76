/*
 * Drives one square block of an editable terrain: a mesh whose first 16 vertices form a 4x4 height
 * grid and whose later vertices form edge strips that follow that grid. RaiseTerrain and SetHeight
 * move grid heights and copy them onto the strips. UpdateSurface and ApplyTileUVs pick the block's
 * tile from the shared TerrainConfig and map its UVs into the matching cells of one source texture
 * atlas, or swap in a water child instead. PatchBlock relinks water children and a nested split
 * partner block and keeps collider and filter meshes in step. AddGrassParticles places grass
 * particles, and a per-frame coroutine shrinks them near a colliding GolfBall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExtensionMethods;
using TerrainCr;

/// <summary>
/// Holds the block's mesh, tile choice and split state; several methods read Filter.sharedMesh
/// without a null check, so Filter and its mesh must be set before they run.
/// </summary>
public class TerrainBlock : MonoBehaviour
{
    /// <summary>
    /// Shared terrain settings; TileIndex indexes its TerrainTiles list and the UV math reads its
    /// texture and tile sizes.
    /// </summary>
    public TerrainConfig Config;
    public MeshFilter Filter;
    /// <summary>
    /// Collider for the block; UpdateSurface sets its material from the tile's SurfaceData and
    /// disables it while a water child replaces the surface.
    /// </summary>
    public MeshCollider MeshHits;
    public Renderer Renderer;
    public TerrainTile.ETileType SurfaceType;
    /// <summary>
    /// Position in Config.TerrainTiles, not the tile's own Index field, which ApplyTileUVs uses to
    /// locate the texture cell.
    /// </summary>
    public int TileIndex;
    public int BlockX;
    public int BlockZ;
    public float[] CachedHeights;
    [System.NonSerialized]
    public Vector3[] CachedVerts;
    [System.NonSerialized]
    public int[] CachedTris;
    [System.NonSerialized]
    public Vector2[] CachedUVs;
    public bool CachedWater;
    public int HeightLayer;
    /// <summary>
    /// Corner number 0 to 3, set by UpdateSplitCorner to two steps past the first corner found
    /// displaced; it orients EdgeIsFolded and the split grass placement.
    /// </summary>
    public int SplitUpperCorner;
    /// <summary>
    /// Partner block of a split pair; one of the two is a transform child of the other, and
    /// PatchBlock keeps the link two-way.
    /// </summary>
    public TerrainBlock OtherSplitBlock;
    /// <summary>
    /// Normalized UVs shared by every block, built once from the first mesh seen by UpdateSurface,
    /// or taken from ApplyTileUVs' argument if still unset.
    /// </summary>
    public static Vector2[] baseUVs;
    [System.NonSerialized]
    public float[] VertDistToBoundary;
    public WaterBlock Water;
    public bool IsLocked;
    public List<TerrainProp> Trees = new List<TerrainProp>();

    /// <summary>
    /// A block counts as water if flagged in the cache or if it currently owns a water child.
    /// </summary>
    public bool IsWater { get { return CachedWater || Water != null; } }
    public bool IsSplit {  get { return OtherSplitBlock != null; } }

    /// <summary>
    /// Vertices below this index are the 4x4 height grid; the rest are edge strip vertices, eight
    /// per edge in Edges order.
    /// </summary>
    public static int EdgeVertStartIdx = 16;

    /// <summary>
    /// Grid indices of the four corners in order around the square, matching the first entry of
    /// each Edges array.
    /// </summary>
    private static int[] _corners = { 0, 3, 15, 12 };
    /// <summary>
    /// Each edge lists four grid indices from one corner to the next, so Edge1 to Edge4 walk the
    /// border: 0..3, 3..15, 15..12, 12..0.
    /// </summary>
    public static int[] Edge1 = { 0, 1, 2, 3 };
    public static int[] Edge2 = { 3, 7, 11, 15 };
    public static int[] Edge3 = { 15, 14, 13, 12 };
    public static int[] Edge4 = { 12, 8, 4, 0 };
    public static int[][] Edges =
        new int[][] { Edge1, Edge2, Edge3, Edge4 };

    /// <summary>
    /// Falls back to the Renderer on this object when none was assigned.
    /// </summary>
    void Awake()
    {
        if (Renderer == null)
        {
            Renderer = GetComponent<Renderer>();
        }
    }

    /// <summary>
    /// Applies the tile's physics material to the collider; an out of range TileIndex leaves the
    /// collider untouched.
    /// </summary>
    void Start()
    {
        if (TileIndex >= 0 && TileIndex < Config.TerrainTiles.Count)
        {
            SurfaceData surfaceData = Config.TerrainTiles[TileIndex].SurfaceData;
            if (MeshHits)
            {
                MeshHits.sharedMaterial = surfaceData != null ? surfaceData.Material : null;
            }
        }
    }

    /// <summary>
    /// Water blocks match every filter, so they are included whatever type is requested.
    /// </summary>
    public bool MatchesFilter(TerrainTile.ETileType filter)
    {
        return SurfaceType == filter || SurfaceType == TerrainTile.ETileType.Water;
    }

    /// <summary>
    ///  Update the surface type and UVs.
    /// </summary>
    public void UpdateSurface()
    {
        // Nothing is changed when the mesh or config is missing.
        if (Filter == null || Filter.sharedMesh == null || Config == null)
        {
            return;
        }

        // An index past the end falls back to 1, not to the last tile.
        if (TileIndex >= Config.TerrainTiles.Count)
        {
            TileIndex = 1;
        }

        SurfaceType = Config.TerrainTiles[TileIndex].TileType;

        // Water tiles replace the mesh with an instance of the tile's WaterBlock prefab and return
        // before any UV work.
        if (SurfaceType == TerrainTile.ETileType.Water)
        {
            WaterBlock waterBlock = Config.TerrainTiles[TileIndex].Block;
            // A water child from a different prefab, compared by UID, is destroyed so the matching
            // one is created below.
            if (Water != null && Water.UID != waterBlock.UID)
            {
                DestroyImmediate(Water.gameObject);
                Water = null;
            }
            if (Water == null)
            {
                Water = Instantiate(waterBlock, transform.position, transform.rotation);
                Water.transform.parent = transform;
                Water.transform.localPosition = Vector3.zero;
                Water.transform.localRotation = Quaternion.identity;
                // The land mesh is hidden and its collider disabled only when a new water child is
                // created; an existing matching child leaves them as they are.
                Filter.GetComponent<Renderer>().enabled = false;
                MeshHits.enabled = false;
            }
            return;
        }
        else
        {
            // Switching away from water restores the renderer and collider that the water branch
            // turned off.
            if (Water != null)
            {
                DestroyImmediate(Water.gameObject);
                Water = null;
                Filter.GetComponent<Renderer>().enabled = true;
                MeshHits.enabled = true;
            }
            SurfaceData surfaceData = Config.TerrainTiles[TileIndex].SurfaceData;
            MeshHits.sharedMaterial = surfaceData != null ? surfaceData.Material : null;
        }

        // The first call builds the static baseUVs: surface UVs are rescaled so uv[0] maps to 0
        // and uv[15] to 1 on each axis, edge UVs likewise from uv[16] to the last entry; e.g. with
        // uv[0] = 0.2 and uv[15] = 0.4, a value of 0.3 becomes 0.5.
        if (baseUVs == null)
        {
            if (Filter.sharedMesh.uv == null)
                return;
            Vector2 uvMin = Filter.sharedMesh.uv[0];
            Vector2 uvMax = Filter.sharedMesh.uv[EdgeVertStartIdx - 1];

            baseUVs = Filter.sharedMesh.uv.Clone() as Vector2[];
            for (int i = 0; i < EdgeVertStartIdx; ++i)
            {
                baseUVs[i] = new Vector2(Mathf.InverseLerp(uvMin.x, uvMax.x, baseUVs[i].x), Mathf.InverseLerp(uvMin.y, uvMax.y, baseUVs[i].y));
            }

            uvMin = Filter.sharedMesh.uv[EdgeVertStartIdx];
            uvMax = Filter.sharedMesh.uv[baseUVs.Length - 1];
            for (int i = EdgeVertStartIdx; i < baseUVs.Length; ++i)
            {
                baseUVs[i] = new Vector2(Mathf.InverseLerp(uvMin.x, uvMax.x, baseUVs[i].x), Mathf.InverseLerp(uvMin.y, uvMax.y, baseUVs[i].y));
            }

        }

        // New UVs go into a fresh array sized to baseUVs and are assigned to the shared mesh, so
        // every renderer using that mesh sees them.
        Vector3[] verts = Filter.sharedMesh.vertices;
        Vector2[] uvs = new Vector2[baseUVs.Length];
        ApplyTileUVs(verts, baseUVs, ref uvs);
        Filter.sharedMesh.uv = uvs;
    }


    /// <summary>
    /// Updates the surface stored at the terrain index.  UVs are modified to match a different part of the source texture.
    /// </summary>
    public void ApplyTileUVs(Vector3[] verts, Vector2[] BaseUVs, ref Vector2[] uvs)
    {
        //  Store off base UV space values.
        if (baseUVs == null)
        {
            baseUVs = BaseUVs;
        }

        //  Lookup edge surface type.  We store edge info in the first EdgeVertStartIdx verts, but use distinct UV lookup for final 4 verts.
        int edgeTerrainIndex = 0;
        // Uses the Index of the first Edge tile in the list for the edge strip; with no Edge tile
        // it uses cell 0.
        for (int i = 0; i < Config.TerrainTiles.Count; i++)
        {
            if (Config.TerrainTiles[i].TileType == TerrainTile.ETileType.Edge)
            {
                edgeTerrainIndex = Config.TerrainTiles[i].Index;
                break;
            }
        }

        //  Lookup surface type from TileIndex.
        int terrainIndex = TileIndex < 0 || TileIndex >= Config.TerrainTiles.Count ? 0 : Config.TerrainTiles[TileIndex].Index;

        //  Calculate tile size per texture size ratio.
        float widthDiv = (float)(Config.SourceTexture.width) / (float)(Config.TextureSourceWidth);
        float heightDiv = (float)(Config.SourceTexture.height) / (float)(Config.TextureSourceHeight);

        //  Calculate tile stride in pixels.
        int tileSrcWidth = (int)(widthDiv * Config.TileWidth);
        // Height also scales TileWidth, so cells are square in configured pixels.
        int tileSrcHeight = (int)(heightDiv * Config.TileWidth);

        // Get num surface tiles per row in source texture.
        int numTilesX = Mathf.FloorToInt(Config.SourceTexture.width / tileSrcWidth);

        //  Calculate tile uv width.
        float tileUVWidth = (float)tileSrcWidth / (float)Config.SourceTexture.width;
        // Full cell size in UV space; with 512 and 64 this is 0.125.
        float tileUVHeight = (float)tileSrcHeight / (float)Config.SourceTexture.height;

        //  The offset is 2 pixels to avoid overlapping texture pixels.
        float uvWidth = (tileSrcWidth - 4f) / (float)Config.SourceTexture.width;

        //  Calculate edge UV placement.
        float uvStart = edgeTerrainIndex % numTilesX * tileUVWidth;
        uvStart += 2f / (float)Config.SourceTexture.width;

        // Rows count down from the top of the texture, so row r's lower edge sits at 1 - r * h -
        // h.
        float uvY = Mathf.FloorToInt(edgeTerrainIndex / numTilesX) * tileUVHeight;
        uvY = 1f - uvY - tileUVHeight;

        // With edge index 10, 8 cells per row and a 512 texture: column 2 and row 1 give uvStart
        // 0.25 + 2/512 and uvY 1 - 0.125 - 0.125 = 0.75.
        Rect edgeUVs = new Rect(uvStart, uvY, uvWidth, tileUVHeight);

        //  Redo vert UVs for the edge verts.
        for (int i = EdgeVertStartIdx; i < baseUVs.Length; i++)
        {
            // Edge strip vertices interpolate across the edge cell by their normalized baseUVs;
            // uvs must be at least as long as baseUVs.
            uvs[i] = new Vector2(Mathf.Lerp(edgeUVs.xMin, edgeUVs.xMax, baseUVs[i].x), Mathf.Lerp(edgeUVs.yMin, edgeUVs.yMax, baseUVs[i].y));
        }

        //  Calculate tileUV values.
        uvStart = terrainIndex % numTilesX * tileUVWidth;
        // Row placement mirrors the edge cell, with the 2 pixel inset applied to uvY before the
        // flip.
        uvY = Mathf.FloorToInt(terrainIndex / numTilesX) * tileUVHeight;

        //  The offset is 2 pixels to avoid overlapping texture pixels.
        uvStart += 2f / (float)Config.SourceTexture.width;
        uvY -= 2f / (float)Config.SourceTexture.height;
        uvY = 2f - uvY - tileUVHeight;

        //  We only need to stride by (EdgeSize -2) pixels since we need to share the edge texture pixels.
        tileUVHeight = (tileSrcHeight - 4f) / (float)Config.SourceTexture.height;

        //  Create a rect for parsing.
        Rect tileUVs = new Rect(uvStart, uvY, uvWidth, tileUVHeight);

        //  Redo vert UVs for the surface verts.
        for (int i = 0; i < EdgeVertStartIdx; i++)
        {
            // Grid vertices use their local x and z positions, not baseUVs, as interpolation
            // factors, so x = 0.5 lands mid-cell and values outside 0..1 reach past the cell.
            uvs[i] = new Vector2(Mathf.Lerp(tileUVs.xMin, tileUVs.xMax, verts[i].x), Mathf.Lerp(tileUVs.yMin, tileUVs.yMax, verts[i].z));
        }
    }

    /// <summary>
    ///  Grab any hand placed water we can find in this block.
    /// </summary>
    public void PatchBlock(Terrain terrain)
    {
        // The water may sit on a nested split block, so the lookup searches children and assigns
        // the water to whichever TerrainBlock is its parent.
        WaterBlock childWater = transform.GetComponentInChildren<WaterBlock>();
        if (childWater != null)
        {
            TerrainBlock waterBlock = childWater.transform.parent.GetComponent<TerrainBlock>();
            if (waterBlock != null)
            {
                if (Water != childWater)
                {
                    waterBlock.Water = childWater;
                }
                waterBlock.SurfaceType = TerrainTile.ETileType.Water;

                //  lookup any water texture from the TerrainConfig.
                for (int i = 0; i < terrain.TerrainConfig.TerrainTiles.Count; i++)
                {
                    // Matches the tile whose WaterBlock prefab shares the child's UID and stores
                    // that list position as TileIndex; without a match TileIndex keeps its value.
                    TerrainTile tileIter = terrain.TerrainConfig.TerrainTiles[i];
                    if (tileIter.TileType == TerrainTile.ETileType.Water && tileIter.Block.UID == childWater.UID)
                    {
                        waterBlock.TileIndex = i;
                        break;
                    }
                }
            }
        }

        // Another TerrainBlock found below this one is the candidate split partner.
        TerrainBlock splitBlock = ObjectHelper.GetComponentInChildrenIgnoring<TerrainBlock>(transform, this);
        if (splitBlock != OtherSplitBlock)
        {
            // A block that is the child of its current partner keeps that link, since its partner
            // is its parent rather than a descendant.
            if (OtherSplitBlock == null || transform.parent != OtherSplitBlock.transform)
            {
                OtherSplitBlock = splitBlock;
            }
            else
            {
                splitBlock = OtherSplitBlock;
            }
        }

        if (splitBlock != null)
        {
            // Makes the link two-way and gives the partner's collider the same mesh as its filter,
            // or the reverse when the filter has none.
            if (splitBlock.OtherSplitBlock != this)
            {
                splitBlock.OtherSplitBlock = this;
            }

            if (splitBlock.MeshHits != null && splitBlock.MeshHits.sharedMesh != splitBlock.Filter.sharedMesh)
            {
                if (splitBlock.Filter.sharedMesh != null)
                {
                    splitBlock.MeshHits.sharedMesh = splitBlock.Filter.sharedMesh;
                }
                else if (splitBlock.MeshHits.sharedMesh != null)
                {
                    splitBlock.Filter.sharedMesh = splitBlock.MeshHits.sharedMesh;
                }
            }

            // Both halves recompute SplitUpperCorner from their current corner vertices.
            UpdateSplitCorner();
            splitBlock.UpdateSplitCorner();
        }

        // Removes extra WaterBlock or TerrainBlock children, keeping only Water and
        // OtherSplitBlock; iterates backwards because DestroyImmediate removes a child at once and
        // would shift later indices.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child != null)
            {
                if (Water != null && Water.transform != child && child.GetComponent<WaterBlock>() != null)
                {
                    DestroyImmediate(child.gameObject);
                }
                else if (OtherSplitBlock != null && OtherSplitBlock.transform != child && child.GetComponent<TerrainBlock>() != null)
                {
                    DestroyImmediate(child.gameObject);
                }
            }
        }

        // Same mesh sync as for the partner, applied to this block.
        if (MeshHits != null && MeshHits.sharedMesh != Filter.sharedMesh)
        {
            if (Filter.sharedMesh != null)
            {
                MeshHits.sharedMesh = Filter.sharedMesh;
            }
            else if (MeshHits.sharedMesh != null)
            {
                Filter.sharedMesh = MeshHits.sharedMesh;
            }
        }
    }

    /// <summary>
    /// True when this block is the transform parent of its partner.
    /// </summary>
    public bool IsSplitParent()
    {
        return OtherSplitBlock != null && OtherSplitBlock.transform.parent == transform;
    }

    /// <summary>
    /// True when the partner is this block's transform parent.
    /// </summary>
    public bool IsSplitChild()
    {
        return (OtherSplitBlock != null && OtherSplitBlock.transform == transform.parent);
    }

    /// <summary>
    /// Checks the four corners in Terrain.Corners order against the square's expected XZ positions;
    /// the first more than 0.1 squared (about 0.32 units) away is the split corner and
    /// SplitUpperCorner becomes two steps further, e.g. corner 1 gives 3. Returns true only when
    /// the value changes; with no displaced corner it is left as is.
    /// </summary>
    public bool UpdateSplitCorner()
    {
        if (Filter == null)
        {
            return false;
        }

        Vector3[] verts = Filter.sharedMesh.vertices;
        for (int i = 0; i < 4; i++)
        {
            Vector3 vert = verts[Terrain.Corners[i]];
            Vector3 target = Vector3.zero;
            if (i == 0)
            {
                target = new Vector3(0f, 0f, 0f);
            }
            else if (i == 1)
            {
                target = new Vector3(Terrain.TILE_SIZE, 0f, 0f);
            }
            else if (i == 2)
            {
                target = new Vector3(Terrain.TILE_SIZE, 0f, Terrain.TILE_SIZE);
            }
            else if (i == 3)
            {
                target = new Vector3(0f, 0f, Terrain.TILE_SIZE);
            }

            if (vert.SquareDistanceXZ(target) > 0.1f)
            {
                int newSplitCorner = i;
                int newUpperCorner = IncCorner(newSplitCorner, 2);
                if (newUpperCorner != SplitUpperCorner)
                {
                    SplitUpperCorner = newUpperCorner;
                    return true;
                }
                break;
            }
        }

        return false;
    }

    /// Raise the height of the verts by this block by the amount specified.
    /// Returns true if the terrain mesh is modified.
    /// 
    /// SourcePos : The world position of the terrain modification's source.
    /// InnerRadius : Inside of this distance the terrain height gets the full change.
    /// OuterRadius : Outside of this distance the terrain height will not be modified at all.
    /// Opacity: Percentage of height to change the terrain.
    public bool RaiseTerrain(Vector3 sourcePos, float innerRadius, float outerRadius, float opacity)
    {
        Vector3[] verts = Filter.sharedMesh.vertices;

        Vector3 worldPos = transform.position;

        // Width of the falloff band, used to fade vertices whose VertDistToBoundary lies inside
        // it.
        float BoundaryRadius = outerRadius - innerRadius;

        bool shapeModified = false;
        for (int i = 0; i < verts.Length; i++)
        {
            int edgeIdx = i - EdgeVertStartIdx;
            if (i < EdgeVertStartIdx)
            {
                // XZ distance from the source to the vertex in world space, formed by adding the
                // block position; the block's rotation and scale are not applied.
                float distance = sourcePos.DistanceXZ(worldPos + verts[i]);
                // Step is opacity * 0.1 times the clamped MathHelper.GetFraction of the distance
                // between outerRadius and innerRadius; with opacity 1 and a fraction of 1 the
                // vertex rises 0.1 per call.
                float modifier = opacity * 0.1f * Mathf.Clamp01(MathHelper.GetFraction(distance, outerRadius, innerRadius));
                if (VertDistToBoundary != null)
                {
                    float vertDist = VertDistToBoundary[i];
                    if (vertDist < BoundaryRadius)
                    {
                        modifier *= MathHelper.GetFraction(vertDist, 0f, BoundaryRadius);
                    }
                }

                // shapeModified reports a nonzero step even if the 0.5 floor leaves the height
                // unchanged.
                if (modifier != 0f)
                {
                    shapeModified = true;

                    verts[i].y += modifier;
                    // Heights never drop below 0.5.
                    verts[i].y = Mathf.Max(verts[i].y, 0.5f);
                }
            }
            else if ((edgeIdx % 8) >= 4)
            {
                // The upper four of each group of eight edge vertices copy a grid vertex's full
                // position: i = 28 gives edgeIdx 12, Edge2, slot 0, so vertex 3. Grid vertices
                // come first in the loop, so copies see this call's heights; the lower four are
                // untouched.
                int corner = Mathf.FloorToInt(edgeIdx / 8);
                int[] edge = Edges[corner];
                int edgeVertIdx = edge[(edgeIdx % 8) - 4];

                verts[i] = verts[edgeVertIdx];
            }
        }

        // Edits are made on a copy of the vertices and written back here, with normals and bounds
        // recomputed even when nothing moved.
        Filter.sharedMesh.vertices = verts;
        Filter.sharedMesh.RecalculateNormals();
        Filter.sharedMesh.RecalculateBounds();

        return shapeModified;
    }

    /// Set the height of the verts by this block to the height provided.
    /// Returns true if the terrain mesh is modified.
    /// SourcePos : The world position of the terrain modification's source.
    /// InnerRadius : Inside of this distance the terrain height moves toward the height param at the full rate.
    /// OuterRadius : Outside of this distance the terrain height will not be modified at all.
    /// Opacity: Percentage of height to change the terrain.
    public bool SetHeight(Vector3 sourcePos, float height, float innerRadius, float outerRadius, float opacity)
    {
        // Uses the same vertex loop, falloff, 0.5 floor and edge copying as RaiseTerrain.
        Vector3[] verts = Filter.sharedMesh.vertices;

        Vector3 worldPos = transform.position;
        
        float BoundaryRadius = outerRadius - innerRadius;

        bool shapeModified = false;
        for (int i = 0; i < verts.Length; i++)
        {
            int edgeIdx = i - EdgeVertStartIdx;
            if (i < EdgeVertStartIdx)
            {
                float distance = sourcePos.DistanceXZ(worldPos + verts[i]);
                float modifier = opacity * 0.1f * Mathf.Clamp01(MathHelper.GetFraction(distance, outerRadius, innerRadius));
                if (VertDistToBoundary != null)
                {
                    float vertDist = VertDistToBoundary[i];
                    if (vertDist < BoundaryRadius)
                    {
                        modifier *= MathHelper.GetFraction(vertDist, 0f, BoundaryRadius);
                    }
                }
                if (modifier != 0f)
                {
                    shapeModified = true;

                    // Moves toward the target by at most the step: target 2, current 1.5, step 0.1
                    // gives 1.6.
                    verts[i].y = Mathf.MoveTowards(verts[i].y, height, modifier);
                    verts[i].y = Mathf.Max(verts[i].y, 0.5f);
                }
            }
            else if ((edgeIdx % 8) >= 4)
            {
                int corner = Mathf.FloorToInt(edgeIdx / 8);
                int[] edge = Edges[corner];
                int edgeVertIdx = edge[(edgeIdx % 8) - 4];

                verts[i] = verts[edgeVertIdx];
            }
        }

        Filter.sharedMesh.vertices = verts;
        Filter.sharedMesh.RecalculateNormals();
        Filter.sharedMesh.RecalculateBounds();

        return shapeModified;
    }

    /// <summary>
    /// Mean local height of the four corners only, not the inner grid.
    /// </summary>
    public float GetAverageHeight()
    {
        Vector3[] verts = Filter.sharedMesh.vertices;
        float sum = 0f;
        for (int i = 0; i < _corners.Length; i++)
        {
            sum += verts[_corners[i]].y;
        }
        return sum / 4f;
    }
    /// <summary>
    /// Returns local corner positions in _corners order: grid vertices 0, 3, 15 and 12.
    /// </summary>
    public void GetCorners(out Vector3 corner1, out Vector3 corner2, out Vector3 corner3, out Vector3 corner4)
    {
        Vector3[] verts = Filter.sharedMesh.vertices;
        corner1 = verts[_corners[0]];
        corner2 = verts[_corners[1]];
        corner3 = verts[_corners[2]];
        corner4 = verts[_corners[3]];
    }

    /// <summary>
    /// Wraps only once past 3, so corner + inc must stay within 0 to 7; IncCorner(3, 2) gives 1.
    /// </summary>
    public static int IncCorner(int corner, int inc)
    {
        int cornerIdx = corner + inc;
        return cornerIdx <= 3 ? cornerIdx : cornerIdx - 4;
    }

    /// <summary>
    /// Wraps only once below 0, so corner - dec must stay within -4 to 3; DecCorner(0, 1) gives 3.
    /// </summary>
    public static int DecCorner(int corner, int dec)
    {
        int cornerIdx = corner - dec;
        return cornerIdx >= 0 ? cornerIdx : cornerIdx + 4;
    }

    /// <summary>
    /// Only split blocks fold; the folded edges are the two after SplitUpperCorner, e.g.
    /// SplitUpperCorner 2 gives edges 3 and 0.
    /// </summary>
    public bool EdgeIsFolded(int edgeIdx)
    {
        return IsSplit && (edgeIdx == IncCorner(SplitUpperCorner, 1) || edgeIdx == IncCorner(SplitUpperCorner, 2));
    }

    /// <summary>
    /// Snaps each tree to this block's collider by casting down from 10 units above it over 20
    /// units; misses and null entries are left alone.
    /// </summary>
    public void UpdateTrees()
    {
        foreach (TerrainProp tree in Trees)
        {
            if (tree != null)
            {
                Vector3 pos = tree.transform.position;
                Ray ray = new Ray(pos + new Vector3(0f, 10f, 0f), Vector3.down);
                RaycastHit hitInfo;
                if (MeshHits.Raycast(ray, out hitInfo, 20f))
                {
                    pos.y = hitInfo.point.y;
                    tree.transform.position = pos;
                }
            }
        }
    }

    /// <summary>
    /// Emits grass at fixed local sample points by raycasting down from 20 units above the block,
    /// with infinite lifetime and zero velocity, and stores the particle system and index range the
    /// collision coroutine needs.
    /// </summary>
    public void AddGrassParticles(ParticleSystem Particles, ParticleSystem ReflectiveParticles, float probability)
    {
        Vector3 position = transform.position + new Vector3(0f, 20f, 0f);
        Vector3 positionCenter = new Vector3(0f, 0.5f, 0f);
        _grassParticleSystem = Particles;

        int partStart = Particles.particleCount;
        Quaternion rotation = transform.rotation;
        float extraRotation = 0f;
        int layerMask = MiscHelper.GetLayerMask("EditorOnly");
        if (!IsSplit)
        {
            int particleCount = 0;
            // Three samples along local x at z = 0.5 (i = 0.17, 0.5, 0.83), each emitted only with
            // the given probability; blades face about 90 degrees, randomly flipped by 180.
            for (float i = 0.17f; i < 1f; i += 0.33f) 
            {
                Vector3 checkPos = position + rotation * new Vector3(i, 0f, 0.5f);
                RaycastHit hitInfo;
                if (UnityEngine.Random.value <= probability && RaycastExt.SafeRaycast(checkPos, Vector3.down, out hitInfo, 20f, layerMask))
                {
                    ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                    emitParams.position = Particles.transform.InverseTransformPoint(hitInfo.point + positionCenter);
                    emitParams.velocity = Vector3.zero;
                    emitParams.startSize = _grassParticleSystem.startSize;
                    emitParams.startLifetime = float.MaxValue;
                    emitParams.startColor = _grassParticleSystem.startColor;

                    float extraRot = UnityEngine.Random.value <= 0.5f ? 0 : 180f;

                    emitParams.rotation3D = new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(80, 100) + extraRot + extraRotation, 0f);
                    Particles.Emit(emitParams, 1);

                    // Only the first and third sample positions also go to the reflective system;
                    // the counter advances even when a sample is skipped.
                    if (particleCount == 0 || particleCount == 2)
                    {
                        if (ReflectiveParticles != null)
                        {
                            ReflectiveParticles.Emit(emitParams, 1);
                        }
                    }
                }
                ++particleCount;
            }

            particleCount = 0;
            // The second row runs along local z at x = 0.5 with blades near 0 degrees, crossing
            // the first row.
            for (float i = 0.17f; i < 1f; i += 0.33f)
            {
                Vector3 checkPos = position + rotation * new Vector3(0.5f, 0f, i);
                RaycastHit hitInfo;
                if (UnityEngine.Random.value <= probability && RaycastExt.SafeRaycast(checkPos, Vector3.down, out hitInfo, 20f, layerMask))
                {
                    ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                    emitParams.position = Particles.transform.InverseTransformPoint(hitInfo.point + positionCenter);
                    emitParams.velocity = Vector3.zero;
                    emitParams.startSize = _grassParticleSystem.startSize;
                    emitParams.startLifetime = float.MaxValue;
                    emitParams.startColor = _grassParticleSystem.startColor;

                    float extraRot = UnityEngine.Random.value <= 0.5f ? 0 : 180f;

                    emitParams.rotation3D = new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10) + extraRot + extraRotation, 0f);
                    Particles.Emit(emitParams, 1);

                    if (particleCount == 0 || particleCount == 2)
                    {
                        if (ReflectiveParticles != null)
                        {
                            ReflectiveParticles.Emit(emitParams, 1);
                        }
                    }
                }
                ++particleCount;
            }
        }
        else
        {
            // Split blocks get one blade at the centre shifted 0.15 along a direction from
            // SplitUpperCorner: splitRotation = -(corner * 90) + 45, so corner 1 gives -45
            // degrees.
            Vector3 checkPos = position + rotation * new Vector3(0.5f, 0f, 0.5f);
            float splitRotation = -(SplitUpperCorner * 90) + 45f + extraRotation;
            Quaternion quater = Quaternion.Euler(0f, splitRotation, 0f);
            Vector3 diff = quater * Vector3.back;
            checkPos += diff * 0.15f;

            RaycastHit hitInfo;
            if (RaycastExt.SafeRaycast(checkPos, Vector3.down, out hitInfo, 20f, layerMask))
            {
                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                Vector3 pos = Particles.transform.InverseTransformPoint(hitInfo.point + positionCenter);
                emitParams.position = pos;
                emitParams.velocity = Vector3.zero;
                emitParams.startSize = _grassParticleSystem.startSize;
                emitParams.startLifetime = float.MaxValue;
                emitParams.startColor = _grassParticleSystem.startColor;

                emitParams.rotation3D = new Vector3(UnityEngine.Random.Range(-10, 10), splitRotation, 0f);
                if (UnityEngine.Random.value <= probability)
                {
                    Particles.Emit(emitParams, 1);

                    if (ReflectiveParticles != null)
                    {
                        ReflectiveParticles.Emit(emitParams, 1);
                    }
                }

                // Two extra blades at 75% size sit off the main blade along the two diagonals and
                // 0.2 lower; each rolls its own probability and neither goes to the reflective
                // system.
                emitParams.startSize *= 0.75f;

                quater = Quaternion.Euler(0f, splitRotation + 45f, 0f);
                Vector3 diagDiff1 = quater * Vector3.back;
                quater = Quaternion.Euler(0f, splitRotation - 45f, 0f);
                Vector3 diagDiff2 = quater * Vector3.back;

                if (UnityEngine.Random.value <= probability)
                {
                    emitParams.position = pos + diagDiff1 * -0.02f + diagDiff2 * 0.2f - new Vector3(0f, 0.2f, 0f);
                    emitParams.rotation3D = new Vector3(0f, extraRotation, 0f);
                    Particles.Emit(emitParams, 1);
                }

                if (UnityEngine.Random.value <= probability)
                {
                    emitParams.position = pos + diagDiff2 * -0.02f + diagDiff1 * 0.2f - new Vector3(0f, 0.2f, 0f);
                    emitParams.rotation3D = new Vector3(0f, (90f + extraRotation), 0f);
                    Particles.Emit(emitParams, 1);
                }
            }
        }

        // The range assumes new particles occupy indices from partStart up to the new count; when
        // nothing was emitted the previous range is kept.
        int numParticles = (Particles.particleCount - partStart);
        if (numParticles > 0)
        {
            _grassPartStartIdx = partStart;
            _grassPartEndIdx = Particles.particleCount;
        }
    }

    // Grass effect handling.
    [System.NonSerialized]
    private ParticleSystem.Particle[] _grassParticles = null;
    /// <summary>
    /// Start and exclusive end of this block's particles inside the shared grass system.
    /// </summary>
    [System.NonSerialized]
    private int _grassPartStartIdx = 0;
    [System.NonSerialized]
    private int _grassPartEndIdx = 0;
    [System.NonSerialized]
    private ParticleSystem _grassParticleSystem = null;
    /// <summary>
    /// Ball currently touching the block; clearing it ends the coroutine's loop.
    /// </summary>
    [System.NonSerialized]
    private Transform _collidingBall = null;

    /// <summary>
    /// Tracks one ball at a time and only once grass has been added; another contact while one is
    /// tracked is ignored.
    /// </summary>
    void OnCollisionEnter(Collision collisionInfo)
    {
        if (_collidingBall != null)
        {
            return;
        }

        if (_grassParticleSystem != null)
        {
            GolfBall ball = collisionInfo.collider.GetComponent<GolfBall>();
            if (ball != null)
            {
                _collidingBall = collisionInfo.transform;
                StartCoroutine(UpdateBallCollision());
            }
        }
    }

    /// <summary>
    /// Clearing the tracked ball makes UpdateBallCollision exit after its current frame.
    /// </summary>
    void OnCollisionExit(Collision collisionInfo)
    {
        if (collisionInfo.transform == _collidingBall)
        {
            _collidingBall = null;
        }
    }

    /// <summary>
    /// Shrink the grass particles near the colliding ball every frame while it touches this block.
    /// </summary>
    IEnumerator UpdateBallCollision()
    {
        //  Initialize data structures.
        if (_grassParticles == null || _grassParticles.Length != _grassParticleSystem.particleCount)
        {
            // The buffer is reallocated only when the system's particle count changes.
            _grassParticles = new ParticleSystem.Particle[_grassParticleSystem.particleCount];
            _grassParticleSystem.GetParticles(_grassParticles);
        }

        while (_collidingBall != null)
        {
            //  Cache off particles.
            _grassParticleSystem.GetParticles(_grassParticles);

            //  Update ball.
            Vector3 ballPos = _collidingBall.transform.position;

            ////  Update particles.
            float MaxPartDist = 0.5f;
            float MaxPartDistSquared = MaxPartDist * MaxPartDist;
            bool modified = false;
            for (int i = _grassPartStartIdx; i < _grassPartEndIdx; ++i)
            {
                // Compares squared XZ distance against 0.25 to skip the square root for blades out
                // of reach.
                float distSquared = ballPos.SquareDistanceXZ(_grassParticles[i].position);
                if (distSquared < MaxPartDistSquared && _collidingBall != null)
                {
                    float distance = Mathf.Sqrt(distSquared);
                    // Maps distance 0.1 to 0.5 onto 0.2 to 1 times the system's startSize through
                    // MathHelper.MapValueOntoRange; a blade only ever shrinks, so it stays
                    // flattened after the ball leaves.
                    float nSize = MathHelper.MapValueOntoRange(distance, 0.1f, MaxPartDist, 0.2f, 1f) * _grassParticleSystem.startSize;
                    if (nSize < _grassParticles[i].startSize)
                    {
                        modified = true;
                        _grassParticles[i].startSize = nSize;
                    }
                }
            }

            if (modified)
            {
                // The whole buffer is written back, and only on frames where some blade shrank.
                _grassParticleSystem.SetParticles(_grassParticles, _grassParticles.Length);
            }

            //  Loop.
            yield return null;
        }
    }
}
