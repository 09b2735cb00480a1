/*
 * These xUnit tests play the game from frame-stamped scripts and then read its state through
 * static instances such as RaceControl.I, PauseMenu.I, MenuMain.I and BaseInfo.I, along with the
 * Steam stats and Rewired joysticks. Each script line holds a frame, a source (a player such as
 * p0, key, screen or disconnect) and an action. A leading minus is used for the opposite direction
 * of an axis, as in -UIVertical. Within one game, each later Play call uses frames past the
 * previous script's last frame. Several tests call Play.Start again and replace game, and the
 * assertions that follow then read the new game.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// Race flow: pause, restart, menu, next race, weather, rumble, disconnect, horn, achievements,
// analytics, and the menu's track choice.
public class RaceFlowTests
{
    /// <summary>
    /// Three players join at frames 10, 12 and 14 and ready up at 20, 22 and 24, the three-player
    /// form of Play.TwoPlayersReady.
    /// </summary>
    const string ThreePlayersReady = "10 p0 UISubmit\n12 p1 UISubmit\n14 p2 UISubmit\n20 p0 UISubmit\n22 p1 UISubmit\n24 p2 UISubmit\n";

    // the same press every 4 frames: GearUp shifts whenever the car reaches its high revs
    static string Presses(int from, int to, string what)
    {
        // The count is (to - from) / 4 + 1 with integer division. Presses(530, 800, "p0 GearUp")
        // gives 270 / 4 + 1 = 68 lines, at frames 530, 534, up to 798.
        return string.Concat(Enumerable.Range(0, (to - from) / 4 + 1).Select(i => (from + i * 4) + " " + what + "\n"));
    }

    static Car CarOf(int controller)
    {
        // First takes the earliest matching car in ListCars order and throws if no car uses that
        // controller.
        return RaceControl.I.ListCars.First(c => c.ControllerIndex == controller);
    }

    // p0 spins into corner 2 at frame 832 and pauses two frames later
    const string SpinAndPause = "530 p0 GearUp\n650 p0 GearUp\n820 p0 GearUp\n834 p0 Pause\n836 p0 -UIVertical\n";

    // the spin is over: for a while, each frame ends with the car facing along its line
    static void FacesAlongItsLine(Game game, Car car)
    {
        // The check runs on each of 30 consecutive frames, so a car that turns off its line on any
        // one of them fails.
        for (int i = 0; i < 30; i++)
        {
            game.Wait(1);
            // For unit-length directions, a dot product above 0.9999 means the car points within
            // about 0.8 degrees of the path's direction at the walker's T.
            Assert.True(Vector3.Dot(car.DrivePath.GetDirection(car.walker.T), car.transform.forward) > 0.9999f);
        }
    }

    static string Selected()
    {
        // This throws if nothing is selected. The tests read it after menu moves to learn which
        // button has focus.
        return EventSystem.current.currentSelectedGameObject.name;
    }

    // p0 climbs to top gear and crashes at corner 3 (about frame 813), p1 drives on: "Race Over" by 1030
    static Game CrashRace()
    {
        Game game = Play.Start();
        // p1 shifts only at 530 and 650, while p0 presses GearUp every 4 frames from 530 to 798,
        // which takes it to top gear before corner 3.
        game.Play(Play.TwoPlayersReady + "530 p1 GearUp\n650 p1 GearUp\n" + Presses(530, 800, "p0 GearUp") + "1030 screen");
        return game;
    }

    [Fact]
    public void Pause_ShowsPausedAndContinueResumes()
    {
        Game game = Play.TwoPlayerRace(out _);
        game.Play("600 p0 Pause");
        Assert.Equal(RaceState.paused, RaceControl.I.State);
        Assert.True(PauseMenu.I.PauseCanvas.enabled);
        Assert.Equal("Paused", PauseMenu.I.PauseTitleCard.text);
        // While paused, every car's walker speed is exactly 0, not just slowing down.
        Assert.All(RaceControl.I.ListCars, c => Assert.Equal(0f, c.walker.Speed));

        // The menu works for p1 even though p0 paused. One down press moves focus to Restart, so
        // the button above it is the one that resumes.
        game.Play("610 p1 -UIVertical");
        Assert.Equal("Restart", Selected());
        game.Play("620 p1 UIVertical\n630 p1 UISubmit");
        Assert.Equal(RaceState.racing, RaceControl.I.State);
        Assert.False(PauseMenu.I.PauseCanvas.enabled);
        // Five frames give the cars time to pick speed back up after the resume.
        game.Wait(5);
        Assert.All(RaceControl.I.ListCars, c => Assert.True(c.walker.Speed > 0f));

        // A second Pause ten frames after the first closes the menu again.
        game.Play("650 p1 Pause\n660 p1 Pause");
        Assert.Equal(RaceState.racing, RaceControl.I.State);
        Assert.False(PauseMenu.I.PauseCanvas.enabled);

        // three players: each season row names the player whose colour it shows
        game = Play.Start();
        game.Play(ThreePlayersReady + "540 p0 GearUp\n540 p1 GearUp\n540 p2 GearUp\n700 p2 GearUp\n800 p0 Pause");
        for (int i = 0; i < 3; i++)
        {
            // Single requires exactly one car whose "Pl. N" label matches row i's text, and that
            // car's colour must equal the row's colour swatch.
            Assert.Equal(PauseMenu.I.SeasonColors[i].color, RaceControl.I.ListCars.Single(c => "Pl. " + c.PlayerNumber == PauseMenu.I.SeasonTexts[i].text).PlayerColor);
        }
    }

    [Fact]
    public void EscapeDuringCountdown_PausesAndAgainRestartsTheCountdown()
    {
        Game game = Play.Start();
        game.Play(Play.TwoPlayersReady + "450 key Escape");
        Assert.Equal("Paused", PauseMenu.I.PauseTitleCard.text);
        // Pausing in the countdown hides every light, not only the one that is lit.
        Assert.DoesNotContain(RaceControl.I.CountdownObjects, o => o.activeSelf);

        // resumed at 500: three red lights from the start again, green about 195 frames later
        game.Play("500 key Escape");
        // Escape at 500 resumes. After 149 more frames the state is still start with the third red
        // light lit, which is before green at about 695. After 60 more frames the race is running,
        // past 695.
        game.Wait(149);
        Assert.Equal(RaceState.start, RaceControl.I.State);
        Assert.True(RaceControl.I.CountdownObjects[2].activeSelf);
        game.Wait(60);
        Assert.Equal(RaceState.racing, RaceControl.I.State);
    }

    [Fact]
    public void Restart_BringsBackEveryCarIncludingOneThatCrashed()
    {
        Game game = Play.Start();
        // p1 and p2 drive normally while p0 over-shifts and crashes. The pause at 1150 comes after
        // that crash.
        game.Play(ThreePlayersReady + "530 p1 GearUp\n650 p1 GearUp\n530 p2 GearUp\n650 p2 GearUp\n" + Presses(530, 800, "p0 GearUp") + "1150 p1 Pause");
        Assert.False(CarOf(0).isInitialized); // crashed and hidden

        // One down press selects Restart.
        game.Play("1160 p1 -UIVertical\n1170 p1 UISubmit");
        Assert.Equal(RaceState.start, RaceControl.I.State);
        Assert.All(RaceControl.I.ListCars, c =>
        {
            Assert.True(c.isInitialized && c.isStopped && c.CarModel.activeSelf);
            Assert.False(c.HasCrashed);
            Assert.Equal(0, c.LapsCompleted);
        });
        // Restart puts the three cars back on grid spots 5, 10 and 15, one car per spot.
        Assert.Equal(new[] { 5f, 10f, 15f }, RaceControl.I.ListCars.Select(c => c.walker.Position).OrderBy(p => p));

        // The restart's countdown is over by 1380, so a GearUp there gets p0 moving within 20
        // frames.
        game.Play("1380 p0 GearUp");
        game.Wait(20);
        Assert.True(CarOf(0).walker.Speed > 0f);

        game = Play.Start();
        // SpinAndPause moves focus down to Restart at 836, and the submit at 838 takes it.
        game.Play(Play.TwoPlayersReady + SpinAndPause + "838 p0 UISubmit");
        Assert.Equal(RaceState.start, RaceControl.I.State);
        FacesAlongItsLine(game, CarOf(0));

        // restarted during the countdown: one countdown goes on, and counts the track once
        game = Play.Start();
        game.Play(Play.TwoPlayersReady + "450 p0 Pause\n452 p0 -UIVertical\n454 p0 UISubmit");
        game.Wait(300);
        Assert.Equal(RaceState.racing, RaceControl.I.State);
        // A value of exactly 1 shows that the countdown dropped by the restart did not also count
        // the track.
        Assert.True(SteamUserStats.GetStat("track_hippodrome", out int raced) && raced == 1);
    }

    [Fact]
    public void Menu_ReturnsToTheMenuWithPlayersKeptUnreadyAndTheSeasonReset()
    {
        Game game = CrashRace();
        Assert.Equal(1, BaseInfo.I.CurrentSeasonRaceCount);
        // Two down presses reach the third button, the one that goes back to the menu.
        game.Play("1040 p1 -UIVertical\n1050 p1 -UIVertical\n1060 p1 UISubmit");
        Assert.True(RaceControl.I.MenuCamera.enabled);
        Assert.Empty(BaseInfo.I.ListSeasonPlayers);
        // Leaving for the menu sets the race count to its full NumSeasonRaces and empties the
        // season players.
        Assert.Equal(BaseInfo.I.NumSeasonRaces, BaseInfo.I.CurrentSeasonRaceCount);

        // After 130 frames the menu is back, and the camera has reached its fixed menu spot.
        game.Wait(130);
        Assert.Equal(RaceState.initializing, RaceControl.I.State);
        Assert.True(MenuMain.I.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 80, -60), RaceControl.I.MenuCamera.transform.position);
        // Both controllers stay joined, but neither player is ready.
        Assert.Equal(new[] { 0, 1 }, MenuMain.I.ListPlayers.Where(p => p.Active).Select(p => p.rewiredIndex));
        Assert.DoesNotContain(MenuMain.I.ListPlayers, p => p.Ready);

        // p0 crashed and was hidden: its gear markers go with the others'
        game = Play.Start();
        game.Play(ThreePlayersReady + "530 p1 GearUp\n650 p1 GearUp\n" + Presses(530, 800, "p0 GearUp") + "1150 p1 Pause\n1160 p1 -UIVertical\n1162 p1 -UIVertical\n1170 p1 UISubmit");
        Assert.Equal(RaceState.initializing, RaceControl.I.State);
        // One frame after leaving, no SplinePointMover whose name contains "Gear_" is left, and
        // that includes the crashed car's markers.
        game.Wait(1);
        Assert.DoesNotContain(Object.FindObjectsOfType<SplinePointMover>(), m => m.name.Contains("Gear_"));

        game = Play.Start();
        // SpinAndPause already made one down press at 836. The second, at 838, reaches the menu
        // button, and 840 submits it.
        game.Play(Play.TwoPlayersReady + SpinAndPause + "838 p0 -UIVertical\n840 p0 UISubmit");
        Assert.Equal(RaceState.initializing, RaceControl.I.State);
        // The car is found among all scene Car objects by PlayerNumber, not through ListCars.
        FacesAlongItsLine(game, Object.FindObjectsOfType<Car>().First(c => c.PlayerNumber == 1));
    }

    [Fact]
    public void ContinueAfterRaceOver_RacesTheNextTrackWithTheSamePlayersAndSeason()
    {
        Game game = CrashRace();
        // Submitting on the Race Over board continues to the next race. After 150 frames the next
        // scene is running.
        game.Play("1050 p1 UISubmit");
        game.Wait(150);
        Assert.Equal("desert city", SceneManager.GetActiveScene().name);
        Assert.Equal(RaceState.start, RaceControl.I.State);
        Assert.Equal("RACE", RaceControl.I.TitleCard.text);
        Assert.Equal(new[] { 0, 1 }, RaceControl.I.ListCars.Select(c => c.ControllerIndex).OrderBy(i => i));
        Assert.Equal(1, BaseInfo.I.CurrentSeasonRaceCount);
        // Only the first race's point, one in total, is held in the season across tracks.
        Assert.Equal(1, BaseInfo.I.ListSeasonPlayers.Sum(p => p.PlayerPoints));
    }

    [Fact]
    public void PauseAndEscapeOnRaceOver_LeaveTheBoardUpAndContinueGoesOn()
    {
        Game game = CrashRace();
        // Neither Pause nor Escape takes the Race Over board down, and a submit after both still
        // continues.
        game.Play("1040 p1 Pause\n1050 key Escape");
        Assert.True(PauseMenu.I.PauseCanvas.enabled);
        Assert.Equal("Race Over", PauseMenu.I.PauseTitleCard.text);
        game.Play("1070 p1 UISubmit");
        game.Wait(150);
        Assert.Equal("desert city", SceneManager.GetActiveScene().name);
        Assert.Equal("RACE", RaceControl.I.TitleCard.text);
    }

    [Fact]
    public void DisconnectInTheNextRace_PausesIt()
    {
        Game game = CrashRace();
        // Joystick 0 disconnects at 1300, during the second race's countdown or running, and the
        // game pauses.
        game.Play("1050 p1 UISubmit\n1300 disconnect 0");
        Assert.Equal(RaceState.paused, RaceControl.I.State);
        Assert.Equal("Paused", PauseMenu.I.PauseTitleCard.text);
    }

    [Fact]
    public void HeavyRain_RainBlendAndSprayAtRaceStart()
    {
        Game game = Play.Start();
        // The weather is set after Start but before the countdown script, so this race uses it.
        BaseInfo.I.WeatherSetting = WeatherSetting.heavyRain;
        game.Play(Play.TwoPlayersReady + "400 screen");
        Assert.Equal(WeatherState.heavyRain, RaceControl.I.Weather);
        Assert.True(RaceControl.I.Rain.activeSelf);
        // Both cameras' colour effects show a blend amount of 0 at this point.
        Assert.Equal(0f, RaceControl.I.RaceCamera.GetComponent<AmplifyColorEffect>().BlendAmount);
        Assert.Equal(0f, RaceControl.I.MenuCamera.GetComponent<AmplifyColorEffect>().BlendAmount);
        SteamUserStats.GetAchievement("RACED_IN_RAIN", out bool rain);
        Assert.True(rain);

        game.Play(Play.Green + " p0 GearUp");
        // Spray runs only on the car that is moving. p1's car is still on the grid.
        Assert.True(CarOf(0).rainSpray.isPlaying);
        Assert.False(CarOf(1).rainSpray.isPlaying);

        // the race over pauses every car's spray
        game.Play("531 p1 GearUp\n650 p0 GearUp\n650 p1 GearUp\n3200 screen");
        Assert.Equal("Race Over", PauseMenu.I.PauseTitleCard.text);
        Assert.All(RaceControl.I.ListCars, c => Assert.False(c.rainSpray.isPlaying));
    }

    [Fact]
    public void RandomWeather_PicksOnlyClearLightOrHeavyRain()
    {
        Play.Start();
        BaseInfo.I.WeatherSetting = WeatherSetting.random;
        var seen = new HashSet<WeatherState>();
        for (int i = 0; i < 60; i++)
        {
            // Each of the 60 calls picks the weather again, with the setting on random.
            RaceControl.I.UpdateWeather(true, WeatherState.clear);
            seen.Add(RaceControl.I.Weather);
        }
        // OrderBy sorts by the enum's declared order. Equality therefore shows that all three
        // states came up and no other state did.
        Assert.Equal(new[] { WeatherState.clear, WeatherState.lightRain, WeatherState.heavyRain }, seen.OrderBy(w => w));
    }

    [Fact]
    public void Rumble_HighRevAndGearUpOnTheDriversJoystick_StoppedOnPause()
    {
        Game game = Play.Start();
        // Only joysticks 2 and 3 are in the race. p2's extra GearUp at 640 gives its joystick full
        // vibration, while p3's joystick reads 0.15.
        game.Play("10 p2 UISubmit\n12 p3 UISubmit\n20 p2 UISubmit\n22 p3 UISubmit\n530 p2 GearUp\n530 p3 GearUp\n640 p2 GearUp");
        Assert.Equal(1f, ReInput.GetJoystick(2).Vibration);
        Assert.Equal(0.15f, ReInput.GetJoystick(3).Vibration);
        Assert.Equal(0f, ReInput.GetJoystick(0).Vibration);

        game.Play("645 p3 Pause");
        // Pausing sets each racing joystick's vibration to 0.
        Assert.Equal(0f, ReInput.GetJoystick(2).Vibration);
        Assert.Equal(0f, ReInput.GetJoystick(3).Vibration);
    }

    [Fact]
    public void Rumble_OnlyWhenSupportedAllowedAndLocal()
    {
        Play.Start();
        Joystick joy = ReInput.GetJoystick(0);
        SoundControl.I.VibrationAllowed = false;
        // With vibration not allowed, a crash rumble leaves the joystick at 0.
        InputController.I.SetRumble(0, RumblePurpose.Crash, false);
        Assert.Equal(0f, joy.Vibration);

        SoundControl.I.VibrationAllowed = true;
        // Even when vibration is allowed, the call with its third argument true leaves the
        // joystick at 0.
        InputController.I.SetRumble(0, RumblePurpose.Crash, true);
        Assert.Equal(0f, joy.Vibration);
        joy.supportsVibration = false;
        InputController.I.SetRumble(0, RumblePurpose.Crash, false);
        Assert.Equal(0f, joy.Vibration);
        // A disconnected joystick gets no rumble either.
        ReInput.Disconnect(1);
        InputController.I.SetRumble(1, RumblePurpose.Crash, false);
        Assert.Equal(0f, ReInput.GetJoystick(1).Vibration);

        joy.supportsVibration = true;
        InputController.I.SetRumble(0, RumblePurpose.Crash, false);
        // Once vibration is allowed, supported and the third argument is false, a crash rumble
        // reads 0.5.
        Assert.Equal(0.5f, joy.Vibration);
    }

    [Fact]
    public void Dodge_PlaysTheHornAndShowsItBriefly()
    {
        Game game = Play.TwoPlayerRace(out _);
        game.Play("560 p1 Dodge");
        // Only the car that dodged shows and plays its horn.
        Assert.True(CarOf(1).hornObject.activeSelf);
        Assert.True(CarOf(1).audioHorn.isPlaying);
        Assert.False(CarOf(0).hornObject.activeSelf);
        // Ten frames later the horn object is hidden again.
        game.Wait(10);
        Assert.False(CarOf(1).hornObject.activeSelf);
    }

    // Achievements and analytics: a one-lap three-player race with a collision (about frame 757) and p0's crash
    [Fact]
    public void RaceWithCollisionAndCrash_CountsStatsAndSendsAnalytics()
    {
        Game game = Play.Start(out StringWriter log);
        // The lap count is set before the script runs, so the race lasts one lap.
        BaseInfo.I.NumLaps = 1;
        game.Play(ThreePlayersReady + "530 p1 GearUp\n650 p1 GearUp\n530 p2 GearUp\n650 p2 GearUp\n" + Presses(530, 800, "p0 GearUp") + "1700 screen");

        // Each stat must equal its count exactly, not just be at least that value.
        foreach (var stat in new Dictionary<string, int> { { "laps_raced", 1 }, { "races_completed", 1 }, { "track_hippodrome", 1 }, { "collisions", 1 }, { "crashes", 1 } })
        {
            SteamUserStats.GetStat(stat.Key, out int value);
            Assert.Equal(stat.Value, value);
        }
        // Three players do not unlock the four-player achievement.
        SteamUserStats.GetAchievement("OFFLINE_FOUR_PLAYER", out bool four);
        Assert.False(four);

        // The log comes from Play.Start's writer, where the analytics lines are written.
        string text = log.ToString();
        Assert.Contains("[analytics] collision level=hippodrome", text);
        Assert.Contains("[analytics] crash level=hippodrome", text);
        Assert.Contains("[analytics] race finish track=hippodrome", text);
        Assert.Contains("players=3, crashes=1, collisions=1", text);
    }

    [Fact]
    public void FourPlayerFinish_WonByTheLastStarter_UnlocksItsAchievements()
    {
        Game game = Play.Start();
        // Four players join one frame apart, ready one frame apart, and play to green.
        game.Play("10 p0 UISubmit\n11 p1 UISubmit\n12 p2 UISubmit\n13 p3 UISubmit\n20 p0 UISubmit\n21 p1 UISubmit\n22 p2 UISubmit\n23 p3 UISubmit\n" + Play.Green + " screen");
        Car last = RaceControl.I.ListCars.Single(c => c.StartedLast);
        Assert.Equal(5f, last.walker.Position); // the grid's back spot

        // Reordering ListCars puts the last starter first, as if it led the race.
        RaceControl.I.ListCars = RaceControl.I.ListCars.OrderByDescending(c => c.StartedLast).ToList();
        RaceControl.I.ListCars.Skip(1).ToList().ForEach(c => c.FinishedRace = true);
        // The test marks every other car finished and then runs the finish check directly, without
        // driving the race out.
        RaceControl.I.CheckFinishConditions();
        foreach (string name in new[] { "OFFLINE_FOUR_PLAYER", "NO_CRASH", "NO_MISTAKES", "STARTED_LAST" })
        {
            SteamUserStats.GetAchievement(name, out bool achieved);
            Assert.True(achieved, name);
        }
    }

    [Fact]
    public void Tracks_OwnTrackReturnsAnotherLoadsWithThePlayersKept()
    {
        Game game = Play.Start();
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n14 p0 UIStart\n20 p0 UISubmit");
        // UIStart opens the track grid with the current track focused.
        Assert.True(MenuMain.I.TrackGrid.activeSelf);
        Assert.Equal("Go To Track", MenuMain.I.LegendAccept.text);
        Assert.Equal("track hippodrome", Selected());
        string team = MenuMain.I.ListPlayers[0].Team.Name;

        // Picking the track already loaded closes the grid and keeps the scene.
        game.Play("30 p0 UISubmit");
        Assert.False(MenuMain.I.TrackGrid.activeSelf);
        Assert.Equal("hippodrome", SceneManager.GetActiveScene().name);

        // The grid is opened again, then the next track is chosen with one right press.
        game.Play("40 p0 UIStart\n50 p0 UIStart\n60 p0 UISubmit\n70 p0 UIHorizontal");
        Assert.Equal("track desert city", Selected());
        game.Play("80 p0 UISubmit");
        // Two frames are enough for the new scene and the menu's track name.
        game.Wait(2);
        Assert.Equal("desert city", SceneManager.GetActiveScene().name);
        Assert.Equal("Grand Prix · Desert City", MenuMain.I.TrackName.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(new[] { 0, 1 }, MenuMain.I.ListPlayers.Where(p => p.Active).Select(p => p.rewiredIndex));
        Assert.Equal(team, MenuMain.I.ListPlayers[0].Team.Name);
        // The joined players, p0's team and the player count all carry over to the new track.
        Assert.Equal(2, MenuMain.I.NumPlayers);

        // a kept keyboard player: Escape does not open the menu there
        game = Play.Start();
        // p4 joins alongside p0, and the same track change is made.
        game.Play("10 p4 UISubmit\n12 p0 UISubmit\n20 p0 UIStart\n40 p0 UISubmit\n45 p0 UIHorizontal\n50 p0 UISubmit\n60 key Escape");
        Assert.Equal("desert city", SceneManager.GetActiveScene().name);
        Assert.True(MenuMain.I.KeyboardPlayerActive);
        // Escape on the new track leaves nothing selected, so no menu opened.
        Assert.Null(EventSystem.current.currentSelectedGameObject);
    }
}
