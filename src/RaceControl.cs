/*
 * Runs one race from the camera move off the menu to the results screen. CameraToRace loads cars
 * from the menu's player list and places them on the grid, then either starts the countdown itself
 * or waits for StartCountdown; DoCountdown and ShowGreenLights switch State to racing, after which
 * Update re-sorts positions every frame and pans the camera toward the cars. Finish-line crossings
 * and crash displays feed CheckFinishConditions, which ends the race once all but one car has
 * finished or crashed, records analytics and achievements, and after three seconds opens the pause
 * menu as a results screen with season points. State, previousRaceState, ReturnToCountdown and
 * pausedThisFrame are shared by the pause, countdown and menu-button paths, so pausing during the
 * countdown restarts it on unpause. The same object also runs the screen shake, crash spotlight,
 * weather blending and removal of networked cars, and exposes itself through the static instance
 * set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Collections;
using System.Linq;
using UnityEngine.Sprites;
using UnityEngine.Analytics;
using Rewired;

public class RaceControl : MonoBehaviour
{


    private static RaceControl instance;
    public static RaceControl I { get { if (instance == null) instance = new RaceControl(); return instance; } }

    public bool TrackIsCounterClockwise;

    /// <summary>
    /// Counts the cars actually racing; set by LoadPlayersAndColors and used to choose how many
    /// timing rows are shown and whether the timing panels appear at all (one racer hides them).
    /// </summary>
    private int NumRacers;
    /// <summary>
    /// Overwritten from BaseInfo.I.NumLaps in InitializeRaceUI and raised by ten for practice in
    /// StartRace, so the value 3 only matters before the first race is initialized.
    /// </summary>
    private int NumLaps = 3;
    public bool RaceOver;
    public bool IsPractice;

    /// <summary>
    /// True from the start of DoCountdown until ShowGreenLights; ShowPauseMenu copies it into
    /// ReturnToCountdown and stops the countdown coroutine while it is set.
    /// </summary>
    private bool IsCountingDown;

    /// <summary>
    /// Read by Unpause: when set, the countdown is started again from the beginning with
    /// immediateStart true, so the race then starts by itself.
    /// </summary>
    private bool ReturnToCountdown;


    /// <summary>
    /// Handle of the running DoCountdown so pausing, restarting and returning to the menu can stop
    /// it.
    /// </summary>
    private IEnumerator CountdownCoroutine;
    /// <summary>
    /// One-based lap of the leading car, recomputed in SortRacerPositions as the leader's
    /// LapsCompleted plus one; it exceeds NumLaps once the leader has completed every lap.
    /// </summary>
    private int CurrentLap = 1;
    /// <summary>
    /// Update runs pause handling only when this is not initializing, and sorts positions and pans
    /// the camera only while it is racing.
    /// </summary>
    public RaceState State = RaceState.initializing;
    /// <summary>
    /// Set when the leader crosses the line with CurrentLap beyond NumLaps; from then on every car
    /// that crosses is finished.
    /// </summary>
    public bool FirstCarFinish;
    /// <summary>
    /// Latches the end of the race so CheckFinishConditions reports it once; cleared by restart,
    /// the menu button and continue.
    /// </summary>
    public bool AllCarsFinish;
    /// <summary>
    /// Racing cars in current race order once SortRacerPositions has run; index 0 is the leader.
    /// </summary>
    public List<Car> ListCars = new List<Car>();

    /// <summary>
    /// Spline positions of the grid slots; SetGrid takes them from the last entry downward, so it
    /// needs at least as many entries as there are cars.
    /// </summary>
    public List<float> GridPositionsOnSpline = new List<float>();
    /// <summary>
    /// Lateral fractions between the inner (0) and outer (1) track edge, one per car index; cars
    /// alternate sides, e.g. index 0 sits at 0.2 and index 1 at 0.8.
    /// </summary>
    private List<float> GridStaggerSpots = new List<float> { 0.2f, 0.8f, 0.3f, 0.7f };

    /// <summary>
    /// Weather holds the weather chosen by UpdateWeather and is checked in StartRace for the rain
    /// achievement; Rain is enabled only when Weather is neither clear nor lightRain.
    /// </summary>
    [Header("Weather")]
    public WeatherState Weather;
    public GameObject Rain;

    /// <summary>
    /// Normalized horizontal offset of the cars on screen, scaled by BaseInfo.I.CameraShift; see
    /// DoCameraShift.
    /// </summary>
    private float averageXPosCars;

    /// <summary>
    /// Rig position captured in Start; the camera pan is computed relative to it rather than to the
    /// current position.
    /// </summary>
    private Vector3 startPos;

    void Awake()
    {
        // The disconnect handler is attached to a static Rewired event, so it outlives this
        // object, which OnControllerDisconnect guards against.
        instance = this;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnect;
    }

	// Use this for initialization
	void Start ()
    {
        // Race UI and pause menu begin hidden; InitializeRaceUI and ShowPauseMenu enable them.
        RaceCanvas.enabled = false;
        PauseMenu.I.PauseCanvas.enabled = false;


        UpdateLapCounter();

        eventSys = UnityEngine.EventSystems.EventSystem.current;

        CrashMask.enabled = false;


        // New events are assigned here, so any listener added to these fields before Start is
        // dropped with the old instances.
        PauseCarsEvent = new UnityEvent();
        UnpauseCarsEvent = new UnityEvent();

        startPos = transform.position;

        // NO_CRASHING is a debug toggle that is forced off whenever the game is actually playing.
        if (Application.isPlaying)
        {
            NO_CRASHING = false;
        }

        // The menu camera's starting pose is stored so CameraToRace can move away from it and
        // CameraToMenu can return to exactly it.
        storedMenuCamPosition = MenuCamera.transform.position;
        storedMenuCamRotation = MenuCamera.transform.rotation;
        storedMenuCamOrthoSize = MenuCamera.orthographicSize;

        StartCoroutine(DelayedStart());

	}

    [Header("UI")]
    public Canvas RaceCanvas;
    public UnityEngine.UI.Text LapCounter;
    public Image finalLapWarning;
    public UnityEngine.UI.Text TitleCard;
    public List<GameObject> CountdownObjects = new List<GameObject>();
    public List<GameObject> CountdownBGObjects = new List<GameObject>();
    public RectTransform WhiteFlash;

    /// <summary>
    /// previousRaceState holds the state that ShowPauseMenu replaced with paused, so Unpause can
    /// restore it.
    /// </summary>
    [Header("Pausing")]
    private RaceState previousRaceState;
    private bool pausedThisFrame;
    /// <summary>
    /// pausedThisFrame marks a frame in which the menu opened or closed; Update copies it into
    /// pausedLastFrame and clears it at the end of every frame, so one press cannot both pause and
    /// unpause.
    /// </summary>
    public bool pausedLastFrame;
    private int playerThatPaused;


    /// <summary>
    /// Yields a single frame and then ends without further work.
    /// </summary>
    public IEnumerator DelayedStart()
    {
        yield return null;
    }

    [Header("Menu Relations")]
    public Camera MenuCamera;
    public Camera RaceCamera;
    /// <summary>
    /// Shapes both camera transitions; it is sampled with elapsed time divided by the duration, so
    /// its useful domain is 0 to 1.
    /// </summary>
    public AnimationCurve MenuCameraTransitionCurve;
    public float MenuCameraTransitionDuration = 2f;
    private Vector3 storedMenuCamPosition;
    private Quaternion storedMenuCamRotation;
    private float storedMenuCamOrthoSize;

    // Update is called once per frame
    void Update ()
    {
        // Editor-only shortcut: the S key triggers a screen shake.
        if (Application.isEditor)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.S))
            {
                ScreenShakeCrash();
            }
        }
        if (State != RaceState.initializing)
        {
            DoPauseMenu();
            eventSys = UnityEngine.EventSystems.EventSystem.current;
        }


        // Nothing is done in the start state; while racing the field is re-sorted every frame,
        // which also keeps the lap counter current, and the camera is panned.
        if (State == RaceState.start)
        {
        }
        else if (State == RaceState.racing)
        {
            SortRacerPositions();

            DoCameraShift();
        }


        // Pause bookkeeping is reset only after all input for the frame has been handled.
        pausedLastFrame = pausedThisFrame;
        pausedThisFrame = false;
        steamOverlay = false;
	}


    /// <summary>
    /// Pans the rig sideways toward where the cars are on screen. Each car's screen x is averaged,
    /// divided by Screen.width to give 0 to 1 across the view, centered by subtracting 0.5 and
    /// scaled by CameraShift: on a 1920-wide screen with cars at x 960 and 1440, the average 1200
    /// becomes 0.625, then 0.125 times CameraShift to the right of startPos.
    /// </summary>
    private void DoCameraShift()
    {
        if (Application.isEditor)
        {
            if (DEBUG_FREEZERACECAMERA)
            {
                return;
            }

        }

        // Skipped while shaking so the shake's offsets are not pulled back every frame.
        if (isScreenShaking)
        {
            return;
        }

        averageXPosCars = 0;
        foreach (Car car in ListCars)
        {
            averageXPosCars += Camera.main.WorldToScreenPoint(car.transform.position).x;
        }
        averageXPosCars /= ListCars.Count;
        averageXPosCars /= Screen.width;
        averageXPosCars -= 0.5f;
        averageXPosCars *= BaseInfo.I.CameraShift;
        Vector3 desiredPos = startPos + transform.right * averageXPosCars;
        // Lerping by 2 * deltaTime closes that fraction of the remaining gap each frame, giving a
        // smoothed follow rather than a jump.
        transform.position = Vector3.Lerp(transform.position, desiredPos, 2 * Time.deltaTime);
    }


    /// <summary>
    /// Builds ListCars from the scene's Car objects. With players configured in the menu, each car
    /// whose PlayerNumber equals a list index plus one takes that player's control mode, team
    /// color, controller and race-car model if the player is active, or is hidden if not. Without a
    /// menu list, the first joystickCount player numbers race and the rest are deactivated. Race
    /// statistics are cleared and a new season begins when no season races remain.
    /// </summary>
    private void LoadPlayersAndColors()
    {
        // A race count of 0 means the previous season finished, so a new one is set up before
        // players are registered.
        if (BaseInfo.I.CurrentSeasonRaceCount == 0)
        {
            BaseInfo.I.ResetSeason();
        }

        // Rebuilt here so DoPauseMenu only listens to controllers of cars that race.
        listControllersUsed = new List<int>();
        NumSpins = 0;
        NumCollisions = 0;
        NumCrashes = 0;
        if (MenuData.ListPlayers.Count > 0)
        {
            int i = 0;
            NumRacers = 0;
            foreach (Car c in FindObjectsOfType<Car>())
            {
                c.gameObject.SetActive(true);
                // Cars already initialized are not set up or added again.
                if (c.isInitialized)
                {
                    continue;
                }

                c.Initialize();

                for (i = 0; i < MenuData.ListPlayers.Count; i++)
                {
                    if (c.PlayerNumber == i + 1)
                    {
                        if (MenuData.ListPlayers[i].Active == true)
                        {
                            c.controlMode = MenuData.ListPlayers[i].ControlMode;
                            c.PlayerColor = MenuData.ListPlayers[i].Team.Color;
                            c.StartedLast = false;

                            // The team's race-car prefab replaces the placeholder model, taking
                            // its place at the car's origin with its rotation.
                            GameObject g = (GameObject)Instantiate(MenuData.ListPlayers[i].Team.raceCar);
                            g.transform.parent = c.transform;
                            g.transform.localPosition = Vector3.zero;
                            g.transform.rotation = c.CarModel.transform.rotation;
                            Destroy(c.CarModel);
                            c.CarModel = g;

                            c.ControllerIndex = MenuData.ListPlayers[i].rewiredIndex;
                            listControllersUsed.Add(c.ControllerIndex);
                            c.splineRenderer.IsHidden = false;
                            c.UpdateColors();
                            InitializeCarToRace(c);
                            NumRacers++;


                            //season
                            if (BaseInfo.I.ListSeasonPlayers.Where(x => x.PlayerNumber == i).Count() == 0)
                            {
                                // Season entries use the zero-based player index i, matching
                                // PlayerNumber - 1 elsewhere; a player already in the season keeps
                                // their entry and points.
                                BaseInfo.I.ListSeasonPlayers.Add(new PlayerSeason(i, c.PlayerColor));
                            }

                            //net override
                            if (MenuData.ListPlayers[i].NetIndex >= 0)
                            {
                                // A non-negative NetIndex from the menu overrides the car's own.
                                c.NetIndex = MenuData.ListPlayers[i].NetIndex;
                            }


                        }
                        else
                        {
                            // Inactive players' cars stay in the scene but hidden, and are not
                            // added to ListCars.
                            c.HideCar();
                            c.splineRenderer.IsHidden = true;
                        }
                    }
                }

            }
        }
        else
        {

            // One racer per connected joystick: with two joysticks, cars with PlayerNumber 1 and 2
            // race and the rest are deactivated.
            NumRacers = ReInput.controllers.joystickCount;
            int i = 0;
            foreach (Car c in FindObjectsOfType<Car>())
            {
                c.gameObject.SetActive(true);
                c.ActivateCar();
                c.Initialize();
                // controlMag is set to the order in which FindObjectsOfType returned the car.
                c.controlMag = i;
                i++;
                if (c.PlayerNumber <= NumRacers)
                {
                    InitializeCarToRace(c);
                    c.UpdateColors();
                }
                else
                {
                    c.DeactivateCar();
                }
            }
        }
    }

    private void InitializeCarToRace(Car car)
    {
        ListCars.Add(car);
        car.GenerateGearMarkers();
    }

    private void InitializeRaceUI()
    {
        // The race and season timing panels are hidden when a single car races.
        if (NumRacers == 1)
        {
            PauseMenu.I.RaceTiming.gameObject.SetActive(false);
            PauseMenu.I.SeasonTiming.gameObject.SetActive(false);
        }
        else
        {
            PauseMenu.I.RaceTiming.gameObject.SetActive(true);
            PauseMenu.I.SeasonTiming.gameObject.SetActive(true);
        }
        // NumLaps is read from settings here, before StartRace, which may raise it for practice.
        NumLaps = BaseInfo.I.NumLaps;
        RaceCanvas.enabled = true;
        CurrentLap = 1;
        InitializeTimingDisplay();
        SortTimingBoard();
    }

    /// <summary>
    /// Hides all four rows of both boards, then enables the first NumRacers rows; RacePoints stay
    /// hidden until UpdateSeasonPoints fills them. The loops index four rows, so the boards must
    /// provide at least four.
    /// </summary>
    private void InitializeTimingDisplay()
    {
        for (int i = 0; i < 4; i++)
        {
            PauseMenu.I.TimingTexts[i].enabled = false;
            PauseMenu.I.TimingColors[i].enabled = false;
            PauseMenu.I.RacePoints[i].enabled = false;

            PauseMenu.I.SeasonTexts[i].enabled = false;
            PauseMenu.I.SeasonColors[i].enabled = false;
            PauseMenu.I.SeasonPoints[i].enabled = false;

            PauseMenu.I.RacePlaceMarker[i].enabled = false;
            PauseMenu.I.SeasonPlaceMarker[i].enabled = false;
        }

        for (int i = 0; i < NumRacers; i++)
        {
            PauseMenu.I.TimingTexts[i].enabled = true;
            PauseMenu.I.TimingColors[i].enabled = true;
            PauseMenu.I.SeasonPoints[i].enabled = true;
            PauseMenu.I.SeasonColors[i].enabled = true;

            PauseMenu.I.RacePlaceMarker[i].enabled = true;
            PauseMenu.I.SeasonPlaceMarker[i].enabled = true;

            PauseMenu.I.SeasonTexts[i].enabled = true;
        }
    }

    /// <summary>
    /// Places each car on a grid slot and shifts its path sideways into a lane. Online, cars are
    /// ordered by NetIndex; offline, ListCars itself is shuffled, so listRandomized is the same
    /// list. Cars are processed from the last index down, taking grid slots from the last slot
    /// down.
    /// </summary>
    private void SetGrid()
    {
        List<Car> listRandomized = new List<Car>();

        if (NetMain.I.IsOnline)
        {
            listRandomized = ListCars.OrderBy(x => x.NetIndex).ToList();
        }
        else
        {
            MathN.Shuffle(ListCars);
            listRandomized = ListCars;
        }

        bool highLow = true;
        // Simplifies to GridPositionsOnSpline.Count - 1: with six slots and four cars, car 3 gets
        // slot 5, car 2 slot 4, car 1 slot 3 and car 0 slot 2.
        int gridPos = listRandomized.Count + (GridPositionsOnSpline.Count - listRandomized.Count) - 1;
        for (int i = listRandomized.Count - 1; i >= 0; i--)
        {
            listRandomized[i].gameObject.SetActive(true);
            listRandomized[i].walker.Position = GridPositionsOnSpline[gridPos];
            listRandomized[i].walker.Spline.Refresh();
            gridPos--; 

            // The two anchors around the car are moved to the same fraction across the track,
            // taken from the inner and outer extents at those anchors, keeping their heights; for
            // index 1 both points sit 0.8 of the way from inner to outer, so the car starts in
            // that lane.
            int anchor = listRandomized[i].walker.Anchor;
            float prevY = listRandomized[i].walker.Spline.GetAnchor(anchor).y;
            float nextY = listRandomized[i].walker.Spline.GetAnchor(anchor + 1).y;
            Vector3 innerLerp = Vector3.Lerp(TrackExtents.I.innerExtents[anchor].position, TrackExtents.I.outerExtents[anchor].position, GridStaggerSpots[i]);
            Vector3 outerLerp = Vector3.Lerp(TrackExtents.I.innerExtents[anchor + 1].position, TrackExtents.I.outerExtents[anchor + 1].position, GridStaggerSpots[i]);
            listRandomized[i].walker.Spline.SetAnchor(anchor, new Vector3(innerLerp.x, prevY, innerLerp.z));
            listRandomized[i].walker.Spline.SetAnchor(anchor + 1, new Vector3(outerLerp.x, nextY, outerLerp.z));
            listRandomized[i].controlMag = GridStaggerSpots[i];
            listRandomized[i].LapsCompleted = 0;
            highLow = !highLow;
            listRandomized[i].RefreshLineRendererT();
            // Networked cars do not show gear markers.
            if (listRandomized[i].NetCar)
            {
                listRandomized[i].HideGearMarkers();
            }
        }

        // With four cars, the car at index 3, which offline received the highest grid slot, is
        // flagged for the StartedLast achievement checked in CheckFinishConditions.
        if (ListCars.Count == 4)
        {
            ListCars[3].StartedLast = true;
        }
    }

    /// <summary>
    /// Puts the race into the start state and begins the countdown; with immediateStart the
    /// countdown ends in the green lights, otherwise HideCountdownAndStart must be called.
    /// </summary>
    private void StartRace(bool immediateStart)
    {
        EventSystem.current.SetSelectedGameObject(null);

        RaceOver = false;
        State = RaceState.start;
        SoundControl.I.StartIntro();
        CountdownCoroutine = DoCountdown(immediateStart);
        StartCoroutine(CountdownCoroutine);



        SoundControl.I.ResetMenuVolume();


        if (Weather == WeatherState.heavyRain || Weather == WeatherState.lightRain)
        {
            SteamAchievementMain.I.RacedInRain();
        }


        // One car means practice: no lap counter and ten laps over the setting, so a 3-lap setting
        // gives 13.
        if (ListCars.Count == 1)
        {
            IsPractice = true;
            TitleCard.text = "PRACTICE";
            LapCounter.enabled = false;
            NumLaps = BaseInfo.I.NumLaps + 10;
        }
        else
        {
            IsPractice = false;
            TitleCard.text = "RACE";
            LapCounter.enabled = true;
        }
        CurrentLap = 1;
        UpdateLapCounter();


    }

    /// <summary>
    /// Shows the current season standings, turns all lights red and off, then after 0.75 s lights
    /// them one at a time for 0.75 s each, the third staying on for a further second. Each wait
    /// accumulates Time.deltaTime frame by frame, so it overruns by at most one frame.
    /// </summary>
    private IEnumerator DoCountdown(bool immediateStart)
    {
        DisplaySeasonPointsQuick();
        IsCountingDown = true;
        for (int i = 0; i < CountdownObjects.Count; i++)
        {
            CountdownObjects[i].GetComponent<Image>().color = BaseInfo.I.CountdownRed;
            CountdownObjects[i].SetActive(false);
        }

        for (int i = 0; i < CountdownBGObjects.Count; i++)
        {
            CountdownBGObjects[i].SetActive(true);
        }

        TitleCard.enabled = true;


        float interval = 0.75f;
        float timer = 0;
        while (timer < interval)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        CountdownObjects[0].SetActive(true);
        timer = 0;
        while (timer < interval)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        CountdownObjects[0].SetActive(false);

        CountdownObjects[1].SetActive(true);
        timer = 0;
        while (timer < interval)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        CountdownObjects[1].SetActive(false);

        CountdownObjects[2].SetActive(true);
        timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        // Track and play-time achievements are counted once the countdown completes, whether or
        // not it starts the race.
        SteamAchievementMain.I.AddTrackRaced(SceneManager.GetActiveScene().name);
        SteamAchievementMain.I.AddHourPlayed();

        // Without immediateStart the third red light stays on until HideCountdownAndStart is
        // called.
        if (immediateStart)
        {
            HideCountdownAndStart();
        }
    }

    public void HideCountdownAndStart()
    {
        StartCoroutine(ShowGreenLights());

    }

    /// <summary>
    /// State switches to racing the moment all lights turn green; the lights, title and backgrounds
    /// are cleared one second later.
    /// </summary>
    private IEnumerator ShowGreenLights()
    {
        MenuMain.I.UnreadyAllCars();
        for (int i = 0; i < CountdownObjects.Count; i++)
        {
            CountdownObjects[i].SetActive(true);
            CountdownObjects[i].GetComponent<Image>().color = BaseInfo.I.CountdownGreen;
        }
        State = RaceState.racing;
        IsCountingDown = false;
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        for (int i = 0; i < CountdownObjects.Count; i++)
        {
            CountdownObjects[i].SetActive(false);
        }
        TitleCard.enabled = false;
        for (int i = 0; i < CountdownBGObjects.Count; i++)
        {
            CountdownBGObjects[i].SetActive(false);
        }
    }

    /// <summary>
    /// Labels the first ListCars.Count timing rows in current ListCars order.
    /// </summary>
    private void SortTimingBoard()
    {
        for (int i = 0; i < ListCars.Count; i++)
        {
            PauseMenu.I.TimingTexts[i].text = "Pl. " + ListCars[i].PlayerNumber;
            PauseMenu.I.TimingColors[i].color = ListCars[i].PlayerColor;
        }
    }

    /// <summary>
    /// Orders cars that have not crashed first, then by laps completed and, within a lap, by
    /// distance along the spline, both descending. Needs at least one car, since the leader's laps
    /// set CurrentLap.
    /// </summary>
    public void SortRacerPositions()
    {
        ListCars = ListCars.OrderBy(l => l.HasCrashed).ThenByDescending(l => l.LapsCompleted).ThenByDescending(l => l.walker.Position).ToList();
        CurrentLap = ListCars[0].LapsCompleted + 1;
        UpdateLapCounter();
    }

    /// <summary>
    /// After 0.2 s, stretches the white flash vertically from 1 to 20 times over 0.6 s, then hides
    /// it and restores its scale for the next use.
    /// </summary>
    private IEnumerator FinishEffect()
    {
        float duration = 0.6f;
        float timer = 0;
        while(timer <= 0.2f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        timer = 0;
        while (timer <= duration)
        {
            timer += Time.deltaTime;
            WhiteFlash.localScale = new Vector3(1, Mathf.Lerp(1, 20, timer / duration), 1);
            yield return null;
        }
        WhiteFlash.gameObject.SetActive(false);
        WhiteFlash.localScale = Vector3.one;
    }


    /// <summary>
    /// Re-sorts first so ListCars[0] reflects this crossing. Lap achievements count only the
    /// leader's crossings, with practice counted separately. With NumLaps 3, the leader crossing
    /// after its third lap has CurrentLap 4 and sets FirstCarFinish, after which this car and every
    /// later crosser is finished and the end condition is checked.
    /// </summary>
    public void CarPassedFinishLine(Car car)
    {
        SortRacerPositions();
        if (ListCars[0] == car)
        {
            if (ListCars.Count == 1)
            {
                SteamAchievementMain.I.AddPracticeLap();
            }
            else
            {
                SteamAchievementMain.I.AddLapRaced();
            }

            if (CurrentLap > NumLaps)
            {
                FirstCarFinish = true;
            }
        }

        if (FirstCarFinish)
        {
            car.Finish();
            CheckFinishConditions();
        }
    }

    /// <summary>
    /// Waits three seconds after the race ends before the results are shown.
    /// </summary>
    private IEnumerator WaitForPause()
    {
        float timer = 0f;
        while (timer < 3f)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        ShowPauseMenu(true);
        StartCoroutine(DisplaySeasonPoints());

    }

    /// <summary>
    /// Shows current/total below the last lap; from the last lap on it shows total/total with the
    /// final-lap warning, so with 3 laps, lap 2 shows 2/3 while lap 3 and beyond show 3/3.
    /// </summary>
    private void UpdateLapCounter()
    {
        if (CurrentLap < NumLaps)
        {
            LapCounter.text = string.Format("{0}/{1}", CurrentLap, NumLaps);
            finalLapWarning.enabled = false;
        }
        else
        {
            LapCounter.text = string.Format("{0}/{0}", NumLaps);
            finalLapWarning.enabled = true;
        }
    }

    /// <summary>
    /// Adds race points to each season entry by finishing position (ListCars index plus one) and
    /// shows them per row; single-car races score nothing and do not use up a season race.
    /// </summary>
    private void UpdateSeasonPoints()
    {
        if (ListCars.Count <= 1)
        {
            return;
        }

        for (int i = 0; i < ListCars.Count; i++)
        {
            foreach (PlayerSeason ps in BaseInfo.I.ListSeasonPlayers)
            {
                if (ListCars[i].PlayerNumber - 1 == ps.PlayerNumber)
                {
                    int newPoints = BaseInfo.I.CalculateSeasonPoints(ListCars.Count, i + 1);
                    ps.PlayerPoints += newPoints;
                    PauseMenu.I.RacePoints[i].text = newPoints.ToString();
                    PauseMenu.I.RacePoints[i].enabled = true;
                }
            }
        }
        // Sort applies PlayerSeason's own comparison and Reverse flips it, so the standings end up
        // in the reverse of that order.
        BaseInfo.I.ListSeasonPlayers.Sort();
        BaseInfo.I.ListSeasonPlayers.Reverse();
        // One season race is used up per scored race, and the remaining count is shown.
        BaseInfo.I.CurrentSeasonRaceCount--;
        PauseMenu.I.RacesLeft.text = BaseInfo.I.CurrentSeasonRaceCount.ToString() + " Races Left";

        //tiebreakers
        if (BaseInfo.I.CurrentSeasonRaceCount == 0 && BaseInfo.I.ListSeasonPlayers[0].PlayerPoints == BaseInfo.I.ListSeasonPlayers[1].PlayerPoints)
        {
            // On the final race a tie at the top is broken by giving this race's winner one extra
            // point, then standings are reordered by points; if the winner is one of two players
            // tied on 40, they end on 41.
            foreach (PlayerSeason ps in BaseInfo.I.ListSeasonPlayers)
            {
                if (ps.PlayerNumber == ListCars[0].PlayerNumber - 1)
                {
                    ps.PlayerPoints += 1;
                }
            }
            BaseInfo.I.ListSeasonPlayers = BaseInfo.I.ListSeasonPlayers.OrderByDescending(x => x.PlayerPoints).ToList();
        }


        //clear
        for (int i = 0; i < PauseMenu.I.SeasonColors.Count; i++)
        {
            // Season rows are blanked so DisplaySeasonPoints can reveal the new standings row by
            // row.
            PauseMenu.I.SeasonColors[i].color = Color.gray;
            PauseMenu.I.SeasonTexts[i].text = string.Empty;
            PauseMenu.I.SeasonPoints[i].text = string.Empty;
        }
    }

    /// <summary>
    /// Sorting leaves the season list in descending points; the rows themselves are filled in
    /// ListCars order, each with that car's season color, label and points.
    /// </summary>
    private void DisplaySeasonPointsQuick()
    {
        //sort first
        BaseInfo.I.ListSeasonPlayers = BaseInfo.I.ListSeasonPlayers.OrderByDescending(x => x.PlayerPoints).ToList();

        for (int i = 0; i < ListCars.Count; i++)
        {
            foreach (PlayerSeason ps in BaseInfo.I.ListSeasonPlayers)
            {
                if (ListCars[i].PlayerNumber - 1 == ps.PlayerNumber)
                {
                    PauseMenu.I.SeasonColors[i].color = ps.PlayerColor;
                    PauseMenu.I.SeasonTexts[i].text = "Pl. " + ListCars[i].PlayerNumber.ToString();
                    PauseMenu.I.SeasonPoints[i].text = ps.PlayerPoints.ToString();
                    PauseMenu.I.SeasonTexts[i].enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Reveals one standings row every 0.66 s in season order; the laurel wreath is shown once no
    /// races remain in the season.
    /// </summary>
    private IEnumerator DisplaySeasonPoints()
    {
        float timer = 0f;
        float holdDuration = 0.66f;
        for (int i = 0; i < BaseInfo.I.ListSeasonPlayers.Count; i++)
        {
            timer = 0;
            while (timer < holdDuration)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            PauseMenu.I.LaurelWreath.enabled = (BaseInfo.I.CurrentSeasonRaceCount == 0);
            PauseMenu.I.SeasonColors[i].color = BaseInfo.I.ListSeasonPlayers[i].PlayerColor;
            PauseMenu.I.SeasonTexts[i].text = "Pl. " + (BaseInfo.I.ListSeasonPlayers[i].PlayerNumber + 1).ToString();
            PauseMenu.I.SeasonPoints[i].text = BaseInfo.I.ListSeasonPlayers[i].PlayerPoints.ToString();
            PauseMenu.I.SeasonTexts[i].enabled = true;
        }
    }

    /// <summary>
    /// The race ends when all but one car have finished or crashed: with four cars, two crashes and
    /// one finisher give 3 &gt;= 3. With one car the threshold is 0, so any call ends it.
    /// AllCarsFinish makes the reporting run once per race.
    /// </summary>
    public void CheckFinishConditions()
    {
        int crashed = ListCars.Count(c => c.HasCrashed);
        int finished = ListCars.Count(x => x.FinishedRace);

        bool allFinished = crashed + finished >= ListCars.Count - 1;
        if (allFinished && !AllCarsFinish)
        {
            // Analytics event carrying the track, time since level load, player count and crash
            // and collision tallies.
            string evtName = "race finish";
            var eventDictionary = new Dictionary<string, object>()
            {
                {"track", MenuData.LoadedScene },
                {"time", Time.timeSinceLevelLoad },
                { "players",  ListCars.Count},
                { "crashes", NumCrashes },
                { "collisions", NumCollisions },
            };
            Analytics.CustomEvent(evtName, eventDictionary);


            AllCarsFinish = true;


            SteamAchievementMain.I.AddRaceCompleted();

            StartCoroutine(WaitForPause());


            // Four-player achievements, including NoMistakes when no collisions or spins were
            // counted and StartedLast when the leader is the car flagged by SetGrid.
            if (ListCars.Count == 4)
            {
                SteamAchievementMain.I.AddOfflineFourPlayer();
                SteamAchievementMain.I.NoCrash();

                if (NumCollisions == 0 && NumSpins == 0)
                {
                    SteamAchievementMain.I.NoMistakes();
                }

                if (ListCars[0].StartedLast)
                {
                    SteamAchievementMain.I.StartedLast();
                }
            }


        }
    }

    #region crashing
    /// <summary>
    /// CrashingCar is the car currently frozen for the crash spotlight and CrashCoroutine its
    /// countdown; DoCrashDisplay keeps at most one such car.
    /// </summary>
    [Header("Crashing")]
    public UnityEngine.UI.Image CrashMask;
    public Car CrashingCar;
    public IEnumerator CrashCoroutine;
    private float crashDisplayTimer;

    [Header("DEBUG")]
    public bool NO_CRASHING;
    #endregion

    public UnityEvent PauseCarsEvent;
    public UnityEvent UnpauseCarsEvent;

    public Vector3 Dump = new Vector3(0, -1000, 0);

    /// <summary>
    /// Race statistics, reset when players load and on restart, and reported by analytics and
    /// achievement checks.
    /// </summary>
    public int NumCrashes;
    public int NumCollisions;
    public int NumSpins;

    #region screenshaking

    /// <summary>
    /// Ignored while a shake is already running, so shakes never stack.
    /// </summary>
    public void ScreenShakeCrash()
    {
        if (isScreenShaking)
        {
            return;
        }

        StartCoroutine(DoScreenShake(0.5f));
    }

    private EventSystem eventSys;

    public bool DEBUG_FREEZERACECAMERA;
    private bool isScreenShaking;

    private bool steamOverlay;

    /// <summary>
    /// Each frame moves the rig along a direction that turns once around the circle over the
    /// duration, by a Perlin-noise magnitude mapped to -1..1; the offsets are added to the current
    /// position. The noise sample point starts at a random value between 2 and 10 and grows by the
    /// elapsed time each frame.
    /// </summary>
    private IEnumerator DoScreenShake(float duration)
    {
        isScreenShaking = true;
        float start = UnityEngine.Random.Range(2f, 10f);
        float mag = 0;
        var orgPos = transform.position;
        float multiplier = 3;
        float timer = 0;
        while (timer < duration)
        {
            mag = MathN.Map(Mathf.PerlinNoise(start * multiplier, start * multiplier), 0, 1, -1, 1);
            Vector2 dir = MathN.RadianToVector2(Mathf.Lerp(0, 2 * Mathf.PI, timer / duration));
            Vector3 newPos = new Vector3(dir.x, dir.y, 0) * mag;
            transform.position += newPos;

            start += timer;
            timer += Time.deltaTime;
            yield return null;
        }

        // Releases DoCameraShift, which then pulls the rig back toward its target.
        isScreenShaking = false;
    }
    #endregion


    #region crash
    /// <summary>
    /// Freezes the crashing car and spotlights it with the crash mask. If another car is still
    /// shown, it is released at once (unpaused and sent into its slide) and its countdown stopped,
    /// so the newer crash takes over.
    /// </summary>
    public void DoCrashDisplay(Car focus)
    {
        if (CrashingCar)
        {
            CrashingCar.UnPauseCar();
            StartCoroutine(CrashingCar.CrashSlide());
            StopCoroutine(CrashCoroutine);
        }

        focus.PauseCar();
        CrashingCar = focus;
        CrashCoroutine = CrashCountdown();
        StartCoroutine(CrashCoroutine);

        // The mask starts at five times size, centered on the car's viewport position through its
        // anchors, and CrashCountdown shrinks it.
        CrashMask.transform.localScale = new Vector3(5, 5, 5);
        CrashMask.enabled = true;
        crashDisplayTimer = 0f;

        Vector3 pos = focus.transform.position;
        Vector2 onScreen = (Vector2)Camera.main.WorldToViewportPoint(pos);
        CrashMask.rectTransform.anchorMin = onScreen;
        CrashMask.rectTransform.anchorMax = onScreen;


    }

    /// <summary>
    /// Over 0.33 s the mask eases toward normal scale; the lerp starts from the current scale each
    /// frame, so it closes fastest at first. Then the end condition is rechecked, counting this
    /// crash, and the car is released into its slide.
    /// </summary>
    private IEnumerator CrashCountdown()
    {
        float timer = 0f;
        float duration = 0.33f;
        while (timer < duration)
        {
            CrashMask.rectTransform.localScale = Vector3.Lerp(CrashMask.rectTransform.localScale, Vector3.one, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }

        CrashMask.enabled = false;
        CheckFinishConditions();

        CrashingCar.UnPauseCar();
        StartCoroutine(CrashingCar.CrashSlide());
        CrashingCar = null;
    }

    #endregion



    #region camera transitions

    /// <summary>
    /// With immediateStart, the race UI is also initialized and the race started when the camera
    /// arrives.
    /// </summary>
    public void SetCameraToRace(float duration, float postMovementDelay, bool immediateStart)
    {
        StartCoroutine(CameraToRace(duration, postMovementDelay, immediateStart));
    }

    public void SetCameraToMenu()
    {
        StartCoroutine(CameraToMenu(MenuCameraTransitionDuration));
    }

    /// <summary>
    /// Enables the menu camera and waits a frame before loading players and placing the grid, then
    /// moves the menu camera from its stored pose to the race camera's pose along the transition
    /// curve and holds for postMovementDelay before disabling it.
    /// </summary>
    private IEnumerator CameraToRace(float duration, float postMovementDelay, bool immediateStart)
    {
        MenuCamera.enabled = true;
        yield return null;
        LoadPlayersAndColors();
        SetGrid();

        SoundControl.I.FadeMenu(2f);


        //move
        float lerp = 0;
        while (lerp <= duration)
        {
            lerp += Time.deltaTime;
            float adjust = MenuCameraTransitionCurve.Evaluate(lerp / duration);
            MenuCamera.transform.position = Vector3.Lerp(storedMenuCamPosition, RaceCamera.transform.position, adjust);
            MenuCamera.orthographicSize = Mathf.Lerp(storedMenuCamOrthoSize, RaceCamera.orthographicSize, adjust);
            MenuCamera.transform.rotation = Quaternion.Lerp(storedMenuCamRotation, RaceCamera.transform.rotation, adjust);

            yield return null;
        }

        float delay = 0f;
        while (delay <= postMovementDelay)
        {
            delay += Time.deltaTime;
            yield return null;
        }

        MenuCamera.enabled = false;

        // The online host re-rolls weather for every race except the first one launched from the
        // menu.
        if (NetMain.I.IsOnline && NetMain.I.isHost)
        {
            if (!NetMain.I.FirstRaceFromMenu)
            {
                UpdateWeather(true, WeatherState.clear);
            }
            NetMain.I.FirstRaceFromMenu = false;
        }
        // Without immediateStart the race waits until StartCountdown is called.
        if (immediateStart)
        {
            InitializeRaceUI();
            StartRace(immediateStart);
        }
    }

    /// <summary>
    /// Initializes the race UI and starts a countdown that waits for HideCountdownAndStart before
    /// the race begins.
    /// </summary>
    public void StartCountdown()
    {
        Debug.Log("Start countdown called");
        if (NetMain.I.IsOnline && NetMain.I.isHost)
        {
        }

        InitializeRaceUI();
        StartRace(false);
    }

    /// <summary>
    /// Reverse move: the menu camera jumps to the race camera's pose and returns to the stored menu
    /// pose. State goes to initializing and ListCars is emptied at once, so Update stops race logic
    /// and pause input during the move; the menus are reactivated when it ends.
    /// </summary>
    public IEnumerator CameraToMenu(float duration)
    {
        MenuCamera.enabled = true;
        MenuCamera.transform.position = RaceCamera.transform.position;
        MenuCamera.orthographicSize = RaceCamera.orthographicSize;
        MenuCamera.transform.rotation = RaceCamera.transform.rotation;

        State = RaceState.initializing;
        ListCars.Clear();
        ListCars = new List<Car>();

        averageXPosCars = 0;

        float lerp = 0;
        while (lerp <= duration)
        {
            lerp += Time.deltaTime;
            float adjust = MenuCameraTransitionCurve.Evaluate(lerp / duration);
            MenuCamera.transform.position = Vector3.Lerp(RaceCamera.transform.position, storedMenuCamPosition, adjust);
            MenuCamera.orthographicSize = Mathf.Lerp(RaceCamera.orthographicSize, storedMenuCamOrthoSize, adjust);
            MenuCamera.transform.rotation = Quaternion.Lerp(RaceCamera.transform.rotation, storedMenuCamRotation, adjust);

            yield return null;
        }

        MenuMain.I.gameObject.SetActive(true);
        MenuLocal.I.gameObject.SetActive(true);

        MenuMain.I.UnreadyAllCars();

        NetMain.I.NetMessageCanvas.enabled = true;

    }

    #endregion


    #region pausing

    /// <summary>
    /// Rewired player ids of racing cars, filled by LoadPlayersAndColors; DoPauseMenu listens only
    /// to these.
    /// </summary>
    private List<int> listControllersUsed;

    /// <summary>
    /// Acts only on the results screen: clears the end-of-race flags, marks the menu data to load
    /// straight into a race and loads the next track; offline the weather is re-rolled from
    /// settings.
    /// </summary>
    public void DoContinueButton(bool netOverride)
    {
        Unpause();
        EventSystem.current.SetSelectedGameObject(null);


        if (RaceOver)
        {
            RaceOver = false;
            AllCarsFinish = false;
            MenuData.LoadToRace = true;
            MenuData.LoadFromData = true;
            SoundControl.I.StopAll();
            SoundControl.I.UpdateActiveCapsule();
            SceneManager.LoadScene(TrackLoader.I.GetNextLevel());
            if (!NetMain.I.IsOnline)
            {
                UpdateWeather(true, WeatherState.clear);
            }
        }
    }

    /// <summary>
    /// Restores each racing car to its pre-race state and clears race counters and finish flags,
    /// then re-sorts, re-grids (offline this reshuffles the order) and stops any countdown. Offline
    /// the new race starts at once with immediateStart; online no race is started here.
    /// </summary>
    public void DoRestartButton(bool netOverride)
    {
        foreach (Car car in ListCars)
        {
            car.StartedLast = false;
            car.isStopped = true;
            car.Gear = 0;
            car.walker.ResetCache();
            car.ResetGearCaches();
            car.ZeroGears();

            car.LapsCompleted = 0;
            car.walker.Speed = 0f;
            car.SpeedBeforePause = 0f;
            car.ControlIndex = 1;
            car.NextControlIndex = 2;
            car.walker.LookForward = true;
            car.toGearSplineRenderer.StartT = 0f;
            car.toGearSplineRenderer.EndT = 0f;
            car.splineRenderer.IsHidden = false;
            car.splineRenderer.IsHidden = false;
            car.toGearSplineRenderer.IsHidden = false;
            car.HideGearMarkers();
            car.CarModel.SetActive(true);
            if (car.SpinCoroutine != null) car.StopCoroutine(car.SpinCoroutine);
            if (car.CorrectSpinCoroutine != null) car.StopCoroutine(car.CorrectSpinCoroutine);
            car.sparks.Stop();
            car.smoke.Stop();
            car.CanSwitchGear = false;
            car.draftingEffect.SetActive(false);
            car.FinishedRace = false;
            car.trail.enabled = false;
            car.trail.time = 0.5f;
            car.speedIsLocked = false;
            car.advanceWhileLocked = false;
            car.lockedSpeed = 0f;
            car.gearMatchAtHighRev = false;
            car.walker.Speed = 0f;
            car.BlinkingObjects.Clear();
            car.isBraking = false;
            car.isBrakingHard = false;
            car.rainSpray.Clear();
            car.rainSpray.Stop();
            car.lightRainSpray.Clear();
            car.lightRainSpray.Stop();
            car.packetDelay = 0f;
            car.walker.PacketDelay = 0f;
            InputController.I.StopRumble(car.ControllerIndex, car.NetCar);
            car.HasCrashed = false;
            car.isInitialized = true;
            car.walker.enabled = true;
            car.hasSpun = false;

            //put the car's z axis where it needs to be
            car.transform.rotation = Quaternion.LookRotation(car.DrivePath.GetDirection(car.walker.T));
            // With the car turned along its path direction at its walker's T, gear caches and the
            // drawn path are rebuilt from that pose.
            car.ResetGearCaches();
            car.RefreshLineRendererT();
            car.splineRenderer.SetEndTLerpOverride(car.splineRenderer.EndT);
        }
        NumSpins = 0;
        NumCollisions = 0;
        NumCrashes = 0;

        FirstCarFinish = false;
        AllCarsFinish = false;
        SortRacerPositions();
        SetGrid();
        Unpause();
        StopCoroutine(CountdownCoroutine);
        EventSystem.current.SetSelectedGameObject(null);
        if (!NetMain.I.IsOnline)
        {
            StartRace(true);
        }

    }

    /// <summary>
    /// Ends the session: resets the season, stops the countdown, hides the race UI, stops rumble,
    /// deactivates each car in ListCars, switches to menu music and moves the camera back to the
    /// menu.
    /// </summary>
    public void DoMenuButton(bool clientOverride)
    {

        Unpause();

        BaseInfo.I.ResetSeason();
        if (!clientOverride)
        {
        }

        StopCoroutine(CountdownCoroutine);
        State = RaceState.initializing;
        RaceCanvas.enabled = false;
        foreach (Car c in ListCars)
        {
            InputController.I.StopRumble(c.PlayerNumber - 1, c.NetCar);
            c.walker.Position = 0;
            c.DeactivateCar();
        }
        FirstCarFinish = false;
        AllCarsFinish = false;
        SoundControl.I.UpdateActiveCapsule();
        SoundControl.I.StartMenu();
        StartCoroutine(CameraToMenu(MenuCameraTransitionDuration));
        EventSystem.current.SetSelectedGameObject(null);

    }
    //end pause menu buttons

    private void ShowPauseMenu(bool isRaceOver)
    {
        // Opens the pause menu, or the results screen when isRaceOver is true. Rumble is stopped
        // on every car first; once RaceOver is set, further calls do nothing else. Any countdown
        // is stopped and hidden, ReturnToCountdown remembers whether one was running, the current
        // State is saved for Unpause, and every car is paused.
        foreach (Car car in ListCars)
        {
            InputController.I.StopRumble(car.ControllerIndex, car.NetCar);
        }

        if (RaceOver)
        {
            return;
        }

        RaceOver = isRaceOver;


        PauseMenu.I.ItemContinue.showDisabled = false;
        PauseMenu.I.ItemRestart.showDisabled = false;
        // Each menu item is tinted gray or white by its showDisabled flag; Continue and Restart
        // are shown enabled here.
        foreach (SelectedUI s in PauseMenu.I.transform.GetComponentsInChildren<SelectedUI>(true))
        {
            if (s.showDisabled)
            {
                s.GetComponent<Text>().color = MenuMain.I.ItemGray;
            }
            else
            {
                s.GetComponent<Text>().color = MenuMain.I.ItemWhite;
            }
        }



        ReturnToCountdown = IsCountingDown;
        SoundControl.I.SnapshotPaused.TransitionTo(0.25f);
        InitializeTimingDisplay();
        SortTimingBoard();
        GetComponent<Blur>().enabled = true;



        if (IsCountingDown)
        {
            StopCoroutine(CountdownCoroutine);
        }

        for (int i = 0; i < CountdownObjects.Count; i++)
        {
            CountdownObjects[i].SetActive(false);
        }
        TitleCard.enabled = false;
        for (int i = 0; i < CountdownBGObjects.Count; i++)
        {
            CountdownBGObjects[i].SetActive(false);
        }


        if (isRaceOver)
        {
            PauseMenu.I.PauseTitleCard.text = "Race Over";
            // Race points are added once per race, because the RaceOver check above stops repeat
            // calls.
            UpdateSeasonPoints();
        }
        else
        {
            PauseMenu.I.PauseTitleCard.text = "Paused";
        }
        previousRaceState = State;
        State = RaceState.paused;
        PauseMenu.I.PauseCanvas.enabled = true;
        EventSystem.current.SetSelectedGameObject(PauseMenu.I.FirstPauseMenuObj);
        pausedThisFrame = true;


        foreach (Car car in ListCars)
        {
            car.PauseCar();
            if (isRaceOver)
            {
                car.rainSpray.Pause();
                car.lightRainSpray.Pause();
            }
        }
    }

    /// <summary>
    /// Does nothing unless paused. Restores the saved state, hides the menu and blur, returns the
    /// audio snapshot, unpauses each car and restarts the countdown from the beginning if the pause
    /// interrupted it.
    /// </summary>
    public void Unpause()
    {
        if (State != RaceState.paused)
        {
            return;
        }

        State = previousRaceState;
        PauseMenu.I.PauseCanvas.enabled = false;
        EventSystem.current.firstSelectedGameObject = null;
        eventSys.SetSelectedGameObject(null);
        pausedThisFrame = true;
        GetComponent<Blur>().enabled = false;
        SoundControl.I.SnapshotMain.TransitionTo(0.5f);
        foreach (Car car in ListCars)
        {
            car.UnPauseCar();
        }

        if (ReturnToCountdown)
        {
            CountdownCoroutine = DoCountdown(true);
            StartCoroutine(CountdownCoroutine);
        }
    }


    /// <summary>
    /// Handles pause input and pause-menu navigation. A Pause press, or steamOverlay, from the
    /// controller of a car that has not crashed opens the menu unless all cars have finished;
    /// pressing again closes it, except online or on the results screen. pausedThisFrame keeps a
    /// single press from toggling twice within one frame.
    /// </summary>
    private void DoPauseMenu()
    {
        foreach (int i in listControllersUsed)
        {
            if (i > 500)
            {
                continue;
            }

            if (ReInput.players.GetPlayer(i).GetButtonDown("Pause") || steamOverlay)
            {
                for (int j = 0; j < ListCars.Count; j++)
                {
                    if (ListCars[j].ControllerIndex == i && !ListCars[j].HasCrashed)
                    {
                        //if not paused and wasn't pressed this frame
                        if (State != RaceState.paused && !pausedThisFrame && !AllCarsFinish)
                        {
                            ShowPauseMenu(false);
                        }
                        else if (State == RaceState.paused && !pausedThisFrame && !NetMain.I.IsOnline && !RaceOver)
                        {
                            Unpause();
                        }
                    }
                }
            }
        }

        if (MenuMain.I.KeyboardPlayerActive)
        {

        }
        else
        {
            // Escape toggles the same way, but only when no keyboard player is active.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                //if not paused and wasn't pressed this frame
                if (State != RaceState.paused && !pausedThisFrame && !AllCarsFinish)
                {
                    ShowPauseMenu(false);
                }
                else if (State == RaceState.paused && !pausedThisFrame && !NetMain.I.IsOnline && !RaceOver)
                {
                    Unpause();
                }

            }
        }



        // While paused (from the frame after opening) or net-paused, a selection is ensured and
        // every Rewired player can move it up or down with UIVertical and press the selected
        // Button with UISubmit.
        if (NetMain.I.IsNetPaused || (State == RaceState.paused && !pausedThisFrame))
        {
            if (!EventSystem.current.currentSelectedGameObject)
            {
                EventSystem.current.SetSelectedGameObject(PauseMenu.I.FirstPauseMenuObj);
            }


            Selectable currentSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {

                if (ReInput.players.GetPlayer(i).GetButtonDown("UIVertical"))
                {
                    eventSys.SetSelectedGameObject(currentSelectable.FindSelectableOnUp().gameObject);
                }

                if (ReInput.players.GetPlayer(i).GetNegativeButtonDown("UIVertical"))
                {
                    eventSys.SetSelectedGameObject(currentSelectable.FindSelectableOnDown().gameObject);
                }

                if (ReInput.players.GetPlayer(i).GetButtonDown("UISubmit"))
                {
                    eventSys.currentSelectedGameObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                }
            }

        }
    }


    /// <summary>
    /// The Rewired event is static, so this runs even after the object is destroyed; the Unity null
    /// check stops it then. Offline, in any state other than paused or initializing, any disconnect
    /// opens the pause menu.
    /// </summary>
    private void OnControllerDisconnect(ControllerStatusChangedEventArgs args)
    {
        //still subscribed after its scene was unloaded
        if (!this)
        {
            return;
        }

        if (args.controllerId == playerThatPaused)
        {
            if (State == RaceState.paused)
            {
                playerThatPaused = -1;
            }
        }

        if (State != RaceState.paused && State != RaceState.initializing)
        {
            if (!NetMain.I.IsOnline)
            {
                ShowPauseMenu(false);
            }

        }
    }



    #endregion

    #region weather

    /// <summary>
    /// With useSetting the weather comes from BaseInfo's setting, otherwise setState is used
    /// directly. For a random setting, offline draws 0 to 3 and the online host 0 to 4, then one is
    /// subtracted with a floor of 0, so value 0 is twice as likely: offline gives 0, 0, 1 or 2.
    /// Online clients keep their current weather in that case.
    /// </summary>
    public void UpdateWeather(bool useSetting, WeatherState setState)
    {
        if (useSetting)
        {
            if (BaseInfo.I.WeatherSetting == WeatherSetting.clear)
            {
                Weather = WeatherState.clear;
            }
            else if (BaseInfo.I.WeatherSetting == WeatherSetting.lightRain)
            {
                Weather = WeatherState.lightRain;
            }
            else if (BaseInfo.I.WeatherSetting == WeatherSetting.heavyRain)
            {
                Weather = WeatherState.heavyRain;
            }
            else if (BaseInfo.I.WeatherSetting == WeatherSetting.random)
            {
                if (NetMain.I.IsOnline)
                {
                    if (NetMain.I.isHost)
                    {
                        Debug.Log("Chose new weather");
                        int ranNum = UnityEngine.Random.Range(0, 5);
                        ranNum = Mathf.Max(0, ranNum - 1);
                        Weather = (WeatherState)ranNum;
                    }
                }
                else
                {
                    int ranNum = UnityEngine.Random.Range(0, 4);
                    ranNum = Mathf.Max(0, ranNum - 1);
                    Weather = (WeatherState)ranNum;

                }

            }


            if (NetMain.I.IsOnline && NetMain.I.isHost)
            {
            }
        }
        else
        {
            Weather = setState;
        }

        // Clear blends the color grading to 1, any rain blends it to 0, and only the remaining
        // case enables the rain object.
        if (Weather == WeatherState.clear)
        {
            StartCoroutine(FadeWeather(1));
            Rain.SetActive(false);
        }
        else if (Weather == WeatherState.lightRain)
        {
            StartCoroutine(FadeWeather(0));
            Rain.SetActive(false);
        }
        else
        {
            StartCoroutine(FadeWeather(0));
            Rain.SetActive(true);
        }
    }

    /// <summary>
    /// Blends both cameras' color effect from their current amount to the destination over one
    /// second, using timer directly as the lerp factor.
    /// </summary>
    IEnumerator FadeWeather(float destination)
    {
        float timer = 0f;
        AmplifyColorEffect menuEffect = MenuCamera.GetComponent<AmplifyColorEffect>();
        float menuStart = menuEffect.BlendAmount;
        AmplifyColorEffect raceEffect = RaceCamera.GetComponent<AmplifyColorEffect>();
        float raceStart = raceEffect.BlendAmount;
        while (timer < 1f)
        {
            timer += Time.deltaTime;
            menuEffect.BlendAmount = Mathf.Lerp(menuStart, destination, timer);
            raceEffect.BlendAmount = Mathf.Lerp(raceStart, destination, timer);
            yield return null;
        }
    }
    #endregion

    #region net

    /// <summary>
    /// Iterates from the end so RemoveAt does not shift unvisited entries; every networked car with
    /// the given index is deactivated and removed.
    /// </summary>
    public void RemoveNetCar(int netIndex)
    {
        for (int i = ListCars.Count - 1; i >= 0; i--)
        {
            if (ListCars[i].NetIndex == netIndex && ListCars[i].NetCar)
            {
                ListCars[i].DeactivateCar();
                ListCars.RemoveAt(i);
            }
        }
    }

    #endregion
}
