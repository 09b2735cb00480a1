/*
 * Runs the race lobby menu. Each frame Update reads every Rewired player's UI buttons and maps the
 * Rewired index to a slot in ListPlayers (-1 means not joined), then sends the press to a handler:
 * joining, readying, swapping teams, changing control mode, or moving the EventSystem selection.
 * Which handler acts depends on shared flags (isChoosingTracks, IsShowingSettings,
 * IsChoosingModifiers, IsShowingOnline, isSystemShowingMenu), which each handler checks in a fixed
 * order. A keyboard that has not joined can drive an Escape menu, passing -1 as the player index.
 * When every active local slot is ready offline, a countdown runs in Update, copies the players
 * into MenuData and hands the camera to RaceControl. Network players arrive through public methods
 * that claim free slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A MonoBehaviour singleton: Awake stores this object as the instance, and other scripts reach it
/// through I.
/// </summary>
public class MenuMain : MonoBehaviour
{
    //singleton
    private static MenuMain instance;

    /// <summary>
    /// Canvas reference; the code shown here does not read it.
    /// </summary>
    public Canvas MainCanvas;

    /// <summary>
    /// Parent of the menu entries. It is slid vertically by the show and hide coroutines, and its
    /// SelectedUI children are recolored in UpdateMenuItemColors.
    /// </summary>
    public GameObject MenuItems;
        /// <summary>
        /// Cached in Start. The movement coroutines and HideMenuItemsQuick change only its anchored
        /// y value and keep x.
        /// </summary>
        RectTransform menuItemsRect;
    public GameObject OfflineItems;
    public GameObject OfflineStatusItems;
    public GameObject OnlineItems;
    public GameObject OnlineStatusItems;
    public GameObject TrackGrid;
    public GameObject MenuLegend;
    public RectTransform GameTitle;
    public GameObject TrackName;
        //coroutine movement
        public float MenuItemsHiddenPos = 245;
        /// <summary>
        /// Anchored y where ShowMenuItems ends. The hidden y defaults to 245, so a show eases y
        /// from 245 to this value over MenuAnimDuration seconds.
        /// </summary>
        public float MenuItemsVisiblePos;
        public float MenuAnimDuration = 0.5f;
        /// <summary>
        /// Holds the running show or hide enumerator, so ShowMenu and HideMenu can stop it before
        /// starting the other. Only one slide then moves menuItemsRect at a time.
        /// </summary>
        IEnumerator MenuMoveCoroutine;
    /// <summary>
    /// True while the keyboard has joined as a driver. While it is set, the Escape and arrow-key
    /// block at the end of Update is skipped, so the keyboard acts only through its Rewired
    /// actions.
    /// </summary>
    public bool KeyboardPlayerActive = false;
        /// <summary>
        /// Rewired player index treated as the keyboard. UISubmit from it joins only while the
        /// Escape menu is closed, UIStart never joins it, and it cannot cycle control mode.
        /// </summary>
        const int KeyboardIndex = 4;

    [Header("Network")]
    public List<Team> ListNetTeams = new List<Team>();
    /// <summary>
    /// True while the Escape menu is open for a keyboard that has not joined. In that state, arrow
    /// keys call the press handlers with index -1.
    /// </summary>
    bool isSystemShowingMenu = false;
    public GameObject controllerFlash;
    public Text CountdownText;
    public Text LegendAccept;
    public Color ItemGray, ItemWhite;
    /// <summary>
    /// Default selections. The first items are chosen whenever a screen opens with nothing
    /// selected, and LastOnlineObject is the wrap target when pressing up from the conditions item
    /// online.
    /// </summary>
    public GameObject FirstOfflineObject, FirstOnlineObject, LastOnlineObject;
    public Text LobbyPrivacy;
    public Text LobbyReturn;
    public GameObject GP_Oran, GP_Rabat;
    public GameObject controllerWarning;

    [Header("Lists")]
    public List<Player> ListPlayers = new List<Player>();
    /// <summary>
    /// Team pool for local players, shuffled in Start. Uniqueness of a player's team is decided by
    /// comparing Team.Name across all slots.
    /// </summary>
    public List<Team> ListTeams = new List<Team>();
    public List<GameObject> UnlitCars = new List<GameObject>();

    [Header("Settings")]
    public GameObject SettingsItem, SettingsItemOnline;
    /// <summary>
    /// Set by DoSettings. While true, left and right arrows are routed to SettingsMain by the
    /// selected object's name, and DoCancel does nothing.
    /// </summary>
    public bool IsShowingSettings;

    //Suggest Tutorial
    public bool ShowTutorialSuggest;
    /// <summary>
    /// Shown when a player dismisses the title if ShowTutorialSuggest is set. It is hidden again
    /// when a hide slide starts, on a menu submit, or at race start.
    /// </summary>
    public GameObject TutorialSuggest;
    /// <summary>
    /// Start places the suggestion here; TutorialSuggestShowingPos is applied once a show slide
    /// finishes.
    /// </summary>
    public Vector3 TutorialSuggestHiddenPos;
    public Vector3 TutorialSuggestShowingPos;

    public GameObject DriversJoining;
    public GameObject JoiningRace;
    public GameObject SearchingDrivers;
    public GameObject JoiningLobbyOverride;
    //Items to show disabled (gray) if all are inactive
    public SelectedUI ItemFindRacers;
    public SelectedUI ItemPrivacy;
    public SelectedUI ItemGoOnline;
    public SelectedUI ItemTracks;

    //Online Status
    bool InNetLobby = false;
    /// <summary>
    /// True while the online item set is showing. It selects which first item and settings item to
    /// return to, and turns on the online-only wrap rules in DoPressUp and DoPressDown.
    /// </summary>
    public bool IsShowingOnline = false;
    /// <summary>
    /// Counts local joined drivers only. AddPlayer increments it, DeactivateCar decrements it only
    /// for non-network slots, and UpdatePlayersOnLoad recounts it from active non-network slots.
    /// </summary>
    public int NumPlayers = 0;
    /// <summary>
    /// Set by SetLobbyJoinOverride together with LobbyToJoin. Escape clears both and hides the
    /// overlay.
    /// </summary>
    bool JoinLobbyOnAddCar = false; 
    ulong LobbyToJoin;

    [Header("Track Choosing")]
    public bool isChoosingTracks;
    public GameObject trackChooser;
    public Image trackCenter;
    public RectTransform carousel;

    /// <summary>
    /// While true, up and down jump between TextLaps and TextWeather, submit clicks the selected
    /// Button, and cancel clears it and calls UpdateWeather with clear.
    /// </summary>
    public bool IsChoosingModifiers;
    public Text TextLaps;
    public Text TextWeather;
    public Text WeatherExplain;

    public Text CarouselTrackName;
    
    [Header("Audio")]
    public AudioSource clickHigh;
    public AudioSource clickLow;

    //Misc
    float prevCarouselX;
    float carouselXDest;
    /// <summary>
    /// Countdown state: timer starts at timerStart (3.99) and Update subtracts deltaTime.
    /// </summary>
    bool isCountingDown = false;
    float timer;
    /// <summary>
    /// The (int) cast in Update truncates, so 3.99 shows "3", then "2", then "1". The race starts
    /// once timer drops below 1, about three seconds after the start.
    /// </summary>
    float timerStart = 3.99f;
    EventSystem eventSys;

    /// <summary>
    /// Slot index of whoever last moved the menu selection, or -1 for the Escape-menu keyboard. The
    /// parameterless UpdateMenuItemColors uses it, and so does DoTutorial when picking the tutorial
    /// controller.
    /// </summary>
    int LastPlayerMenuIndex;

    /// <summary>
    /// Returns the instance stored by Awake, and constructs one only when none has been stored yet.
    /// </summary>
    public static MenuMain I
    {
        get
        {
            if (instance == null)
            {
                instance = new MenuMain();
            }
            return instance;
        }
    }

    /// <summary>
    /// Registers the singleton and subscribes to Rewired's static controller events. Because those
    /// events outlive this object, both handlers first test whether this object has been destroyed.
    /// </summary>
    void Awake()
    {
        // Gives MenuMoveCoroutine a value before the first ShowMenu or HideMenu call tries to stop
        // it.
        MenuMoveCoroutine = ShowMenuItems();
        instance = this;

        ReInput.ControllerConnectedEvent += OnControllerConnect;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnect;
    }

    /// <summary>
    /// ItemGoOnline is marked disabled before the rest, so DoOnline, which returns while that flag
    /// is set, has no effect when called later in this method. menuItemsRect must be cached before
    /// HideMenuItemsQuick uses it, and eventSys before DoOnline uses it.
    /// </summary>
    void Start()
    {
        //hide online items initially
        ItemGoOnline.showDisabled = true;

        TrackGrid.SetActive(false);
        TutorialSuggest.GetComponent<RectTransform>().anchoredPosition = TutorialSuggestHiddenPos;

        menuItemsRect = MenuItems.GetComponent<RectTransform>();

        // Start's copy of the current EventSystem; Update refreshes it every frame.
        eventSys = EventSystem.current;

        OnlineItems.SetActive(false);

        //See if we're already in a Network Section, relevant when returning to this menu from other places
        InNetLobby = NetMain.I.IsOnline;
        
        // Snaps the menu to its hidden y without animation, so it does not slide on arrival.
        HideMenuItemsQuick();

        if (InNetLobby)
        {
            DoOnline();
            eventSys.SetSelectedGameObject(null);
        }

        // Resets every slot's stick icon rotation to the controller-mode orientation.
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            ListPlayers[i].stickDisplayOrientation = Quaternion.identity;
        }

        // When MenuData.LoadToRace is set, LoadMenu runs one frame later through DelayLoad;
        // otherwise it runs immediately.
        if (MenuData.LoadToRace)
        {
            StartCoroutine(DelayLoad());            
        }
        else
        {
            LoadMenu();
        }
        

        // The team lists are taken from BaseInfo. The shuffle that follows changes the order in
        // which GetFirstNewTeam offers teams.
        ListNetTeams = BaseInfo.I.ListAllNetTeams;
        ListTeams = BaseInfo.I.ListAllTeams;
        
        MathN.Shuffle(ListTeams);
        
        trackChooser.SetActive(false);
    }


    /// <summary>
    /// Yields a single frame, then calls LoadMenu.
    /// </summary>
    public IEnumerator DelayLoad()
    {
        yield return null;
        LoadMenu();
    }

    /// <summary>
    /// Starts menu audio, fills the laps and weather texts, then takes one of two paths. With
    /// MenuData.LoadFromData it restores the saved players and skips the title, and with LoadToRace
    /// as well it disables itself and moves the camera straight to the race. Otherwise it shows the
    /// title and hides the items until a player presses submit or start.
    /// </summary>
    public void LoadMenu()
    {
        SoundControl.I.UpdateActiveCapsule();
        SoundControl.I.StartMenu();

        CountdownText.gameObject.SetActive(false);

        WeatherExplain.text = BaseInfo.I.WeatherExplain(BaseInfo.I.WeatherSetting);

        this.TextLaps.text = LapsString();
        UpdateWeatherText();

        //if are doing display of race menu
        if (MenuData.LoadFromData)
        {
            //setup menu quickly
            GameTitle.gameObject.SetActive(false);
            MenuItems.SetActive(true);
            TrackName.SetActive(true);
            OfflineStatusItems.SetActive(true);

            // Replaces the slot list with the list saved in MenuData. UpdatePlayersOnLoad then
            // redraws the active slots and recomputes NumPlayers and KeyboardPlayerActive from it.
            ListPlayers = MenuData.ListPlayers;
            UpdatePlayersOnLoad();

            MenuLocal.I.ShowDriverNames();

            SoundControl.I.StartMenu();

            //if want to immediately load race and don't care about menu at all
            if (MenuData.LoadToRace)
            {
                //disable menu
                gameObject.SetActive(false);
                //set camera to race
                RaceControl.I.SetCameraToRace(0.01f, 1, !NetMain.I.IsOnline);
                
                //curving will happen in the RaceControl script
            }
        }
        else
        {
            SoundControl.I.StartMenu();
            GameTitle.gameObject.SetActive(true);
            MenuItems.SetActive(false);
            TrackName.SetActive(false);
            OfflineStatusItems.SetActive(false);
        }
    }

    /// <summary>
    /// Same immediate switch to the race as LoadMenu's LoadToRace branch, and it also deactivates
    /// MenuLocal's object.
    /// </summary>
    public void LoadToRace()
    {
        Debug.Log("reached race load");
        //disable menu
        gameObject.SetActive(false);
        //set camera to race
        RaceControl.I.SetCameraToRace(0.01f, 1, !NetMain.I.IsOnline);

        MenuLocal.I.gameObject.SetActive(false);

    }

    /// <summary>
    /// Order matters here. The countdown is handled first and returns as soon as the race starts.
    /// Then each Rewired player triggers at most one action per frame, tested as submit, cancel,
    /// face left, start, up, down, left, right. Last, the keyboard's Escape menu is handled while
    /// the keyboard has not joined.
    /// </summary>
    void Update()
    {
        // Refreshed every frame because the current EventSystem can change between scenes.
        eventSys = EventSystem.current;

        //First, Count down for start
        if (isCountingDown)
        {
            timer -= Time.deltaTime;
            CountdownText.text = ((int)timer).ToString();

            // Race start: stops the countdown, copies the players into MenuData, calls SetWeather,
            // then starts the camera move using RaceControl's menu transition duration. It
            // deactivates this object and MenuLocal, and returns so no input is read on this
            // frame.
            if (timer < 1)
            {
                StopCountdown();
                LoadInfoToData();
                SetWeather();
                TutorialSuggest.SetActive(false);

                RaceControl.I.SetCameraToRace(RaceControl.I.MenuCameraTransitionDuration, 0, true);

                gameObject.SetActive(false);
                MenuLocal.I.gameObject.SetActive(false);
                return;
            }
        }

        //Check for new players
        for (int r = 0; r < ReInput.players.playerCount; r++)
        {
            // The first UISubmit from anyone dismisses the title screen and reveals the items,
            // along with the tutorial suggestion if enabled.
            if (ReInput.players.GetPlayer(r).GetButtonDown("UISubmit"))
            {
                //New Player? Check if title is there to get rid of it
                if (GameTitle.gameObject.activeSelf)
                {
                    GameTitle.gameObject.SetActive(false);
                    MenuItems.SetActive(true);
                    TrackName.SetActive(true);
                    OfflineStatusItems.SetActive(true);

                    if (ShowTutorialSuggest)
                    {
                        TutorialSuggest.SetActive(true);
                    }
                }

                // An unjoined controller joins unless the DriversJoining overlay is up; the
                // keyboard joins only while the Escape menu is closed. A join during a countdown
                // stops it, so the new driver must also ready up.
                if (GetPlayerIndexFromController(r) == -1)
                {
                    if (!DriversJoining.activeSelf)
                    {
                        if (r == KeyboardIndex)
                        {
                            if (!isSystemShowingMenu)
                            {

                                AddPlayer(r);
                            }
                        }
                        else
                        {
                            AddPlayer(r);
                        }                        

                        if (isCountingDown)
                        {
                            StopCountdown();
                        }
                    }
                }
                else
                {
                    // A joined controller's submit goes to DoSubmit with its slot index.
                    DoSubmit(GetPlayerIndexFromController(r));
                }
            }
            else if (ReInput.players.GetPlayer(r).GetButtonDown("UICancel"))
            {
                if (GetPlayerIndexFromController(r) != -1)
                {
                    DoCancel(GetPlayerIndexFromController(r));
                }
            }
            else if (ReInput.players.GetPlayer(r).GetButtonDown("UIFaceLeft"))
            {
                if (GetPlayerIndexFromController(r) != -1)
                {
                    DoFaceLeft(GetPlayerIndexFromController(r));

                }
            }
            else if (ReInput.players.GetPlayer(r).GetButtonDown("UIStart"))
            {
                //New Player? Check if title is there to get rid of it
                if (GameTitle.gameObject.activeSelf)
                {
                    GameTitle.gameObject.SetActive(false);
                    MenuItems.SetActive(true);
                    TrackName.SetActive(true);
                    OfflineStatusItems.SetActive(true);

                    if (ShowTutorialSuggest)
                    {
                        TutorialSuggest.SetActive(true);
                    }
                }

                // Start also joins new non-keyboard controllers. For a joined player, DoStart
                // toggles menu ownership instead.
                if (GetPlayerIndexFromController(r) == -1)
                {
                    if (r != KeyboardIndex)
                    {
                        if (!DriversJoining.activeSelf)
                        {
                            AddPlayer(r);

                            if (isCountingDown)
                            {
                                StopCountdown();
                            }
                        }
                    }
                }
                //Hey, see if I am in the List or not, add me

                else
                {
                    DoStart(GetPlayerIndexFromController(r));
                }
            }
            else if (ReInput.players.GetPlayer(r).GetButtonDown("UIVertical"))
            {
                if (GetPlayerIndexFromController(r) != -1)
                {
                    DoPressUp(GetPlayerIndexFromController(r));
                }
            }
            else if (ReInput.players.GetPlayer(r).GetNegativeButtonDown("UIVertical"))
            {
                if (GetPlayerIndexFromController(r) != -1)
                {
                    DoPressDown(GetPlayerIndexFromController(r));
                }
            }
            else if (ReInput.players.GetPlayer(r).GetNegativeButtonDown("UIHorizontal"))
            {
                if (GetPlayerIndexFromController(r) != -1)
                {
                    DoPressLeft(GetPlayerIndexFromController(r));

                }
            }
            else if (ReInput.players.GetPlayer(r).GetButtonDown("UIHorizontal"))
            {
                if (GetPlayerIndexFromController(r) != -1)
                {
                    DoPressRight(GetPlayerIndexFromController(r));

                }
            }
        }//end of players for loop

        //Also see if the keyboard player is active, to do that stuff (below)
        if (!KeyboardPlayerActive)
        {
            //Press Escape to remove players that are still joining
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape first cancels a pending lobby join override.
                if (JoinLobbyOnAddCar)
                {
                    LobbyToJoin = 0;
                    JoinLobbyOnAddCar = false;
                    JoiningLobbyOverride.SetActive(false);
                }

                // Escape steps through states: open the menu if closed, otherwise close settings,
                // otherwise leave the track grid, otherwise close the menu and clear the
                // selection.
                if (!isSystemShowingMenu)
                {
                    ShowMenu();
                    eventSys.SetSelectedGameObject(IsShowingOnline ? FirstOnlineObject : FirstOfflineObject);
                    isSystemShowingMenu = true;

                    controllerWarning.SetActive(false);
                }

                else if (IsShowingSettings)
                {
                    SettingsMain.I.ClickReturn();
                }

                else if (isChoosingTracks)
                {
                    ReturnFromTrackSelection(true);
                }

                else
                {
                    HideMenu();
                    eventSys.SetSelectedGameObject(null);
                    isSystemShowingMenu = false;
                }
            }

            //Now, keyboard-player menu movement
            if (isSystemShowingMenu)
            {
                // Arrow keys pass -1 as the player index. The handlers treat -1 as a menu
                // navigator with no slot, so team swaps and control-mode changes never run for it.
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    DoPressUp(-1);
                }

                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    DoPressDown(-1);
                }

                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    DoPressLeft(-1);
                }

                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    DoPressRight(-1);
                }

                //Submit
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    // Return clicks the selected object's Button when that object has a
                    // Selectable.
                    if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.GetComponent<Selectable>())
                    {
                        eventSys.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
                    }
                }
            }
        }

    }

    //Called from relevant click
    public void GoToDisplayedTrack()
    {
        //Not allowed if we are part of online lobby, and not the host
        if (InNetLobby)
        {
            // Online, only the host may pick a track.
            if (!NetMain.I.isHost)
            {
                return;
            }
        }

        //Check if res/scene is what we are on currently
        if (eventSys.currentSelectedGameObject)
        {
            if (eventSys.currentSelectedGameObject.GetComponent<TrackImage>())
            {
                // If the highlighted track's LevelName is the scene already loaded, the grid just
                // closes and no reload happens.
                if (eventSys.currentSelectedGameObject.GetComponent<TrackImage>().LevelName == SceneManager.GetActiveScene().name)
                {
                    ReturnFromTrackSelection(false);
                    return;
                }
            }
        }

        //Okay, go to our new track
        LegendAccept.text = "Join / Ready";
        // From here the menu state is reset before the scene load: legend text, grid hidden, items
        // shown, driver names back, and the menu snapped hidden.
        TrackGrid.SetActive(false);
        MenuItems.SetActive(true);
        isChoosingTracks = false;

        MenuLocal.I.ShowDriverNames();

        HideMenuItemsQuick();

        //get rid of the option to return back to menu with B/Circle, just so people don't get lost!
        foreach (var item in ListPlayers)
        {
            // Clears menu ownership for every slot, so the reloaded menu starts with nobody owning
            // it.
            item.isControllingMenu = false;
        }

        // With LoadToRace false and LoadFromData set by LoadInfoToData, the next scene's Start
        // calls LoadMenu at once and restores these players in the lobby.
        MenuData.LoadToRace = false;


        //reset selected item
        UpdateMenuItemColors();

        LoadInfoToData();

        if (eventSys.currentSelectedGameObject)
        {
            if (eventSys.currentSelectedGameObject.GetComponent<TrackImage>())
            {
                TrackImage ti = eventSys.currentSelectedGameObject.GetComponent<TrackImage>();

                //Preliminary - disable stuff about isSystemShowingMenu
                isSystemShowingMenu = false;

                // Loads the selected track's scene, then asks TrackLoader to move that track to
                // the end of its order.
                SceneManager.LoadScene(ti.LevelName);
                TrackLoader.I.ReshuffleAndPutLast(ti.LevelName);
            }
        }

        eventSys.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Loads the named scene directly. Unlike GoToDisplayedTrack, it has no host check and does not
    /// reset the grid or player state.
    /// </summary>
    public void GoToTrack(string track)
    {
        isSystemShowingMenu = false;

        LegendAccept.text = "Join / Ready";

        LoadInfoToData();

        SceneManager.LoadScene(track);
        TrackLoader.I.ReshuffleAndPutLast(track);
    }

    /// <summary>
    /// Does nothing unless the track grid is open. Callers pass false when they are about to set
    /// their own selection.
    /// </summary>
    void ReturnFromTrackSelection(bool setSelected)
    {
        if (!isChoosingTracks)
        {
            return;
        }

        isChoosingTracks = false;
        TrackGrid.SetActive(false);
        LegendAccept.text = "Join / Ready";

        //Show driver names
        MenuLocal.I.ShowDriverNames();

        //Go back to main menu items selected
        if (setSelected)
        {
            eventSys.SetSelectedGameObject(IsShowingOnline ? FirstOnlineObject : FirstOfflineObject);
        }
    }

    //Main Menu Items__________________________________________

    public void DoTracks()
    {
        //gets called via onclick events, so need to get out if disabled
        if (ItemTracks.showDisabled)
        {
            // Also reached through onClick, so a disabled Tracks item must be ignored here.
            return;
        }

        // While online, the grid cannot open while players are still joining.
        if (NetMain.I.IsOnline)
        {
            if (NetMain.I.PlayersJoining)
            {
                return;
            }
        }

        isChoosingTracks = true;
        LegendAccept.text = "Go To Track";

        MenuLocal.I.HideDriverNames();

        TrackGrid.SetActive(true);
        // Selects the grid's first child so arrow navigation has a starting point; TrackGrid needs
        // at least one child.
        eventSys.SetSelectedGameObject(TrackGrid.transform.GetChild(0).gameObject);
    }

    public void DoOnline()
    {
        //gets called via onclick events, so need to get out if disabled
        if (ItemGoOnline.showDisabled)
        {
            // Also reached through onClick, so it exits while the item is disabled.
            return;
        }

        // When the Escape menu opens online with no local drivers, the keyboard is joined as a
        // driver and made owner of slot 0. This way a slot owns the lobby menu after the system
        // menu closes.
        if (isSystemShowingMenu)
        {
            if (NumPlayers == 0)
            {
                AddPlayer(KeyboardIndex);
                LastPlayerMenuIndex = 0;

                isSystemShowingMenu = false;
                ListPlayers[0].isControllingMenu = true;

                eventSys.SetSelectedGameObject(null);
            }
        }

        ReturnFromTrackSelection(false);
        
        // Swaps to the online item set, selects its first entry, recolors the items, and enables
        // NetMain's message canvas.
        OnlineItems.SetActive(true);
        eventSys.SetSelectedGameObject(FirstOnlineObject);        

        OfflineItems.SetActive(false);
        IsShowingOnline = true;

        UpdateMenuItemColors();

        NetMain.I.NetMessageCanvas.enabled = true;
    }

    /// <summary>
    /// The tutorial controller is chosen like this. If the Escape menu was open with no drivers,
    /// the block above joins the keyboard and clears isSystemShowingMenu, so slot 0's rewiredIndex
    /// is used. If that menu was open with drivers present, KeyboardIndex is used. Otherwise the
    /// rewiredIndex of the slot at LastPlayerMenuIndex is used.
    /// </summary>
    public void DoTutorial()
    {
        if (isSystemShowingMenu)
        {
            if (NumPlayers == 0)
            {
                AddPlayer(KeyboardIndex);
                LastPlayerMenuIndex = 0;

                isSystemShowingMenu = false;
                ListPlayers[0].isControllingMenu = true;

                eventSys.SetSelectedGameObject(null);
            }
        }

        // Stops rumble and releases menu ownership before leaving the scene.
        InputController.I.StopAllRumble();

        MenuData.LoadToRace = false;
        ReturnFromTrackSelection(false);
        PlayerReturnFromMenu();
        HideMenuItemsQuick();

        //Set tutorial control index to the last player to have chosen a racetrack, or the keyboard from the system menu
        MenuData.TutorialControllerIndex = isSystemShowingMenu ? KeyboardIndex : ListPlayers[LastPlayerMenuIndex].rewiredIndex;

        //Set tutorial return scene as well, so we can return to it
        MenuData.TutorialReturnScene = MenuData.LoadedScene;

        // Deactivates the menu, then loads the "tutorial" scene. MenuData.TutorialReturnScene, set
        // just above, records the scene to come back to.
        gameObject.SetActive(false);

        SceneManager.LoadScene("tutorial");
    }


    //Settings---------
    public void DoSettings()
    {
        // Closes the grid without choosing a selection, then selects the visual quality entry as
        // the first settings item before SettingsMain fills the settings menu.
        ReturnFromTrackSelection(false);

        eventSys.SetSelectedGameObject(SettingsMain.I.TextVisualQuality.gameObject);
        SettingsMain.I.LoadSettingsMenu();

        IsShowingSettings = true;
    }

    /// <summary>
    /// Puts the selection back on whichever Settings entry matches the item set being shown.
    /// </summary>
    public void ReturnFromSettings()
    {
        if (IsShowingOnline)
        {
            eventSys.SetSelectedGameObject(SettingsItemOnline);
        }
        else
        {
            eventSys.SetSelectedGameObject(SettingsItem);
        }
    }

    //Online Lobby Items___________________
    public void DoSetLobbyPrivacy()
    {
    }

    public void DoInviteFriends()
    {
    }

    public void DoFindPlayers()
    {
    }

    /// <summary>
    /// Network players are removed first, each through DeactivateCar. Then the offline items come
    /// back, the searching and joining overlays are cleared, and every item is re-enabled.
    /// </summary>
    public void DoReturnOffline()
    {
        //return to regular menu
        RemoveAllNetworkPlayers();

        ReturnFromTrackSelection(false);

        OfflineItems.SetActive(true);
        eventSys.SetSelectedGameObject(FirstOfflineObject);

        OnlineItems.SetActive(false);
        IsShowingOnline = false;

        UpdateMenuItemColors();

        NetMain.I.SearchingForDrivers = false;
        SearchingDrivers.SetActive(false);
        JoiningRace.SetActive(false);
        DriversJoining.SetActive(false);

        SetAllItemsEnabled();
    }
    
    public void DoExit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Host-only when online. Laps count up and wrap from 12 to 1, for example 12 becomes 13 and is
    /// then reset to 1.
    /// </summary>
    public void ClickLaps()
    {
        //Not allowed when you are in online lobby, as a client
        if (NetMain.I.IsOnline)
        {
            if (!NetMain.I.isHost)
            {
                return;
            }
        }

        BaseInfo.I.NumLaps++;
        if (BaseInfo.I.NumLaps > 12)
        {
            BaseInfo.I.NumLaps = 1;
        }
        this.TextLaps.text = LapsString();
    }

    public void ClickWeather()
    {
        //Not allowed when you are in online lobby, as a client
        if (NetMain.I.IsOnline)
        {
            if (!NetMain.I.isHost)
            {
                return;
            }
        }

        // Steps forward through WeatherSetting and wraps from random back to clear. This relies on
        // clear and random being the first and last values, which DoPressLeft mirrors.
        if (BaseInfo.I.WeatherSetting == WeatherSetting.random)
        {
            BaseInfo.I.WeatherSetting = WeatherSetting.clear;
        }
        else
        {
            BaseInfo.I.WeatherSetting++;
        }

        UpdateWeatherText();
    }

    /// <summary>
    /// Calls RaceControl.UpdateWeather with true and WeatherState.clear. Update calls it just
    /// before the race camera transition.
    /// </summary>
    public void SetWeather()
    {
        RaceControl.I.UpdateWeather(true, WeatherState.clear);
    }

    public void UpdateWeatherText()
    {
        // Frames the weather name with arrow glyphs and refreshes the explanation text for the
        // same setting.
        TextWeather.text = "◀" + WeatherToString(BaseInfo.I.WeatherSetting) + "▶";
        WeatherExplain.text = BaseInfo.I.WeatherExplain(BaseInfo.I.WeatherSetting);
    }

    public string LapsString()
    {
        // Uses the singular suffix only for exactly one lap. The count is spelled out by
        // MathN.NumberToWords and capitalized.
        string lapString = BaseInfo.I.NumLaps == 1 ? " Lap" : " Laps";
        return "◀" + MathN.CapitalizeString(MathN.NumberToWords(BaseInfo.I.NumLaps)) + lapString + "▶";
    }


    #region MenuMovement
    /// <summary>
    /// Stops whichever slide is running before starting the show slide, so two coroutines never
    /// fight over menuItemsRect.
    /// </summary>
    public void ShowMenu()
    {
        StopCoroutine(MenuMoveCoroutine);
        MenuMoveCoroutine = ShowMenuItems();
        StartCoroutine(MenuMoveCoroutine);
    }

    public void HideMenu()
    {
        StopCoroutine(MenuMoveCoroutine);
        MenuMoveCoroutine = HideMenuItems();
        StartCoroutine(MenuMoveCoroutine);
    }

    /// <summary>
    /// Eases y with SmoothStep over MenuAnimDuration; with 0.5 s, at timer 0.25 the input is 0.5,
    /// giving the midpoint between hidden and visible. The legend is hidden while items show. The
    /// final assignment lands exactly on the visible y, because the loop exits on a frame boundary
    /// before t reaches 1.
    /// </summary>
    IEnumerator ShowMenuItems()
    {
        UpdateMenuItemColors();

        float timer = 0;
        MenuLegend.SetActive(false);
        while (timer < MenuAnimDuration)
        {
            float lerp = Mathf.SmoothStep(MenuItemsHiddenPos, MenuItemsVisiblePos, (timer / MenuAnimDuration));
            menuItemsRect.anchoredPosition = new Vector2 (menuItemsRect.anchoredPosition.x, lerp);
            timer += Time.deltaTime;
            yield return null;
        }
        menuItemsRect.anchoredPosition = new Vector2 (menuItemsRect.anchoredPosition.x, MenuItemsVisiblePos);
        // The tutorial suggestion moves to its shown spot only after the slide completes.
        TutorialSuggest.GetComponent<RectTransform>().anchoredPosition = TutorialSuggestShowingPos;
    }

 /// <summary>
 /// Mirror of ShowMenuItems from visible to hidden. The suggestion is hidden at once, and the
 /// legend returns only after the loop ends.
 /// </summary>
 IEnumerator HideMenuItems()
    {
        float timer = 0;
        TutorialSuggest.SetActive(false);

        UpdateMenuItemColors();

        while (timer < MenuAnimDuration)
        {
            float lerp = Mathf.SmoothStep(MenuItemsVisiblePos, MenuItemsHiddenPos, (timer / MenuAnimDuration));
            menuItemsRect.anchoredPosition = new Vector2(menuItemsRect.anchoredPosition.x, lerp);
            timer += Time.deltaTime;
            yield return null;
        }
        MenuLegend.SetActive(true);
    }

    //This is different from the animation, just so you don't see it pop out for jus a second after quitting a race
    void HideMenuItemsQuick()
    {
        // Shows the legend and sets y to the hidden position on the same frame, with no coroutine
        // involved.
        MenuLegend.SetActive(true);
        menuItemsRect.anchoredPosition = new Vector2(menuItemsRect.anchoredPosition.x, MenuItemsHiddenPos);
    }

    public void SetAllItemsEnabled()
    {
        // The true argument includes inactive children, so items on the hidden offline or online
        // set are also cleared.
        SelectedUI[] Items = OfflineStatusItems.transform.GetComponentsInChildren<SelectedUI>(true);
        foreach (var item in Items)
        {
            item.showDisabled = false;
        }
        SelectedUI[] Items2 = MenuItems.transform.GetComponentsInChildren<SelectedUI>(true);
        foreach (var item in Items2)
        {
            item.showDisabled = false;
        }

        UpdateMenuItemColors();
    }
    #endregion

    #region PlayerJoining

    /// <summary>
    /// Only one slot may own the menu at a time, so it returns if any slot already does. Taking
    /// ownership unreadies the car, stops any countdown, slides the menu in, selects the first item
    /// of the current set and tints it with the owner's team color.
    /// </summary>
    void PlayerToMenu(int index)
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isControllingMenu)
            {
                return;
            }
        }

        if (isCountingDown)
        {
            StopCountdownAndUnready(index);
        }

        //Check to see if we are a driver already, if so set name / bools etc
        if (ListPlayers[index].isControllingMenu == false)
        {
            UnReadyCar(index);

            ListPlayers[index].isControllingMenu = true;
            // The slot's name area reads "In Menu" until UpdatePlayer redraws it.
            MenuLocal.I.PlayerSlots[index].DriverTeamNames.text = "\n In Menu";

            ShowMenu();
            eventSys.SetSelectedGameObject(IsShowingOnline ? FirstOnlineObject : FirstOfflineObject);

            MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(false);
            
            // Requires the selected first item to carry a Text component.
            eventSys.currentSelectedGameObject.GetComponent<Text>().color = ListPlayers[index].Team.Color;
        }
    }

    /// <summary>
    /// Releases the first slot found owning the menu and reports whether one was found.
    /// </summary>
    bool PlayerReturnFromMenu()
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isControllingMenu)
            {
                PlayerReturnFromMenu(i);
                return true;                
            }
        }

        return false;
    }

    /// <summary>
    /// Restores the slot's arrows, clears the selection, redraws the slot and slides the menu out.
    /// Returns false without changes if the slot did not own the menu.
    /// </summary>
    bool PlayerReturnFromMenu(int index)
    {
        if (ListPlayers[index].isControllingMenu)
        {
            MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(true);
            ListPlayers[index].isControllingMenu = false;
            eventSys.SetSelectedGameObject(null);
            UpdatePlayer(index);
            HideMenu();

            // Resets item text tints to white. Without a true argument, only active children are
            // reached.
            Text[] tt = MenuItems.transform.GetComponentsInChildren<Text>();
            foreach (var item in tt)
            {
                item.color = Color.white;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Start toggles ownership. A non-owner takes the menu. An owner in the track grid goes back to
    /// the items. An owner elsewhere gives the menu up, but not while settings or modifiers are
    /// open.
    /// </summary>
    void DoStart(int index)
    {
        if (!ListPlayers[index].isControllingMenu)
        {
            PlayerToMenu(index);
        }
        else if (isChoosingTracks)
        {
            ReturnFromTrackSelection(true);
        }
        else if (!IsShowingSettings && !isChoosingTracks && !IsChoosingModifiers)
        {
            PlayerReturnFromMenu(index);
        }
    }

    //we are going to keep these two separate for keyboard and controller for now
    void DoSubmit(int index)
    {
        // Submit priority: modifiers click the selected Button, then the track grid goes to the
        // highlighted track, then the menu owner clicks the selection. Any other joined player
        // toggles their ready state.
        if (IsChoosingModifiers)
        {
            eventSys.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
        }

        else if (isChoosingTracks)
        {
            GoToDisplayedTrack();
        }
        else
        {
            //is in menu
            if (ListPlayers[index].isControllingMenu)
            {
                eventSys.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
                TutorialSuggest.SetActive(false);
            }

            else
            {
                //Suppress if they are still joining
                if (!ListPlayers[index].Ready)
                {
                    // Online, readying is blocked while players or the race are still joining. The
                    // countdown check runs only offline.
                    if (InNetLobby)
                    {
                        if (NetMain.I.PlayersJoining || NetMain.I.JoiningRace)
                        {
                            return;
                        }
                    }
                    // ReadyCar also releases the menu if this slot owned it.
                    ReadyCar(index);
                    if (!InNetLobby)
                    {
                        CheckReadyToStartCountdown();
                    }
                }

                else
                {
                    // Unreadying during a countdown stops it, so the race cannot start without
                    // this car.
                    UnReadyCar(index);

                    if (isCountingDown)
                    {
                        StopCountdown();
                    }
                }
            }
        }//end of NOT tracking choosing
    }

    /// <summary>
    /// Cancel steps back one layer: ignored in settings, then close modifiers, then close the grid,
    /// then release the menu. After that it stops the countdown, or unreadies, or finally removes
    /// the car from its slot.
    /// </summary>
    void DoCancel(int index)
    {
        if (IsShowingSettings)
        {
            return;
        }

        if (IsChoosingModifiers)
        {
            IsChoosingModifiers = false;
            eventSys.SetSelectedGameObject(null);

            UpdateMenuItemColors(index);

            //re-hide weather
            RaceControl.I.UpdateWeather(true, WeatherState.clear);
        }

        else if (isChoosingTracks)
        {
            ReturnFromTrackSelection(true);
        }

        else if (ListPlayers[index].isControllingMenu)
        {
            PlayerReturnFromMenu(index);
        }

        else if (isCountingDown)
        {
            StopCountdownAndUnready(index);
        }

        else if (ListPlayers[index].Ready)
        {
            UnReadyCar(index);
        }

        else if (ListPlayers[index].Active)
        {
            DeactivateCar(index);
        }
    }

    void DoFaceLeft(int index)
    {
        if (IsChoosingModifiers || IsShowingSettings)
        {
            return;
        }
    }

    /// <summary>
    /// Menu entries are matched by GameObject name, so renaming "item_laps_m", "item_conditions_m"
    /// or the privacy object in the scene breaks these branches. After those come settings, grid
    /// navigation and, for joined players only, team swapping.
    /// </summary>
    void DoPressRight(int index)
    {
        if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.name == "item_laps_m")
        {
            //Not allowed when you are in online lobby, as a client
            if (NetMain.I.IsOnline)
            {
                if (!NetMain.I.isHost)
                {
                    return;
                }
            }

            // ClickLaps and ClickWeather repeat the same host check internally.
            ClickLaps();
        }
        else if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.name == "item_conditions_m")
        {
            //Not allowed when you are in online lobby, as a client
            if (NetMain.I.IsOnline)
            {
                if (!NetMain.I.isHost)
                {
                    return;
                }
            }


            ClickWeather();
        }
        else if(eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.name == LobbyPrivacy.name)
        {
            //Not allowed when you are in online lobby, as a client
            if (NetMain.I.IsOnline)
            {
                if (!NetMain.I.isHost)
                {
                    return;
                }
            }
            DoSetLobbyPrivacy();
        }

        //Settings stuff
        else if (IsShowingSettings)
        {
            // Settings entries are told apart by comparing names against SettingsMain's Text
            // objects. For window size and the volumes, false is passed here and true from
            // DoPressLeft.
            GameObject go = eventSys.currentSelectedGameObject;

            if (go.name == SettingsMain.I.TextFullscreen.gameObject.name)
            {
                SettingsMain.I.ClickFullScreen();
            }
            else if (go.name == SettingsMain.I.TextWindowSize.gameObject.name)
            {
                SettingsMain.I.ClickWindowSize(false);
            }
            else if (go.name == SettingsMain.I.TextEffectsVolume.gameObject.name)
            {
                SettingsMain.I.ClickEffectsVolume(false);
            }
            else if (go.name == SettingsMain.I.TextMusicVolume.gameObject.name)
            {
                SettingsMain.I.ClickMusicVolume(false);
            }
            else if (go.name == SettingsMain.I.TextVisualQuality.gameObject.name)
            {
                SettingsMain.I.ClickVisualQuality();
            }
            else if (go.name == SettingsMain.I.TextVibration.gameObject.name)
            {
                SettingsMain.I.ClickControllerVibration();
            }

        }

        //Select tracks to, grid style
        else if (isChoosingTracks)
        {
            clickHigh.Play();
            if (eventSys.currentSelectedGameObject)
            {
                // Moves to the neighbor from the grid's Unity navigation setup; if nothing is
                // selected, it starts from the first child.
                eventSys.SetSelectedGameObject(eventSys.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight().gameObject);
            }
            else
            {
                eventSys.SetSelectedGameObject(TrackGrid.transform.GetChild(0).gameObject);
            }
        }

        //Swap Teams
        else if (index == -1)
        {
            // The Escape-menu keyboard has no slot, so it stops before the team swap.
            return;
        }
        else if (ListPlayers[index].Active && !ListPlayers[index].Ready && !ListPlayers[index].isControllingMenu)
        {
            // Only an active, unready slot not owning the menu can swap, starting from its current
            // team's position in ListTeams.
            ListPlayers[index].Team = GetNextTeamRight(ListTeams.IndexOf(ListPlayers[index].Team));
            UpdatePlayer(index);

            //So that no noisy tick sound when too many people chose the same color already
            if (NumPlayers < 4)
            {
                // The tick sound plays only while fewer than four local drivers are joined.
                clickHigh.Play();
            }
        }
    }

    void DoPressLeft(int index)
    {
        if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.name == "item_laps_m")
        {
            //Not allowed when you are in online lobby, as a client
            if (NetMain.I.IsOnline)
            {
                if (!NetMain.I.isHost)
                {
                    return;
                }
            }

            // Laps count down and wrap from 1 to 12, for example 1 becomes 0 and is then reset to
            // 12.
            BaseInfo.I.NumLaps--;
            if (BaseInfo.I.NumLaps < 1)
            {
                BaseInfo.I.NumLaps = 12;
            }
            TextLaps.text = LapsString();
        }
        else if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.name == "item_conditions_m")
        {
            //Not allowed when you are in online lobby, as a client
            if (NetMain.I.IsOnline)
            {
                if (!NetMain.I.isHost)
                {
                    return;
                }
            }

            // Steps backward through WeatherSetting, wrapping from clear to random.
            if (BaseInfo.I.WeatherSetting == WeatherSetting.clear)
            {
                BaseInfo.I.WeatherSetting = WeatherSetting.random;
            }
            else
            {
                BaseInfo.I.WeatherSetting--;
            }

            UpdateWeatherText();
        }
        else if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.name == LobbyPrivacy.name)
        {
            //Not allowed when you are in online lobby, as a client
            if (NetMain.I.IsOnline)
            {
                if (!NetMain.I.isHost)
                {
                    return;
                }
            }
            DoSetLobbyPrivacy();
        }


        else if (IsShowingSettings)
        {
            GameObject go = eventSys.currentSelectedGameObject;

            if (go.name == SettingsMain.I.TextFullscreen.gameObject.name)
            {
                SettingsMain.I.ClickFullScreen();
            }
            else if (go.name == SettingsMain.I.TextWindowSize.gameObject.name)
            {
                SettingsMain.I.ClickWindowSize(true);
            }
            else if (go.name == SettingsMain.I.TextEffectsVolume.gameObject.name)
            {
                SettingsMain.I.ClickEffectsVolume(true);
            }
            else if (go.name == SettingsMain.I.TextMusicVolume.gameObject.name)
            {
                SettingsMain.I.ClickMusicVolume(true);
            }
            else if (go.name == SettingsMain.I.TextVisualQuality.gameObject.name)
            {
                SettingsMain.I.ClickVisualQuality();
            }
            else if (go.name == SettingsMain.I.TextVibration.gameObject.name)
            {
                SettingsMain.I.ClickControllerVibration();
            }


        }

        //Select tracks to, grid style
        else if (isChoosingTracks)
        {
            clickLow.Play();
            if (eventSys.currentSelectedGameObject)
            {
                eventSys.SetSelectedGameObject(eventSys.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnLeft().gameObject);
            }
            else
            {
                eventSys.SetSelectedGameObject(TrackGrid.transform.GetChild(0).gameObject);
            }
        }

        //Swap Teams
        else if (index == -1)
        {
            return;
        }
        else if (ListPlayers[index].Active && !ListPlayers[index].Ready && !ListPlayers[index].isControllingMenu)
        {
            ListPlayers[index].Team = GetNextTeamLeft(ListTeams.IndexOf(ListPlayers[index].Team));
            UpdatePlayer(index);

            //So that no noisy tick sound when too many people chose the same color already
            if (NumPlayers < 4)
            {
                clickLow.Play();
            }

        }
    }

    /// <summary>
    /// Up while modifiers are open always selects laps. In the grid it follows navigation. Only the
    /// Escape-menu keyboard (-1) or the menu owner can move through items; other players' up
    /// presses do nothing.
    /// </summary>
    void DoPressUp(int index)
    {
        if (IsChoosingModifiers)
        {
            eventSys.SetSelectedGameObject(TextLaps.gameObject);
            UpdateMenuItemColors (index);
        }


        //Select tracks to, grid style
        else if (isChoosingTracks)
        {
            clickHigh.Play();
            if (eventSys.currentSelectedGameObject)
            {
                eventSys.SetSelectedGameObject(eventSys.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp().gameObject);
            }
            else
            {
                eventSys.SetSelectedGameObject(TrackGrid.transform.GetChild(0).gameObject);
            }
        }

        //Allow navigating menus
        else if (index == -1 || ListPlayers[index].isControllingMenu)
        {
            //Enforce picking a first selected item for main parts, Driver 1 only
            if (eventSys.currentSelectedGameObject == null)
            {
                // With nothing selected, the first press only picks the current screen's first
                // item and does not move.
                if (IsShowingSettings)
                {
                    eventSys.SetSelectedGameObject(SettingsMain.I.TextVisualQuality.gameObject);
                }
                else if (IsShowingOnline)
                {
                    eventSys.SetSelectedGameObject(FirstOnlineObject);
                }
                else
                {
                    eventSys.SetSelectedGameObject(FirstOfflineObject);
                }
            }

            //if something is selected, just do a regular up
            else
            {
                //Do something special for the window size option
                Selectable sel = eventSys.currentSelectedGameObject.GetComponent<Selectable>();
                // Passes true to SettingsMain.UpdateSettings before moving away from the window
                // size entry.
                if (IsShowingSettings && sel.name == SettingsMain.I.TextWindowSize.name)
                {
                    SettingsMain.I.UpdateSettings (true);
                }

                //force override when on conditions
                if (sel.name == "item_conditions_m" && IsShowingOnline)
                {
                   // Online wrap rules: up from conditions goes to LastOnlineObject and up from
                   // online tracks goes to laps. DoPressDown holds the inverse pair, so the online
                   // list loops.
                   eventSys.SetSelectedGameObject(LastOnlineObject);
                }

                //force override when on online tracks
                else if(sel.name == "item_onlineTracks_m" && IsShowingOnline)
                {
                    eventSys.SetSelectedGameObject(TextLaps.gameObject);
                }

                else
                {
                    eventSys.SetSelectedGameObject(sel.FindSelectableOnUp().gameObject);
                }
            }

            UpdateMenuItemColors(index);
            clickHigh.Play();
        }
    }

    /// <summary>
    /// Same routing as DoPressUp, but with an extra final branch. A joined player who does not own
    /// the menu uses down to change steering control mode.
    /// </summary>
    void DoPressDown(int index)
    {
        if (IsChoosingModifiers)
        {
            eventSys.SetSelectedGameObject(TextWeather.gameObject);
            UpdateMenuItemColors (index);
        }

        //Select tracks to, grid style
        else if (isChoosingTracks)
        {
            clickLow.Play();
            if (eventSys.currentSelectedGameObject)
            {
                eventSys.SetSelectedGameObject(eventSys.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown().gameObject);
            }
            else
            {
                eventSys.SetSelectedGameObject(TrackGrid.transform.GetChild(0).gameObject);
            }
        }

        //Allow navigating menus
        else if (index == -1 || ListPlayers[index].isControllingMenu)
        {
            //Enforce picking a first selected item for main parts, Driver 1 only
            if (eventSys.currentSelectedGameObject == null)
            {
                if (IsShowingSettings)
                {
                    eventSys.SetSelectedGameObject(SettingsMain.I.TextVisualQuality.gameObject);
                }
                else if (IsShowingOnline)
                {
                    eventSys.SetSelectedGameObject(FirstOnlineObject);
                }
                else
                {
                    eventSys.SetSelectedGameObject(FirstOfflineObject);
                }
            }

            //if something is selected, just do a regular down
            else
            {
                //Do something special for the window size option
                Selectable sel = eventSys.currentSelectedGameObject.GetComponent<Selectable>();
                if (IsShowingSettings && sel.name == SettingsMain.I.TextWindowSize.name)
                {
                    SettingsMain.I.UpdateSettings (true);
                }

                //Force a certain item as top of list
                if (sel.name == "item_laps_m" && IsShowingOnline)
                {
                    // Online wrap rules: down from laps goes to FirstOnlineObject and down from
                    // online return goes to weather.
                    eventSys.SetSelectedGameObject(FirstOnlineObject);
                }
                else if(sel.name == "item_onlineReturn_m" && IsShowingOnline)
                {
                    eventSys.SetSelectedGameObject(TextWeather.gameObject);
                }

                else
                {
                    eventSys.SetSelectedGameObject(sel.FindSelectableOnDown().gameObject);
                }

            }

            UpdateMenuItemColors(index);
            clickLow.Play();
        }
        //Change Control Mode
        else
        {
            // Control mode is locked during a countdown and for the keyboard driver.
            if (isCountingDown)
            {
                return;
            }

            if (ListPlayers[index].rewiredIndex == KeyboardIndex)
            {
                return;
            }

            clickLow.Play();

            //First, just make the icon show up if controller
            if (!MenuLocal.I.PlayerSlots[index].SteeringModeThumbstick.gameObject.activeSelf)
            {
                // The first press only reveals the steering icons; later presses switch between
                // controller and screen modes.
                MenuLocal.I.PlayerSlots[index].SteeringModeThumbstick.gameObject.SetActive(true);
                MenuLocal.I.PlayerSlots[index].SteeringModeArrows.gameObject.SetActive(true);
            }

            //Regular old controller
            else if (ListPlayers[index].ControlMode == CarControlMode.controller)
            {
                ListPlayers[index].ControlMode = CarControlMode.screen;
                // Screen mode turns the stick icon 135 degrees about the z axis; controller mode
                // resets it to identity.
                ListPlayers[index].stickDisplayOrientation = Quaternion.AngleAxis(90 + 45, new Vector3(0, 0, 1));
            }
            //Mouse (or on screen analog stick)
            else if (ListPlayers[index].ControlMode == CarControlMode.screen)
            {
                ListPlayers[index].ControlMode = CarControlMode.controller;
                ListPlayers[index].stickDisplayOrientation = Quaternion.identity;
            }




        }
    }

    /// <summary>
    /// Reuses the last menu user, so callers that have no slot keep that user's highlight color.
    /// </summary>
    public void UpdateMenuItemColors()
    {
        UpdateMenuItemColors(LastPlayerMenuIndex);
    }

    /// <summary>
    /// All SelectedUI texts, including inactive ones, turn gray if showDisabled and white
    /// otherwise. Each call records playerIndex as the last menu user.
    /// </summary>
    void UpdateMenuItemColors(int playerIndex)
    {
        LastPlayerMenuIndex = playerIndex;

        //Disabled Items
        SelectedUI[] StatusItems = OfflineStatusItems.transform.GetComponentsInChildren<SelectedUI> (true);
        foreach (var item in StatusItems)
        {
            if (item.showDisabled)
            {
                item.GetComponent<Text>().color = ItemGray;
            }
            else
            {
                item.GetComponent<Text>().color = ItemWhite;
            }
        }
        SelectedUI[] Items = MenuItems.transform.GetComponentsInChildren<SelectedUI>(true);
        foreach (var item in Items)
        {
            if (item.showDisabled)
            {
                item.GetComponent<Text>().color = ItemGray;
            }
            else
            {
                item.GetComponent<Text>().color = ItemWhite;
            }
        }

        //Are you a team-owner or not? If are just a menu-navigator, return here with defaults
        if (playerIndex == -1)
        {
            // The Escape-menu keyboard gets only the gray and white defaults, with no team-colored
            // highlight.
            return;
        }

        SettingsMain.I.ClearItemsWhite();

        //Selected Items pop out with owner's color
        if (eventSys.currentSelectedGameObject && eventSys.currentSelectedGameObject.GetComponent<Text>())
        {
            // The selected item, if it has a Text, takes the acting player's team color.
            eventSys.currentSelectedGameObject.GetComponent<Text>().color = ListPlayers[playerIndex].Team.Color;
        }
    }
    #endregion

    #region PlayerHandling

    /// <summary>
    /// Marks the slot ready, swaps the arrows for smoke, and releases the menu if this slot owned
    /// it.
    /// </summary>
    void ReadyCar(int index)
    {
        ListPlayers[index].Ready = true;
        MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(false);
        MenuLocal.I.PlayerSlots[index].Smoke.gameObject.SetActive(true);

        PlayerReturnFromMenu(index);
    }

    void UnReadyCar(int index)
    {
        ListPlayers[index].Ready = false;
        MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(true);
        MenuLocal.I.PlayerSlots[index].Smoke.gameObject.SetActive(false);
    }

    /// <summary>
    /// Network variant: the same visuals with no menu release, since network slots never own the
    /// menu.
    /// </summary>
    void ReadyNetCar(int index)
    {
        ListPlayers[index].Ready = true;
        MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(false);
        MenuLocal.I.PlayerSlots[index].Smoke.gameObject.SetActive(true);
    }

    /// <summary>
    /// Arrows stay hidden, matching UpdatePlayer hiding them for network slots.
    /// </summary>
    void UnReadyNetCar(int index)
    {
        ListPlayers[index].Ready = false;
        MenuLocal.I.PlayerSlots[index].Smoke.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the slot's arrows and names, makes the items fully opaque and stops the legend's
    /// animator.
    /// </summary>
    void ActivateCar(int index)
    {
        ListPlayers[index].Active = true;
        MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(true);

        //Set up and enable name displays
        MenuLocal.I.PlayerSlots[index].DriverTeamNames.gameObject.SetActive(true);
        MenuLocal.I.PlayerSlots[index].DriverTeamNames.enabled = true;

        MenuItems.GetComponent<CanvasGroup>().alpha = 1;
        LegendAccept.GetComponent<Animator>().Stop();
    }

    /// <summary>
    /// Returns the slot to the free state that AddPlayer and AddNetworkCar look for (rewiredIndex
    /// -1). Identity fields, control mode and icons are reset, and the display car switches to the
    /// unlit mesh at the same index.
    /// </summary>
    void DeactivateCar(int index)
    {
        // Only local slots count toward NumPlayers.
        if (!ListPlayers[index].isNetwork)
        {
            NumPlayers--;
        }

        UnReadyCar(index);        
        ListPlayers[index].Active = false;
        ListPlayers[index].Ready = false;
        MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(false);
        ListPlayers[index].Team = new Team();
        
        

        // Freeing the keyboard slot turns the Escape menu back on.
        if (ListPlayers[index].isUsingKeyboard)
        {
            KeyboardPlayerActive = false;
        }
        ListPlayers[index].rewiredIndex = -1;
        ListPlayers[index].SteamID = 0;
        ListPlayers[index].NetIndex = -1;
        ListPlayers[index].isNetwork = false;
        ListPlayers[index].ControlMode = CarControlMode.controller;
        ListPlayers[index].stickDisplayOrientation = Quaternion.identity;

        MenuLocal.I.PlayerSlots[index].DisplayCar.GetComponent<MeshFilter>().sharedMesh = UnlitCars[index].GetComponent<MeshFilter>().sharedMesh;

        //Set driver names to blank
        MenuLocal.I.PlayerSlots[index].DriverTeamNames.text = string.Empty;

        MenuLocal.I.PlayerSlots[index].SteeringModeThumbstick.gameObject.SetActive(false);
        MenuLocal.I.PlayerSlots[index].SteeringModeArrows.gameObject.SetActive(false);

        // When one local driver is left, every local car is unreadied. For example, two local
        // drivers with one leaving brings NumPlayers to 1.
        if (NumPlayers == 1)
        {
            UnreadyAllCars();
            
        } 
    }

    /// <summary>
    /// The first check works because a destroyed Unity object compares equal to null. The handler
    /// acts only while RaceControl is paused.
    /// </summary>
    public void OnControllerConnect(ControllerStatusChangedEventArgs args)
    {
        //still subscribed after its scene was unloaded
        if (!this)
        {
            return;
        }

        // Outside the paused race state, connection changes are ignored here.
        if (RaceControl.I.State != RaceState.paused)
        {
            return;
        }

        controllerWarning.SetActive(false);
    }

    public void OnControllerDisconnect(ControllerStatusChangedEventArgs args)
    {
        //still subscribed after its scene was unloaded
        if (!this)
        {
            return;
        }

        if (RaceControl.I.State != RaceState.paused)
        {
            return;
        }

        // Looks up the slot whose rewiredIndex equals the event's controllerId.
        if (GetPlayerIndexFromController(args.controllerId) != -1)
        {
            if (isCountingDown)
            {
                StopCountdown();
            }

            int index = GetPlayerIndexFromController(args.controllerId);
            // The order matters: stop the countdown, release the menu and snap it hidden, drop to
            // offline if this was the last local driver, free the slot, then unready every local
            // car.
            if (PlayerReturnFromMenu(index))
            {
                HideMenuItemsQuick();
            }

            if (NumPlayers == 1)
            {
                DoReturnOffline();
            }

            DeactivateCar(index);

            UnreadyAllCars();
        }
    }


    //Handling network players showing here in the menu
    
    //Simply resets all local ones to unready
    public void UnreadyAllCars()
    {
        // UnReadyCar also brings back the slot's arrows and hides its smoke.
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].Ready && !ListPlayers[i].isNetwork)
            {
                UnReadyCar(i);
            }
        }
    }

    //Menu Status / Following

    public void SetNetworkTrue()
    {
        InNetLobby = true;
    }

    /// <summary>
    /// Leaving the network clears the shared net team names, hides the joining and searching
    /// overlays, and re-enables all items. It then removes network slots and resets local slots'
    /// NetIndex to -1.
    /// </summary>
    public void SetNetworkFalse()
    {
        InNetLobby = false;
        ResetNetTeams();
        

        JoiningLobbyOverride.SetActive(false);
        JoiningRace.SetActive(false);
        SearchingDrivers.SetActive(false);

        UpdateMenuItemColors();
        SetAllItemsEnabled();

        RemoveAllNetworkPlayers();

        LobbyReturn.text = "Return";

        foreach (var item in ListPlayers)
        {
            if(item.isNetwork == false)
            {
                item.NetIndex = -1;
            }
        }
    }

    public bool GetNetLobby()
    {
        return InNetLobby;
    }

    //Adding/updating/removing network players...
    public void AddNetworkCar(int netID, ulong steamID, string name)
    {
        // Claims the first free slot. rewiredIndex 1000 marks the slot taken, and no Rewired
        // player index in the loop reaches that value. The team comes from ListNetTeams at the
        // same slot index, with the network name written into Team.Name. If no slot is free, the
        // call has no effect.
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].rewiredIndex < 0)
            {
                ListPlayers[i].rewiredIndex = 1000;
                ListPlayers[i].Team = ListNetTeams[i];
                ListPlayers[i].Team.Driver = string.Empty;
                ListPlayers[i].Team.Name = name;
                ListPlayers[i].isNetwork = true;

                ListPlayers[i].SteamID = steamID;
                ListPlayers[i].NetIndex = netID;

                UpdatePlayer(i);

                //Do a name check
                for (int j = 0; j < MenuLocal.I.PlayerSlots.Count; j++)
                {
                    if (MenuLocal.I.PlayerSlots[i].DriverTeamNames.text == name)
                    {
                        name += " (1)";
                    }
                }

                // Active is set after UpdatePlayer has drawn the slot.
                ListPlayers[i].Active = true;

                return;
            }
        }

    }

    /// <summary>
    /// Every network slot with a matching NetIndex is freed; the overload below matches on SteamID
    /// instead.
    /// </summary>
    public void RemoveNetPlayer(int netIndex)
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isNetwork && ListPlayers[i].NetIndex == netIndex)
            {
                DeactivateCar(i);
            }
        }
    }

    public void RemoveNetPlayer(ulong steamID)
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isNetwork && ListPlayers[i].SteamID == steamID)
            {
                DeactivateCar(i);
            }
        }
    }

    /// <summary>
    /// Frees each network slot through DeactivateCar, which leaves NumPlayers unchanged for them.
    /// </summary>
    public void RemoveAllNetworkPlayers()
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isNetwork)
            {
                DeactivateCar(i);
            }
        }
    }


    /// <summary>
    /// Marks every matching network slot ready, then reevaluates overall readiness.
    /// </summary>
    public void ReadyNetPlayer(int netIndex)
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isNetwork && ListPlayers[i].NetIndex == netIndex)
            {
                ReadyNetCar(i);
            }
        }

        NetCheckAllReady();
    }

    /// <summary>
    /// Only slots that are currently ready are changed.
    /// </summary>
    public void UnReadyNetPlayer(int netIndex)
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].isNetwork && ListPlayers[i].NetIndex == netIndex && ListPlayers[i].Ready)
            {
                UnReadyNetCar(i);
            }
        }
    }

    /// <summary>
    /// Computes whether every active slot is ready.
    /// </summary>
    void NetCheckAllReady()
    {
        bool allready = true;

        //List of all currently active players
        List<Player> activePlayers = ListPlayers.Where(x => x.Active).ToList();

        foreach (var item in activePlayers)
        {
            if (!item.Ready)
            {
                allready = false;
            }
        }

        // Fewer than two active slots, or no network slot among them, counts as not all ready.
        if (activePlayers.Count <= 1)
        {
           allready = false;
        }

        if (activePlayers.Where(x => x.isNetwork).Count() == 0)
        {
            allready = false;
        }
    }
    #endregion

    //Helper methods    
    int GetPlayerIndexFromController(int index)
    {
        // Linear scan returning the first slot whose rewiredIndex matches. Free slots hold -1, so
        // only non-negative indices are meaningful here.
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].rewiredIndex == index)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Stores the lobby id and shows the joining overlay until Escape clears it.
    /// </summary>
    public void SetLobbyJoinOverride(ulong lobbyId)
    {
        LobbyToJoin = lobbyId;
        JoinLobbyOnAddCar = true;
        JoiningLobbyOverride.SetActive(true);                
    }

    //Player Joining Menu Stuff_____
    int AddPlayer(int controlIndex)
    {
        // Takes the first free slot, binds the controller, gives it the first unused team,
        // activates and draws it, and counts it as local. Returns the slot index, or -1 when all
        // slots are taken.
        controllerWarning.SetActive(false);

        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].rewiredIndex < 0)
            {
                ListPlayers[i].rewiredIndex = controlIndex;

                //Assign keyboard bool here for keyboard player
                if (controlIndex == KeyboardIndex)
                {
                    KeyboardPlayerActive = true;
                }

                ListPlayers[i].Team = GetFirstNewTeam();
                ActivateCar(i);
                UpdatePlayer(i);
                NumPlayers++;
                

                return i;
            }
        }
        return -1;
    }    

    /// <summary>
    /// Redraws a slot from its team: the car mesh from Team.car, and the names as the driver, a
    /// newline, then the team name. Screen mode shows the steering icons, and network slots hide
    /// both arrows and icons.
    /// </summary>
    void UpdatePlayer(int index)
    {
        //Display Cars
        MenuLocal.I.PlayerSlots[index].DisplayCar.GetComponent<MeshFilter>().sharedMesh = ListPlayers[index].Team.car.GetComponent<MeshFilter>().sharedMesh;
        MenuLocal.I.PlayerSlots[index].DriverTeamNames.text = ListPlayers[index].Team.Driver + "\n" + ListPlayers[index].Team.Name;

        
        if (ListPlayers[index].ControlMode == CarControlMode.screen)
        {
            MenuLocal.I.PlayerSlots[index].SteeringModeThumbstick.gameObject.SetActive(true);
            MenuLocal.I.PlayerSlots[index].SteeringModeArrows.gameObject.SetActive(true);
        }

        //Hide arrows for network players
        if (ListPlayers[index].isNetwork)
        {
            MenuLocal.I.PlayerSlots[index].Arrows.gameObject.SetActive(false);

            MenuLocal.I.PlayerSlots[index].SteeringModeThumbstick.gameObject.SetActive(false);
            MenuLocal.I.PlayerSlots[index].SteeringModeArrows.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Used after ListPlayers is replaced from MenuData. It redraws the active slots, clears
    /// ownership everywhere, recounts local drivers and keyboard use, and unreadies everyone.
    /// </summary>
    public void UpdatePlayersOnLoad()
    {
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].Active)
            {
                ActivateCar(i);
                UpdatePlayer(i);
            }

            //to clear menu-owner status
            ListPlayers[i].isControllingMenu = false;
        }

        NumPlayers = ListPlayers.Count(x => x.Active && !x.isNetwork);
        KeyboardPlayerActive = ListPlayers.Any(x => x.Active && x.isUsingKeyboard);

        UnreadyAllCars();
    }    

    /// <summary>
    /// The countdown starts only if at least one slot is active and every active slot is ready. For
    /// example, three active with two ready does not start it.
    /// </summary>
    public void CheckReadyToStartCountdown()
    {
        bool allready = true;

        //List of all currently active players
        List<Player> activePlayers = ListPlayers.Where(x => x.Active).ToList();

        foreach (var item in activePlayers)
        {
            if (!item.Ready)
            {
                allready = false;
            }
        }

        if (activePlayers.Count == 0)
        {
            allready = false;
        }

        //Logic for if everyne surrounding us is ready
        if (allready)
        {
            //Copy lists to the 'next' instance
            MenuData.ListPlayers = this.ListPlayers;

            // MenuData.ListPlayers now refers to this same list object, not a copy.
            StartCountdown();
        }
    }

    /// <summary>
    /// Returns the first team in shuffled order whose Name appears on no slot, free slots included.
    /// If all names are taken, it returns a new Team.
    /// </summary>
    public Team GetFirstNewTeam()
    {
        for (int i = 0; i < ListTeams.Count; i++)
        {
            bool isFree = true;
            for (int j = 0; j < ListPlayers.Count; j++)
            {
                if (ListPlayers[j].Team.Name == ListTeams[i].Name)
                {
                    isFree = false;
                }
            }
            if (isFree)
            {
                return ListTeams[i];
            }
        }

        return new Team();
    }

    public Team GetNextTeamRight(int index)
    {
        // With four active slots, team swapping is frozen and the current team is returned.
        if (ListPlayers.Where(x => x.Active).Count() == 4)
        {
            return ListTeams[index];
        }


        // Wraps before stepping. For example, with six teams, index 5 becomes -1, so ListTeams[0]
        // is checked next.
        if (index >= (ListTeams.Count - 1))
        {
            index = -1;
        }

        bool isFree = true;
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].Team.Name == ListTeams[index + 1].Name)
            {
                isFree = false;
            }
        }

        if (isFree)
        {
            return ListTeams[index + 1];
        }
        else
        {
            // Recurses from the taken team's index. Termination relies on at least one team Name
            // being unused across the slots.
            return GetNextTeamRight(index + 1);
        }

    }

    /// <summary>
    /// Mirror of GetNextTeamRight: index 0 or below becomes Count, so ListTeams[Count - 1] is
    /// checked next.
    /// </summary>
    public Team GetNextTeamLeft(int index)
    {
        if (ListPlayers.Where(x => x.Active).Count() == 4)
        {
            return ListTeams[index];
        }


        if (index <= 0)
        {
            index = ListTeams.Count;
        }

        bool isFree = true;
        for (int i = 0; i < ListPlayers.Count; i++)
        {
            if (ListPlayers[i].Team.Name == ListTeams[index - 1].Name)
            {
                isFree = false;
            }
        }

        if (isFree)
        {
            return ListTeams[index - 1];
        }
        else
        {
            return GetNextTeamLeft(index - 1);
        }

    }


    /// <summary>
    /// Blanks Driver and Name on BaseInfo's network teams, the objects AddNetworkCar writes network
    /// names into.
    /// </summary>
    public void ResetNetTeams()
    {
        foreach (var item in BaseInfo.I.ListAllNetTeams)
        {
            item.Driver = string.Empty;
            item.Name = string.Empty;
        }
    }


    public void StartCountdown()
    {
        isCountingDown = true;
        // Starts at 3.99 so the truncated display begins at 3.
        timer = timerStart;
        CountdownText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Used when a player backs out mid-countdown, so that player is also unready.
    /// </summary>
    public void StopCountdownAndUnready(int playerIndex)
    {
        UnReadyCar(playerIndex);
        StopCountdown();        
    }


    /// <summary>
    /// Resets the timer and hides the countdown text.
    /// </summary>
    void StopCountdown()
    {
        isCountingDown = false;
        timer = timerStart;
        CountdownText.text = 5.ToString();
        CountdownText.gameObject.SetActive(false);
    }



    /// <summary>
    /// Hands the live slot list to MenuData and sets LoadFromData, so the next LoadMenu restores
    /// these players.
    /// </summary>
    void LoadInfoToData()
    {
        //for Online Play, this is only ONCE the players have accepted invite and chosen race....
        MenuData.ListPlayers = this.ListPlayers;
        MenuData.LoadFromData = true;
    }

    /// <summary>
    /// Display name for each WeatherSetting value. Any other value falls through to the error
    /// string.
    /// </summary>
    public string WeatherToString(WeatherSetting w)
    {
        if (w == WeatherSetting.clear)
        {
            return "Clear Skies";
        }
        else if (w == WeatherSetting.lightRain)
        {
            return "Light Rain";
        }
        else if (w == WeatherSetting.heavyRain)
        {
            return "Heavy Rain";
        }
        else if (w == WeatherSetting.random)
        {
            return "Random";
        }

        return "error weather";
    }

}
