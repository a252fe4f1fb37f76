/*
 * Tests the terrain at three stages: block generation in Awake, the meshes combined in Start, and
 * editor-time edits. Generate builds a 12 by 6 terrain on an inactive object, so the seed, the
 * detail settings and any extra components are in place before activation runs Awake. Blocks lists
 * only blocks parented directly to the terrain, and At picks a single block from them by grid
 * coordinates. Further tests cover surface lookups in the config, quality switching of water and
 * grass, grass shrinking near the ball, menu terrains, the FX spawner and the windmill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class TerrainTests : GameTest
{
    /// <summary>
    /// The mask sets one bit per layer, so raycasts with it hit only the EditorOnly and Water
    /// layers.
    /// </summary>
    private const int Surfaces = (1 << Project.EditorOnly) | (1 << Project.Water);

    // A terrain as a scene holds it, generated at Awake; seed 7 with this detail noise raises a rock mound round (4..5, 4..5).
    private static Terrain Generate(int seed, Action<GameObject> addToScene = null)
    {
        GameObject go = new GameObject("Terrain");
        // Unity runs Awake on activation, so every setting below is applied before blocks are
        // generated.
        go.SetActive(false);
        Terrain terrain = go.AddComponent<Terrain>();
        terrain.TerrainConfig = HoleScene.CreateConfig();
        terrain.TileWidth = 12;
        terrain.TileHeight = 6;
        terrain.SeedNumber = seed;
        terrain.DetailHeight = 1.5f;
        terrain.DetailNoiseScalar = 0.3f;
        // The hook can move the object or add components before Awake, as the menu test does with
        // SceneSelection.
        addToScene?.Invoke(go);
        go.SetActive(true);
        return terrain;
    }

    private static TerrainBlock[] Blocks(Terrain terrain)
    {
        // Split halves are parented under their block, so keeping only direct children leaves them
        // out of the list.
        return terrain.GetComponentsInChildren<TerrainBlock>().Where(b => b.transform.parent == terrain.transform).ToArray();
    }

    private static TerrainBlock At(Terrain terrain, int x, int z)
    {
        // Single throws when no block, or more than one, sits at (x, z).
        return Blocks(terrain).Single(b => b.BlockX == x && b.BlockZ == z);
    }

    [Fact]
    public void AwakeGeneratesSeededBlocksWithRockSplitsAndAtlasUVs()
    {
        // Seed 7 is generated twice and another seed once, to show that generation depends only on
        // the seed.
        TerrainBlock[] blocks = Blocks(Generate(7));
        TerrainBlock[] again = Blocks(Generate(7));
        TerrainBlock[] other = Blocks(Generate(123456));

        // The key x × 100 + z is unique while z stays below 100, so 72 distinct keys show one
        // block per cell of the 12 by 6 grid.
        Assert.Equal(72, blocks.Select(b => b.BlockX * 100 + b.BlockZ).Distinct().Count());
        // The string joins each block's tile and average height in child order, so equal strings
        // mean identical generation.
        Func<TerrainBlock[], string> heights = bs => string.Join(",", bs.Select(b => b.TileIndex + ":" + b.GetAverageHeight()));
        Assert.Equal(heights(blocks), heights(again));
        Assert.NotEqual(heights(blocks), heights(other));
        Assert.Equal(new[] { HoleScene.Fairway, HoleScene.Rough }, blocks.Select(b => b.TileIndex).Where(t => t != HoleScene.Rock).Distinct().OrderBy(t => t));
        Assert.All(blocks, b => Assert.InRange(b.GetAverageHeight(), 1f, 2.6f));

        // A split block is rock, its other half is its child, each half points back to the other,
        // and that half is fairway or rough.
        TerrainBlock split = blocks.First(b => b.IsSplit);
        Assert.Equal(HoleScene.Rock, split.TileIndex);
        Assert.Same(split.transform, split.OtherSplitBlock.transform.parent);
        Assert.Same(split, split.OtherSplitBlock.OtherSplitBlock);
        Assert.Contains(split.OtherSplitBlock.TileIndex, new[] { HoleScene.Fairway, HoleScene.Rough });

        // 64-pixel cells of the 256-pixel atlas, top row, 2 pixels in: the surface from the tile's cell (V repeats), the sides from the Edge tile's.
        Vector2[] uv = blocks.First(b => b.TileIndex == HoleScene.Rough).Filter.sharedMesh.uv;
        // The atlas has four 0.25-wide cells per row. The first 16 UVs, the surface, sit in the
        // third cell (0.5 to 0.75), and the rest sit in the first.
        Assert.All(uv.Take(16), u => Assert.True(u.x > 0.5f && u.x < 0.75f && Mathf.Repeat(u.y, 1f) > 0.75f, u.ToString()));
        Assert.All(uv.Skip(16), u => Assert.True(u.x > 0f && u.x < 0.25f && u.y >= 0.75f && u.y <= 1f, u.ToString()));
    }

    [Theory]
    [InlineData(123456, 0.5f, 0.1f, 6)]
    [InlineData(7, 1.5f, 0.3f, 4)] // a mound with split blocks; the pond reaches the far edge
    public void StartCombinesBlocksIntoHitWaterFringeShadowWallAndRenderMeshes(int seed, float detail, float detailScalar, int height)
    {
        Dictionary<Vector3, int> tiles = new Dictionary<Vector3, int>();
        // The hook runs once blocks exist, before they are combined, and records a point 20 units
        // above each unsplit block's centre along with its tile.
        Terrain.OnTerrainEnabled = t =>
        {
            foreach (TerrainBlock b in Blocks(t).Where(b => !b.IsSplit))
            {
                tiles[new Vector3(b.BlockX + 0.5f, 20f, b.BlockZ + 0.5f)] = b.TileIndex;
            }
            // Sixteen cached heights of 1.75 on block (2, 0) are used when the combined meshes are
            // built, as the raycast at (2.3, 0.6) shows.
            At(t, 2, 0).CachedHeights = Enumerable.Repeat(1.75f, 16).ToArray(); // as the level editor saves them
        };
        HoleScene hole = HoleScene.Load(h => { h.Seed = seed; h.DetailHeight = detail; h.DetailNoiseScalar = detailScalar; h.Height = height; });
        Terrain.OnTerrainEnabled = null;
        Transform terrain = hole.Terrain.transform;

        Assert.True(hole.TerrainCreated);
        Assert.DoesNotContain(terrain.GetComponentsInChildren<TerrainBlock>(), b => b.name.StartsWith("Mesh_"));
        RaycastHit hit;
        foreach (KeyValuePair<Vector3, int> tile in tiles)
        {
            // Each 40-unit ray down from y = 20 must hit a combined collider that keeps the
            // block's tile and that tile's surface material.
            Assert.True(Physics.Raycast(tile.Key, Vector3.down, out hit, 40f, Surfaces));
            Assert.Equal(tile.Value, hit.collider.GetComponentInParent<TerrainBlock>().TileIndex);
            Assert.Same(hole.Config.TerrainTiles[tile.Value].SurfaceData.Material, hit.collider.sharedMaterial);
        }
        Physics.Raycast(new Vector3(2.3f, 20f, 0.6f), Vector3.down, out hit, 40f, Surfaces);
        Assert.Equal(1.75f, hit.point.y, 4);

        WaterBlockReplacement water = Assert.Single(terrain.GetComponentsInChildren<WaterBlockReplacement>());
        Mesh foam = water.FringesFilter.sharedMesh;
        Assert.Equal(foam.vertices.Length, foam.triangles.Distinct().Count()); // each foam quad on its own corners
        // Edge geometry is built only in the height-4 case.
        Assert.Equal(height == 4, water.EdgesFilter.sharedMesh.vertices.Length > 0);
        Assert.NotEmpty(terrain.Find("FringeMesh").GetComponent<MeshFilter>().sharedMesh.triangles);
        Assert.Equal(TerrainTile.ETileType.Edge, terrain.Find("Walls").GetComponent<TerrainBlock>().SurfaceType);
        Mesh render = terrain.Find("Terrain_Mesh").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(render.vertices.Length, render.tangents.Length);

        // Shadows fall from the outer edges along the sun onto y = 0.
        Vector3 sun = UnityEngine.Object.FindObjectOfType<Light>().transform.forward;
        Vector3[] shadow = terrain.Find("ShadowMesh").GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.NotEmpty(shadow);
        for (int i = 0; i < shadow.Length; i += 4)
        {
            // Each shadow quad has four vertices. The edge from vertex 1 to vertex 2 is the cast,
            // which must lie within about 8 degrees (dot above 0.99) of the sun's horizontal
            // direction.
            Vector3 cast = shadow[i + 2] - shadow[i + 1];
            Assert.True(Vector3.Dot(cast.normalized, new Vector3(sun.x, 0f, sun.z).normalized) > 0.99f);
            Assert.Equal(0f, shadow[i + 2].y, 4);
        }

        // Grass stands half a unit over the surface (a split block's two side blades a little lower).
        ParticleSystem grass = terrain.Find("GrassParticles(Clone)").GetComponent<ParticleSystem>();
        ParticleSystem.Particle[] blades = new ParticleSystem.Particle[grass.particleCount];
        grass.GetParticles(blades);
        Assert.True(blades.Length > 20);
        // A blade's height is measured above the surface hit within 5 units, or above y = 0 when
        // nothing is hit.
        Assert.All(blades, p => Assert.InRange(p.position.y - (Physics.Raycast(p.position, Vector3.down, out hit, 5f, Surfaces) ? hit.point.y : 0f), 0.3f, 0.501f));

        // The bounds run from 0 to 11 across and from 0 to Height - 1 deep, for example 0 to 3
        // when Height is 4.
        Assert.Equal(new Rect(0f, 0f, 11f, height - 1), hole.Terrain.GetBounds());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EditorCallsExpandAddMergeReshapeAndFindWater()
    {
        Terrain terrain = Generate(7);
        // The calls below run as they would outside play mode.
        Application.isPlaying = false; // the level editor's calls, out of play mode
        terrain.TileWidth = 14;
        // Widening to 14 and expanding adds two columns on the +x side: 14 × 6 = 84 blocks, with x
        // reaching 13.
        terrain.ExpandTerrain(false, true, false, false);
        Assert.Equal(84, Blocks(terrain).Length);
        Assert.Equal(13, Blocks(terrain).Max(b => b.BlockX));

        // A block put back on the mound gets the rock tile (it had -1, and UpdateSurface threw).
        UnityEngine.Object.DestroyImmediate(At(terrain, 4, 4).gameObject);
        Assert.Equal(HoleScene.Rock, terrain.CreateNewBlock(4, 4, terrain.GetComponentsInChildren<TerrainBlock>()).TileIndex);

        TerrainBlock[] splits = Blocks(terrain).Where(b => b.IsSplit).ToArray();
        // Merging a split pair gives one whole block with no children.
        TerrainBlock merged = terrain.MergeBlocks(splits[0], splits[0].OtherSplitBlock);
        Assert.False(merged.IsSplit);
        Assert.Equal(0, merged.transform.childCount);
        TerrainBlock split = splits[1], half = split.OtherSplitBlock;
        int upper = split.SplitUpperCorner;
        // Moving the upper corner one step makes UpdateSplitCorner report a change and restore the
        // original corner.
        split.SplitUpperCorner = TerrainBlock.IncCorner(upper, 1);
        Assert.True(split.UpdateSplitCorner());
        Assert.Equal(upper, split.SplitUpperCorner);
        split.OtherSplitBlock = half.OtherSplitBlock = null;
        // With both links cleared, PatchBlock finds the half again and links the pair both ways.
        split.PatchBlock(terrain);
        Assert.Same(half, split.OtherSplitBlock);
        Assert.Same(split, half.OtherSplitBlock);

        TerrainBlock block = At(terrain, 1, 1);
        float average = block.GetAverageHeight();
        // Raising at the block's position lifts its average height by 0.1.
        Assert.True(block.RaiseTerrain(block.transform.position, 2f, 3f, 1f));
        Assert.Equal(average + 0.1f, block.GetAverageHeight(), 4);
        // SetHeight then brings the corners' mean to 0.05 above the original average, and corner 3
        // stays at (1, 1) in x and z.
        Assert.True(block.SetHeight(block.transform.position, 0f, 2f, 3f, 0.5f));
        Vector3 c1, c2, c3, c4;
        block.GetCorners(out c1, out c2, out c3, out c4);
        Assert.Equal(average + 0.05f, (c1.y + c2.y + c3.y + c4.y) / 4f, 4);
        Assert.Equal(new Vector3(1f, c3.y, 1f), c3);
        Vector3[] verts = block.Filter.sharedMesh.vertices;
        Assert.Equal(verts[0], verts[20]); // side tops follow the surface

        TerrainProp tree = new GameObject("Tree").AddComponent<TerrainProp>();
        tree.transform.position = block.transform.position + new Vector3(0.1f, 7f, 0.1f);
        block.Trees.Add(tree);
        // UpdateTrees drops the tree from 7 units up to the height of surface vertex 5.
        block.UpdateTrees();
        Assert.Equal(verts[5].y, tree.transform.position.y, 4);

        // The six water blocks form groups of 3, 2 and 1. The diagonal neighbours (8, 1) and (9,
        // 2) form one group, so diagonal contact joins ponds.
        foreach (TerrainBlock pond in new[] { At(terrain, 0, 0), At(terrain, 1, 0), At(terrain, 0, 1), At(terrain, 8, 1), At(terrain, 9, 2), At(terrain, 10, 4) })
        {
            pond.TileIndex = HoleScene.Water;
            pond.UpdateSurface();
        }
        TerrainBlock[] all = terrain.GetComponentsInChildren<TerrainBlock>();
        Assert.Equal(new[] { 1, 2, 3 }, terrain.GetContiguousWater(all, terrain.BuildBlockLocs(all)).Select(i => i.InnerBlocks.Count).OrderBy(n => n));

        // DestroyTerrain leaves no blocks at any depth, split halves included.
        terrain.DestroyTerrain();
        Assert.Empty(terrain.GetComponentsInChildren<TerrainBlock>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConfigLooksUpSurfacesByTileAndType()
    {
        TerrainConfig config = HoleScene.CreateConfig();

        Assert.Equal("Rough", config.GetSurfaceDataFromIndex(HoleScene.Rough).Name);
        // Indices outside the tile list, -1 and 7, give null.
        Assert.Null(config.GetSurfaceDataFromIndex(-1));
        Assert.Null(config.GetSurfaceDataFromIndex(7));
        Assert.Equal("Water", config.GetSurfaceDataFromSurfaceType(TerrainTile.ETileType.Water).Name);
        Assert.Null(config.GetSurfaceDataFromSurfaceType(TerrainTile.ETileType.None));
        Assert.True(config.TileIsOutOfBounds(HoleScene.OutOfBounds));
        Assert.False(config.TileIsOutOfBounds(HoleScene.Green));
        // Index 7, past the tile list, also counts as out of bounds.
        Assert.True(config.TileIsOutOfBounds(7));
    }

    [Fact]
    public void QualityChangeSwapsTheWaterAndShowsOrHidesTheGrass()
    {
        HoleScene hole = HoleScene.Load();
        ParticleSystem grass = hole.Terrain.transform.Find("GrassParticles(Clone)").GetComponent<ParticleSystem>();

        // Each change gets one frame to take effect before the checks.
        QualitySettingData.CycleQuality(); // High -> Low
        Engine.Step(Project.FrameTime);
        WaterBlockReplacement water = Assert.Single(hole.Terrain.GetComponentsInChildren<WaterBlockReplacement>());
        Assert.Null(water.LowQualityVersion); // the low-quality prefab's copy
        // On low quality the water is rebuilt as a single mesh named by its position. The grass is
        // paused and moved 1000 units up, and the water collider shares the rendered mesh.
        Assert.Equal("WaterMesh_5_1", water.name);
        Assert.True(grass.isPaused);
        Assert.Equal(1000f, grass.transform.localPosition.y);
        RaycastHit hit;
        Assert.True(Physics.Raycast(new Vector3(5.5f, 5f, 2.5f), Vector3.down, out hit, 10f, 1 << Project.Water));
        Assert.Same(water.Filter.sharedMesh, ((MeshCollider)hit.collider).sharedMesh);

        QualitySettingData.CycleQuality(); // Medium: full water, no grass
        Engine.Step(Project.FrameTime);
        QualitySettingData.CycleQuality(); // High
        Engine.Step(Project.FrameTime);
        // Back on high, the water again has a LowQualityVersion and the grass plays at its usual
        // position.
        Assert.NotNull(Assert.Single(hole.Terrain.GetComponentsInChildren<WaterBlockReplacement>()).LowQualityVersion);
        Assert.True(grass.isPlaying);
        Assert.Equal(0f, grass.transform.localPosition.y);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BallTouchingAGrassBlockShrinksTheGrassNearIt()
    {
        HoleScene hole = HoleScene.Load();
        // A rough block the level editor adds beside the tee, with its grass.
        TerrainBlock block = hole.Terrain.CreateNewBlock(-1, 2, new TerrainBlock[0]);
        block.TileIndex = HoleScene.Rough;
        block.UpdateSurface();
        ParticleSystem grass = hole.Terrain.transform.Find("GrassParticles(Clone)").GetComponent<ParticleSystem>();
        int first = grass.particleCount;
        // The new block adds six blades after the terrain's own blades.
        block.AddGrassParticles(grass, null, 1f);
        Assert.Equal(first + 6, grass.particleCount);

        // The launch toward -x lands the ball on the new block.
        hole.Ball.Launch(new Vector3(-3f, 3f, 0f), 0.5f, false, false, false);
        Engine.Step(Project.FrameTime);
        Assert.True(Project.RunUntil(() => hole.Ball.CanAim(), 10f));

        Assert.Same(block, hole.Ball.CurrentBlock);
        ParticleSystem.Particle[] blades = new ParticleSystem.Particle[grass.particleCount];
        grass.GetParticles(blades);
        // Blades on other blocks keep a size of 0.3, while every blade on the touched block
        // shrinks. The nearest goes down to 0.06, a fifth of 0.3.
        Assert.All(blades.Take(first), p => Assert.Equal(0.3f, p.startSize));
        Assert.All(blades.Skip(first), p => Assert.True(p.startSize < 0.3f));
        Assert.Contains(blades, p => Mathf.Approximately(p.startSize, 0.06f)); // the nearest, down to a fifth
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MenuTerrainsMoveForHiddenCoursesOrMakeWayForShadows()
    {
        // With no current hole, the terrains act as menu terrains.
        GameScene.CurrentHole = null;
        Func<string, int, bool, HoleData[], CourseData> course = (name, position, hidden, holes) =>
        {
            CourseData c = ScriptableObject.CreateInstance<CourseData>();
            c.name = name;
            c.DefaultPosition = position;
            c.Hidden = hidden;
            c.Holes = holes;
            return c;
        };
        HoleData secret = ScriptableObject.CreateInstance<HoleData>();
        // The secret hole is visible when hidden, and the missing hole has Exists false.
        secret.IsSecret = secret.IsVisibleWhenHidden = true;
        HoleData missing = ScriptableObject.CreateInstance<HoleData>();
        missing.Exists = false;
        CourseData meadow = course("Meadow", 0, false, new[] { secret, missing });
        CourseData hidden = course("Hidden", 1, true, new[] { ScriptableObject.CreateInstance<HoleData>() });
        CourseData forest = course("Forest", 2, false, new[] { ScriptableObject.CreateInstance<HoleData>() });
        GameObject sceneObject = new GameObject("GameScene");
        sceneObject.SetActive(false);
        GameScene scene = sceneObject.AddComponent<GameScene>();
        scene.GameData = ScriptableObject.CreateInstance<GameData>();
        scene.GameData.Courses = new[] { meadow, hidden, forest };
        sceneObject.SetActive(true);
        Func<CourseData, HoleData, Vector3, Terrain> menuTerrain = (c, h, position) => Generate(1, go =>
        {
            go.transform.position = position;
            SceneSelection selection = go.AddComponent<SceneSelection>();
            selection.Course = c;
            selection.Hole = h;
        });

        // Forest's DefaultPosition is 2, but the hidden course before it is dropped, so it moves
        // to one course offset along x.
        Terrain forestTerrain = menuTerrain(forest, null, new Vector3(60f, 0f, 0f));
        Terrain hiddenTerrain = menuTerrain(hidden, null, new Vector3(30f, 0f, 0f));
        Terrain secretTerrain = menuTerrain(null, secret, new Vector3(10f, 0f, 20f));
        Terrain missingTerrain = menuTerrain(null, missing, new Vector3(20f, 0f, 20f));
        Engine.Run(0.5f);

        Assert.Equal(new Vector3(SceneSelection.X_OFFSET_PER_COURSE, 0f, 0f), forestTerrain.transform.position);
        // Unity's null check reports the hidden course's, secret hole's and missing hole's
        // terrains as destroyed.
        Assert.True(hiddenTerrain == null && secretTerrain == null && missingTerrain == null);
        // Exactly one TerrainShadowMenu renderer is left, at (14, 0, 23.75).
        MeshRenderer shadow = Assert.Single(UnityEngine.Object.FindObjectsOfType<MeshRenderer>(), r => r.name.StartsWith("TerrainShadowMenu"));
        Assert.Equal(new Vector3(14f, 0f, 23.75f), shadow.transform.position);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FXSpawnerEmitsOverTheTerrainAlongItsForward()
    {
        HoleScene hole = HoleScene.Load();
        ParticleSystem particles = hole.FXSpawner.Particles;
        int before = particles.particleCount;

        Engine.Run(2f);

        // Spawned particles stay within the terrain bounds across x, at heights of 5 to 9. Their z
        // plus Strength lies within the bounds' depth, and they move along +z at startSpeed ×
        // Strength.
        Assert.InRange(particles.particleCount - before, 5, 7); // 3 a second
        ParticleSystem.Particle[] emitted = new ParticleSystem.Particle[particles.particleCount];
        particles.GetParticles(emitted);
        Rect bounds = hole.Terrain.GetBounds();
        float strength = hole.FXSpawner.Strength;
        Assert.All(emitted, p =>
        {
            Assert.InRange(p.position.x, bounds.xMin, bounds.xMax);
            Assert.InRange(p.position.y, 5f, 9f);
            Assert.InRange(p.position.z + strength, bounds.yMin, bounds.yMax);
            Assert.Equal(new Vector3(0f, 0f, particles.main.startSpeed.constant * strength), p.velocity);
        });
    }

    [Fact]
    public void WindmillSpinsInPhasesWithCreaksAndALoop()
    {
        HoleScene hole = HoleScene.Load();
        Transform blades = hole.Windmill.SpinTarget;
        MasterAudio.PlayedSounds.Clear();
        List<float> turns = new List<float>();
        for (int second = 0; second < 120; second++)
        {
            // The angle the blades turn in each one-second sample is recorded for 120 seconds.
            Quaternion last = blades.localRotation;
            Engine.Run(1f);
            turns.Add(Quaternion.Angle(last, blades.localRotation));
        }

        // Quaternion.Angle caps at 180 degrees, so turning more than 90 degrees in a second marks
        // a fast phase.
        Assert.Contains(turns, t => t < 0.5f); // resting phases
        Assert.Contains(turns, t => t > 90f); // fast phases
        Assert.Contains(turns, t => t > 10f && t < 50f); // speeding up or slowing down
        Assert.Contains("SFX_Windmill_Creak", MasterAudio.PlayedSounds);
        Assert.Contains("SFX_Windmill_Loop", MasterAudio.PlayedSounds);
        Assert.Empty(Engine.Errors);
    }
}
