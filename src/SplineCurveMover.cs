/*
 * Moves this object around a BezierSpline at Speed units per second, using per-curve length
 * tables. Each frame, Position advances and wraps at the total length. GetPosition then finds the
 * curve whose running total first exceeds it and turns the remainder into a fraction of that
 * curve. The object is placed there plus PositionOffset, and the tables are rebuilt afterwards so
 * spline edits apply on the next frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplineCurveMover : MonoBehaviour {

    public BezierSpline Spline;
    public float Speed;
    private int currCurve;
    private float curvePos;
    /// <summary>
    /// For each curve, lengthSums holds 500 running chord sums with no leading zero, so its last
    /// entry is the curve's length. curveTotals[i] is the combined length of curves 0 to i.
    /// </summary>
    List<List<float>> lengthSums = new List<List<float>>();
    private List<float> curveTotals = new List<float>();

    private int resolution = 500;

    public bool LookForward = true;
    public Vector3 PositionOffset = new Vector3();

    public float Position;

    public float T {
        get {
            return Spline.CurveTtoSplineT(currCurve, curvePos);
        }
    }

    public float CurveT {
        get {
            return curvePos;
        }
    }

    public int Anchor {
        get {
            return currCurve;
        }
    }

    void Start() {


        if (!Spline) {
            return;
        }
        BuildAllCurves();
    }

    
    void Update () {
        if (!Spline) {
            return;
        }
        Position += Speed * Time.deltaTime;
        // With a total of 30, a Position of 65 becomes 35 and then 5.
        while(Position > curveTotals[curveTotals.Count - 1]) {
            Position -= curveTotals[curveTotals.Count - 1];
        }
        while(Position < 0) {
            Position += curveTotals[curveTotals.Count - 1];
        }

        GetPosition(Position);
        

        transform.position = Spline.GetPoint(currCurve, curvePos) + PositionOffset;
        if (LookForward) {
            transform.LookAt(transform.position + Spline.GetDirection(T));
        }
        BuildAllCurves();
    }

    private void UpdateNextCurve() {
        if(currCurve == curveTotals.Count - 1) {
            BuildCurve(0);
        }
        else {
            BuildCurve(currCurve + 1);
        }
    }


    /// <summary>
    /// With totals [10, 25, 30], position 12 lands in curve 1 with 2 left over. A position equal to
    /// the total matches no curve and retries with 0, which gives curve 0.
    /// </summary>
    private void GetPosition(float position) {
        for(int i = 0; i < lengthSums.Count; i++) {
            if(curveTotals[i] > position) {
                if (i == 0) {
                    GetPositionWithinCurve(i, position);
                    return;
                }

                
                GetPositionWithinCurve(i, position - curveTotals[i-1]);
                return;
            }
        }
        GetPosition(position - curveTotals[curveTotals.Count - 1]);
    }

    
    /// <summary>
    /// This fraction of the curve's length is later used as the Bézier parameter, so within one
    /// curve the motion follows parameter spacing rather than distance.
    /// </summary>
    private void GetPositionWithinCurve(int curve, float position) {
        currCurve = curve;
        curvePos = position / lengthSums[curve][lengthSums[curve].Count - 1];
    }

    private void BuildCurve(int curve) {
        lengthSums[curve] = new List<float>();
        float sum = 0;
        for (int i = 0; i < resolution; i++) {
            float distance = Vector3.Distance(Spline.GetPoint(curve, (float)i / (float)resolution), Spline.GetPoint(curve, (float)(i + 1) / (float)resolution));
            sum += distance;
            lengthSums[curve].Add(sum);
        }
        BuildCurveTotals();
    }

    private void BuildAllCurves() {
        lengthSums = new List<List<float>>();
        for (int curve = 0; curve < Spline.CurveCount; ++curve) {
            float sum = 0;
            lengthSums.Add(new List<float>());
            for (int i = 0; i < resolution; i++) {
                float distance = Vector3.Distance(Spline.GetPoint(curve, (float)i / (float)resolution), Spline.GetPoint(curve, (float)(i + 1) / (float)resolution));
                sum += distance;
                lengthSums[curve].Add(sum);
            }
        }
        BuildCurveTotals();
    }



    private void BuildCurveTotals() {
        float sum = 0;
        curveTotals = new List<float>();
        for (int i = 0; i < lengthSums.Count; i++) {
            sum += lengthSums[i][lengthSums[i].Count - 1];
            curveTotals.Add(sum);
        }
    }

    public int NextAnchor() {
        return NextAnchor(Anchor);
    }

    /// <summary>
    /// In loop mode the last anchor duplicates the first, so anchor AnchorCount - 2 wraps to 0;
    /// otherwise the next anchor is i + 1.
    /// </summary>
    public int NextAnchor(int i) {
        if (i == Spline.LastIndex) {
            return Spline.Loop ? 1 : 0;
        } else {
            if (Spline.Loop) {
                if (i == Spline.AnchorCount - 2) {
                    return 0;
                }
            }
            return i = i + 1;
        }
    }

    public int PreviousAnchor() {
        return PreviousAnchor(Anchor);
    }

    /// <summary>
    /// From anchor 0, a loop skips the duplicate closing anchor and goes to LastAnchor - 1, while
    /// an open spline goes to LastAnchor.
    /// </summary>
    public int PreviousAnchor(int i) {
        return (i == 0) ? (Spline.Loop ? Spline.LastAnchor - 1: Spline.LastAnchor): i - 1;
    }
}
