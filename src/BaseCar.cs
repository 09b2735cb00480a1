using UnityEngine;
using System.Collections.Generic;

public class BaseCar : MonoBehaviour
{

    private static BaseCar instance;

    [Header("Inertia Speed Clamping")]
    public AnimationCurve IntertiaClampCurve;
    public AnimationCurve AccelerationCurve;
    public float GearShiftJump;
    /// <summary>
    /// Awake replaces any Inspector-assigned contents with 2, 4, 6, 8.
    /// </summary>
    public List<int> accelKeys;

    [Header("Braking")]
    public AnimationCurve BrakingCurve;
    public AnimationCurve BrakingCurveRain;
    public AnimationCurve BrakeHardCurve;
    public AnimationCurve BrakingCurveLong;
    /// <summary>
    /// Indexed by gear; Awake sets it to 0, .8, .9, .95, so the threshold rises with each gear.
    /// </summary>
    public List<float> MinDotForGear;
    public float BrakingRate;

    [Header("Crashing")]
    public AnimationCurve CrashCurve;

    [Header("Weaving")]
    public AnimationCurve WeaveAdjust;

    [Header("Colors and Lines")]
    public Color TrackColor;
    public float ToGearLineWidth;
    public float MainLineWidth;

    [Header("Controls")]
    public AnimationCurve ControlMagnitudeAdjust;

    [Header("Cornering")]
    public AnimationCurve GearOneCornerShiftCurve;
    public AnimationCurve GearTwoCornerShiftCurve;
    public AnimationCurve GearThreeCornerShiftCurve;

    [Header("Audio")]
    public GameObject AudioEngine;
    public GameObject AudioHorn;
    public GameObject AudioUpShift;
    public GameObject AudioDownShift;
    public GameObject AudioSpin;
    public GameObject AudioBrakeLock;
    public GameObject AudioCollision;
    public GameObject AudioCrash;
    
    [Header("Gears")]
    public float GearSwitchLength = 10;

    [Header("Drafting")]
    public float DraftingRange = 50f;
    public float DraftingBoost = 5f;

    [Header("Collision")]
    public float CollisionSpeedThreshold = 2.0f;

    public static BaseCar I
    {
        get
        {
            // Falls back to constructing an instance only when Awake has not yet registered one.
            if (instance == null) { instance = new BaseCar(); }
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
        accelKeys = new List<int> { 2, 4, 6, 8 };
        MinDotForGear = new List<float> {0f, .8f, .9f, .95f};
        // Keeps this object, with its curves and audio references, alive when a new scene loads.
        DontDestroyOnLoad(this); 
    }

    /// <summary>
    /// Gear is zero-based: 0, 1 and 2 map to the first, second and third cornering curves. For
    /// example, gear 1 evaluates GearTwoCornerShiftCurve at toEvaluate.
    /// </summary>
    public float GetGearDistanceFromCurve(int gear, float toEvaluate)
    {
        if (gear == 0) return GearOneCornerShiftCurve.Evaluate(toEvaluate);
        else if (gear == 1) return GearTwoCornerShiftCurve.Evaluate(toEvaluate);
        else if (gear == 2) return GearThreeCornerShiftCurve.Evaluate(toEvaluate);
        // Any other gear, including negatives, logs this warning and yields a distance of 0.
        Debug.LogWarning("Gear distance somehow broke");
        return 0;
    }
}
