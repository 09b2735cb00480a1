using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NetMain : MonoBehaviour {

    private static NetMain instance;
    public static NetMain I
    {
        get
        {
            if (instance == null)
            {
                instance = new NetMain();
            }
            return instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        instance = this;
    }


    public bool isHost;


    public bool isInMainMenu = true;

    public List<NetController> ListNetControllers;

    private float playersJoiningTimeout = 15f; // 15 seconds

    private float timeOutDuration = 0.5f;

    private float timeOutTimer;

    private float timeStampOnBroadcast;

    private const string s_richPresenceConnectArg = "+connect_rich";

    #region packetstuff

    /// <summary>
    /// String keys for lobby settings; peers match on these literal words, so changing one breaks
    /// the link between writer and reader.
    /// </summary>
    private const string d_public = "public", d_laps = "laps", d_weather = "weather", d_weatherSetting = "weatherset", d_cars = "cars", d_track = "track";
    /// <summary>
    ///  values sent to master for game browser
    /// </summary>
    private const string l_public = "public", l_private = "private";

    // packetTypes:
    private const int t_emptyPacket = 0;
    /// <summary>
    /// Packet type codes run consecutively from 0 to 34, and send and receive codes come in pairs,
    /// such as 10 and 11 for controller packets and 12 and 13 for sync packets. A new type needs an
    /// unused integer.
    /// </summary>
    private const int t_timeStamp = 1;
    private const int t_setCameraToRace = 2;
    private const int t_finishedCameraSet = 3;
    private const int t_startCountdown = 4;
    private const int t_finishedCountdown = 5;
    private const int t_startRace = 6;
    private const int t_restartRace = 7;
    private const int t_nextRace = 8;
    private const int t_nextTrack = 9;
    private const int t_sendControllerPacket = 10;
    private const int t_receiveControllerPacket = 11;
    private const int t_sendSyncPacket = 12;
    private const int t_receiveSyncPacket = 13;
    private const int t_requestCarID = 14;
    private const int t_receiveCarID = 15;
    private const int t_receiveNetCar = 16;
    private const int t_requestOtherCars = 17;
    private const int t_declareCarID = 18;
    private const int t_requestRemoveCar = 19;
    private const int t_localCarLeft = 20;
    private const int t_finishedJoining = 21;
    private const int t_readyCar = 22;
    private const int t_unReadyCar = 23;
    private const int t_allReady = 24;
    private const int t_leaveMatch = 25;
    private const int t_playerJoining = 26;
    private const int t_becomeHost = 27;
    private const int t_newHost = 28;
    private const int t_postRaceJoinLobby = 29;
    private const int t_trackSwitch = 30;
    private const int t_setWeatherSetting = 31;
    private const int t_setWeatherState = 32;
    private const int t_setLaps = 33;
    private const int t_setPrivacy = 34;

    // hostleave types
    private const int h_hostLeft = 0;
    private const int h_hostTimedOut = 1;

    // weather states for css:
    private const int w_clear = 1;
    /// <summary>
    /// These codes start at 1, so they are offset by one from WeatherType, whose clear has ordinal
    /// 0.
    /// </summary>
    private const int w_lightRain = 2;
    private const int w_heavyRain = 3;

    // weather sttes for game:
    private const int ws_clear = 1;
    /// <summary>
    /// ws_random = 4 matches the fourth WeatherSetting member, but that member's ordinal is 3, so
    /// converting between the two needs the same offset of one.
    /// </summary>
    private const int ws_lightRain = 2;
    private const int ws_heavyRain = 3;
    private const int ws_random = 4;

    // sync buffers
    private int numFinishedCountdown;
    private int numFinishedCameraSet;
    private int numAllReady;
    private bool hasReceivedAllReady;
    private bool waitingForCameraSet;
    private bool waitingForCountdownFinish;

    // state
    public bool IsOnline;
    public bool PublicLobby;
    public int packetsReceived;
    public int packetsSent;
    public int packetHost;

    // net tick for physics sync
    private long raceStartTime;
    public uint tickCount;
    private float netTickCutoff;
    /// <summary>
    /// At 30 ticks per second, one tick spans about 33.3 ms and a 60-second race reaches 1800
    /// ticks; tickCount is unsigned and so never goes negative.
    /// </summary>
    public const int ticksPerSecond = 30;
    public long TimeSinceRaceStart;
    public bool FirstRaceFromMenu;
    public bool isRacing, RaceOver, JoiningRace, PlayersJoining, SearchingForDrivers;
    public float CarLerp;
    public float PositionDistanceCutoff;
    public float CarControlLerp;
    // net buffers
    private List<ControllerPacket> ControllerPacketsToSend;
    private List<ControllerPacket> ControllerPacketsReceived;

    private List<PositionSyncPacket> syncPacketsToSend;
    private List<PositionSyncPacket> syncPacketsReceived;

    // sync flags
    private bool clearTimedOutID;
    private float timeAtSearchStart;
    #endregion

    [Header("Net UI")]
    public Canvas NetPauseCanvas;
    public Canvas NetMessageCanvas;
    public Button ButtNetReturn;
    public Button ButtNetExit;
    public bool IsNetPaused;
    public Text TextNetMessage;
    bool isDisplayingMessage;
    private float carCorrectTimer;

    /// <summary>
    /// Pairs a car number with the number of the car it Collided with; collisionLog keeps these in
    /// insertion order and accepts duplicates.
    /// </summary>
    class CollisionLogPair {
        public int Car;
        public int Collided;

        public CollisionLogPair(int toCar, int toCollided) {
            Car = toCar;
            Collided = toCollided;
        }
    }
    List<CollisionLogPair> collisionLog = new List<CollisionLogPair>();
    List<string> MessageQueue = new List<string>();
}
