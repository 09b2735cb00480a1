using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

// Order of tracks to race next, on the base object (kept across scene loads)
public class TrackLoader : MonoBehaviour
{
    private static TrackLoader instance;

    public static TrackLoader I
    {
        get
        {
            if (instance == null) { instance = new TrackLoader(); }
            return instance;
        }
    }

    List<string> queue;

    void Awake()
    {
        instance = this;
    }

    // Built on first use, BaseInfo may not be awake yet before that
    List<string> Queue
    {
        get
        {
            if (queue == null)
            {
                queue = new List<string>();
                foreach (TrackCapsule track in BaseInfo.I.ListAllTracks)
                {
                    if (!track.IsHidden)
                    {
                        queue.Add(track.LevelName);
                    }
                }
                MathN.Shuffle(queue);
            }
            return queue;
        }
    }

    public string GetNextLevel()
    {
        if (Queue.Count == 0)
        {
            return SceneManager.GetActiveScene().name;
        }

        string level = queue[0];
        queue.RemoveAt(0);
        queue.Add(level);
        return level;
    }

    public void ReshuffleAndPutLast(string level)
    {
        MathN.Shuffle(Queue);

        // hidden tracks never join the rotation
        if (queue.Remove(level))
        {
            queue.Add(level);
        }
    }
}
