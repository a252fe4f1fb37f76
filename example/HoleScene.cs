/*
 * Builds a playable golf hole in code and steps the engine until it is ready to use. Load passes a
 * fresh instance to the caller's configure callback, so the public settings (size, seed,
 * positions, pond, tree, intro, view) must be changed there, before Build reads them. Build
 * creates the GameScene first, because Course and Hole are read from it. It then creates the UI,
 * terrain, ball, cup, props, camera and, if asked, the wired in-game view. The terrain signals
 * completion through OnTerrainCreated, and Load waits for that flag before PlaceCup and PlantTree
 * raycast the combined hit meshes; the static CreateConfig also supplies MenuScene's terrains.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The hole scene as Unity's scene and asset files would hold it: the terrain config and its prefabs, the game scene, the sun,
// a generated terrain painted with a green (and a pond; optionally an out-of-bounds row and a tree), the out-of-bounds volume
// under and round it, the ball on the tee, the cup (a trigger and a solid floor),
// a windmill and a wind FX spawner, the player camera (with an intro spline if asked), the game UI (tutorial panels, popup),
// an EventSystem and the in-game screen with its fields given objects (SceneFill) and its buttons wired.
public class HoleScene
{
    /// <summary>
    /// Tile indices that Paint writes into TileIndex. They match the Index CreateConfig gives each
    /// tile, and it adds the tiles in this same order, so an index is also the tile's position in
    /// TerrainTiles.
    /// </summary>
    public const int Edge = 0, Fairway = 1, Rough = 2, Rock = 3, Green = 4, Water = 5, OutOfBounds = 6;

    /// <summary>
    /// Handles to what Build creates, filled in as it goes; Course and Hole are taken from
    /// GameScene right after the GameScene object is activated.
    /// </summary>
    public GameScene Scene;
    public GameData Data;
    public CourseData Course;
    public HoleData Hole;
    public TerrainConfig Config;
    public Terrain Terrain;
    public GolfBall Ball;
    public GolfHole Cup;
    public Windmill Windmill;
    public TerrainFXSpawner FXSpawner;
    /// <summary>
    /// Set by OnTerrainCreated; Load waits on it before anything raycasts the terrain.
    /// </summary>
    public bool TerrainCreated;
    public PlayerCamera Camera;
    public TutorialUI Tutorial;
    public TutorialUI SecondaryTutorial;
    public SplineController Intro;
    public GameUI UI;
    public InGameView View;
    /// <summary>
    /// These stay null when WithView is false, because WireView never runs then.
    /// </summary>
    public Button Quit, CourseMenu, Leaderboard, SkipReplay, WatchVideo, VideoOffer; // the view's buttons that are no fields of it

    /// <summary>
    /// Build reads these settings while it runs, so they only take effect when changed in the
    /// configure callback given to Load.
    /// </summary>
    public int Seed = 123456;
    public int Width = 12;
    /// <summary>
    /// Paint's pond is fixed at tiles x 5 to 6, z 1 to 3, so it lies wholly on the terrain only
    /// when Width is at least 7 and Height at least 4.
    /// </summary>
    public int Height = 6;
    public bool WithWater = true;
    public float DetailHeight = 0.5f, DetailNoiseScalar = 0.1f; // 1.5, 0.3 raise rock mounds
    public bool WithOutOfBounds; // the row at z 0..1 is an out-of-bounds tile
    public bool WithTree;
    /// <summary>
    /// PlantTree puts the tree where a ray cast straight down through this point meets the hit
    /// meshes, so x and z choose the spot.
    /// </summary>
    public Vector3 TreePosition = new Vector3(3.5f, 0f, 2.5f);
    public bool WithIntroSpline;
    public bool WithView = true; // the in-game screen
    public string SceneName = "Meadow_1"; // the hole this scene is (Meadow_1 to Meadow_3 in the game's data)
    public Action<HoleScene> BeforeView; // the game's state as the menu left it (a match, the players), set once the GameScene is up
    /// <summary>
    /// Paint takes a tile's centre as BlockX + 0.5, BlockZ + 0.5. The tee (1.5, 2.5) is therefore
    /// the centre of tile (1, 2) and the cup (9.5, 2.5) the centre of tile (9, 2); Paint,
    /// CreateIntro and CreateCamera all measure from these.
    /// </summary>
    public Vector3 TeePosition = new Vector3(1.5f, 0f, 2.5f);
    public Vector3 CupPosition = new Vector3(9.5f, 0f, 2.5f);

    // Builds the scene and steps frames until the terrain is combined and the ball rests on the tee.
    public static HoleScene Load(Action<HoleScene> configure = null)
    {
        HoleScene hole = new HoleScene();
        if (configure != null)
        {
            // Runs before Build so its changes to the settings and to BeforeView are seen.
            configure(hole);
        }
        hole.Build();
        // PlaceCup and PlantTree raycast the combined hit meshes, so they wait until
        // TerrainCreated turns true; 10 is the limit handed to RunUntil.
        Project.RunUntil(() => hole.TerrainCreated, 10f);
        hole.PlaceCup();
        if (hole.WithTree)
        {
            hole.PlantTree();
        }
        // One more frame after the cup and tree are moved, before the hole is handed back.
        Engine.Step(Project.FrameTime);
        return hole;
    }

    private void Build()
    {
        Project.Setup();
        // The config exists before the terrain object so it can be assigned while that object is
        // still inactive.
        Config = CreateConfig();

        Data = Project.Data;
        // Set before the GameScene object is activated below, since the current course and hole
        // are read right after that.
        SceneManager.ActiveScene = SceneName;

        GameObject sceneObject = new GameObject("GameScene");
        // Components added to an inactive object do not run Awake until it is activated, so
        // GameData is in place when the GameScene starts. The terrain, cup, windmill, FX, camera
        // and view repeat this inactive-then-activate pattern.
        sceneObject.SetActive(false);
        Scene = sceneObject.AddComponent<GameScene>();
        Scene.GameData = Data;
        sceneObject.SetActive(true);
        Course = GameScene.CurrentCourse; // the game found its hole by the scene's name
        Hole = GameScene.CurrentHole;

        GameUI ui = UI = new GameObject("GameUI", typeof(GameUI)).GetComponent<GameUI>();
        // Panel parents each tutorial panel under the GameUI and leaves it inactive; the panels
        // are kept in this class's fields as well as on the GameUI.
        ui.TutorialUI = Tutorial = Panel(ui, "TutorialUI");
        ui.SecondaryTutorialUI = SecondaryTutorial = Panel(ui, "SecondaryTutorialUI");
        SceneFill.Fill(ui);
        ui.PopupUI.SetActive(false);

        GameObject sun = new GameObject("Sun");
        sun.AddComponent<Light>().type = LightType.Directional;
        // Light tilted 50 degrees down and turned -30 degrees about the vertical.
        sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);

        // Subscribed before the terrain object is activated, so the creation event cannot fire
        // before the handler is attached; the handler removes itself.
        Terrain.OnTerrainCreated += OnTerrainCreated;
        GameObject terrainObject = new GameObject("Terrain");
        terrainObject.SetActive(false);
        Terrain = terrainObject.AddComponent<Terrain>();
        Terrain.TerrainConfig = Config;
        Terrain.TileWidth = Width;
        Terrain.TileHeight = Height;
        Terrain.SeedNumber = Seed;
        Terrain.DetailHeight = DetailHeight;
        Terrain.DetailNoiseScalar = DetailNoiseScalar;
        terrainObject.SetActive(true);
        // Runs once the terrain is active and recolours whatever direct TerrainBlock children it
        // has at that point.
        Paint();
        CreateOutOfBounds();

        Ball = CreateBall();

        GameObject cup = new GameObject("Cup");
        cup.SetActive(false);
        // The trigger sits at the cup's origin. Build never moves the cup, so it stays at the
        // world origin until PlaceCup sets it on the ground.
        SphereCollider trigger = cup.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = 0.08f;
        Cup = cup.AddComponent<GolfHole>();
        GameObject bottom = new GameObject("CupBottom"); // the cup model's floor: a ball of radius 0.05 rests on it with its centre 0.3 under the rim
        bottom.transform.SetParent(cup.transform, false);
        BoxCollider floor = bottom.AddComponent<BoxCollider>();
        // The floor box spans -0.45 to -0.35, so a ball of radius 0.05 resting on it has its
        // centre at -0.35 + 0.05 = -0.3. Its 0.16 width equals the trigger's diameter.
        floor.center = new Vector3(0f, -0.4f, 0f);
        floor.size = new Vector3(0.16f, 0.1f, 0.16f);
        GameObject flag = new GameObject("Flag");
        flag.transform.SetParent(cup.transform, false);
        // A child of the cup, so it moves when PlaceCup positions the cup.
        Scene.Flag = flag;
        cup.SetActive(true);

        GameObject windmill = new GameObject("Windmill");
        windmill.transform.position = new Vector3(-3f, 0f, 3f);
        windmill.SetActive(false);
        Windmill = windmill.AddComponent<Windmill>();
        GameObject blades = new GameObject("Blades");
        blades.transform.SetParent(windmill.transform, false);
        Windmill.SpinTarget = blades.transform;
        Windmill.CreakSound = "SFX_Windmill_Creak";
        Windmill.SpinLoopSound = "SFX_Windmill_Loop";
        windmill.SetActive(true);

        GameObject fx = new GameObject("WindFX");
        fx.SetActive(false);
        FXSpawner = fx.AddComponent<TerrainFXSpawner>();
        FXSpawner.Particles = fx.AddComponent<ParticleSystem>();
        fx.SetActive(true);

        if (WithIntroSpline)
        {
            CreateIntro();
        }
        Camera = CreateCamera();

        // Unity UI buttons receive pointer input only when an EventSystem exists.
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        if (BeforeView != null)
        {
            // Runs once everything but the in-game view exists, so it can use Scene, Ball, Camera
            // and the rest.
            BeforeView(this);
        }
        if (!WithView)
        {
            return;
        }
        GameObject screen = new GameObject("InGameView", typeof(RectTransform));
        screen.SetActive(false);
        View = screen.AddComponent<InGameView>();
        // The view's objects are filled in first, then the optional panels are hidden and WireView
        // reparents and wires them; only after that is the screen activated.
        SceneFill.Fill(View);
        // Saved hidden in the scene: the view shows them when they apply.
        foreach (GameObject hidden in new[] { View.SecretFoundUI, View.CheatUnlockedUI, View.ChampionshipButtonsGroup, View.MultiplayerButtonsGroup, View.WatchvideoUI })
        {
            hidden.SetActive(false);
        }
        WireView(View);
        screen.SetActive(true);
    }

    // Where the scene keeps the view's buttons and what their onClick calls; the win screens' groups sit in its content.
    private void WireView(InGameView v)
    {
        v.StarSound = "UI_Star";
        v.NewBestSound = "UI_NewBest";
        v.NewCourseSound = "UI_NewCourse";
        // WinUI and the four special groups move into WinUIContent, which decides where their
        // buttons end up, since Wire parents buttons to these groups.
        foreach (GameObject group in new[] { v.WinUI, v.ChampionshipButtonsGroup, v.MultiplayerButtonsGroup, v.SecretFoundUI, v.CheatUnlockedUI })
        {
            group.transform.SetParent(v.WinUIContent.transform, false);
        }
        // Buttons the view holds are passed through; a null first argument makes Wire create one.
        Wire(v.PauseButton, v.transform, v.OnTogglePause);
        Wire(v.RestartButton, v.PauseOptions, v.OnReset);
        Wire(v.MulliganButton, v.PauseOptions, v.OnMulligan);
        // The view has no field for this button, so the created one is kept here for callers to
        // press.
        Quit = Wire(null, v.PauseOptions, v.OnQuit);
        Wire(v.FreePlayNextButton, v.WinUI.transform, v.OnNextHole);
        Wire(v.ChampionshipNextButton, v.ChampionshipButtonsGroup.transform, v.OnNextHole);
        CourseMenu = Wire(null, v.ChampionshipButtonsGroup.transform, v.OnBackToCourseMenu);
        Leaderboard = Wire(null, v.ChampionshipButtonsGroup.transform, v.ViewLeaderboard);
        Wire(v.MPNextButton, v.MultiplayerButtonsGroup.transform, v.OnNextHole);
        Wire(v.SecretNextButton, v.SecretFoundUI.transform, v.GoToSecretHole);
        Wire(v.CheatUnlockedNextButton, v.CheatUnlockedUI.transform, v.OnNextHole);
        SkipReplay = Wire(null, v.ReplayControls.transform, v.OnSkipReplay);
        WatchVideo = Wire(null, v.WatchvideoUI.transform, v.WatchVideo);
        // This button sits directly on the view rather than in WatchvideoUI, so hiding
        // WatchvideoUI does not hide it.
        VideoOffer = Wire(null, v.transform, v.WatchVideoUI);
    }

    /// <summary>
    /// Returns the given button, or a new one named after the handler: v.OnSkipReplay gives
    /// "OnSkipReplayButton". AddListener adds rather than replaces, so wiring a button twice runs
    /// its handler twice.
    /// </summary>
    private static Button Wire(Button button, Transform parent, Action onClick)
    {
        if (button == null)
        {
            button = new GameObject(onClick.Method.Name + "Button", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        }
        button.transform.SetParent(parent, false);
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Creates a panel under the GameUI with a Text child assigned to the TutorialUI, then
    /// deactivates the panel so it starts hidden.
    /// </summary>
    private static TutorialUI Panel(GameUI ui, string name)
    {
        GameObject panel = new GameObject(name);
        panel.transform.SetParent(ui.transform, false);
        TutorialUI tutorial = panel.AddComponent<TutorialUI>();
        tutorial.Text = new GameObject("Text", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        tutorial.Text.transform.SetParent(panel.transform, false);
        panel.SetActive(false);
        return tutorial;
    }

    // The intro: from high over the cup, round to behind the tee.
    private void CreateIntro()
    {
        GameObject target = new GameObject("CameraTarget", typeof(CameraTarget));
        target.transform.position = TeePosition;
        Intro = target.AddComponent<SplineController>();
        Intro.Duration = 2f;
        Intro.AllowFinalNodeLookAt = true;
        // With the default positions the path starts at (9.5, 25, 2.5) above the cup, passes (6,
        // 15, -8) and ends at (-8.5, 10, 2.5) behind the tee.
        Vector3[] points = { CupPosition + new Vector3(0f, 25f, 0f), new Vector3(6f, 15f, -8f), TeePosition + new Vector3(-10f, 10f, 0f) };
        Intro.Nodes = new Transform[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            Intro.Nodes[i] = new GameObject("Node" + i).transform;
            // Each node is parented first and then given a world position, so it keeps that exact
            // position; each is rotated to look at the tee.
            Intro.Nodes[i].SetParent(target.transform, false);
            Intro.Nodes[i].position = points[i];
            Intro.Nodes[i].rotation = Quaternion.LookRotation(TeePosition - points[i]);
        }
    }

    // The camera rig: a pivot on the ball turned towards the cup, the camera behind and above it, the prediction arc,
    // the projectors (impact circle, arc shadow, touch ring) and the tuning curves.
    private PlayerCamera CreateCamera()
    {
        GameObject rig = new GameObject("PlayerCamera");
        rig.SetActive(false);
        rig.transform.position = TeePosition;
        // Pitch 45 and yaw 90 face the pivot along +x. With the default tee (1.5, 2.5) and cup
        // (9.5, 2.5), that points straight at the cup.
        rig.transform.rotation = Quaternion.Euler(45f, 90f, 0f);
        PlayerCamera cam = rig.AddComponent<PlayerCamera>();
        cam.Ball = Ball;
        cam.LookTarget = new GameObject("LookTarget").transform;
        cam.LookTarget.SetParent(rig.transform, false);
        cam.CameraObj = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
        cam.CameraObj.transform.SetParent(rig.transform, false);
        // Pulling the camera back along the pivot's local z by the PlayerCamera's own IdleHeight
        // puts it behind the ball and, with the 45-degree pitch, above it.
        cam.CameraObj.transform.localPosition = new Vector3(0f, 0f, -cam.IdleHeight);
        cam.PredictionArc = new GameObject("PredictionArc", typeof(LineRenderer)).GetComponent<LineRenderer>();
        cam.PredictionArc.transform.SetParent(rig.transform, false);
        cam.ImpactProjector = Projector(rig.transform, "ImpactProjector");
        cam.TouchProjector = Projector(rig.transform, "TouchProjector");
        // The arc shadow projector hangs under its own unparented object rather than the rig, so
        // it does not move with the rig.
        cam.ArcLineShadowProjector = Projector(new GameObject("ArcLineShadow").transform, "ArcLineShadowProjector");
        // Straight lines from (0, 0) to (1, 1), so these four curves pass their input through
        // unchanged.
        cam.AimAmountCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        cam.AimAmountCurvePortrait = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        cam.PullBackCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        cam.ControllerAxisCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // This curve is 1 at both ends and 0 at the midpoint. The circle curve dips only to 0.3,
        // and the power-shot fade holds 1 up to 1, then falls to 0 at 2.
        cam.RiskyShotCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f), new Keyframe(1f, 1f));
        cam.RiskyShotCircleCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0.3f), new Keyframe(1f, 1f));
        cam.PowerShotFadeCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f), new Keyframe(2f, 0f));
        cam.BallReadySound = "SFX_Ball_Ready";
        rig.SetActive(true);
        // The ground plane that pinch pans are cast on.
        GameObject look = new GameObject("LookTestPlane");
        look.layer = Project.LookTest;
        BoxCollider plane = look.AddComponent<BoxCollider>();
        plane.isTrigger = true;
        // A flat trigger, 200 by 200, at the origin on the LookTest layer, far wider than the
        // default 12 by 6 terrain.
        plane.size = new Vector3(200f, 0.01f, 200f);
        return cam;
    }

    private static Projector Projector(Transform parent, string name)
    {
        Projector projector = new GameObject(name, typeof(Projector)).GetComponent<Projector>();
        projector.transform.SetParent(parent, false);
        projector.material = new Material();
        projector.material.SetColor("_Color", Color.white);
        return projector;
    }

    private void OnTerrainCreated(Terrain terrain)
    {
        // Unsubscribes first so later creation events do not reach this instance, then raises the
        // flag Load waits on.
        Terrain.OnTerrainCreated -= OnTerrainCreated;
        TerrainCreated = true;
    }

    // What the level editor saved: a green round the cup and a pond between the tee and the green.
    private void Paint()
    {
        foreach (TerrainBlock block in Terrain.GetComponentsInChildren<TerrainBlock>())
        {
            if (block.IsSplit || block.transform.parent != Terrain.transform)
            {
                continue;
            }
            // dx and dz run from the block centre to the cup. With the cup at (9.5, 2.5), tile (8,
            // 1) gives 1 + 1 = 2 < 2.5 and turns green, while tile (7, 2) gives 4 and does not.
            // The green is the 3 by 3 square at x 8 to 10, z 1 to 3.
            float dx = block.BlockX + 0.5f - CupPosition.x, dz = block.BlockZ + 0.5f - CupPosition.z;
            if (dx * dx + dz * dz < 2.5f)
            {
                block.TileIndex = Green;
            }
            else if (WithWater && block.BlockX >= 5 && block.BlockX <= 6 && block.BlockZ >= 1 && block.BlockZ <= 3)
            {
                // Green is tested first, so it wins over the pond and the out-of-bounds row; the
                // pond covers the six tiles at x 5 to 6, z 1 to 3.
                block.TileIndex = Water;
            }
            else if (WithOutOfBounds && block.BlockZ == 0)
            {
                // The default green starts at z 1, so it leaves this z 0 row whole.
                block.TileIndex = OutOfBounds;
            }
            else
            {
                // Untouched blocks skip UpdateSurface; only repainted blocks rebuild their
                // surface.
                continue;
            }
            block.UpdateSurface();
        }
    }

    // The out-of-bounds volume: a trigger slab under the terrain reaching far past its edges, so a shot off the course falls
    // into it, while the ground (and the pond's bed) over the terrain stays above it.
    private void CreateOutOfBounds()
    {
        GameObject oob = new GameObject("OutOfBoundsVolume");
        oob.layer = Project.OutOfBounds;
        // For the default 12 by 6 terrain the slab is centred at (6, -8, 3). Being 10 high, its
        // top lies at y -3, and at 412 by 406 across it reaches 200 past each edge.
        oob.transform.position = new Vector3(Width * 0.5f, -8f, Height * 0.5f);
        BoxCollider box = oob.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(Width + 400f, 10f, Height + 400f);
    }

    // The cup sits on the ground at its place, found on the combined hit meshes.
    private void PlaceCup()
    {
        RaycastHit hit;
        Vector3 pos = CupPosition;
        // The ray starts 20 above the cup position and runs 40 down, masked to the EditorOnly
        // layer CreateConfig gives the TerrainBlock and TerrainHits prefabs; without a hit the cup
        // keeps CupPosition's own y.
        if (Physics.Raycast(pos + Vector3.up * 20f, Vector3.down, out hit, 40f, 1 << Project.EditorOnly))
        {
            pos.y = hit.point.y;
        }
        Cup.transform.position = pos;
    }

    // A tree on the ground, left under the terrain by the combine: a "Tree"-layer trigger round its trunk and crown.
    private void PlantTree()
    {
        RaycastHit hit;
        Physics.Raycast(TreePosition + Vector3.up * 20f, Vector3.down, out hit, 40f, 1 << Project.EditorOnly);
        GameObject tree = new GameObject("Tree");
        tree.SetActive(false);
        tree.layer = Project.Tree;
        tree.transform.SetParent(Terrain.transform, false);
        // Parented to the terrain, then moved to the ray's hit point in world space.
        tree.transform.position = hit.point;
        BoxCollider trigger = tree.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = new Vector3(0f, 1f, 0f);
        // The trigger spans 0 to 2 above the hit point and 0.8 across.
        trigger.size = new Vector3(0.8f, 2f, 0.8f);
        TerrainProp prop = tree.AddComponent<TerrainProp>();
        prop.MainMesh = new GameObject("TreeMesh", typeof(MeshRenderer));
        prop.MainMesh.transform.SetParent(tree.transform, false);
        prop.BounceSound = "SFX_Tree_Bounce";
        prop.ImpactSound = "SFX_Tree_Leaves";
        prop.PassTroughEnergyLossScalar = 0.5f;
        tree.SetActive(true);
    }

    private GolfBall CreateBall()
    {
        GameObject ball = new GameObject("Ball");
        ball.SetActive(false);
        // Starts 3 above the tee and falls onto it once physics runs.
        ball.transform.position = TeePosition + Vector3.up * 3f;
        // A SphereCollider's default radius is 0.5, so the 0.1 scale gives a ball of world radius
        // 0.05, the size the cup's floor is built for.
        ball.transform.localScale = Vector3.one * 0.1f;
        SphereCollider sphere = ball.AddComponent<SphereCollider>();
        ball.AddComponent<Rigidbody>().drag = 0.05f;
        MeshRenderer renderer = ball.AddComponent<MeshRenderer>();
        GolfBall golfBall = ball.AddComponent<GolfBall>();
        golfBall.Collider = sphere;
        golfBall.Renderer = renderer;
        GameObject highlighted = new GameObject("NonHighlightedBall");
        highlighted.transform.SetParent(ball.transform, false);
        golfBall.NonHighlightedBall = highlighted;
        GameObject shadow = new GameObject("FakeShadow");
        shadow.transform.SetParent(ball.transform, false);
        golfBall.FakeShadow = shadow.transform;
        golfBall.WaterShootFX = Particles("WaterShootFX");
        golfBall.HitBallSound = "SFX_Hit";
        golfBall.HitBallStrongSound = "SFX_Hit_Strong";
        golfBall.HitBallWeakSound = "SFX_Hit_Weak";
        golfBall.PuttSound = "SFX_Putt";
        golfBall.PuttWeakSound = "SFX_Putt_Weak";
        golfBall.BallRollSound = "SFX_Ball_Roll";
        golfBall.TreePassSound = "SFX_Tree_Pass";
        golfBall.BounceSound = "SFX_Bounce";
        golfBall.PassThroughEnergyLoss = 0.3f;
        golfBall.NightTimeMaterial = new Material();
        ball.SetActive(true);
        return golfBall;
    }

    // The terrain config prefab with its tiles, surfaces and block prefabs.
    public static TerrainConfig CreateConfig()
    {
        GameObject configObject = Engine.Prefab("TerrainConfig");
        TerrainConfig config = configObject.AddComponent<TerrainConfig>();
        config.SourceTexture = new Texture2D(256, 256);
        config.TextureSourceWidth = 256;
        config.TextureSourceHeight = 256;
        config.TileWidth = 64;
        // TerrainBlock and TerrainHits use the EditorOnly layer PlaceCup and PlantTree raycast.
        // Walls and the combined visible mesh stay on layer 0; TerrainHits has no renderer and
        // TerrainMesh no collider.
        config.TerrainBlockPrefab = BlockPrefab(config, "TerrainBlock", Project.EditorOnly, true, true);
        config.TerrainHitsCombinedPrefab = BlockPrefab(config, "TerrainHits", Project.EditorOnly, true, false);
        config.TerrainWallsCombinedPrefab = BlockPrefab(config, "TerrainWalls", 0, true, true);
        config.TerrainBlockCombinedPrefab = BlockPrefab(config, "TerrainMesh", 0, false, true);
        config.ShadowMeshPrefab = MeshPrefab("ShadowMesh", 0);
        config.CornerShadowMeshPrefab = MeshPrefab("CornerShadowMesh", 0);
        config.TerrainShadowMenuReplacement = Engine.Prefab("TerrainShadowMenu", typeof(MeshRenderer));

        MeshFilter greenFringe = MeshPrefab("GreenFringe", 0);
        // Tiles are added with Index 0 to 6 in ascending order, the same values as this class's
        // tile constants.
        config.TerrainTiles.Add(Tile(TerrainTile.ETileType.Edge, 0, Surface("Edge", 0.5f, 0.6f)));
        config.TerrainTiles.Add(Tile(TerrainTile.ETileType.Grass, 1, Surface("Fairway", 0.6f, 0.5f)));
        SurfaceData rough = Surface("Rough", 0.9f, 0.3f);
        rough.CanSpawnGrass = true;
        rough.GrassParticles = Particles("GrassParticles");
        rough.GrassParticles.startSize = 0.3f;
        rough.GrassParticlesProbability = 0.5f;
        rough.RollExtraFriction = 2f;
        config.TerrainTiles.Add(Tile(TerrainTile.ETileType.Grass, 2, rough));
        config.TerrainTiles.Add(Tile(TerrainTile.ETileType.Rock, 3, Surface("Rock", 0.5f, 0.7f)));
        SurfaceData green = Surface("Green", 0.3f, 0.2f);
        green.StickToSurface = true;
        green.RestPriority = 2;
        green.AllowsRiskyShot = false;
        green.PitchMultiplier = 0f; // putts roll
        TerrainTile greenTile = Tile(TerrainTile.ETileType.CutGrass, 4, green);
        greenTile.FringeMesh = greenFringe;
        // The green draws its fringe mesh where it meets Grass or None tiles; the other tiles keep
        // Tile's empty list.
        greenTile.FringeAgainst = new[] { TerrainTile.ETileType.Grass, TerrainTile.ETileType.None };
        config.TerrainTiles.Add(greenTile);
        SurfaceData water = Surface("Water", 0.5f, 0f);
        // Replaces the "SFX_Impact_Water" name Surface gave it.
        water.ImpactSound = "SFX_Splash";
        TerrainTile waterTile = Tile(TerrainTile.ETileType.Water, 5, water);
        waterTile.Block = WaterBlockPrefab(config);
        config.TerrainTiles.Add(waterTile);
        config.TerrainTiles.Add(Tile(TerrainTile.ETileType.OutOfBounds, 6, Surface("OutOfBounds", 0.6f, 0.3f)));
        return config;
    }

    private static TerrainTile Tile(TerrainTile.ETileType type, int index, SurfaceData surface)
    {
        // FringeAgainst starts as an empty array, so tiles that do not fringe still have a
        // non-null list.
        return new TerrainTile { TileType = type, Index = index, SurfaceData = surface, FringeAgainst = new TerrainTile.ETileType[0] };
    }

    private static SurfaceData Surface(string name, float friction, float bounciness)
    {
        // Friction sets both static and dynamic friction of a new PhysicMaterial. Sounds and FX
        // prefabs are named from the surface, so "Rough" gives "SFX_Impact_Rough" and a
        // "RoughShootFX" prefab.
        return new SurfaceData
        {
            Name = name,
            Material = new PhysicMaterial(name) { dynamicFriction = friction, staticFriction = friction },
            Bounciness = bounciness,
            BounceAngleLoss = 0.3f,
            RestPriority = 1,
            AllowsRiskyShot = true,
            RiskyShotStrengthMultiplier = 1.2f,
            RiskyShotInaccuracyMultiplier = 2f,
            ImpactSound = "SFX_Impact_" + name,
            ShootSound = "SFX_Shoot_" + name,
            ShootFX = Particles(name + "ShootFX"),
            ImpactFX = Particles(name + "ImpactFX")
        };
    }

    private static ParticleSystem Particles(string name)
    {
        return Engine.Prefab(name).AddComponent<ParticleSystem>();
    }

    private static MeshFilter MeshPrefab(string name, int layer)
    {
        // The MeshRenderer is added before the MeshFilter, and callers reach the object through
        // the returned filter.
        GameObject go = Engine.Prefab(name);
        go.layer = layer;
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<MeshFilter>();
    }

    private static TerrainBlock BlockPrefab(TerrainConfig config, string name, int layer, bool collider, bool renderer)
    {
        MeshFilter filter = MeshPrefab(name, layer);
        TerrainBlock block = filter.gameObject.AddComponent<TerrainBlock>();
        block.Config = config;
        block.Filter = filter;
        // MeshPrefab always adds a MeshRenderer, so renderer false only leaves Renderer
        // unassigned; collider true adds a MeshCollider as MeshHits.
        block.Renderer = renderer ? filter.GetComponent<Renderer>() : null;
        block.MeshHits = collider ? filter.gameObject.AddComponent<MeshCollider>() : null;
        return block;
    }

    private static WaterBlock WaterBlockPrefab(TerrainConfig config)
    {
        WaterBlock block = Engine.Prefab("WaterBlock").AddComponent<WaterBlock>();
        block.UID = "Water";
        // "Water" is the replacement and "WaterLow" its LowQualityVersion.
        block.Replacement = WaterReplacementPrefab(config, "Water");
        block.Replacement.LowQualityVersion = WaterReplacementPrefab(config, "WaterLow").gameObject;
        return block;
    }

    private static WaterBlockReplacement WaterReplacementPrefab(TerrainConfig config, string name)
    {
        GameObject root = Engine.Prefab(name);
        WaterBlockReplacement water = root.AddComponent<WaterBlockReplacement>();
        root.AddComponent<TerrainBlock>().Config = config;
        // Only the Surface child sits on the Water layer and gets a MeshCollider; Fringes and
        // Edges stay on layer 0 without colliders.
        water.Filter = Child(root, "Surface", Project.Water);
        water.Filter.gameObject.AddComponent<MeshCollider>();
        water.FringesFilter = Child(root, "Fringes", 0);
        water.EdgesFilter = Child(root, "Edges", 0);
        return water;
    }

    private static MeshFilter Child(GameObject parent, string name, int layer)
    {
        // Like MeshPrefab, but parented under the given object.
        GameObject go = Engine.Prefab(name);
        go.transform.SetParent(parent.transform, false);
        go.layer = layer;
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<MeshFilter>();
    }
}
