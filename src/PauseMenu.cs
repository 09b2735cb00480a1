/*
 * Holds the pause screen's UI references for race and season standings, with a static accessor.
 * Its button handlers forward continue, restart and menu requests to RaceControl, each passing
 * false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PauseMenu : MonoBehaviour {

	private static PauseMenu instance;

	public Canvas PauseCanvas;

    public RectTransform RaceTiming;
	public RectTransform SeasonTiming;

    public GameObject FirstPauseMenuObj;

	public Text PauseTitleCard;
	
	public Text PausePlayerAtTop;
	
	public List<Text> TimingTexts;
	
    public List<Image> TimingColors;
	
	public List<Text> RacePoints;
	
	public List<Text> RacePlaceMarker;
	
	public List<Text> SeasonTexts;
	
	public List<Image> SeasonColors;
	
	public List<Text> SeasonPoints;
	
	public List<Text> SeasonPlaceMarker;
	
	public Text RacesLeft;
	
	public Image LaurelWreath;

    public SelectedUI ItemContinue;
    public SelectedUI ItemRestart;

    public static PauseMenu I {
		get {
			// Awake stores the scene component here, so later calls return that object; a call
			// before any Awake creates one with new instead.
			if( instance == null ){ instance = new PauseMenu(); }
			return instance;
		}
	}

	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Each handler only delegates to RaceControl.
	/// </summary>
	public void Continue(){
        RaceControl.I.DoContinueButton(false);
	}
	
	public void Restart(){
        RaceControl.I.DoRestartButton(false);
	}
	
	public void Menu(){
        RaceControl.I.DoMenuButton(false);
	}
}
