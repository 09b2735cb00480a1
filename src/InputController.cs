/*
 * Reads per-player steering, gear-shift and dodge input through Rewired, and drives controller
 * rumble. While Tutorial is set, each read can be blocked by the Disable flags, falls back to
 * arrow and Shift keys, and reports gear shifts and dodges to TutorialMain. Rumble only reaches
 * the first joystick of a local player.
 */
using UnityEngine;
using Rewired;

public class InputController : MonoBehaviour
{
    private static InputController instance;

    /// <summary>
    /// Returns the instance that Awake recorded; the scene copy replaces any earlier value when it
    /// wakes.
    /// </summary>
    public static InputController I
    {
        get
        {
            if (instance == null)
            {
                instance = new InputController();
            }

            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    // used only for in car tutorial
    public bool Tutorial;
    /// <summary>
    /// These flags are only checked while Tutorial is true; DisableSteering zeroes both the
    /// horizontal and vertical axes.
    /// </summary>
    public bool DisableGearing;
    public bool DisableSteering;

    /// <summary>
    /// In tutorial mode a nonzero Rewired axis wins; otherwise Left Arrow gives -1 and Right Arrow
    /// gives 1, with Left checked first so holding both gives -1.
    /// </summary>
    public float GetHoriAxis(int playerNum)
    {
        if (Tutorial)
        {
            if (DisableSteering)
            {
                return 0;
            }

            if (ReInput.players.GetPlayer(playerNum).GetAxis("Horizontal") != 0)
            {
                return ReInput.players.GetPlayer(playerNum).GetAxis("Horizontal");
            }


            if (Input.GetKey(KeyCode.LeftArrow))
            {
                return -1;
            }

            if (Input.GetKey(KeyCode.RightArrow))
            {
                return 1;
            }
        }

        return ReInput.players.GetPlayer(playerNum).GetAxis("Horizontal");
           
    }

    /// <summary>
    /// DisableSteering also blocks this axis in tutorial mode; in every other case the Rewired
    /// "Vertical" value is returned.
    /// </summary>
    public float GetVertAxis(int playerNum)
    {
        if (Tutorial)
        {
            if (DisableSteering)
            {
                return 0;
            }


            if (ReInput.players.GetPlayer(playerNum).GetAxis("Vertical") != 0)
            {
                return ReInput.players.GetPlayer(playerNum).GetAxis("Vertical");
            }
        }
        return ReInput.players.GetPlayer(playerNum).GetAxis("Vertical");

    }

    /// <summary>
    /// GetButtonDown is true only on the frame the button is pressed, so TutorialMain hears each
    /// press once. Up Arrow is a tutorial-only fallback.
    /// </summary>
    public bool GearShiftUp(int playerNum, int netIndex, bool isNet)
    {
        if (Tutorial)
        {
            if (DisableGearing)
            {
                return false;
            }


            if (ReInput.players.GetPlayer(playerNum).GetButtonDown("GearUp"))
            {
                TutorialMain.I.CarGearedUp();
                return true;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                TutorialMain.I.CarGearedUp();
                return true;
            }
        }

        return ReInput.players.GetPlayer(playerNum).GetButtonDown("GearUp");
    }

    /// <summary>
    /// Mirrors GearShiftUp, using "GearDown", Down Arrow and CarGearedDown.
    /// </summary>
    public bool GearShiftDown(int playerNum, int netIndex, bool isNet)
    {
        if (Tutorial)
        {
            if (DisableGearing)
            {
                return false;
            }

            if (ReInput.players.GetPlayer(playerNum).GetButtonDown("GearDown"))
            {
                TutorialMain.I.CarGearedDown();
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                TutorialMain.I.CarGearedDown();
                return true;
            }
        }
        return ReInput.players.GetPlayer(playerNum).GetButtonDown("GearDown");
    }

    /// <summary>
    /// No Disable flag applies here; in tutorial mode the Dodge button or either Shift key is
    /// reported to TutorialMain as a honk.
    /// </summary>
    public bool Weave(int playerNum, int netIndex, bool isNet)
    {
        if (Tutorial)
        {
            if (ReInput.players.GetPlayer(playerNum).GetButtonDown("Dodge"))
            {
                TutorialMain.I.CarHonk();
                return true;
            }

            if (Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftShift))
            {
                TutorialMain.I.CarHonk();
                return true;                
            }
        }

        return ReInput.players.GetPlayer(playerNum).GetButtonDown("Dodge");
    }

    /// <summary>
    /// Network players, players without a vibrating first joystick, and settings with vibration off
    /// all get nothing.
    /// </summary>
    public void SetRumble(int playerIndex, RumblePurpose purpose, bool isNet)
    {
        if (isNet)
        {
            return;
        }            

        if (ReInput.players.GetPlayer(playerIndex).controllers.Joysticks.Count == 0
           || !ReInput.players.GetPlayer(playerIndex).controllers.Joysticks[0].supportsVibration)
        {
            return;
        }
        if (!SoundControl.I.VibrationAllowed)
        {
            return;
        }
        
           

        Joystick joy = ReInput.players.GetPlayer(playerIndex).controllers.Joysticks[0];
        // Stopping first makes the new pattern replace whatever is running.
        joy.StopVibration();

        // Arguments are motor levels followed by durations in seconds; for example, GearUp runs
        // both motors at full power for 0.15 s.
        if (purpose == RumblePurpose.GearUp)
        {
            joy.SetVibration(1, 1, 0.15f, 0.15f);
        }
        else if (purpose == RumblePurpose.HighRev)
        {
            // This form gives no duration, so the rumble continues until it is stopped or
            // replaced.
            joy.SetVibration(0.15f, 0.15f);
        }
        else if (purpose == RumblePurpose.Collision)
        {
            joy.SetVibration(1, 1, 0.25f, 0.25f);
        }
        else if (purpose == RumblePurpose.Crash)
        {
            joy.SetVibration(0.5f, 0.5f, 1.5f, 1.5f);
        }
        else if (purpose == RumblePurpose.HardBrake)
        {
            joy.SetVibration(0.3f, 0.3f, 1, 1);

        }
    }

    /// <summary>
    /// Unlike SetRumble, this skips the VibrationAllowed check, so rumble can still be stopped
    /// after vibration is turned off.
    /// </summary>
    public void StopRumble(int playerIndex, bool isNet)
    {

        if (isNet)
        {
            return;
        }

        if (ReInput.players.GetPlayer(playerIndex).controllers.Joysticks.Count == 0
            || !ReInput.players.GetPlayer(playerIndex).controllers.Joysticks[0].supportsVibration)
        {
            return;
        }

       


        ReInput.players.GetPlayer(playerIndex).controllers.Joysticks[0].StopVibration();

    }

    public void StopAllRumble()
    {
        // Covers player indices 0 through 3 as local players.
        for (int i = 0; i < 4; i++)
        {
            StopRumble(i, false);
        }
    }
}
