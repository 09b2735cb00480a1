/*
 * Scene-wide holder of a track's inner and outer extent transforms, a max gear per segment and a
 * list of AnimationCurves. It is reached through I, which searches the scene if Awake has not yet
 * registered an instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackExtents : MonoBehaviour
{
    private static TrackExtents instance;

    public List<Transform> innerExtents;
    public List<Transform> outerExtents;
    public List<int> MaxGearPerSegment;
    public List<AnimationCurve>EntranceExitRelation = new List<AnimationCurve>(); 

    public static TrackExtents I
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<TrackExtents>();
            }
            return instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        instance = this;
    }
}
