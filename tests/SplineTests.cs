/*
 * Checks BezierSpline geometry, editing and length bookkeeping, along with the static Bezier
 * formulas and BezierCurve. Control points come in a flat list in which every third index is an
 * anchor and the points between anchors are handles. Each spline is built by Straight on an
 * inactive object and then activated, so its measuring runs on the finished shape. Each test
 * resets Engine first, and Engine.Frame drives the per-frame refresh. Many expected values are
 * traced by hand from the evenly spaced x coordinates 1, 2, 3 and so on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SplineTests
{
    const float Tol = 1e-4f;

    static void Near(Vector3 expected, Vector3 actual, float tol = Tol)
    {
        Assert.True(Vector3.Distance(expected, actual) < tol, $"expected {expected}, got {actual}");
    }

    // A straight spline along x with points 1, 2, 3 ... (3 * curves + 1), as the game makes it.
    static BezierSpline Straight(int curves)
    {
        var go = new GameObject("s");
        go.SetActive(false);
        var s = go.AddComponent<BezierSpline>();
        s.Reset();
        // Reset gives one curve with points at x 1..4, and each AddCurve appends three more
        // points, so 3 curves give 10 points at x 1..10.
        for (int i = 1; i < curves; i++) s.AddCurve();
        go.SetActive(true);
        return s;
    }

    /// <summary>
    /// Gives the local x of every control point, in index order, so a whole layout can be compared
    /// in one assert.
    /// </summary>
    static float[] Xs(BezierSpline s) => Enumerable.Range(0, s.ControlPointCount).Select(i => s.GetControlPoint(i).x).ToArray();

    [Fact]
    public void GetPoint_SplitsTEquallyOverCurves_ThroughTheTransform()
    {
        Engine.Reset();
        var s = Straight(3);
        // With 3 curves each curve gets a third of t. A t of 2 clamps to the end at x 10, and
        // moving the transform shifts the output, so control points are stored in local space.
        Near(new Vector3(1, 0, 0), s.GetPoint(0f));
        Near(new Vector3(5.5f, 0, 0), s.GetPoint(0.5f)); // curve 1 (points 3..6) at local 0.5
        Near(new Vector3(10, 0, 0), s.GetPoint(1f));
        Near(new Vector3(10, 0, 0), s.GetPoint(2f));
        s.transform.position = new Vector3(0, 1, 0);
        Near(new Vector3(1, 1, 0), s.GetPoint(0f));
    }

    [Fact]
    public void Refresh_OnActivationAndEveryFrame_MeasuresTheSpline()
    {
        Engine.Reset();
        var s = Straight(1);
        // A single curve is sampled at 201 points and spans x 1..4, which is length 3.
        Assert.Equal(201, s.InterpPoints.Count);
        Assert.Equal(3f, s.SplineLength, 1e-3f);
        s.SetControlPoint(3, new Vector3(7, 0, 0)); // handle 2 follows to 6: still straight, length 6
        Engine.Frame();
        Assert.Equal(6f, s.SplineLength, 1e-3f);
    }

    [Fact]
    public void Anchors_MapToPointsAndT()
    {
        Engine.Reset();
        var s = Straight(2);
        // Anchor a is control point 3a, and a 2-curve spline has only anchors 0..2, so anchor 3
        // maps to -1. PointToAnchor is the point index divided by 3 and rounded down, so handle 5
        // maps to anchor 1 and not to 2.
        Assert.Equal(3, s.AnchorToPoint(1));
        Assert.Equal(-1, s.AnchorToPoint(3));
        Assert.Equal(new[] { 0, 1, 1, 1, 2 }, new[] { 2, 3, 4, 5, 6 }.Select(s.PointToAnchor));
        // An anchor's t is its index over the curve count. At t 1 the reported anchor stays at the
        // last curve's start, 1, with progress 1.
        Assert.Equal(0.5f, s.GetTofAnchor(1));
        Assert.Equal(1f, s.GetTofAnchor(2));
        Assert.Equal(0, s.GetAnchorFromT(0.25f));
        Assert.Equal(1, s.GetAnchorFromT(0.75f));
        Assert.Equal(1, s.GetAnchorFromT(1f));
        Assert.Equal(0.5f, s.GetAnchorProgressFromT(0.75f), Tol);
        Assert.Equal(1f, s.GetAnchorProgressFromT(1f));

        s.SetAnchor(2, new Vector3(7, 3, 0)); // bends curve 1
        // Anchor 1 at local 0.5 must match global t (1 + 0.5) / 2 = 0.75, even after the bend.
        Near(s.GetPoint(0.75f), s.GetPoint(1, 0.5f));
        Near(s.GetVelocity(0.75f), s.GetVelocity(1, 0.5f));
        Assert.Equal(Vector3.zero, s.GetPoint(2, 0.5f)); // the last anchor starts no curve
    }

    [Fact]
    public void SetControlPoint_OnAnAnchor_CarriesItsHandles()
    {
        Engine.Reset();
        var s = Straight(2);
        // Moving anchor 1 from (4,0,0) by (0,2,0) moves handles 2 and 4 by the same offset. Moving
        // point 0 up by 1 carries handle 1 with it. Handle 5 belongs to anchor 2, so it stays put.
        s.SetAnchor(1, new Vector3(4, 2, 0));
        s.SetControlPoint(0, new Vector3(1, 1, 0));
        Near(new Vector3(2, 1, 0), s.GetControlPoint(1));
        Near(new Vector3(3, 2, 0), s.GetControlPoint(2));
        Near(new Vector3(5, 2, 0), s.GetControlPoint(4));
        Near(new Vector3(6, 0, 0), s.GetControlPoint(5));
    }

    [Fact]
    public void Modes_AlignedKeepsLength_MirroredCopiesTheFixedHandle()
    {
        Engine.Reset();
        var s = Straight(2);
        // After the anchor moves to the origin, handle 2 sits at (-1,0,0). Aligned turns handle 4
        // opposite handle 2 but keeps its own length of 2. Mirrored then copies handle 2's length
        // of 1.
        s.SetControlPoint(3, Vector3.zero); // handles follow to (-1,0,0) and (1,0,0)
        s.SetControlPoint(4, new Vector3(0, 2, 0));
        s.SetControlPointMode(3, BezierControlPointMode.Aligned);
        Near(new Vector3(2, 0, 0), s.GetControlPoint(4));
        s.SetControlPointMode(3, BezierControlPointMode.Mirrored);
        Near(new Vector3(1, 0, 0), s.GetControlPoint(4));
        s.SetControlPoint(4, new Vector3(0, 3, 0)); // editing the right handle rewrites the left one
        Near(new Vector3(0, -3, 0), s.GetControlPoint(2));
        // A handle reports the mode of its anchor, and point 1 belongs to anchor 0, which is still
        // Free.
        Assert.Equal(BezierControlPointMode.Mirrored, s.GetControlPointMode(2));
        Assert.Equal(BezierControlPointMode.Free, s.GetControlPointMode(1));
    }

    [Fact]
    public void Loop_LastPointIsTheFirst_AndModesWrapTheSeam()
    {
        Engine.Reset();
        var s = Straight(2);
        // Once Loop is set, points 0 and 6 move together, and both seam handles 1 and 5 follow by
        // the same offset. Moving point 6 back to the origin returns handle 5 to (5,0,0), which is
        // the point that Mirrored then reflects.
        s.Loop = true;
        Near(s.GetPoint(0f), s.GetPoint(1f));
        s.SetControlPoint(0, new Vector3(0, 1, 0));
        Near(new Vector3(0, 1, 0), s.GetControlPoint(6));
        Near(new Vector3(1, 1, 0), s.GetControlPoint(1));
        Near(new Vector3(5, 1, 0), s.GetControlPoint(5));
        s.SetControlPoint(6, Vector3.zero);
        Near(Vector3.zero, s.GetControlPoint(0));
        s.SetControlPointMode(0, BezierControlPointMode.Mirrored);
        Near(new Vector3(-5, 0, 0), s.GetControlPoint(1)); // mirrors point 5 across point 0
        s.SetControlPointMode(3, BezierControlPointMode.Aligned); // an inner anchor leaves the seam's mode
        Assert.Equal(BezierControlPointMode.Mirrored, s.GetControlPointMode(0));
        Assert.Equal(BezierControlPointMode.Mirrored, s.GetControlPointMode(6));
    }

    [Fact]
    public void AddCurve_ExtendsAlongTheEnd_AndReappliesTheOldEndsMode()
    {
        Engine.Reset();
        var s = Straight(1);
        // The new curve continues the end spacing, giving 5, 6 and 7.
        s.AddCurve();
        Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7 }, Xs(s));

        s = Straight(1);
        s.SetControlPointMode(3, BezierControlPointMode.Mirrored);
        s.SetControlPoint(2, new Vector3(2, 0, 0));
        // The points first extend to 5, 6 and 7. The old end's Mirrored mode then rewrites point 4
        // to 4 + (4 - 2) = 6.
        s.AddCurve();
        Assert.Equal(new float[] { 1, 2, 2, 4, 6, 6, 7 }, Xs(s));

        // a loop's new anchor lands in the spline's own space, wherever its object stands
        var here = Straight(2);
        var moved = Straight(2);
        moved.transform.position = new Vector3(0, 5, 0);
        here.Loop = moved.Loop = true;
        here.AddCurve();
        moved.AddCurve();
        // Both loops must get the same local control points, although one object was moved 5 up.
        Assert.Equal(Enumerable.Range(0, 10).Select(here.GetControlPoint), Enumerable.Range(0, 10).Select(moved.GetControlPoint));
    }

    [Fact]
    public void RemoveCurve_FirstInnerLast_ButKeepsALoneCurve()
    {
        Engine.Reset();
        var s = Straight(4);
        // Index 0 drops the first three points, and an inner index k drops points 3k-1..3k+1, here
        // x 6..8. An index equal to the curve count drops the last three points. The final call on
        // a lone curve is expected to leave its 4 points in place.
        s.RemoveCurve(2);
        Assert.Equal(new float[] { 1, 2, 3, 4, 5, 9, 10, 11, 12, 13 }, Xs(s));
        s.RemoveCurve(0);
        Assert.Equal(new float[] { 4, 5, 9, 10, 11, 12, 13 }, Xs(s));
        s.RemoveCurve(2);
        Assert.Equal(new float[] { 4, 5, 9, 10 }, Xs(s));
        s.RemoveCurve(0);
        Assert.Equal(4, s.ControlPointCount);
    }

    [Fact]
    public void RemoveCurve_KeepsEachRemainingAnchorsMode()
    {
        Engine.Reset();
        var s = Straight(3);
        s.SetControlPointMode(3, BezierControlPointMode.Mirrored);
        s.SetControlPointMode(6, BezierControlPointMode.Aligned);
        // Removing curve 1 drops anchor 1, so anchor 2, which was Aligned, shifts to point 3 and
        // keeps its own mode.
        s.RemoveCurve(1);
        Assert.Equal(BezierControlPointMode.Aligned, s.GetControlPointMode(3));
    }

    [Fact]
    public void ReverseIndexOrder_RunsTheSplineBackwards_WithItsModes()
    {
        Engine.Reset();
        var s = Straight(3);
        s.SetControlPointMode(3, BezierControlPointMode.Mirrored);
        // Old anchor 1 at point 3 becomes point 6, so its Mirrored mode moves there and index 3
        // shows old anchor 2's Free mode.
        s.ReverseIndexOrder();
        Near(new Vector3(10, 0, 0), s.GetPoint(0f));
        Near(new Vector3(-1, 0, 0), s.GetDirection(0.5f));
        Assert.Equal(BezierControlPointMode.Mirrored, s.GetControlPointMode(6));
        Assert.Equal(BezierControlPointMode.Free, s.GetControlPointMode(3));
    }

    [Fact]
    public void Length_BetweenAnchors_SumsTheCurves()
    {
        Engine.Reset();
        var s = Straight(2);
        // The arguments are control point indices. From point 0 to point 3 is one curve of length
        // 3, and index 2, which is a handle, is expected to give 0.
        Assert.Equal(3f, s.Length(0, 3), 1e-3f);
        Assert.Equal(0f, s.Length(0, 2));
        Assert.Equal(6f, s.Length(0, 6), 1e-3f);
        Assert.Equal(3f, s.Length(3, 0), 1e-3f); // from anchor 1 on to the end
        Assert.Equal(3f, s.Length(6, 3), 1e-3f); // from the end round to anchor 1
    }

    [Fact]
    public void LengthSums_LookupsAndArcLengthMapping()
    {
        Engine.Reset();
        var s = Straight(1);
        // The list holds cumulative lengths, and its last entry is the total. Length(t)
        // interpolates entry t * 3, so t 1/3 to 2/3 gives 8 - 2 = 6.
        s.lengthSums = new List<float> { 0, 2, 8, 10 };
        Assert.Equal(10f, s.Length());
        Assert.Equal(5f, s.Length(0.5f), Tol); // entry 1.5 of 0..3
        Assert.Equal(10f, s.Length(1f));
        Assert.Equal(6f, s.Length(1f / 3f, 2f / 3f, false), Tol);
        Assert.Equal(4f, s.Length(2f / 3f, 1f / 3f, false), Tol); // wraps: (10 - 8) + 2

        s.lengthSums = new List<float> { 0, 1, 3 };
        // MapT turns an arc-length fraction into t. Half of length 3 is 1.5, which lies a quarter
        // of the way from entry 1 to entry 2, so the result is entry 1.25 over 2 = 0.625. Input
        // above 1 clamps to 1.
        Assert.Equal(0.625f, s.MapT(0.5f), Tol);
        Assert.Equal(1f, s.MapT(1.5f), Tol);
        Assert.Equal(0.625f, s.TfromLength(1.5f), Tol);
        Assert.Equal(0.5f, s.TfromLength(1f), Tol);
        Assert.Equal(0.5f, s.ReverseMapT(0.625f), Tol); // undoes MapT
    }

    [Fact]
    public void BuildLengthSums_OfAnUnchangedCurve_KeepsTheSums()
    {
        Engine.Reset();
        var s = Straight(1);
        // A straight curve with evenly spaced points moves at constant speed, so the sums rise
        // evenly from 0 to 3 over 201 samples. Rebuilding curve 0 must reproduce them.
        var sums = Enumerable.Range(0, 201).Select(i => i * 3f / 200f).ToList();
        s.lengthSums = new List<float>(sums);
        s.BuildLengthSums(0);
        Assert.Equal(sums, s.lengthSums, (a, b) => Mathf.Abs(a - b) < 1e-4f);
    }

    [Fact]
    public void DirectionDotPosition_AheadBehindAndSame()
    {
        Engine.Reset();
        var s = Straight(1);
        // The result is 1 when the first t lies ahead of the second along the spline's direction,
        // -1 when it lies behind, and 0 when the two are equal.
        Assert.Equal(1f, s.DirectionDotPosition(0.75f, 0.25f), Tol);
        Assert.Equal(-1f, s.DirectionDotPosition(0.25f, 0.75f), Tol);
        Assert.Equal(0f, s.DirectionDotPosition(0.5f, 0.5f));
    }

    [Fact]
    public void Circularize_PutsALoopsAnchorsOnTheCircle()
    {
        Engine.Reset();
        var s = Straight(4);
        s.Loop = true;
        // The four anchors go to radius 2 in the xz plane in quarter turns: +z, +x, -z, then -x.
        // The closing point matches the first.
        s.Circularize(2f);
        Near(new Vector3(0, 0, 2), s.GetAnchor(0));
        Near(new Vector3(2, 0, 0), s.GetAnchor(1));
        Near(new Vector3(0, 0, -2), s.GetAnchor(2));
        Near(new Vector3(-2, 0, 0), s.GetAnchor(3));
        Near(s.GetAnchor(0), s.GetAnchor(4));
        for (int i = 0; i < 4; i++)
        {
            Assert.InRange(s.GetPoint(i / 4f + 0.125f).magnitude, 1.95f, 2.1f); // handles are tangent
        }
    }

    [Fact]
    public void Bezier_QuadraticAndCubic_PointsAndDerivatives()
    {
        Vector3 a = Vector3.zero, b = new Vector3(1, 2, 0), c = new Vector3(2, 0, 0);
        // The quadratic at 0.5 is 0.25a + 0.5b + 0.25c = (1,1,0), and t 2 clamps to c. Its
        // derivative 2(1-t)(b-a) + 2t(c-b) gives c - a at 0.5 and (-2,-4,0) + (4,-8,0) at 2.
        Near(new Vector3(1, 1, 0), Bezier.GetPoint(a, b, c, 0.5f));
        Near(c, Bezier.GetPoint(a, b, c, 2f));
        Near(new Vector3(2, 0, 0), Bezier.GetFirstDerivative(a, b, c, 0.5f));
        Near(new Vector3(2, -12, 0), Bezier.GetFirstDerivative(a, b, c, 2f)); // not clamped

        Vector3 p1 = new Vector3(0, 1, 0), p2 = new Vector3(1, 1, 0), p3 = new Vector3(1, 0, 0);
        Near(new Vector3(0.5f, 0.75f, 0), Bezier.GetPoint(a, p1, p2, p3, 0.5f));
        // The cubic's derivative at the ends is 3(p1 - a) and 3(p3 - p2).
        Near(new Vector3(0, 3, 0), Bezier.GetFirstDerivative(a, p1, p2, p3, 0f));
        Near(new Vector3(1.5f, 0, 0), Bezier.GetFirstDerivative(a, p1, p2, p3, 0.5f));
        Near(new Vector3(0, -3, 0), Bezier.GetFirstDerivative(a, p1, p2, p3, 1f));

        // 100 chords of a straight curve of length 3 cover t 0..1
        Assert.Equal(3f, Bezier.DistanceOfCurve(a, new Vector3(1, 0, 0), c, new Vector3(3, 0, 0)), 1e-3f);
    }

    [Fact]
    public void BezierCurve_GoesThroughItsTransform()
    {
        Engine.Reset();
        var curve = new GameObject("c").AddComponent<BezierCurve>();
        curve.Reset();
        curve.transform.position = new Vector3(0, 0, 5);
        curve.transform.rotation = Quaternion.Euler(0, 90, 0); // local +x is world -z
        // Reset's points run from local x 1 to x 4, which land at world z 5 - 1 = 4 and z 1.
        Near(new Vector3(0, 0, 4), curve.GetPoint(0f));
        Near(new Vector3(0, 0, 1), curve.GetPoint(1f));
        Near(new Vector3(0, 0, -1), curve.GetDirection(0.5f));
    }
}
