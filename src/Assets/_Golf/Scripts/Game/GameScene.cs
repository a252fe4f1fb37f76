using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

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
    public static float CurrentHoleTime;

    public static bool InMultiplayerGame { get { return InPassAndPlay || InOnlineGame; } }

    public static bool IsFadingOutScene { get { return GameUI.Instance != null && GameUI.Instance.IsFading; } }

    // Strokes of the current hole (InGameView reads and writes this field directly).
    public static int _currentScore;
    public static int CurrentScore { get { return _currentScore; } }

    // Plain delegate fields: they are raised from outside this class.
    public static Action<GolfHole, HoleData> OnHoleWon;
    public static Action<GolfHole> OnHolePostWon;
    public static Action<int> OnScoreChanged;
    // Raised when the hole is reset or retaken.
    public static Action OnResetMap;
    // Raised when a championship or timed course is finished.
    public static Action OnCompletedCourse;

    // The mode the menu chose: static, so it lasts into the hole scenes (the scripts read it through the instance).
    public static bool _inChampionshipMode;
    public static bool _inTimedMode;

    public GameData GameData;
    public GameObject Flag;

    public bool InChampionshipMode { get { return _inChampionshipMode; } set { _inChampionshipMode = value; } }
    public bool InTimedMode { get { return _inTimedMode; } set { _inTimedMode = value; } }

    private Vector3 _teePosition;

    void Awake()
    {
        Instance = this;
        // A hole's scene is found by its name among the courses' holes; the menu's is none and leaves the current hole.
        string scene = SceneManager.GetActiveScene().name;
        foreach (CourseData course in GameData.Courses)
        {
            int index = Array.FindIndex(course.Holes, h => h.Scene == scene);
            if (index >= 0)
            {
                CurrentCourse = course;
                CurrentHole = course.Holes[index];
                HoleIndex = index;
                SetCurrentScore(0);
            }
        }
    }

    void Start()
    {
        GameData.Load();
        UpdateAudioVolume();
        GolfBall ball = FindObjectOfType<GolfBall>();
        if (ball != null)
        {
            _teePosition = ball.transform.position;
        }
    }

    // Restarts the hole: the ball back on the tee, no strokes.
    public void ResetGame()
    {
        GolfBall ball = FindObjectOfType<GolfBall>();
        ball.transform.position = _teePosition;
        ball.Reset();
        SetCurrentScore(0);
        if (OnResetMap != null)
        {
            OnResetMap();
        }
    }

    public static void UpdateAudioVolume()
    {
        AudioListener.volume = GameData.AudioOn ? 1f : 0f;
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
            players.Add(new PlayerInfo("Player " + (i + 1)));
        }
        return players;
    }
}
