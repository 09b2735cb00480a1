using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class Car : MonoBehaviour {
    [Header("Player")]
    [Range(1,4)]
    public int PlayerNumber = 1;
    /// <summary>
    /// Passed to every InputController axis, button and rumble call for this car; a collision also
    /// reads the other car's value to rumble its controller.
    /// </summary>
    public int ControllerIndex = -1;

    /// <summary>
    /// Update does nothing until Initialize sets this; HideCar and DeactivateCar clear it, which
    /// also stops the crash cooldown check at the end of Update.
    /// </summary>
    public bool isInitialized = false;
    public BezierSpline DrivePath;
    /// <summary>
    /// Spline anchor whose position the stick moves. Update picks it every racing frame: the
    /// walker's next anchor when that index is odd, otherwise NextAnchor applied to that next
    /// anchor. It also indexes the TrackExtents arrays, and (ControlIndex - 1) / 2 picks the
    /// EntranceExitRelation curve, so anchors 1, 3 and 5 map to curves 0, 1 and 2.
    /// </summary>
    public int ControlIndex;

    public int NextControlIndex;
    /// <summary>
    /// Set to walker.Anchor in each racing frame before RefreshOnNewCurve runs later in the same
    /// Update, so the MaxGearPerSegment lookup there uses the anchor just entered; RefreshOnEnd
    /// sets it back to 0.
    /// </summary>
    public int CarIndex;
    public SplinePointMover walker;
    public bool tutorialCar = false;
    public bool tutorialCollisionCar;
    GameObject _gearMarker;

    public bool StartedLast = false;

    public bool FinishedRace = false;

    public bool crossedFinishLine;
    /// <summary>
    /// Previous-frame copy, used only on the network path to catch the false-to-true edge of the
    /// replicated flag and count the lap once.
    /// </summary>
    bool prevCrossedFinishLine;

    public int LapsCompleted;

    public Color PlayerColor;

    public bool isStopped = true;

    public CarControlMode controlMode;

    [Header("Gears")]
    public int Gear = 0;
    [HideInInspector]
    public List<float> distToGears = new List<float>();
    /// <summary>
    /// Length of each shift window, from a gear's start marker to its end marker, copied from
    /// BaseCar in Start.
    /// </summary>
    private float GearSwitchLength;
    GameObject gearVisual;
    Renderer gearVisualCenter;
    public SplinePointMover gear1Start, gear1End;
    public SplinePointMover gear2Start, gear2End, gear3Start, gear3End;
    /// <summary>
    /// Becomes true only when DoAcceleration reaches a high-rev window or when a normal brake
    /// finishes; an up press on a moving car is ignored while it is false.
    /// </summary>
    public bool CanSwitchGear;
    /// <summary>
    /// Acceleration-curve values at the three shift keys. They are the speed held while high
    /// revving in gear n and the speed snapped to when a brake down to gear n ends.
    /// </summary>
    List<float> speedAtGears = new List<float>();

    /// <summary>
    /// Four markers cloned from gearVisual; UpdateControlMarkers shows Gear + 1 of them at the
    /// control point and tints the ones above the segment's safe gear.
    /// </summary>
    List<GameObject> controlMarkers;
    List<Renderer> controlMarkerCenters;

    /// <summary>
    /// While set, EvaluateSpeed returns lockedSpeed instead of reading the curve.
    /// advanceWhileLocked is true for locks made by RefreshOnNewCurve and false for locks made by
    /// moving the stick; only the latter make the gear markers travel at the car's speed.
    /// </summary>
    public bool speedIsLocked;
    public bool advanceWhileLocked;
    public float lockedSpeed;
    /// <summary>
    /// Latched inside the high-rev window once the car nears the end marker. It keeps
    /// GearsMatchSpeed running each frame, so the window moves with the car until ShiftUp or a
    /// brake clears it.
    /// </summary>
    public bool gearMatchAtHighRev;

    /// <summary>
    /// Sideways position of the control anchor: 0 puts it on the inner extent and 1 on the outer
    /// one, because controlPos is Vector3.Lerp(inner, outer, controlMag). RefreshOnNewCurve resets
    /// it to 0.5 on odd anchors.
    /// </summary>
    public float controlMag = 0.5f;
    /// <summary>
    /// Scales how fast the stick moves controlMag. It is 1 when the next anchor is even; otherwise
    /// it is IntertiaClampCurve evaluated at walker.CurveT.
    /// </summary>
    float clampAmount;
    Vector3 controlPos;
    /// <summary>
    /// Forces one frame of anchor placement even while stopped, braking hard or finished;
    /// RefreshOnNewCurve sets it together with the 0.5 reset so the anchor actually moves to the
    /// centre.
    /// </summary>
    bool forceSetMag;
    float nextControlMag;
    bool isStickMoving;
    bool prevIsStickMoving;

    /// <summary>
    /// Speed that DoAcceleration applies after the race is finished; Finish seeds it with the
    /// current speed and SlowToRaceOverSpeed eases it to 15.
    /// </summary>
    float raceOverSpeed = 0;

    public float Input_Hori
    {
        get
        {
            return InputController.I.GetHoriAxis(ControllerIndex);
        }
    }
    public float Input_Vert
    {
        get
        {
            return InputController.I.GetVertAxis(ControllerIndex);
        }
    }

    public bool isInputDeadZoned
    {
        get
        {
            return Mathf.Abs(Input_Vert) < 0.001f && Mathf.Abs(Input_Hori) < 0.001f;
        }
    }

    /// <summary>
    /// Stick direction in degrees from Atan2(vertical, horizontal): right is 0, up is 90, left is
    /// 180 and down is -90.
    /// </summary>
    public float StickAngle
    {
        get
        {
            return Mathf.Atan2(Input_Vert, Input_Hori) * Mathf.Rad2Deg;
        }
    }

    public Vector2 StickVector
    {
        get
        {
            return new Vector2(Input_Hori, Input_Vert);
        }
    }

    public bool Button_GearShiftUp
    {
        get
        {
            return InputController.I.GearShiftUp(ControllerIndex, NetIndex, NetCar);
        }
    }

    public bool Button_GearShiftDown
    {
        get
        {
            return InputController.I.GearShiftDown(ControllerIndex, NetIndex, NetCar);
        }
    }

    public bool Button_Weave
    {
        get
        {
            return InputController.I.Weave(ControllerIndex, NetIndex, NetCar);
        }
    }

    [Header("Braking")]
    public bool isBraking = false;
    public bool isBrakingHard = false;
    /// <summary>
    /// Gear that a normal brake ends in. It is always Gear - 1, because StartBraking refuses to
    /// start in gear 0.
    /// </summary>
    int gearToBrakeTo;
    float brakeEndSpeed;
    bool lastBrakePress;
    /// <summary>
    /// Spline position where the current brake began; the braking curves are read at the distance
    /// travelled since then. RefreshOnNewCurve subtracts SplineLength when the car passes anchor 0,
    /// so that distance stays continuous across the lap seam.
    /// </summary>
    float brakingStartPos;
    /// <summary>
    /// Speed above brakeEndSpeed when braking began. A normal brake sets speed to curve value ×
    /// delta + brakeEndSpeed: braking from 60 to a gear speed of 40 gives a delta of 20, so a curve
    /// value of 0.5 yields 50. A hard brake uses an end speed of 0, so its delta is the whole
    /// starting speed.
    /// </summary>
    float brakeSpeedDelta;

    public bool hasSpun = false;
    bool prevHasSpun;

    /// <summary>
    /// Curve for the current hard brake, picked by StartBrakingHard: BrakingCurveLong from gear 2
    /// upward, BrakeHardCurve below that.
    /// </summary>
    [SerializeField]
    AnimationCurve localBrakeHardCurve;

    bool prevIsBrakingHard;
    /// <summary>
    /// Set by a collision when the car is in the first half of the spline (T &lt; 0.5) while some
    /// start marker lies in the second half; the marker caches are then reset once, when the
    /// resulting brake ends.
    /// </summary>
    bool resetGearOnBrakeEnd;

    [Header("Collision")]
    public bool HasCrashed = false;
    /// <summary>
    /// Holds Time.time of the last collision, not an elapsed time; Update restores CanCrash once
    /// more than 2 seconds have passed since it.
    /// </summary>
    public float timeSinceCrash = 0;
    public bool CanCrash = true;
    public bool LoggedCollision = false;
    Vector3 crashDir;

    /// <summary>
    /// Kept so DeactivateCar can stop a running hide, spin or spin-correction routine before
    /// resetting the car.
    /// </summary>
    public IEnumerator HideCoroutine;
    public IEnumerator SpinCoroutine;
    public IEnumerator CorrectSpinCoroutine;

    /// <summary>
    /// SpeedBeforePause holds walker.Speed from PauseCar, so UnPauseCar can restore it unless
    /// FREEZE_SPEED is set.
    /// </summary>
    [Header("Game Flow")]
    public float SpeedBeforePause;
    public bool CarIsPaused;
    bool prevCarIsPaused;

    [Header("Effects")]
    public GameObject CarModel;

    float smokeDuration = 0.5f;
    public ParticleSystem smoke;

    float sparksDuration = 0.75f;
    public ParticleSystem sparks;

    public BezierSplineRenderer splineRenderer;
    public BezierSplineRenderer toGearSplineRenderer;
    /// <summary>
    /// Rates per second; Update multiplies them by Time.deltaTime each frame to get each renderer's
    /// LerpEndStr.
    /// </summary>
    float splineRendererStrength = 4f;
    float toGearLineStrength = 10f;

    /// <summary>
    /// Spline T where the short to-gear line ends. It is the next start marker, the control anchor
    /// when that marker lies beyond it, or the car's own T when no shift is pending.
    /// </summary>
    float toGearT;

    public ParticleSystem winEffect;

    public ParticleSystem SmokeSpurt;
    bool isDrafting;
    public GameObject draftingEffect;
    public TrailRenderer trail;
    public float trailDuration = 0.5f;

    public ParticleSystem rainSpray;
    public ParticleSystem lightRainSpray;

    public GameObject hornObject;

    [Header("Audio")]
    public AudioSource audioHighRev;
    public AudioSource audioUpShift, audioDownShift, audioSpin;
    public AudioSource audioBrakeLock;
    public AudioSource audioHorn;
    public AudioSource audioCrash;
    public AudioSource audioCollision;

    bool isHighRevving, prevIsHighRevving;

    LineRenderer driveLine;
    LineRenderer toGearDriveLine;
    Color lineColor;

    [Header("Network")]
    public bool NetCar = false;
    float NetStickToSend;
    public int NetIndex = -1;
    /// <summary>
    /// Last position received in NetSetPosition; a collision on a network car snaps the walker back
    /// to it.
    /// </summary>
    float NetPosition;
    float NetPosExtrapolate;
 
    [HideInInspector]
    public List<GameObject> BlinkingObjects = new List<GameObject>();
    /// <summary>
    /// Blink period in seconds; blinkObjectTimer collects frame time and blinkObjectState
    /// alternates the active state given to the blinking markers.
    /// </summary>
    float blinkObjectCutoff = 0.2f;
    float blinkObjectTimer;
    bool blinkObjectState;

    /// <summary>
    /// Anchor seen in the previous frame; a change runs RefreshOnNewCurve for local cars. The
    /// starting value of -1 makes the first initialized frame count as a change.
    /// </summary>
    int prevAnchor = -1;
    float NetControlMag, prevNetControlMag;

    bool prevStopped;
    public float packetDelay = 0;

    /// <summary>
    /// Set by SetCrashOverride before it calls OnTriggerEnter, and cleared at the end of collision
    /// handling.
    /// </summary>
    bool crashOverride;

    /// <summary>
    /// FREEZE_SPEED zeroes the walker's speed after each local acceleration step and stops
    /// UnPauseCar from restoring the saved speed.
    /// </summary>
    [Header("Tutorial Inject")]
    public bool FREEZE_SPEED;

    /// <summary>
    /// Finds the template that GenerateGearMarkers clones six times for the gear start and end
    /// markers.
    /// </summary>
    private void Awake()
    {
        _gearMarker = GameObject.Find("_gearMarker");
    }

    void Start()
    {
        hornObject.SetActive(false);
        // Copied once here; SetGearPositions, SetGearToPosition and DoAcceleration read it.
        GearSwitchLength = BaseCar.I.GearSwitchLength;
        controlMarkers = new List<GameObject>();
        controlMarkerCenters = new List<Renderer>();
        toGearDriveLine = toGearSplineRenderer.GetComponent<LineRenderer>();
        draftingEffect.SetActive(false);

        // Each audio prefab from BaseCar is instantiated and parented to the car so the sound
        // follows it; the new sources replace whatever the inspector fields held.
        GameObject audio = Instantiate(BaseCar.I.AudioEngine);
        audio.transform.parent = transform;
        audioHighRev = audio.GetComponent<AudioSource>();

        GameObject audioUp = Instantiate(BaseCar.I.AudioUpShift);
        audioUp.transform.parent = transform;
        audioUpShift = audioUp.GetComponent<AudioSource>();

        GameObject audioDown = Instantiate(BaseCar.I.AudioDownShift);
        audioDown.transform.parent = transform;
        audioDownShift = audioDown.GetComponent<AudioSource>();

        GameObject audioSpn = Instantiate(BaseCar.I.AudioSpin);
        audioSpn.transform.parent = transform;
        audioSpin = audioSpn.GetComponent<AudioSource>();

        GameObject audioBrakeLck = Instantiate(BaseCar.I.AudioBrakeLock);
        audioBrakeLck.transform.parent = transform;
        audioBrakeLock = audioBrakeLck.GetComponent<AudioSource>();

        GameObject audioHrn = Instantiate(BaseCar.I.AudioHorn);
        audioHrn.transform.parent = transform;
        audioHorn = audioHrn.GetComponent<AudioSource>();

        GameObject audioCrsh = Instantiate(BaseCar.I.AudioCrash);
        audioCrsh.transform.parent = transform;
        audioCrash = audioCrsh.GetComponent<AudioSource>();

        GameObject audioCollsn = Instantiate(BaseCar.I.AudioCollision);
        audioCollsn.transform.parent = transform;
        audioCollision = audioCollsn.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Resets the walker to the start of its spline, points the line renderers at the car's drive
    /// path and clears lap, crash, spin and speed-lock state for a new race.
    /// </summary>
    public void Initialize()
    {
        walker = GetComponent<SplinePointMover>();
        walker.RefreshPoints();
        walker.ResetCache();

        walker.Position = 0;
        DrivePath = walker.Spline;

        DrivePath.Refresh();

        CarModel.SetActive(true);

        driveLine = DrivePath.GetComponent<LineRenderer>();

        toGearDriveLine = toGearSplineRenderer.GetComponent<LineRenderer>();

        driveLine.gameObject.SetActive(true);
        DrivePath.gameObject.SetActive(true);

        LapsCompleted = 0;
        FinishedRace = false;

        // Only a starting value; Update recomputes it on every racing frame.
        ControlIndex = walker.NextAnchor();

        splineRenderer = DrivePath.GetComponent<BezierSplineRenderer>();
        RefreshLineRendererT();
        splineRenderer.SetEndTLerpOverride(splineRenderer.EndT);

        // Scaled by this frame's deltaTime; Update overwrites both values each frame, so the lerp
        // rate follows frame time.
        splineRenderer.LerpEndStr = splineRendererStrength * Time.deltaTime;
        toGearSplineRenderer.LerpEndStr = toGearLineStrength * Time.deltaTime;

        // The to-gear renderer draws on the same spline as the main line, from the car's T to
        // toGearT.
        toGearSplineRenderer.spline = DrivePath;
        toGearT = walker.T;

        driveLine.widthMultiplier = BaseCar.I.MainLineWidth;
        toGearDriveLine.widthMultiplier = BaseCar.I.ToGearLineWidth;

        // PauseCar and UnPauseCar return early for network cars and uninitialized cars, so only
        // local racing cars react to these events.
        RaceControl.I.PauseCarsEvent.AddListener(PauseCar);
        RaceControl.I.UnpauseCarsEvent.AddListener(UnPauseCar);

        isStopped = true;
        HasCrashed = false;
        hasSpun = false;
        isInitialized = true;

        walker.LookForward = true;

        splineRenderer.IsHidden = false;
        toGearSplineRenderer.IsHidden = false;

        trail.enabled = false;

        speedIsLocked = false;
        advanceWhileLocked = false;
        lockedSpeed = 0;
        gearMatchAtHighRev = false;
    }

    /// <summary>
    /// The main line runs from the car to the anchor after ControlIndex. The to-gear line collapses
    /// onto the car, with toGearT just 0.0001 ahead.
    /// </summary>
    public void RefreshLineRendererT()
    {
        splineRenderer.StartT = walker.T;
        splineRenderer.EndT = DrivePath.GetTofAnchor(ControlIndex + 1);

        toGearT = walker.T + 0.0001f;

        toGearSplineRenderer.StartT = walker.T;
        toGearSplineRenderer.SetEndTLerpOverride(walker.T);
    }

    void Update()
    {
        if (!isInitialized) return;

        if(tutorialCar || RaceControl.I.State == RaceState.racing || RaceControl.I.State == RaceState.start)
        {
            // The horn works during the tutorial and in the start and racing states;
            // ShowhornObjects shows hornObject for 0.15 seconds.
            if (Button_Weave)
            {
                audioHorn.Play();
                StartCoroutine(ShowhornObjects());
            }
        }

        // Driving logic runs only while racing and not paused, or for a tutorial car during an
        // active tutorial step; the anchor-change and crash-cooldown checks near the end of Update
        // run whenever the car is initialized.
        if ((!CarIsPaused && RaceControl.I.State == RaceState.racing) || (tutorialCar && TutorialMain.I.Tut != TutState.none))
        {
            CarIndex = walker.Anchor;

            // Particle bursts are cut off after 0.5 s of smoke and 0.75 s of sparks instead of
            // running their full length.
            if (smoke.isPlaying && smoke.time > smokeDuration) smoke.Stop();

            if (sparks.isPlaying && sparks.time > sparksDuration) sparks.Stop();

            // Anchor parity sets what the stick moves. For an even next anchor, the controlled
            // anchor is NextAnchor applied to it and steering runs at the full rate. For an odd
            // next anchor, that anchor itself is controlled and the rate follows
            // IntertiaClampCurve across the curve.
            if (walker.NextAnchor() % 2 == 0)
            {
                ControlIndex = walker.NextAnchor(walker.NextAnchor());
                clampAmount = 1;
            }

            if (walker.NextAnchor() % 2 == 1)
            {
                ControlIndex = walker.NextAnchor();


                clampAmount = BaseCar.I.IntertiaClampCurve.Evaluate(walker.CurveT);

            }

            NextControlIndex = walker.NextAnchor(ControlIndex);

            // The lines follow the car only while it has not crashed; the crash paths set their
            // start and end to 0.
            if (!HasCrashed)
            {
                splineRenderer.StartT = walker.T;
                splineRenderer.EndT = DrivePath.GetTofAnchor(NextControlIndex);
                splineRenderer.LerpEndStr = splineRendererStrength * Time.deltaTime;

                toGearSplineRenderer.StartT = walker.T;
                toGearSplineRenderer.EndT = toGearT;
                toGearSplineRenderer.LerpEndStr = toGearLineStrength * Time.deltaTime;
                // Network cars never show the to-gear line.
                if (NetCar)
                {
                    toGearSplineRenderer.IsHidden = true;
                    toGearSplineRenderer.StartT = 0;
                    toGearSplineRenderer.EndT = 0;
                }
            }

            // Local cars read the stick here; network cars take the else branch and follow
            // replicated values.
            if (!NetCar)
            {
                Vector3 innerA = TrackExtents.I.innerExtents[ControlIndex].position;
                Vector3 outerA = TrackExtents.I.outerExtents[ControlIndex].position;
                Vector3 innerN = TrackExtents.I.innerExtents[NextControlIndex].position;
                Vector3 outerN = TrackExtents.I.outerExtents[NextControlIndex].position;
                Vector2 innerVector = Vector2.zero;

                // Screen mode measures the stick against the outer-to-inner direction at the
                // control anchor in the XZ plane. Controller mode uses a fixed side: left for
                // counter-clockwise tracks, right otherwise.
                switch (controlMode)
                {
                    case CarControlMode.screen:
                        innerVector = new Vector2(innerA.x - outerA.x, innerA.z - outerA.z).normalized;
                        break;
                    case CarControlMode.controller:
                        innerVector = RaceControl.I.TrackIsCounterClockwise ? Vector2.left : Vector2.right;
                        break;
                }

                float pushInTowardsInner = Vector2.Dot(StickVector, innerVector);
                //inner = 1, outer = -1

                if (!isBrakingHard && !isStopped && !FinishedRace || forceSetMag)
                {
                    // The enclosing test reads (!isBrakingHard && !isStopped && !FinishedRace) ||
                    // forceSetMag, so forceSetMag overrides all three guards for one frame.
                    forceSetMag = false;

                    // After Clamp01 the rate is at most 2 per second. At 60 fps, a full push with
                    // clampAmount 1 and an adjusted magnitude of 1 moves controlMag about 0.033
                    // per frame, crossing the track in half a second; pushing toward the inner
                    // side lowers it and pushing away raises it.
                    float stickMagnitude = BaseCar.I.ControlMagnitudeAdjust.Evaluate(StickVector.magnitude);
                    float speed = Mathf.Clamp01(Mathf.Abs(pushInTowardsInner) * clampAmount * stickMagnitude) * Time.deltaTime * 2.0f;

                    controlMag += pushInTowardsInner <= 0f ? speed : -speed;
                    controlMag = Mathf.Clamp01(controlMag);

                    controlPos = Vector3.Lerp(innerA, outerA, controlMag);
                    // The exit anchor's magnitude comes from the entrance magnitude through the
                    // segment's EntranceExitRelation curve, then is clamped to 0..1.
                    nextControlMag = TrackExtents.I.EntranceExitRelation[(ControlIndex - 1) / 2].Evaluate(controlMag);
                    nextControlMag = Mathf.Clamp01(nextControlMag);
                    Vector3 nextControlPos = Vector3.Lerp(innerN, outerN, nextControlMag);

                    //Set control points


                    UpdateControlMarkers(TrackExtents.I.MaxGearPerSegment[ControlIndex]);

                    SetSplineAnchor(ControlIndex, controlPos);
                    // Each frame the next anchor moves 10% of the way to its target, not scaled by
                    // deltaTime, so it trails the control anchor smoothly.
                    SetSplineAnchor(NextControlIndex, Vector3.Lerp(DrivePath.GetAnchor(NextControlIndex), nextControlPos, 0.1f));
                }

                // Stick edges lock or unlock speed. Starting to push freezes the current speed
                // with LockSpeed(false); releasing runs UnlockSpeed, which also stops the gear
                // markers.
                isStickMoving = (pushInTowardsInner != 0) ? true : false;
                if (isStickMoving && !prevIsStickMoving) LockSpeed(false);
                if (!isStickMoving && prevIsStickMoving) UnlockSpeed();

                // Shifting and acceleration are skipped while crashed, while braking, and in the
                // frame right after a pause.
                if (!HasCrashed && !isBraking && !isBrakingHard && !RaceControl.I.pausedLastFrame)
                {
                    if (Button_GearShiftUp)
                    {
                        if (isStopped)
                        {
                            // From a stop, the up button lays out all three shift windows ahead of
                            // the car; CanSwitchGear stays false until the first window is
                            // reached.
                            SetGearPositions(0);
                            isStopped = false;
                            CanSwitchGear = false;

                            gearVisual.SetActive(true);

                            toGearSplineRenderer.IsHidden = false;
                            toGearSplineRenderer.LockEndToStart = false;

                            if (RaceControl.I.Weather == WeatherState.heavyRain)
                            {
                                rainSpray.Play();
                            }
                            else if (RaceControl.I.Weather == WeatherState.lightRain)
                            {
                                lightRainSpray.Play();
                            }

                            // A car that spun and stopped is turned back toward the path as it
                            // restarts.
                            if (hasSpun) StartCoroutine(CorrectSpinCoroutine = CorrectSpin());

                            SmokeSpurt.Play();

                            StartCoroutine(StartTrail());
                        }
                        else
                        {
                            // A moving car shifts only inside a window, where DoAcceleration has
                            // set CanSwitchGear.
                            if (CanSwitchGear)
                            {
                                isHighRevving = false;
                                ShiftUp();
                                gearVisual.SetActive(true);
                                toGearSplineRenderer.LockEndToStart = false;

                                SmokeSpurt.Play();
                            }
                        }
                        UpdateGearVisualColor();
                    }
                    else
                    {
                        if (!isStopped)
                        {
                            // A stick-driven lock makes the markers travel at the car's speed, so
                            // the distance to the next shift does not shrink while speed is held.
                            if (speedIsLocked && !advanceWhileLocked)
                                GearsMatchSpeed();

                            if (Gear == 0)
                            {
                                DoAcceleration(gear1Start, gear1End);
                            }
                            else if (Gear == 1)
                            {
                                DoAcceleration(gear2Start, gear2End);
                            }
                            else if (Gear == 2)
                            {
                                DoAcceleration(gear3Start, gear3End);
                            }
                            else if (Gear == 3)
                            {
                                // Top gear: the wrapped distance from the walker to gear3End goes
                                // into EvaluateSpeed as gear 4, which continues the acceleration
                                // curve past the third shift key. The gear visual is parked far
                                // below the track and the to-gear line is hidden.
                                float dist = Length(walker.Position, gear3End.Position, DrivePath.SplineLength, false);

                                float normalized;

                                walker.Speed = EvaluateSpeed(4, dist, out normalized);
                                gearVisual.transform.position = new Vector3(0, -1000, 0);
                                gearVisual.transform.rotation = Quaternion.identity;
                                toGearT = walker.T;
                                toGearSplineRenderer.IsHidden = true;
                            }
                            else
                            {
                                Debug.LogError("Gear not found???");
                            }
                        }
                        // FREEZE_SPEED cancels whatever speed the gear step just set.
                        if (FREEZE_SPEED) walker.Speed *= 0;
                    }
                }

                // The rising edge of high revving plays the rev sound and rumble once per window.
                if (!prevIsHighRevving && isHighRevving)
                {
                    if (audioHighRev)
                        audioHighRev.Play();
                    InputController.I.SetRumble(ControllerIndex, RumblePurpose.HighRev, NetCar);
                }

                if (isBraking)
                {
                    // A down press while already braking escalates to a hard brake. lastBrakePress
                    // still holds the previous frame, and the press that started the brake is
                    // handled after this block, so escalating needs a fresh press on a later
                    // frame.
                    if (Button_GearShiftDown && !lastBrakePress)
                    {
                        StartBrakingHard();
                        smoke.Play();
                        audioBrakeLock.Play();
                        audioDownShift.Stop();
                    }
                    else
                    {
                        float speed;

                        

                        // Clear weather uses BrakingCurve and any other weather uses
                        // BrakingCurveRain; both are read at the distance since the brake began.
                        if(RaceControl.I.Weather == WeatherState.clear)
                        {
                            speed = BaseCar.I.BrakingCurve.Evaluate(walker.Position - brakingStartPos);
                        }
                        else
                        {
                            speed = BaseCar.I.BrakingCurveRain.Evaluate(walker.Position - brakingStartPos);
                        }


                        //Evaluate the gear to find in-between
                        if (Gear == 1)
                        {
                            // During the brake, Gear still holds the old gear, so gearN start here
                            // is the next shift marker for a brake target of gear N - 1.
                            gearVisual.transform.position = gear1Start.transform.position;
                        }
                        else if (Gear == 2)
                        {
                            gearVisual.transform.position = gear2Start.transform.position;
                        }
                        else if (Gear == 3)
                        {
                            gearVisual.transform.position = gear3Start.transform.position;
                        }


                        walker.Speed = (speed * brakeSpeedDelta) + brakeEndSpeed;

                        // The brake ends once speed is within 1 of the target: braking from 60
                        // toward 40 ends when speed falls below 41. The gear then drops, speed
                        // snaps to the new gear's shift speed, and shifting is allowed again.
                        if (Mathf.Abs(walker.Speed - brakeEndSpeed) < 1.0f)
                        {
                            isBraking = false;
                            CanSwitchGear = true;
                            Gear = gearToBrakeTo;
                            if (gearToBrakeTo == 0)
                            {
                                walker.Speed = speedAtGears[0];
                            }
                            else if (gearToBrakeTo == 1)
                            {
                                walker.Speed = speedAtGears[1];
                            }
                            else if (gearToBrakeTo == 2)
                            {
                                walker.Speed = speedAtGears[2];
                            }

                            if (resetGearOnBrakeEnd)
                            {
                                resetGearOnBrakeEnd = false;
                                ResetGearCaches();
                            }

                            UpdateGearVisualColor();
                            UpdateControlMarkers(TrackExtents.I.MaxGearPerSegment[ControlIndex]);
                        }
                    }
                }
                if (isBrakingHard)
                {
                    // A hard brake scales the curve by the starting speed, with an end speed of 0.
                    float speed = localBrakeHardCurve.Evaluate(walker.Position - brakingStartPos);
                    walker.Speed = speed * brakeSpeedDelta;

                    // At 10 or below the car stops outright. It is nudged 1 unit forward, drops to
                    // gear 0, and gets its first window laid out again from where it stopped.
                    if (walker.Speed <= 10f)
                    {
                        walker.Position += 1f;
                        walker.Speed = 0;
                        isStopped = true;
                        isBrakingHard = false;

                        if (resetGearOnBrakeEnd)
                        {
                            resetGearOnBrakeEnd = false;
                            ResetGearCaches();
                        }

                        Gear = 0;
                        UpdateGearVisualColor();
                        UpdateControlMarkers(TrackExtents.I.MaxGearPerSegment[ControlIndex]);
                        SetGearPositions(0);
                    }
                }

                // A fresh down press starts a normal brake; StartBraking ignores it in gear 0,
                // while stopped, while already braking, or once finished.
                if (!lastBrakePress && Button_GearShiftDown)
                {
                    StartBraking();
                    audioDownShift.Play();
                }

                lastBrakePress = Button_GearShiftDown;

                foreach (Car c in RaceControl.I.ListCars)
                {
                    if (c == this || FinishedRace)
                        continue;

                    //Check distance to other cars and apply temp boost
                    float distToCar = Vector3.Distance(transform.position, c.transform.position);

                    //Are we behind the other car?
                    float dot = Vector3.Dot(transform.forward, -(transform.position - c.transform.position).normalized);

                    // Drafting needs both cars in gear 1 or higher, neither crashed nor spun,
                    // within DraftingRange, and the other car within about 11.5 degrees of this
                    // car's forward direction (dot ≥ 0.98). The first match ends the loop; each
                    // car that does not match clears the flag.
                    if (Gear > 0 && c.Gear > 0 && !HasCrashed && !c.HasCrashed && !hasSpun && !c.hasSpun && distToCar <= BaseCar.I.DraftingRange && dot >= 0.98f)
                    {
                        isDrafting = true;
                        draftingEffect.SetActive(true);
                        break;
                    }
                    else
                    {
                        isDrafting = false;
                        draftingEffect.SetActive(false);
                    }
                }

                // A stopped car keeps the end of its to-gear line on itself.
                if (isStopped) toGearT = walker.T;

                //Blinking ControlMarkers
                if (BlinkingObjects.Count > 0 && !FinishedRace)
                {
                    // The timer keeps its remainder after each 0.2 s tick, so 0.25 s of frame time
                    // fires one toggle and carries 0.05 s over. Each tick sets every blinking
                    // marker to the current state and then flips it.
                    blinkObjectTimer += Time.deltaTime;
                    if (blinkObjectTimer > blinkObjectCutoff)
                    {
                        blinkObjectTimer -= blinkObjectCutoff;
                        foreach (GameObject g in BlinkingObjects)
                        {
                            g.SetActive(blinkObjectState);
                        }
                        blinkObjectState = !blinkObjectState;
                    }
                }
            }
            else
            {
                if (!HasCrashed)
                {
                    if (RaceControl.I.RaceOver)
                    {
                        walker.Speed = 0;
                    }

                    //Network Car Extrapolation
                    float newPosition = NetPosition + (walker.Speed * Time.deltaTime * 1);

                    // Network cars ease controlMag toward the last received value at NetMain's
                    // CarControlLerp rate. They then place both anchors the same way local input
                    // does.
                    controlMag = Mathf.Lerp(controlMag, NetControlMag, NetMain.I.CarControlLerp * Time.deltaTime);

                    Vector3 innerA = TrackExtents.I.innerExtents[ControlIndex].position;
                    Vector3 outerA = TrackExtents.I.outerExtents[ControlIndex].position;
                    Vector3 innerN = TrackExtents.I.innerExtents[NextControlIndex].position;
                    Vector3 outerN = TrackExtents.I.outerExtents[NextControlIndex].position;
                    nextControlMag = TrackExtents.I.EntranceExitRelation[(ControlIndex - 1) / 2].Evaluate(controlMag);
                    nextControlMag = Mathf.Clamp01(nextControlMag);
                    Vector3 nextControlPos = Vector3.Lerp(innerN, outerN, nextControlMag);

                    //Set control points

                    UpdateControlMarkers(TrackExtents.I.MaxGearPerSegment[ControlIndex]);
                    controlPos = Vector3.Lerp(innerA, outerA, controlMag);

                    SetSplineAnchor(ControlIndex, controlPos);
                    SetSplineAnchor(NextControlIndex, Vector3.Lerp(DrivePath.GetAnchor(NextControlIndex), nextControlPos, 0.1f));

                    // Replicated flags turn into effects on their edges: hard-brake smoke, spin
                    // start, spin end (rotation set straight back to the path by a Lerp factor of
                    // 1), finish-line crossing, and rain spray start and stop.
                    if (!hasSpun && !prevIsBrakingHard && isBrakingHard) smoke.Play();
                    if (!prevHasSpun && hasSpun) StartCoroutine(SpinCoroutine = Spin());
                    if (prevHasSpun && !hasSpun)
                    {
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(DrivePath.GetDirection(walker.T)), 1);
                        walker.LookForward = true;
                    }

                    if (prevCrossedFinishLine == false && crossedFinishLine)
                    {
                        RefreshOnEnd();
                    }

                    if(!prevStopped && isStopped)
                    {
                        lightRainSpray.Stop();
                        rainSpray.Stop();
                    }

                    if(prevStopped && !isStopped)
                    {
                        if (RaceControl.I.Weather == WeatherState.heavyRain)
                        {
                            rainSpray.Play();
                        }
                        else if (RaceControl.I.Weather == WeatherState.lightRain)
                        {
                            lightRainSpray.Play();
                        }
                    }

                    // Near the end of the lap, the main line's end is steered toward anchor 2 so
                    // it points into the next lap.
                    if(walker.Anchor == walker.Spline.AnchorCount - 2 && prevAnchor != walker.Spline.AnchorCount - 2)
                    {
                        splineRenderer.SetEndTLerpOverride(DrivePath.GetTofAnchor(2));
                    }
                }

                // Previous-frame copies for the edge checks above; they are updated only on this
                // network path.
                prevStopped = isStopped;
                prevHasSpun = hasSpun;
                prevIsBrakingHard = isBrakingHard;
                prevCrossedFinishLine = crossedFinishLine;
                prevNetControlMag = NetControlMag;

                // Network cars show no gear visual; it is parked at RaceControl's Dump position.
                gearVisual.transform.position =RaceControl.I.Dump;
            }
        }

        if (isInitialized)
        {
            if (!NetCar)
            {
                // Local cars run the new-curve logic on each anchor change while racing or in an
                // active tutorial; reaching anchor 0 outside the tutorial also counts a lap.
                if (prevAnchor != walker.Anchor)
                {
                    //On Control change
                    if (RaceControl.I.State == RaceState.racing || (tutorialCar && TutorialMain.I.Tut != TutState.none))
                    {
                        RefreshOnNewCurve();

                        if (walker.Anchor == 0 && !tutorialCar)
                        {
                            RefreshOnEnd();
                        }
                    }
                }
                prevAnchor = walker.Anchor;

                prevIsStickMoving = isStickMoving;
                prevIsHighRevving = isHighRevving;
                prevCarIsPaused = CarIsPaused;
            }

            {
                // Collision cooldown: CanCrash comes back 2 seconds after the time stored in
                // timeSinceCrash.
                if (!CanCrash)
                {
                    if (Time.time - timeSinceCrash > 2f)
                    {
                        CanCrash = true;
                    }
                }
            }
        }
    }

    

    /// <summary>
    /// Holds the current walker speed, which EvaluateSpeed returns until UnlockSpeed; advance
    /// records which kind of caller took the lock.
    /// </summary>
    void LockSpeed(bool advance)
    {
        advanceWhileLocked = advance;
        lockedSpeed = walker.Speed;
        speedIsLocked = true;
    }

    /// <summary>
    /// Clears the lock and zeroes the marker speeds, so the shift windows stop moving with the car.
    /// </summary>
    void UnlockSpeed()
    {
        advanceWhileLocked = false;
        speedIsLocked = false;
        GearsFreezeSpeed();
    }

    /// <summary>
    /// Maps distance travelled in the current gear onto the acceleration curve. The times of
    /// earlier shift keys are added to reach absolute curve time, and normalized reports progress
    /// through the gear for the visual's _StepControl fill. With keys at 100, 250 and 450,
    /// GearToEnd 2 and 100 travelled give normalized 100 / 150 ≈ 0.67 and read the curve at 200.
    /// Drafting adds DraftingBoost.
    /// </summary>
    float EvaluateSpeed(int GearToEnd, float localEvaluate, out float normalized)
    {
        // Outside racing, with no tutorial step active, both speed and progress are 0.
        if ((RaceControl.I.State != RaceState.racing) && TutorialMain.I.Tut == TutState.none)
        {
            normalized = 0;
            return 0;
        }

        // A locked speed takes priority over the curve, and progress is reported as 0.
        if (speedIsLocked)
        {
            normalized = 0;
            return lockedSpeed;
        }

        if (!isBraking)
        {
            float normalizedSpeed = 0;

            if (GearToEnd == 1)
            {
                normalizedSpeed = localEvaluate / BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[0]].time;
            }
            else if (GearToEnd == 2)
            {
                normalizedSpeed = localEvaluate / (BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[1]].time - BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[0]].time);
                localEvaluate += BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[0]].time;
            }
            else if (GearToEnd == 3)
            {
                normalizedSpeed = localEvaluate / (BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[2]].time - BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[1]].time);
                localEvaluate += BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[1]].time;
            }
            else if (GearToEnd == 4)
            {
                normalizedSpeed = 0;
                localEvaluate += BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[2]].time;
            }

            if (isDrafting)
            {
                normalized = normalizedSpeed;
                return BaseCar.I.AccelerationCurve.Evaluate(localEvaluate) + BaseCar.I.DraftingBoost;
            }
            else
            {
                normalized = normalizedSpeed;
                return BaseCar.I.AccelerationCurve.Evaluate(localEvaluate);
            }
        }
        else
        {
            // Braking speed comes from the braking curves in Update; this path logs and returns 0.
            Debug.LogError("speed return incorrect");
            normalized = 0;
            return 0;
        }
    }

    /// <summary>
    /// Moves up one gear: marker speeds are frozen, the to-gear line and gear visual retarget to
    /// the next start marker, and the trail, sound and rumble play. Does nothing in gear 3 or after
    /// finishing.
    /// </summary>
    void ShiftUp()
    {
        if (Gear == 3 || FinishedRace) return;
        gearMatchAtHighRev = false;

        CanSwitchGear = false;
        GearsFreezeSpeed();
        Gear += 1;

        UpdateGearValues(Gear);

        toGearSplineRenderer.SetEndTLerpOverride(toGearT);
        toGearSplineRenderer.IsHidden = false;
        toGearSplineRenderer.LockEndToStart = false;

        gearVisual.SetActive(true);

        StartCoroutine(StartTrail());
        audioUpShift.Play();

        InputController.I.SetRumble(ControllerIndex, RumblePurpose.GearUp, NetCar);
    }

    /// <summary>
    /// Points toGearT and the gear visual at the start marker that ends the given gear, gear1Start
    /// for 0 through gear3Start for 2; gear 3 has no such marker, so the line end sits on the car.
    /// </summary>
    void UpdateGearValues(int gear)
    {
        if (gear == 0)
        {
            toGearT = gear1Start.T;
            gearVisual.transform.position = gear1Start.transform.position;
        }
        else if (gear == 1)
        {
            toGearT = gear2Start.T;
            gearVisual.transform.position = gear2Start.transform.position;
        }
        else if (gear == 2)
        {
            toGearT = gear3Start.T;
            gearVisual.transform.position = gear3Start.transform.position;
        }
        else if (gear == 3)
        {
            toGearT = walker.T;
        }
    }

    /// <summary>
    /// Runs one frame of acceleration toward gearStart, or of high revving once the window between
    /// gearStart and gearEnd is reached. A finished car instead holds raceOverSpeed, with the
    /// visual parked at Dump.
    /// </summary>
    void DoAcceleration(SplinePointMover gearStart, SplinePointMover gearEnd)
    {
        if (FinishedRace)
        {
            gearVisual.transform.position = RaceControl.I.Dump;
            walker.Speed = raceOverSpeed;
            return;
        }

        gearVisual.transform.position = gearStart.transform.position;
        // Distance already travelled in the gear: the gear's nominal length minus the wrapped
        // distance still left to gearStart. With distToGears[0] = 100 and 30 left, length is 70.
        // Once the car passes gearStart, the wrapped distance jumps to almost a full lap, so
        // length falls far below -50.
        float length = distToGears[Gear] - Length(walker.Position, gearStart.Position, DrivePath.SplineLength);

        //Evaluate until reaches next gear
        //Needs to pass through threshold to switch gears
        if (length >= -50 && !CanSwitchGear)
        {
            // The -50 allowance keeps the car accelerating when the marker sits up to 50 units
            // beyond the nominal gear length, as after SetGearToPosition pushes it forward. Once
            // CanSwitchGear is set, the car stays in the high-rev branch until it shifts or
            // brakes.
            isHighRevving = false;
            gearMatchAtHighRev = false;
            float normalized;
            walker.Speed = EvaluateSpeed(Gear + 1, length, out normalized);
            gearVisualCenter.material.SetFloat("_StepControl", normalized);
            gearVisual.transform.rotation = gearStart.transform.rotation;

            //Set the toGearSplineRenderer
            if (gearStart.T > DrivePath.GetTofAnchor(ControlIndex) && walker.Anchor != DrivePath.AnchorCount - 2)
            {
                // When the next start marker lies beyond the control anchor (and the car is not at
                // anchor AnchorCount - 2), the line stops at the control anchor and the gear
                // visual is hidden.
                toGearT = DrivePath.GetTofAnchor(ControlIndex);
                gearVisual.SetActive(false);
            }
            else if (gearStart.T > DrivePath.GetTofAnchor(ControlIndex) && walker.Anchor == DrivePath.AnchorCount - 3)
            {
                toGearT = DrivePath.GetTofAnchor(ControlIndex);
                gearVisual.SetActive(false);
            }
            else
            {
                toGearT = gearStart.T;
                gearVisual.SetActive(true);
            }
        }
        //Lock to next gear and tick forward while pushed
        else
        {
            // High revving: speed is pinned to the shift-key speed, marker speeds are released
            // through UnlockSpeed, shifting is enabled, and the visual spins at 750 degrees per
            // second.
            isHighRevving = true;
            toGearT = walker.T;
            toGearSplineRenderer.LockEndToStart = true;
            toGearSplineRenderer.IsHidden = true;
            gearVisualCenter.material.SetFloat("_StepControl", 1);
            UnlockSpeed();
            walker.Speed = speedAtGears[Gear];
            CanSwitchGear = true;
            gearVisual.transform.RotateAround(gearVisual.transform.position, gearVisual.transform.up, 750 * Time.deltaTime);
            float distToEnd = Vector3.Distance(walker.transform.position, gearEnd.transform.position);
            float distFromStart = Vector3.Distance(walker.transform.position, gearStart.transform.position);
            // The window starts moving with the car once the car is within 0.5 of gearEnd, or has
            // covered GearSwitchLength from gearStart and is nearer the end; the latch keeps it
            // keeping pace from then on.
            if (gearMatchAtHighRev || distToEnd < 0.5f || (distFromStart >= GearSwitchLength && distToEnd < distFromStart))
            {
                gearMatchAtHighRev = true;
                GearsMatchSpeed();
            }
        }
        // The to-gear line is hidden once the car is within 1 unit of the marker.
        if (Vector3.Distance(transform.position, gearStart.transform.position) < 1f)
        {
            toGearSplineRenderer.IsHidden = true;
        }
    }

    /// <summary>
    /// Puts the gear visual on the next start marker for the current gear; in gear 3 it stays where
    /// it is.
    /// </summary>
    void UpdateGearVisualPosition()
    {
        if (Gear == 0)
        {
            gearVisual.transform.position = gear1Start.transform.position;
        }
        else if (Gear == 1)
        {
            gearVisual.transform.position = gear2Start.transform.position;
        }
        else if (Gear == 2)
        {
            gearVisual.transform.position = gear3Start.transform.position;
        }
    }

    ///Reset all gear positions to current position when moving
    void SetGearPositions(int currentGear)
    {
        // Lays out the shift windows still ahead of currentGear, measured from the car;
        // PrepGearValues runs first because it rebuilds distToGears. With the car at 0, gaps of
        // 100, 150 and 200, and GearSwitchLength 20, currentGear 0 gives windows at 100–120,
        // 270–290 and 490–510. currentGear 1 starts gear2 at 150 ahead, and gear 3 leaves nothing
        // to place.
        PrepGearValues();

        if (currentGear == 3)
        {
            return;
        }
        else if (currentGear == 2)
        {
            gear3Start.Position = walker.Position + distToGears[0 + currentGear];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else if (currentGear == 1)
        {
            gear2Start.Position = walker.Position + distToGears[0 + currentGear];
            gear2End.Position = gear2Start.Position + GearSwitchLength;

            gear3Start.Position = gear2End.Position + distToGears[1 + currentGear];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else if (currentGear == 0)
        {
            gear1Start.Position = walker.Position + distToGears[0 + currentGear];
            gear1End.Position = gear1Start.Position + GearSwitchLength;

            gear2Start.Position = gear1End.Position + distToGears[1 + currentGear];
            gear2End.Position = gear2Start.Position + GearSwitchLength;

            gear3Start.Position = gear2End.Position + distToGears[2 + currentGear];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else
        {
            Debug.LogWarning("Gear resetting failed??");
            return;
        }
    }

    ///Reset all gear positions to start or end of current gear
    void SetGearPositionsAtGearEnd(int gearToSet)
    {
        // Puts the given gear's start marker on the car so its window opens at once, and places
        // the later windows after it at the distToGears gaps.
        PrepGearValues();

        if (gearToSet == 0)
        {
            gear1Start.Position = walker.Position;
            gear1End.Position = walker.Position + GearSwitchLength;

            gear2Start.Position = gear1Start.Position + distToGears[0 + 1];
            gear2End.Position = gear2Start.Position + GearSwitchLength;

            gear3Start.Position = gear2End.Position + distToGears[0 + 2];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else if (gearToSet == 1)
        {
            gear2Start.Position = walker.Position;
            gear2End.Position = walker.Position + GearSwitchLength;

            gear3Start.Position = gear2End.Position + distToGears[0 + 2];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else if (gearToSet == 2)
        {
            gear3Start.Position = walker.Position;
            gear3End.Position = walker.Position + GearSwitchLength;
        }
        else if (gearToSet == 3)
        {
            return;
        }
        else
        {
            Debug.Log("haha what");
            return;
        }
    }

    //Call before the switching has finished, pushing to new gear
    public void SetGearToPosition(int gearBase, float position)
    {
        // gearBase is the 1-based marker number (1 = gear1Start) to place at an absolute position,
        // with later windows following at the distToGears gaps; 0 or below only logs a warning.
        // StartBraking uses it to place the marker after the brake's target gear, and
        // RefreshOnNewCurve uses it to push the next marker ahead after a curve.
        PrepGearValues();

        if (gearBase <= 0)
        {
            Debug.LogWarning("Stop that.");
            return;
        }
        else if (gearBase == 1)
        {
            gear1Start.Position = position;
            gear1End.Position = position + GearSwitchLength;

            gear2Start.Position = gear1Start.Position + distToGears[0 + 1];
            gear2End.Position = gear2Start.Position + GearSwitchLength;

            gear3Start.Position = gear2End.Position + distToGears[0 + 2];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else if (gearBase == 2)
        {
            gear2Start.Position = position;
            gear2End.Position = position + GearSwitchLength;

            gear3Start.Position = gear2End.Position + distToGears[0 + 2];
            gear3End.Position = gear3Start.Position + GearSwitchLength;
        }
        else if (gearBase == 3)
        {
            gear3Start.Position = position;
            gear3End.Position = position + GearSwitchLength;
        }
    }

    /// <summary>
    /// Unity's null check on gear1Start returns early before the markers are generated or after
    /// they are destroyed; the other five are created and destroyed with it.
    /// </summary>
    public void GearsFreezeSpeed()
    {
        if (!gear1Start)
        {
            return;
        }
        gear1Start.Speed = 0;
        gear1End.Speed = 0;
        gear2Start.Speed = 0;
        gear2End.Speed = 0;
        gear3Start.Speed = 0;
        gear3End.Speed = 0;
    }

    /// <summary>
    /// Moving every marker at the car's speed keeps each marker's distance from the car fixed.
    /// </summary>
    public void GearsMatchSpeed()
    {
        if (!gear1Start)
        {
            return;
        }
        gear1Start.Speed = walker.Speed;
        gear1End.Speed = walker.Speed;
        gear2Start.Speed = walker.Speed;
        gear2End.Speed = walker.Speed;
        gear3Start.Speed = walker.Speed;
        gear3End.Speed = walker.Speed;
    }

    /// <summary>
    /// accelKeys holds three indices into the acceleration curve's keys; their times give the gaps
    /// in distToGears and their values give speedAtGears. With keys at (100, 30), (250, 55) and
    /// (450, 80), the gaps are 100, 150, 200 and the speeds 30, 55, 80.
    /// </summary>
    void PrepGearValues()
    {
        distToGears.Clear();
        distToGears = new List<float>();
        distToGears.Add(BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[0]].time);
        distToGears.Add(BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[1]].time - distToGears[0]);
        distToGears.Add(BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[2]].time - (distToGears[0] + distToGears[1]));

        speedAtGears.Clear();
        speedAtGears = new List<float>();
        speedAtGears.Add(BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[0]].value);
        speedAtGears.Add(BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[1]].value);
        speedAtGears.Add(BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[2]].value);
    }

    /// <summary>
    /// Forwards ResetCache to all six markers; callers use it when positions jump, such as around
    /// the lap seam, after a packet, or when a brake ends.
    /// </summary>
    public void ResetGearCaches()
    {
        gear1Start.ResetCache();
        gear1End.ResetCache();
        gear2Start.ResetCache();
        gear2End.ResetCache();
        gear3Start.ResetCache();
        gear3End.ResetCache();
    }

    /// <summary>
    /// Moves all six markers back to spline position 0.
    /// </summary>
    public void ZeroGears()
    {
        gear1Start.Position = 0;
        gear1End.Position = 0;
        gear2Start.Position = 0;
        gear2End.Position = 0;
        gear3Start.Position = 0;
        gear3End.Position = 0;
    }

    /// <summary>
    /// Builds this car's visuals. A gear visual is cloned from the "_gearVisualMarker" scene object
    /// and tinted with PlayerColor, four control markers are cloned from it without notches, and
    /// six spline markers are cloned from _gearMarker onto DrivePath, so Initialize must already
    /// have set DrivePath.
    /// </summary>
    public void GenerateGearMarkers()
    {
        gearVisual = (GameObject)Instantiate(GameObject.Find("_gearVisualMarker"));
        gearVisualCenter = gearVisual.transform.FindChild("center").GetComponent<Renderer>();
        gearVisual.transform.FindChild("ring").GetComponent<Renderer>().material.color = PlayerColor;
        gearVisual.transform.FindChild("notches").GetComponent<Renderer>().material.color = PlayerColor;

        controlMarkers = new List<GameObject>();
        controlMarkerCenters = new List<Renderer>();

        // The control markers are cloned after the ring is tinted and before the visual is used
        // elsewhere.
        for (int i = 0; i < 4; ++i)
        {
            GameObject g = (GameObject)Instantiate(gearVisual);
            Destroy(g.transform.FindChild("notches").gameObject);
            controlMarkers.Add(g);
        }
        for (int i = 0; i < 4; ++i)
        {
            // The centre renderers are cached separately because UpdateControlMarkers recolours
            // them every frame.
            GameObject g = controlMarkers[i].transform.FindChild("center").gameObject;
            controlMarkerCenters.Add(g.GetComponent<Renderer>());
        }

        GameObject firstStart = (GameObject)Instantiate(_gearMarker);
        firstStart.name = name + "_firstGear_Start";
        gear1Start = firstStart.GetComponent<SplinePointMover>();
        gear1Start.Spline = DrivePath;

        GameObject firstEnd = (GameObject)Instantiate(_gearMarker);
        firstEnd.name = name + "_firstGear_End";
        gear1End = firstEnd.GetComponent<SplinePointMover>();
        gear1End.Spline = DrivePath;

        GameObject secondStart = (GameObject)Instantiate(_gearMarker);
        secondStart.name = name + "_secondGear_Start";
        gear2Start = secondStart.GetComponent<SplinePointMover>();
        gear2Start.Spline = DrivePath;

        GameObject secondEnd = (GameObject)Instantiate(_gearMarker);
        secondEnd.name = name + "_secondGear_End";
        gear2End = secondEnd.GetComponent<SplinePointMover>();
        gear2End.Spline = DrivePath;

        GameObject thirdStart = (GameObject)Instantiate(_gearMarker);
        thirdStart.name = name + "_thirdGear_Start";
        gear3Start = thirdStart.GetComponent<SplinePointMover>();
        gear3Start.Spline = DrivePath;

        GameObject thirdEnd = (GameObject)Instantiate(_gearMarker);
        thirdEnd.name = name + "_thirdGear_End";
        gear3End = thirdEnd.GetComponent<SplinePointMover>();
        gear3End.Spline = DrivePath;
    }

    /// <summary>
    /// Parks the six spline markers and the gear visual at y = -1000 and the control markers at y =
    /// 1000.
    /// </summary>
    public void HideGearMarkers()
    {
        gear1Start.transform.position = new Vector3(0, -1000, 0);
        gear1End.transform.position = new Vector3(0, -1000, 0);
        gear2Start.transform.position = new Vector3(0, -1000, 0);
        gear2End.transform.position = new Vector3(0, -1000, 0);
        gear3Start.transform.position = new Vector3(0, -1000, 0);
        gear3End.transform.position = new Vector3(0, -1000, 0);

        gearVisual.transform.position = new Vector3(0, -1000, 0);

        foreach(GameObject controlMarker in controlMarkers)
        {
            controlMarker.transform.position = new Vector3(0, 1000, 0);
        }
    }

    /// <summary>
    /// The visual uses the player colour while Gear is below the control segment's maximum, and the
    /// track colour once a shift up would exceed it.
    /// </summary>
    private void UpdateGearVisualColor()
    {
        bool canSwitch = Gear < TrackExtents.I.MaxGearPerSegment[ControlIndex];

        if (canSwitch)
            gearVisualCenter.material.color = lineColor;
        else
            gearVisualCenter.material.color = BaseCar.I.TrackColor;
    }

    /// <summary>
    /// Draws one marker per gear up to the current one at the control point, raised 0.5 and spaced
    /// 4 units along the spline direction, and moves the rest to y = -1000. Centres above safeGear
    /// take the track colour and join BlinkingObjects: Gear 2 with safeGear 1 shows markers at
    /// offsets 0, 4 and 8, and markers 2 and 3 blink. Does nothing after a crash or finish.
    /// </summary>
    void UpdateControlMarkers(int safeGear)
    {
        if (HasCrashed || FinishedRace)
        {
            return;
        }

        float offset = 0;
        BlinkingObjects.Clear();

        for (int i = 0; i < Gear + 1; ++i)
        {
            controlMarkers[i].transform.position = controlPos + DrivePath.GetDirection(DrivePath.GetTofAnchor(ControlIndex)) * offset;
            controlMarkers[i].transform.position += new Vector3(0f, 0.5f, 0f);
            controlMarkers[i].transform.LookAt(controlMarkers[i].transform.position + DrivePath.GetDirection(DrivePath.GetTofAnchor(ControlIndex)));
            offset += 4f;
        }
        for (int i = Gear + 1; i < 4; ++i)
        {
            controlMarkers[i].transform.position = new Vector3(0, -1000, 0);
        }

        for (int i = 0; i < safeGear + 1; ++i)
        {
            controlMarkerCenters[i].material.color = lineColor;
        }
        for (int i = safeGear + 1; i < 4; ++i)
        {
            controlMarkerCenters[i].material.color = BaseCar.I.TrackColor;
            BlinkingObjects.Add(controlMarkerCenters[i].gameObject);
        }
    }

    /// <summary>
    /// Tilts the car model by a random 30–60 degrees either way around its forward axis for 0.05
    /// seconds, then restores the saved rotation.
    /// </summary>
    IEnumerator CarSnap()
    {
        Quaternion org = CarModel.transform.rotation;
        float spin = Random.Range(30f, 60f);
        spin = (Random.Range(0, 2) == 1) ? -spin : spin;
        CarModel.transform.RotateAround(CarModel.transform.position, CarModel.transform.forward, spin);
        float timer = 0;
        while (timer < 0.05f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        CarModel.transform.rotation = org;
    }

    /// <summary>
    /// Only X and Z come from position; the anchor keeps its current height, so steering never
    /// changes the track's elevation.
    /// </summary>
    public void SetSplineAnchor(int index, Vector3 position)
    {
        float height = DrivePath.GetAnchor(index).y;
        DrivePath.SetAnchor(index, new Vector3(position.x, height, position.z));
    }

    /// <summary>
    /// Runs when a local car reaches a new anchor. On odd anchors it checks the gear against the
    /// segment's maximum: one gear over spins the car, two or more crash it, and otherwise the next
    /// shift marker is pushed ahead. controlMag is saved first because the odd-anchor reset below
    /// changes it.
    /// </summary>
    public void RefreshOnNewCurve()
    {
        float control = controlMag;

        if (walker.Anchor % 2 != 0 && !NetCar)
        {
            controlMag = 0.5f;
            forceSetMag = true;
        }

        // At anchor AnchorCount - 2, the main line end is reset near the start and the marker
        // caches are cleared before the lap seam.
        if (walker.Anchor == walker.Spline.AnchorCount - 2)
        {
            splineRenderer.SetEndTLerpOverride(0.001f);
            ResetGearCaches();
        }

        if (walker.Anchor % 2 == 1 && !FinishedRace)
        {
            if (isHighRevving)
                InputController.I.StopRumble(ControllerIndex, NetCar);

            //Finish Line
            if (!NetCar) crossedFinishLine = false;

            gearVisual.SetActive(true);

            // With a segment maximum of 1: gear 2 hard-brakes and spins, gear 3 crashes, and gear
            // 1 or lower carries on.
            if (Gear > TrackExtents.I.MaxGearPerSegment[CarIndex])
            {
                toGearSplineRenderer.IsHidden = true;

                if (Gear - 1 == TrackExtents.I.MaxGearPerSegment[CarIndex])
                {
                    StartBrakingHard();

                    StartCoroutine(SpinCoroutine = Spin());

                    RaceControl.I.NumSpins++;
                }
                else if (Gear - 2 >= TrackExtents.I.MaxGearPerSegment[CarIndex])
                {
                    RaceControl.I.NumCrashes++;
                    PrepCrashOnCornerMiss();
                }
            }
            else if (Gear != 0 || isHighRevving)
            {
                // Within the limit and moving (gear above 0, or high revving in gear 0), any
                // normal brake is cancelled and the next marker is pushed GetGearDistanceFromCurve
                // ahead, using the entry magnitude saved in control.
                isBraking = false;
                toGearSplineRenderer.LockEndToStart = false;
                toGearSplineRenderer.IsHidden = false;

                //Only push forward
                float dist = BaseCar.I.GetGearDistanceFromCurve(Gear, control);

                SetGearToPosition(Gear + 1, walker.Position + dist);

                // When a marker's cached curve distance already lies past its new position, its
                // cache and those of the later markers are reset.
                if(Gear == 1 && gear2Start.lastCurveDistance > gear2Start.Position)
                {
                    gear2Start.ResetCache();
                    gear2End.ResetCache();
                    gear3Start.ResetCache();
                    gear3End.ResetCache();
                }

                if (Gear == 2 && gear3Start.lastCurveDistance > gear3Start.Position)
                {
                    gear3Start.ResetCache();
                    gear3End.ResetCache();
                }

                // The markers stop, the window closes, and speed is locked with advance set, so
                // the speed holds without dragging the markers along.
                GearsFreezeSpeed();
                CanSwitchGear = false;
                if (!isBrakingHard)
                    LockSpeed(true);

                UpdateGearVisualPosition();

                UpdateGearValues(Gear);

                toGearSplineRenderer.SetEndTLerpOverride(toGearT);
            }
        }
        //Finish Line
        if (walker.Anchor == 0 && !tutorialCar)
        {
            // At anchor 0 outside the tutorial, a car that is not braking zeroes the markers of
            // gears it has already passed; a high-revving car also gets its later windows laid out
            // again from its position.
            if (!isBraking && !isBrakingHard)
            {
                if (!isHighRevving)
                {
                    ResetGearCaches();
                    if (Gear == 1)
                    {
                        gear1Start.Position = 0;
                        gear1End.Position = 0;
                    }
                    else if (Gear == 2)
                    {
                        gear1Start.Position = 0;
                        gear1End.Position = 0;
                        gear2Start.Position = 0;
                        gear2End.Position = 0;
                    }
                }
                else
                {
                    if (Gear == 0)
                    {
                        gear2Start.ResetCache();
                        gear2End.ResetCache();
                        gear3Start.ResetCache();
                        gear3End.ResetCache();
                        SetGearPositions(Gear + 1);
                    }
                    else if (Gear == 1)
                    {
                        gear1Start.ResetCache();
                        gear1End.ResetCache();
                        gear3Start.ResetCache();
                        gear3End.ResetCache();
                        gear1Start.Position = 0;
                        gear1End.Position = 0;
                        SetGearPositions(Gear + 1);
                    }
                    else if (Gear == 2)
                    {
                        gear1Start.ResetCache();
                        gear1End.ResetCache();
                        gear2Start.ResetCache();
                        gear2End.ResetCache();
                        gear2Start.Position = 0;
                        gear2End.Position = 0;
                        gear1Start.Position = 0;
                        gear1End.Position = 0;
                        SetGearPositions(Gear + 1);
                    }
                }
            }
        }
        // Keeps the distance since braking continuous across the seam. With SplineLength 2000, a
        // brake started at 1980 moves to -20, so at position 10 the braking curve reads 30.
        if (walker.Anchor == 0 && isBraking)
        {
            brakingStartPos -= DrivePath.SplineLength;
            ResetGearCaches();
        }
    }

    /// <summary>
    /// The lap is counted before SortRacerPositions and CarPassedFinishLine see it; practice mode
    /// takes it back afterwards.
    /// </summary>
    public void RefreshOnEnd()
    {
        CarIndex = 0;
        LapsCompleted += 1;
        RaceControl.I.SortRacerPositions();
        RaceControl.I.CarPassedFinishLine(this);

        if (!NetCar)
            crossedFinishLine = true;

        if (RaceControl.I.IsPractice)
        {
            LapsCompleted -= 1;
        }
    }

    /// <summary>
    /// Moves an anchor from startPos toward endPos over duration seconds with one SetSplineAnchor
    /// per frame, keeping the anchor's height.
    /// </summary>
    IEnumerator ResetSplineAnchor(int index, Vector3 startPos, Vector3 endPos, float duration)
    {
        float timer = 0;
        while (timer < duration)
        {
            SetSplineAnchor(index, Vector3.Lerp(startPos, endPos, timer / duration));
            timer += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Spins the car at a random rate of 90–270 degrees per second in either direction, decaying
    /// toward 0 over 2 seconds. LookForward is off for the spin and is turned back on by
    /// CorrectSpin, the network spin-end path, or DeactivateCar.
    /// </summary>
    public IEnumerator Spin()
    {
        SteamAchievementMain.I.AddSpin();
        walker.LookForward = false;
        hasSpun = true;
        audioSpin.Play();
        audioDownShift.Stop();
        audioUpShift.Stop();
        float spinDegrees = Random.Range(90f, 270f);
        spinDegrees = (Random.Range(0, 2) == 0) ? spinDegrees : -spinDegrees;
        float duration = 2.0f;
        float lerp = 0;
        while (lerp <= duration)
        {
            lerp += Time.deltaTime;
            float adjust = lerp / duration;
            transform.RotateAround(transform.position, transform.up, spinDegrees * Time.deltaTime);
            // Each frame the rate moves toward 0 by a growing fraction, so most of the turning
            // happens early.
            spinDegrees = Mathf.Lerp(spinDegrees, 0, adjust);
            yield return null;
        }
    }

    /// <summary>
    /// hasSpun is cleared at the start; the rotation then eases toward the spline direction at the
    /// car's T with a factor that grows to 1 over 0.75 seconds.
    /// </summary>
    public IEnumerator CorrectSpin()
    {
        float duration = 0.75f;
        float lerp = 0;
        hasSpun = false;
        while (lerp <= duration)
        {
            lerp += Time.deltaTime;
            float adjust = lerp / duration;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(DrivePath.GetDirection(walker.T)), adjust);
            yield return null;
        }
        walker.LookForward = true;
    }

    /// <summary>
    /// Crashes a local car that entered a corner two or more gears too high. An analytics "crash"
    /// event with level, time, control anchor and gear is sent, the walker is disabled so the car
    /// stops following the spline, and lines, markers, speed lock, drafting, rain and shifting are
    /// cleared. Network cars crash through NetSetPosition instead.
    /// </summary>
    public void PrepCrashOnCornerMiss()
    {
        if (NetCar)
            return;

        string eventName = "crash";

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        //Level is expected to be string
        parameters.Add("level", MenuData.LoadedScene);
        //time is expected in seconds
        parameters.Add("time", Time.timeSinceLevelLoad);
        parameters.Add("controlIndex", ControlIndex);
        parameters.Add("gear", Gear);

        Analytics.CustomEvent(eventName, parameters);

        audioCrash.Play();
        HasCrashed = true;
        GearsFreezeSpeed();
        HideGearMarkers();
        // The heading at impact, which CrashSlide slides along.
        crashDir = transform.forward;
        RaceControl.I.DoCrashDisplay(this);
        SteamAchievementMain.I.AddCrash();

        splineRenderer.StartT = 0;
        splineRenderer.EndT = 0;

        toGearSplineRenderer.StartT = 0;
        toGearSplineRenderer.EndT = 0;
        gearVisual.transform.position = new Vector3(0, -1000, 0);

        walker.enabled = false;

        isDrafting = false;
        draftingEffect.SetActive(false);

        lockedSpeed = 0;
        speedIsLocked = false;
        advanceWhileLocked = false;
        CanSwitchGear = false;

        InputController.I.SetRumble(ControllerIndex, RumblePurpose.Crash, NetCar);

        lightRainSpray.Stop();
        rainSpray.Stop();

        foreach (GameObject g in controlMarkers)
        {
            g.transform.position = new Vector3(0, -1000, 0);
        }

        HideGearMarkers();
    }

    /// <summary>
    /// Slides the car from where it started along crashDir by CrashCurve's value until the time of
    /// the curve's last key, spinning meanwhile, then starts CarDisappear.
    /// </summary>
    public IEnumerator CrashSlide()
    {
        float timer = 0f;
        Vector3 prevPos = transform.position;

        StartCoroutine(SpinCoroutine = Spin());

        while (timer < BaseCar.I.CrashCurve.keys[BaseCar.I.CrashCurve.keys.Length - 1].time)
        {
            timer += Time.deltaTime;
            transform.position = prevPos + (crashDir.normalized * BaseCar.I.CrashCurve.Evaluate(timer));
            yield return null;
        }

        HideCoroutine = CarDisappear();
        StartCoroutine(HideCoroutine);
    }

    /// <summary>
    /// After 3 seconds, hides the car only if it is still crashed and the race is still running.
    /// </summary>
    public IEnumerator CarDisappear()
    {
        float timer = 0;
        while (timer < 3f)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        if (RaceControl.I.State == RaceState.racing && HasCrashed)
        {
            HideCar();
        }
    }

    /// <summary>
    /// Runs collision handling as if this car's trigger had touched the given car; NetSetPosition
    /// uses it to replay a collision reported in a packet.
    /// </summary>
    public void SetCrashOverride(Car car)
    {
        crashOverride = true;
        OnTriggerEnter(car.GetComponent<Collider>());
    }

    /// <summary>
    /// Handles contact with another car. The tutorial is always notified; during a race the contact
    /// brakes both cars, logs analytics and counters, and starts a 2-second cooldown, and outside a
    /// race the tutorial car only sparks and brakes.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if(tutorialCar)
        {
            TutorialMain.I.CarCollision();
        }

        if (RaceControl.I.State == RaceState.racing)
        {
            if (CanCrash && !RaceControl.I.NO_CRASHING && !FinishedRace)
            {
                //car 2
                Car c = other.GetComponent<Car>();
                // Only another initialized, unfinished Car counts; other colliders are ignored.
                if (c)
                {
                    if (!c.isInitialized || !isInitialized || c.FinishedRace)
                        return;

                    if (!isStopped && !HasCrashed) sparks.Play();
                    if (!c.isStopped && !c.HasCrashed) c.sparks.Play();

                    // A network car only sparks and snaps back to its last received position; its
                    // braking arrives by packet.
                    if (NetCar)
                    {
                        walker.Position = NetPosition;
                        return;
                    }

                    // Marks a marker cache reset for when the brake ends, because the car and a
                    // start marker sit on opposite halves of the spline.
                    if (walker.T < 0.5f)
                    {
                        if (gear1Start.T > 0.5f ||
                            gear2Start.T > 0.5f ||
                            gear3Start.T > 0.5f)
                        {
                            resetGearOnBrakeEnd = true;
                        }
                    }

                    // Analytics "collision" event with level, time since load, spline position and
                    // gear.
                    string eventName = "collision";

                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    //Level is expected to be string
                    parameters.Add("level", MenuData.LoadedScene);
                    //time is expected in seconds
                    parameters.Add("time", Time.timeSinceLevelLoad);
                    parameters.Add("spline_pos", walker.Position);
                    parameters.Add("gear", Gear);

                    Analytics.CustomEvent(eventName, parameters);

                    RaceControl.I.NumCollisions++;

                    RaceControl.I.ScreenShakeCrash();

                    audioCollision.Play();

                    InputController.I.SetRumble(ControllerIndex, RumblePurpose.Collision, NetCar);
                    InputController.I.SetRumble(c.ControllerIndex, RumblePurpose.Collision, c.NetCar);

                    //Instant stop to set up collision
                    if (Gear == 0)
                    {
                        // In gear 0 this car hard-brakes and spins; in any other gear it brakes
                        // down one gear.
                        StartBrakingHard();
                        StartCoroutine(SpinCoroutine = Spin());
                    }
                    else
                    {
                        StartBraking();
                    }

                    // The other car is braked too. A network car in gear 0 gets a normal brake
                    // call, which StartBraking ignores in gear 0.
                    if (c.Gear == 0 && !c.NetCar)
                    {
                        //Braking hard
                        c.StartBrakingHard();
                    }
                    else
                    {
                        c.StartBraking();
                    }

                    if (!LoggedCollision)
                    {
                        // The achievement counts once until LoggedCollision is cleared; StutterCar
                        // clears it after the pause, and the other car's flag is cleared here.
                        SteamAchievementMain.I.AddCollision();
                        LoggedCollision = true;
                        c.LoggedCollision = false;
                    }

                    //initialize collision
                    CanCrash = false;
                    // Both cars get CanCrash false and the current time. The other car's trigger
                    // for the same contact is therefore ignored, and neither car can collide again
                    // for 2 seconds.
                    c.CanCrash = false;
                    timeSinceCrash = Time.time;
                    c.timeSinceCrash = Time.time;
                    crashOverride = false;

                    // Pauses this car for 0.05 s as a hit stop.
                    StartCoroutine(StutterCar(0.05f));
                }
            }
        }
        else if (tutorialCar && !tutorialCollisionCar)
        {
            // Outside racing, a tutorial car that is not the dedicated collision car still sparks
            // and brakes on contact, with no analytics, counters or cooldown.
            Car c = other.GetComponent<Car>();
            if (!c) return;

            if (!isStopped && !HasCrashed && !hasSpun) sparks.Play();
            if (!c.isStopped && !c.HasCrashed && !c.hasSpun) c.sparks.Play();
            
            //Instant stop to set up collision
            if (Gear == 0)
            {
                StartBrakingHard();
                StartCoroutine(SpinCoroutine = Spin());
            }
            else
            {
                StartBraking();
            }
        }
    }

    /// <summary>
    /// True when Gear does not exceed the control segment's maximum; a negative difference is
    /// clamped to 0.
    /// </summary>
    bool GearMatchToCorner()
    {
        int value = Gear - TrackExtents.I.MaxGearPerSegment[ControlIndex];

        if (value < 0)
        {
            value = 0;
        }

        return value < 1;
    }

    /// <summary>
    /// Maps how far Gear exceeds the control segment's maximum to 1 when within it, 0.5 when one
    /// over, and 0 when two or more over.
    /// </summary>
    float GearToT()
    {
        int value = Gear - TrackExtents.I.MaxGearPerSegment[ControlIndex];

        if (value < 0)
        {
            value = 0;
        }

        if (value == 0)
        {
            return 1f;
        }
        else if (value == 1)
        {
            return 0.5f;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Starts a brake down one gear; ignored while any brake is running, while stopped, once
    /// finished, or in gear 0.
    /// </summary>
    public void StartBraking()
    {
        if (isBrakingHard || isBraking || isStopped || FinishedRace)
        {
            return;
        }

        //Can't hit gear zero when braking
        if (Gear > 0)
        {
            isBraking = true;
            CanSwitchGear = false;

            gearToBrakeTo = Gear - 1;
            brakingStartPos = walker.Position;

            if (RaceControl.I.Weather == WeatherState.clear)
            {
                // The marker after the target gear is placed at the braking curve's second key
                // time ahead of the car, so the next window opens there.
                SetGearToPosition(Gear, Mathf.Abs(walker.Position + BaseCar.I.BrakingCurve.keys[1].time));
            }
            else
            {
                SetGearToPosition(Gear, Mathf.Abs(walker.Position + BaseCar.I.BrakingCurveRain.keys[1].time));
            }


            GearsFreezeSpeed();
            gearMatchAtHighRev = false;
            lockedSpeed = 0;
            speedIsLocked = false;
            advanceWhileLocked = false;

            gearVisual.SetActive(true);

            // The target is the shift speed of the gear being braked to; the gear visual and
            // toGearT move to that gear's next start marker.
            brakeEndSpeed = speedAtGears[gearToBrakeTo];

            gearVisualCenter.material.SetFloat("_StepControl", 0);

            if (gearToBrakeTo == 0)
            {
                gearVisual.transform.position = gear1Start.transform.position;
                gearVisual.transform.rotation = gear1Start.transform.rotation;
                toGearT = gear1Start.T;
                
            }
            else if (gearToBrakeTo == 1)
            {
                gearVisual.transform.position = gear2Start.transform.position;
                gearVisual.transform.rotation = gear2Start.transform.rotation;
                toGearT = gear2Start.T;
            }
            else if (gearToBrakeTo == 2)
            {
                gearVisual.transform.position = gear3Start.transform.position;
                gearVisual.transform.rotation = gear3Start.transform.rotation;
                toGearT = gear3Start.T;
            }

            // Computed from the speed at the moment braking begins, before the stutter pause
            // zeroes it.
            brakeSpeedDelta = walker.Speed - brakeEndSpeed;

            StartCoroutine(StutterCar(0.005f));
        }
    }
    /// <summary>
    /// Starts a brake to a full stop. isStopped is set at once even though the car still rolls,
    /// which blocks StartBraking; isBrakingHard blocks the shift block in Update until the stop
    /// completes.
    /// </summary>
    public void StartBrakingHard()
    {
        if (isBrakingHard || isStopped)
        {
            return;
        }

        toGearSplineRenderer.LockEndToStart = true;

        isBraking = false;
        isBrakingHard = true;
        CanSwitchGear = false;
        isStopped = true;

        // Gear is read before it is zeroed below: gear 2 or 3 uses the long curve.
        if (Gear >= 2)
        {
            localBrakeHardCurve = BaseCar.I.BrakingCurveLong;
        }
        else
        {
            localBrakeHardCurve = BaseCar.I.BrakeHardCurve;
        }

        Gear = 0;
        GearsFreezeSpeed();
        gearVisual.transform.position = new Vector3(0, -1000, 0);
        gearVisual.transform.rotation = Quaternion.identity;

        brakeEndSpeed = 0;
        brakingStartPos = walker.Position;
        brakeSpeedDelta = walker.Speed;
        StartCoroutine(StutterCar(0.005f));

        isDrafting = false;
        draftingEffect.SetActive(false);
        speedIsLocked = false;
        lockedSpeed = 0;
        advanceWhileLocked = false;
        gearMatchAtHighRev = false;
        rainSpray.Stop();
        lightRainSpray.Stop();

        InputController.I.SetRumble(ControllerIndex, RumblePurpose.HardBrake, NetCar);
    }

    /// <summary>
    /// Enables the trail and shrinks its time from trailDuration to 0 frame by frame, so the trail
    /// shortens and then switches off.
    /// </summary>
    IEnumerator StartTrail()
    {
        trail.enabled = true;
        trail.time = trailDuration;
        while (trail.time > 0f)
        {
            trail.time -= Time.deltaTime;
            yield return null;
        }
        trail.enabled = false;
    }

    /// <summary>
    /// Shows hornObject for 0.15 seconds.
    /// </summary>
    IEnumerator ShowhornObjects()
    {
        hornObject.SetActive(true);
        float timer = 0;
        while (timer < 0.15f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        hornObject.SetActive(false);
    }

    /// <summary>
    /// Lerps raceOverSpeed from the speed at the call to 15 over 5 seconds, then sets 15 exactly.
    /// </summary>
    public IEnumerator SlowToRaceOverSpeed()
    {
        float startSpeed = walker.Speed;

        float duration = 5f;
        float timer = 0;
        while (timer <= duration)
        {
            timer += Time.deltaTime;
            raceOverSpeed = Mathf.Lerp(startSpeed, 15, timer / duration);
            yield return null;
        }
        raceOverSpeed = 15f;
    }

    /// <summary>
    /// raceOverSpeed is seeded before FinishedRace is set, so DoAcceleration holds the current
    /// speed with no jump; the lines and markers are hidden and the win effect plays.
    /// </summary>
    public void Finish()
    {
        raceOverSpeed = walker.Speed;
        FinishedRace = true;
        toGearSplineRenderer.IsHidden = true;
        splineRenderer.IsHidden = true;
        StartCoroutine(SlowToRaceOverSpeed());
        HideGearMarkers();
        InputController.I.StopRumble(ControllerIndex, NetCar);
        winEffect.Play();
    }

    /// <summary>
    /// Derives two shades of PlayerColor: 95% for the main line and trail, 110% for the to-gear
    /// line and win effect. lineColor keeps the 110% shade, which the gear visual and markers later
    /// use; a red channel of 0.8 becomes 0.76 and 0.88.
    /// </summary>
    public void UpdateColors()
    {
        float modifier = 0.95f;
        lineColor = new Color(PlayerColor.r * modifier, PlayerColor.g * modifier, PlayerColor.b * modifier);
        driveLine.material.color = lineColor;
        trail.material.color = lineColor;

        modifier = 1.1f;
        lineColor = new Color(PlayerColor.r * modifier, PlayerColor.g * modifier, PlayerColor.b * modifier);
        toGearDriveLine.material.color = lineColor;

        ParticleSystem.MainModule winEffectColor = winEffect.main;
        winEffectColor.startColor = lineColor;
    }

    public void ActivateCar()
    {
    }

    /// <summary>
    /// Stops all updates by clearing isInitialized, hides the model and collapses both lines;
    /// markers and drive state are left as they are.
    /// </summary>
    public void HideCar()
    {
        isInitialized = false;
        CarModel.SetActive(false);
        splineRenderer.StartT = 0;
        splineRenderer.EndT = 0;

        toGearSplineRenderer.StartT = 0;
        toGearSplineRenderer.EndT = 0;
    }

    /// <summary>
    /// Destroys the control markers and empties the lists that refer to them, including
    /// BlinkingObjects.
    /// </summary>
    void ClearMarkers()
    {
        foreach (GameObject go in controlMarkers)
        {
            Destroy(go);
        }
        controlMarkers.Clear();
        controlMarkerCenters.Clear();
        BlinkingObjects.Clear();
    }

    /// <summary>
    /// Returns the car to its pre-race state. The walker is re-enabled at position 0, drive, brake
    /// and lock state are cleared, effects stop, and the gear visual, control markers and six
    /// spline markers are destroyed, so GenerateGearMarkers must run again before another race. A
    /// spun or crashed car is turned to face along the path.
    /// </summary>
    public void DeactivateCar()
    {
        walker.enabled = true;

        walker.Position = 0;
        walker.Speed = 0;
        walker.PositionOffset = new Vector3();
        splineRenderer.StartT = 0;
        splineRenderer.EndT = 0;
        toGearSplineRenderer.StartT = 0;
        toGearSplineRenderer.EndT = 0;

        Gear = 0;
        isStopped = true;
        CarModel.SetActive(false);
        HasCrashed = false;

        speedIsLocked = false;
        advanceWhileLocked = false;
        lockedSpeed = 0;
        gearMatchAtHighRev = false;
        isBraking = false;
        isBrakingHard = false;

        sparks.Stop();
        smoke.Stop();

        draftingEffect.SetActive(false);

        Destroy(gearVisual);

        trail.time = 0.5f;

        ClearMarkers();

        rainSpray.Clear();
        rainSpray.Stop();
        lightRainSpray.Clear();
        lightRainSpray.Stop();

        packetDelay = 0;
        walker.PacketDelay = packetDelay;

        if (gear1Start)
        {
            gear1Start.Position = 0;
            gear1End.Position = 0;
            gear2Start.Position = 0;
            gear2End.Position = 0;
            gear3Start.Position = 0;
            gear3End.Position = 0;

            Destroy(gear1Start.gameObject);
            Destroy(gear1End.gameObject);
            Destroy(gear2Start.gameObject);
            Destroy(gear2End.gameObject);
            Destroy(gear3Start.gameObject);
            Destroy(gear3End.gameObject);
        }

        if (SpinCoroutine != null) StopCoroutine(SpinCoroutine);
        if (CorrectSpinCoroutine != null) StopCoroutine(CorrectSpinCoroutine);

        if (hasSpun || HasCrashed)
        {
            hasSpun = false;
            transform.rotation = Quaternion.LookRotation(DrivePath.GetDirection(walker.T));
            walker.Speed = 0;
        }

        walker.LookForward = true;
        if (HideCoroutine != null) StopCoroutine(HideCoroutine);

        isInitialized = false;
    }

    /// <summary>
    /// Saves the speed and stops the car; ignored when already paused, uninitialized or
    /// network-driven. Marker speeds are frozen so the shift windows do not drift during the pause.
    /// </summary>
    public void PauseCar()
    {
        if (CarIsPaused || !isInitialized || NetCar) return;
        SpeedBeforePause = walker.Speed;
        walker.Speed = 0;
        CarIsPaused = true;
        GearsFreezeSpeed();
    }

    /// <summary>
    /// Restores the saved speed unless FREEZE_SPEED is set; ignored unless the car is paused,
    /// initialized and local.
    /// </summary>
    public void UnPauseCar()
    {
        if (!CarIsPaused || !isInitialized || NetCar) return;
        if (!FREEZE_SPEED)
            walker.Speed = SpeedBeforePause;
        CarIsPaused = false;
    }

    /// <summary>
    /// Pauses the car for at least one frame: the first wait happens before any time is counted, so
    /// a duration of 0.005 usually ends after one frame. It then clears LoggedCollision and
    /// unpauses.
    /// </summary>
    IEnumerator StutterCar(float duration)
    {
        PauseCar();
        float timer = 0;
        while (timer <= duration)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        LoggedCollision = false;
        UnPauseCar();
    }

    void SendInputsToNet()
    {
    }

    /// <summary>
    /// Applies a position packet to a network car. Crashed cars ignore packets, and after the race
    /// speed is just zeroed. A crash packet runs the crash visuals without analytics or counters;
    /// otherwise position, speed and state flags are copied, and a reported collision is replayed
    /// through SetCrashOverride.
    /// </summary>
    public void NetSetPosition(PositionSyncPacket packet)
    {
        //Correct/catch issues
        if (HasCrashed) return;
        if (RaceControl.I.RaceOver)
        {
            walker.Speed = 0;
            return;
        }

        if (packet.crashed && RaceControl.I.State == RaceState.racing)
        {
            HasCrashed = true;
            walker.enabled = false;
            audioCrash.Play();
            crashDir = transform.forward;
            splineRenderer.StartT = 0;
            splineRenderer.EndT = 0;

            toGearSplineRenderer.StartT = 0;
            toGearSplineRenderer.EndT = 0;

            //Make crash go away
            walker.enabled = false;

            HideGearMarkers();

            RaceControl.I.DoCrashDisplay(this);

            isDrafting = false;
            draftingEffect.SetActive(false);

            return;
        }


        //Reset spline depiction for gearing
        walker.ResetCache();
        // Caches are reset because the walker's position jumps to the packet's value.
        ResetGearCaches();

        NetPosition = packet.carPosition;
        NetPosExtrapolate = 0;

        walker.Position = NetPosition;
        walker.Speed = packet.carSpeed;

        // Delay in seconds from the tick difference, never negative: 30 ticks behind at 60 ticks
        // per second gives 0.5.
        packetDelay = Mathf.Max(0f, (float)(NetMain.I.tickCount - packet.timeStamp)) / NetMain.ticksPerSecond;

        walker.PacketDelay = packetDelay;

        if (Mathf.Abs(walker.Position - NetPosition) > NetMain.I.PositionDistanceCutoff)
        {
            walker.Position = NetPosition;
        }

        // The control magnitude is taken only while the walker's CurveT is below 0.8.
        if (walker.CurveT < 0.8f)
        {
            NetControlMag = packet.controlMag;
        }

        Gear = packet.Gear;
        isBrakingHard = packet.brakingHard;
        isStopped = packet.isStopped;
        hasSpun = packet.hasSpun;
        crossedFinishLine = packet.crossedFinish;

        if(packet.collision)
        {
            // Replays the collision with whichever car has the reported NetIndex.
            foreach(Car c in RaceControl.I.ListCars)
            {
                if(c.NetIndex == packet.indexOfCollisionCar)
                {
                    SetCrashOverride(c);
                }
            }
        }
    }

    /// <summary>
    /// Forward distance from start to end. When end is not ahead it wraps over maxLength, so
    /// maxLength 2000, start 1900 and end 100 give 200. forceLongerDistance skips the wrap and
    /// returns the signed difference.
    /// </summary>
    public float Length(float start, float end, float maxLength, bool forceLongerDistance)
    {
        if (start < end || forceLongerDistance)
        {
            return end - start;
        }
        else
        {
            float toEnd = maxLength - start;
            return Mathf.Abs(end + toEnd);
        }
    }

    /// <summary>
    /// Forward distance that wraps when end is behind start: max 2000, start 1900 and end 100 give
    /// 200, and equal start and end give 0.
    /// </summary>
    public float Length(float start, float end, float max)
    {
        if (end < start)
        {
            return max - start + end;
        }
        return end - start;
    }
}
