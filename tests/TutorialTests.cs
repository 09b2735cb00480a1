/*
 * Runs the whole game from scripts of timed inputs and follows the tutorial from the title menu
 * through every step and back to the hippodrome scene, then starts it again from the Escape menu.
 * Each script line gives a frame, an input source and an action. Steps is played in order against
 * one running game, and each entry ends at an absolute frame where the tutorial state, prompt,
 * collision car and input locks are checked.
 */
using Rewired;
using UnityEngine.SceneManagement;
using Xunit;

public class TutorialTests
{
    // example/tutorial.txt: player 2 opens the menu's Tutorial item and plays each step in turn
    static readonly (string input, int until, TutState step)[] Steps =
    {
        ("90 p2 Dodge", 90, TutState.CarStart), // Gear Up at 85 did nothing in Countdown
        ("100 p2 GearUp", 100, TutState.FirstGearUp),
        ("230 p2 GearUp", 230, TutState.SpinOut),
        ("310 p2 GearUp\n370 p2 GearUp", 400, TutState.GearDown), // fourth gear into corner 3 spins, never crashes
        ("460 p2 GearUp\n590 p2 GearUp\n640 p2 GearDown", 645, TutState.GearDownComplete),
        ("680 p2 GearUp", 680, TutState.BrakeLockStart),
        ("740 p2 GearDown\n745 p2 GearDown", 750, TutState.Collision),
        ("780 p2 GearUp", 910, TutState.Steer),
        ("940 p2 GearUp\n960 p2 Horizontal -1", 980, TutState.NoAccel),
        ("1170 p2 Horizontal 0", 1180, TutState.CornerLine),
        ("1300 p2 GearUp", 1300, TutState.CornerLine),
        (string.Empty, 1500, TutState.Complete),
    };

    [Fact]
    public void Tutorial_FromMenuItemThroughEveryStepAndBack()
    {
        var game = Play.Start(out var log);
        // Player 2 submits, starts, moves down four menu items and submits the Tutorial item.
        game.Play("10 p2 UISubmit\n20 p2 UIStart\n40 p2 -UIVertical\n50 p2 -UIVertical\n60 p2 -UIVertical\n70 p2 -UIVertical\n80 p2 UISubmit\n85 p2 GearUp");

        Assert.Equal("tutorial", SceneManager.GetActiveScene().name);
        Assert.Equal("hippodrome", MenuData.TutorialReturnScene);
        TutorialMain tutorial = TutorialMain.I;
        Car car = tutorial.tutorialCar;
        // The car that player 2 entered with is controller 2, and it stays stopped with gearing
        // and steering locked until the countdown ends.
        Assert.Equal(TutState.Countdown, tutorial.Tut);
        Assert.Equal(2, car.ControllerIndex);
        Assert.True(car.isStopped);
        Assert.True(InputController.I.Tutorial && InputController.I.DisableGearing && InputController.I.DisableSteering);

        foreach (var (input, until, step) in Steps)
        {
            game.Play(input);
            // The until value is an absolute frame, so only the remaining frames are waited.
            game.Wait(until - game.Frame);
            Assert.Equal(step, tutorial.Tut);
            // The prompt must be exactly one non-empty line.
            Assert.Matches("^[^\n]+$", tutorial.Prompt.text);
            Assert.Equal(step == TutState.Collision, tutorial.collisionCar.gameObject.activeSelf);
            // This relies on enum order: every state declared before Steer keeps steering
            // disabled.
            Assert.Equal(step < TutState.Steer, InputController.I.DisableSteering);
            if (step == TutState.GearDown)
            {
                Assert.True(car.hasSpun);
                Assert.Equal(0, RaceControl.I.NumCrashes);
            }
            else if (step == TutState.GearDownComplete)
            {
                Assert.True(car.isBraking);
            }
            else if (step == TutState.Collision)
            {
                Assert.True(car.isBrakingHard);
            }
            else if (step == TutState.Steer)
            {
                Assert.True(car.hasSpun);
            }
            else if (step == TutState.NoAccel)
            {
                Assert.True(car.controlMag < 0.5f && car.speedIsLocked);
            }
        }
        // At frame 1605 pad 2 is expected to be vibrating. By 1640 the game is back in the
        // hippodrome with every lock cleared, the title shown and the vibration stopped.
        game.Wait(1605 - game.Frame);
        Assert.True(ReInput.GetJoystick(2).Vibration > 0f);
        game.Wait(1640 - game.Frame);
        Assert.Equal("hippodrome", SceneManager.GetActiveScene().name);
        Assert.Equal(TutState.none, TutorialMain.I.Tut);
        Assert.False(InputController.I.Tutorial || InputController.I.DisableGearing || InputController.I.DisableSteering);
        Assert.True(MenuMain.I.GameTitle.gameObject.activeSelf);
        Assert.Equal(0f, ReInput.GetJoystick(2).Vibration);
        // The log collects the game's output, and the check fails on any exception text in it.
        Assert.DoesNotContain("Exception", log.ToString());

        // chosen from the Escape menu with a pad player joined: the keyboard plays it
        game = Play.Start(out log);
        // The Escape menu is opened and moved through with the keys, and the tutorial car is
        // expected on controller 4. A single Dodge from that player already reaches CarStart.
        game.Play("10 p0 UISubmit\n20 key Escape\n25 key DownArrow\n30 key DownArrow\n35 key DownArrow\n40 key DownArrow\n50 key Return\n60 p4 Dodge");
        Assert.Equal("tutorial", SceneManager.GetActiveScene().name);
        Assert.Equal(4, TutorialMain.I.tutorialCar.ControllerIndex);
        Assert.Equal(TutState.CarStart, TutorialMain.I.Tut);
        Assert.DoesNotContain("Exception", log.ToString());
    }
}
