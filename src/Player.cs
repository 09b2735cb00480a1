/*
 * Serializable data for teams and the players who drive them. Each Player links to a Team and
 * holds its input, network and season state.
 */
using UnityEngine;

[System.Serializable]
public class Team
{
    public string Name = string.Empty;
    public Color Color;
    public string Driver;
    public GameObject car;
    public GameObject raceCar;

    public Team()
    {
        Name = string.Empty;
        Color = Color.black;
        Driver = string.Empty;
        car = null;
    }
}

[System.Serializable]
public class Player
{
    
    public Team Team;
    /// <summary>
    /// isUsingKeyboard treats index 4 as the keyboard.
    /// </summary>
    public int rewiredIndex =-1;
    public bool Active;
    public bool Ready;
    public CarControlMode ControlMode;
    public Quaternion stickDisplayOrientation = Quaternion.identity;

    public int NetIndex = -1;
    public int SeasonPoints;
    public bool isNetwork;
    public bool isControllingMenu;
    public ulong SteamID;

    public bool isUsingKeyboard
    {
        get
        {
            return rewiredIndex == 4;
        }
    }
}
