/*
 * These tests check race mechanics through scripted play: the start grid and lights, gears,
 * steering, braking, corners, collisions, drafting, laps, finishing and practice. Expected speeds
 * come from BaseCar.I.AccelerationCurve, using each car's distance to its gear markers. To moves
 * to an absolute frame, and Mash builds repeated presses. The assertions read RaceControl.I,
 * PauseMenu.I and the cars in ListCars, which the laps test shows are kept in race order with the
 * leader at index 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class RaceTests
{
    const string ThreePlayersReady = "10 p0 UISubmit\n12 p1 UISubmit\n14 p2 UISubmit\n20 p0 UISubmit\n22 p1 UISubmit\n24 p2 UISubmit\n";

    static Car CarOf(int player)
    {
        // Single throws if no car, or more than one car, uses the controller.
        return RaceControl.I.ListCars.Single(c => c.ControllerIndex == player);
    }

    static void To(Game game, int frame)
    {
        // This waits the gap to an absolute frame. From frame 530, To(game, 641) waits 111 frames.
        // It expects the target to be ahead of the current frame.
        game.Wait(frame - game.Frame);
    }

    // a player pressing the button every other frame, as one does to shift at the first chance
    static string Mash(int player, string action, int from, int to)
    {
        // The count is (to - from) / 2 + 1. Mash(0, "GearUp", 530, 790) gives 131 lines, at frames
        // 530, 532, up to 790.
        return string.Concat(Enumerable.Range(0, (to - from) / 2 + 1).Select(i => (from + 2 * i) + " p" + player + " " + action + "\n"));
    }

    [Fact]
    public void Start_TeamCarsOnTheGridUnderRedThenGreenLights()
    {
        var game = Play.Start();
        game.Play(Play.TwoPlayersReady);
        // At 300 the menu camera is still on, with a height between 81 and 99.
        To(game, 300);
        Assert.True(RaceControl.I.MenuCamera.enabled);
        Assert.InRange(RaceControl.I.MenuCamera.transform.position.y, 81f, 99f);

        // At 400 the race view has taken over, with the first red light on and the cars on the
        // grid.
        To(game, 400);
        RaceControl race = RaceControl.I;
        Assert.False(race.MenuCamera.enabled);
        Assert.True(race.RaceCanvas.enabled);
        Assert.Equal("RACE", race.TitleCard.text);
        Assert.Equal("1/3", race.LapCounter.text);
        Assert.Equal(new[] { true, false, false }, race.CountdownObjects.Select(o => o.activeSelf));
        Assert.Equal(BaseInfo.I.CountdownRed, race.CountdownObjects[0].GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(new[] { true, true, false, false }, PauseMenu.I.TimingTexts.Select(t => t.enabled));
        Assert.Equal(2, race.ListCars.Count);
        // With two players, the cars sit on grid spots 5 and 10.
        Assert.Equal(new[] { 5f, 10f }, race.ListCars.Select(c => c.walker.Position).OrderBy(p => p));
        foreach (Car car in race.ListCars)
        {
            // PlayerNumber is 1-based, so subtracting 1 indexes MenuData.ListPlayers.
            Player player = MenuData.ListPlayers[car.PlayerNumber - 1];
            Assert.Equal(player.rewiredIndex, car.ControllerIndex);
            Assert.Equal(player.Team.Color, car.PlayerColor);
            Assert.Same(player.Team.raceCar.GetComponent<MeshFilter>().sharedMesh, car.CarModel.GetComponent<MeshFilter>().sharedMesh);
            Assert.True(car.isStopped);
        }

        // The lights step through one per 50 frames: the second light at 450 and the third at 500.
        To(game, 450);
        Assert.Equal(new[] { false, true, false }, race.CountdownObjects.Select(o => o.activeSelf));
        To(game, 500);
        Assert.Equal(new[] { false, false, true }, race.CountdownObjects.Select(o => o.activeSelf));
        Assert.Equal(RaceState.start, race.State);
        To(game, Play.Green);
        Assert.Equal(RaceState.racing, race.State);
        // At green, every light turns green.
        Assert.All(race.CountdownObjects, o => Assert.Equal(BaseInfo.I.CountdownGreen, o.GetComponent<UnityEngine.UI.Image>().color));

        // another seed, another grid
        float spot = CarOf(0).walker.Position;
        // Seed 5 instead of 1 puts controller 0's car on a different spot.
        game = Play.Start(out StringWriter _, 4, 5);
        game.Play(Play.TwoPlayersReady);
        To(game, 400);
        Assert.NotEqual(spot, CarOf(0).walker.Position);
    }

    [Fact]
    public void Driving_GearUpStartsTheCarAndShiftsOnlyAtHighRevs()
    {
        var game = Play.Start();
        // The GearUp at 590 comes before high revs, so it is ignored and the car stays in gear 0.
        game.Play(Play.TwoPlayersReady + "530 p0 GearUp\n590 p0 GearUp");
        Car car = CarOf(0);
        AnimationCurve curve = BaseCar.I.AccelerationCurve;
        Assert.False(car.isStopped);
        Assert.True(CarOf(1).isStopped);
        Assert.Equal(0, car.Gear);
        Assert.True(car.gear1Start.Position > car.walker.Position);
        float lineStart = car.splineRenderer.StartT;
        game.Wait(1);
        // The expected speed reads the curve at how far the car has come into first gear.
        // distToGears[0] minus the distance still left to gear1Start gives that distance.
        Assert.Equal(curve.Evaluate(car.distToGears[0] - (car.gear1Start.Position - car.walker.Position)), car.walker.Speed, 4);

        // By 641 the car has reached high revs, shifting is allowed, and speed is held at key 2's
        // value.
        To(game, 641);
        Assert.True(car.CanSwitchGear);
        Assert.Equal(curve.keys[2].value, car.walker.Speed);
        // The drawn line's start moves ahead as the car drives.
        Assert.True(car.splineRenderer.StartT > lineStart);
        game.Play("650 p0 GearUp");
        Assert.Equal(1, car.Gear);
        Assert.True(car.gear2Start.Position > car.walker.Position);
        To(game, 770);
        // By 770, second gear has raised speed to key 4's value.
        Assert.Equal(curve.keys[4].value, car.walker.Speed);
    }

    static void AssertLineAt(Car car, List<Transform> extents)
    {
        // Only x and z are compared, to 2 decimal places, so height differences do not count.
        Vector3 anchor = car.DrivePath.GetAnchor(car.ControlIndex), extent = extents[car.ControlIndex].position;
        Assert.Equal(extent.x, anchor.x, 2);
        Assert.Equal(extent.z, anchor.z, 2);
    }

    [Fact]
    public void Steering_ControllerModeByTrackDirection_ScreenModeTowardTheInnerSide()
    {
        var game = Play.Start();
        // player 1's down presses in the menu: the first shows the steering icon, the second turns screen mode on
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n14 p1 -UIVertical\n16 p1 -UIVertical\n20 p0 UISubmit\n22 p1 UISubmit\n"
            + "530 p0 GearUp\n530 p1 GearUp\n540 p0 Vertical 1\n540 p1 Vertical 1");
        Car controller = CarOf(0), screen = CarOf(1);
        Assert.Equal(CarControlMode.screen, screen.controlMode);
        Assert.Equal(CarControlMode.controller, controller.controlMode);
        // The controller-mode car's steering value on the grid is recorded, so later checks can
        // show what an up press leaves unchanged.
        float grid = controller.controlMag;

        // up: the inner side on screen at the first corner
        game.Play("600 p0 Vertical 0\n600 p1 Vertical 0");
        Assert.Equal(0f, screen.controlMag);
        AssertLineAt(screen, TrackExtents.I.innerExtents);
        Assert.Equal(grid, controller.controlMag);

        // right: the outer side of a counter-clockwise track for the controller
        game.Play("601 p0 Horizontal 1\n601 p1 Horizontal 1\n660 p0 Horizontal 0");
        Assert.Equal(1f, controller.controlMag);
        AssertLineAt(controller, TrackExtents.I.outerExtents);
        Assert.Equal(0f, screen.controlMag);
    }

    [Fact]
    public void Braking_GearDownBrakesToTheGearBelow_AgainLocksTheBrakes()
    {
        var game = Play.Start();
        // p0 presses GearDown once, and p1 presses it twice, ten frames apart.
        game.Play(Play.TwoPlayersReady + "530 p0 GearUp\n530 p1 GearUp\n650 p0 GearUp\n650 p1 GearUp\n760 p0 GearDown\n760 p1 GearDown\n770 p1 GearDown");
        Car braking = CarOf(0), locked = CarOf(1);
        Assert.True(braking.isBraking);
        Assert.Equal(1, braking.Gear);
        Assert.True(locked.isBrakingHard);
        Assert.True(locked.smoke.isPlaying);

        // By 815, the braking car is back in gear 0 at key 2's speed, and the locked car has
        // stopped.
        To(game, 815);
        Assert.False(braking.isBraking);
        Assert.Equal(0, braking.Gear);
        Assert.Equal(BaseCar.I.AccelerationCurve.keys[2].value, braking.walker.Speed);
        Assert.False(locked.isBrakingHard);
        Assert.True(locked.isStopped);
        Assert.Equal(0f, locked.walker.Speed);
    }

    [Fact]
    public void Corners_TwoGearsAboveCrashes_TheCarSlidesAndDisappears()
    {
        // seed 6 puts player 0 at the front; the others stay on the grid
        var game = Play.Start(out StringWriter _, 4, 6);
        // p0 presses GearUp every other frame, reaching gear 3, two above what the corner allows.
        game.Play(ThreePlayersReady + Mash(0, "GearUp", 530, 790));
        Car car = CarOf(0);
        Assert.True(car.HasCrashed);
        Assert.Equal(3, car.Gear);
        Assert.True(RaceControl.I.CrashMask.enabled);
        // The crashed car is moved to the end of ListCars.
        Assert.Same(car, RaceControl.I.ListCars.Last());
        Vector3 crashedAt = car.transform.position;

        // By 900 the crash mask is off and the car has slid more than 10 units, but it is still
        // initialized.
        To(game, 900);
        Assert.False(RaceControl.I.CrashMask.enabled);
        Assert.True(Vector3.Distance(crashedAt, car.transform.position) > 10f);
        Assert.True(car.isInitialized);
        // By 1100 the car is hidden, and the race goes on without it.
        To(game, 1100);
        Assert.False(car.isInitialized);
        Assert.False(car.CarModel.activeSelf);
        Assert.Equal(RaceState.racing, RaceControl.I.State);
    }

    [Fact]
    public void Corners_OneGearAboveSpinsToAStop()
    {
        var game = Play.Start();
        // The third GearUp at 820 puts p0 in gear 2, one above what corner 2 allows.
        game.Play(Play.TwoPlayersReady + "530 p0 GearUp\n650 p0 GearUp\n820 p0 GearUp");
        Assert.Equal(2, CarOf(0).Gear);
        To(game, 900);
        Car car = CarOf(0);
        Assert.True(car.hasSpun);
        Assert.True(car.isStopped);
        Assert.Equal(0f, car.walker.Speed);
        Assert.False(car.HasCrashed);
        Assert.Equal(1, RaceControl.I.NumSpins);
    }

    [Fact]
    public void Collision_CarRunsIntoAStoppedCar_SparksSpinShakeAndRumble()
    {
        var game = Play.Start();
        // player 1, ahead, locks the brakes; player 0, still in first gear, runs into it
        game.Play(Play.TwoPlayersReady + "530 p0 GearUp\n530 p1 GearUp\n650 p1 GearUp\n760 p1 GearDown\n770 p1 GearDown");
        // The collision happens between 858 and 861. The camera position is recorded just before
        // it.
        To(game, 858);
        Assert.Equal(0, RaceControl.I.NumCollisions);
        Vector3 camera = RaceControl.I.RaceCamera.transform.position;
        To(game, 861);
        Car car = CarOf(0);
        Assert.Equal(1, RaceControl.I.NumCollisions);
        Assert.True(car.sparks.isPlaying);
        Assert.True(car.isBrakingHard);
        Assert.True(car.hasSpun);
        // The car that was hit gets full vibration on joystick 1, and the car that hit it gets
        // some on joystick 0.
        Assert.Equal(1f, Rewired.ReInput.GetJoystick(1).Vibration);
        Assert.True(Rewired.ReInput.GetJoystick(0).Vibration > 0f);
        To(game, 870);
        // The camera moving more than 0.5 units within 9 frames shows the shake.
        Assert.True(Vector3.Distance(camera, RaceControl.I.RaceCamera.transform.position) > 0.5f);
    }

    // the speed third gear's stretch of the acceleration curve gives at the car's place
    static float ThirdGearSpeed(Car car)
    {
        // This is how far the car is into third gear: distToGears[2] minus the distance still left
        // to gear3Start.
        float toMarker = car.distToGears[2] - (car.gear3Start.Position - car.walker.Position);
        // Adding the time of the key at accelKeys[1] shifts that distance onto third gear's part
        // of the curve.
        return BaseCar.I.AccelerationCurve.Evaluate(toMarker + BaseCar.I.AccelerationCurve.keys[BaseCar.I.accelKeys[1]].time);
    }

    [Fact]
    public void Drafting_CloseBehindACarInGear_BoostsSpeed()
    {
        var game = Play.Start();
        game.Play(Play.TwoPlayersReady + "530 p0 GearUp\n530 p1 GearUp\n650 p0 GearUp\n650 p1 GearUp\n760 p0 GearUp\n760 p1 GearUp");
        To(game, 780);
        Car behind = RaceControl.I.ListCars[1], ahead = RaceControl.I.ListCars[0];
        Assert.True(behind.draftingEffect.activeSelf);
        Assert.False(ahead.draftingEffect.activeSelf);
        // The car behind gets exactly DraftingBoost on top of its gear speed, to 3 decimal places,
        // while the car ahead gets none.
        Assert.Equal(ThirdGearSpeed(behind) + BaseCar.I.DraftingBoost, behind.walker.Speed, 3);
        Assert.Equal(ThirdGearSpeed(ahead), ahead.walker.Speed, 3);
    }

    [Fact]
    public void Drafting_WorksBehindAnyCar_NotOnlyTheLastListed()
    {
        var game = Play.Start();
        // p1's extra GearUp at 720 puts it in the middle, just behind the leader.
        game.Play(ThreePlayersReady + "530 p0 GearUp\n530 p1 GearUp\n530 p2 GearUp\n700 p0 GearUp\n700 p1 GearUp\n700 p2 GearUp\n720 p1 GearUp");
        To(game, 770);
        // the middle car, right behind the leader, with the third car behind it
        Car middle = RaceControl.I.ListCars[1];
        Assert.True(middle.Gear > 0 && RaceControl.I.ListCars[0].Gear > 0);
        Assert.True(middle.draftingEffect.activeSelf);
    }

    [Fact]
    public void Laps_CountedAtTheFinishLine_PlacesByLapsThenPosition_FinalLapWarning()
    {
        var game = Play.TwoPlayerRace(out StringWriter _);
        game.Play("650 p0 GearUp\n650 p1 GearUp");
        // At 1300 no lap has been counted yet. By 1320 the leader has crossed the line.
        To(game, 1300);
        Car leader = RaceControl.I.ListCars[0], second = RaceControl.I.ListCars[1];
        Assert.Equal(0, leader.LapsCompleted);
        Assert.Equal("1/3", RaceControl.I.LapCounter.text);
        To(game, 1320);
        Assert.Equal(1, leader.LapsCompleted);
        Assert.Equal(0, second.LapsCompleted);
        // After crossing, the leader's position starts again from a low value, so it reads lower
        // than the second car's. Ordering goes by laps first.
        Assert.True(leader.walker.Position < second.walker.Position);
        Assert.Same(leader, RaceControl.I.ListCars[0]);
        Assert.Equal("2/3", RaceControl.I.LapCounter.text);
        Assert.False(RaceControl.I.finalLapWarning.enabled);
        To(game, 2100);
        Assert.Equal("3/3", RaceControl.I.LapCounter.text);
        // On the last lap, the warning is turned on.
        Assert.True(RaceControl.I.finalLapWarning.enabled);
    }

    static string[] Texts(List<UnityEngine.UI.Text> texts)
    {
        // Only the first two rows matter with two players.
        return texts.Take(2).Select(t => t.text).ToArray();
    }

    [Fact]
    public void Finish_RaceOverWithPoints_SecondRaceEndsTheSeasonWithTieBreakAndWreath()
    {
        var game = Play.TwoPlayerRace(out StringWriter _);
        game.Play("650 p0 GearUp\n650 p1 GearUp");
        // At 2790 only the winner has finished, and the board stays down until the second car does
        // too.
        To(game, 2790);
        Car winner = RaceControl.I.ListCars[0], second = RaceControl.I.ListCars[1];
        Assert.True(winner.FinishedRace);
        Assert.False(second.FinishedRace);
        Assert.False(PauseMenu.I.PauseCanvas.enabled);
        To(game, 3100);
        Assert.True(second.FinishedRace);
        Assert.True(PauseMenu.I.PauseCanvas.enabled);
        Assert.Equal("Race Over", PauseMenu.I.PauseTitleCard.text);
        Assert.Equal(new[] { "Pl. " + winner.PlayerNumber, "Pl. " + second.PlayerNumber }, Texts(PauseMenu.I.TimingTexts));
        Assert.Equal(new[] { "1", "0" }, Texts(PauseMenu.I.RacePoints));
        Assert.Equal(new[] { "1", "0" }, Texts(PauseMenu.I.SeasonPoints));
        Assert.Equal("1 Races Left", PauseMenu.I.RacesLeft.text);
        Assert.False(PauseMenu.I.LaurelWreath.enabled);

        // Continue: the next race, where the other player wins: one point each, the last winner takes the tie
        int other = second.PlayerNumber - 1;
        // other is the second-placed car's 0-based player index. If other is 1, p1 shifts at 3380
        // and 3500 while p0 waits until 3700 and 3820, so p1 wins. The result is 1-1 in races, and
        // the latest winner goes first.
        game.Play("3110 p0 UISubmit\n3380 p" + other + " GearUp\n3500 p" + other + " GearUp\n3700 p" + (1 - other) + " GearUp\n3820 p" + (1 - other) + " GearUp");
        To(game, 6100);
        Assert.Equal("Race Over", PauseMenu.I.PauseTitleCard.text);
        Assert.Equal("0 Races Left", PauseMenu.I.RacesLeft.text);
        Assert.Equal(new[] { "Pl. " + (other + 1), "Pl. " + (2 - other) }, Texts(PauseMenu.I.SeasonTexts));
        Assert.Equal(new[] { "2", "1" }, Texts(PauseMenu.I.SeasonPoints));
        Assert.True(PauseMenu.I.LaurelWreath.enabled);

        // three players over two laps, 3-3 between Pl. 1 and Pl. 3 with Pl. 1 winning the last race: its tie-break point puts it first
        game = Play.Start();
        BaseInfo.I.NumLaps = 2;
        // Over two laps, p1 starts late at 560 and p2 shifts early. The submit at 3291 starts race
        // two, where p0 shifts first and wins.
        game.Play(ThreePlayersReady + "530 p0 GearUp\n530 p2 GearUp\n560 p1 GearUp\n690 p2 GearUp\n3291 p0 UISubmit\n3560 p0 GearUp\n3560 p2 GearUp\n3720 p0 GearUp");
        To(game, 6100);
        // Tied 3-3, Pl. 1 goes ahead with the tie-break point from winning the last race, making
        // 4-3.
        Assert.Equal(new[] { "Pl. 1", "Pl. 3" }, Texts(PauseMenu.I.SeasonTexts));
        Assert.Equal(new[] { "4", "3" }, Texts(PauseMenu.I.SeasonPoints));
    }

    [Fact]
    public void Practice_SingleCar_NoLapCounterAndLapsNotCounted()
    {
        var game = Play.Start();
        // A single joined player gets a practice run rather than a race.
        game.Play("10 p0 UISubmit\n20 p0 UISubmit\n530 p0 GearUp\n650 p0 GearUp");
        Assert.Equal("PRACTICE", RaceControl.I.TitleCard.text);
        Assert.True(RaceControl.I.IsPractice);
        Assert.False(RaceControl.I.LapCounter.enabled);
        Assert.False(PauseMenu.I.RaceTiming.gameObject.activeSelf);
        To(game, 1400);
        Car car = RaceControl.I.ListCars.Single();
        // By 1400 the car has passed the line again, so its position is below 100. LapsCompleted
        // stays 0, but the practice_laps stat counts the lap.
        Assert.True(car.walker.Position < 100f);
        Assert.Equal(0, car.LapsCompleted);
        Assert.True(Steamworks.SteamUserStats.GetStat("practice_laps", out int laps) && laps == 1);
        Assert.False(RaceControl.I.FirstCarFinish);
    }
}
