/*
 * Simulates a golf shot from launch to its end: free flight with bounces and wind, a scripted
 * ground roll, trees, water, out-of-bounds areas, the hole, and coming to rest. Each frame Update
 * runs one of three modes. It sinks the ball into the hole once _hole is set. It runs a kinematic
 * roll driven by _puttingVelocity while _wasStuckLastFrame is set. Otherwise it lets the rigidbody
 * fly and adds roll friction and wind. Unity's collision and trigger callbacks switch between
 * these modes and call Rest or the water and out-of-bounds coroutines. In online games a static
 * LastShot stores time samples every 0.4 s plus the end event, and SyncShotTimeData replays them.
 * Launch starts a shot; Reset, ResetBallToLaunchPos and MovePosition put the ball back.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using ExtensionMethods;
using UnityEngine;

public class GolfBall : MonoBehaviour
{
    /// <summary>
    /// Hole the ball is dropping into, assigned by StartEnteringHole. A non-null value switches
    /// Update into the sinking path and makes CanAim false. Reset and MovePosition clear it.
    /// </summary>
    [SerializeField]
    private GolfHole _hole;

    /// <summary>
    /// Simulated velocity for the scripted ground roll. While rolling, the rigidbody is kinematic
    /// and this vector moves the ball. It is zeroed when the roll hands back to physics, at rest,
    /// and on launch and reset.
    /// </summary>
    private Vector3 _puttingVelocity;

    /// <summary>
    /// Rigidbody velocity saved at the end of the previous Update. OnCollisionEnter uses it as the
    /// pre-impact velocity because the physics step has already resolved the contact by the time
    /// the callback runs. StartEnteringHole uses it to pick the hole sound.
    /// </summary>
    private Vector3 _velocity;
    /// <summary>
    /// Downward speed used while the ball drops to the bottom of the hole. It starts as the
    /// absolute vertical speed at entry and grows each frame by -Physics.gravity.y * dt, for
    /// example by 9.81 * 0.02 ≈ 0.196 at 50 fps.
    /// </summary>
    private float _yVel;
    /// <summary>
    /// Default hit and putt sounds. Launch plays one of them only when the launch surface supplied
    /// no override sound.
    /// </summary>
    [SoundGroup] public string HitBallSound;
    [SoundGroup] public string HitBallStrongSound;
    [SoundGroup] public string HitBallWeakSound;
    [SoundGroup] public string PuttSound;
    [SoundGroup] public string PuttWeakSound;

    [SoundGroup] public string BallRollSound;

    /// <summary>
    /// Sample n of a shot is due at _launchTime + n * 0.4. For example, with 3 samples stored the
    /// next is due 1.2 s after launch, both when recording and when replaying.
    /// </summary>
    private const float TIME_PER_UPDATE = .4f; //Update every X seconds

    /// <summary>
    /// Horizontal speed at hole entry, used as the speed toward the hole centre. Update floors it
    /// at 1 unit/s.
    /// </summary>
    private float _lastVelocity = 1f;
    public float MinStrength = 2f;
    public float MaxStrength = 15f;
    public float MaxPuttStrength = 5f;
    public float MinShootPitch = 31f;
    public float MaxShootPitch = 30f;

    [SoundGroup] public string TreePassSound;
    [SoundGroup] public string BounceSound;
    /// <summary>
    /// Launch time. Collision handling ignores the first 0.1 s after it, friction damping waits 0.2
    /// s, and shot samples are timed from it.
    /// </summary>
    private float _launchTime;
    /// <summary>
    /// Position the ball returns to after water or out of bounds. It is also the height reference
    /// for wind strength.
    /// </summary>
    private Vector3 _launchPos;

    private Rigidbody _rigid;
    private SphereCollider _collider;
    [SoundGroup] public string EnterHoleSound = "EnterHole";
    [SoundGroup] public string EnterHoleFastSound = "SFX_Ball_Enter_Hole_Fast";
    /// <summary>
    /// Compared against the full 3D pre-impact speed. At or below this value the normal hole sound
    /// plays; above it the fast sound plays.
    /// </summary>
    public float EnterHoldFastSpeed = 7f;
    /// <summary>
    /// In OnCollisionStay, total speed below this value switches to the scripted roll. Vertical
    /// speed below it does the same, but only on StickToSurface surfaces.
    /// </summary>
    public float MinBounceSpeed = 2f;
    public float StickyDrag = .3f;
    /// <summary>
    /// Speed threshold for stopping. The roll mode compares horizontal speed against it, and half
    /// of it counts as nearly stopped.
    /// </summary>
    public float RestSpeed = .5f;
    public float MinTimeToRest = .5f; //Have to stay below RestSpeed for this long
    private bool _inWater;
    private bool _outOfBounds;
    /// <summary>
    /// Set on the first downward-moving impact more than 0.1 s after launch, and cleared by Launch.
    /// </summary>
    private bool _doneFirstBounce;
    [Range(0, 1)]
    public float PassThroughEnergyLoss;
    /// <summary>
    /// Last transform the ball touched. The roll mode passes it to Rest when it stops without a
    /// fresh ground hit.
    /// </summary>
    private Transform _lastCollision;

    public Rigidbody RigidBody
    {
        get { return _rigid; }
    }

    public bool DoneFirstBounce
    {
        get { return _doneFirstBounce; }
    }

    public TerrainBlock CurrentBlock
    {
        get { return _currentBlock; }
    }

    /// <summary>
    /// True only once the ball has reached the bottom of the hole. InHole is already true from the
    /// moment the ball enters the trigger.
    /// </summary>
    public bool GotHole
    {
        get { return _gotHole; }
    }

    /// <summary>
    /// Block the ball was launched from. ResetBallToLaunchPos and MovePosition restore it as the
    /// current block.
    /// </summary>
    private TerrainBlock _lastBlock;
    /// <summary>
    /// True until the first Launch after a Reset. While it is true, ResetBallToLaunchPos does
    /// nothing and the water sinking loop stops.
    /// </summary>
    private bool _atTee = true;

    [SerializeField]
    private TerrainBlock _currentBlock;
    /// <summary>
    /// False only while a shot is in flight. AddShotTimeData records nothing once it is true, and
    /// Rest compares its old value to fire surface stats once per landing.
    /// </summary>
    private bool _atRest = true;

    /// <summary>
    /// Returns true when the rigidbody sleeps and the scripted roll speed is below sqrt(0.1) ≈
    /// 0.32.
    /// </summary>
    public bool IsResting()
    {
        //Because we use ball.IsSleeping for the atRest, we may miss super short putts
        //Also check that its not a putt. That way we'll still register golf balls that need to move off of slopes
        return RigidBody.IsSleeping() && _puttingVelocity.sqrMagnitude < .1f;
    }

    /// <summary>
    /// Index of the last replayed shot sample. The value -1 makes the first sync target sample 0 at
    /// _launchTime.
    /// </summary>
    private int _lastSyncedShotDataIndex = -1;

    //How a recorded shot ended (MatchData.ShotData.Event)
    public enum EventType
    {
        /// <summary>
        /// Values are stored as ints in LastShot.Event. At the end of a replay, SyncShotTimeData
        /// sends HAS_HOLE and OUT_OF_BOUNDS to their own handlers; values that are neither those
        /// nor counted by LastShot.HitWater end in Rest(null).
        /// </summary>
        NONE = 0,
        HAS_HOLE = 1,
        WATER = 2,
        OUT_OF_BOUNDS = 3
    }

    public delegate void OnLaunchedDelegate();

    /// <summary>
    /// Static, so it is shared by every ball. Launch raises it last, after the physics state,
    /// effects and sounds are set.
    /// </summary>
    public static OnLaunchedDelegate OnLaunched;

    public delegate void OnOutOfBoundsDelegate();

    /// <summary>
    /// Raised by DoOutOfBounds after the ball has slept (when that wait is requested) and before
    /// the 0.5 s pause and reset to the launch position.
    /// </summary>
    public static OnOutOfBoundsDelegate OnOutOfBounds;

    public Renderer Renderer;

    public GameObject NonHighlightedBall;

    /// <summary>
    /// Unparented in Start, so the rotations applied to the rolling ball do not carry it.
    /// UpdateFakeShadow keeps it 1 unit above the ball centre.
    /// </summary>
    public Transform FakeShadow;
    /// <summary>
    /// Inspector-assigned collider whose radius times the local scale sets how high the ball sits
    /// above a ground hit. Enabling and disabling go through _collider.
    /// </summary>
    public SphereCollider Collider;
    /// <summary>
    /// _wasStuckLastFrame selects the scripted roll mode. _movingOnGround is set by the collision
    /// callbacks, which run in the physics step before Update, and is cleared at the end of each
    /// Update; while it is set, wind is skipped.
    /// </summary>
    private bool _wasStuckLastFrame, _movingOnGround;
    private float _normalDrag;
    /// <summary>
    /// Seconds spent in roll mode below RestSpeed (_timeAtRestSpeed) and below half of RestSpeed
    /// (_timeAtStop). Both reset whenever speed rises again, in flight mode, and on launch.
    /// </summary>
    private float _timeAtRestSpeed;
    private float _timeAtStop;

    [System.NonSerialized]
    public Transform Transform; //Exposed publically for performance

    /// <summary>
    /// Static record of the current shot, shared by all balls. Launch replaces it in live online
    /// play, and SetReplayShotData replaces it for a replay.
    /// </summary>
    static public MatchData.ShotData LastShot = new MatchData.ShotData();

    /// <summary>
    /// Vector from the ball to the hole at entry. Its horizontal perpendicular is the spin axis
    /// while the ball sinks.
    /// </summary>
    private Vector3 _dirToHole;
    private bool _gotHole;
    /// <summary>
    /// Set by MovePosition so a running FallIntoWater stops without teleporting the ball back to
    /// the launch position. The coroutine or Launch clears it.
    /// </summary>
    private bool _forceRest;

    private void Awake()
    {
        Transform = transform;
        // The handler is removed in OnDestroy so the terrain-created event holds no destroyed
        // ball.
        Terrain.OnTerrainCreated += OnTerrainCreated;
    }

    private void OnDestroy()
    {
        Terrain.OnTerrainCreated -= OnTerrainCreated;
    }

    private void OnTerrainCreated(Terrain terrain)
    {
        // Each newly built terrain re-seats the ball on the ground in its tee state.
        Reset();
    }

    private void Start()
    {
        // The rigidbody and collider are fetched here before Reset uses them to seat the ball.
        _rigid = GetComponent<Rigidbody>();
        _collider = GetComponent<SphereCollider>();

        FakeShadow.parent = null;
        if (!QualitySettingData.GetQualityInfo().EnableBallShadow)
        {
            FakeShadow.gameObject.SetActive(false);
        }

        Reset();

        if (GameScene.CurrentCourse != null && GameScene.CurrentCourse.IsNightTime)
        {
            // An instantiated copy is assigned, so only this renderer gets the night material and
            // the original asset is untouched.
            Renderer.sharedMaterial = Object.Instantiate(NightTimeMaterial);
        }
    }

    void Update()
    {
        // Hole mode: the ball is moved by script rather than physics until it reaches the bottom
        // of the hole.
        if (_hole != null)
        {
            if (!_gotHole)
            {
                Vector3 p = Transform.position;
                Vector3 holePos = _hole.transform.position;
                float distanceXZ = p.DistanceXZ(holePos);
                // First the ball slides toward the hole origin at max(_lastVelocity, 1) units/s
                // until it is within 0.1 horizontally. For example, 3 units/s at dt 0.02 moves it
                // 0.06 per frame.
                if (distanceXZ > .1f)
                {
                    p = Vector3.MoveTowards(p, holePos, Mathf.Max(_lastVelocity, 1f) * Time.deltaTime);
                }
                else
                {
                    // Once centred, the ball is pinned to the hole axis and dropped to 0.3 below
                    // the hole origin at the accelerating _yVel.
                    p.x = holePos.x;
                    p.z = holePos.z;
                    float bottomOfHole = holePos.y - .3f;
                    p.y = Mathf.MoveTowards(p.y, bottomOfHole, _yVel * Time.deltaTime);
                    _yVel -= Physics.gravity.y * Time.deltaTime;

                    if (p.y <= bottomOfHole)
                    {
                        // Setting _gotHole stops this block from running again. The win callbacks
                        // fire only outside replays.
                        _gotHole = true;
                        if (!GameScene.WatchingReplay)
                        {
                            //Actual calls to end the game
                            if (GameScene.OnHoleWon != null)
                            {
                                GameScene.OnHoleWon(_hole, null);
                            }
                            if (GameScene.OnHolePostWon != null)
                            {
                                GameScene.OnHolePostWon(_hole);
                            }
                        }
                    }
                }

                // Turns this frame's displacement into a per-second speed; the dt check avoids
                // dividing by zero when time is paused. The spin is then speed * 200 * dt degrees,
                // so 2 units/s gives 400°/s.
                Vector3 dir = (p - Transform.position);
                if (Time.deltaTime > 0)
                {
                    dir /= Time.deltaTime;
                }
                float dist = dir.magnitude;
                Vector3 rollAxis = -Vector3.Cross(_dirToHole.normalized, Vector3.up);
                Transform.RotateAround(p, rollAxis, dist * 200f * Time.deltaTime);

                Transform.position = p;
            }
        }
        else if (_wasStuckLastFrame) //May need to push us down
        {
            bool stuck = false;

            //We check these again cause the RigidBody is set as kinematic
            //and we're using RigidBody.velocity to hold its simulated velocity
            _wasStuckLastFrame = false;
            if (!_rigid.IsSleeping() || _puttingVelocity.sqrMagnitude > Mathf.Epsilon)
            {
                // Rest timers use horizontal speed from the previous frame, before this frame's
                // friction is applied.
                if (MyExtensions.magnitudeXZ(_puttingVelocity) < RestSpeed)
                {
                    _timeAtRestSpeed += Time.deltaTime;
                    if (MyExtensions.magnitudeXZ(_puttingVelocity) < RestSpeed * .5f)
                    {
                        _timeAtStop += Time.deltaTime;
                    }
                    else
                    {
                        _timeAtStop = 0;
                    }
                }
                else
                {
                    _timeAtRestSpeed = 0;
                    _timeAtStop = 0;
                }
                //Shoot it straight up, in case we're missing some collision geometry
                int mask = MiscHelper.GetLayerMask("EditorOnly");
                RaycastHit hit;
                // The ray starts 1 unit above the ball centre and reaches 1 unit below it, on the
                // "EditorOnly" layer mask used for ground throughout this class.
                if (Physics.Raycast(Transform.position + Vector3.up, Vector3.down, out hit, 2f, mask))
                {
                    // The next position uses the velocity from before any deflection, so a tree
                    // hit changes direction from the next frame on.
                    Vector3 translation = _puttingVelocity * Time.deltaTime;
                    Vector3 newPos = Transform.position + translation;
                    //Deflect off trees and other blocking static objects
                    //might not want to include 'EditorOnly', as it might have 'Default' on it
                    mask = MiscHelper.GetLayerMask("Tree") |
                           MiscHelper.GetLayerMask("Default");
                    RaycastHit hitHoriz;
                    // The horizontal probe starts 0.1 above the ball centre and is exactly one
                    // frame's step long, so it only catches obstacles this step would reach.
                    if (Physics.Raycast(
                        Transform.position + new Vector3(0, .1f, 0), _puttingVelocity.normalized, out hitHoriz,
                        translation.magnitude, mask))
                    {
                        _puttingVelocity = MathHelper.Vector3Deflect(_puttingVelocity, hitHoriz.normal);
                    }

                    // Height is taken from the ground hit rather than from the velocity: the ball
                    // sits radius * scale above the hit point.
                    newPos.y = hit.point.y + Collider.radius * Transform.localScale.y;
                    Vector3 oldPos = Transform.position;
                    _rigid.MovePosition(newPos);
                    Transform.position = newPos;
                    Vector3 movedDir = newPos - oldPos;
                    float dist = movedDir.magnitude;
                    movedDir.Normalize();
                    Vector3 rollAxis = -Vector3.Cross(movedDir, Vector3.up);
                    // No dt factor here because dist is already this frame's distance. For
                    // example, 0.05 units gives a 10° turn.
                    Transform.RotateAround(Transform.position, rollAxis, dist * 200f);
                    _lastCollision = hit.transform;

                    //don't use tile, as it resets quickly
                    TerrainBlock collisionBlock = hit.transform.GetComponentInParent<TerrainBlock>();
                    if (collisionBlock != null)
                    {
                        Terrain terrain = collisionBlock.GetComponentInParent<Terrain>();
                        if (terrain != null)
                        {
                            SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(collisionBlock.TileIndex);
                            if (surface != null)
                            {
                                // Roll mode continues only on a terrain block that has surface
                                // data.
                                _wasStuckLastFrame = true;
                                // A still-dynamic rigidbody is in its first roll frame, so its
                                // physics velocity becomes the roll velocity.
                                if (!RigidBody.isKinematic)
                                {
                                    _puttingVelocity = RigidBody.velocity;
                                }

                                if (surface.Material != null)
                                {
                                    // Friction is the average of the surface and ball materials.
                                    // Rain scales it by the regular or putting scalar and caps it
                                    // at 1.
                                    float friction = .5f * (surface.Material.dynamicFriction +
                                                             Collider.material.dynamicFriction);
                                    if (RainObject.RainInstance != null)
                                    {
                                        friction =
                                            Mathf.Min(1f, friction * (!surface.StickToSurface ? RainObject.RainInstance.FrictionScalar : RainObject.RainInstance.PuttingFrictionScalar));
                                    }

                                    float velocity = _puttingVelocity.magnitude;
                                    // Cubic friction decay: speed *= 1 - f³ * 25 * dt. For
                                    // example, f = 0.4 at dt 0.02 gives 0.064 * 25 * 0.02 = 0.032,
                                    // a 3.2% loss per frame. When f³ * 25 * dt reaches 1 or more,
                                    // the Max clamp stops the ball.
                                    velocity -= (friction * friction * friction * 25f * Time.deltaTime) * velocity;
                                    velocity = Mathf.Max(0, velocity);
                                    _puttingVelocity = _puttingVelocity.normalized * velocity;
                                    if (velocity == 0)
                                    {
                                        // A dead stop adds this frame's time again, so it counts
                                        // toward resting faster.
                                        _timeAtRestSpeed += Time.deltaTime;
                                        _timeAtStop += Time.deltaTime;
                                    }
                                }

                                RigidBody.isKinematic = true;
                                RigidBody.velocity = _puttingVelocity;
                            }
                        }
                    }

                    // Slope pull for any ground that is not flat. normalFallDir points down the
                    // slope along the surface, and its x and z are multiplied by its own negated
                    // (negative) y, so steeper slopes pull harder sideways.
                    if (hit.normal.y < 1)
                    {
                        Quaternion normalRotation = Quaternion.LookRotation(hit.normal);
                        normalRotation *= Quaternion.Euler(90, 0, 0);
                        //http://forum.unity3d.com/threads/rotating-a-direction-vector-by-a-quaternion.112476/
                        Vector3 normalFallDir = normalRotation * Vector3.forward;
                        normalFallDir.x *= -normalFallDir.y;
                        normalFallDir.z *= -normalFallDir.y;
                        // iTween's ease-out-circ turns (1 - normal.y) * 4 into a 0–1 scale that is
                        // full from normal.y 0.75 down. For example, normal.y 0.95 gives t = 0.2
                        // and a scale of sqrt(1 - 0.8²) = 0.6.
                        float normalScalar = iTween.FloatInterp(0, 1, Mathf.Min(1, (1 - hit.normal.y) * 4),
                            iTween.EaseType.easeOutCirc);
                        _puttingVelocity -= Physics.gravity.y * normalFallDir * Time.deltaTime * normalScalar;
                    }

                    // The ball can rest only on ground facing mostly up. It rests after
                    // MinTimeToRest below RestSpeed, after 0.3 s nearly stopped, or after 0.1 s
                    // nearly stopped on a moving block with no Filter.
                    if (hit.normal.y > 0.5f) //use not going up normal
                    {
                        if (_timeAtRestSpeed > MinTimeToRest)
                        {
                            stuck = true;
                            Rest(hit.transform);
                        }
                        else if (_timeAtStop > 0.3f)
                        {
                            stuck = true;
                            Rest(hit.transform);
                        }
                        else if (_timeAtStop > 0.1f &&
                                 collisionBlock != null &&
                                 collisionBlock.Filter == null &&
                                 collisionBlock.GetComponent<MovingBlock>() != null)
                        {
                            //Slowly stopping on a moving block
                            stuck = true;
                            Rest(hit.transform);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(BallRollSound))
            {
                // The roll sound loops while roll mode continues; a new variation starts when the
                // previous one has finished, and it stops as soon as roll mode ends.
                if (_wasStuckLastFrame)
                {
                    if (_ballRollSound == null || !_ballRollSound.IsPlaying)
                    {
                        PlaySoundResult cr = MasterAudio.PlaySound(BallRollSound);
                        _ballRollSound = cr.ActingVariation;
                    }
                }
                else if (_ballRollSound != null && _ballRollSound.IsPlaying)
                {
                    _ballRollSound.Stop();
                }
            }

            // Leaving roll mode: if the body sleeps and the roll velocity is tiny, the ball rests
            // where it last touched. Otherwise the roll velocity becomes the dynamic rigidbody's
            // velocity again.
            if (!_wasStuckLastFrame && !stuck)
            {
                if (IsResting())
                {
                    Rest(_lastCollision);
                }
                else
                {
                    _rigid.isKinematic = false;
                    print("1");
                    _rigid.WakeUp();
                    _rigid.velocity = _puttingVelocity;
                    _puttingVelocity = Vector3.zero;
                }
            }
        }
        else
        {
            // Flight mode, where the rigidbody moves the ball.
            int mask = MiscHelper.GetLayerMask("EditorOnly");
            RaycastHit hit;
            // The ray covers up to 0.15 below the ball centre, so this applies only to a ball that
            // is level or descending and skimming the ground.
            if (_rigid.velocity.y <= 0f && Physics.Raycast(Transform.position + Vector3.up, Vector3.down, out hit, 1.15f, mask)) //Detect flying rolling
            {
                TerrainBlock block = hit.transform.GetComponentInParent<TerrainBlock>();
                if (block != null)
                {
                    Terrain terrain = block.GetComponentInParent<Terrain>();
                    if (terrain != null)
                    {
                        SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(block.TileIndex);
                        if (surface != null && surface.RollExtraFriction > 0f)
                        {
                            // On surfaces with RollExtraFriction > 0, the ball is snapped to the
                            // ground and its speed is scaled by 1 - mod * dt. For example, mod 0.5
                            // at dt 0.02 keeps 99% per frame. Rain scales mod and caps it at 1.
                            Vector3 p = Transform.position;
                            p.y = hit.point.y + Collider.radius * Transform.localScale.y;
                            _rigid.MovePosition(p);
                            Transform.position = p;

                            float speed = _rigid.velocity.magnitude;
                            float mod = surface.RollExtraFriction;
                            if (RainObject.RainInstance != null)
                            {
                                mod = Mathf.Min(1f, mod * (!surface.StickToSurface ? RainObject.RainInstance.FrictionScalar : RainObject.RainInstance.PuttingFrictionScalar));
                            }
                            speed = Mathf.Min(speed, speed * (1 - mod * Time.deltaTime));
                            _rigid.velocity = _rigid.velocity.normalized * speed;

                            if (speed <= RestSpeed)
                            {
                                Rest(hit.transform);
                            }
                        }
                    }
                }
            }
            else if (_rigid.velocity.magnitudeXZ() > Mathf.Epsilon)
            {
                // Visual spin only, at 100 degrees per second per unit of horizontal speed.
                Vector3 dir = _rigid.velocity;
                dir.y = 0f;
                float dist = dir.magnitude;
                dir.Normalize();
                Vector3 rollAxis = -Vector3.Cross(dir, Vector3.up);
                Transform.RotateAround(Transform.position, rollAxis, dist * 100f * Time.deltaTime);
            }

            // Flight mode keeps the roll timers and velocity at zero, so roll mode always starts
            // from a clean state.
            _timeAtRestSpeed = 0;
            _timeAtStop = 0;

            _puttingVelocity = Vector3.zero;

            // Wind applies only while the ball touches nothing and is moving. Height above the
            // launch point, floored at 0, is passed to GetResolvedWind together with dt, and the
            // result is added to the velocity every frame.
            if (!_movingOnGround && !IsResting())
            {
                WindObject wind = WindObject.WindInstance;
                if (wind != null)
                {
                    Vector3 w = wind.GetWindStrength(true);
                    float height = Mathf.Max(0, Transform.position.y - _launchPos.y);
                    w = wind.GetResolvedWind(w, height, Time.deltaTime);
                    _rigid.velocity += w;
                }
            }
        }

        // The shadow follows a moving ball or one parented to a moving block.
        if (!IsResting() || Transform.parent != null)
        {
            UpdateFakeShadow();
        }

        // Samples are recorded or replayed after this frame's movement. _velocity is saved last so
        // that the next OnCollisionEnter sees the pre-impact velocity.
        UpdateShotTimeData();
        _movingOnGround = false;
        _velocity = _rigid.velocity;
    }

    private void UpdateFakeShadow()
    {
        FakeShadow.position = Transform.position + new Vector3(0, 1f, 0);
    }

    private bool DeflectOffTree(Transform tree)
    {
        // Trunk test: the ball is less than 0.7 above the tree origin and within 0.3 of it
        // horizontally.
        Vector3 pos = tree.position;
        if ((Transform.position.y - pos.y) < .7f &&
             MyExtensions.SquareDistanceXZ(pos, Transform.position) < MathHelper.Square(.3f))
        {
            Vector3 dirToCenter = Transform.position - pos;
            dirToCenter.y = 0f;
            dirToCenter = Vector3.Normalize(dirToCenter);
            // Only motion toward the trunk centre is deflected, and the original speed s is
            // restored. The bounce volume is MathHelper.InverseLerp of the speed over 0–10. The
            // method returns true only in this case.
            if (Vector3.Dot(dirToCenter, _rigid.velocity) < 0f)
            {
                float s = _rigid.velocity.magnitude;
                _rigid.velocity = MathHelper.Vector3Deflect(_rigid.velocity, dirToCenter);
                _rigid.velocity = _rigid.velocity.normalized * s;
                MasterAudio.PlaySound(BounceSound, MathHelper.InverseLerp(0f, 10f, _rigid.velocity.magnitude));
                return true;
            }
            else
            {
                // Inside the trunk but moving away: only the prop's bounce effect plays, and false
                // lets the caller apply pass-through loss.
                TerrainProp prop = tree.gameObject.GetComponent<TerrainProp>();
                if (prop != null)
                {
                    prop.PlayBounce(Transform.position, _rigid.velocity);
                }
            }
        }

        return false;
    }

    void OnTriggerEnter(Collider other)
    {
        int layer = other.gameObject.layer;

        // Trees react only to horizontal motion; a ball dropping straight down passes them
        // untouched.
        if (layer == LayerMask.NameToLayer("Tree") &&
            (_rigid.velocity.magnitudeXZ() > 0f)
            )
        {
            if (!DeflectOffTree(other.transform))
            {
                //play sound if tree
                TerrainProp prop = other.gameObject.GetComponent<TerrainProp>();
                // The pass-through loss is PassThroughEnergyLoss times the prop's own scalar when
                // there is one. Velocity is multiplied by 1 - loss.
                float lossScalar = PassThroughEnergyLoss;
                if (prop != null)
                {
                    prop.PlayImpact(Transform.position, _rigid.velocity);
                    lossScalar *= prop.PassTroughEnergyLossScalar;
                }

                _rigid.velocity = _rigid.velocity * (1f - lossScalar);
                GA.ClippedTree();
                MasterAudio.PlaySoundAndForget(TreePassSound);
            }
        }
        else if (layer == LayerMask.NameToLayer("OutOfBounds"))
        {
            // An out-of-bounds volume is recorded and handled immediately, without waiting for the
            // ball to sleep. Replays skip this because the recorded end event is reproduced at the
            // last sample instead.
            if (!_isReplay)
            {
                GameScene.Instance.GameData.OOB();
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds(false));
            }
        }
        else //don't do this for replay
        {
            if (!_isReplay) //don't do this for replay
            {
                // Any other trigger is checked for a GolfHole, and StartEnteringHole ignores a
                // null result.
                GolfHole golfHole = other.gameObject.GetComponent<GolfHole>();
                StartEnteringHole(golfHole);
            }
        }
    }

    private void StartEnteringHole(GolfHole hole)
    {
        if (hole != null)
        {
            // _hole must be set before AddShotEvent, which records the hole flag from _hole !=
            // null. Setting _atRest then stops further samples for this shot.
            _hole = hole;
            NonHighlightedBall.SetActive(true);
            Renderer.enabled = false;
            MasterAudio.PlaySound(_velocity.magnitude <= EnterHoldFastSpeed ? EnterHoleSound : EnterHoleFastSound);
            AddShotEvent();
            _atRest = true;
            _lastVelocity = _rigid.velocity.magnitudeXZ();
            // Only balls slower than 5 units/s horizontally are frozen for the scripted drop.
            // Faster ones keep their collider and dynamic body, but _hole is still set, so Update
            // runs its hole branch.
            if (_lastVelocity < 5f)
            {
                _dirToHole = hole.transform.position - Transform.position;
                _yVel = Mathf.Abs(_rigid.velocity.y);
                _collider.enabled = false;
                _rigid.Sleep();
                _rigid.isKinematic = true;
                _rigid.useGravity = false;
            }
        }
    }


    void OnTriggerStay(Collider other)
    {
        int layer = other.gameObject.layer;

        if (layer == LayerMask.NameToLayer("Tree") &&
            (_rigid.velocity.magnitudeXZ() > 0f)
            )
        {
            // Repeats the trunk test every physics step while the ball overlaps the tree trigger.
            DeflectOffTree(other.transform);
        }
    }

    void PlayImpactFX(Transform collider)
    {
        // Terrain hits play the surface's particle effect, pointing up at the ball, and its impact
        // sound. Clear then Play restarts the effect on repeated impacts. Anything else tries a
        // TerrainProp on the collider or its parent.
        TerrainBlock collisionBlock = collider.GetComponentInParent<TerrainBlock>();
        if (collisionBlock != null)
        {
            Terrain terrain = collisionBlock.GetComponentInParent<Terrain>();
            if (terrain != null)
            {
                ParticleSystem fx = terrain.GetImpactFxForSurface(collisionBlock.TileIndex);
                if (fx != null)
                {
                    fx.transform.forward = Vector3.up;
                    fx.transform.position = Transform.position;

                    fx.Clear();
                    fx.Play();
                }

                SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(collisionBlock.TileIndex);
                if (surface != null && !string.IsNullOrEmpty(surface.ImpactSound))
                {
                    MasterAudio.PlaySoundAndForget(surface.ImpactSound);
                }
            }
        }
        else
        {
            TerrainProp prop = collider.GetComponent<TerrainProp>();
            if (prop == null && collider.parent != null)
            {
                //try parent maybe its snow version is on this
                prop = collider.parent.GetComponent<TerrainProp>();
            }
            if (prop != null)
            {
                prop.PlayBounce(Transform.position, _rigid.velocity);
            }
        }
    }

    /// <summary>
    /// Records the water result, freezes the ball, sinks it 1 unit at 1 unit/s, then returns it to
    /// the launch position.
    /// </summary>
    IEnumerator FallIntoWater()
    {
        GameScene.Instance.GameData.OOB(true);
        _inWater = true;
        AddShotEvent();
        _rigid.Sleep();
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _collider.enabled = false;
        _atRest = true;
        Vector3 startPos = transform.position;
        Vector3 pos = startPos;

        //len on start when we first teleport to replay and NAN happened
        while (pos.y > (startPos.y - 1f) && !_atTee && !_forceRest)
        {
            pos.y -= Time.deltaTime;
            Transform.position = pos;
            UpdateFakeShadow();
            yield return null;
        }
        if (!_forceRest)
        {
            ResetBallToLaunchPos();
        }
        else
        {
            _forceRest = false;
        }
    }

    IEnumerator DoOutOfBounds(bool checkSleeping = true)
    {
        // Skipped for a ball that is already dropping into the hole.
        if (_hole == null) //Don't need to do this if we're falling into the hole
        {
            // _outOfBounds is set before AddShotEvent so the recorded event carries the
            // out-of-bounds flag. Setting _atRest stops sampling. Trigger-based callers pass false
            // so the ball does not wait to sleep.
            _outOfBounds = true;
            _atRest = true; //So we don't start OOB spam loop
            AddShotEvent();
            if (checkSleeping)
            {
                while (!_rigid.IsSleeping())
                {
                    yield return null;
                }
            }

            //Ball needs to stop sleeping for rest
            if (OnOutOfBounds != null)
            {
                OnOutOfBounds();
            }

            // Waits 0.5 s of game time after the notification before teleporting back.
            float time = Time.time;
            while (Time.time < time + .5f)
            {
                yield return null;
            }
            ResetBallToLaunchPos();
        }
    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        // Recorded even after the ball is out of bounds or in water, so the roll mode and wind
        // checks stay current.
        _lastCollision = collisionInfo.transform;
        _movingOnGround = true;
        if (!_outOfBounds && !_inWater)
        {
            PlayImpactFX(collisionInfo.transform);
            int layer = collisionInfo.collider.gameObject.layer;
            if (layer == LayerMask.NameToLayer("Water"))
            {
                // In a replay, water counts only when the recorded shot ended in water, so the
                // replay does not diverge from the recording.
                if (!_isReplay || LastShot.HitWater(LastShot.Event))
                {
                    AddShotTimeData();
                    StartCoroutine(FallIntoWater());
                }
            }

            // Bounce handling is skipped in roll mode and during the first 0.1 s after launch. The
            // bounce volume follows downward speed over 0–10.
            if (!_wasStuckLastFrame && Time.time > (_launchTime + .1f))
            {
                if (_velocity.y < 0)
                {
                    MasterAudio.PlaySound(BounceSound, MathHelper.InverseLerp(0, 10, -_velocity.y));
                    _doneFirstBounce = true;
                }

                foreach (ContactPoint contact in collisionInfo.contacts)
                {
                    TerrainBlock collisionBlock = contact.otherCollider.GetComponentInParent<TerrainBlock>();
                    if (collisionBlock != null)
                    {
                        Terrain terrain = collisionBlock.GetComponentInParent<Terrain>();
                        if (terrain != null)
                        {
                            SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(collisionBlock.TileIndex);
                            // The first contact on a surface with Bounciness > 0 overrides the
                            // physics result. The ground normal comes from a ray cast 2 units down
                            // from 0.3 above the contact, with the contact normal as fallback.
                            if (surface != null && surface.Bounciness > 0)
                            {
                                //do raycast for more accurate bounce normal, on the object
                                Vector3 origin = contact.point;
                                origin.y += 0.3f;
                                Vector3 direction = Vector3.down;
                                Ray ray = new Ray(origin, direction);
                                int mask = MiscHelper.GetLayerMask("EditorOnly");
                                float bounciness = surface.Bounciness;
                                if (RainObject.RainInstance != null)
                                {
                                    bounciness *= RainObject.RainInstance.BounceScalar;
                                }

                                RaycastHit hit;
                                if (
                                    Physics.Raycast(ray, out hit, direction.magnitude * 2f,
                                        mask))
                                {
                                    // The pre-impact velocity is deflected, scaled by bounciness
                                    // (multiplied by the rain scalar when it rains), and its
                                    // vertical part is reduced by BounceAngleLoss. For example, a
                                    // deflected (4, 6, 0) with bounciness 0.5 and loss 0.4 becomes
                                    // (2, 1.8, 0).
                                    Vector3 newDir = MathHelper.Vector3Deflect(_velocity, hit.normal) *
                                                      bounciness;
                                    newDir.y *= (1f - surface.BounceAngleLoss);
                                    _rigid.velocity = newDir;
                                }
                                else
                                {
                                    Vector3 newDir = MathHelper.Vector3Deflect(_velocity, contact.normal) *
                                                      bounciness;
                                    newDir.y *= (1f - surface.BounceAngleLoss);
                                    _rigid.velocity = newDir;
                                }
                                // Stops after the first bouncy contact so the response is applied
                                // only once.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    void OnCollisionStay(Collision collisionInfo)
    {
        print("stay");

        // Ground contact in the first 0.1 s after launch is ignored, so the launch surface cannot
        // stop the ball.
        if (Time.time < (_launchTime + .1f))
        {
            return;
        }

        _movingOnGround = true;
        float avgCOF = 0f; //avg coefficient of friction
        Terrain terrain = null;
        _wasStuckLastFrame = false;
        Vector3 normal = Vector3.zero;
        // Normals and friction are summed over all contacts. Only terrain contacts, checked until
        // one qualifies, can switch the ball into roll mode; the first block's terrain is reused
        // for the rest.
        foreach (ContactPoint contact in collisionInfo.contacts)
        {
            normal += contact.normal;
            if (!_wasStuckLastFrame)
            {
                TerrainBlock collisionBlock = contact.otherCollider.GetComponentInParent<TerrainBlock>();
                if (collisionBlock != null)
                {
                    if (terrain == null)
                    {
                        terrain = collisionBlock.GetComponentInParent<Terrain>();
                    }

                    if (terrain != null)
                    {
                        if (_rigid.velocity.magnitude < MinBounceSpeed)
                        {
                            _wasStuckLastFrame = true;
                        }
                        else if (Mathf.Abs(_rigid.velocity.y) < MinBounceSpeed)
                        {
                            SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(collisionBlock.TileIndex);
                            if (surface != null && surface.StickToSurface)
                            {
                                _wasStuckLastFrame = true;
                            }
                        }
                    }
                }
            }

            if (contact.otherCollider.sharedMaterial != null)
            {
                avgCOF += contact.otherCollider.sharedMaterial.dynamicFriction;
            }
        }

        if (!_wasStuckLastFrame)
        {
            // Contacts without a physics material add 0, but they still count in the averages.
            normal /= collisionInfo.contacts.Length;
            avgCOF /= collisionInfo.contacts.Length;


            // Above 0.5, friction goes through MathHelper.GetFraction over 0.5–1. After 0.2 s of
            // flight it damps velocity by 1 - dt * 1.4 * that value; for example, 0.5 at dt 0.02
            // keeps 98.6%. The ball rests when slow on ground whose averaged normal.y exceeds 0.3.
            if (avgCOF > .5f)
            {
                avgCOF = MathHelper.GetFraction(avgCOF, .5f, 1f);
                Vector3 newVelocity = _rigid.velocity;
                if ((Time.time - _launchTime) > .2f)
                {
                    newVelocity *= (1 - TimeHelper.GameTime.DeltaTime * 1.4f * avgCOF);
                }
                _rigid.velocity = newVelocity;
                if (newVelocity.magnitude < RestSpeed && normal.y > .3f)
                {
                    Rest(collisionInfo.transform);
                }
            }
            else if (_rigid.velocity.magnitudeXZ() < RestSpeed && normal.y > .3f)
            {
                Rest(collisionInfo.transform);
            }
        }
        else if (_rigid.velocity.magnitude > 0f)
        {
            _puttingVelocity = _rigid.velocity;
        }
    }

    private void Rest(Transform collider)
    {
        print("rest");
        // The current block starts as the touched collider's block and may be replaced by the
        // sphere-cast pass below.
        _currentBlock = collider == null ? null : collider.GetComponentInParent<TerrainBlock>();

        // A ball resting on an out-of-bounds collider is sent back unless it is already out of
        // bounds or replaying.
        if (!_outOfBounds && !_isReplay && collider != null)
        {
            int layer = collider.gameObject.layer;
            if (layer == LayerMask.NameToLayer("OutOfBounds"))
            {
                GameScene.Instance.GameData.OOB();
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds());
            }
        }

        int mask = MiscHelper.GetLayerMask("EditorOnly");
        Ray ray = new Ray(Transform.position + new Vector3(0, 1f, 0), Vector3.down);
        // The downward sphere cast is slightly narrower than the ball. It picks the block with the
        // highest RestPriority; the <= comparison lets a later hit win a tie.
        RaycastHit[] hits = Physics.SphereCastAll(ray, Collider.radius * Transform.localScale.x * .9f, 3f, mask);
        Terrain terrain = null;
        int priority = -1;
        for (int i = 0; i < hits.Length; i++)
        {
            if (collider == null) //should never be the case
            {
                collider = hits[i].transform;
            }

            // StartCoroutine runs DoOutOfBounds up to its first yield at once, so _outOfBounds is
            // already true and later hits in this loop skip this check.
            if (!_outOfBounds && !_isReplay)
            {
                if (hits[i].normal.y > .3f)
                {
                    int layer = hits[i].collider.gameObject.layer;
                    if (layer == LayerMask.NameToLayer("OutOfBounds"))
                    {
                        GameScene.Instance.GameData.OOB();
                        AddShotTimeData();
                        StartCoroutine(DoOutOfBounds());
                    }
                }
            }

            TerrainBlock collisionBlock = hits[i].collider.GetComponentInParent<TerrainBlock>();
            if (collisionBlock != null)
            {
                if (terrain == null)
                {
                    terrain = collisionBlock.GetComponentInParent<Terrain>();
                }

                if (terrain != null)
                {
                    SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(collisionBlock.TileIndex);
                    if (surface != null && priority <= surface.RestPriority)
                    {
                        priority = surface.RestPriority;
                        _currentBlock = collisionBlock;
                    }
                }
            }
        }




        // Must come before _atRest is set: AddShotTimeData records nothing once the shot is at
        // rest. A body that is already asleep adds no final sample.
        if (!_rigid.IsSleeping())
        {
            AddShotTimeData();
        }

        bool wasAtRest = _atRest;//Don't hammer events if we're already at rest
        _atRest = true;
        _rigid.Sleep();

        _wasStuckLastFrame = false;
        _puttingVelocity = Vector3.zero;

        bool specialOOB = _currentBlock != null && _currentBlock.SurfaceType == TerrainTile.ETileType.OutOfBounds;


        // Resting on a moving block parents the ball to it and stores its local position for
        // ResetBallToLaunchPos.
        if (_currentBlock != null)
        {
            MovingBlock moving = _currentBlock.gameObject.GetComponent<MovingBlock>();
            if (moving != null)
            {
                transform.SetParent(moving.transform);
                _movingBlockLocalPos = transform.localPosition;
            }
        }

        // Landing on a block whose surface type is OutOfBounds counts as out of bounds unless
        // water or out of bounds is already handled. During a replay only the stat is counted.
        if (specialOOB && !_inWater && !_outOfBounds)
        {
            GameScene.Instance.GameData.OOB(false, true);
            if (!_isReplay) //when replaying have to ride map until last shot is regenerated
            {
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds());
            }
        }
        else
        {

            // Regions under the collider's root mark further out-of-bounds areas; the first
            // polygon containing the ball triggers it.
            TerrainRegion[] regions = collider.root.GetComponentsInChildren<TerrainRegion>();
            for (int i = 0; i < regions.Length; i++)
            {
                if (regions[i].PointInPolygon(Transform.position))
                {
                    if (!_isReplay) //when replaying have to ride map until last shot is regenerated
                    {
                        GameScene.Instance.GameData.OOB(false, true);
                        AddShotTimeData();
                        StartCoroutine(DoOutOfBounds());
                    }
                    break;
                }
            }


            if (_currentBlock != null)
            {
                //Do stat collection
                if (wasAtRest != _atRest)
                {
                    GameScene.Instance.GameData.LandOnSurface(_currentBlock.SurfaceType);
                    if (_currentBlock.SurfaceType == TerrainTile.ETileType.CutGrass)
                    {
                        GameScene.Instance.SetFlagActive(false);
                    }
                    else
                    {
                        GameScene.Instance.SetFlagActive(true);
                    }
                }
            }

        }
    }

    public void RetakeLastShot()
    {
        // Places the ball 0.015 above the recorded position, restores the recorded tile's block
        // when a terrain exists, and relaunches with the recorded parameters. The current replay
        // flag is passed through, so Launch keeps it in online play.
        MovePosition(LastShot.BallPos.ToVector3() + new Vector3(0f, .015f, 0f));
        TerrainBlock[] blocks = FindObjectsOfType<TerrainBlock>();
        Terrain terrain = blocks.Length > 0 ? blocks[0].GetComponentInParent<Terrain>() : null;
        if (terrain != null)
        {
            int ind = LastShot.TileIndex;
            for (int i = 0; i < blocks.Length; i++)
            {
                if (blocks[i].TileIndex == ind)
                {
                    OverrideCurrentBlock(blocks[i]);
                    break;
                }
            }
        }
        Launch(LastShot.Velocity.ToVector3(), LastShot.ActualStrength(), LastShot.IsPutting(), LastShot.IsRisky(), _isReplay);
    }

    /// <summary>
    /// Online only. A replay consumes recorded samples; a live moving ball records a sample
    /// whenever the next 0.4 s slot is due. For example, 2 samples after a launch at t = 10 means
    /// the next is taken at t ≥ 10.8.
    /// </summary>
    public void UpdateShotTimeData()
    {
        if (GameScene.InOnlineGame)
        {
            if (_isReplay)
            {
                SyncShotTimeData();
            }
            else if (!IsResting())
            {
                float t = _launchTime + LastShot.TimeData.Count * TIME_PER_UPDATE;
                if (Time.time >= t)
                {
                    AddShotTimeData();
                }
            }
        }
    }

    public void AddShotEvent()
    {
        // Records the end flags of the shot only in live online play.
        if (!_isReplay)
        {
            if (GameScene.InOnlineGame)
            {
                LastShot.AddShotEvent(_hole != null, _inWater, _outOfBounds);
            }
        }
    }

    private void AddShotTimeData()
    {
        // Records position and rigidbody velocity only while the shot is in flight, live and
        // online.
        if (!_atRest)
        {
            if (!_isReplay)
            {
                if (GameScene.InOnlineGame)
                {
                    LastShot.AddShotTimeData(transform.position, _rigid.velocity);
                }
            }
        }
    }

    private void SyncShotTimeData()
    {
        // Advances at most one sample per call. A replay that falls behind catches up one sample
        // per frame, and physics runs freely between samples.
        int next = _lastSyncedShotDataIndex + 1;
        float nextTime = _launchTime + next * TIME_PER_UPDATE;
        if (next < LastShot.TimeData.Count && Time.time >= nextTime)
        {
            _lastSyncedShotDataIndex = next;
            _rigid.MovePosition(LastShot.TimeData[next].Pos.ToVector3());
            _rigid.velocity = LastShot.TimeData[next].Dir.ToVector3();
            // Every sample but the last wakes the body to keep simulating. The last one ends the
            // replay and reproduces the recorded event.
            if (next + 1 < LastShot.TimeData.Count)
            {
                _rigid.WakeUp();
            }
            else
            {
                _isReplay = false;
                int shotEvent = LastShot.Event;
                if (shotEvent == (int)EventType.HAS_HOLE)
                {
                    // Every hole without a SecretHole gets StartEnteringHole.
                    GolfHole[] holes = FindObjectsOfType<GolfHole>();
                    foreach (var hole in holes)
                    {
                        if (hole.SecretHole == null)
                        {
                            StartEnteringHole(hole);
                        }
                    }
                }
                else if (LastShot.HitWater(shotEvent))
                {
                    if (!_inWater)
                    {
                        //Find all water blocks and grab one to play fx on
                        TerrainBlock[] blocks = FindObjectsOfType<TerrainBlock>();
                        for (int i = 0; i < blocks.Length; i++)
                        {
                            if (blocks[i].SurfaceType == TerrainTile.ETileType.Water)
                            {
                                PlayImpactFX(blocks[i].transform);
                                break;
                            }
                        }
                        StartCoroutine(FallIntoWater());
                    }
                }
                else if(shotEvent == (int)EventType.OUT_OF_BOUNDS)
                {
                    StartCoroutine(DoOutOfBounds(false));
                }
                else //Rest somewhere
                {
                    // Rest(null) lets the sphere cast in Rest find the collider and block.
                    Rest(null);
                }
            }
        }
    }

    public void Launch(Vector3 velocity, float strengthRatio, bool isPutting, bool isRiskyShot, bool fromReplay)
    {
        // Unparents from any moving block so the shot starts in world space.
        Transform.parent = null;

        _lastSyncedShotDataIndex = -1;
        if (GameScene.InOnlineGame)
        {
            // Live online shots are stored in the match, and the returned record becomes LastShot.
            // The tile index is -1 when there is no current block.
            if (Multiplayer.CurrentMatch != null && !GameScene.WatchingReplay) //Don't add shot during replay
            {
                MatchData match = Multiplayer.CurrentMatch;
                LastShot = match.AddShot(transform.position, velocity, strengthRatio, isRiskyShot, isPutting, _currentBlock != null ? _currentBlock.TileIndex : -1);
            }
        }

        if (GameScene.InOnlineGame)
        {
            _isReplay = fromReplay;
        }
        // Clears every end-of-shot and timing state before the body becomes dynamic with the
        // launch velocity.
        _doneFirstBounce = false;
        _atTee = false;
        _atRest = false;
        _forceRest = false;
        _timeAtRestSpeed = 0f;
        _timeAtStop = 0f;
        _rigid.WakeUp();
        _rigid.isKinematic = false;
        print("2");
        _rigid.useGravity = true;
        _rigid.velocity = velocity;
        _launchTime = Time.time;
        _launchPos = Transform.position;
        _lastBlock = _currentBlock;
        _puttingVelocity = Vector3.zero;
        _velocity = velocity;

        bool defaultBall = true;
        if (_currentBlock != null)
        {
            Terrain terrain = _currentBlock.GetComponentInParent<Terrain>(); ;
            if (terrain != null)
            {
                SurfaceData surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(_currentBlock.TileIndex); ;
                if (surface != null)
                {
                    // Sticky surfaces start in roll mode at once, with the launch velocity as the
                    // roll velocity.
                    if (surface.StickToSurface)
                    {
                        _wasStuckLastFrame = true;
                        _rigid.isKinematic = true;
                        _puttingVelocity = velocity;
                    }

                    if (!string.IsNullOrEmpty(surface.ShootSound))
                    {
                        MasterAudio.PlaySoundAndForget(surface.ShootSound);
                    }

                    // Surface override sounds take priority. A risky shot uses only the strong
                    // override; otherwise the weak override plays below half strength, then the
                    // normal override. If none plays, defaultBall keeps the built-in sounds.
                    if (isRiskyShot)
                    {
                        if (!string.IsNullOrEmpty(surface.HitBallStrongSoundOverride))
                        {
                            MasterAudio.PlaySoundAndForget(surface.HitBallStrongSoundOverride);
                            defaultBall = false;
                        }
                    }
                    else if (strengthRatio < .5f && !string.IsNullOrEmpty(surface.HitBallWeakSoundOverride))
                    {
                        MasterAudio.PlaySoundAndForget(surface.HitBallWeakSoundOverride);
                        defaultBall = false;
                    }
                    else if (!string.IsNullOrEmpty(surface.HitBallSoundOverride))
                    {
                        MasterAudio.PlaySoundAndForget(surface.HitBallSoundOverride);
                        defaultBall = false;
                    }
                }

                ParticleSystem shootFx = terrain.GetShootFxForSurface(_currentBlock.TileIndex);
                if (shootFx != null)
                {
                    shootFx.transform.forward = velocity.normalized;
                    shootFx.transform.position = Transform.position;
                    shootFx.Play();
                }
                if (!isPutting && RainObject.RainInstance != null)
                {
                    shootFx = terrain.GetShootFxForSurface(_currentBlock.TileIndex);
                    // The rain spray is instantiated once from the prefab and reused on later
                    // shots.
                    if (_waterShootFX == null)
                    {
                        _waterShootFX = GameObject.Instantiate(WaterShootFX);
                    }
                    if (_waterShootFX != null)
                    {

                        _waterShootFX.transform.forward = velocity.normalized;
                        _waterShootFX.transform.position = Transform.position;
                        _waterShootFX.Play();
                    }
                }
            }
        }

        if (defaultBall)
        {
            // Defaults: putts use PuttWeakSound below half strength, otherwise PuttSound. Hits use
            // HitBallWeakSound below half strength, otherwise HitBallStrongSound for risky shots
            // and HitBallSound for the rest.
            if (isPutting)
            {
                if (strengthRatio < .5f && !string.IsNullOrEmpty(PuttWeakSound))
                {
                    MasterAudio.PlaySoundAndForget(PuttWeakSound);
                }
                else
                {
                    MasterAudio.PlaySoundAndForget(PuttSound);
                }
            }
            else
            {
                if (strengthRatio < .5f && !string.IsNullOrEmpty(HitBallWeakSound))
                {
                    MasterAudio.PlaySoundAndForget(HitBallWeakSound);
                }
                else
                {
                    MasterAudio.PlaySoundAndForget(isRiskyShot ? HitBallStrongSound : HitBallSound);
                }
            }
        }

        if (OnLaunched != null)
        {
            OnLaunched();
        }
    }

    public bool CanAim()
    {
        // Aiming is allowed only when the body sleeps and no water, out-of-bounds or hole state is
        // pending.
        return _rigid.IsSleeping() && !_inWater && !_outOfBounds && _hole == null;
    }

    public void ResetBallToLaunchPos()
    {
        // Does nothing at the tee, where no launch position exists yet.
        if (!_atTee)
        {
            _atRest = true;
            Transform.position = _launchPos;
            UpdateFakeShadow();
            _collider.enabled = true;
            _rigid.velocity = Vector3.zero;
            _rigid.isKinematic = true;
            _rigid.useGravity = false;
            _inWater = false;
            _outOfBounds = false;
            // Restores the launch block. On a moving block the ball is re-parented and placed at
            // the local position stored by the last Rest.
            _currentBlock = _lastBlock;
            _wasStuckLastFrame = false;
            _puttingVelocity = Vector3.zero;
            _velocity = _puttingVelocity;
            _rigid.Sleep();

            if (_currentBlock != null)
            {
                MovingBlock moving = _currentBlock.gameObject.GetComponent<MovingBlock>();
                if (moving != null)
                {
                    Transform.SetParent(moving.transform);
                    Transform.localPosition = _movingBlockLocalPos;
                }
            }

            UpdateFlagVisibility();
        }
    }

    private void UpdateFlagVisibility()
    {
        // The flag is hidden while the current block is CutGrass and shown otherwise, the same
        // rule Rest applies on landing.
        if (_currentBlock != null && _currentBlock.SurfaceType == TerrainTile.ETileType.CutGrass)
        {
            GameScene.Instance.SetFlagActive(false);
        }
        else
        {
            GameScene.Instance.SetFlagActive(true);
        }
    }

    public void MovePosition(Vector3 newPos)
    {
        // Teleports and freezes the ball and clears water, out-of-bounds and hole state.
        // _forceRest stops a running FallIntoWater from moving the ball back.
        Transform.position = newPos;
        UpdateFakeShadow();
        _collider.enabled = true;
        _rigid.velocity = Vector3.zero;
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _inWater = false;
        _outOfBounds = false;
        _currentBlock = _lastBlock;
        _wasStuckLastFrame = false;
        _puttingVelocity = Vector3.zero;
        _velocity = _puttingVelocity;
        _rigid.Sleep();
        _forceRest = true;
        _gotHole = false;
        _hole = null;
        _atRest = true;
    }

    public void OverrideCurrentBlock(TerrainBlock block)
    {
        // Lets RetakeLastShot set the recorded block before Launch reads its surface.
        _currentBlock = block;
    }

    /// <summary>
    /// True while a launched shot is driven by recorded samples. Launch sets it in online games;
    /// the last replayed sample and Reset clear it.
    /// </summary>
    private bool _isReplay = false;
    public void SetReplayShotData(MatchData.ShotData shotData)
    {
        // Must be called before RetakeLastShot so the replay uses this shot's samples and event.
        LastShot = shotData;
    }


    public void Reset()
    {
        // Returns the ball to its tee state and clears hole and replay state.
        _atRest = true;
        _atTee = true;
        _hole = null;
        _gotHole = false;
        _isReplay = false;

        //make ball sit on terrain
        int mask = MiscHelper.GetLayerMask("EditorOnly");
        // Casts 100 units down from 10 above. On a hit the ball is frozen radius * scale above the
        // ground; with no ground it stays dynamic and falls.
        Ray ray = new Ray(Transform.position + new Vector3(0, 10f, 0), Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100f, mask))
        {
            print(hit.collider);
            
            _rigid.Sleep();
            _rigid.isKinematic = true;
            _rigid.useGravity = false;
            Transform.position = hit.point + new Vector3(0f, _collider.radius * Transform.localScale.y, 0f);
            UpdateFakeShadow();
            _lastBlock = _currentBlock = hit.collider.GetComponentInParent<TerrainBlock>();
        }
        else
        {
            _rigid.isKinematic = false;
            _rigid.useGravity = true;
            _currentBlock = null;
        }

        _rigid.velocity = Vector3.zero;
        _collider.enabled = true;
        _wasStuckLastFrame = false;
        _puttingVelocity = Vector3.zero;
        _inWater = false;
        _outOfBounds = false;
        _lastBlock = null;
        NonHighlightedBall.SetActive(false);
        Renderer.enabled = true;
        UpdateFlagVisibility();
    }

    public bool IsOutOfBounds()
    {
        // Water counts as out of bounds here.
        return _outOfBounds || _inWater;
    }

    public bool InHole()
    {
        return _hole != null;
    }

    /// <summary>
    /// Ball position local to a moving block at its last rest.
    /// </summary>
    Vector3 _movingBlockLocalPos;


    public ParticleSystem WaterShootFX;
    public Material NightTimeMaterial;

    /// <summary>
    /// Lazily created instance of WaterShootFX.
    /// </summary>
    private ParticleSystem _waterShootFX;
    /// <summary>
    /// Roll sound variation currently playing, used to restart or stop the loop.
    /// </summary>
    private SoundGroupVariation _ballRollSound;
}
