/*
 * Holds per-player race statistics for awards. Each AwardContainer records one player's indices,
 * counts, times and win flags, and AwardMain keeps them in a list that it clears when it starts.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AwardContainer
{
    public int playerIndex;
    public int netIndex;
    public int rewiredIndex;
    public float FastestLap;
    public int NumOvertakes;
    public float TimeDrafting;
    public int NumSpins;
    public int NumBrakeLock;
    public float AvgGearShiftTime;
    public int NumGearShifts;
    public float SteeringAmount;
    public bool WonRace;
    public bool KeptFirstPlace;
    public bool StartedLastAndWon;
    public bool FirstLastWin;
    public int LapsLed;
}

public class AwardMain : MonoBehaviour
{
    public List<AwardContainer> ListAwards = new List<AwardContainer>();

    void Start()
    {
        // Replaces any entries serialized in the inspector with an empty list.
        ListAwards = new List<AwardContainer>();

    }

    void Update()
    {

    }
}
