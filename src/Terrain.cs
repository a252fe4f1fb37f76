/*
 * Builds a grid of terrain blocks with heights from Perlin noise, then merges them into shared
 * meshes once the game runs. CreateTerrain fills empty grid cells through CreateNewBlock, which
 * builds a 48-vertex block (a 4x4 surface grid plus four 8-vertex walls), copies heights from
 * adjacent blocks and splits a block with exactly one raised corner into two folded halves. Start
 * runs CombineTerrainMeshes as a coroutine, which builds per-tile hit, water and fringe meshes,
 * shadow and wall meshes and one combined surface mesh, adds grass particles and destroys the
 * source blocks. The static _numTerrainsWaiting count is shared by every instance and starts
 * DisableShadowCamera when the last pending terrain finishes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

public class Terrain : MonoBehaviour
{
    /// <summary>
    /// Static events shared by every Terrain: OnTerrainEnabled fires in Start, OnTerrainCreated
    /// near the end of CombineTerrainMeshes after the source blocks are destroyed, and
    /// OnTerrainDestroyed in OnDestroy. Each passes the instance and is checked for null before it
    /// is raised.
    /// </summary>
    public static TerrainChangedDelegate OnTerrainCreated;
    public static TerrainChangedDelegate OnTerrainEnabled;
    public static TerrainChangedDelegate OnTerrainDestroyed;

	public delegate void TerrainChangedDelegate(Terrain terrain);


	/// <summary>
	/// CreateNewBlock places block (x, z) at local position (x * TILE_SIZE, 0, z * TILE_SIZE) and
	/// scales the inner 0.1 and 0.9 vertex offsets by it.
	/// </summary>
	public static float TILE_SIZE = 1f;
	/// <summary>
	/// Lower end of the base height range: a base noise factor of 0 maps to BlockHeight and 1 maps
	/// to MaxHeight.
	/// </summary>
	public static float BlockHeight = 1f;

	//Define the edges and corner indices
	public static int[] Edge1 = new int[]{0, 1, 2, 3};
	/// <summary>
	/// Surface vertex k sits at column k % 4 along x and row k / 4 along z, at fractions 0, 0.1,
	/// 0.9 and 1 of a tile. Edge i walks one side counter-clockwise as seen from above: Edge1 is
	/// the z = 0 side in +x order, Edge2 the x = 1 side in +z order, Edge3 the z = 1 side in -x
	/// order and Edge4 the x = 0 side in -z order. These are the same sides that GetDirFromSide(i)
	/// steps across.
	/// </summary>
	public static int[] Edge2 = new int[]{3, 7, 11, 15};
	public static int[] Edge3 = new int[]{15, 14, 13, 12};
	public static int[] Edge4 = new int[]{12, 8, 4, 0};

	/// <summary>
	/// Corners[i] is the first vertex of Edges[i] and the last vertex of the edge before it, so
	/// corner i lies at the start of side i: 0 = (0,0), 1 = (1,0), 2 = (1,1), 3 = (0,1).
	/// </summary>
	public static int[] Corners = new int[]{0, 3, 15, 12};
	public static int[][] Edges = new int[][]{Edge1, Edge2, Edge3, Edge4};

	/// <summary>
	/// The four surface vertices one tenth in from each corner, in the same order as Corners, so
	/// InnerCorners[i] sits diagonally inside Corners[i].
	/// </summary>
	public static int[] InnerCorners = new int[]{5, 6, 10, 9};

	/// <summary>
	/// Grid fractions used for vertex positions and UVs when a block's surface is rebuilt from
	/// CachedHeights, and as the u coordinate along fringe strips.
	/// </summary>
	public static float[] UVX = new float[]{0, 0.1f, 0.9f, 1};

    //Cache these for use by splitting.
    private static float[] _detailY = new float[16];
    /// <summary>
    /// Counts terrains whose Start has run but whose combine coroutine has not finished. Start
    /// increments it, and it is decremented after the coroutine's final frame and again in
    /// OnDestroy. Mathf.Max keeps it from going below zero.
    /// </summary>
    private static int _numTerrainsWaiting = 0;
    /// <summary>
    /// Squared horizontal distance below which two vertices count as the same point, which is 0.09
    /// units. Neighbouring grid vertices 0.1 apart give 0.01, so they are never treated as one
    /// point.
    /// </summary>
    private const float MIN_CLOSE_VERT_SQUARE_DIST = 0.0081f;

    /// <summary>
    /// Supplies the tile list that every TileIndex, effect map and combined mesh indexes into, plus
    /// the prefabs instantiated for blocks, hits, walls, shadows and the combined mesh.
    /// </summary>
    public TerrainConfig TerrainConfig;

	/// <summary>
	/// Grid size in blocks. Awake passes it to CreateTerrain when there are no child blocks, and
	/// ExpandTerrain grows the grid toward it or resets it to the current span.
	/// </summary>
	public int TileWidth = 10;
	public int TileHeight = 10;
	public float MaxHeight = 2;

	/// <summary>
	/// Multiplies world x and z before the base noise sample; the detail sample uses
	/// DetailNoiseScalar in the same way.
	/// </summary>
	public float NoiseScalar = 0.3f;
	/// <summary>
	/// DetailHeight scales the second noise sample, and DetailThresholdRatio sets how much of it is
	/// cut away: only the part above DetailHeight * DetailThresholdRatio adds height. With 0.5 and
	/// 0.6, a sample of 0.8 gives 0.4 - 0.3 = 0.1 extra height, and any sample at or below 0.6 adds
	/// nothing.
	/// </summary>
	public float DetailHeight = 0.5f;
	public float DetailNoiseScalar = 0.1f;

	[Range(0, 1)]
	public float DetailThresholdRatio = 0.6f;

	/// <summary>
	/// Light-cast shadow quads are built only when this is true and GameScene.CurrentHole is set.
	/// Corner shadow strips are built either way.
	/// </summary>
	public bool AllowToCastShadows = true;

	/// <summary>
	/// Seeded generator that picks each new block's grass tile. CreateTerrain recreates it from
	/// SeedNumber, so the same seed repeats the same picks.
	/// </summary>
	private RandomSeed _seed;

	/// <summary>
	/// Seeds the random tile picks and every noise sample, so one value reproduces the whole height
	/// field.
	/// </summary>
	public int SeedNumber = 123456;

	public List<int> Tiles = new List<int>();

	//Lookup to find water tile particle effects based on height
	private Dictionary<int, ParticleSystem> _surfaceShootFX;
	/// <summary>
	/// Both effect maps are keyed by index into TerrainConfig.TerrainTiles. Start fills them with
	/// one instantiated copy per tile that defines the effect, and tiles without it get no entry.
	/// </summary>
	private Dictionary<int, ParticleSystem> _surfaceImpactFX;

	/// <summary>
	/// Rectangle over the world x and z origins of the blocks, filled by CombineTerrainMeshes and
	/// returned by GetBounds.
	/// </summary>
	private Rect _bounds;
	private object _grassParticlesReflective;
	/// <summary>
	/// Keyed by the grass particle prefab, so every block of a surface shares one particle
	/// instance. The reflective map holds a second copy per prefab, created only for surfaces that
	/// sit next to water.
	/// </summary>
	private Dictionary<ParticleSystem, ParticleSystem> _surfaceGrassParticles = new Dictionary<ParticleSystem, ParticleSystem>();
	private Dictionary<ParticleSystem, ParticleSystem> _surfaceGrassParticlesReflective = new Dictionary<ParticleSystem, ParticleSystem>();

	// Use this for initialization
	void Awake()
	{
        // This subscribes to a static event, so OnDestroy removes the handler again. Otherwise the
        // event would still reach a destroyed terrain.
        QualitySettingData.OnSettingChanged += OnQualitySettingChanged;

		_seed = new RandomSeed(SeedNumber);

		// Only an empty terrain generates blocks here; a terrain that already holds child blocks
		// keeps them as they are.
		if(transform.childCount == 0)
		{
			CreateTerrain(new Vector2(0, 0), new Vector2(TileWidth, TileHeight));
		}

        //Check if we are a hidden course object and kill ourselves.
        SceneSelection sceneSelection = GetComponent<SceneSelection>();
        if (sceneSelection != null)
        {
            if (sceneSelection.Course != null)
            {
                // Counts hidden courses placed before this one, so the terrain can slide left and
                // close their gaps. For example, a course at DefaultPosition 5 with hidden courses
                // at 2 and 3 gets offset 2 and moves to x = 3 * X_OFFSET_PER_COURSE.
                int offset = 0;

                for (int i = 0; i < GameScene.Instance.GameData.Courses.Length; i++)
                {
                    var course = GameScene.Instance.GameData.Courses[i];
                    if (course.IsHidden() && sceneSelection.Course.DefaultPosition > course.DefaultPosition)
                    {
                        ++offset;
                    }
                }

                if (offset > 0)
                {
                    transform.position = new Vector3((sceneSelection.Course.DefaultPosition - offset) * SceneSelection.X_OFFSET_PER_COURSE, 0, 0);
                }
            }

            // The terrain is removed when its hole is a secret not yet found, when its course has
            // no holes, or when its hole does not exist.
            if (sceneSelection != null
				&& (sceneSelection.Hole != null && sceneSelection.Hole.IsSecret && !sceneSelection.Hole.SecretFound
					|| (sceneSelection.Course != null && sceneSelection.Course.Holes.Length == 0)
					|| (sceneSelection.Hole != null && !sceneSelection.Hole.Exists)))
            {
                if (!sceneSelection.Hole || (sceneSelection.Hole.Exists && sceneSelection.Hole.IsVisibleWhenHidden))
                {
                    //Spawn the fake terrain.
                    GameObject newTerrain = Instantiate(TerrainConfig.TerrainShadowMenuReplacement);
                    if (sceneSelection.Course != null)
                    {
                        newTerrain.transform.position = transform.TransformPoint(new Vector3(3, 0, 3));
                    }
                    else
                    {
                        newTerrain.transform.position = transform.TransformPoint(new Vector3(3 + 1, 0, 3 + 0.75f));
                    }
                }

                // Destroy takes effect at the end of the frame, so the return keeps the
                // hidden-course check below from running on this terrain as well.
                Destroy(gameObject);
                return;
            }
        }
        // A hidden course's terrain is removed even when none of the conditions above matched.
        if (sceneSelection != null && sceneSelection.Course != null && sceneSelection.Course.IsHidden())
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        QualitySettingData.OnSettingChanged -= OnQualitySettingChanged;
        if (OnTerrainDestroyed != null)
        {
            OnTerrainDestroyed(this);
        }

        // Clamped at zero because this decrement can follow the one at the end of
        // CombineTerrainMeshes for the same terrain.
        _numTerrainsWaiting = Mathf.Max(0, _numTerrainsWaiting - 1);
    }
    
	void Start()
	{
        // Counted before the combine coroutine starts. The coroutine's last step decrements it,
        // and the terrain that brings it to zero starts DisableShadowCamera.
        ++_numTerrainsWaiting;

        if (OnTerrainEnabled != null)
        {
            OnTerrainEnabled(this);
        }

        //Build terrain!
        TerrainBlock[] blocks = transform.GetComponentsInChildren<TerrainBlock>();

		// GetComponentsInChildren searches the whole hierarchy, so split halves parented under
		// their partner block are gathered along with it.
		Dictionary<IntPoint, TerrainBlock> blockLocs = BuildBlockLocs(blocks);

		// The maps are created here, not at declaration, so GetShootFxForSurface and
		// GetImpactFxForSurface need Start to have run first.
		_surfaceShootFX = new Dictionary<int, ParticleSystem>();
		_surfaceImpactFX = new Dictionary<int, ParticleSystem>();

		for(int i = 0; i < TerrainConfig.TerrainTiles.Count; ++i)
		{
			TerrainTile tile = TerrainConfig.TerrainTiles[i];
			if(tile != null && tile.SurfaceData != null)
			{
				if(tile.SurfaceData.ShootFX != null)
				{
					_surfaceShootFX[i] = Instantiate(tile.SurfaceData.ShootFX);
				}

				if(tile.SurfaceData.ImpactFX != null)
				{
					_surfaceImpactFX[i] = Instantiate(tile.SurfaceData.ImpactFX);
				}
			}
		}

		// destroyOldMeshes is true, so each block's own water object is destroyed once the
		// combined water mesh for its tile is built.
		GenerateCombinedTerrainMeshes(blocks, true, blockLocs);
	}

	public ParticleSystem GetShootFxForSurface(int tileIndex)
	{
		ParticleSystem result = null;
		// TryGetValue leaves result null when the tile has no shoot effect, and the impact getter
		// below behaves the same way.
		_surfaceShootFX.TryGetValue(tileIndex, out result);

		return result;
	}

	public ParticleSystem GetImpactFxForSurface(int tileIndex)
	{
		ParticleSystem result = null;
		_surfaceImpactFX.TryGetValue(tileIndex, out result);

		return result;
	}

	public void DestroyTerrain()
	{
		TerrainBlock[] blocks = transform.GetComponentsInChildren<TerrainBlock>();

		foreach(TerrainBlock block in blocks)
		{
			// The null test uses Unity's destroyed-object check. A split half already removed
			// together with its parent block is therefore skipped.
			if(block != null && block.gameObject != null)
			{
				// DestroyImmediate also works outside play mode, where Destroy cannot be used.
				DestroyImmediate(block.gameObject);
			}
		}

		Tiles = new List<int>();
	}

	public void CreateTerrain(Vector2 minBounds, Vector2 maxBounds)
	{
		TerrainBlock[] blocks = transform.GetComponentsInChildren<TerrainBlock>();

		Dictionary<IntPoint, TerrainBlock> blockLocs = BuildBlockLocs(blocks);

		// Reset on every call, so a regenerated area repeats the same grass choices for the same
		// SeedNumber.
		_seed = new RandomSeed(SeedNumber);

		//Cache reused objects.
		const int NUM_VERTS = 48;
		// 126 indices = 21 quads * 6: nine surface quads plus three wall quads on each of the four
		// edges. 48 vertices = 16 surface vertices + 4 edges * 8 wall vertices.
		int[] baseTris = new int[126];
		Vector2[] baseUVs = new Vector2[NUM_VERTS];

        //Cache terrain types to pick from
        List<int> grassTiles = new List<int>();
        // If several tiles are Rock, the last one wins; with none, index 0 is used.
        int rockTile = 0;
        for (int i = 0; i < TerrainConfig.TerrainTiles.Count; ++i )
        {
            TerrainTile tile = TerrainConfig.TerrainTiles[i];
            if (tile.TileType == TerrainTile.ETileType.Grass)
            {
                grassTiles.Add(i);
            }
            else if (tile.TileType == TerrainTile.ETileType.Rock)
            {
                rockTile = i;
            }
        }

		// doneFirst is passed by value, so the callee's assignment never reaches this loop. Every
		// block therefore fills baseUVs and baseTris.
		bool doneFirst = false;
		// Bounds are half-open: z runs from min.y to max.y - 1, and x likewise. Cells already
		// present in blockLocs are skipped. blockLocs is not updated as blocks are made, so new
		// blocks only copy heights from blocks that existed before this call.
		for(int z = (int)minBounds.y; z < (int)maxBounds.y; ++z)
		{
			for(int x = (int)minBounds.x; x < (int)maxBounds.x; ++x)
			{
				IntPoint pos = new IntPoint(x, z);

				if(!blockLocs.ContainsKey(pos))
				{
					CreateNewBlock(x, z, blocks, blockLocs, doneFirst, baseTris, baseUVs, rockTile, grassTiles);
				}
			}
		}
	}

	/// <summary>
	/// Builds one block with fresh index and UV arrays. The rock tile is the first Rock entry (-1
	/// if there is none). grassTiles is null, so the block keeps whatever TileIndex the prefab
	/// carries unless a raised corner turns it to rock.
	/// </summary>
	public TerrainBlock CreateNewBlock(int x, int z, TerrainBlock[] blocks)
	{
		Dictionary<IntPoint, TerrainBlock> blockLocs = BuildBlockLocs(blocks);

		//Cache reused objects.
		const int NUM_VERTS = 48;
		int[] baseTris = new int[126];
		Vector2[] baseUVs = new Vector2[NUM_VERTS];

		return CreateNewBlock(x, z, blocks, blockLocs, false, baseTris, baseUVs, TerrainConfig.TerrainTiles.FindIndex(tile => tile.TileType == TerrainTile.ETileType.Rock), null);
	}

	/// <summary>
	/// Fills 48 local vertices and creates the mesh and block object at grid (x, z), then copies y
	/// from matching vertices of any of the eight surrounding blocks. After that it picks the tile
	/// and splits the block if exactly one corner is raised. baseTris and baseUVs are written in
	/// place and reused across calls, which relies on every block sharing one index layout.
	/// </summary>
	private TerrainBlock CreateNewBlock(int x, int z, TerrainBlock[] blocks, Dictionary<IntPoint, TerrainBlock> blockLocs, bool doneFirst, int[] baseTris, Vector2[] baseUVs, int rockTile, List<int> grassTiles)
	{
		int vertIdx = 0;
		int polyIdx = 0;

		float blockX = x * TILE_SIZE;
		float blockZ = z * TILE_SIZE;

		const int NUM_VERTS = 48;
		Vector3[] verts = new Vector3[NUM_VERTS];
		// Height per surface vertex index 0-15. AddEdgeVerts reads it so each wall's top row meets
		// the surface edge above it.
		float[] CachedHeights = new float[16];

		Vector2[] UVs = null;
		int[] polys = null;

		// When doneFirst is true, UVs and polys stay null. The vertex helpers then skip UVs, the
		// surface quads are skipped, and the triangles already in baseTris are reused at the end.
		if(!doneFirst)
		{
			UVs = baseUVs;
			polys = baseTris;
		}

		// Each call appends surface vertex k = row * 4 + column and stores its detail-noise part
		// in the static _detailY[k], which is read below to find raised corners. The call order
		// fixes the vertex indices that Edges, Corners and InnerCorners rely on.
		_detailY[0] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, 0, 0, blockX, blockZ, 0, 0);
		_detailY[1] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.1f, 0, blockX, blockZ, 0.1f, 0);
		_detailY[2] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.9f, 0, blockX, blockZ, 0.9f, 0);
		_detailY[3] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE, 0, blockX, blockZ, 1, 0);

		_detailY[4] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, 0, TILE_SIZE * 0.1f, blockX, blockZ, 0, 0.1f);
		_detailY[5] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.1f, TILE_SIZE * 0.1f, blockX, blockZ, 0.1f, 0.1f);
		_detailY[6] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.9f, TILE_SIZE * 0.1f, blockX, blockZ, 0.9f, 0.1f);
		_detailY[7] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE, TILE_SIZE * 0.1f, blockX, blockZ, 1, 0.1f);

		_detailY[8] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, 0, TILE_SIZE * 0.9f, blockX, blockZ, 0, 0.9f);
		_detailY[9] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.1f, TILE_SIZE * 0.9f, blockX, blockZ, 0.1f, 0.9f);
		_detailY[10] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.9f, TILE_SIZE * 0.9f, blockX, blockZ, 0.9f, 0.9f);
		_detailY[11] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE, TILE_SIZE * 0.9f, blockX, blockZ, 1, 0.9f);

		_detailY[12] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, 0, TILE_SIZE, blockX, blockZ, 0, 1);
		_detailY[13] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.1f, TILE_SIZE, blockX, blockZ, 0.1f, 1);
		_detailY[14] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE * 0.9f, TILE_SIZE, blockX, blockZ, 0.9f, 1);
		_detailY[15] = AddSharedSurfaceVertAndHeights(verts, UVs, CachedHeights, ref vertIdx, TILE_SIZE, TILE_SIZE, blockX, blockZ, 1, 1);

		//Middle quads
		if(polys != null)
		{
			// Nine quads cover the 3x3 cells of the surface grid; 5, 6, 10, 9 is the large centre
			// cell.
			BuildQuad(polys, ref polyIdx, 0, 1, 5, 4);
			BuildQuad(polys, ref polyIdx, 1, 2, 6, 5);
			BuildQuad(polys, ref polyIdx, 2, 3, 7, 6);

			BuildQuad(polys, ref polyIdx, 4, 5, 9, 8);
			BuildQuad(polys, ref polyIdx, 5, 6, 10, 9);
			BuildQuad(polys, ref polyIdx, 6, 7, 11, 10);

			BuildQuad(polys, ref polyIdx, 8, 9, 13, 12);
			BuildQuad(polys, ref polyIdx, 9, 10, 14, 13);
			BuildQuad(polys, ref polyIdx, 10, 11, 15, 14);
		}

		// The edges must be added in Edge1 to Edge4 order so that side i's wall occupies vertices
		// 16 + 8i to 23 + 8i. Each Rect runs from the edge's start corner to its end corner.
		// Edge3's negative width, for example, makes it walk from (1, 1) back to (0, 1).
		AddEdgeVerts(verts, UVs, polys, CachedHeights, Edge1, ref vertIdx, ref polyIdx, new Rect(0, 0, TILE_SIZE, 0));
		AddEdgeVerts(verts, UVs, polys, CachedHeights, Edge2, ref vertIdx, ref polyIdx, new Rect(TILE_SIZE, 0, 0, TILE_SIZE));
		AddEdgeVerts(verts, UVs, polys, CachedHeights, Edge3, ref vertIdx, ref polyIdx, new Rect(TILE_SIZE, TILE_SIZE, -TILE_SIZE, 0));
		AddEdgeVerts(verts, UVs, polys, CachedHeights, Edge4, ref vertIdx, ref polyIdx, new Rect(0, TILE_SIZE, 0, -TILE_SIZE));

		if(!doneFirst)
		{
			// Publishes this UV layout as the shared base that TerrainBlock holds.
			TerrainBlock.baseUVs = baseUVs;
			doneFirst = true;
		}
		else
		{
			polys = baseTris;
		}

		Mesh block = new Mesh();
		block.name = string.Format("Mesh_{0}_{1}", x, z);

		TerrainBlock newTerrainBlock = null;
		// In play mode the block spawns at the terrain's pose, and outside it at the prefab's
		// pose. The parent and local position set below place it correctly in both cases.
		if(Application.isPlaying)
		{
			newTerrainBlock = Instantiate(TerrainConfig.TerrainBlockPrefab, transform.position, transform.rotation);
		}
		else
		{
			newTerrainBlock = Instantiate(TerrainConfig.TerrainBlockPrefab);
		}

		newTerrainBlock.Config = TerrainConfig;
		newTerrainBlock.transform.parent = transform;
		newTerrainBlock.BlockX = x;
		newTerrainBlock.BlockZ = z;
		newTerrainBlock.name = block.name;
		newTerrainBlock.Filter.sharedMesh = block;
		newTerrainBlock.transform.localPosition = new Vector3(blockX, 0, blockZ);

		// This pass runs over each neighbour in the 3x3 ring. Every vertex not yet matched takes
		// the y of the first neighbour vertex within 0.09 units horizontally. Surface vertices
		// 0-15 are compared only with neighbour surface vertices, and wall vertices only with
		// neighbour walls.
		if(blocks.Length > 0)
		{
			IntPoint offset = new IntPoint();

			bool[] foundVert = new bool[verts.Length];
			for(int neighX = -1; neighX <= 1; ++neighX)
			{
				for(int neighZ = -1; neighZ <= 1; ++neighZ)
				{
					if(neighX != 0 || neighZ != 0)
					{
						offset.x = x + neighX;
						offset.y = z + neighZ;

						TerrainBlock prevBlock = null;
						if(blockLocs.TryGetValue(offset, out prevBlock) && prevBlock != null)
						{
							Vector3[] prevVerts = prevBlock.Filter.sharedMesh.vertices;

							for(int newVertIdx = 0; newVertIdx < verts.Length; ++newVertIdx)
							{
								// Marks the bottom row of a wall (index % 8 below 4, for example
								// 16-19 or 24-27). A wall vertex only matches a neighbour vertex
								// in the same row, so ground-level and top-level points at one x,
								// z are never mixed.
								bool oppositeDirection = newVertIdx >= 16 && newVertIdx % 8 < 4;
								Vector3 newVert = newTerrainBlock.transform.position + verts[newVertIdx];
								if(!foundVert[newVertIdx])
								{
									int max = (newVertIdx >= 16 ? prevVerts.Length : 16);
									int start = (newVertIdx >= 16 ? 16 : 0);

									for(int prevVertIdx = start; prevVertIdx < max; ++prevVertIdx)
									{
										bool prevOppositeDirection = prevVertIdx >= 16 && prevVertIdx % 8 < 4;

										if((oppositeDirection && prevOppositeDirection)
											|| (!oppositeDirection && !prevOppositeDirection))
										{
											Vector3 oldVert = prevBlock.transform.position + prevVerts[prevVertIdx];

											if(newVert.SquareDistanceXZ(oldVert) < MIN_CLOSE_VERT_SQUARE_DIST)
											{
												// Noise is sampled in world coordinates, so freshly
												// generated neighbours already agree on shared
												// points. The copy only changes something where a
												// neighbour's stored heights differ from this
												// block's samples, such as vertices moved by a
												// split.
												verts[newVertIdx].y = prevVerts[prevVertIdx].y;
												foundVert[newVertIdx] = true;
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

        //Only update the tile if we have tiles.
        if (grassTiles != null)
        {
            // Picks a grass tile with the seeded generator, so the result depends on the order in
            // which blocks are created.
            newTerrainBlock.TileIndex = grassTiles[_seed.getIntInRange(0, grassTiles.Count)];
        }

		// A corner counts as raised when its detail noise exceeds 0.4. With DetailHeight 0.5 and
		// ratio 0.6, that needs sample * 0.5 - 0.3 > 0.4, a sample above 1.4, so whether any block
		// splits depends on the noise range and these settings.
		const float PAD = 0.4f;
		int upIdx = 0;
		int numUp = 0;

		for(int i = 0; i < 4; ++i)
		{
			if(_detailY[Corners[i]] > PAD)
			{
				upIdx = i;
				++numUp;
			}
		}

		// The mesh needs its vertices before CreateSplitBlock, which copies them from
		// Filter.sharedMesh, the mesh assigned above.
		block.vertices = verts;
		block.uv = UVs;
		block.triangles = polys;

		// Exactly one raised corner splits the block. CreateSplitBlock copies the current grass
		// TileIndex into the new half and sets this block to tile 3, and the step below then
		// overwrites that with rockTile. The raised half ends up rock and the low half keeps the
		// grass tile.
		if(numUp == 1)
		{
			CreateSplitBlock(newTerrainBlock, upIdx, this, 3);
		}

		// Two or more raised corners make the whole block rock without splitting it.
		if(numUp >= 1)
		{
			newTerrainBlock.TileIndex = rockTile;
		}

		block.RecalculateNormals();
		block.RecalculateBounds();

		// MeshHits receives the same mesh instance, so later vertex changes to it show in both.
		newTerrainBlock.MeshHits.sharedMesh = block;
		newTerrainBlock.UpdateSurface();

		return newTerrainBlock;
	}

	/// <summary>
	/// Grows the grid so it spans TileWidth by TileHeight blocks. The extra columns and rows go on
	/// the chosen side or are split around the current area. It never removes blocks, and when the
	/// existing span already reaches a size it just records that span.
	/// </summary>
	public void ExpandTerrain(bool expandLeft, bool expandRight, bool expandUp, bool expandDown)
	{
		TerrainBlock[] blocks = transform.GetComponentsInChildren<TerrainBlock>();

		Bounds bounds = new Bounds(transform.position, Vector3.zero);
		Vector2 minBounds = new Vector2(int.MaxValue, int.MaxValue);
		Vector2 maxBounds = new Vector2(int.MinValue, int.MinValue);

		foreach(TerrainBlock block in blocks)
		{
			minBounds.x = Mathf.Min(minBounds.x, block.BlockX);
			minBounds.y = Mathf.Min(minBounds.y, block.BlockZ);
			maxBounds.x = Mathf.Max(maxBounds.x, block.BlockX);
			maxBounds.y = Mathf.Max(maxBounds.y, block.BlockZ);

			bounds.Encapsulate(new Bounds(block.transform.position + new Vector3(0.5f, 0, 0.5f), new Vector3(1, 4, 1)));
		}

		// Extra columns needed: for blocks at x = 0..9 (a span of 10) and TileWidth 13, this is 3.
		float extraWidth = Mathf.Max(0, TileWidth - (maxBounds.x - minBounds.x + 1));
		float extraHeight = Mathf.Max(0, TileHeight - (maxBounds.y - minBounds.y + 1));

		if(extraWidth == 0)
		{
			TileWidth = (int)(maxBounds.x - minBounds.x + 1);
		}

		if(extraHeight == 0)
		{
			TileHeight = (int)(maxBounds.y - minBounds.y + 1);
		}

		if(extraWidth == 0 && extraHeight == 0)
		{
			return;
		}

		if(expandLeft)
		{
			minBounds.x -= extraWidth;
		}
		else if(expandRight)
		{
			maxBounds.x += extraWidth;
		}
		else
		{
			// Centred growth puts the odd block on the max side. With 3 extra, min moves by
			// Ceil(-1.5) = -1 and max by Ceil(1.5) = 2, so 0..9 becomes -1..11.
			minBounds.x += Mathf.CeilToInt(-extraWidth * 0.5f);
			maxBounds.x += Mathf.CeilToInt(extraWidth * 0.5f);
		}

		if(expandDown)
		{
			minBounds.y -= extraHeight;
		}
		else if(expandUp)
		{
			maxBounds.y += extraHeight;
		}
		else
		{
			minBounds.y += Mathf.CeilToInt(-extraHeight * 0.5f);
			maxBounds.y += Mathf.CeilToInt(extraHeight * 0.5f);
		}

		// CreateTerrain treats its upper bounds as exclusive, so one is added to the inclusive
		// max. In the example this gives max 12 and TileWidth 12 - (-1) = 13.
		maxBounds.x += 1;
		maxBounds.y += 1;

		TileWidth = (int)(maxBounds.x - minBounds.x);
		TileHeight = (int)(maxBounds.y - minBounds.y);

		CreateTerrain(minBounds, maxBounds);
	}

	/// <summary>
	/// Previous corner in cyclic order 0-3; for example, 0 gives 3.
	/// </summary>
	private static int GetAdjacentCornerLeft(int cornerIndex)
	{
		if(--cornerIndex >= 0)
		{
			return cornerIndex;
		}
		else
		{
			return cornerIndex + 4;
		}
	}

	/// <summary>
	/// Next corner in cyclic order 0-3; for example, 3 gives 0.
	/// </summary>
	private static int GetAdjacentCornerRight(int cornerIndex)
	{
		if(++cornerIndex <= 3)
		{
			return cornerIndex;
		}
		else
		{
			return cornerIndex - 4;
		}
	}

	/// <summary>
	/// Appends one wall of 8 vertices along rect at fractions 0, 0.1, 0.9 and 1: four at y = 0,
	/// then four at the surface heights of the edge's vertices. When tris is given, three quads
	/// join the rows. Wall UVs run u along the edge and v from 0 at the bottom to 1 at the top.
	/// heights must already hold the values for heightIndices.
	/// </summary>
	private void AddEdgeVerts(Vector3[] verts, Vector2[] uvs, int[] tris, float[] heights, int[] heightIndices, ref int vertIdx, ref int polyIdx, Rect rect)
	{
		int firstIdx = vertIdx;

		AddSharedVert(verts, uvs, ref vertIdx, rect.xMin, rect.yMin, 0, 0, 0);
		AddSharedVert(verts, uvs, ref vertIdx, Mathf.Lerp(rect.xMin, rect.xMax, 0.1f), Mathf.Lerp(rect.yMin, rect.yMax, 0.1f), 0, 0.1f, 0);
		AddSharedVert(verts, uvs, ref vertIdx, Mathf.Lerp(rect.xMin, rect.xMax, 0.9f), Mathf.Lerp(rect.yMin, rect.yMax, 0.9f), 0, 0.9f, 0);
		AddSharedVert(verts, uvs, ref vertIdx, rect.xMax, rect.yMax, 0, 1, 0);

		AddSharedSurfaceVert(verts, uvs, ref vertIdx, heights, heightIndices[0], rect.xMin, rect.yMin, 0, 1);
		AddSharedSurfaceVert(verts, uvs, ref vertIdx, heights, heightIndices[1], Mathf.Lerp(rect.xMin, rect.xMax, 0.1f), Mathf.Lerp(rect.yMin, rect.yMax, 0.1f), 0.1f, 1);
		AddSharedSurfaceVert(verts, uvs, ref vertIdx, heights, heightIndices[2], Mathf.Lerp(rect.xMin, rect.xMax, 0.9f), Mathf.Lerp(rect.yMin, rect.yMax, 0.9f), 0.9f, 1);
		AddSharedSurfaceVert(verts, uvs, ref vertIdx, heights, heightIndices[3], rect.xMax, rect.yMax, 1, 1);

		if(tris != null)
		{
			BuildQuad(tris, ref polyIdx, firstIdx, firstIdx + 1, firstIdx + 5, firstIdx + 4);
			BuildQuad(tris, ref polyIdx, firstIdx + 1, firstIdx + 2, firstIdx + 6, firstIdx + 5);
			BuildQuad(tris, ref polyIdx, firstIdx + 2, firstIdx + 3, firstIdx + 7, firstIdx + 6);
		}
	}

	/// <summary>
	/// Argument order is x, z, then y, so callers pass the height third.
	/// </summary>
	private void AddSharedVert(Vector3[] verts, Vector2[] uvs, ref int vertIdx, float x, float z, float y, float tx, float tz)
	{
		if(uvs != null)
		{
			uvs[vertIdx] = new Vector2(tx, tz);
		}

		verts[vertIdx++] = new Vector3(x, y, z);
	}

	private void AddSharedSurfaceVert(Vector3[] verts, Vector2[] uvs, ref int vertIdx, float[] heights, int heightIndex, float x, float z, float tx, float tz)
	{
		if(uvs != null)
		{
			uvs[vertIdx] = new Vector2(tx, tz);
		}

		verts[vertIdx++] = new Vector3(x, heights[heightIndex], z);
	}

	/// <summary>
	/// Mathf.Lerp clamps its factor, so the base part stays between BlockHeight and MaxHeight. With
	/// BlockHeight 1 and MaxHeight 2, a base sample of 0.5 gives 1.5, and a detail sample of 0.8
	/// with the default detail settings adds 0.1. The method then stores 1.6 as the height but
	/// returns only the detail part, 0.1.
	/// </summary>
	private float AddSharedSurfaceVertAndHeights(Vector3[] verts, Vector2[] uvs, float[] heights, ref int vertIdx, float x, float z, float worldX, float worldZ, float tx, float tz)
	{
		if(uvs != null)
		{
			uvs[vertIdx] = new Vector2(tx, tz);
		}

		float noise = PerlinNoise.GetNoise((worldX + x) * NoiseScalar, (worldZ + z) * NoiseScalar, SeedNumber);
		noise = Mathf.Lerp(BlockHeight, MaxHeight, noise);

		// The detail sample is taken at a shifted, negatively scaled position, so it does not
		// repeat the base sample.
		float detailNoise = PerlinNoise.GetNoise((worldX + x + 100) * -DetailNoiseScalar, (worldZ + z + 100) * -DetailNoiseScalar, SeedNumber) * DetailHeight;
		detailNoise -= DetailHeight * DetailThresholdRatio;
		detailNoise = Mathf.Max(detailNoise, 0);
		noise += detailNoise;

		// Stored at the vertex index, which for surface vertices equals the grid index 0-15 that
		// Edges refers to.
		heights[vertIdx] = noise;

		verts[vertIdx++] = new Vector3(x, noise, z);

		return detailNoise;
	}

	/// <summary>
	/// Writes triangles (v4, v3, v1) and (v3, v2, v1), which share the v1-v3 diagonal, and advances
	/// polyIdx by 6. Callers list corners counter-clockwise as seen from above. The reversed order
	/// gives clockwise winding, which Unity renders as the front face, so surface quads face up.
	/// </summary>
	public static void BuildQuad(int[] tris, ref int polyIdx, int v1, int v2, int v3, int v4)
	{
		tris[polyIdx++] = v4;
		tris[polyIdx++] = v3;
		tris[polyIdx++] = v1;

		tris[polyIdx++] = v3;
		tris[polyIdx++] = v2;
		tris[polyIdx++] = v1;
	}

	/// <summary>
	/// Rejoins a split pair into block. It copies the surface edge and both wall rows of the two
	/// sides that follow block.SplitUpperCorner from otherChild, and snaps each inner corner to the
	/// nearest surface vertex of either mesh. It then takes over otherChild's trees and destroys
	/// otherChild.
	/// </summary>
	public TerrainBlock MergeBlocks(TerrainBlock block, TerrainBlock otherChild)
	{
		//We don't need to flatten terrain.
		Vector3[] vertsB = otherChild.Filter.sharedMesh.vertices;
		Vector3[] vertsA = block.Filter.sharedMesh.vertices;

		// verts is the same array as vertsA, so the nearest-vertex search below already sees the
		// edges copied in from vertsB.
		Vector3[] verts = vertsA;

		//Can only FOLD or MOVE
		int chosenEdge1 = TerrainBlock.IncCorner(block.SplitUpperCorner, 1);
		int chosenEdge2 = TerrainBlock.IncCorner(chosenEdge1, 1);
		for(int i = 0; i < Edges.Length; ++i)
		{
			if(i == chosenEdge1 || i == chosenEdge2)
			{
				int[] edge = Edges[i];

				for(int j = 0; j < 4; ++j)
				{
					verts[edge[j]] = vertsB[edge[j]];
					// Wall vertices for side i start at 16 + 8i: j indexes the bottom row and j +
					// 4 the top row.
					int extraIdx = 16 + (8 * i) + j;
					verts[extraIdx] = vertsB[extraIdx];
					verts[extraIdx + 4] = vertsB[extraIdx + 4];
				}
			}
		}

		// The probe visits (0.1, 0.1), (0.9, 0.1), (0.9, 0.9) and (0.1, 0.9), the same order as
		// InnerCorners. minDist starts at 10, above any squared distance inside a unit tile, so
		// the first vertex examined is accepted.
		Vector3 curInnerCorner = new Vector3(0.1f, 0, 0.1f);
		for(int i = 0; i < InnerCorners.Length; ++i)
		{
			float minDist = 10;
			Vector3 closest = Vector3.zero;

			for(int j = 0; j < 16; ++j)
			{
				float dist = curInnerCorner.SquareDistanceXZ(vertsA[j]);
				if(dist < minDist)
				{
					minDist = dist;
					closest = vertsA[j];
				}

				dist = curInnerCorner.SquareDistanceXZ(vertsB[j]);
				if(dist < minDist)
				{
					minDist = dist;
					closest = vertsB[j];
				}
			}

			verts[InnerCorners[i]] = closest;

			if(curInnerCorner.x == 0.1f)
			{
				curInnerCorner.x = 0.9f;
			}
			else if(curInnerCorner.z == 0.1f)
			{
				curInnerCorner.z = 0.9f;
			}
			else
			{
				curInnerCorner.x = 0.1f;
			}
		}

		block.OtherSplitBlock = null;
		block.Filter.sharedMesh.vertices = verts;
		block.Filter.sharedMesh.RecalculateNormals();
		block.Filter.sharedMesh.RecalculateBounds();
		block.UpdateSurface();

		// Split halves are named with a _b suffix, so keeping the shorter name keeps the
		// unsuffixed block name.
		if(block.name.Length > otherChild.name.Length)
		{
			block.name = otherChild.name;
		}

		// Trees move to the surviving block before otherChild is destroyed, and each tree's Block
		// is pointed back at it.
		foreach(TerrainProp tree in otherChild.Trees)
		{
			if(!block.Trees.Contains(tree))
			{
				block.Trees.Add(tree);
			}

			tree.Block = block;
		}

		DestroyImmediate(otherChild.gameObject);

		return block;
	}

	/// <summary>
	/// Splits oldBlock along the diagonal between the two corners beside cornerAbove. oldBlock
	/// keeps the half containing cornerAbove: its opposite corner and the edge vertices next to it
	/// collapse onto the middle of that diagonal. A new child block takes the other half, with
	/// cornerAbove collapsed instead, and keeps oldBlock's previous TileIndex. Both halves then
	/// link through OtherSplitBlock, and oldBlock takes tileIndex.
	/// </summary>
	public static TerrainBlock CreateSplitBlock(TerrainBlock oldBlock, int cornerAbove, Terrain terrain, int tileIndex)
	{
		//If we make a split terrain block, we need to know the following:
		//Which corner is the uppermost
		//The mesh of the current block
		//A reference to the other split block, once it's created
		//Our new UV Mapping to apply

		//With this information, we know how to fold the newly split block
		//We can split, and fold the mesh easily with this information, and
		//make sure the block we're splitting has the correct mesh and
		//properties to match

		Mesh newMesh = new Mesh();
		newMesh.name = oldBlock.name + "_b";
		TerrainBlock newBlock = Instantiate(terrain.TerrainConfig.TerrainBlockPrefab, oldBlock.transform.position, oldBlock.transform.rotation);
		newBlock.BlockX = oldBlock.BlockX;
		newBlock.BlockZ = oldBlock.BlockZ;
		newBlock.name = newMesh.name;
		newBlock.Filter.sharedMesh = newMesh;

		newBlock.transform.parent = oldBlock.transform;
		newBlock.transform.position = oldBlock.transform.position;
		newBlock.Config = terrain.TerrainConfig;

		//Split blocks keep the parent type.
		newBlock.TileIndex = oldBlock.TileIndex;

		// Unity's vertices getter returns a copy, so verts (oldBlock's new shape) and its clone
		// prevMesh (the new half's shape) can be edited apart from the live mesh.
		Vector3[] verts = oldBlock.Filter.sharedMesh.vertices;
		Vector3[] prevMesh = (Vector3[])verts.Clone();

		//Simple guess initially - may have to optimize why things aren't flat
		//Pick the lowest upper corner then make the other corners match the angle of their opposite (the lowest corner)

		int lowestCorner = cornerAbove - 2;
		// Example with cornerAbove 2: lowestCorner is 0, adjLowLeft is 3 and adjLowRight is 1.
		// lowLeft is Edges[3] = {12, 8, 4, 0}, which ends at corner 0, and lowRight is Edges[0] =
		// {0, 1, 2, 3}, which starts there.
		if(lowestCorner < 0)
		{
			lowestCorner += 4;
		}

		int adjLowLeft = GetAdjacentCornerLeft(lowestCorner);
		int adjLowRight = GetAdjacentCornerRight(lowestCorner);

		int[] lowLeft = Edges[adjLowLeft];
		int[] lowRight = Edges[lowestCorner];

		// In the example, edge vertex 8 at (0, 0.9) moves onto inner corner 9. Vertex 9 then
		// shifts by the same 0.1 step and 15% of the way toward the height of inner corner 10. The
		// right side does the same with vertices 2 and 6.
		Vector3 adjLeft = verts[InnerCorners[adjLowLeft]] - verts[lowLeft[1]];
		verts[lowLeft[1]] += adjLeft;
		adjLeft.y = Mathf.Lerp(verts[InnerCorners[adjLowLeft]].y, verts[InnerCorners[cornerAbove]].y, 0.15f) - verts[InnerCorners[adjLowLeft]].y;
		verts[InnerCorners[adjLowLeft]] += adjLeft;

		Vector3 adjRight = verts[InnerCorners[adjLowRight]] - verts[lowRight[2]];
		verts[lowRight[2]] += adjRight;
		adjRight.y = Mathf.Lerp(verts[InnerCorners[adjLowRight]].y, verts[InnerCorners[cornerAbove]].y, 0.15f) - verts[InnerCorners[adjLowRight]].y;
		verts[InnerCorners[adjLowRight]] += adjRight;
		
		// Inner corner 5 and corner 0 move to the middle of the new fold line, and edge vertices 4
		// and 1 join corner 0 there. The low corner of oldBlock thereby vanishes into the
		// diagonal.
		verts[InnerCorners[lowestCorner]] = Vector3.Lerp(verts[InnerCorners[adjLowLeft]], verts[InnerCorners[adjLowRight]], 0.5f);
		Vector3 lowerCorner = verts[Corners[lowestCorner]] = Vector3.Lerp(verts[lowLeft[1]], verts[lowRight[2]], 0.5f);

		verts[lowLeft[2]] = verts[lowRight[1]] = lowerCorner;

		//Make extra verts match this
		for(int i = 0; i < 4; ++i)
		{
			// The walls under the two folded sides follow the move: each top wall vertex copies
			// its moved edge vertex, and each bottom one is passed to MathHelper.TakeXZ with it.
			int extraIdx = 16 + (8 * adjLowLeft) + i;
			verts[extraIdx + 4] = verts[lowLeft[i]];
			MathHelper.TakeXZ(ref verts[extraIdx], verts[lowLeft[i]]);

			extraIdx = 16 + (8 * lowestCorner) + i;
			verts[extraIdx + 4] = verts[lowRight[i]];
			MathHelper.TakeXZ(ref verts[extraIdx], verts[lowRight[i]]);
		}

		//Need to flatten upper blocks too!
		prevMesh[Corners[cornerAbove]] = lowerCorner;
		// prevMesh mirrors the fold for the new half. For cornerAbove 2, corner 15 and edge
		// vertices 14 and 11 go to the same fold point, so the two halves meet along one line.
		prevMesh[Edges[cornerAbove][1]] = lowerCorner;
		prevMesh[Edges[adjLowRight][2]] = lowerCorner;

		// In the example, edge vertex 13 moves onto inner corner 9 and vertex 7 onto 6. Those
		// inner corners then step further in and 15% toward the height of inner corner 5, and
		// inner corner 10 takes their midpoint.
		adjLeft = prevMesh[InnerCorners[adjLowLeft]] - prevMesh[Edges[cornerAbove][2]];
		prevMesh[Edges[cornerAbove][2]] += adjLeft;
		adjLeft.y = Mathf.Lerp(prevMesh[InnerCorners[adjLowLeft]].y, prevMesh[InnerCorners[lowestCorner]].y, 0.15f) - prevMesh[InnerCorners[adjLowLeft]].y;
		prevMesh[InnerCorners[adjLowLeft]] += adjLeft;

		adjRight = prevMesh[InnerCorners[adjLowRight]] - prevMesh[Edges[adjLowRight][1]];
		prevMesh[Edges[adjLowRight][1]] += adjRight;
		adjRight.y = Mathf.Lerp(prevMesh[InnerCorners[adjLowRight]].y, prevMesh[InnerCorners[lowestCorner]].y, 0.15f) - prevMesh[InnerCorners[adjLowRight]].y;
		prevMesh[InnerCorners[adjLowRight]] += adjRight;
		
		prevMesh[InnerCorners[cornerAbove]] = Vector3.Lerp(prevMesh[InnerCorners[adjLowLeft]], prevMesh[InnerCorners[adjLowRight]], 0.5f);

		//Make extra verts match this
		for(int i = 0; i < 4; ++i)
		{
			int extraIdx = 16 + (8 * cornerAbove) + i;

			prevMesh[extraIdx + 4] = prevMesh[Edges[cornerAbove][i]];
			MathHelper.TakeXZ(ref prevMesh[extraIdx], prevMesh[Edges[cornerAbove][i]]);

			extraIdx = 16 + (8 * adjLowRight) + i;
			prevMesh[extraIdx + 4] = prevMesh[Edges[adjLowRight][i]];
			MathHelper.TakeXZ(ref prevMesh[extraIdx], prevMesh[Edges[adjLowRight][i]]);
		}
		
		// The new half reuses oldBlock's UVs and triangles unchanged; only vertex positions differ
		// between the two halves.
		newMesh.vertices = prevMesh;
		newMesh.uv = oldBlock.Filter.sharedMesh.uv;
		newMesh.triangles = oldBlock.Filter.sharedMesh.triangles;
		newMesh.RecalculateNormals();
		newMesh.RecalculateBounds();

		newBlock.MeshHits.sharedMesh = newMesh;
		newBlock.UpdateSurface();

		newBlock.OtherSplitBlock = oldBlock;
		newBlock.SplitUpperCorner = TerrainBlock.IncCorner(cornerAbove, 2);

		// Assigned after the new half copied the old TileIndex. CreateNewBlock then overwrites it
		// with the rock tile.
		oldBlock.TileIndex = tileIndex;
		oldBlock.Filter.sharedMesh.vertices = verts;
		oldBlock.Filter.sharedMesh.RecalculateNormals();
		oldBlock.Filter.sharedMesh.RecalculateBounds();
		oldBlock.UpdateSurface();

		oldBlock.OtherSplitBlock = newBlock;
		oldBlock.SplitUpperCorner = cornerAbove;

		return newBlock;
	}

	/// <summary>
	/// Groups water blocks into islands by checking all eight neighbours of each block. A non-water
	/// split half found as a neighbour is swapped for its partner. Two water blocks join only if at
	/// least one pair of their corner vertices lies within 0.09 units. Only blocks processed
	/// earlier already have an island, so each join links back to them, and JoinIsland gathers the
	/// linked islands into the result.
	/// </summary>
	public List<TerrainIsland> GetContiguousWater(TerrainBlock[] blocks, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		TerrainTile.ETileType type = TerrainTile.ETileType.Water;
		IntPoint offset = new IntPoint();
		
		//Stage 1
		Dictionary<TerrainBlock, TerrainIsland> blockIslands = new Dictionary<TerrainBlock,TerrainIsland>();
		List<TerrainIsland> allIslands = new List<TerrainIsland>();
		
		for(int i = 0; i < blocks.Length; ++i)
		{
			TerrainBlock block = blocks[i];
			
			if(block == null || !block.MatchesFilter(type))
			{
				continue;
			}
			
			TerrainIsland island = null;
			if(!blockIslands.TryGetValue(block, out island))
			{
				island = new TerrainIsland();
				blockIslands[block] = island;
				allIslands.Add(island);
			}
			
			//Only do first pass, others will be picked up in the second pass to join water all the way around
			for(int neighX = -1; neighX <= 1; ++neighX)
			{
				for(int neighZ = -1; neighZ <= 1; ++neighZ)
				{
					if(neighX != 0 || neighZ != 0)
					{
						offset.x = block.BlockX + neighX;
						offset.y = block.BlockZ + neighZ;
						
						TerrainBlock prevBlock = null;
						if(blockLocs.TryGetValue(offset, out prevBlock) && prevBlock != null)
						{
							if(prevBlock.IsSplit && !prevBlock.MatchesFilter(type))
							{
								prevBlock = prevBlock.OtherSplitBlock;
							}
							
							bool matches = prevBlock.MatchesFilter(type);
							
							//Make sure split blocks are always joined correctly around split edges.
							if(matches)
							{
								Vector3[] blockVerts = block.Filter.sharedMesh.vertices;
								Vector3[] prevVerts = prevBlock.Filter.sharedMesh.vertices;
								
								bool foundOnePair = false;
								for(int blockCornerIdx = 0; blockCornerIdx < Corners.Length && !foundOnePair; ++blockCornerIdx)
								{
									Vector3 newCornerPosition = block.transform.position + blockVerts[Corners[blockCornerIdx]];
									for(int prevCornerIdx = 0; prevCornerIdx < Corners.Length; ++prevCornerIdx)
									{
										Vector3 oldCornerPosition = prevBlock.transform.position + prevVerts[Corners[prevCornerIdx]];
										if(newCornerPosition.SquareDistanceXZ(oldCornerPosition) < MIN_CLOSE_VERT_SQUARE_DIST)
										{
											foundOnePair = true;
											break;
										}
									}
								}
								
								if(!foundOnePair)
								{
									matches = false;
								}
							}
							
							if(matches)
							{
								TerrainIsland otherIsland = null;
								if(blockIslands.TryGetValue(prevBlock, out otherIsland))
								{
									island.ReparentIslands(otherIsland);
								}
							}
						}
					}
				}
			}
			
			island.InnerBlocks.Add(block);
		}
		
		List<TerrainIsland> finalIslands = new List<TerrainIsland>();
		foreach(TerrainIsland island in allIslands)
		{
			island.JoinIsland(finalIslands);
		}
		
		return finalIslands;
	}

	/// <summary>
	/// Split halves share grid coordinates, so only one half of each pair is stored, the one later
	/// in the array. Callers reach the other half through OtherSplitBlock. Null entries are
	/// skipped.
	/// </summary>
	public Dictionary<IntPoint, TerrainBlock> BuildBlockLocs(TerrainBlock[] blocks)
	{
		Dictionary<IntPoint, TerrainBlock> blockLocs = new Dictionary<IntPoint, TerrainBlock>();

		//Probably should just do once and be done with it
		foreach(TerrainBlock block in blocks)
		{
			if(block != null)
			{
				IntPoint pos = new IntPoint(block.BlockX, block.BlockZ);
				blockLocs[pos] = block;
			}
		}

		return blockLocs;
	}

	/// <summary>
	/// Runs as a coroutine on this MonoBehaviour, so the work stops if this object is destroyed or
	/// deactivated.
	/// </summary>
	public void GenerateCombinedTerrainMeshes(TerrainBlock[] blocks, bool destroyOldMeshes, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		StartCoroutine(CombineTerrainMeshes(blocks, destroyOldMeshes, blockLocs));
	}

	/// <summary>
	/// Runs in stages over several frames: cached block geometry, then per-tile water or hit and
	/// fringe meshes, then shadows, then walls, then the combined surface mesh, grass and block
	/// cleanup. mergeVerts, mergeTris and mergeUVs collect the single render mesh through the tile
	/// and wall stages, so stage order fixes vertex order in it.
	/// </summary>
	private IEnumerator CombineTerrainMeshes(TerrainBlock[] blocks, bool destroyOldMeshes, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		if(blockLocs == null)
		{
			blockLocs = BuildBlockLocs(blocks);
		}
		//Make sure other systems are up - we want to be a little lazy with time.
		yield return null;

		// Whenever more than 0.2 s of real time has passed since the last yield, the checks below
		// wait one frame. This spreads the work across frames.
		float WAIT_THRESHOLD = 0.2f;
		float realTime = Time.realtimeSinceStartup;

		List<Vector3> mergeVerts = new List<Vector3>();
		List<int> mergeTris = new List<int>();
		List<Vector2> mergeUVs = new List<Vector2>();

		Vector2[] baseUVs = null;

		//Terrain bounding rect starts at the first block
		if(blocks.Length > 0)
		{
			// _bounds starts as a zero-size rect at the first block; with no blocks it keeps its
			// previous value.
			_bounds = new Rect(blocks[0].transform.position.x, blocks[0].transform.position.z, 0, 0);
		}

		//First add specific cached data
		foreach(TerrainBlock block in blocks)
		{
            //Update terrain bounding rect:
            _bounds.xMin = Mathf.Min(_bounds.xMin, block.transform.position.x);
            // xMax and yMax track the largest block origin, not the far edge of that block. Blocks
            // with origins at x = 0..9 give a width of 9.
            _bounds.xMax = Mathf.Max(_bounds.xMax, block.transform.position.x);
            _bounds.yMin = Mathf.Min(_bounds.yMin, block.transform.position.z);
            _bounds.yMax = Mathf.Max(_bounds.yMax, block.transform.position.z);

            // Blocks carrying CachedHeights get their 48-vertex geometry rebuilt in the layout
            // CreateNewBlock produces. Wall indices 16 + 8i and the index filters below therefore
            // work for either source.
            if (block.CachedHeights != null && block.CachedHeights.Length > 0)
			{
                //Generate first 16 verts and uvs from CachedHeights array.
				const int NUM_VERTS = 48;
				block.CachedVerts = new Vector3[NUM_VERTS];
				block.CachedUVs = new Vector2[NUM_VERTS];
                block.CachedTris = new int[126];
				int offset = 0;
				for(int i = 0; i < 4; ++i)
				{
					for(int j = 0; j < 4; ++j)
					{
						// Row i runs along z and column j along x at the UVX fractions, so offset
						// = i * 4 + j matches the surface vertex numbering.
						block.CachedVerts[offset] = new Vector3(UVX[j], block.CachedHeights[offset], UVX[i]);
						block.CachedUVs[offset] = new Vector2(UVX[j], UVX[i]);
						++offset;
					}
				}

                int polyIdx = 0;
                BuildQuad(block.CachedTris, ref polyIdx, 0, 1, 5, 4);
                BuildQuad(block.CachedTris, ref polyIdx, 1, 2, 6, 5);
                BuildQuad(block.CachedTris, ref polyIdx, 2, 3, 7, 6);
                BuildQuad(block.CachedTris, ref polyIdx, 4, 5, 9, 8);
                BuildQuad(block.CachedTris, ref polyIdx, 5, 6, 10, 9);
                BuildQuad(block.CachedTris, ref polyIdx, 6, 7, 11, 10);
                BuildQuad(block.CachedTris, ref polyIdx, 8, 9, 13, 12);
                BuildQuad(block.CachedTris, ref polyIdx, 9, 10, 14, 13);
                BuildQuad(block.CachedTris, ref polyIdx, 10, 11, 15, 14);

                // The 16 surface vertices are already placed, so the walls start at index 16.
                int vertIdx = 16;
                AddEdgeVerts(block.CachedVerts, block.CachedUVs, block.CachedTris, block.CachedHeights, Edge1, ref vertIdx, ref polyIdx, new Rect(0, 0, TILE_SIZE, 0));
                AddEdgeVerts(block.CachedVerts, block.CachedUVs, block.CachedTris, block.CachedHeights, Edge2, ref vertIdx, ref polyIdx, new Rect(TILE_SIZE, 0, 0, TILE_SIZE));
                AddEdgeVerts(block.CachedVerts, block.CachedUVs, block.CachedTris, block.CachedHeights, Edge3, ref vertIdx, ref polyIdx, new Rect(TILE_SIZE, TILE_SIZE, -TILE_SIZE, 0));
                AddEdgeVerts(block.CachedVerts, block.CachedUVs, block.CachedTris, block.CachedHeights, Edge4, ref vertIdx, ref polyIdx, new Rect(0, TILE_SIZE, 0, -TILE_SIZE));

				// A split half is refolded from its own SplitUpperCorner, mirroring
				// CreateSplitBlock. The neighbour moves here zero their y offset, so inner corners
				// keep their cached heights. The collapsed corner takes the full midpoint of the
				// two moved edge vertices.
				if(block.IsSplit)
				{
					Vector3[] newMesh = block.CachedVerts;
					int upperLeftCorner = block.SplitUpperCorner;
					int lowestCorner = upperLeftCorner - 2;

					if(lowestCorner < 0)
					{
						lowestCorner += 4;
					}

					int adjLowLeft = GetAdjacentCornerLeft(lowestCorner);
					int adjLowRight = GetAdjacentCornerRight(lowestCorner);

					int[] lowLeft = Edges[adjLowLeft];
					int[] lowRight = Edges[lowestCorner];

					Vector3 adjLeft = newMesh[InnerCorners[adjLowLeft]] - newMesh[lowLeft[1]];
					adjLeft.y = 0;
					newMesh[lowLeft[1]] += adjLeft;
					newMesh[InnerCorners[adjLowLeft]] += adjLeft;

					Vector3 adjRight = newMesh[InnerCorners[adjLowRight]] - newMesh[lowRight[2]];
					adjRight.y = 0;
					newMesh[lowRight[2]] += adjRight;
					newMesh[InnerCorners[adjLowRight]] += adjRight;
					
					MathHelper.TakeXZ(ref newMesh[InnerCorners[lowestCorner]], Vector3.Lerp(newMesh[InnerCorners[adjLowLeft]], newMesh[InnerCorners[adjLowRight]], 0.5f));
					Vector3 lowerCorner = newMesh[Corners[lowestCorner]] = Vector3.Lerp(newMesh[lowLeft[1]], newMesh[lowRight[2]], 0.5f);

					newMesh[lowLeft[2]].x = newMesh[lowRight[1]].x = lowerCorner.x;
					newMesh[lowLeft[2]].z = newMesh[lowRight[1]].z = lowerCorner.z;

					//Make extra verts match this
					for(int i = 0; i < 4; ++i)
					{
						int extraIdx = 16 + (8 * adjLowLeft) + i;
						newMesh[extraIdx + 4] = newMesh[lowLeft[i]];
						MathHelper.TakeXZ(ref newMesh[extraIdx], newMesh[lowLeft[i]]);

						extraIdx = 16 + (8 * lowestCorner) + i;
						newMesh[extraIdx + 4] = newMesh[lowRight[i]];
						MathHelper.TakeXZ(ref newMesh[extraIdx], newMesh[lowRight[i]]);
					}

					block.CachedVerts = newMesh;
				}

				// baseUVs is cloned from the first cached block before ApplyTileUVs rewrites that
				// block's UVs. Every block is therefore handed the untouched layout as its base.
				if(baseUVs == null)
				{
					baseUVs = block.CachedUVs.Clone() as Vector2[];
				}

				block.ApplyTileUVs(block.CachedVerts, baseUVs, ref block.CachedUVs);
			}
		}

		//Make hits meshes and water meshes
		for(int tileIdx = 0; tileIdx < TerrainConfig.TerrainTiles.Count; ++tileIdx)
		{
			TerrainTile tile = TerrainConfig.TerrainTiles[tileIdx];

			// All water blocks of this tile become one flat mesh: a whole block adds a quad and a
			// split half adds a triangle. The arrays are sized from these counts before they are
			// filled.
			if(tile.TileType == TerrainTile.ETileType.Water)
			{
				IntPoint minPos = new IntPoint(int.MaxValue, int.MaxValue);
				IntPoint maxPos = new IntPoint(int.MinValue, int.MinValue);

				Dictionary<IntPoint, TerrainBlock> WaterBlockLocs = new Dictionary<IntPoint, TerrainBlock>();

				int numVerts = 0;
				int numTris = 0;
				int waterTile = 0;
				
				foreach(TerrainBlock block in blocks)
				{
					TerrainBlock waterBlock = block;

					// When a split pair is reached through its land half, the water half is used
					// instead.
					if(!waterBlock.IsWater && waterBlock.OtherSplitBlock != null && waterBlock.OtherSplitBlock.IsWater)
					{
						waterBlock = waterBlock.OtherSplitBlock;
					}

					if(waterBlock.IsWater && waterBlock.TileIndex == tileIdx)
					{
						waterTile = waterBlock.TileIndex;

						IntPoint pos = new IntPoint(waterBlock.BlockX, waterBlock.BlockZ);
						WaterBlockLocs[pos] = waterBlock;

						minPos.x = Mathf.Min(minPos.x, waterBlock.BlockX);
						minPos.y = Mathf.Min(minPos.y, waterBlock.BlockZ);
						maxPos.x = Mathf.Max(maxPos.x, waterBlock.BlockX);
						maxPos.y = Mathf.Max(maxPos.y, waterBlock.BlockZ);

						if(waterBlock.IsSplit)
						{
							numVerts += 3;
							numTris += 1;
						}
						else
						{
							numVerts += 4;
							numTris += 2;
						}
					}
				}

				Vector3[] verts = new Vector3[numVerts];
				int[] tris = new int[numTris * 3];
				Vector2[] uvs = new Vector2[verts.Length];

				List<Vector3> fringeVerts = new List<Vector3>();
				List<int> fringeTris = new List<int>();
				List<Vector2> fringeUVs = new List<Vector2>();

				List<Vector3> edgeVerts = new List<Vector3>();
				List<int> edgeTris = new List<int>();
				List<Vector2> edgeUVs = new List<Vector2>();

				WaterBlockReplacement waterPrefab;

				// The water prefab is chosen by the current quality level. The unreplaced prefab
				// is stored on the water object below, so OnQualitySettingChanged can look up its
				// replacement again.
				GameObject replacement =  QualitySettingData.GetQualityReplacement(tile.Block.Replacement.gameObject) as GameObject;
				waterPrefab = replacement.GetComponent<WaterBlockReplacement>();

				int vertIdx = 0;
				int triIdx = 0;
				for(int z = minPos.y; z <= maxPos.y; ++z)
				{
					for(int x = minPos.x; x <= maxPos.x; ++x)
					{
						TerrainBlock block;

						if(WaterBlockLocs.TryGetValue(new IntPoint(x, z), out block))
						{
							Vector3 blockPos = new Vector3(block.BlockX, 0, block.BlockZ);

							//Add this block's verts
							if(block.IsSplit)
							{
								// A split half leaves out the corner that
								// IncCorner(SplitUpperCorner, 2) names, and the other three make
								// one triangle. Corners 0-3 are (0,0), (1,0), (1,1), (0,1), as in
								// Corners. UVs are grid coordinates, so the texture continues
								// across blocks.
								int upperLeftCorner = TerrainBlock.IncCorner(block.SplitUpperCorner, 2);
								for(int i = 0; i < 4; ++i)
								{
									if(i != upperLeftCorner)
									{
										if(i == 0)
										{
											verts[vertIdx] = blockPos;
											uvs[vertIdx] = new Vector2(x, z);
										}
										else if(i == 1)
										{
											verts[vertIdx] = blockPos + new Vector3(1, 0, 0);
											uvs[vertIdx] = new Vector2(x + 1, z);
										}
										else if(i == 2)
										{
											verts[vertIdx] = blockPos + new Vector3(1, 0, 1);
											uvs[vertIdx] = new Vector2(x + 1, z + 1);
										}
										else if(i == 3)
										{
											verts[vertIdx] = blockPos + new Vector3(0, 0, 1);
											uvs[vertIdx] = new Vector2(x, z + 1);
										}
										++vertIdx;
									}
								}

								// The three vertices just written are listed in reverse, matching
								// the winding BuildQuad produces.
								tris[triIdx++] = vertIdx - 1;
								tris[triIdx++] = vertIdx - 2;
								tris[triIdx++] = vertIdx - 3;
							}
							else
							{
								verts[vertIdx] = blockPos;
								verts[vertIdx + 1] = blockPos + new Vector3(1, 0, 0);
								verts[vertIdx + 2] = blockPos + new Vector3(1, 0, 1);
								verts[vertIdx + 3] = blockPos + new Vector3(0, 0, 1);

								uvs[vertIdx] = new Vector2(x, z);
								uvs[vertIdx + 1] = new Vector2(x + 1, z);
								uvs[vertIdx + 2] = new Vector2(x + 1, z + 1);
								uvs[vertIdx + 3] = new Vector2(x, z + 1);

								BuildQuad(tris, ref triIdx, vertIdx, vertIdx + 1, vertIdx + 2, vertIdx + 3);

								vertIdx += 4;
							}

							//Build quads around the sides to create the illusion of a volume
							bool isSplit = block.IsSplit;
							// A split half only gets skirts on side SplitUpperCorner and the side
							// before it.
							int topIdx = (isSplit ? TerrainBlock.DecCorner(block.SplitUpperCorner, 1) : -1); 

							for(int i = 0; i < 4; ++i)
							{
								IntPoint dir = GetDirFromSide(i);
								IntPoint neighborPos = dir;
								neighborPos.x += block.BlockX;
								neighborPos.y += block.BlockZ;

								if(isSplit && i != block.SplitUpperCorner && i != topIdx)
								{
									continue;
								}

								TerrainBlock neighborBlock;
								//Always make the remote edge of the island.
								if(!blockLocs.TryGetValue(neighborPos, out neighborBlock))
								{
									// A skirt is built only where no block of any kind lies beyond
									// this side, on the outer rim of the terrain. It is a vertical
									// quad from the water line down 2.04 units, running from
									// corner i toward corner i + 1.
									int firstIdx = edgeVerts.Count;

									Vector3 edgeStart = blockPos;
									Vector3 extraOffset = Vector3.zero;

									if(i == 0)
									{
										edgeStart = blockPos;
										extraOffset = Vector3.right;
									}
									else if(i == 1)
									{
										edgeStart = blockPos + Vector3.right;
										extraOffset = Vector3.forward;
									}
									else if(i == 2)
									{
										edgeStart = blockPos + new Vector3(1, 0, 1);
										extraOffset = Vector3.left;
									}
									else if(i == 3)
									{
										edgeStart = blockPos + Vector3.forward;
										extraOffset = Vector3.back;
									}

									edgeVerts.Add(edgeStart + new Vector3(0, -2.04f, 0));
									edgeVerts.Add(edgeStart + extraOffset + new Vector3(0, -2.04f, 0));
									edgeVerts.Add(edgeStart + extraOffset);
									edgeVerts.Add(edgeStart);

									ObjectHelper.AddQuadUVs(edgeUVs, 0, 0, 1, 1);
									ObjectHelper.AddQuadTris(edgeTris, firstIdx);
								}
							}

							//Build fringe around each block
							int firstFringeIdx = fringeVerts.Count;
							Vector3 center = new Vector3(block.BlockX + 0.5f, 0, block.BlockZ + 0.5f);
							// FoamLength from the chosen water prefab sets the width of every
							// fringe strip for this tile.
							float edgeLen = waterPrefab.FoamLength;

							//Handle split blocks
							if(block.IsSplit)
							{
								// For a split half, a diagonal fringe runs along the fold line,
								// between the corners on either side of SplitUpperCorner. Those
								// corners come from the water half's mesh, flattened to y = 0 and
								// offset to grid coordinates. Its two outer end points are pushed
								// along xEdge, zEdge or a diagonal, depending on which nearby
								// cells hold blocks.
								TerrainBlock upperBlock = (block.IsWater ? block : block.OtherSplitBlock);
								int upLeft = TerrainBlock.IncCorner(block.SplitUpperCorner, 1);
								int upRight = TerrainBlock.DecCorner(block.SplitUpperCorner, 1);

								Vector3[] mesh = upperBlock.CachedVerts ?? upperBlock.Filter.sharedMesh.vertices;
								Vector3 lowCorner = mesh[Corners[upLeft]];
								Vector3 highCorner = mesh[Corners[upRight]];
								Vector3 topCorner = mesh[Corners[block.SplitUpperCorner]];

								Vector3 xEdge = topCorner - highCorner;
								Vector3 zEdge = topCorner - lowCorner;

								highCorner.y = 0;
								xEdge.y = zEdge.y = lowCorner.y = highCorner.y;

								lowCorner += blockPos;
								highCorner += blockPos;

								Vector3 testDir = xEdge.normalized;
								IntPoint testPos = new IntPoint(x + (int)testDir.x, z + (int)testDir.z);

								// With a block one step along xEdge, the start point is pushed one
								// of three ways. If the cell back along zEdge from it is a split
								// pair with water, it goes along the normal of xEdge - zEdge. If
								// that cell is plain land and the xEdge neighbour is water, it
								// goes along zEdge; otherwise along xEdge. With no block there, it
								// goes along zEdge. The (int) casts truncate, so a diagonal
								// component of about 0.707 becomes 0.
								if(blockLocs.ContainsKey(testPos))
								{
									IntPoint testPos2 = new IntPoint(testPos.x - (int)zEdge.x, testPos.y - (int)zEdge.z);
									TerrainBlock newBlock = null;
									bool foundOne = false;

									if(blockLocs.TryGetValue(testPos2, out newBlock))
									{
										if(newBlock.OtherSplitBlock != null && (newBlock.IsWater || newBlock.OtherSplitBlock.IsWater))
										{
											foundOne = true;
											Vector3 nextEdge = xEdge - zEdge;
											Vector3 nextCross = new Vector3(nextEdge.z, 0, -nextEdge.x);
											Vector3 nextNorm = nextCross.normalized;
											fringeVerts.Add(lowCorner + nextNorm * edgeLen);
										}
										else if(!newBlock.IsWater && !newBlock.IsSplit)
										{
											blockLocs.TryGetValue(testPos, out newBlock);
											if(newBlock.IsWater)
											{
												foundOne = true;
												fringeVerts.Add(lowCorner + zEdge * edgeLen);
											}
										}
									}

									if(!foundOne)
									{
										fringeVerts.Add(lowCorner + xEdge * edgeLen);
									}
								}
								else
								{
									fringeVerts.Add(lowCorner + zEdge * edgeLen);
								}

								fringeVerts.Add(lowCorner);
								fringeVerts.Add(highCorner);

								// The end point is chosen the same way with the roles of xEdge and
								// zEdge swapped.
								testDir = zEdge.normalized;
								testPos = new IntPoint(x + (int)testDir.x, z + (int)testDir.z);

								if(blockLocs.ContainsKey(testPos))
								{
									IntPoint testPos2 = new IntPoint(testPos.x - (int)xEdge.x, testPos.y - (int)xEdge.z);
									TerrainBlock newBlock = null;
									bool foundOne = false;

									if(blockLocs.TryGetValue(testPos2, out newBlock))
									{
										if(newBlock.OtherSplitBlock != null && (newBlock.IsWater || newBlock.OtherSplitBlock.IsWater))
										{
											foundOne = true;
											Vector3 nextEdge = zEdge - xEdge;
											Vector3 nextCross = new Vector3(-nextEdge.z, 0, nextEdge.x);
											Vector3 nextNorm = nextCross.normalized;
											fringeVerts.Add(highCorner + nextNorm * edgeLen);
										}
										else if(!newBlock.IsWater && !newBlock.IsSplit)
										{
											blockLocs.TryGetValue(testPos, out newBlock);
											if(newBlock.IsWater)
											{
												foundOne = true;
												fringeVerts.Add(highCorner + xEdge * edgeLen);
											}
										}
									}

									if(!foundOne)
									{
										fringeVerts.Add(highCorner + zEdge * edgeLen);
									}
								}
								else
								{
									fringeVerts.Add(highCorner + xEdge * edgeLen);
								}

								ObjectHelper.AddQuadUVs(fringeUVs, 0, 0, 1, 1);
								ObjectHelper.AddQuadTris(fringeTris, firstFringeIdx);
							}

							//Fringe around other blocks
							for(int i = 0; i < 4; ++i)
							{
								// Straight strips go on sides facing a neighbouring block that is
								// not open water. Unsplit water gets none, and neither does a
								// split water half whose inner corner touches this side. A split
								// block skips side SplitUpperCorner and the side before it, and a
								// side with no neighbour has a skirt instead.
								IntPoint dir = GetDirFromSide(i);

								if(block.IsSplit)
								{
									int uLeft = block.SplitUpperCorner; 
									int uRight = TerrainBlock.DecCorner(block.SplitUpperCorner, 1);
									if(uLeft == i || uRight == i)
									{
										continue;
									}
								}

								IntPoint neighborPos = dir;
								neighborPos.x += block.BlockX;
								neighborPos.y += block.BlockZ;

								TerrainBlock testBlock;
								if(!blockLocs.TryGetValue(neighborPos, out testBlock))
								{
									continue;
								}

								bool foundOne = true;
								if(testBlock.IsWater && !testBlock.IsSplit)
								{
									foundOne = false;
								}
								else if(testBlock.IsSplit)
								{
									if(testBlock.IsWater || testBlock.OtherSplitBlock.IsWater)
									{
										testBlock = (testBlock.IsWater ? testBlock : testBlock.OtherSplitBlock);
										int innerCorner = TerrainBlock.IncCorner(testBlock.SplitUpperCorner, 2);

										if(innerCorner == i || innerCorner == TerrainBlock.IncCorner(i, 1))
										{
											foundOne = false;
										}
									}
								}

								if(foundOne)
								{
									// pos is half a step toward the side and cross half a tile
									// along it, taken before pos is rescaled to edgeLen. For side
									// 1 with edgeLen 0.2, the strip spans x from BlockX + 0.8 to
									// BlockX + 1 over the block's full z range.
									Vector3 pos = new Vector3(dir.x, 0, dir.y) * 0.5f;
									Vector3 cross = new Vector3(-pos.z, 0, pos.x);

									Vector3 sideCenter = center + pos;
									pos *= 2 * edgeLen;

									fringeVerts.Add(sideCenter - cross - pos);
									fringeVerts.Add(sideCenter - cross);
									fringeVerts.Add(sideCenter + cross);
									fringeVerts.Add(sideCenter + cross - pos);

									ObjectHelper.AddQuadUVs(fringeUVs, 0, 0, 1, 1);
									ObjectHelper.AddQuadTris(fringeTris, fringeVerts.Count - 4);
								}
							}

							//Watch for leaking split blocks
							if(destroyOldMeshes)
							{
								// With destroyOldMeshes, the water half's own water object is
								// removed now that the combined mesh covers it.
								TerrainBlock waterBlock = (block.IsSplit && !block.IsWater ? block.OtherSplitBlock : block);
								if(waterBlock.Water != null)
								{
									Destroy(waterBlock.Water.gameObject); //This can be destroyed now
								}
							}
						}
					}
				}

				if(Time.realtimeSinceStartup - realTime > WAIT_THRESHOLD)
				{
					yield return null;

					realTime = Time.realtimeSinceStartup;
				}

				if(numVerts > 0)
				{
					WaterBlockReplacement water = Instantiate(waterPrefab);
					// The combined water sits 1.02 above the terrain origin, and its collider uses
					// the tile's surface material.
					water.transform.position = transform.position + new Vector3(0, 1.02f, 0);

					water.Prefab = tile.Block.Replacement.gameObject;

					Mesh waterMesh = new Mesh();
					waterMesh.name = string.Format("WaterMesh_{0}_{1}", minPos.x, minPos.y);
					water.name = waterMesh.name;
					water.Filter.sharedMesh = waterMesh;

					waterMesh.vertices = verts;
					waterMesh.uv = uvs;
					waterMesh.triangles = tris;

					waterMesh.RecalculateNormals();
					waterMesh.RecalculateBounds();

					TerrainBlock block = water.GetComponent<TerrainBlock>();
					block.TileIndex = waterTile;

					MeshCollider collider = water.Filter.gameObject.GetComponent<MeshCollider>();
					collider.sharedMaterial = TerrainConfig.TerrainTiles[waterTile].SurfaceData.Material;
					collider.sharedMesh = waterMesh;

					water.transform.parent = transform;
					water.transform.localRotation = Quaternion.identity;

					ObjectHelper.AssignMesh(water.FringesFilter, string.Format("FringeMesh_{0}_{1}", minPos.x, minPos.y), fringeVerts, fringeTris, fringeUVs);
					ObjectHelper.AssignMesh(water.EdgesFilter, string.Format("EdgeMesh_{0}_{1}", minPos.x, minPos.y), edgeVerts, edgeTris, edgeUVs);
				}
			}
			else
			{
				//Start building combined mesh
				List<Vector3> verts = new List<Vector3>();
				List<int> tris = new List<int>();

				// Only the 16 surface vertices of each block go into both the shared render lists
				// and this tile's hit mesh. Wall vertices are added later, and only where walls
				// are drawn.
				foreach(TerrainBlock block in blocks)
				{
					if(block != null && block.TileIndex == tileIdx)
					{
						if(block.CachedVerts != null || block.Filter != null)
						{
							Vector3 pos = new Vector3(block.BlockX, 0, block.BlockZ);
							int idxStart = mergeVerts.Count;
							int startIdxList = verts.Count;

							//Get verts for this block
							Vector3[] blockVerts = block.CachedVerts ?? block.Filter.sharedMesh.vertices;
							Vector2[] blockUVs = block.CachedUVs ?? block.Filter.sharedMesh.uv;

							for(int j = 0; j < 16; ++j)
							{
								Vector3 newVert = blockVerts[j] + pos;

								mergeVerts.Add(newVert);
								mergeUVs.Add(blockUVs[j]);

								verts.Add(newVert);
							}

							int[] blockTris = block.CachedTris ?? block.Filter.sharedMesh.triangles;
							for(int j = 0; j < blockTris.Length; ++j)
							{
								// Triangles are kept by index: surface quads use only indices 0-15
								// and wall quads only their own 16+, so this filter never splits a
								// triangle.
								if(blockTris[j] < 16)
								{
									mergeTris.Add(idxStart + blockTris[j]);
									tris.Add(startIdxList + blockTris[j]);
								}
							}

							for(int j = 0; j < block.Trees.Count; ++j)
							{
								if(block.Trees[j] != null)
								{
									// Trees are reparented to the terrain, so destroying the block
									// at the end does not take them with it.
									block.Trees[j].transform.parent = transform;
								}
							}
						}
					}
				}

				//Create real combined mesh with pooled verts
				if(verts.Count > 0)
				{
					// A missing SurfaceData ends the whole coroutine at the yield break. Later
					// tiles, shadows, walls, block cleanup, OnTerrainCreated and the pending-count
					// decrement are then all skipped.
					if(TerrainConfig.TerrainTiles[tileIdx].SurfaceData == null)
					{
						Debug.LogError("ERROR: No surface data for tile " + (tileIdx + 1) + ". Go to Terrain Config and add an entry for this tile");

						yield break;
					}

					// The hit mesh carries a TerrainBlock stamped with this tile's surface type
					// and index, and its collider uses the tile's physic material.
					MeshFilter hits = ObjectHelper.CreateMeshObject<MeshFilter>(TerrainConfig.TerrainHitsCombinedPrefab.Filter, "TerrainHits_" + tileIdx + "_" + TerrainConfig.TerrainTiles[tileIdx].SurfaceData, verts, tris, null);

					hits.transform.parent = transform;
					hits.transform.position = transform.position;
					hits.transform.localRotation = Quaternion.identity;

					MeshCollider collider = hits.GetComponent<MeshCollider>();
					collider.material = TerrainConfig.TerrainTiles[tileIdx].SurfaceData.Material;
					collider.sharedMesh = hits.sharedMesh;
					
					TerrainBlock combinedBlock = hits.GetComponent<TerrainBlock>();
					combinedBlock.SurfaceType = TerrainConfig.TerrainTiles[tileIdx].TileType;
					combinedBlock.TileIndex = tileIdx;
				}

				if(Time.realtimeSinceStartup - realTime > WAIT_THRESHOLD)
				{
					yield return null;

					realTime = Time.realtimeSinceStartup;
				}

				//Generate any fringing if needed
				if(tile.FringeMesh != null && tile.FringeAgainst.Length > 0)
				{
					//Start building combined mesh
					List<Vector3> fringeVerts = new List<Vector3>();
					List<int> fringeTris = new List<int>();
					List<Vector2> fringeUVs = new List<Vector2>();

					// A fringe strip goes on a side when no block lies there and FringeAgainst
					// contains None. It also goes there when the block across the side has a
					// different surface type that FringeAgainst lists, after picking the relevant
					// half of any split pair.
					foreach(TerrainBlock block in blocks)
					{
						if(block != null && block.TileIndex == tileIdx)
						{
							// For a split block, sides DecCorner(S, 2) and IncCorner(S, 1) are
							// compared with its own other half instead of the grid neighbour.
							int lowestSplitCorner = (block.IsSplit ? TerrainBlock.DecCorner(block.SplitUpperCorner, 2) : -1);
							int upperSplitCorner = (block.IsSplit ? TerrainBlock.IncCorner(block.SplitUpperCorner, 1) : -1);

							Vector3 pos = new Vector3(block.BlockX, 0, block.BlockZ);

							//Get verts for this block
							Vector3[] blockVerts = block.CachedVerts ?? block.Filter.sharedMesh.vertices;

							for(int cornerIdx = 0; cornerIdx < 4; ++cornerIdx)
							{
								IntPoint dir = GetDirFromSide(cornerIdx);
								TerrainBlock neighbor;
								bool shouldAdd = !blockLocs.TryGetValue(new IntPoint(block.BlockX + dir.x, block.BlockZ + dir.y), out neighbor) && ArrayExt.Contains(tile.FringeAgainst, TerrainTile.ETileType.None);

								if(neighbor != null)
								{
									if(lowestSplitCorner == cornerIdx || upperSplitCorner == cornerIdx)
									{
										neighbor = block.OtherSplitBlock;
									}
									else if(neighbor.IsSplit)
									{
										// For a split neighbour, the found half is kept only if
										// its SplitUpperCorner is one of the two corners before
										// side i; otherwise its partner is used.
										int nextCorner = TerrainBlock.DecCorner(cornerIdx, 1);
										int highestCorner = TerrainBlock.DecCorner(nextCorner, 1);

										if(nextCorner != neighbor.SplitUpperCorner && highestCorner != neighbor.SplitUpperCorner)
										{
											neighbor = neighbor.OtherSplitBlock;
										}
									}

									if(neighbor.SurfaceType != block.SurfaceType && ArrayExt.Contains(tile.FringeAgainst, neighbor.SurfaceType))
									{
										shouldAdd = true;
									}
								}

								if(shouldAdd)
								{
									int[] edge = Edges[cornerIdx];
									int faceIdx = fringeVerts.Count;

									// The outer row sits 0.05 up against a land neighbour, or 0.15
									// down against water or nothing, and reaches 0.2 past the
									// side. Against unsplit land it becomes 10% of the corner
									// height difference plus 0.05: neighbour corner 1.8 and own
									// corner 1.5 give 0.08. The inner row sits 0.01 back along
									// that direction and 0.0015 up.
									float topHeight = (neighbor != null && !neighbor.IsWater ? 0.05f : -0.15f);
									float extraEnd = 0.2f;

									Vector3 neighborDir = new Vector3(dir.x * extraEnd, topHeight, dir.y * extraEnd);
									Vector3 neighborUp = neighborDir.normalized * -0.01f + new Vector3(0, 0.0015f, 0);

									int neighborCorner = -1;
									Vector3[] neighborVerts = (neighbor != null ? neighbor.CachedVerts ?? neighbor.Filter.sharedMesh.vertices : null);

									//Special case, move part of corner out
									if(block.IsSplit && !block.OtherSplitBlock.IsWater)
									{
										// On a split block whose other half is land, the edge end
										// beside the fold bends outward, away from the raised
										// corner, by 0.2 * 0.707. Every other point is pushed
										// straight out.
										int next = TerrainBlock.IncCorner(block.SplitUpperCorner, 1);
										int prev = TerrainBlock.IncCorner(block.SplitUpperCorner, 2);

										if(prev == cornerIdx)
										{
											neighborCorner = 0;
										}
										else if(next == cornerIdx)
										{
											neighborCorner = 3;
										}
									}
									else if(neighborVerts != null && !neighbor.IsWater)
									{
										topHeight = (neighborVerts[Corners[cornerIdx]].y - blockVerts[Corners[cornerIdx]].y) * 0.1f + 0.05f;
										neighborDir.y = topHeight;
									}

									// Each edge point adds an outer vertex and then an inner one,
									// so even offsets are outer (v 0.98) and odd offsets are inner
									// (v 0). The three AddQuadTris calls join consecutive pairs.
									for(int i = 0; i < 4; ++i)
									{
										Vector3 currVert = pos + blockVerts[edge[i]];

										if(neighborCorner == i)
										{
											Vector3 neighborCornerVert = pos + blockVerts[Corners[block.SplitUpperCorner]];
											Vector3 currNeighborDir = currVert - neighborCornerVert;
											currNeighborDir.Normalize();
											currNeighborDir *= extraEnd * 0.707f;
											currNeighborDir.y = topHeight;

											fringeVerts.Add(currVert + currNeighborDir);
										}
										else
										{
											fringeVerts.Add(currVert + neighborDir);
										}

										fringeVerts.Add(currVert + neighborUp);

										float u = UVX[i];
										fringeUVs.Add(new Vector2(u, 0.98f));
										fringeUVs.Add(new Vector2(u, 0));
									}

									//end of quad
									ObjectHelper.AddQuadTris(fringeTris, faceIdx, 0, 2, 3, 1);
									ObjectHelper.AddQuadTris(fringeTris, faceIdx, 2, 4, 5, 3);
									ObjectHelper.AddQuadTris(fringeTris, faceIdx, 4, 6, 7, 5);
								}
							}
						}
					}

					//Create real combined mesh with pooled verts
					if(fringeVerts.Count > 0)
					{
						MeshFilter fringeFilter = ObjectHelper.CreateMeshObject<MeshFilter>(tile.FringeMesh, "FringeMesh", fringeVerts, fringeTris, fringeUVs);
						fringeFilter.transform.position = transform.position;
						fringeFilter.transform.parent = transform;
						fringeFilter.transform.localRotation = Quaternion.identity;
					}
				}
			}

			if(Time.realtimeSinceStartup - realTime > WAIT_THRESHOLD)
			{
				yield return null;

				realTime = Time.realtimeSinceStartup;
			}
		}
		//Build shadow and wall meshes
		List<Vector3> shadowVerts = new List<Vector3>();
		List<int> shadowTris = new List<int>();
		List<Vector2> shadowUVs = new List<Vector2>();

		List<Vector3> cornerShadowVerts = new List<Vector3>();
		List<int> cornerShadowTris = new List<int>();
		List<Vector2> cornerShadowUVs = new List<Vector2>();

		Dictionary<IntPoint3, bool> madeShadows = new Dictionary<IntPoint3, bool>();

		// The last active directional light found is used. With no current hole, or with
		// AllowToCastShadows off, dirLight stays null and the light-cast quads are skipped.
		Light[] lights = FindObjectsOfType<Light>();
		Transform dirLight = null;

		//Toggle off the directional shadows in the menu.
		if(GameScene.CurrentHole != null && AllowToCastShadows)
		{
			for(int i = 0; i < lights.Length; ++i)
			{
				if(lights[i].isActiveAndEnabled && lights[i].type == LightType.Directional)
				{
					dirLight = lights[i].transform;
				}
			}
		}

		foreach(TerrainBlock block in blocks)
		{
			if(block == null)
			{
				continue;
			}

			// Each split pair is handled once, through the half for which IsSplitParent is true.
			if(block.IsSplit && !block.IsSplitParent())
			{
				continue;
			}

			if(block.CachedVerts == null && block.Filter == null)
			{
				continue;
			}

			Vector3 pos = new Vector3(block.BlockX + 0.5f, 0, block.BlockZ + 0.5f);
			//create a shadow mesh w/ corners for any outside edges
			//also, calculate any shadow-burst needed for corner shadows

			for(int i = 0; i < 4; ++i)
			{
				IntPoint dir = GetDirFromSide(i);
				IntPoint3 newShadow = new IntPoint3(block.BlockX, block.BlockZ, i);
				TerrainBlock newBlock;

				// Shadows only come off open sides, those with no block beyond them. center sits
				// 0.48 out from the block centre, and cornerVert and backCorner are the two ends
				// of that side.
				if(!blockLocs.TryGetValue(new IntPoint(block.BlockX + dir.x, block.BlockZ + dir.y), out newBlock))
				{
					Vector3 sideDir = new Vector3(dir.x, 0, dir.y);
					Vector3 cross = sideDir * 0.5f;
					Vector3 center = pos + cross * 0.96f;
					Vector3 side = new Vector3(-cross.z, 0, cross.x);

					Vector3 cornerVert = center + side;
					Vector3 backCorner = center - side;

					if(dirLight != null && Vector3.Dot(sideDir, dirLight.forward) > 0)
					{
						int shadowIdx = shadowVerts.Count;

						shadowVerts.Add(cornerVert);
						shadowVerts.Add(backCorner);

						TerrainBlock blockRoot = block;
						// On a folded side, the partner half holds the edge geometry.
						if(block.IsSplit && block.EdgeIsFolded(i))
						{
							blockRoot = block.OtherSplitBlock;
						}

						Vector3[] blockVerts = blockRoot.CachedVerts ?? blockRoot.Filter.sharedMesh.vertices;
						int[] edge = Edges[i];
						Vector3 firstPos = blockRoot.transform.position + blockVerts[edge[0]];

						//Adjust water
						if(blockRoot.IsWater)
						{
							firstPos.y = blockRoot.transform.position.y + 1;
						}

						Vector3 testVert = firstPos;

						LineHelper.LinePlaneIntersection(out testVert, firstPos, dirLight.forward, Vector3.up, Vector3.zero);

						if(blockRoot.IsWater)
						{
							TerrainBlock testBlock;
							if(blockLocs.TryGetValue(new IntPoint(block.BlockX + dir.y, block.BlockZ - dir.x), out testBlock))
							{
								if(!testBlock.IsWater)
								{
									// Where an open water side meets land beside it, the projected
									// point is nudged 0.023 along the side.
									testVert -= side * 0.046f * 0.5f;
								}
							}
						}

						shadowVerts.Add(testVert);

						firstPos = blockRoot.transform.position + blockVerts[edge[3]];
						if(blockRoot.IsWater)
						{
							firstPos.y = blockRoot.transform.position.y + 1;
						}

						testVert = firstPos;

						LineHelper.LinePlaneIntersection(out testVert, firstPos, dirLight.forward, Vector3.up, Vector3.zero);

						//Adjust water
						if(blockRoot.IsWater)
						{
							TerrainBlock testBlock;
							if(blockLocs.TryGetValue(new IntPoint(block.BlockX - dir.y, block.BlockZ + dir.x), out testBlock))
							{
								if(!testBlock.IsWater)
								{
									testVert += side * 0.046f * 0.5f;
								}
							}
						}

						shadowVerts.Add(testVert);

						//One Quad with non-directional shadow UVs
						ObjectHelper.AddQuadUVs(shadowUVs, 0.2f, 0.6f, 0.8f, 1);
						ObjectHelper.AddQuadTris(shadowTris, shadowIdx);
					}

					//Simplify corner shadow creation and right-face them!
					if(!madeShadows.ContainsKey(newShadow))
					{
						// madeShadows is keyed by (x, z, side), so each open side gets only one
						// corner strip. The loops below walk along the side through neighbours
						// open on the same side, marking them and stretching the strip one tile
						// per step. Three blocks in a row open on side 0 therefore yield one strip
						// three tiles long.
						madeShadows.Add(newShadow, true);

						int firstIdx = cornerShadowVerts.Count;

						int nextX = block.BlockX - dir.y;
						int nextZ = block.BlockZ + dir.x;

						//First, extend the corner fade outwards if it should go farther in this direction
						while(blockLocs.ContainsKey(new IntPoint(nextX, nextZ))
							  && !madeShadows.ContainsKey(new IntPoint3(nextX, nextZ, i))
							  && !blockLocs.ContainsKey(new IntPoint(nextX + dir.x, nextZ + dir.y)))
						{
							madeShadows[new IntPoint3(nextX, nextZ, i)] = true;
							nextX -= dir.y;
							nextZ += dir.x;
							cornerVert += side * 2;
						}

						nextX = block.BlockX + dir.y;
						nextZ = block.BlockZ - dir.x;

						while(blockLocs.ContainsKey(new IntPoint(nextX, nextZ))
							  && !madeShadows.ContainsKey(new IntPoint3(nextX, nextZ, i))
							  && !blockLocs.ContainsKey(new IntPoint(nextX + dir.x, nextZ + dir.y)))
						{
							madeShadows[new IntPoint3(nextX, nextZ, i)] = true;
							nextX += dir.y;
							nextZ -= dir.x;
							backCorner -= side * 2;
						}

						//Another quad
						cornerShadowVerts.Add(cornerVert);
						cornerShadowVerts.Add(backCorner);
						cornerShadowVerts.Add(backCorner + cross);
						cornerShadowVerts.Add(cornerVert + cross);

						// This first quad lies flat and reaches half a tile outward from the side.
						ObjectHelper.AddQuadUVs(cornerShadowUVs, 0.2f, 0.9f, 0.8f, 1);
						ObjectHelper.AddQuadTris(cornerShadowTris, firstIdx);

						//Another quad
						center = pos + cross * 1.01f;

						// The second quad stands 0.6 high just outside the side, offset by 0.05 of
						// cross.
						firstIdx = cornerShadowVerts.Count;

						cornerShadowVerts.Add(backCorner + cross * 0.05f);
						cornerShadowVerts.Add(cornerVert + cross * 0.05f);
						cornerShadowVerts.Add(cornerVert + cross * 0.05f + new Vector3(0, 0.6f, 0));
						cornerShadowVerts.Add(backCorner + cross * 0.05f + new Vector3(0, 0.6f, 0));

						ObjectHelper.AddQuadUVs(cornerShadowUVs, 0.2f, 0.92f, 0.8f, 1);
						ObjectHelper.AddQuadTris(cornerShadowTris, firstIdx);
					}

					//self, check left shadow
					int newIdx = i + 1;
					if(newIdx > 3)
					{
						newIdx = 0;
					}

					IntPoint newDir = GetDirFromSide(newIdx);

					// When the next side round is open too, a fan quad fills the outer corner
					// between the two sides.
					if(!blockLocs.TryGetValue(new IntPoint(block.BlockX + newDir.x, block.BlockZ + newDir.y), out newBlock))
					{
						int firstIdx = cornerShadowVerts.Count;

						center = pos + cross;
						cornerShadowVerts.Add(center + side);
						cornerShadowVerts.Add(center + side + cross * 0.96f);
						cornerShadowVerts.Add(center + side * 1.6f + cross * 0.60f);
						cornerShadowVerts.Add(center + side * 1.96f);

						//Shadow UVs
						cornerShadowUVs.Add(new Vector2(0.5f, 0.91f));
						cornerShadowUVs.Add(new Vector2(0.8f, 1f));
						cornerShadowUVs.Add(new Vector2(0.5f, 1f));
						cornerShadowUVs.Add(new Vector2(0.2f, 1f));

						ObjectHelper.AddQuadTris(cornerShadowTris, firstIdx);
					}
				}
			}

			if(Time.realtimeSinceStartup - realTime > WAIT_THRESHOLD)
			{
				yield return null;

				realTime = Time.realtimeSinceStartup;
			}
		}

		// Corner shadows sit 0.01 and light-cast shadows 0.015 above the terrain origin, so the
		// two meshes never share a plane.
		MeshFilter filter = ObjectHelper.CreateMeshObject<MeshFilter>(TerrainConfig.CornerShadowMeshPrefab, "CornerShadowMesh", cornerShadowVerts, cornerShadowTris, cornerShadowUVs);
		filter.transform.position = transform.position + new Vector3(0, 0.01f, 0);
		filter.transform.parent = transform;
		filter.transform.localRotation = Quaternion.identity;

		filter = ObjectHelper.CreateMeshObject<MeshFilter>(TerrainConfig.ShadowMeshPrefab, "ShadowMesh", shadowVerts, shadowTris, shadowUVs);
		filter.transform.position = transform.position + new Vector3(0, 0.015f, 0);
		filter.transform.parent = transform;
		filter.transform.localRotation = Quaternion.identity;

		List<Vector3> wallVerts = new List<Vector3>();
		List<int> wallTris = new List<int>();
		List<Vector2> UVs = new List<Vector2>();

		foreach(TerrainBlock block in blocks)
		{
			if(block == null || block.SurfaceType == TerrainTile.ETileType.Water)
			{
				continue;
			}

			if(block.CachedVerts == null && block.Filter == null)
			{
				continue;
			}

			Vector3 blockPos = new Vector3(block.BlockX, 0, block.BlockZ);
			Vector3[] mesh = block.CachedVerts ?? block.Filter.sharedMesh.vertices;
			Vector2[] UV = block.CachedUVs ?? block.Filter.sharedMesh.uv;
			int[] tri = block.CachedTris ?? block.Filter.sharedMesh.triangles;
			// For a block split against water, sides DecCorner(S, 2) and IncCorner(S, 1) always
			// get walls.
			bool hasWater = block.IsSplit && block.OtherSplitBlock.SurfaceType == TerrainTile.ETileType.Water;
			int upLeftCorner = (hasWater ? TerrainBlock.DecCorner(block.SplitUpperCorner, 2) : -1);
			int upRightCorner = (hasWater ? TerrainBlock.IncCorner(block.SplitUpperCorner, 1) : -1);

			for(int i = 0; i < 4; ++i)
			{
				IntPoint dir = GetDirFromSide(i);

				TerrainBlock neighbor;
				bool drawBlock = (!blockLocs.TryGetValue(new IntPoint(block.BlockX + dir.x, block.BlockZ + dir.y), out neighbor)
								  || neighbor.SurfaceType == TerrainTile.ETileType.Water || upLeftCorner == i || upRightCorner == i);

				//Expand on directional checks to fix up terrain walls being hidden
				if(!drawBlock && neighbor != null && block.HeightLayer > neighbor.HeightLayer)
				{
					// A block in a higher HeightLayer also gets a wall when its corner at the
					// start of side i is above the neighbour's matching corner. For side 1, this
					// block's corner 1 at (1, 0) is compared with the neighbour's corner 0, which
					// is the same world point.
					int prevCorner = TerrainBlock.DecCorner(i, 1);

					Vector3[] neighborMesh = neighbor.CachedVerts ?? neighbor.Filter.sharedMesh.vertices;
					if(mesh[Corners[i]].y > neighborMesh[Corners[prevCorner]].y)
					{
						drawBlock = true;
					}
				}

				if(!drawBlock && block.IsSplit && block.HeightLayer > block.OtherSplitBlock.HeightLayer)
				{
					// upLeftCorner and upRightCorner assigned here stay set for the remaining
					// sides of this block, so those sides then pass the side test at the top of
					// the loop.
					if(upLeftCorner == -1)
					{
						upLeftCorner = TerrainBlock.DecCorner(block.SplitUpperCorner, 2);
					}
					if(upRightCorner == -1)
					{
						upRightCorner = TerrainBlock.IncCorner(block.SplitUpperCorner, 1);
					}

					Vector3[] neighborSplitMesh = block.OtherSplitBlock.CachedVerts ?? block.OtherSplitBlock.Filter.sharedMesh.vertices;
					if(mesh[Corners[upRightCorner]].y > neighborSplitMesh[Corners[upLeftCorner]].y)
					{
						drawBlock = true;
					}
					else if(mesh[Corners[upLeftCorner]].y > neighborSplitMesh[Corners[upRightCorner]].y)
					{
						drawBlock = true;
					}
				}

				//Don't draw wall if the neighbor is a water split and we're touching the corner - craziness!
				if(!drawBlock && neighbor != null && neighbor.IsSplit)
				{
					// A land half whose partner is water is swapped for the water half. Against a
					// water half, the wall is drawn only on the sides touching its inner corners.
					if(neighbor.OtherSplitBlock.SurfaceType == TerrainTile.ETileType.Water)
					{
						neighbor = neighbor.OtherSplitBlock;
					}

					if(neighbor.SurfaceType == TerrainTile.ETileType.Water)
					{
						int innerCorn = TerrainBlock.IncCorner(neighbor.SplitUpperCorner, 2);
						int innerIncCorn = TerrainBlock.IncCorner(neighbor.SplitUpperCorner, 1);
						drawBlock = (innerCorn == i || innerIncCorn == i);
					}
				}

				if(drawBlock)
				{
					int firstVertIdx = mergeVerts.Count;
					int listStartIdx = wallVerts.Count;
					// Side i's wall uses vertices 16 + 8i to 23 + 8i. Its triangles index only
					// that range, so they are copied whole and renumbered from the new start.
					int startIdx = 16 + (i * 8);
					int endIdx = startIdx + 8;
					for(int j = startIdx; j < endIdx; ++j)
					{
						mergeVerts.Add(mesh[j] + blockPos);
						wallVerts.Add(mesh[j] + blockPos);

						//Add UVs!
						UVs.Add(UV[j]);
						mergeUVs.Add(UV[j]);
					}

					for(int j = 0; j < tri.Length; ++j)
					{
						if(tri[j] >= startIdx && tri[j] < endIdx)
						{
							mergeTris.Add(firstVertIdx + tri[j] - startIdx);
							wallTris.Add(listStartIdx + tri[j] - startIdx);
						}
					}
				}
			}

			if(Time.realtimeSinceStartup - realTime > WAIT_THRESHOLD)
			{
				yield return null;

				realTime = Time.realtimeSinceStartup;
			}
		}

		if(wallVerts.Count > 0)
		{
			MeshFilter wallFilter = ObjectHelper.CreateMeshObject<MeshFilter>(TerrainConfig.TerrainWallsCombinedPrefab.Filter, "Walls", wallVerts, wallTris, UVs);
			wallFilter.transform.parent = transform;
			wallFilter.transform.position = transform.position;
			wallFilter.transform.localRotation = Quaternion.identity;

			MeshCollider collider = wallFilter.GetComponent<MeshCollider>();
			collider.sharedMesh = wallFilter.sharedMesh;
			
			// The wall mesh is tagged with the Edge surface type and tile 0 for anything that
			// reads its TerrainBlock.
			TerrainBlock wallBlock = wallFilter.GetComponent<TerrainBlock>();
			wallBlock.SurfaceType = TerrainTile.ETileType.Edge;
			wallBlock.TileIndex = 0;
		}

		if(mergeVerts.Count > 0)
		{
			MeshFilter combined = ObjectHelper.CreateMeshObject<MeshFilter>(TerrainConfig.TerrainBlockCombinedPrefab.Filter, "Terrain_Mesh", mergeVerts, mergeTris, mergeUVs);
			combined.transform.parent = transform;
			combined.transform.position = transform.position;
			combined.transform.localRotation = Quaternion.identity;

            //Add tangents for normal mapping.
            TangentSolver.calculateMeshTangents(combined.sharedMesh);
        }

		//Add trees to real parent
		TerrainProp[] props = GetComponentsInChildren<TerrainProp>();
		// Props still parented under blocks are moved onto the terrain before the blocks are
		// destroyed.
		foreach(TerrainProp prop in props)
		{
			prop.transform.parent = transform;
		}

		SceneSelection selector = GetComponent<SceneSelection>();
		// When a SceneSelection has no hole, grass is created even if the quality setting disables
		// it. The check after the loop then hides it until grass is enabled.
		bool mustCreateGrass = (selector != null && selector.Hole == null);

        foreach (TerrainBlock block in blocks)
		{
			// Only blocks parented directly to the terrain are patched; split halves sit under
			// their partner block.
			if(block.transform.parent == transform)
			{
				block.PatchBlock(this);
			}

			if(QualitySettingData.GetQualityInfo().EnableGrass || mustCreateGrass)
			{
				SurfaceData data = TerrainConfig.GetSurfaceDataFromIndex(block.TileIndex);

				if(data != null)
				{
					if(data.CanSpawnGrass && data.GrassParticles != null)
					{
						ParticleSystem grass;
						ParticleSystem reflectiveGrass = null;

						// One grass system per particle prefab, shared by every block of that
						// surface.
						if(!_surfaceGrassParticles.TryGetValue(data.GrassParticles, out grass))
						{
							grass = Instantiate(data.GrassParticles);

							grass.transform.parent = transform;
							grass.transform.localPosition = Vector3.zero;
							grass.transform.localEulerAngles = Vector3.zero;

							_surfaceGrassParticles[data.GrassParticles] = grass;
						}

						bool foundWaterNeighbor = false;
						for(int i = 0; i < 4; ++i)
						{
							IntPoint dir = GetDirFromSide(i);
							IntPoint testPos = new IntPoint(block.BlockX + dir.x, block.BlockZ + dir.y);
							
							TerrainBlock testBlock;
							if(blockLocs.TryGetValue(testPos, out testBlock))
							{
								if(testBlock.IsWater || (testBlock.OtherSplitBlock != null && testBlock.OtherSplitBlock.SurfaceType == TerrainTile.ETileType.Water))
								{
									foundWaterNeighbor = true;
									break;
								}
							}
						}

						// The reflective copy is created for the first block next to water and
						// goes on the ReflectOnly layer. Blocks with no water beside them are
						// given null.
						if(foundWaterNeighbor && !_surfaceGrassParticlesReflective.TryGetValue(data.GrassParticles, out reflectiveGrass))
						{
							reflectiveGrass = Instantiate(data.GrassParticles);
							reflectiveGrass.gameObject.name = "ReflectiveGrassParticles";
							reflectiveGrass.gameObject.layer = LayerMask.NameToLayer("ReflectOnly");
							
							reflectiveGrass.transform.parent = transform;
							reflectiveGrass.transform.localPosition = Vector3.zero;
							reflectiveGrass.transform.localEulerAngles = Vector3.zero;

							_surfaceGrassParticlesReflective[data.GrassParticles] = reflectiveGrass;
						}
						
						block.AddGrassParticles(grass, (foundWaterNeighbor ? reflectiveGrass : null), data.GrassParticlesProbability);
					}
				}
			}
		}

		if(!QualitySettingData.GetQualityInfo().EnableGrass && mustCreateGrass)
		{
			UpdateGrassFXVisibility();
		}

		//Cleanup blocks
		for(int b = 0; b < blocks.Length; ++b)
		{
			TerrainBlock block = blocks[b];
			if(block != null)
			{
				// Every block with geometry is destroyed now that the combined meshes hold its
				// data; split children go with their parent.
				if(block.CachedVerts != null || block.Filter != null)
				{
					DestroyImmediate(blocks[b].gameObject);
				}
			}
		}

        if (OnTerrainCreated != null)
        {
            OnTerrainCreated(this);
        }

        // One more frame passes before this terrain stops counting as pending, and the last
        // pending terrain starts DisableShadowCamera.
        yield return null;

        _numTerrainsWaiting = Mathf.Max(0, _numTerrainsWaiting - 1);

        if (_numTerrainsWaiting <= 0)
        {
            StartCoroutine(DisableShadowCamera(false));
        }
    }

    //Disable anything else not needed when terrain exists - only run this part once
    private IEnumerator DisableShadowCamera(bool enableFirst)
    {
        // Without projector shadows, every draw target object in the scene is deactivated and
        // nothing else runs.
        bool hasProjectorShadows = QualitySettingData.GetQualityInfo().EnableShadowProjector;
        DynamicShadowProjector.DrawTargetObject[] drawTargets = FindObjectsOfType<DynamicShadowProjector.DrawTargetObject>();

        foreach (DynamicShadowProjector.DrawTargetObject draw in drawTargets)
        {
            if (!hasProjectorShadows)
            {
                draw.gameObject.SetActive(false);
            }
        }

        if (!hasProjectorShadows)
        {
            yield break;
        }

        if (enableFirst)
        {
            foreach (DynamicShadowProjector.DrawTargetObject draw in drawTargets)
            {
                draw.enabled = true;
                draw.ShadowRenderer.enabled = true;
            }

            yield return null;
        }

        // After two frames, each draw target aimed at this terrain has its camera turned off, and
        // one frame later its shadow renderer and component. Last, every TerrainProp main mesh is
        // statically batched under this terrain.
        yield return null;
        yield return null;

        foreach (DynamicShadowProjector.DrawTargetObject draw in drawTargets)
        {
            if (draw.target == transform)
            {
                Camera draw_cam = draw.GetComponent<Camera>();
                if (draw_cam != null)
                {
                    draw_cam.enabled = false;
                }

                yield return null;
                draw.ShadowRenderer.enabled = false;
                draw.enabled = false;
            }
        }
        
        TerrainProp[] trees = FindObjectsOfType<TerrainProp>();
        List<GameObject> props = new List<GameObject>();
        foreach (TerrainProp prop in trees)
        {
            props.Add(prop.MainMesh.gameObject);
        }
       
        StaticBatchingUtility.Combine(props.ToArray(), this.gameObject);
    }


	private void OnApplicationFocus(bool focusStatus)
	{
		if(!focusStatus)
		{
		}
	}

	/// <summary>
	/// Grid step across side i: 0 is -z, 1 is +x, 2 is +z and any other value is -x. These are the
	/// same sides as Edges[i].
	/// </summary>
	private IntPoint GetDirFromSide(int sideIdx)
	{
		if(sideIdx == 0)
		{
			return new IntPoint(0, -1);
		}
		else if(sideIdx == 1)
		{
			return new IntPoint(1, 0);
		}
		else if(sideIdx == 2)
		{
			return new IntPoint(0, 1);
		}
		else
		{
			return new IntPoint(-1, 0);
		}
	}

    /// <summary>
    /// Rebuilds every combined water object from the quality replacement of its stored original
    /// prefab. It carries over the water, fringe and edge meshes, the tile index and the collider,
    /// then destroys the old object and refreshes grass visibility.
    /// </summary>
    private void OnQualitySettingChanged(QualitySettingData.Setting newSetting, QualitySettingData.QualityInfo info)
    {
        foreach(WaterBlockReplacement waterBlock in GetComponentsInChildren<WaterBlockReplacement>())
        {
            GameObject replacement = QualitySettingData.GetQualityReplacement(waterBlock.Prefab) as GameObject;
            WaterBlockReplacement replacedWaterBlock = replacement.GetComponent<WaterBlockReplacement>();

            WaterBlockReplacement water = Instantiate(replacedWaterBlock);
            water.transform.position = waterBlock.transform.position;

            water.Prefab = waterBlock.Prefab;
            water.name = waterBlock.name;
            water.Filter.sharedMesh = waterBlock.Filter.sharedMesh;

            TerrainBlock block = water.GetComponent<TerrainBlock>();
            int waterTile = block.TileIndex = waterBlock.GetComponent<TerrainBlock>().TileIndex;

            MeshCollider collider = water.Filter.gameObject.GetComponent<MeshCollider>();
            collider.sharedMaterial = TerrainConfig.TerrainTiles[waterTile].SurfaceData.Material;
            collider.sharedMesh = water.Filter.sharedMesh;

            water.transform.parent = transform;
            water.transform.localRotation = Quaternion.identity;

            water.FringesFilter.sharedMesh = waterBlock.FringesFilter.sharedMesh;
            water.EdgesFilter.sharedMesh = waterBlock.EdgesFilter.sharedMesh;

            Destroy(waterBlock.gameObject);
        }

        UpdateGrassFXVisibility();
    }

    /// <summary>
    /// Both grass maps follow the current quality: grass plays at its origin when enabled, and is
    /// paused and moved 1000 units up when disabled.
    /// </summary>
    private void UpdateGrassFXVisibility()
    {
        foreach (KeyValuePair<ParticleSystem, ParticleSystem> kvp in _surfaceGrassParticles)
        {
            if (QualitySettingData.GetQualityInfo().EnableGrass)
            {
                kvp.Value.Play();
                kvp.Value.transform.localPosition = Vector3.zero;
            }
            else
            {
                kvp.Value.Pause();
                kvp.Value.transform.localPosition = new Vector3(0, 1000, 0);
            }
        }

        foreach (KeyValuePair<ParticleSystem, ParticleSystem> kvp in _surfaceGrassParticlesReflective)
        {
            if (QualitySettingData.GetQualityInfo().EnableGrass)
            {
                kvp.Value.Play();
                kvp.Value.transform.localPosition = Vector3.zero;
            }
            else
            {
                kvp.Value.Pause();
                kvp.Value.transform.localPosition = new Vector3(0, 1000, 0);
            }
        }
    }

	/// <summary>
	/// Returns the block-origin extent recorded by CombineTerrainMeshes; before that runs it is the
	/// default empty Rect.
	/// </summary>
	public Rect GetBounds()
	{
		return _bounds;
	}
}
