/*
 * Moves the object along a BezierSpline, either by advancing the spline parameter directly (spline
 * mode) or by advancing a mapped parameter that Spline.MapT turns back into a parameter (distance
 * mode). Every change of either parameter goes through UpdatePosition. It wraps the value into
 * 0..1, places the transform at the spline point plus PositionOffset, and can turn the object to
 * face along the spline direction. The anchor helpers step through anchor indices, wrapping
 * differently for looping and open splines.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SplineWalker : MonoBehaviour
{
    public BezierSpline Spline;

    public SplineWalkerMoveMode MoveMode;
    public Vector3 PositionOffset;

    /// <summary>
    /// Used only in distance mode; UpdatePosition wraps it into 0..1 and then sets position from
    /// Spline.MapT of it.
    /// </summary>
    private float mapPosition;
    public bool disablePositionUpdate;

    [SerializeField]
    private float _speed;
    public float Speed
    {
        get
        {
            if (MoveMode == SplineWalkerMoveMode.spline)
            {
                return _speed;
            }
            else if (MoveMode == SplineWalkerMoveMode.distance)
            {
                return _speed;
            }
            Debug.LogWarning("???");
            return 0;
        }
        set
        {
            if (MoveMode == SplineWalkerMoveMode.spline)
            {
                _speed = value;
            }
            else if (MoveMode == SplineWalkerMoveMode.distance)
            {
                _speed = value;
            }
        }
    }

    /// <summary>
    /// The spline parameter given to GetPoint, held in 0..1 by UpdatePosition.
    /// </summary>
    private float position;
    public float Position
    {
        get
        {
            if (MoveMode == SplineWalkerMoveMode.spline)
            {
                return position;
            }
            else if (MoveMode == SplineWalkerMoveMode.distance)
            {
                // In distance mode the getter reports Spline.Length of the current parameter, not
                // the parameter itself.
                return Spline.Length(position);
            }
            Debug.LogWarning("???");
            return 0;
        }
        set
        {
            if (MoveMode == SplineWalkerMoveMode.spline)
            {
                float temp = value;
                // Only one unit is removed here, so 2.5 becomes 1.5; UpdatePosition's loop then
                // brings it to 0.5. Negative values are also left to UpdatePosition.
                if (temp > 1)
                {
                    temp--;
                }

                position = temp;
                UpdatePosition();
            }
            else if (MoveMode == SplineWalkerMoveMode.distance)
            {
                //this is standard: we're like 500 out (we're aligned to the end and were on a curve) and we want to go back 600
                //we should be 100 DISTANCE out now, but it doesn't work that way. We don't residually walk that distance
                //so have to track the remainer
                float temp = value;
                if (temp > Spline.Length())
                {
                    temp -= Spline.Length();
                }

                // The distance is turned into a spline parameter, then into the mapped space, so
                // that UpdatePosition's MapT call recovers the parameter.
                float estimate = Spline.TfromLength(temp);
                mapPosition = Spline.ReverseMapT(estimate);
                UpdatePosition();
            }
        }
    }

    public float T
    {
        get
        {
            return position;
        }
    }

    public float CurveT
    {
        get
        {
            return Spline.GetAnchorProgressFromT(position);
        }
    }

    public int Anchor
    {
        get
        {
            return Spline.GetAnchorFromT(T);
        }
    }

    public bool LookForward = true;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Spline)
        {
            if (MoveMode == SplineWalkerMoveMode.spline)
            {
                position += _speed * Time.deltaTime;
            }
            else if (MoveMode == SplineWalkerMoveMode.distance)
            {
                // The size of the speed is converted to a mapped step, its sign gives the
                // direction, and deltaTime scales it to this frame.
                float estimate = Spline.TfromLength(Mathf.Abs(_speed));
                mapPosition += Mathf.Sign(_speed) * Spline.ReverseMapT(estimate) * Time.deltaTime;


            }
            // UpdatePosition does not check Spline itself, so it is only called under the check
            // above.
            UpdatePosition();
            if (LookForward)
            {
                transform.LookAt(transform.position + Spline.GetDirection(position));
            }
        }

    }

    public void UpdatePosition()
    {
        if (MoveMode == SplineWalkerMoveMode.distance)
        {
            // For example, -0.25 becomes 0.75; exactly 1 is kept, because the test is strict.
            while (mapPosition > 1)
            {
                mapPosition--;
            }
            while (mapPosition < 0)
            {
                mapPosition++;
            }

            position = Spline.MapT(mapPosition);
        }
        while (position > 1)
        {
            position--;
        }
        while (position < 0)
        {
            position++;
        }

        transform.position = Spline.GetPoint(position) + PositionOffset;

    }

    public int NextAnchor()
    {
        return NextAnchor(Anchor);
    }

    public int NextAnchor(int i)
    {
        // At LastIndex a looping spline moves on to anchor 1, and an open one to anchor 0; on a
        // looping spline, AnchorCount - 2 also wraps to 0.
        if (i == Spline.LastIndex)
        {
            return Spline.Loop ? 1 : 0;
        }
        if (Spline.Loop && i == Spline.AnchorCount - 2)
        {
            return 0;
        }

        return i += 1;
    }

    public int PreviousAnchor()
    {
        return PreviousAnchor(Anchor);
    }

    public int PreviousAnchor(int i)
    {
        if (i == 0)
        {
            // From anchor 0 a looping spline goes back to LastAnchor - 1, an open one to
            // LastAnchor.
            return Spline.Loop ? Spline.LastAnchor - 1 : Spline.LastAnchor;
        }

        return i - 1;
    }
}
