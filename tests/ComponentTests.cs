/*
 * Scene-free tests call Engine.Reset, build their own objects and step them with Engine.Frame;
 * scene tests begin with Play.Start or Play.TwoPlayerRace and advance with game.Wait frame counts
 * and game.Play input scripts keyed by frame number. The spline tests share the Circle loop and
 * compare points with Near. Their comments count 60 frames as one second, so 240 frames are 4 s.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The components and the network layer's calls, each run by the stand-in's frame loop
// as Unity runs it: in the host's scenes where they sit there, on objects built here otherwise.
public class ComponentTests
{
    /// <summary>
    /// Passes when the straight-line distance between the points is under tol, so one check covers
    /// all three axes; a failure prints both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tol)
    {
        Assert.True(Vector3.Distance(expected, actual) < tol, $"expected {expected}, got {actual}");
    }

    // A loop of four curves on a circle (radius 5 unless given) around the origin, in the ground plane.
    static BezierSpline Circle(float radius = 5f)
    {
        var go = new GameObject("circle");
        // The object stays inactive while its curves are added, looped and shaped, so whatever
        // runs on activation sees the finished loop.
        go.SetActive(false);
        var s = go.AddComponent<BezierSpline>();
        s.Reset();
        for (int i = 1; i < 4; i++) s.AddCurve();
        s.Loop = true;
        s.Circularize(radius);
        go.SetActive(true);
        return s;
    }

    [Fact]
    public void SplineRenderer_DrawsTheSpan_WrapsPastTheEnd_HidesAndEasesItsEnd()
    {
        Engine.Reset();
        var s = Circle();
        var line = new GameObject("line").AddComponent<LineRenderer>();
        var r = line.gameObject.AddComponent<BezierSplineRenderer>();
        r.spline = s;
        r.StartT = 0.2f;
        r.EndT = 0.6f;
        Engine.Frame();
        // Default drawing gives 201 positions, so point k lies at t = 0.2 + k/200 × 0.4: index 100
        // is 0.4 and index 200 is 0.6.
        Assert.Equal(201, line.numPositions);
        Near(s.GetPoint(0.2f), line.GetPosition(0), 1e-3f);
        Near(s.GetPoint(0.4f), line.GetPosition(100), 1e-3f);
        Near(s.GetPoint(0.6f), line.GetPosition(200), 1e-3f);

        r.StartT = 1.8f; // read as 0.8: the line runs 0.8..1, then 0..0.2
        r.EndT = 0.2f;
        Engine.Frame();
        // The same 0.4 span: index 50 is 0.8 + 0.1 = 0.9, and index 150 is 0.8 + 0.3 = 1.1, drawn
        // at 0.1.
        Near(s.GetPoint(0.9f), line.GetPosition(50), 1e-3f);
        Near(s.GetPoint(0.1f), line.GetPosition(150), 1e-3f);

        r.IsHidden = true;
        Engine.Frame();
        Assert.Equal(-1000f, line.GetPosition(77).y);

        r.IsHidden = false;
        r.LerpEnd = true;
        r.LerpEndStr = 0.5f;
        r.StartT = 0.1f;
        // Pins the drawn end at 0.3 so the easing is known: 0.3 + 0.5 × (0.7 − 0.3) = 0.5, then
        // 0.5 + 0.5 × (0.7 − 0.5) = 0.6.
        r.SetEndTLerpOverride(0.3f);
        r.EndT = 0.7f; // the drawn end moves half way each frame: 0.5, then 0.6
        Engine.Frame();
        Near(s.GetPoint(0.5f), line.GetPosition(200), 1e-3f);
        Engine.Frame();
        Near(s.GetPoint(0.6f), line.GetPosition(200), 1e-3f);

        // With easing off the end goes straight to EndT, so the last of the 101 points sits on
        // 0.7.
        r.LerpEnd = false;
        r.Resolution = 100; // the line takes as many positions as it draws
        r.EndT = 0.7f;
        Engine.Frame();
        Assert.Equal(101, line.numPositions);
        Near(s.GetPoint(0.7f), line.GetPosition(100), 1e-3f);
    }

    [Fact]
    public void Movers_GoAlongTheSpline_FacingAlongIt()
    {
        Engine.Reset();
        var s = Circle();
        var byT = new GameObject("walker").AddComponent<SplineWalker>();
        byT.Spline = s;
        byT.MoveMode = SplineWalkerMoveMode.spline;
        byT.Speed = 0.1f; // t per second
        var walker = new GameObject("walker by distance").AddComponent<SplineWalker>();
        walker.Spline = s;
        walker.MoveMode = SplineWalkerMoveMode.distance;
        walker.Speed = 9f; // units per second, here and below
        var curve = new GameObject("curve").AddComponent<SplineCurveMover>();
        curve.Spline = s;
        curve.Speed = 9f;
        var point = new GameObject("point").AddComponent<SplinePointMover>();
        point.Spline = s;
        point.Speed = 9f;
        var distance = new GameObject("distance").AddComponent<SplineDistanceMover>();
        distance.Spline = s;
        distance.Speed = 0.15f; // units per frame

        var steps = new List<float>();
        // 4 s: 36 units, once round the loop of about 31.6 and on
        for (int i = 0; i < 240; i++)
        {
            Vector3 before = distance.transform.position;
            Engine.Frame();
            steps.Add(Vector3.Distance(before, distance.transform.position));
        }
        Near(s.GetPoint(0.4f), byT.transform.position, 1e-3f);
        // 36 units is one lap plus 36 − SplineLength, about 4.4, so the distance-driven movers
        // must stand that far along; 0.3 leaves room for their stepping.
        Vector3 there = s.GetPoint(s.TfromLength(36f - s.SplineLength));
        foreach (Component mover in new Component[] { walker, curve, point })
        {
            Near(there, mover.transform.position, 0.3f);
        }
        // the distance mover steps its Speed each frame, within its tolerance of 0.1, but for the
        // first (placed at the start) and the one that wraps from t 0.99 to 0
        Assert.All(steps.Skip(1).OrderBy(d => d).SkipLast(1), d => Assert.InRange(d, 0.05f, 0.25f));
        // A dot product within ±0.05 of zero between the unit forward and the unit radius keeps
        // the facing within about 3° of the tangent; the distance mover is not checked here.
        foreach (Component mover in new Component[] { byT, walker, curve, point })
        {
            // on the circle the way ahead is square to the radius
            Assert.InRange(Vector3.Dot(mover.transform.forward, mover.transform.position.normalized), -0.05f, 0.05f);
        }
    }

    [Fact]
    public void Movers_BackwardsWrapToTheEnd_AndFindAnEarlierPlace()
    {
        Engine.Reset();
        var s = Circle();
        var byT = new GameObject("walker").AddComponent<SplineWalker>();
        byT.Spline = s;
        byT.MoveMode = SplineWalkerMoveMode.spline;
        byT.Speed = -0.1f;
        var walker = new GameObject("walker by distance").AddComponent<SplineWalker>();
        walker.Spline = s;
        walker.MoveMode = SplineWalkerMoveMode.distance;
        walker.Speed = -9f;
        var curve = new GameObject("curve").AddComponent<SplineCurveMover>();
        curve.Spline = s;
        curve.Speed = -9f;
        var point = new GameObject("point").AddComponent<SplinePointMover>();
        point.Spline = s;
        point.Speed = -9f;
        for (int i = 0; i < 60; i++)
        {
            Engine.Frame();
        }
        // 1 s back from the start
        Near(s.GetPoint(0.9f), byT.transform.position, 1e-3f);
        // 9 units back from the start wraps to SplineLength − 9, about 22.6 along the loop.
        Vector3 there = s.GetPoint(s.TfromLength(s.SplineLength - 9f));
        foreach (Component mover in new Component[] { walker, curve, point })
        {
            Near(there, mover.transform.position, 0.3f);
        }
        // The curve mover's own Anchor and CurveT must name its exact place, to 1e-4.
        Near(s.GetPoint(curve.Anchor, curve.CurveT), curve.transform.position, 1e-4f);

        point.Speed = 0f;
        // No frame runs between these sets and the checks, so the Position setter itself must
        // place the transform and set T, also when the new place, 5, lies before the old one, 20.
        point.Position = 20f;
        point.Position = 5f;
        Near(s.GetPoint(s.TfromLength(5f)), point.transform.position, 1e-3f);
        Assert.Equal(s.TfromLength(5f), point.T, 1e-4f);
    }

    [Fact]
    public async Task DistanceMover_OnALongLoop_StepsItsSpeedAndPastTheEnd()
    {
        Engine.Reset();
        var s = Circle(100f); // about 628 long: a step of 0.005 in t is about 3 units
        var distance = new GameObject("distance").AddComponent<SplineDistanceMover>();
        distance.Spline = s;
        distance.Speed = 10f;
        var steps = new List<float>();
        // The frames run on a pool thread so the ten-second race below can fail the test instead
        // of hanging it.
        Task frames = Task.Run(() =>
        {
            Engine.Frame(); // placed at the start
            // t 0.986 is about 0.014 × 628 ≈ 8.8 units from the end.
            distance.transform.position = s.GetPoint(0.986f); // less than its Speed from the end
            // Seventy steps of 10 are 700 units, past one lap of about 628, so the end is crossed;
            // the range check's top of 13.5 allows 10 plus a t step of about 3.1.
            for (int i = 0; i < 70; i++)
            {
                Vector3 before = distance.transform.position;
                Engine.Frame();
                steps.Add(Vector3.Distance(before, distance.transform.position));
            }
        });
        Assert.Same(frames, await Task.WhenAny(frames, Task.Delay(10000))); // else the search for a step does not end
        // each step within a t step of 0.005 past its Speed, but for the one that wraps from t 0.99 to 0
        Assert.All(steps.OrderBy(d => d).SkipLast(1), d => Assert.InRange(d, 9.8f, 13.5f));
    }

    [Fact]
    public void GearMarkerDiscs_AreFilledCircles_RebuiltWhenChanged()
    {
        var game = Play.Start();
        game.Wait(1);
        var disc = GameObject.Find("_gearVisualMarker").transform.FindChild("center").GetComponent<BuildFilledCircleMesh>();
        Mesh mesh = disc.GetComponent<MeshFilter>().sharedMesh;
        // One centre vertex plus one per rim element: 17 here, 5 once elements is 4.
        Assert.Equal(17, mesh.vertices.Length);
        Assert.Equal(Vector3.zero, mesh.vertices[0]);
        // The first rim vertex sits straight up from the centre at the radius, 1 here.
        Near(new Vector3(0, 1, 0), mesh.vertices[1], 1e-4f);

        disc.radius = 2f;
        game.Wait(1);
        Near(new Vector3(0, 2, 0), mesh.vertices[1], 1e-4f);
        disc.elements = 4;
        game.Wait(1);
        // Rebuilt in place: the filter keeps the same Mesh object, whose vertices now hold the new
        // shape.
        Assert.Same(mesh, disc.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(5, mesh.vertices.Length);
        Near(new Vector3(2, 0, 0), mesh.vertices[2], 1e-4f); // a quarter turn clockwise from the top
        // Each triangle is the centre and two neighbouring rim vertices; the last, 0-4-1, closes
        // the fan back to the first rim vertex.
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 1 }, mesh.triangles.Take(12));
    }

    [Fact]
    public void FinalLapWarning_Pulses()
    {
        var game = Play.Start();
        // a one-lap race: item_laps_m left twice from three laps
        game.Play("10 p0 UISubmit\n12 p1 UISubmit\n14 p0 UIStart\n30 p0 -UIVertical\n40 p0 -UIHorizontal\n42 p0 -UIHorizontal\n50 p0 UIStart\n60 p0 UISubmit\n62 p1 UISubmit");
        game.Wait(540);
        Assert.True(RaceControl.I.finalLapWarning.enabled);
        var group = RaceControl.I.finalLapWarning.GetComponent<CanvasGroup>();
        var alphas = new List<float>();
        // Each of three frames must give |sin(2 × Time.time)|, and the three alphas must differ,
        // so the warning pulses rather than holding one value.
        for (int i = 0; i < 3; i++)
        {
            game.Wait(1);
            Assert.Equal(Mathf.Abs(Mathf.Sin(Time.time * 2)), group.alpha, 1e-5f);
            alphas.Add(group.alpha);
        }
        Assert.Equal(3, alphas.Distinct().Count());
    }

    [Fact]
    public void Rain_FacesTheRaceCamera()
    {
        var game = Play.Start();
        // heavy rain: item_conditions_m right twice, then ready: the weather is set as the race starts
        game.Play("10 p0 UISubmit\n20 p0 UIStart\n30 p0 -UIVertical\n40 p0 -UIVertical\n50 p0 UIHorizontal\n60 p0 UIHorizontal\n70 p0 UIStart\n80 p0 UISubmit\n340 screen");
        Transform rain = RaceControl.I.Rain.transform;
        Assert.True(rain.gameObject.activeInHierarchy);
        Transform camera = RaceControl.I.transform;
        // An arbitrary tilt; a frame later the rain's forward and up must both match the camera's,
        // which fixes its whole rotation.
        camera.rotation = Quaternion.Euler(60, 30, 0);
        game.Wait(1);
        Near(camera.forward, rain.forward, 1e-4f);
        Near(camera.up, rain.up, 1e-4f);
    }

    [Fact]
    public void RaceCamera_DrawsItsGridAfterRender_AndAsksForDepth()
    {
        var game = Play.Start();
        // Emptied first so the list holds only what the next frame draws.
        GL.Vertices.Clear();
        game.Wait(1);
        Assert.Equal(DepthTextureMode.Depth, RaceControl.I.RaceCamera.depthTextureMode);
        // Six lines as vertex pairs on a 1920 × 1080 screen: thirds across at y 360 and 720,
        // thirds down at x 640 and 1280, then centre lines at x 960 and y 540.
        Assert.Equal(new[]
        {
            new Vector3(0, 360, 0), new Vector3(1920, 360, 0), new Vector3(0, 720, 0), new Vector3(1920, 720, 0),
            new Vector3(640, 0, 0), new Vector3(640, 1080, 0), new Vector3(1280, 0, 0), new Vector3(1280, 1080, 0),
            new Vector3(960, 0, 0), new Vector3(960, 1080, 0), new Vector3(0, 540, 0), new Vector3(1920, 540, 0)
        }, GL.Vertices);
    }

    [Fact]
    public void Cursor_HidesFiveSecondsAfterTheMouseStops()
    {
        var game = Play.Start();
        // Hidden first, so only the mouse moving to a new place can show the cursor again a frame
        // later.
        Cursor.visible = false;
        Input.mousePosition = new Vector3(300, 200, 0);
        game.Wait(1);
        Assert.True(Cursor.visible);
        // Five seconds at 60 frames a second is 300 frames: still visible at frame 296, hidden by
        // frame 306.
        game.Wait(295);
        Assert.True(Cursor.visible);
        game.Wait(10);
        Assert.False(Cursor.visible);
        // Input is static state, so the mouse is put back for the tests that follow.
        Input.mousePosition = Vector3.zero;
    }

    [Fact]
    public void CarSmear_GetsItsLastThreePositions()
    {
        var game = Play.TwoPlayerRace(out _);
        Car car = RaceControl.I.ListCars[0];
        var seen = new List<Vector4>();
        for (int i = 0; i < 3; i++)
        {
            game.Wait(1);
            // The Vector3 position widens to a Vector4 with w 0, the form the material's vectors
            // are compared in.
            seen.Add(car.transform.position);
        }
        // Three distinct places mean the car moved each frame, so the check below shows the newest
        // in _Position and the oldest in _PrevPosition2.
        Assert.Equal(3, seen.Distinct().Count());
        Material mat = car.GetComponent<Renderer>().material;
        Assert.Equal(seen[2], mat.GetVector("_Position"));
        Assert.Equal(seen[1], mat.GetVector("_PrevPosition"));
        Assert.Equal(seen[0], mat.GetVector("_PrevPosition2"));
    }

    [Fact]
    public void MenuItemHighlight_OnSelectAndHover_OffOnDeselectSubmitClickAndExit()
    {
        var game = Play.Start();
        game.Play("10 p0 UISubmit\n20 p0 UIStart");
        SelectedUI tracks = MenuMain.I.ItemTracks;
        Assert.True(tracks.highlight.enabled);
        Assert.Equal("select", tracks.capAnimator.playing);

        // Moving down hands the selection to the laps item; the tracks item's highlight and cap
        // animation stop.
        game.Play("30 p0 -UIVertical");
        Assert.False(tracks.highlight.enabled);
        Assert.Equal(string.Empty, tracks.capAnimator.playing);
        SelectedUI laps = MenuMain.I.TextLaps.GetComponent<SelectedUI>();
        Assert.True(laps.highlight.enabled);

        // Submit, a pointer exit and a click each clear the highlight; a pointer enter sets it.
        laps.OnSubmit(new BaseEventData(EventSystem.current));
        Assert.False(laps.highlight.enabled);
        var pointer = new PointerEventData(EventSystem.current);
        tracks.OnPointerEnter(pointer);
        Assert.True(tracks.highlight.enabled);
        tracks.OnPointerExit(pointer);
        Assert.False(tracks.highlight.enabled);
        tracks.OnPointerEnter(pointer);
        tracks.OnPointerClick(pointer);
        Assert.False(tracks.highlight.enabled);
    }

    [Fact]
    public void NetworkPlayer_AddedReadiedAndRemovedInTheMenu()
    {
        var game = Play.Start();
        game.Play("10 p0 UISubmit");
        MenuMain menu = MenuMain.I;
        UIPlayerSlot slot = MenuLocal.I.PlayerSlots[1];
        menu.SetNetworkTrue();
        Assert.True(menu.GetNetLobby());

        // 7 becomes the player's NetIndex, which the ready, unready and remove calls below use.
        menu.AddNetworkCar(7, 555, "Remote");
        Player net = menu.ListPlayers[1];
        Assert.True(net.Active && net.isNetwork);
        Assert.Equal(7, net.NetIndex);
        // The slot shows the network name alone on its second line, and no selection arrows.
        Assert.Equal("\nRemote", slot.DriverTeamNames.text);
        Assert.False(slot.Arrows.gameObject.activeSelf);

        menu.ReadyNetPlayer(7);
        Assert.True(net.Ready);
        Assert.True(slot.Smoke.activeSelf);
        menu.UnReadyNetPlayer(7);
        Assert.False(net.Ready);
        Assert.False(slot.Smoke.activeSelf);

        menu.RemoveNetPlayer(7);
        Assert.False(net.Active || net.isNetwork);
        Assert.Equal(string.Empty, slot.DriverTeamNames.text);
        menu.AddNetworkCar(8, 556, "Other");
        // The ulong overload removes by the second number given to AddNetworkCar, 556 here.
        menu.RemoveNetPlayer(556UL);
        Assert.False(net.Active);
        menu.AddNetworkCar(9, 557, "Third");
        menu.SetLobbyJoinOverride(42);
        Assert.True(menu.JoiningLobbyOverride.activeSelf);
        menu.SetNetworkFalse(); // removes every network player
        Assert.False(menu.GetNetLobby() || net.Active || menu.JoiningLobbyOverride.activeSelf);
        Assert.True(menu.ListPlayers[0].Active);
    }

    [Fact]
    public void NetCar_TakesItsPositionFromASyncPacket_AndIsRemoved()
    {
        var game = Play.TwoPlayerRace(out _);
        Car car = RaceControl.I.ListCars.First(c => c.ControllerIndex == 1);
        car.NetCar = true; // as the network layer marks a remote player's car
        car.NetIndex = 3;
        // With the tick at 100, a stamp of 97 is three ticks old, and the 0.1 s delay makes a tick
        // 1/30 s.
        NetMain.I.tickCount = 100;
        car.NetSetPosition(new PositionSyncPacket { carPosition = 50f, carSpeed = 20f, Gear = 1, timeStamp = 97 });
        Assert.Equal(50f, car.walker.Position);
        Assert.Equal(0.1f, car.packetDelay, 1e-5f); // three ticks late
        Assert.Equal(1, car.Gear);
        game.Wait(30);
        // Thirty frames, half a second, at speed 20 add 10 units: 50 to 60.
        Assert.Equal(60f, car.walker.Position, 0.01f);
        Assert.False(car.isStopped);

        car.NetSetPosition(new PositionSyncPacket { carPosition = 80f, carSpeed = 20f, Gear = 1, timeStamp = 100, crashed = true });
        Assert.True(car.HasCrashed);

        // Removed by NetIndex 3: the car leaves the race list and its model is hidden.
        RaceControl.I.RemoveNetCar(3);
        Assert.DoesNotContain(car, RaceControl.I.ListCars);
        Assert.False(car.CarModel.activeSelf);
    }
}
