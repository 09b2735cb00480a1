/*
 * An enum of race phases, from initializing through the finishes, pause and crash display.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public enum RaceState
{
    initializing,
    start,
    racing,
    firstCarFinish,
    allCarsFinished,
    paused,
    crashDisplay
}
