/*
 * Keeps a chain of cubic Bézier curves in one point list, where indices 0, 3, 6 and on are anchors
 * and the points between them are handles. So n curves need 3n + 1 points and one mode per anchor.
 * A spline t from 0 to 1 gives each curve an equal share, whatever its length. Edits go through
 * SetControlPoint, which carries handles with their anchor and reapplies the anchor's mode; with
 * loop set, the last point mirrors the first. Refresh resamples every frame, and lengthSums backs
 * the arc-length conversions.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BezierSpline : MonoBehaviour {
    [SerializeField]
    private List<Vector3> points;
    [SerializeField]
    private List<BezierControlPointMode> modes;
    [SerializeField]
    public List<float> lengthSums;
    [SerializeField]
    public float SplineLength;
    [SerializeField]
    private bool loop;

    [SerializeField]
    public List<Vector3> InterpPoints = new List<Vector3>();

    public float Resolution { get {
            return 200f;
        }
    }

    public int ControlPointCount {
		get {
			return points.Count;
		}
	}
    public int LastIndex {
        get {
            return points.Count - 1;
        }
    }
    public int CurveCount {
		get {
			return (points.Count - 1) / 3;
		}
	}
    public int LastAnchor {
        get {
            return AnchorCount - 1;
        }
    }
    public int AnchorCount {
        get {
            return CurveCount + 1;
        }
    }

	public bool Loop {
		get {
			return loop;
		}
		set {
			loop = value;
			if (value == true) {
				EnforceLoop();
			}
		}
	}

    public void Awake() {
        Refresh();
    }
    
    public void Start() {
        
    }

    public void Update() {
        Refresh();
    }

    /// <summary>
    /// Runs every frame from Update. SplineLength is the sum of the 200 chords between the 201
    /// samples taken at t = i / 200.
    /// </summary>
    public void Refresh() {
        InterpPoints.Clear();

        float distance = 0;

        for (int i = 0; i < Resolution + 1; i++) {
            InterpPoints.Add(GetPoint(i / Resolution));
            if (i > 0) {
                distance += Vector3.Distance(InterpPoints[i], InterpPoints[i - 1]);                
            }
        }

        SplineLength = distance;
        BuildLengthSums();
    }

    

    
    /// <summary>
    /// The integer part of the scaled t picks the curve, and its fraction is the local t. With 3
    /// curves, t = 0.5 becomes 1.5, which selects points 3 to 6 at local 0.5. A t of 1 or more maps
    /// to the end of the last curve.
    /// </summary>
    public Vector3 GetPoint (float t) {
        int i;
        if (t >= 1f) {
            t = 1f;
            i = points.Count - 4;
        }
        else {
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }
        return transform.TransformPoint(Bezier.GetPoint(
                points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }

    public Vector3 GetPoint(int anchor, float t) {
        if(anchor == (LastAnchor)) {
            Debug.LogWarning("Cannot send last anchor!");
            return Vector3.zero;
        }
        int point = AnchorToPoint(anchor);
        return transform.TransformPoint(Bezier.GetPoint(
                points[point], points[point + 1], points[point + 2], points[point + 3], t));
    }

    public int GetAnchorFromT(float t) {
        int i;
        if (t >= 1f) {
            i = points.Count - 4;
        }
        else {
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }
        return PointToAnchor(i);
    }

    /// <summary>
    /// Returns the local parameter inside the current curve; with 2 curves, t = 0.75 scales to 1.5
    /// and yields 0.5.
    /// </summary>
    public float GetAnchorProgressFromT(float t) {
        
        if (t >= 1f) {
            return 1f;
        }
        else {
            t = Mathf.Clamp01(t) * CurveCount;
            int i = (int)t;
            t -= i;
            return t;
        }


    }

    public float TtoCurveT(float t) {
        return t / (AnchorCount - 1);
    }

    /// <summary>
    /// Returns the start t of the curve plus curveT divided by CurveCount. With 7 points, curve 1
    /// starts at 3 / 6 = 0.5, and curveT 0.5 adds 0.5 / 2, giving 0.75.
    /// </summary>
    public float CurveTtoSplineT(int curveIndex, float curveT) {
        return GetTofAnchor(curveIndex) + (curveT / CurveCount);
    }

	public Vector3 GetVelocity (float t) {
		int i;
		if (t >= 1f) {
			t = 1f;
			i = points.Count - 4;
		}
		else {
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		return transform.TransformPoint(Bezier.GetFirstDerivative(
			points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
	}

    public Vector3 GetVelocity(int curve, float t) {
        int point = AnchorToPoint(curve);
        return transform.TransformPoint(Bezier.GetFirstDerivative(
            points[point], points[point + 1], points[point + 2], points[point + 3], t)) - transform.position;
    }

    public Vector3 GetDirection (float t) {
		return GetVelocity(t).normalized;
	}

    public Vector3 GetControlPoint(int index) {
        return points[index];
    }

    /// <summary>
    /// Indices divisible by 3 are anchors. Moving an anchor shifts its neighbouring handles by the
    /// same delta, so their offsets stay the same. In loop mode, points 0 and Count - 1 are one
    /// anchor, so moving either updates both copies and handles 1 and Count - 2.
    /// </summary>
    public void SetControlPoint(int index, Vector3 point) {
        if(index % 3 == 0) {
            Vector3 delta = point - points[index];
            if (loop) {
                if (index == 0) {
                    points[1] += delta;
                    points[points.Count - 2] += delta;
                    points[points.Count - 1] = point;
                }
                else if (index == points.Count - 1) {
                    points[0] = point;
                    points[1] += delta;
                    points[index - 1] += delta;
                }
                else {
                    points[index - 1] += delta;
                    points[index + 1] += delta;
                }
            }
            else {
                if (index > 0) {
                    points[index - 1] += delta;
                }
                if (index + 1 < points.Count) {
                    points[index + 1] += delta;
                }
            }
        }

        points[index] = point;
        EnforceMode(index);
    }

    public Vector3 GetAnchor(int i) {
        return GetControlPoint(AnchorToPoint(i));
    }

    public void SetAnchor(int i, Vector3 point) {
        SetControlPoint(AnchorToPoint(i), point);
    }
    
    public int AnchorToPoint(int i) {
        if ((i * 3) >= ControlPointCount || i < 0) {
            Debug.LogWarning("Anchor not found.");
            return -1;
        }
        else {
            return i * 3;
        }
    }

    public int PointToAnchor(int i) {
        i = i - (i % 3);
        return i / 3;
    }

    /// <summary>
    /// The point index over LastIndex equals the curve's equal share of t, since LastIndex is 3 *
    /// CurveCount; with 7 points, anchor 1 gives 0.5.
    /// </summary>
    public float GetTofAnchor(int anchor) {
        int p = AnchorToPoint(anchor);
        if(p == LastIndex) {
            return 1f;
        }
        else {
            return ((float)p/(float)(LastIndex));
        }
        
    }

    /// <summary>
    /// (index + 1) / 3 groups each anchor with its two handles: points 2, 3 and 4 share mode 1, and
    /// points 0 and 1 share mode 0.
    /// </summary>
    public BezierControlPointMode GetControlPointMode(int index) {
        return modes[(index + 1) / 3];
    }

    public void SetControlPointMode(int index, BezierControlPointMode mode) {
        int modeIndex = (index + 1) / 3;
        modes[modeIndex] = mode;

        if (loop) {
            if (modeIndex == 0
                || modeIndex == modes.Count - 1) {

                modes[0] = mode;
                modes[modes.Count - 1] = mode;
            }
        }
        EnforceMode(index);
    }


    /// <summary>
    /// Keeps the handle on the edited side fixed and rewrites the one across the anchor. Free
    /// anchors and the ends of an open spline are skipped. Aligned keeps the rewritten handle's
    /// length but points it the opposite way; any other mode mirrors it exactly. With the anchor at
    /// the origin, fixed handle (-1,0,0) and other handle (0,2,0), Aligned gives (2,0,0) and
    /// mirroring gives (1,0,0).
    /// </summary>
    private void EnforceMode(int index) {
        int modeIndex = (index + 1) / 3;
        BezierControlPointMode mode = modes[modeIndex];
        if (mode == BezierControlPointMode.Free
            || !loop && (modeIndex == 0 || modeIndex == modes.Count - 1)) {
            return;
        }

        int middleIndex = modeIndex * 3;
        int fixedIndex, enforcedIndex;
        // Editing the anchor or its left handle fixes the left handle. In loop mode, indices past
        // either end wrap to the handle beside the shared end anchor.
        if (index <= middleIndex) {
            fixedIndex = middleIndex - 1;
            if (fixedIndex < 0) {
                fixedIndex = points.Count - 2;
            }
            enforcedIndex = middleIndex + 1;
            if (enforcedIndex >= points.Count) {
                enforcedIndex = 1;
            }
        }
        else {
            fixedIndex = middleIndex + 1;
            if (fixedIndex >= points.Count) {
                fixedIndex = 1;
            }
            enforcedIndex = middleIndex - 1;
            if (enforcedIndex < 0) {
                enforcedIndex = points.Count - 2;
            }
        }

        Vector3 middle = points[middleIndex];
        Vector3 enforcedTangent = middle - points[fixedIndex];
        if (mode == BezierControlPointMode.Aligned) {
            enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
        }
        points[enforcedIndex] = middle + enforcedTangent;
    }

    /// <summary>
    /// Copies the first mode onto the last. A zero-delta SetControlPoint on point 0 then runs the
    /// loop branch, which sets the last point to the first and re-enforces its mode.
    /// </summary>
    public void EnforceLoop() {
        modes[modes.Count - 1] = modes[0];
        SetControlPoint(0, points[0]);
    }

    /// <summary>
    /// Extends one unit per point along the direction from the last handle to the last anchor. A
    /// handle at (3,0,0) and an anchor at (4,0,0) give (5,0,0), (6,0,0) and (7,0,0). EnforceMode on
    /// the old last anchor then re-derives its new right handle from the left one.
    /// </summary>
    public void AddCurve () {
        Vector3 point = points[points.Count - 1];
        Vector3 tangent = (points[points.Count - 1] - points[points.Count - 2]).normalized;
        point = tangent + point;
        points.Add(point);

        point = point + tangent;
        points.Add(point);

        point = point + tangent;
        points.Add(point);
        modes.Add(BezierControlPointMode.Free);

        EnforceMode(points.Count - 4);

        // In loop mode, the new end is snapped onto the first point, and the anchor that starts
        // the final curve is moved to the point 20 percent along that curve.
        if (loop) {
            points[points.Count - 1] = points[0];
            modes[modes.Count - 1] = modes[0];
            EnforceMode(0);
            SetAnchor(AnchorCount - 2, transform.InverseTransformPoint(GetPoint(AnchorCount - 2, 0.2f)));
        }
    }

    /// <summary>
    /// Takes an anchor index. A lone curve is never removed, and a loop of two curves or fewer is
    /// opened first. Removing the first anchor drops points 0 to 2, and removing the last drops the
    /// final three. An inner anchor drops its left handle, itself and its right handle, so its
    /// neighbours join.
    /// </summary>
    public void RemoveCurve(int anchorPoint) {

        anchorPoint = anchorPoint * 3;

        if (CurveCount == 1) {
            Debug.LogWarning("Cannot delete curve.");
            return;
        }
        
        if(loop && CurveCount <= 2) {
            Loop = false;
        }

        if (anchorPoint == 0) {
            points.RemoveAt(anchorPoint);
            points.RemoveAt(anchorPoint);
            points.RemoveAt(anchorPoint);
            modes.RemoveAt(0);
            if (loop) {
                points.RemoveAt(LastIndex);
                points.RemoveAt(LastIndex);
                points.RemoveAt(LastIndex);
                modes.RemoveAt(modes.Count - 1);
                AddCurve();
                EnforceLoop();
            }
        }else if (anchorPoint >= LastIndex) {
            points.RemoveAt(LastIndex);
            points.RemoveAt(LastIndex);
            points.RemoveAt(LastIndex);
            modes.RemoveAt(modes.Count - 1);
            if (loop) {
                points.RemoveAt(0);
                points.RemoveAt(0);
                points.RemoveAt(0);
                modes.RemoveAt(0);
                AddCurve();
                EnforceLoop();
            }
        }
        else {
            points.RemoveAt(anchorPoint - 1);
            points.RemoveAt(anchorPoint - 1);
            points.RemoveAt(anchorPoint - 1);
            modes.RemoveAt(anchorPoint / 3);
        }

        
    }

	public void Reset () {
		points = new List<Vector3>{
            new Vector3(1f,0f,0f),
            new Vector3(2f,0f,0f),
            new Vector3(3f,0f,0f),
            new Vector3(4f,0f,0f)
		};

		modes = new List<BezierControlPointMode>{
			BezierControlPointMode.Free,
			BezierControlPointMode.Free
		};
	}


    public float Length() {
        return lengthSums[lengthSums.Count - 1];
    }

    public float Length(int startIndex, int endIndex) {
        if (startIndex == endIndex) {
            Debug.LogWarning("Can't send same index to Distance()");
            return 0;
        }
        
        if(startIndex < endIndex) {
            if ((endIndex - startIndex) % 3 != 0) {
                Debug.LogWarning("Point args are not anchors!");
                return 0;
            }

            float distance = 0;
            for(int i = startIndex; i < endIndex; i = i + 3) {
                distance += Bezier.DistanceOfCurve(points[i], points[i+1], points[i+2], points[i+3]);
            }

            return distance;
        }

        if(startIndex > endIndex) {
            float distance = 0;
            int delta = (LastIndex - startIndex);
            delta += endIndex;
            if(delta % 3 != 0) {
                Debug.LogWarning("Point args are not anchors!");
                return 0;
            }

            for (int i = startIndex; i < LastIndex; i = i + 3) {
                distance += Bezier.DistanceOfCurve(points[i], points[i + 1], points[i + 2], points[i + 3]);
            }

            for (int i = 0; i < endIndex; i = i + 3) {
                distance += Bezier.DistanceOfCurve(points[i], points[i + 1], points[i + 2], points[i + 3]);
            }

            return distance;
        }

        return 0;
    }

    /// <summary>
    /// Does a linear lookup into lengthSums. With 201 entries and t = 0.5, floor is 100, so the
    /// result is entry 100. At t = 1, the last entry is returned.
    /// </summary>
    public float Length(float t) {
        t = Mathf.Clamp01(t);
        float floor = t * (lengthSums.Count - 1);
        int floorIndex = (int)floor;
        float remainder = floor - floorIndex;
        if (floorIndex >= lengthSums.Count - 1) {
            return lengthSums[floorIndex];
        }
        return Mathf.Lerp(lengthSums[floorIndex], lengthSums[floorIndex + 1], remainder);
    }

    /// <summary>
    /// When start is not before end and forceLongerDistance is false, the span wraps past the end.
    /// For example, a total of 10, a start length of 8 and an end length of 2 give (10 - 8) + 2 =
    /// 4.
    /// </summary>
    public float Length(float startT, float endT, bool forceLongerDistance) {
        float startLength = Length(startT);
        float endLength = Length(endT);
        if(startT < endT || forceLongerDistance) {
            return endLength - startLength;
        }
        else {
            float d = Length() - startLength;
            return Mathf.Abs(endLength + d);
        }
    }

    void BuildLengthSums() {
        lengthSums.Clear();
        lengthSums = new List<float>();

        float sum = 0;
        lengthSums.Add(0);

        for (int i = 0; i < Resolution; i++) {
            float distance = Vector3.Distance(GetPoint((float)i / Resolution), GetPoint((float)(i + 1) / Resolution));
            sum += distance;
            lengthSums.Add(sum);
        }
    }

    public void BuildLengthSums(int curve) {
        float startT = GetTofAnchor(curve);
        float endT = GetTofAnchor(curve + 1);

        int startIndex = (int)(startT * Resolution);
        int endIndex = (int)(endT * Resolution);

        float sum = lengthSums[startIndex];

        for(int i = startIndex; i < endIndex; ++i) {
            float distance = Vector3.Distance(GetPoint((float)i / Resolution), GetPoint((float)(i + 1) / Resolution));
            sum += distance;
            lengthSums[i + 1] = sum;
        }
    }

    /// <summary>
    /// Converts a fraction of arc length to spline t. With lengthSums [0, 1, 3] and u = 0.5, the
    /// target is 1.5. The largest entry not above it is 1, at index 1. The step fraction is 0.5 / 2
    /// = 0.25, so the result is 1.25 / 2 = 0.625.
    /// </summary>
    public float MapT(float u) {
        u = Mathf.Clamp01(u);
        float targetArcLength = u * lengthSums[lengthSums.Count - 1];
        // Entry 0 is 0, so any non-negative target matches at least one entry. IndexOf returns the
        // first equal entry when sums repeat.
        float trueClosestArcLength = lengthSums.Where(x => x <= targetArcLength).Max();
        int closestArcLength = lengthSums.IndexOf(trueClosestArcLength);

        if (lengthSums[closestArcLength] == targetArcLength) {
            return (float)closestArcLength / (float)(lengthSums.Count - 1);
        }

        float leftArcLength = lengthSums[closestArcLength];
        float rightArcLength = lengthSums[closestArcLength + 1];
        float arcLegnthDifference = rightArcLength - leftArcLength;

        float lerpArcDistance = (targetArcLength - leftArcLength) / arcLegnthDifference;
        return (closestArcLength + lerpArcDistance) / (lengthSums.Count - 1);
    }

    public float ReverseMapT(float t) {
        return Length(t) / lengthSums[lengthSums.Count - 1];
    }

    /// <summary>
    /// Runs the same search as MapT on an absolute, unclamped length. A negative length leaves
    /// nothing for Max and throws, and a length above the total reads past the last entry and
    /// throws.
    /// </summary>
    public float TfromLength(float length) {
        float targetArcLength = length;
        float trueClosestArcLength = lengthSums.Where(x => x <= targetArcLength).Max();
        int closestArcLength = lengthSums.IndexOf(trueClosestArcLength);
        if (lengthSums[closestArcLength] == targetArcLength) {
            return (float)closestArcLength / (float)(lengthSums.Count - 1);
        }

        float leftArcLength = lengthSums[closestArcLength];
        float rightArcLength = lengthSums[closestArcLength+1];
        float arcLegnthDifference = rightArcLength - leftArcLength;

        float lerpArcDistance = (targetArcLength - leftArcLength) / arcLegnthDifference;
        return (closestArcLength + lerpArcDistance) / (lengthSums.Count-1);
    }

    /// <summary>
    /// Returns near 1 when the point at t lies ahead of the point at otherT along the direction at
    /// t, and near -1 when it lies behind. Equal points normalize to zero and give 0.
    /// </summary>
    public float DirectionDotPosition(float t, float otherT) {
        Vector3 checkVect = GetPoint(t) - GetPoint(otherT);
        checkVect.Normalize();
        //Angle\Dot Position stuff
        return (Vector3.Dot((GetDirection(t)), checkVect));
    }

    /// <summary>
    /// Lays the anchors on a circle in the local XZ plane, starting from +z and stepping 2π / n
    /// toward +x, with handles tangent to the circle. In loop mode, the closing duplicate anchor is
    /// not counted in n. Handle length is tan(π / (2(n - 1))) times radius, which is about 0.414
    /// radius for n = 5.
    /// </summary>
    public void Circularize(float radius) {
        int localAnchorCount = loop ? AnchorCount - 1 : AnchorCount;

        float controlDist = radius / (localAnchorCount / 2.0f);
        controlDist = 1f * Mathf.Tan(Mathf.PI / (2 * (localAnchorCount - 1))) * radius;
        



        for (int i = 0; i < localAnchorCount; i++) {
            //Set anchors
            float t = (float)i / (float)localAnchorCount;
            float angle = t * Mathf.PI * 2.0f;
            float x = Mathf.Sin(angle) * radius;
            float z = Mathf.Cos(angle) * radius;
            Vector3 anchor = new Vector3(x, 0, z);

            SetControlPoint(AnchorToPoint(i), anchor);

            //Set Handles
            Vector3 dir = Vector3.Cross(anchor.normalized, Vector3.up) * controlDist;
            int leftHandle = AnchorToPoint(i) - 1;
            int rightHnadle = AnchorToPoint(i) + 1;
            // Handles lie along the cross product of the anchor direction and up. Inner anchors
            // get both handles. The first anchor gets only its right handle, plus point LastIndex
            // - 1 in loop mode. The last anchor gets its left handle and, in loop mode, its right
            // handle too.
            if (i > 0 && i < localAnchorCount - 1) {
                SetControlPoint(leftHandle, dir + anchor);
                SetControlPoint(rightHnadle, -dir + anchor);
            }
            else if (i == 0) {
                SetControlPoint(rightHnadle, -dir + anchor);

                if (loop) {
                    SetControlPoint(LastIndex - 1, dir + anchor);
                }
            }
            else if (i == localAnchorCount - 1) {
                SetControlPoint(leftHandle, dir + anchor);


                if (loop) {
                    SetControlPoint(rightHnadle, -dir + anchor);
                }
            }
        }
    }


    public void ReverseIndexOrder() {
        points.Reverse();
        modes.Reverse();
    }
}
