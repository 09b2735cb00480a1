using UnityEngine;

public class SplineDistanceMover : MonoBehaviour {

    public BezierSpline Spline;
    public float Speed;
    float currentT;
    float lastGoodT = .1f;

	// Use this for initialization
	void Start () {
        transform.position = Spline.GetPoint(0);
    }
	
	// Update is called once per frame
	void Update () {
        currentT = FindNearestT()>=.99 ? 0 : FindNearestT();
        transform.position = Spline.GetPoint(FindTFromSpeed(lastGoodT));
    }

    float FindTFromSpeed(float suggestedT)
    {
        //guard against null speed causing an infinite loop
        if (Speed == 0)
        {
            return currentT;
        }

        float smallLength = Length(currentT, currentT + suggestedT);
        
        //if the path length from our current T to our suggested T
        //is within a tolerance of our speed, or our speed lies within the last step to it, then our suggestedT is good. So return it
        if (Mathf.Abs(smallLength - Speed) < .1f || (smallLength > Speed && Length(currentT, currentT + suggestedT - .005f) < Speed))
        {
            lastGoodT = suggestedT;
            float temp = currentT + suggestedT;
            while (temp > 1)
            {
                temp--;
            }
            return temp;
        }
        //otherwise, or return an even better T
        else
        {
            if (smallLength > Speed)
            {
                //we're too far, return t slightly less than the last failed suggestedT
                return FindTFromSpeed(suggestedT - .005f);
            }
            else if (smallLength < Speed)
            {
                //we're not far enough, return a t slightly more than the last failed suggestedT
                return FindTFromSpeed(suggestedT + .005f);
            }
            else
            {
                Debug.LogWarning("Bad T");
                return 0;
            }
        }
    }

    float Length(float start, float end)
    {
        float length = end - start;
        float step = length / 100;
        float curLen = 0;
        for (float i = start; i < end; i += step)
        {
            curLen += Vector3.Distance(Spline.GetPoint(i % 1f), Spline.GetPoint((i + step) % 1f));
        }
        return curLen;
    }

    float FindNearestT()
    {
        int steps = 2000;
        float lastdist = 10000;
        int ndx = -1;
        for(int i = 0; i < steps; i++)
        {
            float d = Vector3.Distance(transform.position, Spline.GetPoint(((float)i / (float)steps)));
            if(d<lastdist)
            {
                lastdist = d;
                ndx = i;
            }
        }

        return ((float)ndx / (float)steps);
    }
}
