/*
 * Drives the main menu with Play.Start and input scripts, each a newline-separated list of frame
 * number, source and action. The source is a player number, a key, or a joystick connect or
 * disconnect, and the action is UI input such as UISubmit (negated for down or left) or Pause. The
 * checks then read the menu's players, the local slots' text, meshes and icons, the event system's
 * selection, the race state and the menu items' height. Frame numbers keep rising across the Play
 * calls of one test, and Wait adds plain frames between them.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static Player Slot(int i)
    {
        return MenuMain.I.ListPlayers[i];
    }

    static GameObject Selected()
    {
        return EventSystem.current.currentSelectedGameObject;
    }

    /// <summary>
    /// The menu items' anchored y, compared with MenuItemsVisiblePos and MenuItemsHiddenPos to tell
    /// whether the menu is out.
    /// </summary>
    static float MenuY()
    {
        return MenuMain.I.MenuItems.GetComponent<RectTransform>().anchoredPosition.y;
    }

    [Fact]
    public void Join_TakesFirstFreeSlotAndTeam()
    {
        var game = Play.Start();
        // Controller 2 pressing start with every slot free lands in slot 0 with the first team.
        game.Play("20 p2 UIStart");

        Assert.False(MenuMain.I.GameTitle.gameObject.activeSelf);
        Assert.True(MenuMain.I.OfflineStatusItems.activeSelf);
        Assert.Equal(2, Slot(0).rewiredIndex);
        Assert.True(Slot(0).Active);
        Assert.Same(MenuMain.I.ListTeams[0], Slot(0).Team);
        var slot = MenuLocal.I.PlayerSlots[0];
        // A joined slot shows driver and team on two lines, and that team's car mesh.
        Assert.Equal(Slot(0).Team.Driver + "\n" + Slot(0).Team.Name, slot.DriverTeamNames.text);
        Assert.Same(Slot(0).Team.car.GetComponent<MeshFilter>().sharedMesh, slot.DisplayCar.GetComponent<MeshFilter>().sharedMesh);
        Assert.True(slot.Arrows.gameObject.activeSelf);
    }

    [Fact]
    public void Team_RightSkipsTakenTeamAndLeftWraps()
    {
        var game = Play.Start();
        // p0 and p1 take teams 0 and 1; moving right from 0 passes the taken 1 and stops at 2.
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n20 p0 UIHorizontal");
        var teams = MenuMain.I.ListTeams;
        Assert.Same(teams[2], Slot(0).Team);

        // Left twice: 2 skips the taken 1 to reach 0, then 0 wraps to the last team.
        game.Play("30 p0 -UIHorizontal\n40 p0 -UIHorizontal");
        Assert.Same(teams[teams.Count - 1], Slot(0).Team);
        Assert.Same(teams[1], Slot(1).Team);
        var slot = MenuLocal.I.PlayerSlots[0];
        Assert.Equal(Slot(0).Team.Driver + "\n" + Slot(0).Team.Name, slot.DriverTeamNames.text);
        Assert.Same(Slot(0).Team.car.GetComponent<MeshFilter>().sharedMesh, slot.DisplayCar.GetComponent<MeshFilter>().sharedMesh);
    }

    [Fact]
    public void SteeringMode_FirstDownShowsIconThenToggles_NotForKeyboard()
    {
        var game = Play.Start();
        var slot = MenuLocal.I.PlayerSlots[0];
        // p0 and p4 join into slots 0 and 1, and each presses down once.
        game.Play("10 p0 UISubmit\n12 p4 UISubmit\n20 p0 -UIVertical\n22 p4 -UIVertical");
        // The first down only shows the thumbstick icon and keeps controller mode; slot 1 gets no
        // icon.
        Assert.True(slot.SteeringModeThumbstick.gameObject.activeSelf);
        Assert.Equal(CarControlMode.controller, Slot(0).ControlMode);
        Assert.False(MenuLocal.I.PlayerSlots[1].SteeringModeThumbstick.gameObject.activeSelf);

        game.Play("30 p0 -UIVertical");
        // The arrows turn over frames, so after 60 they must be within 1° of 135° about the z
        // axis.
        game.Wait(60);
        Assert.Equal(CarControlMode.screen, Slot(0).ControlMode);
        Assert.True(Quaternion.Angle(Quaternion.AngleAxis(135, Vector3.forward), slot.SteeringModeArrows.localRotation) < 1f);

        game.Play("100 p0 -UIVertical");
        Assert.Equal(CarControlMode.controller, Slot(0).ControlMode);
    }

    [Fact]
    public void ReadyUnreadyLeave_FreesSlotAndTeam()
    {
        var game = Play.Start();
        var slot = MenuLocal.I.PlayerSlots[0];
        // p0's second submit readies it, showing smoke and hiding the arrows; the next submit
        // undoes both.
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n20 p0 UISubmit");
        Assert.True(Slot(0).Ready);
        Assert.True(slot.Smoke.activeSelf);
        Assert.False(slot.Arrows.gameObject.activeSelf);

        game.Play("30 p0 UISubmit");
        Assert.False(Slot(0).Ready);
        Assert.False(slot.Smoke.activeSelf);
        Assert.True(slot.Arrows.gameObject.activeSelf);

        game.Play("40 p0 UISubmit\n50 p0 UICancel");
        Assert.False(Slot(0).Ready);
        Assert.True(Slot(0).Active);

        game.Play("60 p0 UICancel");
        Assert.False(Slot(0).Active);
        Assert.Equal(-1, Slot(0).rewiredIndex);
        Assert.Equal(string.Empty, slot.DriverTeamNames.text);
        Assert.Same(MenuMain.I.UnlitCars[0].GetComponent<MeshFilter>().sharedMesh, slot.DisplayCar.GetComponent<MeshFilter>().sharedMesh);

        // p3 joins into the freed slot 0 and takes the freed first team.
        game.Play("70 p3 UISubmit");
        Assert.Equal(3, Slot(0).rewiredIndex);
        Assert.Same(MenuMain.I.ListTeams[0], Slot(0).Team);

        // a leaver in screen mode: the next player in the slot starts in controller mode
        game.Play("80 p3 -UIVertical\n90 p3 -UIVertical\n100 p3 UICancel\n110 p2 UISubmit");
        // The two downs are the icon press and the toggle, as in the steering test.
        Assert.Equal(CarControlMode.controller, Slot(0).ControlMode);
        Assert.False(slot.SteeringModeThumbstick.gameObject.activeSelf);
    }

    [Fact]
    public void Countdown_CountsThreeTwoOneThenRaceBegins()
    {
        var game = Play.Start();
        game.Play(Play.TwoPlayersReady);
        // Ready players start the countdown at 3, and waits of 70 and 60 frames each move it on
        // one digit.
        game.Wait(1);
        Assert.Equal("3", MenuMain.I.CountdownText.text);
        Assert.True(MenuMain.I.CountdownText.gameObject.activeSelf);
        game.Wait(70);
        Assert.Equal("2", MenuMain.I.CountdownText.text);
        game.Wait(60);
        Assert.Equal("1", MenuMain.I.CountdownText.text);
        Assert.Equal(RaceState.initializing, RaceControl.I.State);

        game.Wait(200);
        Assert.False(MenuMain.I.gameObject.activeSelf);
        Assert.False(MenuLocal.I.gameObject.activeSelf);
        Assert.True(MenuData.LoadFromData);
        Assert.Equal(RaceState.start, RaceControl.I.State);
    }

    [Fact]
    public void Countdown_StopsOnJoinAndOnUnready()
    {
        var game = Play.Start();
        // The script continues TwoPlayersReady's frames: a new player joining at 40 stops the
        // countdown.
        game.Play(Play.TwoPlayersReady + "40 p2 UISubmit");
        Assert.False(MenuMain.I.CountdownText.gameObject.activeSelf);

        // The newcomer readying restarts it, and p1 unreadying at 60 stops it while slot 0 stays
        // ready.
        game.Play("50 p2 UISubmit");
        Assert.True(MenuMain.I.CountdownText.gameObject.activeSelf);
        game.Play("60 p1 UISubmit");
        Assert.False(MenuMain.I.CountdownText.gameObject.activeSelf);
        Assert.True(Slot(0).Ready);

        // Ready then cancel stops it again, and 300 more frames show that no race began.
        game.Play("70 p1 UISubmit\n80 p1 UICancel");
        Assert.False(MenuMain.I.CountdownText.gameObject.activeSelf);
        game.Wait(300);
        Assert.True(MenuMain.I.gameObject.activeSelf);
    }

    [Fact]
    public void MenuControl_PlayerTakesMenuInTeamColourMovesAndReturns()
    {
        var game = Play.Start();
        // p1 opens the menu first and keeps control when p0 presses start at 30.
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n20 p1 UIStart\n30 p0 UIStart");
        Assert.True(Slot(1).isControllingMenu);
        Assert.False(Slot(0).isControllingMenu);
        Assert.Same(MenuMain.I.FirstOfflineObject, Selected());
        Assert.Equal("\n In Menu", MenuLocal.I.PlayerSlots[1].DriverTeamNames.text);

        game.Play("60 p1 -UIVertical");
        // Forty frames after opening at 20, the menu stands exactly at its visible height; the
        // selected item takes p1's team colour and the one it left returns to ItemWhite.
        Assert.Equal(MenuMain.I.MenuItemsVisiblePos, MenuY());
        Assert.Same(MenuMain.I.TextLaps.gameObject, Selected());
        Assert.Equal(Slot(1).Team.Color, MenuMain.I.TextLaps.color);
        Assert.Equal(MenuMain.I.ItemWhite, MenuMain.I.FirstOfflineObject.GetComponent<Text>().color);

        game.Play("70 p1 UIVertical\n80 p1 UIStart");
        // Closing slides the menu away: 40 frames bring it within 5 of the hidden height, with
        // nothing selected and the slot's names back.
        game.Wait(40);
        Assert.False(Slot(1).isControllingMenu);
        Assert.Null(Selected());
        Assert.Equal(MenuMain.I.MenuItemsHiddenPos, MenuY(), 5f);
        Assert.Equal(Slot(1).Team.Driver + "\n" + Slot(1).Team.Name, MenuLocal.I.PlayerSlots[1].DriverTeamNames.text);
    }

    [Fact]
    public void MenuControl_EscapeShowsAndHides_ArrowsMove_ReturnSubmits()
    {
        var game = Play.Start();
        // Escape opens the menu, DownArrow selects laps, and Return raises them from three to
        // four.
        game.Play("10 p0 UISubmit\n20 key Escape\n60 key DownArrow\n70 key Return");
        Assert.Equal(MenuMain.I.MenuItemsVisiblePos, MenuY());
        Assert.Same(MenuMain.I.TextLaps.gameObject, Selected());
        Assert.Equal(4, BaseInfo.I.NumLaps);

        game.Play("80 key Escape");
        game.Wait(40);
        Assert.Null(Selected());
        Assert.Equal(MenuMain.I.MenuItemsHiddenPos, MenuY(), 5f);
    }

    [Fact]
    public void Laps_LeftRightWrapOneToTwelve()
    {
        var game = Play.Start();
        // p0 opens the menu, goes down to laps and presses left twice: three laps to two to one.
        game.Play("10 p0 UISubmit\n20 p0 UIStart\n30 p0 -UIVertical\n40 p0 -UIHorizontal\n50 p0 -UIHorizontal");
        Assert.Equal(1, BaseInfo.I.NumLaps);
        Assert.Equal("◀One Lap▶", MenuMain.I.TextLaps.text);

        // Left from one wraps to twelve, and right from twelve wraps back to one.
        game.Play("60 p0 -UIHorizontal");
        Assert.Equal(12, BaseInfo.I.NumLaps);
        Assert.Equal("◀Twelve Laps▶", MenuMain.I.TextLaps.text);

        game.Play("70 p0 UIHorizontal");
        Assert.Equal(1, BaseInfo.I.NumLaps);
        Assert.Same(MenuMain.I.ListTeams[0], Slot(0).Team);
    }

    [Fact]
    public void Weather_LeftRightCycleWithExplanation()
    {
        var game = Play.Start();
        // Weather runs random, clear skies, light rain: right from clear skies gives light rain,
        // left twice reaches random, and right returns to clear skies, which has no explanation.
        game.Play("10 p0 UISubmit\n20 key Escape\n30 key DownArrow\n40 key DownArrow\n50 key RightArrow");
        Assert.Equal(WeatherSetting.lightRain, BaseInfo.I.WeatherSetting);
        Assert.Equal("◀Light Rain▶", MenuMain.I.TextWeather.text);
        Assert.Equal(BaseInfo.I.WeatherExplain(WeatherSetting.lightRain), MenuMain.I.WeatherExplain.text);

        game.Play("60 key LeftArrow\n70 key LeftArrow");
        Assert.Equal("◀Random▶", MenuMain.I.TextWeather.text);
        Assert.Equal(BaseInfo.I.WeatherExplain(WeatherSetting.random), MenuMain.I.WeatherExplain.text);

        game.Play("80 key RightArrow");
        Assert.Equal("◀Clear Skies▶", MenuMain.I.TextWeather.text);
        Assert.Equal(string.Empty, MenuMain.I.WeatherExplain.text);
    }

    [Fact]
    public void Settings_ChangeItems_ReturnItemAndEscapeGoBack()
    {
        var game = Play.Start();
        var settings = SettingsMain.I;
        int quality = QualitySettings.GetQualityLevel();
        int width = Screen.width;
        // Two UpArrows from the first item reach settings, and Return opens it with visual quality
        // selected.
        game.Play("10 p0 UISubmit\n20 key Escape\n30 key UpArrow\n40 key UpArrow\n50 key Return");
        Assert.True(MenuMain.I.IsShowingSettings);
        Assert.True(settings.SettingsItems.activeSelf);
        Assert.Same(settings.TextVisualQuality.gameObject, Selected());

        // Quality wraps modulo the number of levels; the width is checked between the two rounds,
        // so only the second right press is shown to change the resolution.
        game.Play("60 key RightArrow\n70 key DownArrow\n80 key DownArrow\n90 key RightArrow");
        Assert.Equal((quality + 1) % QualitySettings.names.Length, QualitySettings.GetQualityLevel());
        Assert.Equal(width, Screen.width);
        game.Play("100 key DownArrow\n110 key DownArrow\n120 key DownArrow\n130 key RightArrow");
        Assert.NotEqual(width, Screen.width);
        Assert.False(SoundControl.I.VibrationAllowed);
        Assert.Equal("◀Vibration: Off▶", settings.TextVibration.text);

        // Down once more and Return close settings and select the settings item again.
        game.Play("140 key DownArrow\n150 key Return");
        Assert.False(MenuMain.I.IsShowingSettings);
        Assert.False(settings.SettingsItems.activeSelf);
        Assert.Same(MenuMain.I.SettingsItem, Selected());

        game.Play("160 key Return");
        Assert.True(MenuMain.I.IsShowingSettings);
        game.Play("170 key Escape");
        Assert.False(MenuMain.I.IsShowingSettings);
        Assert.Same(MenuMain.I.SettingsItem, Selected());
        Assert.Equal(MenuMain.I.MenuItemsVisiblePos, MenuY());
    }

    [Fact]
    public void Exit_Quits()
    {
        var game = Play.Start(out StringWriter log);
        // One UpArrow from the first item, where two reached settings, reaches exit.
        game.Play("10 p0 UISubmit\n20 key Escape\n30 key UpArrow\n40 key Return");
        Assert.True(game.Over);
        Assert.Contains("application quit", log.ToString());
    }

    [Fact]
    public void ControllerWarning_ShownWithNoJoystick_StaysOnConnectInMenu_JoinHidesIt()
    {
        var game = Play.Start(joysticks: 0);
        // With no joystick the warning is up, and connecting one in the menu keeps it up until a
        // player joins.
        game.Play("20 connect 0");
        Assert.True(MenuMain.I.controllerWarning.activeSelf);

        game.Play("30 p0 UISubmit");
        Assert.False(MenuMain.I.controllerWarning.activeSelf);
    }

    [Fact]
    public void ControllerConnect_HidesWarningWhilePaused()
    {
        var game = Play.Start(joysticks: 0);
        var warning = MenuMain.I.controllerWarning;
        // p4 joins, readies alone at 30 and pauses the race at 400 with the warning still shown.
        game.Play("2 p4 UISubmit\n30 p4 UISubmit\n400 p4 Pause");
        Assert.Equal(RaceState.paused, RaceControl.I.State);
        Assert.True(warning.activeSelf);

        game.Play("410 connect 0");
        Assert.False(warning.activeSelf);
    }

    [Fact]
    public void ControllerDisconnect_RemovesPlayerOnlyWhilePaused()
    {
        var game = Play.Start();
        // A disconnect and reconnect in the menu leave p2 joined in slot 2.
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n14 p2 UISubmit\n16 disconnect 2\n18 connect 2");
        Assert.True(Slot(2).Active);
        Assert.Equal(2, Slot(2).rewiredIndex);

        // All three ready and race; unplugging controller 1 while paused drops slot 1, clears its
        // team name and unreadies slot 0, which stays joined.
        game.Play("20 p0 UISubmit\n22 p1 UISubmit\n24 p2 UISubmit\n400 p0 Pause\n410 disconnect 1");
        Assert.Equal(RaceState.paused, RaceControl.I.State);
        Assert.False(Slot(1).Active);
        Assert.Equal(-1, Slot(1).rewiredIndex);
        Assert.Equal(string.Empty, Slot(1).Team.Name);
        Assert.False(Slot(0).Ready);
        Assert.True(Slot(0).Active);

        // after a track change: the unloaded scene's menu ignores it, the new one drops the player
        game = Play.Start();
        // In the menu, p0 changes the track with a right press between two submits before both
        // ready; the pause and disconnect come at 600 and 610.
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n20 p0 UIStart\n40 p0 UISubmit\n45 p0 UIHorizontal\n50 p0 UISubmit\n"
            + "60 p0 UISubmit\n62 p1 UISubmit\n600 p0 Pause\n610 disconnect 1");
        Assert.Equal(RaceState.paused, RaceControl.I.State);
        Assert.False(Slot(1).Active);
        Assert.True(Slot(0).Active);
    }
}
