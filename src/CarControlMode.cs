/*
 * An enum that chooses between controller and screen control of a car.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public enum CarControlMode
{
    controller,
    screen
}
