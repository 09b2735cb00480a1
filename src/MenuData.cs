using System.Collections.Generic;
using UnityEngine.SceneManagement;

// Data carried between scene loads (menu -> race -> next track, tutorial and back)
public static class MenuData
{
    public static List<Player> ListPlayers = new List<Player>();
    public static bool LoadFromData, LoadToRace;

    public static int TutorialControllerIndex;
    public static string TutorialReturnScene;

    public static string LoadedScene
    {
        get { return SceneManager.GetActiveScene().name; }
    }
}
