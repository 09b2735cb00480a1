/*
 * Runs the tutorial as a state machine over TutState. Start locks gearing and steering in
 * InputController, PrepareCar sets up the player's car a frame later and enters the first step,
 * and SetStep then sets the input locks, the collision car and the prompt for each step. Update
 * advances most steps by polling the car's flags, while Countdown, CarStart, GearDown and
 * Collision advance only when the Car* methods are called. When Complete has shown for two
 * seconds, ReturnToMenu clears every tutorial flag and loads MenuData.TutorialReturnScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

// Takes one player through the TutState steps in scene "tutorial", then returns to the menu
public class TutorialMain : MonoBehaviour
{
    private static TutorialMain instance;

    public static TutorialMain I
    {
        get
        {
            if (instance == null)
            {
                instance = new TutorialMain();
            }
            return instance;
        }
    }

    public Car tutorialCar;
    public Car collisionCar;
    public Text Prompt;
    public float CollisionCarAhead = 40f;

    // none outside the tutorial, so races are unchanged
    public TutState Tut = TutState.none;

    /// <summary>
    /// Time since the last SetStep, read only by the Complete step.
    /// </summary>
    float stepTimer;
    /// <summary>
    /// Corner tracking for CornerLine: whether the car is in a corner, and whether it has spun
    /// since it entered that corner.
    /// </summary>
    bool inCorner, spunInCorner;

    void Awake()
    {
        instance = this;
        collisionCar.walker = collisionCar.GetComponent<SplinePointMover>();
        collisionCar.gameObject.SetActive(false);
    }

    void Start()
    {
        InputController.I.Tutorial = true;
        InputController.I.DisableGearing = true;
        InputController.I.DisableSteering = true;
        StartCoroutine(PrepareCar());
    }

    // one frame later, once the car's own Start has run
    IEnumerator PrepareCar()
    {
        yield return null;
        tutorialCar.ControllerIndex = MenuData.TutorialControllerIndex;
        tutorialCar.Initialize();
        tutorialCar.GenerateGearMarkers();
        tutorialCar.UpdateColors();
        SetStep(TutState.Countdown);
    }

    void SetStep(TutState step)
    {
        Tut = step;
        stepTimer = 0;
        // a corner under way when the step starts does not count
        inCorner = tutorialCar.walker.Anchor % 2 == 1;
        // Starting true means a corner already under way cannot complete the step; see the
        // CornerLine case.
        spunInCorner = true;
        InputController.I.DisableGearing = step == TutState.Countdown;
        // Relies on enum order, so every step declared before Steer keeps steering locked.
        InputController.I.DisableSteering = step < TutState.Steer;

        if (step == TutState.Collision)
        {
            collisionCar.gameObject.SetActive(true);
            collisionCar.walker.Spline = tutorialCar.DrivePath;
            collisionCar.walker.ResetCache();
            // Places the second car CollisionCarAhead units ahead on the tutorial car's own path,
            // 40 by default.
            collisionCar.walker.Position = tutorialCar.walker.Position + CollisionCarAhead;
        }
        else
        {
            collisionCar.gameObject.SetActive(false);
        }

        Prompt.text = StepPrompt(step);
    }

    string StepPrompt(TutState step)
    {
        switch (step)
        {
            case TutState.Countdown: return "Press Dodge to honk when you are ready.";
            case TutState.CarStart: return "Press Gear Up to start the car.";
            case TutState.FirstGearUp: return "When the gear marker spins at high revs, press Gear Up to shift.";
            case TutState.SpinOut: return "Reach the tight corner in fourth gear: one gear too high spins the car.";
            case TutState.GearDown: return "Restart with Gear Up, shift up, then press Gear Down to brake a gear.";
            case TutState.GearDownComplete: return "Braking...";
            case TutState.BrakeLockStart: return "Shift up, press Gear Down, then Gear Down again while braking to lock the brakes.";
            case TutState.Collision: return "Restart with Gear Up and bump into the car ahead.";
            case TutState.Steer: return "Restart with Gear Up, then move the stick to steer between the inner and outer line.";
            case TutState.NoAccel: return "The car does not accelerate while you steer: let go of the stick.";
            case TutState.CornerLine: return "Take a corner in a gear it allows.";
            case TutState.Complete: return "Tutorial complete!";
        }
        return string.Empty;
    }

    void Update()
    {
        stepTimer += Time.deltaTime;

        switch (Tut)
        {
            case TutState.FirstGearUp:
                // Any gear above zero counts as the first shift.
                if (tutorialCar.Gear > 0) SetStep(TutState.SpinOut);
                break;
            case TutState.SpinOut:
                if (tutorialCar.hasSpun) SetStep(TutState.GearDown);
                break;
            case TutState.GearDownComplete:
                // GearDownComplete waits for the braking to end before it moves to the next step.
                if (!tutorialCar.isBraking) SetStep(TutState.BrakeLockStart);
                break;
            case TutState.BrakeLockStart:
                if (tutorialCar.isBrakingHard) SetStep(TutState.Collision);
                break;
            case TutState.Steer:
                // Moves on once the car is rolling and the stick is outside its dead zone.
                if (!tutorialCar.isStopped && !tutorialCar.isInputDeadZoned) SetStep(TutState.NoAccel);
                break;
            case TutState.NoAccel:
                if (tutorialCar.isInputDeadZoned) SetStep(TutState.CornerLine);
                break;
            case TutState.CornerLine:
                // a corner counts once the car has driven through it without spinning
                if (tutorialCar.walker.Anchor % 2 == 1)
                {
                    // Entering from outside gives spunInCorner = hasSpun; while inside, it stays
                    // true once any spin is seen; on leaving, the step completes only if it stayed
                    // false.
                    spunInCorner = (inCorner && spunInCorner) || tutorialCar.hasSpun;
                    inCorner = true;
                }
                else if (inCorner)
                {
                    if (!spunInCorner) SetStep(TutState.Complete);
                    inCorner = false;
                }
                break;
            case TutState.Complete:
                // Leaves the completion prompt up for two seconds.
                if (stepTimer > 2f) ReturnToMenu();
                break;
        }
    }

    void ReturnToMenu()
    {
        // All tutorial input locks are released before the menu scene loads.
        Tut = TutState.none;
        InputController.I.Tutorial = false;
        InputController.I.DisableGearing = false;
        InputController.I.DisableSteering = false;
        InputController.I.StopAllRumble();
        SceneManager.LoadScene(MenuData.TutorialReturnScene);
    }

    public void CarGearedUp()
    {
        // Each Car* method acts only in its own step, so calls made during other steps are
        // ignored.
        if (Tut == TutState.CarStart) SetStep(TutState.FirstGearUp);
    }

    public void CarGearedDown()
    {
        // braking needs a gear to brake from
        if (Tut == TutState.GearDown && tutorialCar.Gear > 0) SetStep(TutState.GearDownComplete);
    }

    public void CarHonk()
    {
        if (Tut == TutState.Countdown) SetStep(TutState.CarStart);
    }

    public void CarCollision()
    {
        if (Tut == TutState.Collision) SetStep(TutState.Steer);
    }
}
