/*
 * Draws part of a BezierSpline into a LineRenderer each frame, sampling resolution + 1 positions
 * between the start and end parameters. When the start lies past the end, the line wraps: the
 * first half of the samples runs from start to 1 and the second half from 0 to end. Hidden or
 * nearly empty spans move every position to y = -1000. LerpEnd eases the drawn end toward EndT.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class BezierSplineRenderer : MonoBehaviour {
    public LineRenderer lineRenderer;
    public BezierSpline spline;
    private int resolution = 200;

    [Header("Options")]
    public bool ClampEndToStart = false;
    public bool LockEndToStart = false;
    public bool LerpEndTOverride = false;

    [Header("Lerping")]
    public bool LerpEnd = false;
    public float LerpEndStr = 0;

    private float localStart;
    private float localEnd;
    private float endT;

    public bool IsHidden = false;

    public float StartT {
        get {
            return localStart;
        }
        // Subtracts 1 once, so 1.25 becomes 0.25; anything above 2 stays above 1 until Refresh
        // clamps it.
        set {
            float val = value;
            if (val > 1f) {
                val -= 1f;
            }
            localStart = val;
        }
    }

    public float EndT {
        get {
            return endT;
        }
        // An end of 0 with a non-zero start is read as 1, the far end. LockEndToStart overrides
        // both ends with a span 0.001 past the start.
        set {
            float val = value;
            if (val > 1f) {
                val -= 1f;
            }
            if(val == 0f && StartT != 0f) {
                val = 1f;
            }
            if (!LerpEnd) {
                localEnd = val;
            }
            
            endT = val;

            if (LockEndToStart) {
                endT = localStart + 0.001f;
                localEnd = localStart + 0.001f;
            }
        }
    }

    public int Resolution {
        get {
            return resolution;
        }
        set {
            if (value <= 3) {
                Debug.LogError("Cannot set resolution below 3");
                resolution = 3;
            }
            else {
                resolution = value;
            }
            if (lineRenderer) {
                lineRenderer.numPositions = resolution + 1;
            }
        }
    }
    
    void Start () {
        lineRenderer = GetComponent<LineRenderer>();
        if (!spline) {
            spline = GetComponent<BezierSpline>();
        }
        lineRenderer.numPositions = resolution + 1;
        if (spline) {
            Refresh();
        }
        
    }

    public void Refresh() {
        if (!spline) {
            return;
        }

        // A start of 0.5 and an end of 0.495 count as empty and hide the line; any larger gap
        // wraps instead.
        if ((localStart > localEnd && localStart - localEnd < .01f) || IsHidden) {
            for (int i = 0; i < lineRenderer.numPositions; i++) {
                lineRenderer.SetPosition(i, new Vector3(0, -1000, 0));
            }
            return;
        }

        localStart = Mathf.Clamp01(localStart);
        localEnd = Mathf.Clamp01(localEnd);

        if (LerpEnd)
            localEnd = Mathf.Lerp(localEnd, EndT, LerpEndStr);

        if (localEnd >= localStart) {
            for (int i = 0; i <= resolution; i++) {
                // This equals start + i * (end - start) / resolution: a start of 0.2, an end of
                // 0.6 and a resolution of 200 give 0.4 at i = 100.
                float p = (float)i / (resolution / (localEnd - localStart));
                p += localStart;
                lineRenderer.SetPosition(i, spline.GetPoint(p));
            }
        }else {
            
            int halfRes = resolution / 2;
            
            for (int i = 0; i <= halfRes; i++) {
                float p = (float) i / (float) (halfRes);
                p *= (1f - localStart);
                p += localStart;
                lineRenderer.SetPosition(i, spline.GetPoint(p));
            }

            // Sample halfRes is written by both loops; this one overwrites it with the point at t
            // = 0.
            for (int i = halfRes; i <= resolution; i++) {
                float p = (float)(i - halfRes) / (float)(halfRes);
                p *= localEnd;
                lineRenderer.SetPosition(i, spline.GetPoint(p));
            }
        }
    }

    /// <summary>
    /// Sets the drawn end directly, so LerpEnd does not ease toward it.
    /// </summary>
    public void SetEndTLerpOverride(float newEndT) {
        EndT = newEndT;
        localEnd = newEndT;
    }

    // Update is called once per frame
    void Update () {
        Refresh();
	}
}
