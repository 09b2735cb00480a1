/*
 * Turns game events into Steam stats and achievements: each counter method adds one to a named
 * stat, each achievement method unlocks one entry, and both write the change to Steam with
 * StoreStats straight away.
 */
using UnityEngine;
using Steamworks;

// Stats and achievements sent to Steam, on the base object (kept across scene loads)
public class SteamAchievementMain : MonoBehaviour
{
    private static SteamAchievementMain instance;

    public static SteamAchievementMain I
    {
        get
        {
            if (instance == null) { instance = new SteamAchievementMain(); }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void AddLapRaced()
    {
        AddStat("laps_raced");
    }

    public void AddPracticeLap()
    {
        AddStat("practice_laps");
    }

    public void AddRaceCompleted()
    {
        AddStat("races_completed");
    }

    /// <summary>
    /// The stat name is built from the level name, so level "x" gives "track_x".
    /// </summary>
    public void AddTrackRaced(string level)
    {
        AddStat("track_" + level);
    }

    public void AddSpin()
    {
        AddStat("spins");
    }

    public void AddCollision()
    {
        AddStat("collisions");
    }

    public void AddCrash()
    {
        AddStat("crashes");
    }

    public void AddHourPlayed()
    {
        // Whole hours since the game started, e.g. 5400 s gives 1; a shorter session never lowers
        // the stat, it only raises it.
        int hours = (int)(Time.time / 3600f);
        int stored;
        SteamUserStats.GetStat("hours_played", out stored);
        if (hours > stored)
        {
            SteamUserStats.SetStat("hours_played", hours);
        }
        SteamUserStats.StoreStats();
    }

    public void RacedInRain()
    {
        Unlock("RACED_IN_RAIN");
    }

    public void AddOfflineFourPlayer()
    {
        Unlock("OFFLINE_FOUR_PLAYER");
    }

    public void NoMistakes()
    {
        Unlock("NO_MISTAKES");
    }

    public void StartedLast()
    {
        Unlock("STARTED_LAST");
    }

    public void NoCrash()
    {
        if (RaceControl.I.NumCrashes == 0)
        {
            Unlock("NO_CRASH");
        }
    }

    void AddStat(string name)
    {
        int value;
        // Reads the stat, adds one, writes it back, then stores it each time.
        SteamUserStats.GetStat(name, out value);
        SteamUserStats.SetStat(name, value + 1);
        SteamUserStats.StoreStats();
    }

    void Unlock(string name)
    {
        bool achieved;
        // Sets only an achievement that Steam reports as known and not yet earned; StoreStats runs
        // either way.
        if (SteamUserStats.GetAchievement(name, out achieved) && !achieved)
        {
            SteamUserStats.SetAchievement(name);
        }
        SteamUserStats.StoreStats();
    }
}
