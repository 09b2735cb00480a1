/*
 * An enum of tutorial steps, declared in order from Countdown to Complete, then none for outside
 * the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public enum TutState
{
    Countdown,
    CarStart,
    FirstGearUp,
    SpinOut,
    GearDown,
    GearDownComplete,
    BrakeLockStart,
    Collision,
    Steer,
    NoAccel,
    CornerLine,
    Complete,
    none
}
