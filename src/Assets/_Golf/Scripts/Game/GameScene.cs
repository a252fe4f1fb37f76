using System;
using System.Collections.Generic;
using UnityEngine;

// The hole scene's singleton and the game's static state (players, mode, current hole and score).
public class GameScene : MonoBehaviour
{
    public const int MAX_PLAYERS = 4;
    public const int HOLES_PER_MATCH = 9;

    public static GameScene Instance;

    public static readonly List<PlayerInfo> Players = CreatePlayers();
    public static int CurrentPlayerIdx;
    public static int NumPlayers = 1;
    public static int HoleIndex;
    public static bool InPassAndPlay;
    public static bool InOnlineGame;
    public static bool WatchingReplay;
    public static CourseData CurrentCourse;
    public static HoleData CurrentHole;

    public static bool InMultiplayerGame { get { return InPassAndPlay || InOnlineGame; } }

    // Strokes of the current hole (InGameView reads and writes this field directly).
    public static int _currentScore;
    public static int CurrentScore { get { return _currentScore; } }

    // Plain delegate fields: they are raised from outside this class.
    public static Action<GolfHole, HoleData> OnHoleWon;
    public static Action<GolfHole> OnHolePostWon;
    public static Action<int> OnScoreChanged;
    // Raised when the hole is reset or retaken.
    public static Action OnResetMap;

    public GameData GameData;
    public GameObject Flag;
    public bool InChampionshipMode;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        GameData.Load();
    }

    public void SetFlagActive(bool active)
    {
        Flag.SetActive(active);
    }

    public static void SetCurrentScore(int score)
    {
        _currentScore = score;
        OnScoreChanged?.Invoke(score);
    }

    static List<PlayerInfo> CreatePlayers()
    {
        List<PlayerInfo> players = new List<PlayerInfo>();
        for (int i = 0; i < MAX_PLAYERS; i++)
        {
            players.Add(new PlayerInfo());
        }
        return players;
    }
}
