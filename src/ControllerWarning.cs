/*
 * Waits ten frames after Start, then shows the warning object only if Rewired reports no joystick.
 * The check runs once, so a gamepad plugged in later does not hide the warning.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ControllerWarning : MonoBehaviour {
    public GameObject warning;

	// Use this for initialization
	void Start () {
        StartCoroutine(ControllerCheck());
	}

    IEnumerator ControllerCheck() {
        for (int i = 0; i < 10; i++) {
            yield return null;
        }

        bool joystickPresent = ReInput.controllers.GetControllerCount(ControllerType.Joystick) > 0;
        warning.SetActive(!joystickPresent);
    }	
}
