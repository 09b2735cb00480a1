/*
 * Serializable references to the UI objects that make up one player's slot.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UIPlayerSlot
{

	public GameObject DisplayCar;
	public GameObject Smoke;
	public Text Arrows;
	public Image SteeringModeThumbstick;
	public RectTransform SteeringModeArrows;
	public Text DriverTeamNames;
}
