/*
 * Holds a level name and an integer GI, which starts at -1.
 */
using UnityEngine;

public class TrackImage : MonoBehaviour
{
    public string LevelName;
    public int GI = -1;
}
