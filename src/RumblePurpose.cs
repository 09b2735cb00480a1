/*
 * An enum of the events a rumble can be requested for.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum RumblePurpose
{
    GearUp,
    HighRev,
    Collision,
    Crash,
    HardBrake
}
