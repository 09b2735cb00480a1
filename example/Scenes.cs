/*
 * The host's part of Unity's scenes: builds the objects that the editor would hold (the persistent
 * base object, the track scenes "hippodrome" and "desert city", and "tutorial") and sets what the
 * inspector would set, with the plainest values that let every job happen. Missing art is a blank
 * placeholder: named meshes, sprites and materials with no content.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Example
{
    /// <summary>
    /// Builds every scene object in code under an inactive root, fills the fields the game's
    /// components read, and activates the root last, so Unity runs their Awake only after setup.
    /// BuildBase makes the persistent Base object: teams, car tuning, sound, the track list and a
    /// hidden holder for mesh and audio prefabs. It must run first, because AudioPrefab needs that
    /// holder and BuildMenu reads the track list through BaseInfo.I. BuildTrack and BuildTutorial
    /// share BuildRace, which lays out the cameras, race UI, pause menu, track extents and one car
    /// per driver. Each car drives its own copy of the same Bézier loop. Small helpers create
    /// RectTransform UI objects, wire menu buttons and link their up/down navigation.
    /// </summary>
    public static class Scenes
    {
        // The track: a rounded rectangle driven counter-clockwise seen from above. Anchor 0 is the
        // finish line; odd anchors start the four corners, even anchors the straights.
        const float HalfWidth = 60f, HalfDepth = 40f, Radius = 20f, TrackHalf = 5f;

        /// <summary>
        /// Ten anchors, with the first and last both at (0, 0, -40), give nine segments that close
        /// the loop. Segments 0 and 8 are the two halves of the bottom straight, split by the
        /// finish line. Segment 1 is the first corner, from (40, 0, -40) to (60, 0, -20).
        /// </summary>
        static readonly Vector3[] Anchors =
        {
            new Vector3(0, 0, -HalfDepth),
            new Vector3(HalfWidth - Radius, 0, -HalfDepth),
            new Vector3(HalfWidth, 0, -HalfDepth + Radius),
            new Vector3(HalfWidth, 0, HalfDepth - Radius),
            new Vector3(HalfWidth - Radius, 0, HalfDepth),
            new Vector3(-HalfWidth + Radius, 0, HalfDepth),
            new Vector3(-HalfWidth, 0, HalfDepth - Radius),
            new Vector3(-HalfWidth, 0, -HalfDepth + Radius),
            new Vector3(-HalfWidth + Radius, 0, -HalfDepth),
            new Vector3(0, 0, -HalfDepth)
        };

        // Corner 3 allows only second gear (index 1), so a car in third spins and in top gear crashes.
        static readonly List<int> MaxGears = new List<int> { 3, 2, 3, 1, 3, 2, 3, 2, 3, 3 };

        // The tutorial teaches spinning, not crashing: every corner allows at least third gear, so
        // the most a car can overshoot is one gear (top gear spins at corner 3).
        static readonly List<int> TutorialMaxGears = new List<int> { 3, 2, 3, 2, 3, 2, 3, 2, 3, 3 };

        /// <summary>
        /// Inactive holder under Base, set by BuildBase. Mesh and audio prefabs parented here stay
        /// inactive, and AudioPrefab needs this set before it is called.
        /// </summary>
        static Transform prefabs;

        public static void BuildBase()
        {
            GameObject b = new GameObject("Base");
            // Base stays inactive while it is filled and is switched on only at the end, after
            // being marked to survive scene loads.
            b.SetActive(false);
            prefabs = Go("Prefabs", b.transform).transform;
            prefabs.gameObject.SetActive(false);

            BaseInfo info = b.AddComponent<BaseInfo>();
            // Each LevelName matches a scene name registered in Game. The list's order also sets
            // the order of the per-track music sources built below.
            info.ListAllTracks = new List<TrackCapsule>
            {
                new TrackCapsule { Name = "Hippodrome", GrandPrixName = "Grand Prix", LevelName = "hippodrome", TrackImage = Named<Sprite>("hippodrome"), NonSelectImage = Named<Sprite>("hippodrome gray") },
                new TrackCapsule { Name = "Desert City", GrandPrixName = "Grand Prix", LevelName = "desert city", TrackImage = Named<Sprite>("desert city"), NonSelectImage = Named<Sprite>("desert city gray") }
            };
            string[] names = { "Red", "Blue", "Green", "Yellow", "Purple", "Orange" };
            Color[] colors = { Color.red, Color.blue, Color.green, Color.yellow, Color.magenta, new Color(1f, 0.5f, 0f) };
            // Six teams, one per name and colour pair, so the two arrays must stay the same
            // length.
            for (int i = 0; i < names.Length; i++)
            {
                info.ListAllTeams.Add(new Team { Name = names[i] + " Team", Color = colors[i], Driver = names[i] + " Driver", car = MeshPrefab(names[i] + " car", prefabs), raceCar = MeshPrefab(names[i] + " race car", prefabs) });
            }
            // The four net teams reuse the colours and car models of the first four teams.
            for (int i = 0; i < 4; i++)
            {
                info.ListAllNetTeams.Add(new Team { Color = colors[i], car = info.ListAllTeams[i].car, raceCar = info.ListAllTeams[i].raceCar });
            }
            info.CountdownRed = Color.red;
            info.CountdownGreen = Color.green;
            info.NumLaps = 3;
            info.NumSeasonRaces = 2;
            info.CameraShift = 1f;

            BaseCar car = b.AddComponent<BaseCar>();
            // distance along the track -> speed; keys 2, 4 and 6 end gears one to three
            car.AccelerationCurve = new AnimationCurve(K(0, 8), K(10, 14), K(20, 20), K(35, 25), K(50, 30), K(65, 35), K(80, 40), K(100, 45), K(120, 50));
            car.IntertiaClampCurve = AnimationCurve.Linear(0, 1, 1, 1);
            // Each braking curve falls linearly from 1 to 0: over 15 units dry, 25 in rain, 10 for
            // a hard brake and 20 for the long brake.
            car.BrakingCurve = AnimationCurve.Linear(0, 1, 15, 0);
            car.BrakingCurveRain = AnimationCurve.Linear(0, 1, 25, 0);
            car.BrakeHardCurve = AnimationCurve.Linear(0, 1, 10, 0);
            car.BrakingCurveLong = AnimationCurve.Linear(0, 1, 20, 0);
            // Rises linearly from 0 to 15 across inputs 0 to 1.
            car.CrashCurve = AnimationCurve.Linear(0, 0, 1, 15);
            car.WeaveAdjust = AnimationCurve.Linear(0, 0, 1, 1);
            car.ControlMagnitudeAdjust = AnimationCurve.Linear(0, 0, 1, 1);
            // The three corner-shift curves are flat at 10, 15 and 20 for gears one to three,
            // whatever the input.
            car.GearOneCornerShiftCurve = AnimationCurve.Linear(0, 10, 1, 10);
            car.GearTwoCornerShiftCurve = AnimationCurve.Linear(0, 15, 1, 15);
            car.GearThreeCornerShiftCurve = AnimationCurve.Linear(0, 20, 1, 20);
            car.TrackColor = Color.gray;
            car.ToGearLineWidth = 0.5f;
            car.MainLineWidth = 1f;
            car.GearSwitchLength = 10f;
            // Audio prefabs are parented under the hidden holder, so prefabs must already be set
            // at this point.
            car.AudioEngine = AudioPrefab("engine");
            car.AudioHorn = AudioPrefab("horn");
            car.AudioUpShift = AudioPrefab("up shift");
            car.AudioDownShift = AudioPrefab("down shift");
            car.AudioSpin = AudioPrefab("spin");
            car.AudioBrakeLock = AudioPrefab("brake lock");
            car.AudioCollision = AudioPrefab("collision");
            car.AudioCrash = AudioPrefab("crash");

            b.AddComponent<InputController>();
            SoundControl sound = b.AddComponent<SoundControl>();
            sound.Mixer = Named<AudioMixer>("mixer");
            sound.SnapshotMain = new AudioMixerSnapshot { name = "main", audioMixer = sound.Mixer };
            sound.SnapshotPaused = new AudioMixerSnapshot { name = "paused", audioMixer = sound.Mixer };
            // One menu-music source and one intro source per track, in ListAllTracks order, each
            // on its own child of Base.
            foreach (TrackCapsule track in info.ListAllTracks)
            {
                sound.MenuMusic.Add(Go("menu music " + track.LevelName, b.transform).AddComponent<AudioSource>());
                sound.IntroMusic.Add(Go("intro " + track.LevelName, b.transform).AddComponent<AudioSource>());
            }
            b.AddComponent<SteamAchievementMain>();
            b.AddComponent<TrackLoader>();
            b.AddComponent<MouseHider>();
            Object.DontDestroyOnLoad(b);
            b.SetActive(true);
        }

        public static void BuildTrack(string level)
        {
            GameObject root = new GameObject(level);
            root.SetActive(false);
            Go("EventSystem", root.transform).AddComponent<EventSystem>();
            RaceControl race = BuildRace(root.transform, 4, MaxGears, out List<Car> cars);
            // BuildMenu must follow BuildRace, because MenuLocal finds the MenuCamera under the
            // root by name. NetMain goes on the race camera object beside RaceControl.
            BuildMenu(root.transform, race.gameObject.AddComponent<NetMain>());
            root.SetActive(true);
        }

        public static void BuildTutorial()
        {
            GameObject root = new GameObject("tutorial");
            root.SetActive(false);
            Go("EventSystem", root.transform).AddComponent<EventSystem>();
            // Two cars under the tutorial gear limits. The first becomes the red tutorial car and
            // the second is flagged as the collision car. No menu or NetMain is built here.
            BuildRace(root.transform, 2, TutorialMaxGears, out List<Car> cars);
            TutorialMain tutorial = Go("Tutorial", root.transform).AddComponent<TutorialMain>();
            cars[0].tutorialCar = true;
            cars[0].PlayerColor = Color.red;
            cars[1].tutorialCollisionCar = true;
            tutorial.tutorialCar = cars[0];
            tutorial.collisionCar = cars[1];
            // The prompt starts empty on its own canvas.
            tutorial.Prompt = Label("Prompt", Canvas("TutorialCanvas", root.transform).transform, string.Empty);
            root.SetActive(true);
        }

        // Cameras, RaceControl, race UI, pause menu, track extents, markers and the cars.
        static RaceControl BuildRace(Transform root, int carCount, List<int> maxGears, out List<Car> cars)
        {
            GameObject menuCamera = Go("MenuCamera", root);
            Camera menuCam = menuCamera.AddComponent<Camera>();
            menuCam.orthographicSize = 30f;
            // The menu camera sits behind and above the track, tilted 50 degrees down.
            menuCamera.transform.position = new Vector3(0, 80, -60);
            menuCamera.transform.rotation = Quaternion.Euler(50, 0, 0);
            menuCamera.AddComponent<AmplifyColorEffect>().BlendAmount = 1f;

            GameObject raceCamera = Go("RaceCamera", root);
            raceCamera.tag = "MainCamera";
            Camera raceCam = raceCamera.AddComponent<Camera>();
            // Looking straight down from y 100, orthographic size 50 shows 50 units either side of
            // centre vertically. That covers the outer track edge at z ±45.
            raceCam.orthographicSize = 50f;
            raceCamera.transform.position = new Vector3(0, 100, 0);
            raceCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            raceCamera.AddComponent<Blur>().enabled = false;
            raceCamera.AddComponent<AmplifyColorEffect>().BlendAmount = 1f;
            raceCamera.AddComponent<CameraGrid>().mat = Named<Material>("grid");
            raceCamera.AddComponent<EnableCameraDepthInForward>();

            RaceControl race = raceCamera.AddComponent<RaceControl>();
            race.MenuCamera = menuCam;
            race.RaceCamera = raceCam;
            race.TrackIsCounterClockwise = true;
            race.MenuCameraTransitionCurve = AnimationCurve.Linear(0, 0, 1, 1);
            race.MenuCameraTransitionDuration = 2f;
            // Four grid entries, one per car in a track scene; the tutorial's two-car race gets
            // the same list.
            race.GridPositionsOnSpline = new List<float> { 20, 15, 10, 5 };

            Transform canvas = Canvas("RaceCanvas", root).transform;
            race.RaceCanvas = canvas.GetComponent<Canvas>();
            race.LapCounter = Label("LapCounter", canvas, string.Empty);
            race.finalLapWarning = Picture("FinalLapWarning", canvas, Color.yellow);
            race.finalLapWarning.gameObject.AddComponent<CanvasGroup>();
            race.finalLapWarning.gameObject.AddComponent<AttentionFlash>();
            race.TitleCard = Label("TitleCard", canvas, string.Empty);
            // Three red countdown lights and one black background behind them.
            for (int i = 0; i < 3; i++)
            {
                race.CountdownObjects.Add(Picture("Light " + (i + 1), canvas, Color.red).gameObject);
            }
            race.CountdownBGObjects.Add(Picture("LightsBackground", canvas, Color.black).gameObject);
            race.WhiteFlash = Picture("WhiteFlash", canvas, Color.white).rectTransform;
            // WhiteFlash starts inactive, and so does Rain; PrintScreen reports Rain's active
            // state.
            race.WhiteFlash.gameObject.SetActive(false);
            race.CrashMask = Picture("CrashMask", canvas, Color.black);
            race.Rain = Inactive(Go("Rain", root));
            race.Rain.AddComponent<Billboard>();

            BuildPauseMenu(root);

            GameObject extentsObject = Go("TrackExtents", root);
            TrackExtents extents = extentsObject.AddComponent<TrackExtents>();
            for (int i = 0; i < Anchors.Length; i++)
            {
                Vector3 toCentre = -Anchors[i].normalized;
                // Only an axis on which the anchor lies at the outer bound keeps its component, so
                // each anchor gets a unit inward normal to its straight. (60, 0, -20) gives (-1,
                // 0, 0), so inner (55, 0, -20) and outer (65, 0, -20). (0, 0, -40) gives (0, 0,
                // 1), so inner (0, 0, -35) and outer (0, 0, -45). No anchor lies on both bounds,
                // so the vector is never zero.
                toCentre = new Vector3(Mathf.Abs(Anchors[i].x) >= HalfWidth ? toCentre.x : 0, 0, Mathf.Abs(Anchors[i].z) >= HalfDepth ? toCentre.z : 0).normalized;
                extents.innerExtents.Add(Go("inner " + i, extentsObject.transform, Anchors[i] + toCentre * TrackHalf).transform);
                extents.outerExtents.Add(Go("outer " + i, extentsObject.transform, Anchors[i] - toCentre * TrackHalf).transform);
            }
            // A copy, so nothing done through the extents reaches the shared static list.
            extents.MaxGearPerSegment = new List<int>(maxGears);
            for (int i = 0; i < 4; i++)
            {
                extents.EntranceExitRelation.Add(AnimationCurve.Linear(0, 0, 1, 1));
            }

            // Both gear markers start at y -1000, far below the track plane.
            Go("_gearMarker", root, new Vector3(0, -1000, 0)).AddComponent<SplinePointMover>();
            GameObject visual = Go("_gearVisualMarker", root, new Vector3(0, -1000, 0));
            foreach (string part in new[] { "center", "ring", "notches" })
            {
                GameObject disc = Go(part, visual.transform);
                disc.AddComponent<MeshFilter>();
                disc.AddComponent<MeshRenderer>();
                // The centre disc has radius 1; the ring and the notches have radius 1.5.
                disc.AddComponent<BuildFilledCircleMesh>().radius = part == "center" ? 1f : 1.5f;
            }

            cars = new List<Car>();
            // Cars are numbered from 1, and the number is both their PlayerNumber and the suffix
            // on their object names.
            for (int i = 1; i <= carCount; i++)
            {
                cars.Add(BuildCar(root, i));
            }
            return race;
        }

        static Car BuildCar(Transform root, int number)
        {
            GameObject pathObject = Go("DrivePath " + number, root);
            BezierSpline spline = pathObject.AddComponent<BezierSpline>();
            // Each car gets its own spline object built from the same anchors, so no two cars
            // share a spline instance.
            BuildTrackSpline(spline);
            pathObject.AddComponent<LineRenderer>();
            pathObject.AddComponent<BezierSplineRenderer>().LerpEnd = true;

            GameObject toGear = Go("ToGearLine " + number, root);
            toGear.AddComponent<LineRenderer>();
            BezierSplineRenderer toGearRenderer = toGear.AddComponent<BezierSplineRenderer>();
            toGearRenderer.LerpEnd = true;

            GameObject carObject = Go("Car " + number, root);
            carObject.AddComponent<MeshRenderer>();
            carObject.AddComponent<SphereCollider>().radius = 1.5f;
            // The car's point mover follows that car's own DrivePath.
            carObject.AddComponent<SplinePointMover>().Spline = spline;
            Car car = carObject.AddComponent<Car>();
            carObject.AddComponent<Smear>();
            car.PlayerNumber = number;
            car.CarModel = Go("Model", carObject.transform);
            car.CarModel.AddComponent<MeshFilter>().sharedMesh = Named<Mesh>("blank car");
            car.CarModel.AddComponent<MeshRenderer>();
            // Effects and markers are children of the car object, so they move with it.
            car.smoke = Go("Smoke", carObject.transform).AddComponent<ParticleSystem>();
            car.sparks = Go("Sparks", carObject.transform).AddComponent<ParticleSystem>();
            car.winEffect = Go("WinEffect", carObject.transform).AddComponent<ParticleSystem>();
            car.SmokeSpurt = Go("SmokeSpurt", carObject.transform).AddComponent<ParticleSystem>();
            car.rainSpray = Go("RainSpray", carObject.transform).AddComponent<ParticleSystem>();
            car.lightRainSpray = Go("LightRainSpray", carObject.transform).AddComponent<ParticleSystem>();
            car.draftingEffect = Go("Drafting", carObject.transform);
            car.trail = Go("Trail", carObject.transform).AddComponent<TrailRenderer>();
            car.hornObject = Go("Horn", carObject.transform);
            car.toGearSplineRenderer = toGearRenderer;
            return car;
        }

        // Anchors as above; straight handles at thirds, corner handles for a quarter circle.
        static void BuildTrackSpline(BezierSpline spline)
        {
            spline.Reset();
            // Eight AddCurve calls follow Reset. The loops below then use control-point indices 0
            // to 27: anchor i sits at 3i, and segment i's two handles at 3i+1 and 3i+2.
            for (int i = 1; i < Anchors.Length - 1; i++)
            {
                spline.AddCurve();
            }
            for (int i = 0; i < Anchors.Length; i++)
            {
                spline.SetControlPoint(i * 3, Anchors[i]);
            }
            for (int i = 0; i < Anchors.Length - 1; i++)
            {
                Vector3 a = Anchors[i], b = Anchors[i + 1];
                // 0.5523 × radius is the usual cubic Bézier handle length for a quarter circle, 20
                // × 0.5523 ≈ 11.05. Straights put their handles a third of the way along, 40 / 3 ≈
                // 13.33 on segment 0 and 80 / 3 ≈ 26.67 on the top straight.
                float handle = i % 2 == 1 ? Radius * 0.5523f : Vector3.Distance(a, b) / 3f;
                // On a corner, the first handle continues the incoming straight and the second
                // lines up with the outgoing one, so the curve's direction stays continuous. For
                // segment 1 these are +x and +z, putting the handles at (51.05, 0, -40) and (60,
                // 0, -31.05).
                Vector3 outDir = i % 2 == 1 ? Direction(i) : (b - a).normalized;
                Vector3 inDir = i % 2 == 1 ? Direction(i + 1) : (b - a).normalized;
                spline.SetControlPoint(i * 3 + 1, a + outDir * handle);
                spline.SetControlPoint(i * 3 + 2, b - inDir * handle);
            }
            // Looping joins the end back to anchor 0, which the last anchor repeats.
            spline.Loop = true;
        }

        // The driving direction at an anchor: along the straight that it begins or ends.
        static Vector3 Direction(int anchor)
        {
            // An even anchor starts a straight and an odd one ends it, so both map to the
            // straight's first anchor: Direction(2) and Direction(3) both give (0, 0, 1). It is
            // called only with anchors 1 to 8, so from + 1 never passes 9.
            int from = anchor % 2 == 0 ? anchor : anchor - 1;
            return (Anchors[from + 1] - Anchors[from]).normalized;
        }

        static void BuildPauseMenu(Transform root)
        {
            GameObject pauseObject = Canvas("PauseMenu", root);
            PauseMenu pause = pauseObject.AddComponent<PauseMenu>();
            Transform t = pauseObject.transform;
            pause.PauseCanvas = pauseObject.GetComponent<Canvas>();
            pause.PauseTitleCard = Label("PauseTitle", t, string.Empty);
            pause.PausePlayerAtTop = Label("PausePlayer", t, string.Empty);
            pause.RaceTiming = Ui("RaceTiming", t);
            pause.SeasonTiming = Ui("SeasonTiming", t);
            // Four rows each for the race and season standings, with place labels fixed at 1st to
            // 4th.
            for (int i = 0; i < 4; i++)
            {
                pause.TimingTexts.Add(Label("Timing " + (i + 1), pause.RaceTiming, string.Empty));
                pause.TimingColors.Add(Picture("TimingColor " + (i + 1), pause.RaceTiming, Color.gray));
                pause.RacePoints.Add(Label("RacePoints " + (i + 1), pause.RaceTiming, string.Empty));
                pause.RacePlaceMarker.Add(Label("RacePlace " + (i + 1), pause.RaceTiming, Place(i)));
                pause.SeasonTexts.Add(Label("Season " + (i + 1), pause.SeasonTiming, string.Empty));
                pause.SeasonColors.Add(Picture("SeasonColor " + (i + 1), pause.SeasonTiming, Color.gray));
                pause.SeasonPoints.Add(Label("SeasonPoints " + (i + 1), pause.SeasonTiming, string.Empty));
                pause.SeasonPlaceMarker.Add(Label("SeasonPlace " + (i + 1), pause.SeasonTiming, Place(i)));
            }
            pause.RacesLeft = Label("RacesLeft", pause.SeasonTiming, string.Empty);
            pause.LaurelWreath = Picture("LaurelWreath", pause.SeasonTiming, Color.yellow);
            // LaurelWreath starts disabled, so Visible leaves it off the screen dump.
            pause.LaurelWreath.enabled = false;
            Text cont = Item("Continue", t, "Continue", pause.Continue);
            Text restart = Item("Restart", t, "Restart", pause.Restart);
            Text menu = Item("Menu", t, "Menu", pause.Menu);
            // Continue, Restart and Menu form one wrapping up/down loop, and Continue is the first
            // selection.
            Chain(cont, restart, menu);
            pause.FirstPauseMenuObj = cont.gameObject;
            pause.ItemContinue = cont.GetComponent<SelectedUI>();
            pause.ItemRestart = restart.GetComponent<SelectedUI>();
        }

        static void BuildMenu(Transform root, NetMain net)
        {
            GameObject menuObject = Canvas("Menu", root);
            Transform m = menuObject.transform;
            MenuMain menu = menuObject.AddComponent<MenuMain>();
            menu.MainCanvas = menuObject.GetComponent<Canvas>();
            menu.GameTitle = Label("GameTitle", m, "Press Submit to join").rectTransform;
            menu.TrackName = Label("TrackName", m, string.Empty).gameObject;
            menu.GP_Oran = Label("GP hippodrome", m, "Hippodrome Grand Prix").gameObject;
            menu.GP_Rabat = Label("GP desert city", m, "Desert City Grand Prix").gameObject;
            menu.CountdownText = Label("Countdown", m, string.Empty);
            menu.controllerFlash = Go("ControllerFlash", m);
            menu.controllerWarning = Label("ControllerWarning", m, "Connect a controller").gameObject;
            menu.controllerWarning.SetActive(false);
            // The controller check sits outside the menu canvas but toggles the menu's warning
            // label, which starts inactive.
            Go("ControllerCheck", root).AddComponent<ControllerWarning>().warning = menu.controllerWarning;
            menu.ItemGray = Color.gray;
            menu.ItemWhite = Color.white;
            menu.MenuItemsHiddenPos = -700f;
            menu.MenuItemsVisiblePos = 0f;
            menu.TutorialSuggestHiddenPos = new Vector3(0, -700, 0);
            menu.TutorialSuggestShowingPos = new Vector3(0, -300, 0);
            menu.TutorialSuggest = Label("TutorialSuggest", m, "New here? Try the Tutorial").gameObject;
            menu.TutorialSuggest.SetActive(false);
            menu.ShowTutorialSuggest = true;

            GameObject legend = Go("MenuLegend", m, Vector3.zero, true);
            menu.MenuLegend = legend;
            menu.LegendAccept = Label("LegendAccept", m, "Join / Ready");
            menu.LegendAccept.gameObject.AddComponent<Animator>();

            // Groups made with ui true get RectTransforms, so their positions count in the offset
            // that Visible sums for their children.
            GameObject items = Go("MenuItems", m, Vector3.zero, true);
            items.AddComponent<CanvasGroup>();
            menu.MenuItems = items;
            menu.OfflineItems = Go("OfflineItems", items.transform, Vector3.zero, true);
            Transform off = menu.OfflineItems.transform;
            Text tracks = Item("item_tracks_m", off, "Tracks", menu.DoTracks);
            menu.TextLaps = Item("item_laps_m", off, string.Empty, menu.ClickLaps);
            menu.TextWeather = Item("item_conditions_m", off, string.Empty, menu.ClickWeather);
            Text online = Item("item_online_m", off, "Online", menu.DoOnline);
            Text tutorial = Item("item_tutorial_m", off, "Tutorial", menu.DoTutorial);
            Text settings = Item("item_settings_m", off, "Settings", menu.DoSettings);
            Text exit = Item("item_exit_m", off, "Exit", menu.DoExit);
            // The seven offline items form one wrapping up/down loop; the laps and weather items
            // start with empty text.
            Chain(tracks, menu.TextLaps, menu.TextWeather, online, tutorial, settings, exit);
            menu.FirstOfflineObject = tracks.gameObject;
            menu.SettingsItem = settings.gameObject;
            menu.ItemTracks = tracks.GetComponent<SelectedUI>();
            menu.ItemGoOnline = online.GetComponent<SelectedUI>();
            menu.WeatherExplain = Label("WeatherExplain", items.transform, string.Empty);

            // the online lobby's items: the code keeps them hidden, online play is not offered
            menu.OnlineItems = Go("OnlineItems", items.transform, Vector3.zero, true);
            Transform on = menu.OnlineItems.transform;
            Text findRacers = Item("item_findRacers_m", on, "Find Racers", menu.DoFindPlayers);
            menu.LobbyPrivacy = Item("item_privacy_m", on, "Public", menu.DoSetLobbyPrivacy);
            Text invite = Item("item_invite_m", on, "Invite Friends", menu.DoInviteFriends);
            Text onlineSettings = Item("item_onlineSettings_m", on, "Settings", menu.DoSettings);
            menu.LobbyReturn = Item("item_onlineReturn_m", on, "Return", menu.DoReturnOffline);
            Chain(findRacers, menu.LobbyPrivacy, invite, onlineSettings, menu.LobbyReturn);
            menu.FirstOnlineObject = findRacers.gameObject;
            menu.LastOnlineObject = menu.LobbyReturn.gameObject;
            menu.SettingsItemOnline = onlineSettings.gameObject;
            menu.ItemFindRacers = findRacers.GetComponent<SelectedUI>();
            menu.ItemPrivacy = menu.LobbyPrivacy.GetComponent<SelectedUI>();
            menu.OnlineStatusItems = Go("OnlineStatusItems", m, Vector3.zero, true);
            menu.OfflineStatusItems = Go("OfflineStatusItems", m, Vector3.zero, true);
            Label("LocalRace", menu.OfflineStatusItems.transform, "Local Race");

            menu.DriversJoining = Inactive(Label("DriversJoining", m, "Drivers joining").gameObject);
            menu.JoiningRace = Inactive(Label("JoiningRace", m, "Joining race").gameObject);
            menu.SearchingDrivers = Inactive(Label("SearchingDrivers", m, "Searching for drivers").gameObject);
            menu.JoiningLobbyOverride = Inactive(Label("JoiningLobby", m, "Joining lobby").gameObject);

            menu.TrackGrid = Go("TrackGrid", m, Vector3.zero, true);
            List<Text> images = new List<Text>();
            // One selectable tile per track, carrying its sprite and level name, in ListAllTracks
            // order.
            foreach (TrackCapsule track in BaseInfo.I.ListAllTracks)
            {
                Text image = Item("track " + track.LevelName, menu.TrackGrid.transform, track.Name, menu.GoToDisplayedTrack);
                image.gameObject.AddComponent<Image>().sprite = track.TrackImage;
                image.gameObject.AddComponent<TrackImage>().LevelName = track.LevelName;
                images.Add(image);
            }
            Chain(images.ToArray());
            // After Chain, left and right copy up and down, so horizontal input also steps through
            // the tracks. With two tracks, every direction leads to the other one.
            foreach (Text image in images)
            {
                Navigation nav = image.GetComponent<Selectable>().navigation;
                nav.selectOnLeft = nav.selectOnUp;
                nav.selectOnRight = nav.selectOnDown;
                image.GetComponent<Selectable>().navigation = nav;
            }
            menu.trackChooser = Go("TrackChooser", m, Vector3.zero, true);
            menu.trackCenter = Picture("TrackCenter", menu.trackChooser.transform, Color.white);
            menu.carousel = Ui("Carousel", menu.trackChooser.transform);
            menu.CarouselTrackName = Label("CarouselTrackName", menu.trackChooser.transform, string.Empty);
            menu.clickHigh = menuObject.AddComponent<AudioSource>();
            menu.clickLow = Go("ClickLow", m).AddComponent<AudioSource>();

            Transform unlit = Inactive(Go("UnlitCars", m)).transform;
            // Four players start with empty teams, and their unlit cars sit under an inactive
            // holder.
            for (int i = 0; i < 4; i++)
            {
                menu.ListPlayers.Add(new Player { Team = new Team() });
                menu.UnlitCars.Add(MeshPrefab("unlit car " + (i + 1), unlit));
            }

            BuildSettings(m, menu);

            GameObject localObject = Canvas("MenuLocal", root);
            MenuLocal local = localObject.AddComponent<MenuLocal>();
            local.MenuCamera = root.Find("MenuCamera").GetComponent<Camera>();
            // Four player slots, each with a display car, inactive smoke, arrows, steering-mode
            // icons and a names label.
            for (int i = 0; i < 4; i++)
            {
                Transform slot = Ui("Slot " + (i + 1), localObject.transform);
                GameObject display = Go("DisplayCar " + (i + 1), slot);
                display.AddComponent<MeshFilter>();
                display.AddComponent<MeshRenderer>();
                local.PlayerSlots.Add(new UIPlayerSlot
                {
                    DisplayCar = display,
                    Smoke = Inactive(Go("Smoke " + (i + 1), slot)),
                    Arrows = Label("Arrows " + (i + 1), slot, "◀ ▶"),
                    SteeringModeThumbstick = Picture("Thumbstick " + (i + 1), slot, Color.white),
                    SteeringModeArrows = Ui("SteeringArrows " + (i + 1), slot),
                    DriverTeamNames = Label("Names " + (i + 1), slot, string.Empty)
                });
            }

            // Both network canvases start disabled, so Visible hides everything on them.
            net.NetPauseCanvas = Canvas("NetPause", root).GetComponent<Canvas>();
            net.NetPauseCanvas.enabled = false;
            net.NetMessageCanvas = Canvas("NetMessage", root).GetComponent<Canvas>();
            net.NetMessageCanvas.enabled = false;
            net.TextNetMessage = Label("NetMessage", net.NetMessageCanvas.transform, string.Empty);
        }

        static void BuildSettings(Transform m, MenuMain menu)
        {
            SettingsMain settings = Go("Settings", m).AddComponent<SettingsMain>();
            settings.SettingsItems = Go("SettingsItems", settings.transform, Vector3.zero, true);
            Transform s = settings.SettingsItems.transform;
            settings.TextVisualQuality = Item("settings_quality", s, string.Empty, settings.ClickVisualQuality);
            settings.TextFullscreen = Item("settings_fullscreen", s, string.Empty, settings.ClickFullScreen);
            // The window-size item and the two volume items wrap their handlers so that each click
            // passes false.
            settings.TextWindowSize = Item("settings_window", s, string.Empty, () => settings.ClickWindowSize(false));
            settings.TextEffectsVolume = Item("settings_effects", s, string.Empty, () => settings.ClickEffectsVolume(false));
            settings.TextMusicVolume = Item("settings_music", s, string.Empty, () => settings.ClickMusicVolume(false));
            settings.TextVibration = Item("settings_vibration", s, string.Empty, settings.ClickControllerVibration);
            settings.TextReturn = Item("settings_return", s, "Return", settings.ClickReturn);
            Chain(settings.TextVisualQuality, settings.TextFullscreen, settings.TextWindowSize, settings.TextEffectsVolume, settings.TextMusicVolume, settings.TextVibration, settings.TextReturn);
        }

        // ---- object helpers ----

        static Keyframe K(float time, float value)
        {
            return new Keyframe(time, value);
        }

        static string Place(int i)
        {
            // Only indices 0 to 3 have a label; any other index throws.
            return new[] { "1st", "2nd", "3rd", "4th" }[i];
        }

        static T Named<T>(string name) where T : Object, new()
        {
            // A blank placeholder with only its name set.
            return new T { name = name };
        }

        static GameObject Go(string name, Transform parent, Vector3 position = default(Vector3), bool ui = false)
        {
            // UI objects get their RectTransform at creation. SetParent with false keeps the local
            // values, so the position below is relative to the parent.
            GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        static RectTransform Ui(string name, Transform parent)
        {
            return (RectTransform)Go(name, parent, Vector3.zero, true).transform;
        }

        static GameObject Canvas(string name, Transform parent)
        {
            GameObject go = Go(name, parent, Vector3.zero, true);
            go.AddComponent<Canvas>();
            return go;
        }

        static Text Label(string name, Transform parent, string text)
        {
            Text label = Go(name, parent, Vector3.zero, true).AddComponent<Text>();
            label.text = text;
            return label;
        }

        static Image Picture(string name, Transform parent, Color color)
        {
            Image image = Go(name, parent, Vector3.zero, true).AddComponent<Image>();
            image.color = color;
            return image;
        }

        // A menu item: text, button wired as the inspector would, and its highlight.
        static Text Item(string name, Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            Text label = Label(name, parent, text);
            // Button is a Selectable, which Chain and the track grid's navigation code rely on.
            label.gameObject.AddComponent<Button>().onClick.AddListener(onClick);
            SelectedUI selected = label.gameObject.AddComponent<SelectedUI>();
            // The highlight is a child Image of the label, so PrintScreen lists it while it is
            // enabled.
            selected.highlight = Picture(name + " highlight", label.transform, Color.white);
            selected.capAnimator = selected.highlight.gameObject.AddComponent<Animator>();
            selected.AnimationToPlay = "select";
            return label;
        }

        // Explicit up/down navigation through the items, wrapping at the ends.
        static void Chain(params Text[] items)
        {
            // Adding items.Length - 1 before the modulo avoids a negative index. With three items,
            // item 0 goes up to item 2 and item 2 goes down to item 0; a single item links to
            // itself.
            for (int i = 0; i < items.Length; i++)
            {
                Selectable sel = items[i].GetComponent<Selectable>();
                sel.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = items[(i + items.Length - 1) % items.Length].GetComponent<Selectable>(),
                    selectOnDown = items[(i + 1) % items.Length].GetComponent<Selectable>()
                };
            }
        }

        static GameObject MeshPrefab(string name, Transform holder)
        {
            GameObject go = Go(name, holder);
            // Each prefab gets a blank mesh named after the prefab itself.
            go.AddComponent<MeshFilter>().sharedMesh = Named<Mesh>(name);
            go.AddComponent<MeshRenderer>();
            return go;
        }

        static GameObject AudioPrefab(string name)
        {
            // Parents under the holder that BuildBase sets, so this is only called from BuildBase,
            // after that holder exists.
            GameObject go = Go("audio " + name, prefabs);
            go.AddComponent<AudioSource>();
            return go;
        }
    }
}
