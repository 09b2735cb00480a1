using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

[System.Serializable]
public class PlayerSeason : System.IComparable
{
    public int PlayerNumber;
    public int PlayerPoints;
    public Color PlayerColor;

    public PlayerSeason(int num, Color col)
    {
        PlayerPoints = 0;
        PlayerNumber = num;
        PlayerColor = col;
    }

    /// <summary>
    /// Orders by points only, so sorting a list of these puts the lowest score first. A null or
    /// non-PlayerSeason argument throws instead of comparing.
    /// </summary>
    public int CompareTo(object obj)
    {
        PlayerSeason other = (PlayerSeason)obj;
        return PlayerPoints.CompareTo(other.PlayerPoints);
    }
}

public class BaseInfo : MonoBehaviour {

    private static BaseInfo instance;

    public List<TrackCapsule> ListAllTracks = new List<TrackCapsule>();
    public List<Team> ListAllTeams = new List<Team>();
    public List<Team> ListAllNetTeams = new List<Team>();

    public Color CountdownRed;
    public Color CountdownGreen;

    public WeatherSetting WeatherSetting;
    public int NumLaps = 3;

    public List<PlayerSeason> ListSeasonPlayers = new List<PlayerSeason>();
    public int NumSeasonRaces = 2;
    /// <summary>
    /// ResetSeason sets this to NumSeasonRaces and shows it as the races-left text.
    /// </summary>
    public int CurrentSeasonRaceCount;

    public float CameraShift;

    public static BaseInfo I
    {
        get
        {
            if (instance == null) { instance = new BaseInfo(); }
            return instance;
        }
    }


    void Awake () {
        instance = this;
    }

    void Start()
    {
        ResetSeason();
    }

    public string WeatherExplain(WeatherSetting set)
    {
        // Each weather setting other than the three listed here gets an empty description.
        if (set == WeatherSetting.lightRain) return "Gear down distance greatly increased.";
        else if (set == WeatherSetting.heavyRain) return "Gear down distance increased, cars generate large water trails.";
        else if (set == WeatherSetting.random) return "The weather will randomly shift in between races.";

        return string.Empty;
    }

    /// <summary>
    /// Returns the first track whose LevelName equals the active scene's name. When no track
    /// matches, it returns a newly constructed TrackCapsule rather than null.
    /// </summary>
    public TrackCapsule CurrentTrackInfo()
    {
        foreach (TrackCapsule track in ListAllTracks)
        {
            if(track.LevelName == SceneManager.GetActiveScene().name)
            {
                return track;
            }
        }

        return new TrackCapsule();

    }

    // Hard Coded Points
    public int CalculateSeasonPoints(int NumPlayers, int FinishPosition)
    {
        // For two to four players the winner gets NumPlayers minus one points and each later place
        // one fewer, so last gets 0. With 4 players, 2nd place returns 2. A position beyond the
        // player count returns -11000.
        if(NumPlayers == 2)
        {
            if (FinishPosition > 2)
            {
                return -11000;
            }

            if(FinishPosition == 1)
            {
                return 1;
            }
            else if(FinishPosition == 2)
            {
                return 0;
            }
        }

        if (NumPlayers == 3)
        {
            if (FinishPosition > 3)
            {
                return -11000;
            }

            if (FinishPosition == 1)
            {
                return 2;
            }
            else if (FinishPosition == 2)
            {
                return 1;
            }
            else if (FinishPosition == 3)
            {
                return 0;
            }
        }

        if (NumPlayers == 4)
        {
            if (FinishPosition > 4)
            {
                return -11000;
            }

            if (FinishPosition == 1)
            {
                return 3;
            }
            else if (FinishPosition == 2)
            {
                return 2;
            }
            else if (FinishPosition == 3)
            {
                return 1;
            }
            else if (FinishPosition == 4)
            {
                return 0;
            }
        }

        // Error!
        return -20000;
    }

    public void ResetSeason()
    {
        // Restarts the countdown at the configured season length, for example "2 Races Left" with
        // the default.
        CurrentSeasonRaceCount = NumSeasonRaces;
        PauseMenu.I.RacesLeft.text = CurrentSeasonRaceCount + " Races Left";
        // Swaps in a new list, so no earlier player keeps points into the new season.
        ListSeasonPlayers = new List<PlayerSeason>();

        PauseMenu.I.LaurelWreath.enabled = false;

        // The four fixed slots match the up-to-four players CalculateSeasonPoints handles.
        PauseMenu.I.SeasonTexts[0].text = string.Empty;
        PauseMenu.I.SeasonTexts[1].text = string.Empty;
        PauseMenu.I.SeasonTexts[2].text = string.Empty;
        PauseMenu.I.SeasonTexts[3].text = string.Empty;

        PauseMenu.I.SeasonColors[0].color = Color.gray;
        PauseMenu.I.SeasonColors[1].color = Color.gray;
        PauseMenu.I.SeasonColors[2].color = Color.gray;
        PauseMenu.I.SeasonColors[3].color = Color.gray;

        PauseMenu.I.RacePoints[0].text = string.Empty;
        PauseMenu.I.RacePoints[1].text = string.Empty;
        PauseMenu.I.RacePoints[2].text = string.Empty;
        PauseMenu.I.RacePoints[3].text = string.Empty;

        // All four season totals are cleared, in the order 0, 1, 3, 2.
        PauseMenu.I.SeasonPoints[0].text = string.Empty;
        PauseMenu.I.SeasonPoints[1].text = string.Empty;
        PauseMenu.I.SeasonPoints[3].text = string.Empty;
        PauseMenu.I.SeasonPoints[2].text = string.Empty;

    }

}
