/*
 * Drives a golf game's camera rig. A pivot transform orbits and pitches around a look target, and
 * a child camera sits at a local offset whose length is the current height. Start sets the
 * tutorial flags, the pinch recognizer and an optional intro spline. OnUpdate runs each frame: it
 * reads touch, mouse or stick input, then aims a shot, starts an aim or a camera drag, or follows
 * the ball, and finally blends the pivot position and the camera distance. UpdateTrajectory and
 * PredictPutt draw the shot preview and return impact and focus points that frame the camera.
 * Pinch, scroll and replay code share the same height, look target and ball state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlayerCamera : GameObjectExt
{
    /// <summary>
    /// When true, Start copies the scene fog colour into the camera background once.
    /// </summary>
    public bool MatchCameraToFogColour = true;

    /// <summary>
    /// Camera distance when aiming starts, and the low end of the distance lerp while aiming a full
    /// shot.
    /// </summary>
    public float NearHeight = 15f;
    /// <summary>
    /// High end of the aiming distance lerp, and the distance used while the resting ball is out of
    /// bounds.
    /// </summary>
    public float FarHeight = 25f;
    /// <summary>
    /// Distance range used instead of NearHeight/FarHeight while the aimed surface is a putting
    /// surface.
    /// </summary>
    public float NearHeightPutting = 7f;
    public float FarHeightPutting = 25f;
    /// <summary>
    /// Starting value of the zoomable idle distance. MaxIdleHeight is the ceiling that UpdateZoom
    /// springs back to after an overshoot.
    /// </summary>
    public float IdleHeight = 45f;
    public float MaxIdleHeight = 60f;
    /// <summary>
    /// Aiming pitch is lerped from NearPitch to FarPitch by the shot ratio. MinPitch and MaxPitch
    /// clamp free rotation.
    /// </summary>
    public float NearPitch = 45f;
    public float FarPitch = 45f;
    public float MinPitch = 15f;
    public float MaxPitch = 80f;
    /// <summary>
    /// Sideways camera offset reached at a full horizontal drag while aiming. A quarter of it is
    /// used at the opposite edge.
    /// </summary>
    public float AimArcOffset = -5f;
    public float AimOffsetScalar = -1000f;

    /// <summary>
    /// Centred fraction of screen width where an aiming pointer stays valid. With 0.9, an x ratio
    /// outside 0.05 to 0.95 counts as out of bounds and cancels on release.
    /// </summary>
    public float EdgeAimScreenRatio = 0.9f;

    /// <summary>
    /// Base spread, multiplied by the surface inaccuracy ratio, that sizes the impact marker and
    /// the random yaw and strength tweak of normal shots.
    /// </summary>
    public float BallEndInaccuracy = 3f;

    /// <summary>
    /// Multiplier for the impact marker size, and the floor the marker shrinks to after a perfect
    /// risky shot.
    /// </summary>
    public float PredictionFXScaleMin = 2f;

    public GolfBall Ball;
    public Camera CameraObj;

    /// <summary>
    /// Seconds since the last launch, which drives the marker fade. It starts at 999 so the fade
    /// branch, which runs only below 5, stays off until the first shot.
    /// </summary>
    private float _timeSinceShot = 999f;

    /// <summary>
    /// Pitch (x) and yaw (y) speed in degrees per second, applied to the pivot and decayed every
    /// frame.
    /// </summary>
    private Vector2 _rotateSpeed = Vector2.zero;

    /// <summary>
    /// Pivot angles and horizontal screen ratio captured when aiming starts. The aim reference
    /// ratio can later be re-anchored when the pointer is held still.
    /// </summary>
    private Vector3 _startAimAngle = Vector3.zero;
    private float _startTouch = 0.5f;
    private float _startTouchForAim = 0.5f;
    public bool UseFullAreaForRiskyShots;

    public LineRenderer PredictionArc;
    public Projector ImpactProjector;

    /// <summary>
    /// Field of view eases from MaxFOV to FocusFOV while the ball moves. The focus ratios set how
    /// far the pivot moves from the ball toward the predicted landing point.
    /// </summary>
    public float MaxFOV = 70f;
    public float MinFOV = 40f;
    public float FocusFOV = 40f;
    public float MinCameraFocusRatio = 0.55f;
    public float MaxCameraFocusRatio = 0.55f;
    public float PowerShotCameraFocusRatio = 0.45f;
    public float PuttingCameraFocusRatio = 0.4f;

    /// <summary>
    /// Arc tint for risky shots. The impact marker blends from the focused to the normal colour by
    /// the risky cycle shake value.
    /// </summary>
    public Color PredictionArcPowerShotColor = new Color(1f, 0.2f, 0.2f, 1f);
    public Color PowerShotNormalColor = Color.white;
    public Color PowerShotFocusedColor = Color.yellow;

    /// <summary>
    /// Sampled with seconds since the shot to set the impact marker alpha. The marker is hidden
    /// once the result reaches zero.
    /// </summary>
    [Tooltip("x=time, y = alpha")]
    public AnimationCurve PowerShotFadeCurve;

    public Projector ArcLineShadowProjector;

    public Projector TouchProjector;

    /// <summary>
    /// Bottom region (as a fraction after PullBackCurve) that forms the risky-shot zone. The phone
    /// value is used when the screen is under 3 inches tall.
    /// </summary>
    public float BottomScreenEdgeMargin = 0.45f;
    public float BottomScreenEdgeMarginPhones = 0.55f;
    /// <summary>
    /// Limit on the pull-back ratio; beyond it the aim counts as out of bounds. The inch value
    /// replaces the ratio when Screen.dpi is known.
    /// </summary>
    public float BottomScreenCancelRatio = 0.92f;
    public float BottomScreenCancelInches = 0.4f;
    public float BottomScreenCancelInchesPowerShot = 0.2f;

    /// <summary>
    /// When true, the next frame sets the camera distance straight to its target. It is cleared
    /// after every use.
    /// </summary>
    private bool _blendCameraHeightInstantly = true;
    /// <summary>
    /// Progress from 0 to 1 of the distance blend from _initCameraDist to the target height, at
    /// 0.75 per second.
    /// </summary>
    private float _cameraDistLerp = 1f;

    /// <summary>
    /// Fraction of screen size per frame that a full stick moves the synthetic pointer, for looking
    /// and for aiming.
    /// </summary>
    public float PadLookStrengthX = 0.01f;
    public float PadLookStrengthY = 0.01f;
    public float PadAimStrengthX = 0.01f;
    public float PadAimStrengthY = 0.01f;

    /// <summary>
    /// Yaw in degrees added when the aim curve returns 1, on top of the angle held when aiming
    /// started.
    /// </summary>
    public float AimAmountAtEdges = 179f;

    [Tooltip("0-1: strength of rotation based on diff to center of screen")]
    public AnimationCurve AimAmountCurve;
    [Tooltip("0-1: strength of rotation based on diff to center of screen")]
    public AnimationCurve AimAmountCurvePortrait;
    [Tooltip("0-1: strength of pull back based on source ratio")]
    public AnimationCurve PullBackCurve;

    /// <summary>
    /// Seconds the pointer must stay within 0.01 of screen width before the aim reference is
    /// re-anchored to it.
    /// </summary>
    public float AimTimeBeforeCurveReset = 1f;

    /// <summary>
    /// How far pinch or scroll zoom may overshoot NearHeight and MaxIdleHeight before UpdateZoom
    /// eases it back.
    /// </summary>
    public float IdleHeightStretchBuffer = 5f;

    /// <summary>
    /// Rolling history of up to 20 per-frame strengths with timestamps. On a touch release, the
    /// oldest sample under 0.3 seconds old sets the power, so lifting the finger does not change
    /// the shot.
    /// </summary>
    private Queue<AimRatio> _aimRatios = new Queue<AimRatio>();

    /// <summary>
    /// True on the previous frame if the ball rested in bounds. The change to resting restarts the
    /// distance blend.
    /// </summary>
    private bool _ballWasSleeping = true;
    /// <summary>
    /// 0 to 1 value that moves toward 1 while the ball moves or is out of bounds, and eases the
    /// field of view.
    /// </summary>
    private float _focusInterp;
    private bool _draggingCamera = false;
    private bool _aimingBall = false;
    private bool _wasAiming = false;
    private bool _hasAimedEnough = false;
    private Vector3 _lastTouch;
    private Vector3 _lastAimTouch;
    private float _timeAimIsStuck;
    private float _lastAimAmount;
    /// <summary>
    /// _usingSticks means stick input arrived this frame. _hasUsedSticks makes the current aim or
    /// drag use stick rules. _inToggleAimMode means aiming was started with PadA and is ended by
    /// pressing it again.
    /// </summary>
    private bool _usingSticks = false;
    private bool _hasUsedSticks = false;
    private bool _inToggleAimMode = false;

    /// <summary>
    /// True while the distance blend that started with an aim touch is active. It keeps the height
    /// from snapping to the aiming value.
    /// </summary>
    private bool _blendingFromTouch = false;
    private float _initCameraDist;
    private float _currentIdleHeight;

    /// <summary>
    /// Pinch zoom state: the height when the pinch began, the height when it ended, and a 0 to 1
    /// ratio for easing back into range.
    /// </summary>
    private bool _isPinching;
    private float _idleHeightAtPinchStart;
    private float _pinchRestoreRatio;
    private float _idleHeightAtPinchEnd;

    /// <summary>
    /// Eases the pivot from _oldBlendTargetPos to the next target. It is reset to 0 whenever the
    /// pivot snaps.
    /// </summary>
    private float _targetBlendRatio;
    private Vector3 _oldBlendTargetPos;

    public Transform LookTarget;
    /// <summary>
    /// After TimeAfterMoveForRestore seconds without a pan, the look target eases from
    /// _oldMoveTarget back to the ball over one second.
    /// </summary>
    private float _timeSinceMove;
    private float _moveRestoreRatio;
    private Vector3 _oldMoveTarget;

    private bool _hadRiskyShot = false;

    public float TimeAfterMoveForRestore = 2f;

    /// <summary>
    /// Static so IntroCameraFinished can be read without an instance. Start resets it because the
    /// value outlives the object.
    /// </summary>
    private static bool _doneInitialCamera = false;
    public static bool IntroCameraFinished { get { return _doneInitialCamera; } }

    public float InitialCameraDuration = 2f;

    /// <summary>
    /// Shake state for ProcessCameraShake: intensity in degrees, reduced by the decay value per
    /// second until it reaches zero.
    /// </summary>
    private bool _isCameraShakeActive = false;
    private float _cameraShakeIntensity = 0f;
    private float _cameraShakeDecay = 3f;

    /// <summary>
    /// The risky shot oscillates on a cycle of RiskyShotCycleDuration seconds. It starts a random 3
    /// to 5 seconds after entering the risky zone; the curves give the shake and the marker size
    /// over the cycle.
    /// </summary>
    public AnimationCurve RiskyShotCurve;
    public AnimationCurve RiskyShotCircleCurve;
    public float RiskyShotCycleDuration = 4f;
    public float RiskyShotMinTimeAtMaxRisk = 3f;
    public float RiskyShotMaxTimeAtMaxRisk = 5f;
    private float _riskyShotCycleStartTime;

    /// <summary>
    /// Shapes the absolute horizontal stick value. The sign is applied again afterwards.
    /// </summary>
    public AnimationCurve ControllerAxisCurve;

    private TKPinchRecognizer _recognizer;

    // Tutorial
    private bool _shownLookVertTutorial;
    /// <summary>
    /// The passed, shown and must-show flags form a chain of tutorials: look vertical, look
    /// horizontal (or free look on a gamepad), look at flag, aim, shoot, risky and cancel. Each
    /// step's completion callback shows the next one.
    /// </summary>
    private bool _passedLookVertTutorial;
    private bool _passedLookHorizTutorial;
    private bool _passedLookFlagTutorial;
    private bool _passedAimBallTutorial;
    private bool _passedShootBallTutorial;
    private bool _showRiskyTutorial;
    private bool _shownRiskyTutorial;
    private bool _passedRiskyTutorial;
    private bool _passedCancelTutorial;
    private bool _shownCancelTutorial;
    private bool _mustShowFreeLookTutorial;
    private bool _passedFreeLookTutorial;
    private bool _shownFreeLookTutorial;

    /// <summary>
    /// Angles moved are summed from the camera's last angles. More than 20 degrees completes a look
    /// tutorial.
    /// </summary>
    private Vector3 _lastTutorialCamAngles;
    private float _totalTutorialCamAnglesMoved;

    /// <summary>
    /// _timeActive must exceed TimeBeforeTutorial before tutorials appear. The spline end sets it
    /// to that value so they show at once.
    /// </summary>
    private float _timeActive;
    private float _timeSinceCameras;

    public float TimeBeforeTutorial = 3f;


    /// <summary>
    /// Invoked with true when the aim leaves a valid shot, meaning release would cancel. Invoked
    /// with false when it becomes valid again or aiming ends.
    /// </summary>
    public delegate void OnShowCancelShotPromptChangedDelegate(bool show);

    public static OnShowCancelShotPromptChangedDelegate OnShowCancelShotPromptChanged;

    /// <summary>
    /// While true, OnUpdate does nothing and the spline controller moves the camera.
    /// </summary>
    private bool _inCameraSpline = false;

    /// <summary>
    /// The main hole used as the look-at-flag tutorial target, and the terrain that bounds pinch
    /// panning.
    /// </summary>
    private GolfHole _tutorialGolfHole;
    private Terrain _mainTerrain;
    /// <summary>
    /// Pivot angles restored by OnResetMap.
    /// </summary>
    private Vector3 OriginalLookAngles;
    /// <summary>
    /// Paused state from the last frame that ran. OnUpdate returns early while paused, so this
    /// stays true on the first frame after unpausing and stops that frame's PadA from starting an
    /// aim.
    /// </summary>
    private bool _wasPaused = false;
    /// <summary>
    /// Smoothed aim ratio from the previous frame. It lets the ratio change by at most 2 per
    /// second.
    /// </summary>
    private float _lastStickAimRatio;
    /// <summary>
    /// Aiming counts as touch-driven only if a touch is present after 0.3 seconds of aiming. Only
    /// then is the release strength taken from the history.
    /// </summary>
    private bool _aimedWithTouch = false;
    private float _aimTime = 0f;
    public UnityStandardAssets.ImageEffects.DepthOfField dof;
    private float _dofMaxAperture = 0;

    [SoundGroup]
    public string BallReadySound;
    /// <summary>
    /// Seconds the risky aim has stayed within 2 degrees of _lastPowerShotYaw.
    /// </summary>
    private float _timeHeldInPowerShotLocation = 0f;
    private float _lastPowerShotYaw;
    private bool _lastRiskyShotWasPerfect;
    private bool _wasPutt;

    /// <summary>
    /// Replay control: SkipReplay ends ShowReplay's waits early, and ReplayActive is true while it
    /// runs.
    /// </summary>
    [NonSerialized]
    public bool SkipReplay = false;
    [NonSerialized]
    public bool ReplayActive = false;
    /// <summary>
    /// Last valid pull-back ratio and its time. Releasing within 0.25 seconds after going out of
    /// bounds uses this ratio instead of cancelling.
    /// </summary>
    private float _lastTimeOfSafeRatio;
    private float _lastSafeRatio;
    /// <summary>
    /// When true, dragging upward counts as pulling back as well as dragging downward.
    /// </summary>
    public bool CanPullUpToAim;
    public MonoBehaviour Antialiasing;

    private bool _canShowArcShadow = true;

    /// <summary>
    /// One strength sample in the release history.
    /// </summary>
    private struct AimRatio
    {
        public float Ratio;
        public float Time;
    }

    
        
    // Use this for initialization
    void Start()
    {
        // Reset here because the static value survives scene reloads.
        _doneInitialCamera = false;
        // If the aim tutorial was already seen, every earlier look and shoot step counts as
        // passed.
        _passedAimBallTutorial = GameData.ShownAimTutorial;
        _shownLookVertTutorial = _passedLookVertTutorial = _passedLookHorizTutorial = _passedLookFlagTutorial = _passedShootBallTutorial = _passedAimBallTutorial;
        _passedRiskyTutorial = GameData.ShownRiskyTutorial;
        _shownRiskyTutorial = _passedRiskyTutorial;
        // The risky tutorial is queued only once the look tutorials count as shown and the risky
        // one has not been shown.
        _showRiskyTutorial = _shownLookVertTutorial && !_shownRiskyTutorial;
        _passedCancelTutorial = GameData.PassedCancelTutorial;

        // Gamepad players skip the vertical and horizontal look steps and get the free-look
        // tutorial instead.
        if (InputHelper.IsUsingGamepad && !_passedAimBallTutorial)
        {
            _passedLookHorizTutorial = true;
            _shownLookVertTutorial = _passedLookVertTutorial = _passedLookHorizTutorial;
			_mustShowFreeLookTutorial = true;
        }

        // Multiplayer marks the risky tutorial as shown, which enables the risky zone (it requires
        // the shown flag) without displaying the tutorial.
        if (GameScene.InMultiplayerGame)
        {
            _passedRiskyTutorial = true;
            _shownRiskyTutorial = _passedRiskyTutorial;
            _showRiskyTutorial = true;
        }

        GameScene.OnResetMap += OnResetMap;

        // The first hole without a SecretHole is treated as the main hole. The loop stops there.
        var holes = FindObjectsOfType<GolfHole>();
        foreach (var hole in holes)
        {
            if (hole.SecretHole == null)
            {
                if (!_passedLookFlagTutorial) {
                    _tutorialGolfHole = hole;
                }
                var transf = hole.transform.parent;
                if (transf != null) {
                    _mainTerrain = transf.GetComponent<Terrain>();
                }
                break;
            }
        }

        // have to do parent settings here so the parent configuration works for their children
        PredictionArc.transform.parent = null;
        // Detaching these objects lets each of them move in world space apart from the rig.
        PredictionArc.gameObject.SetActive(false);
        Ball.Transform.parent = null;
        LookTarget.transform.parent = null;
        transform.parent = null;
        ImpactProjector.transform.parent = null;
        ImpactProjector.gameObject.SetActive(false);
        TouchProjector.gameObject.SetActive(_passedShootBallTutorial);
        TouchProjector.transform.parent = null;
        // Idle distance starts at IdleHeight. Pinch and scroll change it later.
        _currentIdleHeight = IdleHeight;

        // Pinch gestures drive zoom and panning. OnDestroy removes the recognizer again.
        _recognizer = new TKPinchRecognizer();
        _recognizer.gestureRecognizedEvent += PinchRecognized;
        _recognizer.gestureCompleteEvent += PinchCompleted;
        TouchKit.addGestureRecognizer(_recognizer);

        OriginalLookAngles = transform.eulerAngles;

        // With a CameraTarget, the intro either plays a spline or starts the look target at the
        // target. _timeSinceMove is then set so the restore toward the ball begins after
        // InitialCameraDuration seconds, e.g. 2 - 2 = 0 and then 2 seconds to pass the threshold.
        CameraTarget target = FindObjectOfType<CameraTarget>();
        if (target != null)
        {
            _timeSinceMove = TimeAfterMoveForRestore - InitialCameraDuration;

            SplineController controller = target.GetComponent<SplineController>();
            if (controller != null)
            {
                _inCameraSpline = true;

                Transform finalNode = controller.GetFinalNode();
                if (finalNode != null)
                {
                    if (controller.AllowFinalNodeLookAt)
                    {
                        // Builds the camera's rig offset the same way OnUpdate does: the y/z
                        // direction is scaled to the idle height, and x is kept apart.
                        Vector3 camOriginalLPos = CameraObj.transform.localPosition;
                        float originalX = camOriginalLPos.x;
                        camOriginalLPos.x = 0f;
                        camOriginalLPos.Normalize();
                        camOriginalLPos *= _currentIdleHeight;
                        camOriginalLPos.x = originalX;

                        Vector3 camPos = camOriginalLPos;
                        camPos.y = 0f;
                        camPos.x = 0f;

                        // Places the camera at the final node looking at the ball and copies that
                        // rotation to the node and pivot. It then moves the camera to its rig
                        // offset and the node there, so the spline ends exactly at the rig pose.
                        CameraObj.transform.position = finalNode.transform.position;
                        CameraObj.transform.LookAt(Ball.Transform);

                        finalNode.transform.eulerAngles = CameraObj.transform.eulerAngles;
                        transform.eulerAngles = CameraObj.transform.eulerAngles;
                        CameraObj.transform.localPosition = camOriginalLPos;

                        finalNode.transform.position = CameraObj.transform.position;
                    }

                    controller.TargetTransform = CameraObj.transform;

                    // The coroutine starts following the spline. OnEndCameraSpline later hands
                    // control back to OnUpdate.
                    StartGameCoroutine(DoIntroCameraSpline(controller));
                }
            }
            else
            {
                LookTarget.position = target.transform.position;
            }
        }
        else
        {
            // Without an intro target, the look target follows the ball at once and the intro
            // counts as finished.
            _moveRestoreRatio = 1f;
            _timeSinceMove = TimeAfterMoveForRestore;
            EndCameraIntro();
        }

        // Only online replays of the opponent run ShowReplay.
        if (GameScene.WatchingReplay && GameScene.InOnlineGame)
        {
            StartCoroutine(ShowReplay());
        }

        // Pivot, restore origin and blend origin all start at the look target, so the first blends
        // start without a jump.
        _oldMoveTarget = LookTarget.position;
        transform.position = LookTarget.position;
        _oldBlendTargetPos = transform.position;

        // The arc shadow stays hidden for the rest of the session when the quality settings
        // disable it.
        _canShowArcShadow = QualitySettingData.GetQualityInfo().EnableArcShadow;

        if (!_canShowArcShadow)
        {
            ArcLineShadowProjector.gameObject.SetActive(false);
        }

        if (MatchCameraToFogColour)
        {
            CameraObj.backgroundColor = RenderSettings.fogColor;
        }
    }

    /// <summary>
    /// Unsubscribes everything Start subscribed, so no callbacks reach a destroyed camera.
    /// </summary>
    void OnDestroy()
    {
        GameScene.OnResetMap -= OnResetMap;

        _recognizer.gestureRecognizedEvent -= PinchRecognized;
        _recognizer.gestureCompleteEvent -= PinchCompleted;
        TouchKit.removeGestureRecognizer(_recognizer);
    }

    /// <summary>
    /// Starts the spline, then holds game time at zero for a 0.5 second GameRealTimer wait. The
    /// timer has to advance while timeScale is 0 for time to resume.
    /// </summary>
    IEnumerator DoIntroCameraSpline(SplineController controller)
    {
        controller.StartFollow(OnEndCameraSpline);

        Time.timeScale = 0f;
        GameRealTimer timer = new GameRealTimer(0.5f);
        while (!timer.Expired)
        {
            yield return null;
        }
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Moves the camera's world rotation onto the pivot and zeroes the camera's local rotation, so
    /// the rig continues from the spline's final pose. That pose also becomes the reset angles.
    /// </summary>
    void OnEndCameraSpline()
    {
        _inCameraSpline = false;
        LookTarget.position = transform.position;
        transform.eulerAngles = CameraObj.transform.eulerAngles;
        CameraObj.transform.localEulerAngles = Vector3.zero;
        OriginalLookAngles = transform.eulerAngles;
        _timeActive = TimeBeforeTutorial;
        _timeSinceCameras = 0f;
        EndCameraIntro();
    }

    void EndCameraIntro()
    {
        _doneInitialCamera = true;
        _timeSinceCameras = 0f;
    }

    /// <summary>
    /// Per-frame camera logic. It eases the look target, picks input, then either aims, starts an
    /// aim or drag, or idles. Then it applies rotation, blends the pivot and sets the camera
    /// distance. Paused frames and spline frames are skipped entirely.
    /// </summary>
    public override void OnUpdate()
    {
        if (_inCameraSpline || TimeHelper.Paused)
        {
            return;
        }
        bool watchingReplay = GameScene.WatchingReplay && GameScene.InOnlineGame;
        _timeActive += Time.deltaTime;
        _timeSinceCameras += Time.deltaTime;

        GameScene.Instance.GameData.Stats.TimePlayed += Time.deltaTime;

        // Pinching freezes the restore. Otherwise the look target eases back to the ball after
        // TimeAfterMoveForRestore seconds, or at once while aiming.
        if (!_isPinching)
        {
            _timeSinceMove += Time.deltaTime;
            if (_timeSinceMove > TimeAfterMoveForRestore || _aimingBall)
            {
                // The ratio climbs at one unit per second, so the eased return takes one second.
                _moveRestoreRatio = Mathf.MoveTowards(_moveRestoreRatio, 1f, Time.deltaTime);
                float val = iTween.FloatInterp(0f, 1f, _moveRestoreRatio, iTween.EaseType.easeInOutCubic);
                Vector3 newTarget = Vector3.Lerp(_oldMoveTarget, Ball.Transform.position, val);
                // A target below y = 0 is pulled toward -3 in proportion to its depth. For y = -2,
                // val = 0.5, so y becomes about -2.5; at -4 or lower it reaches -3.
                if (newTarget.y < 0f)
                {
                    val = Mathf.Min(1f, -newTarget.y / 4f);
                    newTarget.y = iTween.FloatInterp(newTarget.y, -3f, val, iTween.EaseType.linear);
                }
                LookTarget.position = newTarget;
                // Without an intro spline, the intro counts as finished halfway through the first
                // return to the ball.
                if (!_doneInitialCamera && _moveRestoreRatio >= 0.5f)
                {
                    EndCameraIntro();
                }
            }
        }

        Vector3 nextPos = LookTarget.position;

        // Eases at one unit per game-time second toward 1 while the ball moves or is out of
        // bounds, and toward 0 once it rests in bounds.
        _focusInterp = Mathf.MoveTowards(_focusInterp, ((!Ball.IsResting() || Ball.IsOutOfBounds()) ? 1 : 0), TimeHelper.GameTime.DeltaTime);
        CameraObj.fieldOfView = iTween.FloatInterp(MaxFOV, FocusFOV, _focusInterp, iTween.EaseType.easeInOutCubic);

        // The camera's local offset holds direction and distance. Its magnitude is the current
        // distance, kept in posHeight as the start of later blends.
        Vector3 idealPosition = CameraObj.transform.localPosition;
        float newHeight = idealPosition.magnitude;
        float posHeight = newHeight;

        // When true, the pivot snaps to nextPos this frame instead of easing.
        bool badPosition = false;

        Vector3 mousePos = GetMousePos();

        // Shows one pending tutorial at a time once the camera has been active long enough. The
        // vertical look tutorial comes first, then free look, then risky.
        if (_timeActive > TimeBeforeTutorial)
        {
            if (!_shownLookVertTutorial)
            {
                _shownLookVertTutorial = true;
                _totalTutorialCamAnglesMoved = 0f;
                GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.CameraLookVert));
            }
            else if (_mustShowFreeLookTutorial && !_shownFreeLookTutorial)
            {
                _shownFreeLookTutorial = true;
                _totalTutorialCamAnglesMoved = 0f;
                GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.CameraLookHoriz));
            }
            else if (!_shownRiskyTutorial && _showRiskyTutorial)
            {
                _shownRiskyTutorial = true;
                GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.RiskyShot));
            }
        }

        float xAxis = InputHelper.GetHorizAxis();
        float yAxis = InputHelper.GetVertAxis();

        // When not aiming and the main vertical axis is idle, the alternate look axis drives
        // pitch.
        if (yAxis == 0f && !_aimingBall)
        {
            yAxis = InputHelper.GetAltVertLookAxis();
        }

        // x goes through ControllerAxisCurve and y through SmoothLerp, each on the absolute value,
        // and then gets its sign back.
        xAxis = ControllerAxisCurve.Evaluate(Mathf.Abs(xAxis)) * Mathf.Sign(xAxis);
        yAxis = MathHelper.SmoothLerp(0f, 1f, Mathf.Abs(yAxis)) * Mathf.Sign(yAxis);

        _lastVertAxis = yAxis;

        // Horizontal stick direction is flipped while aiming.
        if (_aimingBall) {
            xAxis = -xAxis;
        }

        // Sticks move a synthetic pointer from the last touch. E.g. a full stick on a 1920-wide
        // screen with strength 0.01 moves it 19.2 pixels per frame. Only x moves while aiming.
        if (_usingSticks || _inToggleAimMode)
        {
            if (_draggingCamera)
            {
                mousePos.x = _lastTouch.x + xAxis * Screen.width * PadLookStrengthX;
                mousePos.y = _lastTouch.y + yAxis * Screen.height * PadLookStrengthY;
            }
            else
            {
                mousePos.x = _lastTouch.x + xAxis * Screen.width * PadAimStrengthX;
            }
        }

        var wasInToggleAimMode = this._inToggleAimMode;
        // After a shot, the impact marker fades along PowerShotFadeCurve for up to 5 seconds.
        // After a perfect risky shot it also shrinks by 2 units per second toward
        // PredictionFXScaleMin.
        if (_timeSinceShot < 5f && !_aimingBall && ImpactProjector.gameObject.activeSelf)
        {
            _timeSinceShot += Time.deltaTime;
            float fade = PowerShotFadeCurve.Evaluate(_timeSinceShot);
            Color predictColor = ImpactProjector.material.GetColor("_Color");
            predictColor.a = fade;
            ImpactProjector.material.SetColor("_Color", predictColor);
            if (_lastRiskyShotWasPerfect)
            {
                ImpactProjector.orthographicSize = Mathf.Max(PredictionFXScaleMin, ImpactProjector.orthographicSize - Time.deltaTime * 2f);
            }
            if (fade <= Mathf.Epsilon)
            {
                ImpactProjector.gameObject.SetActive(false);
            }
        }

        // While aiming, horizontal input yaws the pivot. A release, or PadA in toggle mode, only
        // stops the spin here; the shot itself is handled further down.
        if (_aimingBall)
        {
            if (Input.GetMouseButtonUp(0) || (wasInToggleAimMode && _usingSticks && Input.GetButtonDown("PadA")))
            {
                _rotateSpeed = Vector3.zero;
            }
            else
            {
                if (xAxis != 0f || yAxis != 0f)
                {
                    _usingSticks = true;
                    _hasUsedSticks = _usingSticks;
                }
                else
                {
                    _usingSticks = false;
                }

                // Pointer aiming is absolute: yaw = start yaw + sign × curve(|offset|) ×
                // AimAmountAtEdges. E.g. start 0.5, pointer 0.75 gives 0.25 × 2 = 0.5, negated
                // unless InvertAimDir, so yaw falls by curve(0.5) × 179 degrees.
                if (!_hasUsedSticks)
                {
                    float mousePosRatioX = mousePos.x / Screen.width;

                    // A pointer held still for AimTimeBeforeCurveReset seconds more than 0.05 from
                    // the reference becomes the new zero point. This allows aiming past the screen
                    // edge by lifting and holding.
                    if (Mathf.Abs(mousePosRatioX - _lastAimAmount) < 0.01f)
                    {
                        _timeAimIsStuck += Time.deltaTime;
                        if (_timeAimIsStuck > AimTimeBeforeCurveReset && Mathf.Abs(mousePosRatioX - _startTouchForAim) > 0.05f)
                        {
                            _startTouchForAim = mousePosRatioX;
                            _startAimAngle.y = transform.eulerAngles.y;
                            _timeAimIsStuck = 0f;
                        }
                    }
                    else
                    {
                        _timeAimIsStuck = 0f;
                    }

                    _lastAimAmount = mousePosRatioX;

                    float aimTouch = mousePosRatioX - _startTouchForAim;

                    aimTouch = Mathf.Clamp(aimTouch, -0.5f, 0.5f) * 2f;

                    if (!GameData.InvertAimDir)
                    {
                        aimTouch *= -1f;
                    }

                    float aimAmount = Mathf.Sign(aimTouch) * ((Screen.width <= Screen.height) ? AimAmountCurvePortrait : AimAmountCurve).Evaluate(Mathf.Abs(aimTouch));

                    Vector3 euler = transform.eulerAngles;
                    euler.y = _startAimAngle.y + aimAmount * AimAmountAtEdges;
                    transform.eulerAngles = euler;
                    _rotateSpeed.y = 0;
                }
                else
                {
                    // Stick aiming sets a yaw speed instead. A change of 1% of screen width in one
                    // frame gives 100 degrees per second.
                    float xDiff = mousePos.x - _lastTouch.x;
                    if (xDiff != 0f) {
                        _rotateSpeed.y = 10000f * xDiff / Screen.width;
                    }

                    _lastTouch = mousePos;
                }
            }

            _lastTouch = mousePos;
        }
        else if (Ball.IsResting() || Ball.DoneFirstBounce || _wasPutt)
        {
            // While the ball rests, zoom is applied and the idle or out-of-bounds distance becomes
            // the target. Out of bounds also makes the pivot snap.
            if (Ball.IsResting())
            {
                UpdateZoom(false);

                badPosition = Ball.IsOutOfBounds();
                newHeight = (Ball.IsOutOfBounds()) ? FarHeight : _currentIdleHeight;
            }
            if (!_draggingCamera)
            {
                // A click, a PadA press (not the one that ended a pause) or any stick input starts
                // either aiming or a camera drag.
                if (Input.GetMouseButtonDown(0) || (Input.GetButtonDown("PadA") && !_wasPaused) || (yAxis != 0f || xAxis != 0f))
                {
                    Camera cam = CameraObj.GetComponent<Camera>();
                    Vector3 ballPos = cam.WorldToScreenPoint(Ball.Transform.position);
                    ballPos.z = 0;

                    // A hit within 0.25 inch of the ball's screen point starts aiming; 100 pixels
                    // is used when dpi is unknown. At 400 dpi both limits equal 100 pixels.
                    float distToPad = (mousePos - ballPos).magnitude;

                    bool canHitBall = distToPad < 100f;
                    if (Screen.dpi > 0f)
                    {
                        float inches = distToPad / Screen.dpi;
                        canHitBall = inches < 0.25f;
                    }

                    // PadA always counts as hitting the ball and switches to toggle aim mode. It
                    // also places the pointer on the ball.
                    if (Input.GetButtonDown("PadA"))
                    {
                        mousePos = ballPos;
                        canHitBall = true;
                        this._inToggleAimMode = true;
                        _hasUsedSticks = true;
                    }
                    else
                    {
                        this._inToggleAimMode = false;
                    }

                    if (yAxis != 0f || xAxis != 0f)
                    {
                        _hasUsedSticks = true;
                        _usingSticks = _hasUsedSticks;
                    }
                    else if (Input.GetMouseButtonDown(0))
                    {
                        _hasUsedSticks = false;
                    }

                    // Aiming needs a hit, no pinch, a ball that can be aimed and no replay
                    // running, and it is only allowed after the look-at-flag tutorial.
                    if (canHitBall && !_isPinching && Ball.CanAim() && !watchingReplay)
                    {
                        if (_passedLookFlagTutorial)
                        {
                            newHeight = NearHeight;

                            // The distance blends from the current value toward NearHeight instead
                            // of jumping.
                            _initCameraDist = posHeight;
                            _cameraDistLerp = 0f;
                            _blendingFromTouch = true;

                            _aimingBall = true;
                            _hadRiskyShot = false;
                            _aimedWithTouch = false;
                            _aimTime = 0f;
                            _timeHeldInPowerShotLocation = 0f;
                            _aimRatios.Clear();

                            // All aim references are anchored to this touch, and the release
                            // history starts empty.
                            _lastAimTouch = mousePos;
                            _startTouch = mousePos.x / Screen.width;
                            _startTouchForAim = _startTouch;
                            _lastAimAmount = _startTouch;
                            _timeAimIsStuck = 0f;

                            _hasAimedEnough = false;
                            _wasAiming = false;
                            _startAimAngle = transform.eulerAngles;
                            _lastStickAimRatio = 0f;

                            if (!_passedAimBallTutorial)
                            {
                                _passedAimBallTutorial = true;
                                GameUI.Instance.TutorialUI.CompleteTutorial(OnAimTutorialFinished);
                            }

                            // The cancel tutorial is shown once, not in toggle mode, and not while
                            // a risky tutorial is still pending.
                            if (!_shownCancelTutorial && !_passedCancelTutorial && !_inToggleAimMode && GameData.ShownAimTutorial)
                            {
                                if (!_showRiskyTutorial || _passedRiskyTutorial)
                                {
                                    _shownCancelTutorial = true;
                                    GameUI.Instance.SecondaryTutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.CancelShot));
                                }
                            }
                        }
                    }
                    else if (!_draggingCamera && _doneInitialCamera && !Input.GetButtonDown("PadA"))
                    {
                        // A miss (or no aim allowed) starts a camera drag once the intro is done,
                        // but never from a PadA press.
                        _draggingCamera = true;
                        _lastTutorialCamAngles = cam.transform.eulerAngles;
                    }

                    _lastTouch = mousePos;
                }
            }
        }
        // Holding the pointer, toggle mode or any stick input keeps a drag going.
        if (Input.GetMouseButton(0) || _inToggleAimMode || xAxis != 0 || yAxis != 0)
        {
            if (_draggingCamera)
            {
                float xDiff = mousePos.x - _lastTouch.x;

                if (!_usingSticks || _inToggleAimMode || xDiff != 0f)
                {
                    // Drag speed comes from the pointer delta: 1% of width per frame gives 100
                    // degrees per second of yaw, and 1% of height gives 30 of pitch. An idle stick
                    // leaves the yaw speed to decay.
                    _rotateSpeed.y = 10000f * xDiff / Screen.width;
                }
                _rotateSpeed.x = 3000f * (_lastTouch.y - mousePos.y) / Screen.height;

                _lastTouch = mousePos;

                // Each look tutorial locks the other axis and completes after more than 20 degrees
                // of camera movement along its own axis.
                if (!_passedLookVertTutorial)
                {
                    _rotateSpeed.y = 0f;

                    _totalTutorialCamAnglesMoved += Mathf.Abs(Mathf.DeltaAngle(CameraObj.transform.eulerAngles.x, _lastTutorialCamAngles.x));
                    _lastTutorialCamAngles = CameraObj.transform.eulerAngles;
                    if (_totalTutorialCamAnglesMoved > 20f)
                    {
                        GameUI.Instance.TutorialUI.CompleteTutorial(OnLookVertTutorialFinished);
                    }
                }
                else if (!_passedLookHorizTutorial)
                {
                    _rotateSpeed.x = 0f;

                    _totalTutorialCamAnglesMoved += Mathf.Abs(Mathf.DeltaAngle(CameraObj.transform.eulerAngles.y, _lastTutorialCamAngles.y));
                    _lastTutorialCamAngles = CameraObj.transform.eulerAngles;
                    if (_totalTutorialCamAnglesMoved > 20f)
                    {
                        GameUI.Instance.TutorialUI.CompleteTutorial(OnLookHorizTutorialFinished);
                    }
                }
                else if (_shownFreeLookTutorial && !_passedFreeLookTutorial)
                {
                    _totalTutorialCamAnglesMoved += Mathf.Abs(Mathf.DeltaAngle(CameraObj.transform.eulerAngles.y, _lastTutorialCamAngles.y));
                    _lastTutorialCamAngles = CameraObj.transform.eulerAngles;
                    if (_totalTutorialCamAnglesMoved > 20f)
                    {
                        GameUI.Instance.TutorialUI.CompleteTutorial(OnLookHorizTutorialFinished);
                    }
                }
                else if (!_passedLookFlagTutorial && _tutorialGolfHole != null)
                {
                    // The flag tutorial completes when the camera faces within 1 degree of the
                    // hole with a pivot pitch under 50.
                    float angle = MathHelper.AngleFromSourceToTargetPos(CameraObj.transform, CameraObj.transform.eulerAngles.y, _tutorialGolfHole.transform.position);
                    angle = Mathf.Abs(angle);
                    if (angle < 1f)
                    {
                        if (transform.eulerAngles.x < 50f) {
                            GameUI.Instance.TutorialUI.CompleteTutorial(OnLookFlagTutorialFinished);
                        }
                    }
                }

                // While the look target sits fully on the ball, dragging keeps resetting the
                // restore timer.
                if (_moveRestoreRatio == 0f)
                {
                    _timeSinceMove = 0f;
                }
            }
        }
        else if (_draggingCamera)
        {
            // On release the drag ends, and the remaining yaw speed is capped at ±1000 degrees per
            // second so it coasts and decays.
            _draggingCamera = false;
            _usingSticks = false;

            if (Input.GetMouseButtonUp(0) || xAxis == 0 || yAxis == 0)
            {
                _rotateSpeed.y = Mathf.Clamp(_rotateSpeed.y, -1000f, 1000f);
            }
        }
        else
        {
            // Idle: pitch speed decays at 1500 degrees per second squared, and stick use stops.
            _usingSticks = false;
            _rotateSpeed.x = Mathf.MoveTowards(_rotateSpeed.x, 0f, 1500f * Time.deltaTime);
        }

        // Integrates the speeds with game time, clamps pitch to MinPitch–MaxPitch, and then
        // reduces the speed's length by 3000 per second (500 with sticks), keeping its direction.
        if (_rotateSpeed.sqrMagnitude != 0f && !_isPinching)
        {
            Vector3 euler = transform.eulerAngles;
            euler.x += _rotateSpeed.x * TimeHelper.GameTime.DeltaTime;
            euler.x = Mathf.Clamp(euler.x, MinPitch, MaxPitch);
            euler.y += _rotateSpeed.y * TimeHelper.GameTime.DeltaTime;
            transform.eulerAngles = euler;
            float speed = _rotateSpeed.magnitude;
            speed = Mathf.MoveTowards(speed, 0f, TimeHelper.GameTime.DeltaTime * ((!_hasUsedSticks) ? 3000f : 500f));
            _rotateSpeed = _rotateSpeed.normalized * speed;
        }

        // Aiming: turns the pull-back into a shot ratio, computes direction and strength, draws
        // the preview, frames the camera, and on release launches or cancels.
        if (_aimingBall)
        {
            // The pull-back anchor drifts to screen centre at 200 pixels per second. The
            // horizontal reference moves toward 0.5 by up to 200 per second, so it settles there
            // almost at once.
            Vector3 centerOfScreen = new Vector3(0.5f * Screen.width, 0.5f * Screen.height, 0f);
            this._lastAimTouch = Vector3.MoveTowards(this._lastAimTouch, centerOfScreen, Time.deltaTime * 200f);
            _startTouch = Mathf.MoveTowards(_startTouch, centerOfScreen.x / Screen.width, Time.deltaTime * 200f);

            // Pull-back is the downward drag from the anchor as a fraction of screen height,
            // doubled and capped at 1. E.g. a 1000-pixel screen, anchor 600 and pointer 350 gives
            // 0.25, so 0.5.
            float topTouch = (this._lastAimTouch.y - mousePos.y) / Screen.height;

            if (CanPullUpToAim) {
                topTouch = Mathf.Abs(topTouch);
            }
            topTouch = 2f * Mathf.Min(0.5f, topTouch);

            bool hitBounds = false;

            // Sticks set the ratio directly from the vertical axis and never go out of bounds.
            if (_hasUsedSticks)
            {
                topTouch = -yAxis;
            }
            else
            {
                float distanceOffBottomOfScreen;

                if (Screen.dpi != 0f)
                {
                    distanceOffBottomOfScreen = BottomScreenCancelInches;
                }
                else
                {
                    distanceOffBottomOfScreen = BottomScreenCancelRatio;
                }

                // Out-of-bounds limit in ratio terms. E.g. 400 dpi, 2000-pixel height and 0.4
                // inches gives 1 - 160 / 2000 = 0.92.
                float minMousePosRatioVertical = Screen.dpi != 0f ? 1f - distanceOffBottomOfScreen * Screen.dpi / Screen.height : BottomScreenCancelRatio;
                if (topTouch > minMousePosRatioVertical)
                {
                    hitBounds = true;
                }
                else
                {
                    float horizontalRatio = mousePos.x / Screen.width - 0.5f;
                    float maxWidth = EdgeAimScreenRatio * 0.5f;
                    if (Mathf.Abs(horizontalRatio) > maxWidth)
                    {
                        hitBounds = true;
                    }
                }

                // A short grace period: when the pointer has been released and the aim left bounds
                // less than 0.25 seconds ago, the last valid ratio is used.
                if (!hitBounds)
                {
                    _lastTimeOfSafeRatio = Time.time;
                    _lastSafeRatio = topTouch;
                }
                else if (!Input.GetMouseButton(0) && Time.time - _lastTimeOfSafeRatio < 0.25f)
                {
                    hitBounds = false;
                    topTouch = _lastSafeRatio;
                }
                _lastStickAimRatio = topTouch; 
            }
            // Clamped to 0..1, then limited to a change of 2 per second from the previous frame's
            // ratio.
            topTouch = Mathf.Clamp01(topTouch);
            topTouch = Mathf.MoveTowards(_lastStickAimRatio, topTouch, Time.deltaTime * 2f);
            _lastStickAimRatio = topTouch;

            float percentageInPowerShotRange = 0;
            bool hasPowerShot = false;

            // Surface data for the ball's tile sets the multipliers, whether a risky shot is
            // allowed, and whether the shot is a putt.
            TerrainBlock currentBlock = Ball.CurrentBlock;
            SurfaceData data = null;
            if (currentBlock != null) {
                var terrain = currentBlock.GetComponentInParent<Terrain>();
                if (terrain != null) {
                    data = terrain.TerrainConfig.GetSurfaceDataFromIndex(currentBlock.TileIndex);
                }
            }

            // Screen height in inches (9 when dpi is unknown) picks the phone margin below 3
            // inches.
            float maxInches = Screen.dpi != 0f ? Screen.height / Screen.dpi : 9f;
            float marginLength;
            if (maxInches >= 3f) {
                marginLength = BottomScreenEdgeMargin;
            } else {
                marginLength = BottomScreenEdgeMarginPhones;
            }
            topTouch = PullBackCurve.Evaluate(topTouch);
            if (topTouch > 1f - marginLength && _shownRiskyTutorial && data != null && data.AllowsRiskyShot) {
                // Risky zone test. With margin 0.45, anything above 0.55 enters the zone and the
                // ratio becomes 1; from 0.73 up the percentage becomes 1 and the shot turns risky.
                // The first risky shot completes the risky tutorial.
                percentageInPowerShotRange = Mathf.InverseLerp(1f - marginLength * 0.6f, 1f - marginLength * 0.4f, topTouch);

                if (percentageInPowerShotRange > 0f) {
                    percentageInPowerShotRange = 1f;
                    hasPowerShot = true;

                    if (!_passedRiskyTutorial && _shownRiskyTutorial) {
                        _passedRiskyTutorial = true;
                        GameData.ShownRiskyTutorial = true;
                        GameUI.Instance.TutorialUI.CompleteTutorial(null);
                    }
                }
                topTouch = 1f;
            } else {
                // Below the zone the ratio is rescaled against 1 - margin and capped at 1, so full
                // power is reached just before the risky zone.
                topTouch = Mathf.Min(1f, MathHelper.InverseLerp(0f, 1f - marginLength, topTouch));
            }
            float useThisRatio = topTouch;

            // Direction is the camera's flat forward with a vertical part of tan(pitch). E.g. a
            // 30-degree lerped pitch adds y ≈ 0.577 before normalising.
            Vector3 shotDirection = CameraObj.transform.forward;
            shotDirection.y = 0f;
            shotDirection.Normalize();
            shotDirection.y = Mathf.Tan(Mathf.Deg2Rad * Mathf.Lerp(Ball.MinShootPitch, Ball.MaxShootPitch, useThisRatio));

            shotDirection.Normalize();

            float predictArcRatio = topTouch;
            float arcLinesRatio = 1f;

            bool isPutt = false;
            float puttSnap = 0.5f;

            float riskyShotInaccuracy = 6f;
            float riskyShotStrength = 1f;

            // The hole's and the surface's pitch scalars change only the vertical part. Strength,
            // spread and arc length use the surface multipliers.
            if (GameScene.CurrentHole != null) {
                shotDirection.y *= GameScene.CurrentHole.PitchScalar;
            }

            if (data != null) {
                useThisRatio *= data.StrengthMultiplier;
                predictArcRatio *= data.InaccuracyMultiplier;
                riskyShotInaccuracy = data.RiskyShotInaccuracyMultiplier;
                riskyShotStrength = data.RiskyShotStrengthMultiplier;
                arcLinesRatio *= data.PredictionArcRatio;
                shotDirection.y *= data.PitchMultiplier;

                // Sticky surfaces make the shot a putt. On flat putts the preview friction is the
                // mean of the surface and ball dynamic friction; otherwise it stays 0.5.
                if (data.StickToSurface) {
                    isPutt = true;

                    if (shotDirection.y == 0) {
                        puttSnap = 0.5f * (data.Material.dynamicFriction + Ball.Collider.material.dynamicFriction);
                    }

                    shotDirection.Normalize();
                }
            }


            // Strength is lerped from MinStrength to MaxStrength (MaxPuttStrength for putts) by
            // the ratio. Putts can never be risky.
            float strength = Mathf.Lerp(Ball.MinStrength, (!isPutt) ? Ball.MaxStrength : Ball.MaxPuttStrength, useThisRatio);
            hasPowerShot &= !isPutt;

            float camShakeIntensity = 1f;
            float circleRatio = 1f;
            // On the first risky frame the cycle start is set 3–5 seconds ahead. After that, the
            // phase is the elapsed time modulo the cycle length, e.g. 5 s into a 4 s cycle gives
            // 0.25.
            if (hasPowerShot) {
                if (!_hadRiskyShot) {
                    _riskyShotCycleStartTime = Time.time + UnityEngine.Random.Range(RiskyShotMinTimeAtMaxRisk, RiskyShotMaxTimeAtMaxRisk);
                } else if (Time.time > _riskyShotCycleStartTime) {
                    float cyclePos = ((Time.time - _riskyShotCycleStartTime) % RiskyShotCycleDuration) / RiskyShotCycleDuration;
                    camShakeIntensity = RiskyShotCurve.Evaluate(cyclePos);
                    circleRatio = RiskyShotCircleCurve.Evaluate(cyclePos);
                }
                strength = Mathf.Lerp(strength, strength * riskyShotStrength, percentageInPowerShotRange);
                
                // Risky aiming keeps the shake intensity at 0.06 or more.
                _cameraShakeIntensity = Mathf.Max(0.06f, camShakeIntensity);
            }

            _hadRiskyShot = hasPowerShot;

            // Camera distance follows the shot ratio between the near and far values.
            if (isPutt)
            {
                newHeight = Mathf.Lerp(NearHeightPutting, FarHeightPutting, useThisRatio);
            }
            else
            {
                newHeight = Mathf.Lerp(NearHeight, FarHeight, useThisRatio);
            }

            // The preview and a shot need a ratio above 0.1 inside bounds. _hasAimedEnough latches
            // once that has happened.
            bool showPredictionArc = useThisRatio > 0.1f && !hitBounds;
            if (showPredictionArc) {
                _hasAimedEnough = true;
            }
            // The cancel prompt changes only after a valid aim. Leaving a valid aim the first time
            // completes the cancel tutorial.
            if (_wasAiming != showPredictionArc) {
                if (OnShowCancelShotPromptChanged != null && _hasAimedEnough) {
                    if (!showPredictionArc && !_passedCancelTutorial && _shownCancelTutorial) {
                        _passedCancelTutorial = true;
                        GameData.PassedCancelTutorial = _passedCancelTutorial;
                        GameUI.Instance.SecondaryTutorialUI.CompleteTutorial(null);
                    }
                    OnShowCancelShotPromptChanged(!showPredictionArc);
                }
                _wasAiming = showPredictionArc;
            }

            // Pitch moves toward the lerped aiming pitch at 50 degrees per second, capped at
            // MaxPitch.
            Vector3 euler = transform.eulerAngles;
            float pitch = Mathf.Lerp(NearPitch, FarPitch, useThisRatio);
            euler.x = Mathf.Min(Mathf.MoveTowardsAngle(euler.x, pitch, 50f * Time.deltaTime), MaxPitch);
            transform.eulerAngles = euler;

            _blendCameraHeightInstantly = !_blendingFromTouch;

            // Horizontal pointer offset from centre maps onto a sideways camera offset (zero for
            // putts) that grows with the pull-back.
            float aimingScreenDiff = (mousePos.x / Screen.width) - _startTouch;
            aimingScreenDiff = (!isPutt) ? (MathHelper.MapValueOntoRangeSmooth(aimingScreenDiff, -0.5f, 0.5f, AimArcOffset * 0.25f, AimArcOffset)) : 0f;

            idealPosition.x = iTween.FloatInterp(0, aimingScreenDiff, topTouch, iTween.EaseType.easeInQuad);

            // While aiming, the pivot snaps to the framing point every frame.
            badPosition = true;

            // Normal shots scale the spread by rain, capped at the rain maximum. Risky aim counts
            // seconds held within 2 degrees of yaw.
            float actualBallInaccuracy = BallEndInaccuracy * predictArcRatio;
            if (hasPowerShot) {
                PredictionArc.startColor = PredictionArcPowerShotColor;
                PredictionArc.endColor = PredictionArcPowerShotColor;

                if (Mathf.Abs(Mathf.DeltaAngle(_lastPowerShotYaw, transform.eulerAngles.y)) > 2f) {
                    _lastPowerShotYaw = transform.eulerAngles.y;
                    _timeHeldInPowerShotLocation = 0f;
                } else {
                    _timeHeldInPowerShotLocation += Time.deltaTime;
                }
            } else {
                if (RainObject.RainInstance != null) {
                    actualBallInaccuracy = Mathf.Min(RainObject.RainInstance.MaxInaccuracy, actualBallInaccuracy * RainObject.RainInstance.InaccuracyScalar);
                }
                Color powerShotColor = Color.Lerp(Color.white, PredictionArcPowerShotColor, topTouch);
                PredictionArc.startColor = powerShotColor;
                PredictionArc.endColor = powerShotColor;
                _timeHeldInPowerShotLocation = 0f;
            }

            if (GameScene.CurrentHole != null) {
                actualBallInaccuracy *= GameScene.CurrentHole.InacurracyScalar;
            }
            // A first trajectory pass, with the arc hidden, gives the landing and focus points
            // used to frame the camera. Putts draw their line here instead.
            Vector3 finalPos, focusPos;
            if (isPutt) {
                PredictPutt(Ball.Transform.position, shotDirection * strength * arcLinesRatio, useThisRatio, puttSnap, out finalPos, out focusPos);
                PredictionArc.gameObject.SetActive(showPredictionArc);
            } else {
                UpdateTrajectory(Ball.Transform.position, shotDirection * strength * arcLinesRatio * 1.05f, useThisRatio, topTouch, out finalPos, out focusPos, false);
            }

            nextPos.y = Ball.Transform.position.y;
            float focusRatio;
            if (hasPowerShot) {
                focusRatio = PowerShotCameraFocusRatio;
            } else if (isPutt) {
                focusRatio = PuttingCameraFocusRatio;
            } else {
                focusRatio = Mathf.Lerp(MinCameraFocusRatio, MaxCameraFocusRatio, useThisRatio);
            }
            // The pivot moves from the ball toward the focus point by the focus ratio, kept at
            // ball height.
            nextPos = Vector3.Lerp(Ball.Transform.position, focusPos, focusRatio);
            nextPos.y = Ball.Transform.position.y;

            ImpactProjector.gameObject.SetActive(showPredictionArc && !isPutt);

            if (showPredictionArc) {
                var impactColor = Color.Lerp(PowerShotFocusedColor, PowerShotNormalColor, (!hasPowerShot) ? 1f : camShakeIntensity);
                ImpactProjector.material.SetColor("_Color", impactColor);

                ImpactProjector.transform.position = finalPos + new Vector3(0f, 10f, 0f);
                float impactScale = actualBallInaccuracy;
                if (hasPowerShot) {
                    impactScale = Mathf.Lerp(actualBallInaccuracy, actualBallInaccuracy * riskyShotInaccuracy * Mathf.Lerp(0.3f, 1f, circleRatio), percentageInPowerShotRange);
                }
                // Marker size = min scale × (spread + 0.5) × 1.5. E.g. min 2 and spread 1 gives
                // 4.5. In risky mode the spread grows with the risky multiplier, scaled by the
                // cycle between 30% and 100%.
                ImpactProjector.orthographicSize = PredictionFXScaleMin * (impactScale + 0.5f) * 1.5f;
            }

            // The second pass draws the visible arc. In risky mode, Perlin noise over the cycle
            // time wobbles yaw by up to ±5 degrees and strength by a few percent times the spread,
            // and the wobbles shrink as the shake value falls.
            if (!isPutt) {
                if (hasPowerShot)
                {
                    float powerShotInacc = actualBallInaccuracy * Mathf.Lerp(actualBallInaccuracy, actualBallInaccuracy * riskyShotInaccuracy, percentageInPowerShotRange);
                    float perlinX = Mathf.PerlinNoise(239874f, (Time.time - _riskyShotCycleStartTime) * 1f);
                    float perlinZ = Mathf.PerlinNoise(123787f, (Time.time - _riskyShotCycleStartTime) * 0.7f);
                    powerShotInacc *= Mathf.Max(0.1f, camShakeIntensity);

                    float strengthScalar = Mathf.Lerp(1.05f, 1.01f, camShakeIntensity);
                    float randomScalar = strengthScalar + Mathf.Lerp(-0.02f, 0.06f, perlinX) * powerShotInacc;
                    float yawRot = Mathf.Lerp(-5f, 5f, perlinZ) * powerShotInacc;

                    shotDirection = Quaternion.Euler(0f, yawRot, 0f) * shotDirection;
                    strength *= randomScalar;
                    UpdateTrajectory(Ball.Transform.position, shotDirection * strength * arcLinesRatio, useThisRatio, topTouch, out finalPos, out focusPos, showPredictionArc);
                } else {
                    UpdateTrajectory(Ball.Transform.position, shotDirection * strength * arcLinesRatio * 1.05f, useThisRatio, topTouch, out finalPos, out focusPos, showPredictionArc);
                }
            }

            // Strength samples are kept only for touch aiming, and the queue holds at most 20.
            _aimTime += Time.deltaTime;
            if (_aimTime > 0.3f) {
                _aimedWithTouch |= Input.touchCount > 0;
            }
            if (_aimedWithTouch) {
                AimRatio ratio = new AimRatio();
                ratio.Time = Time.time;
                ratio.Ratio = strength;
                _aimRatios.Enqueue(ratio);
                if (_aimRatios.Count > 20) {
                    _aimRatios.Dequeue();
                }
            }
            // Releasing the pointer, pressing PadA again in toggle mode, or lifting every touch in
            // toggle mode ends the aim.
            if (Input.GetMouseButtonUp(0) || (_inToggleAimMode && wasInToggleAimMode && (Input.GetButtonDown("PadA") || (_aimedWithTouch && Input.touchCount == 0)))) {
                if (!hitBounds) {
                    // Drops samples oldest first until one under 0.3 seconds old is found. Its
                    // strength replaces the current one, and no sample keeps the current one.
                    if (_aimedWithTouch) {
                        float timeFromNow = 0.3f;
                        while (timeFromNow >= 0.3f && _aimRatios.Count > 0) {
                            var ratio = _aimRatios.Dequeue();
                            timeFromNow = Time.time - ratio.Time;
                            if (timeFromNow < 0.3f) {
                                strength = ratio.Ratio;
                            }
                        }
                    }

                    // Restarts the distance blend from where the camera is, toward the idle
                    // height.
                    if (!_blendCameraHeightInstantly)
                    {
                        _initCameraDist = posHeight;
                        _cameraDistLerp = 0f;
                    }

                    if (OnShowCancelShotPromptChanged != null)
                    {
                        OnShowCancelShotPromptChanged(false);
                    }

                    if (showPredictionArc) {
                        if (!_passedShootBallTutorial) {
                            _passedShootBallTutorial = true;
                            GameData.ShownAimTutorial = true;
                            GameUI.Instance.TutorialUI.CompleteTutorial(null);
                        }

                        if (!_passedCancelTutorial && _shownCancelTutorial) {
                            _passedCancelTutorial = true;
                            GameData.PassedCancelTutorial = _passedCancelTutorial;
                            GameUI.Instance.SecondaryTutorialUI.CompleteTutorial(null);
                        }

                        // A perfect risky shot is released while the cycle's shake value is under
                        // 0.1.
                        _lastRiskyShotWasPerfect = hasPowerShot && camShakeIntensity < 0.1f;

                        // risky shot control
                        if (!hasPowerShot) {
                            // Normal shots get random spread: up to 5% × spread extra strength and
                            // ±2.5 degrees × spread of yaw.
                            float strengthTweak = 1.05f + UnityEngine.Random.Range(0f, 0.05f) * actualBallInaccuracy;
                            float rotTweak = UnityEngine.Random.Range(-2.5f, 2.5f) * actualBallInaccuracy;
                            shotDirection = Quaternion.Euler(0f, rotTweak, 0f) * shotDirection;
                            strength *= strengthTweak;
                        }

                        _wasPutt = isPutt;

                        if (isPutt && RainObject.RainInstance != null) {
                            strength *= RainObject.RainInstance.PuttingStrengthScalar;
                        }

                        // The same values go to the ball launch and to GameData.DoShot for stats.
                        // Only a risky full shot keeps the impact marker visible to fade out.
                        Ball.Launch((shotDirection * strength), useThisRatio, isPutt, hasPowerShot, false);

                        GameScene.Instance.GameData.DoShot(useThisRatio, hasPowerShot, isPutt, hasPowerShot && camShakeIntensity < 0.1f);


                        _timeSinceShot = 0f;
                        if (isPutt || !hasPowerShot) {
                            ImpactProjector.gameObject.SetActive(false);
                        }
                    } else {
                        ImpactProjector.gameObject.SetActive(false);
                    }
                } else {
                    // A release out of bounds cancels the shot without launching.
                    if (OnShowCancelShotPromptChanged != null)
                    {
                        OnShowCancelShotPromptChanged(false);
                    }
                    ImpactProjector.gameObject.SetActive(false);
                }
                // Resets every aim and drag flag so the next frame starts fresh.
                badPosition = false;
                _hasAimedEnough = false;
                _aimingBall = false;
                _draggingCamera = false;
                _blendingFromTouch = false;
                _inToggleAimMode = false;
                _rotateSpeed = Vector3.zero;
                PredictionArc.gameObject.SetActive(false);
            }
        }
        else // not aiming balll
        {
            // Not aiming: the sideways offset returns to zero at 2 per second, and the pivot
            // target moves toward the look target at 5 units per second.
            idealPosition.x = Mathf.MoveTowards(idealPosition.x, 0f, Time.deltaTime * 2f);
            nextPos = Vector3.MoveTowards(nextPos, LookTarget.position, Time.deltaTime * 5f);
        }

        // A snap resets the blend. Otherwise the pivot eases from the last snapped position to
        // nextPos over one second.
        if (badPosition)
        {
            _targetBlendRatio = 0f;
            transform.position = nextPos;
        }
        else
        {
            _targetBlendRatio = Mathf.MoveTowards(_targetBlendRatio, 1f, Time.deltaTime);

            Vector3 position = transform.position;
            position.x = iTween.FloatInterp(_oldBlendTargetPos.x, nextPos.x, _targetBlendRatio, iTween.EaseType.easeInOutCubic);
            position.y = iTween.FloatInterp(_oldBlendTargetPos.y, nextPos.y, _targetBlendRatio, iTween.EaseType.easeInOutCubic);
            position.z = iTween.FloatInterp(_oldBlendTargetPos.z, nextPos.z, _targetBlendRatio, iTween.EaseType.easeInOutCubic);
            transform.position = position;
        }

        // When the ball has just come to rest in bounds, the distance blend restarts from the
        // current distance.
        if (!_ballWasSleeping && Ball.IsResting() && !Ball.IsOutOfBounds())
        {
            _cameraDistLerp = 0f;
            _initCameraDist = posHeight;
        }

        _cameraDistLerp = Mathf.MoveTowards(_cameraDistLerp, 1f, Time.deltaTime * 0.75f);

        // The distance blends smoothly over about 1.33 seconds, or jumps when instant blending is
        // set.
        posHeight = (!_blendCameraHeightInstantly) ? MathHelper.SmoothLerp(_initCameraDist, newHeight, _cameraDistLerp) : newHeight;

        _blendCameraHeightInstantly = false;

        // Keeps the sideways offset, normalises the y/z direction and scales it to the distance,
        // so the pitch comes from the offset direction.
        float leftToRight = idealPosition.x;
        idealPosition.x = 0f;
        idealPosition.Normalize();
        idealPosition *= posHeight;
        idealPosition.x = leftToRight;

        CameraObj.transform.localPosition = idealPosition;

        // The ball-ready marker appears (with a sound on its first frame) only while the ball
        // rests in bounds, no aim is active and the flag tutorial is passed. It grows from 1 to
        // 1.5 as the distance goes from NearHeight to MaxIdleHeight.
        if (Ball.IsResting())
        {
            if (!this.TouchProjector.gameObject.activeSelf && !this._aimingBall && !Ball.IsOutOfBounds() && _passedLookFlagTutorial) {
                MasterAudio.PlaySoundAndForget(BallReadySound);
            }
            this.TouchProjector.gameObject.SetActive(_passedLookFlagTutorial && !this._aimingBall && !Ball.IsOutOfBounds());
            this.TouchProjector.transform.position = Ball.Transform.position + new Vector3(0f, 1f, 0f);
            this.TouchProjector.orthographicSize = MathHelper.MapValueOntoRange(posHeight, NearHeight, MaxIdleHeight, 1f, 1.5f);
        }
        else
        {
            this.TouchProjector.gameObject.SetActive(false);
        }

        this._ballWasSleeping = (Ball.IsResting() && !Ball.IsOutOfBounds());
        // Snapped positions become the origin of the next eased blend.
        if (badPosition)
        {
            _oldBlendTargetPos = transform.position;
        }
        _wasPaused = TimeHelper.Paused;
    }

    /// <summary>
    /// With two or more touches, the first touch is used. Otherwise Input.mousePosition is used,
    /// which Unity also feeds from a single touch by default.
    /// </summary>
    private Vector3 GetMousePos() {
        if (Input.touchCount > 1) {
            return Input.GetTouch(0).position;
        }
        return Input.mousePosition;
    }

    /// <summary>
    /// A pinch before the intro ends does nothing. During an early aim (before any valid ratio) it
    /// cancels the aim and turns into camera control.
    /// </summary>
    void PinchRecognized(TKPinchRecognizer pinch)
    {
        if (!_doneInitialCamera)
        {
            return;
        }

        if (_aimingBall && !_hasAimedEnough)
        {
            _blendingFromTouch = false;
            _aimingBall = false;
            if (OnShowCancelShotPromptChanged != null) {
                OnShowCancelShotPromptChanged(false);
            }
            _draggingCamera = true;
            PredictionArc.gameObject.SetActive(false);
            ImpactProjector.gameObject.SetActive(false);
            _rotateSpeed = Vector3.zero;
        }

        // Zoom and pan only while the ball rests in bounds and no aim is active. The first
        // callback records the starting height and pinch centre.
        if (!_aimingBall && Ball.IsResting() && !Ball.IsOutOfBounds())
        {
            if (!_isPinching)
            {
                _idleHeightAtPinchStart = _currentIdleHeight;
                _isPinching = true;
                _draggingCamera = false;
                _lastTouchPos = pinch.touchLocation();
            }

            if (pinch.CurrentDistance > 0f)
            {
                // Height scales by the initial over the current distance and may overshoot the
                // range by the stretch buffer. E.g. spreading the fingers from 200 to 400 pixels
                // halves the height.
                float val = pinch.InitialDistance / pinch.CurrentDistance;
                _currentIdleHeight = Mathf.Clamp(_idleHeightAtPinchStart * val, NearHeight - IdleHeightStretchBuffer, MaxIdleHeight + IdleHeightStretchBuffer);
            }

            Vector2 pinchLocation = pinch.touchLocation();
            // Panning raycasts the old and new pinch centres onto the LookTest layer and moves the
            // look target by the ground difference. It stays within 5 units of the main terrain
            // bounds.
            if (pinchLocation.SquareDistance(_lastTouchPos) > 0f) {
                int mask = MiscHelper.GetLayerMask("LookTest");
                Ray ray = CameraObj.ScreenPointToRay(pinchLocation);
                Ray lastRay = CameraObj.ScreenPointToRay(_lastTouchPos);

                RaycastHit hit;
                RaycastHit lastHit;

                var hit1 = Physics.Raycast(ray, out hit, 200f, mask);
                var hit2 = Physics.Raycast(lastRay, out lastHit, 200f, mask);
                if (hit1 && hit2) {
                    var lookTargetPoint = LookTarget.position + lastHit.point - hit.point;
                    if (_mainTerrain != null) {
                        Rect bounds = _mainTerrain.GetBounds();
                        lookTargetPoint.x = Mathf.Clamp(lookTargetPoint.x, bounds.xMin - 5f, bounds.xMax + 5f);
                        lookTargetPoint.z = Mathf.Clamp(lookTargetPoint.z, bounds.yMin - 5f, bounds.yMax + 5f);
                    }
                    LookTarget.position = lookTargetPoint;
                }
                _lastTouchPos = pinchLocation;
            }
            // Restarts the restore timer and the height spring so the camera stays where it was
            // pinched.
            _timeSinceMove = 0f;
            _moveRestoreRatio = 0f;
            _pinchRestoreRatio = 0f;
            _oldMoveTarget = LookTarget.position;
            _idleHeightAtPinchEnd = _currentIdleHeight;
        }
    }

    void PinchCompleted(TKPinchRecognizer pinch)
    {
        _isPinching = false;
    }

    /// <summary>
    /// Scroll zoom changes the idle height by 3 per notch within the stretched range. With no
    /// scroll or pinch, an overshoot eases back to NearHeight or MaxIdleHeight over one second.
    /// </summary>
    void UpdateZoom(bool forceUpdate)
    {
        if (forceUpdate || (Ball.IsResting() && !Ball.IsOutOfBounds()))
        {
            if (Input.mouseScrollDelta.y != 0f)
            {
                _currentIdleHeight = Mathf.Clamp(_currentIdleHeight + Input.mouseScrollDelta.y * -3f, NearHeight - IdleHeightStretchBuffer, MaxIdleHeight + IdleHeightStretchBuffer);
                _pinchRestoreRatio = 0f;
                _idleHeightAtPinchEnd = _currentIdleHeight;
            }
            else if (!_isPinching)
            {
                _pinchRestoreRatio = Mathf.MoveTowards(_pinchRestoreRatio, 1f, Time.deltaTime);

                if (_currentIdleHeight < NearHeight)
                {
                    _currentIdleHeight = iTween.FloatInterp(_idleHeightAtPinchEnd, NearHeight, _pinchRestoreRatio, iTween.EaseType.easeInOutCubic);
                }
                else if (_currentIdleHeight > MaxIdleHeight)
                {
                    _currentIdleHeight = iTween.FloatInterp(_idleHeightAtPinchEnd, MaxIdleHeight, _pinchRestoreRatio, iTween.EaseType.easeInOutCubic);
                }
            }
        }
    }

    /// <summary>
    /// Putt preview: the end point is the start plus the velocity scaled by (1 - friction)² × ratio
    /// × 0.9, dropped onto the ground. Twenty points between start and end are each projected 0.1
    /// above the ground. Returns false and leaves the line unchanged below a ratio of 0.01.
    /// </summary>
    private bool PredictPutt(Vector3 initialPosition, Vector3 velocity, float strengthRatio, float friction, out Vector3 impactPosition, out Vector3 focusPosition) {
        impactPosition = initialPosition;
        focusPosition = impactPosition;

        var stopsMoving = strengthRatio < 0.01f;

        if (stopsMoving) {
            return false;
        }

        PredictionArc.gameObject.SetActive(true);

        impactPosition = initialPosition;

        PredictionArc.positionCount = 20;
        PredictionArc.startColor = Color.white;
        PredictionArc.endColor = Color.white;
        PredictionArc.startWidth = 0.1f;
        PredictionArc.endWidth = 0.2f;

        int mask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("OutOfBounds") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("EditorOnly");
        // E.g. friction 0.4 gives 0.6² = 0.36, so a full-ratio putt travels 0.324 times its
        // velocity vector.
        impactPosition += velocity * MathHelper.Square(Mathf.Clamp01(1f - friction)) * strengthRatio * 0.9f;
        RaycastHit hit;
        if (Physics.Raycast(impactPosition + new Vector3(0f, 10f, 0f), Vector3.down, out hit, 20f, mask)) {
            impactPosition = hit.point;
        }

        float time = 0f;
        float inc = 0.05f;
        // Points sample t = 0 to 0.95 in 0.05 steps, so the last point stops just short of the
        // end.
        for (int i = 0; i < 20; ++i) {
            var pos = Vector3.Lerp(initialPosition, impactPosition, time);
            if (Physics.Raycast(pos + new Vector3(0f, 10f, 0f), Vector3.down, out hit, 20f, mask)) {
                pos = hit.point + new Vector3(0f, 0.1f, 0f);
            }
            PredictionArc.SetPosition(i, pos);
            time += inc;
        }

        ArcLineShadowProjector.gameObject.SetActive(false);

        focusPosition = impactPosition;
        return true;
    }

    /// <summary>
    /// Simulates flight for 40 steps with gravity, wind and linear drag. It returns whether the
    /// path hit a floor, water, out-of-bounds or reflect surface; impact is that hit or the last
    /// point. Focus is where the path drops back to launch height. The first 24 points are drawn
    /// when showArc is true.
    /// </summary>
    private bool UpdateTrajectory(Vector3 initialPosition, Vector3 velocity, float strengthRatio, float screenRatio, out Vector3 impactPosition, out Vector3 focusPosition, bool showArc)
    {
        focusPosition = initialPosition;
        impactPosition = focusPosition;
        Vector3 gravity = Physics.gravity;

        PredictionArc.gameObject.SetActive(showArc);

        bool showArcShadow = showArc;

        if (showArc)
        {
            PredictionArc.positionCount = 24;
        }

        float drag = Ball.RigidBody.drag;
        Vector3 currentPosition = initialPosition;
        float speed = velocity.magnitude;
        // Step time makes each step cover about 1.5 units at launch speed, scaled by 0.15–1 with
        // the ratio. E.g. speed 30 at full ratio gives 0.05 s. Zero speed gives a zero step.
        float timeStep = (speed == 0f) ? 0f : (1.5f / speed);
        timeStep *= Mathf.Lerp(0.15f, 1f, strengthRatio);

        int mask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("OutOfBounds") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("ReflectOnly") | MiscHelper.GetLayerMask("EditorOnly");
        bool hitImpact = false;
        // Constant half-g·t² term added to every step, on top of the velocity, which also gains
        // gravity each step.
        Vector3 gravityOffset = new Vector3(0f, 0.5f * gravity.y * timeStep * timeStep, 0f);

        bool hitFloor = false;

        WindObject wind = WindObject.WindInstance;
        Vector3 actualWind = (wind != null) ? wind.GetWindStrength(showArc) : Vector3.zero;

        for (int i = 0; i < 40; i++)
        {
            if (showArc && i < 24)
            {
                PredictionArc.SetPosition(i, currentPosition);
            }

            // Wind changes the velocity by height above the launch point.
            if (wind != null) {
                float heightAboveLaunch = Mathf.Max(0f, currentPosition.y - initialPosition.y);
                velocity += wind.GetResolvedWind(actualWind, heightAboveLaunch, timeStep);
            }

            Vector3 nextPosition = currentPosition + velocity * timeStep + gravityOffset;
            Vector3 diff = nextPosition - currentPosition;
            RaycastHit hit;
            // Only the first hit counts. Drawn points after it collapse onto the last pre-hit
            // position, and drawing stops.
            if (!hitImpact && Physics.Raycast(currentPosition, diff.normalized, out hit, diff.magnitude, mask))
            {
                hitImpact = true;
                Vector3 hitPos = hit.point + new Vector3(0f, 0.1f, 0f);

                impactPosition = hitPos;

                if (showArc)
                {
                    for (int j = i + 1; j < 24; j++)
                    {
                        PredictionArc.SetPosition(j, currentPosition);
                    }
                }

                showArc = false;
            }

            // The first crossing below launch height is interpolated between the two step
            // positions.
            if (!hitFloor && nextPosition.y <= initialPosition.y)
            {
                hitFloor = true;
                float ratio = Mathf.InverseLerp(currentPosition.y, nextPosition.y, initialPosition.y);
                focusPosition = Vector3.Lerp(currentPosition, nextPosition, ratio);
            }
            currentPosition = nextPosition;
            velocity += gravity * timeStep;
            // Drag shrinks the velocity by drag × step per step, never below zero.
            velocity *= Mathf.Clamp01(1f - drag * timeStep);
        }

        if (!hitImpact)
        {
            impactPosition = currentPosition;
        }

        if (!hitFloor)
        {
            focusPosition = currentPosition;
        }

        // The shadow parent sits at the launch point facing the impact, and is scaled to half the
        // flat distance.
        if (showArcShadow)
        {
            float radius = impactPosition.DistanceXZ(initialPosition) * 0.5f;
            Vector3 mainDiff = impactPosition - initialPosition;
            mainDiff.y = 0f;

            Vector3 pos = initialPosition;
            pos.y = ArcLineShadowProjector.transform.parent.position.y;
            ArcLineShadowProjector.transform.parent.position = pos;
            ArcLineShadowProjector.transform.parent.forward = mainDiff.normalized;

            ArcLineShadowProjector.transform.parent.localScale = new Vector3(radius, radius, radius);
            ArcLineShadowProjector.orthographicSize = radius;
        }

        ArcLineShadowProjector.gameObject.SetActive(showArcShadow && _canShowArcShadow);

        return hitImpact;
    }



    /// <summary>
    /// Shakes the camera's local angles randomly around their starting values while the intensity
    /// stays positive. It then restores them. A second start while one runs does nothing.
    /// </summary>
    IEnumerator ProcessCameraShake()
    {
        if (!this._isCameraShakeActive)
        {
            this._isCameraShakeActive = true;
            Vector3 originalAngles = CameraObj.transform.localEulerAngles;
            while (this._cameraShakeIntensity > 0f)
            {
                Vector3 targetAngles = new Vector3(originalAngles.x + UnityEngine.Random.Range(-_cameraShakeIntensity, _cameraShakeIntensity) * 0.5f,
                    originalAngles.y + UnityEngine.Random.Range(-_cameraShakeIntensity, _cameraShakeIntensity) * 0.2f,
                    originalAngles.z);
                targetAngles.x = Mathf.MoveTowardsAngle(CameraObj.transform.localEulerAngles.x, targetAngles.x, Time.deltaTime * 0.5f * 10f);
                targetAngles.y = Mathf.MoveTowardsAngle(CameraObj.transform.localEulerAngles.y, targetAngles.y, Time.deltaTime * 0.2f * 10f);
                CameraObj.transform.localEulerAngles = targetAngles;
                this._cameraShakeIntensity -= this._cameraShakeDecay * Time.deltaTime;
                yield return null;
            }
            CameraObj.transform.localEulerAngles = originalAngles;
            this._isCameraShakeActive = false;
        }
    }

    /// <summary>
    /// Completion callbacks move the tutorial chain forward: vertical look, then horizontal look,
    /// then look at flag, then aim ball.
    /// </summary>
    private void OnLookVertTutorialFinished()
    {
        this._passedLookVertTutorial = true;
        _totalTutorialCamAnglesMoved = 0f;
        GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.CameraLookHoriz));
    }

    private void OnLookHorizTutorialFinished()
    {
        this._passedLookHorizTutorial = true;
        this._passedFreeLookTutorial = true;
        GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.CameraLookFlag));
    }

    private void OnLookFlagTutorialFinished()
    {
        this._passedLookFlagTutorial = true;
        GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.AimBall));
    }

    /// <summary>
    /// If the aim finished while the ball is in flight and not aimed, the aim tutorial is saved as
    /// shown. Otherwise the shoot tutorial follows.
    /// </summary>
    private void OnAimTutorialFinished()
    {
        this._passedAimBallTutorial = true;
        if (!_aimingBall && !Ball.IsResting())
        {
            GameData.ShownAimTutorial = true;
        }
        else
        {
            GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.ShootBall));
        }
    }

    private void OnAimToggleTutorial1Finished()
    {
        GameUI.Instance.TutorialUI.ShowTutorial(GameScene.Instance.GameData.GetTutorial(TutorialData.TutorialType.AimBall2));

    }

    

    /// <summary>
    /// On map reset the pivot returns to its original angles and any aim or drag is cancelled. A
    /// pending risky tutorial is queued once the aim tutorial has been seen.
    /// </summary>
    private void OnResetMap()
    {
        transform.eulerAngles = this.OriginalLookAngles;
        if (OnShowCancelShotPromptChanged != null) {
            OnShowCancelShotPromptChanged(false);
        }
        _hasAimedEnough = false;
        _aimingBall = false;
        _draggingCamera = false;
        _blendingFromTouch = false;
        _inToggleAimMode = false;
        _rotateSpeed = Vector3.zero;
        PredictionArc.gameObject.SetActive(false);
        ImpactProjector.gameObject.SetActive(false);
        if (!_shownRiskyTutorial && GameData.ShownAimTutorial) {
            _showRiskyTutorial = true;
        }
    }

    /// <summary>
    /// Replays the opponent's shots for the current hole. Each one moves the ball to the recorded
    /// position, waits 2 seconds, sets the recorded tile, launches with the recorded velocity,
    /// waits until it stops, then waits 1 second. It finally applies the recorded score to the main
    /// hole. SkipReplay shortens every wait.
    /// </summary>
    IEnumerator ShowReplay() {
        this.ReplayActive = true;
        yield return null;

        var data = Multiplayer.CurrentMatch.PlayerData[Multiplayer.CurrentMatch.OpponentPlayerIdx];
        int shot = 0;

        TerrainBlock[] blocks = FindObjectsOfType<TerrainBlock>();
        var terrain = blocks.Length > 0 ? blocks[0].GetComponentInParent<Terrain>() : null;

        while (shot < data.Turns[GameScene.HoleIndex].Shots.Count && !this.SkipReplay) {
            // Waits while the intro, a pause or a spline is active, without using up a shot.
            if (_inCameraSpline || TimeHelper.Paused || !_doneInitialCamera) {
                yield return null;
                continue;
            }
            MatchData.ShotData shotData = data.Turns[GameScene.HoleIndex].Shots[shot];
            Ball.MovePosition(shotData.BallPos.ToVector3() + new Vector3(0, 0.015f, 0));
            GameTimer timer = new GameTimer(2f);
            while (!timer.Expired && !this.SkipReplay) {
                yield return null;
            }
            Ball.MovePosition(shotData.BallPos.ToVector3() + new Vector3(0, 0.015f, 0));
            // Matches the recorded tile index to a terrain block so the ball uses the recorded
            // surface.
            if (terrain != null) {
                int myIndex = shotData.TileIndex;
                for (int i = 0; i < blocks.Length; i++) {
                    if (blocks[i].TileIndex == myIndex) {
                        Ball.OverrideCurrentBlock(blocks[i]);
                        break;
                    }
                }
            }
            Ball.SetReplayShotData(shotData);
            Ball.Launch(shotData.Velocity.ToVector3(), shotData.ActualStrength(), shotData.IsPutting(), shotData.IsRisky(), true);

            while (!Ball.IsResting() && !Ball.GotHole && !Ball.IsOutOfBounds() && !this.SkipReplay) {
                yield return null;
            }

            timer = new GameTimer(1f);
            while (!timer.Expired && !this.SkipReplay) {
                yield return null;
            }

            shot++;
        }

        // The recorded score is applied to the first hole without a SecretHole, and OnHoleWon is
        // raised for it.
        var holes = FindObjectsOfType<GolfHole>();
        foreach (var hole in holes)
        {
            if (hole.SecretHole == null)
            {
                GameScene.SetCurrentScore(data.Turns[GameScene.HoleIndex].Score);
                data.Player.ChampionshipScores[GameScene.HoleIndex] = GameScene.CurrentScore;
                if (GameScene.OnHoleWon != null) {
                    GameScene.OnHoleWon(hole, null);
                }
                break;
            }
        }

        this.SkipReplay = false;
        this.ReplayActive = false;
    }

    float _lastVertAxis;
    /// <summary>
    /// Last pinch centre, used to turn pinch movement into ground panning deltas.
    /// </summary>
    Vector2 _lastTouchPos;
}
