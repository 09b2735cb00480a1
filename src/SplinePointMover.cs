using UnityEngine;

public class SplinePointMover : MonoBehaviour {

    public BezierSpline Spline;
    public float Speed;
    float _position;

    public int lastCurvePointIndex;
    public float lastCurveDistance;

    public float Position
    {
        get
        {
            return _position;
        }
        set
        {
            _position = value;
            transform.position = SetPositionFromStored(Position) + PositionOffset;
        }
    }

    float _t;
    public float PacketDelay;
    public bool LookForward = true;
    public Vector3 PositionOffset;
    public float T
    {
        get
        {
            return _t;
        }
        private set
        {
            _t = value;
        }
    }
    public float CurveT
    {
        get
        {
            if (!Spline)
            {
                return 0;
            }
            return Spline.GetAnchorProgressFromT(T);
        }
    }
    public int Anchor
    {
        get
        {
            if (!Spline)
            {
                return 0;
            }
            return Spline.GetAnchorFromT(T);
        }
    }

    // Use this for initialization
    void Start()
    {
        if (!Spline)
        {
            return;
        }
        transform.position = GetNearestPoint();
    }

    // Update is called once per frame
    void Update()
    {
        if (!Spline)
        {
            return;
        }

        Position += Speed * Time.deltaTime;


        transform.position = SetPositionFromStored(Position) + PositionOffset;

        if (LookForward)
        {
            transform.LookAt(transform.position + Spline.GetDirection(T));
        }
    }

    public void RefreshPoints()
    {
       
    }

    public void ResetCache()
    {
        lastCurveDistance = 0;
        lastCurvePointIndex = 0;
    }

    Vector3 GetNearestPoint()
    {
        if (!Spline)
        {
            return Vector3.zero;
        }
        float minDist = 100000;
        int ndx = -1;
        for (int i = 0; i < Spline.InterpPoints.Count; i++)
        {
            float d = Vector3.Distance(Spline.InterpPoints[i], transform.position);
            if (d < minDist)
            {
                minDist = d;
                ndx = i;
            }
        }

        return Spline.InterpPoints[ndx];
    }

    Vector3 SetPositionFromStored(float distance)
    {
        if(!Spline)
        {
            return Vector3.zero;
        }
        //a distance before the spline start wraps round to its end
        if (distance < 0)
        {
            Position += Spline.SplineLength;
            return SetPositionFromStored(distance + Spline.SplineLength);
        }
        //a distance before the stored location walks again from the spline start
        if (distance < lastCurveDistance)
        {
            ResetCache();
        }
        //start from stored, last known, current location
        //lastCurvePos is a pure distance from spline start to the most recently traveled curve's entrance point 
        float dist = lastCurveDistance;
        //lastCurveIndex is that given curve
        for (int i = lastCurvePointIndex; i < Spline.InterpPoints.Count-1; i++)
        {
            //distance from the entrance point of the last curve to the *next* point, which will be the end of the curve
            float d = Vector3.Distance(Spline.InterpPoints[i], Spline.InterpPoints[i + 1]);
            //if we've covered enough distance that our position is greater than the end of this curve length (recorded above ^)
            //then we can store the curve; we've calculated this curves's length
            if (dist + d > distance)
            {
                //pure position on the spline of the entrance of this current curve segment (distance from start along the spline path)
                //It's safe to assume though that we can just get the ratio and return that

                //the ratio of the difference between our last pos and our distance- what's that? 
                //0-1 inc!
                float ratio = (distance - dist) / d;
                //store, return, done


                //on article: u = i / n + ratio * (1,n)
                float curveCt = Spline.InterpPoints.Count - 1;
                T = (i / curveCt) + ratio * (1/ curveCt);

                return Vector3.Lerp(Spline.InterpPoints[i], Spline.InterpPoints[i + 1], ratio);

            }
            else
            {
                //else if we havent met that target, simply store the length of the curve - don't actually calculate position, obv
                dist += d;
                lastCurveDistance = dist;
                lastCurvePointIndex = i + 1;

            }
        }
        lastCurvePointIndex = 0;
        lastCurveDistance = 0;

        //if we haven't gotten back yet, then we need to recurse to the start, but remember how much distance we've eaten because we went off the end
        distance -= dist;
        Position -= dist;
        return SetPositionFromStored(distance);
    }

    public int NextAnchor()
    {
        return NextAnchor(Anchor);
    }

    public int NextAnchor(int i)
    {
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
            return Spline.Loop ? Spline.LastAnchor - 1 : Spline.LastAnchor;
        }
        return i - 1;
    }

}
