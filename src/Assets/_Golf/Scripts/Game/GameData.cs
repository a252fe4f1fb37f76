using System;
using UnityEngine;

// The game's configuration (courses, scenes, score terms, build), the player's stats and settings, kept in PlayerPrefs.
public class GameData : ScriptableObject
{
    // A named score against par (DiffFromPar -1 is a birdie); Text is a localization key.
    [Serializable]
    public class ScoreTerms
    {
        public int DiffFromPar;
        public string Text;
    }

    [Serializable]
    public class StatsData
    {
        public int NumOutOfBounds;
        public int NumWater;
        // Rests on each surface, indexed by TerrainTile.ETileType.
        public int[] Landings = new int[Enum.GetValues(typeof(TerrainTile.ETileType)).Length];
        public int NumShots;
        public int NumPowerShots;
        public int NumPerfectShots;
        public int NumPutts;
        public int HolesWon;
        public int TotalScoreDiff; // strokes against par over the holes won
        public float TimePlayed; // seconds
    }

    public CourseData[] Courses;
    public ScoreTerms[] ScoreText;
    public string CourseSelectorScene;
    public string CheatUnlockScene;
    public string BuildNumber;
    public StatsData Stats = new StatsData();
    public TutorialData[] Tutorials;

    // Tutorial progress and the aim option, kept in PlayerPrefs.
    public static bool ShownAimTutorial
    {
        get { return GetFlag("ShownAimTutorial"); }
        set { SetFlag("ShownAimTutorial", value); }
    }

    public static bool ShownRiskyTutorial
    {
        get { return GetFlag("ShownRiskyTutorial"); }
        set { SetFlag("ShownRiskyTutorial", value); }
    }

    public static bool PassedCancelTutorial
    {
        get { return GetFlag("PassedCancelTutorial"); }
        set { SetFlag("PassedCancelTutorial", value); }
    }

    public static bool InvertAimDir
    {
        get { return GetFlag("InvertAimDir"); }
        set { SetFlag("InvertAimDir", value); }
    }

    // Settings. Language is a code from the header row of Localization.txt.
    public static bool AudioOn
    {
        get { return PlayerPrefs.GetInt("AudioOn", 1) == 1; }
        set { SetFlag("AudioOn", value); }
    }

    // Raised when the language changes, for the texts shown to be localized again.
    public static Action OnLanguageChanged;

    public static string Language
    {
        get { return PlayerPrefs.GetString("Language", "en"); }
        set
        {
            PlayerPrefs.SetString("Language", value);
            PlayerPrefs.Save();
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged();
            }
        }
    }

    public static QualitySettingData.Setting QualityType
    {
        get { return (QualitySettingData.Setting)PlayerPrefs.GetInt("QualitySetting", (int)QualitySettingData.Setting.High); }
        set
        {
            PlayerPrefs.SetInt("QualitySetting", (int)value);
            PlayerPrefs.Save();
        }
    }

    // Every course and mode unlocked (the cheat hole); PlayerData.EraseData clears it.
    public bool HasUnlockedAllByCheat
    {
        get { return GetFlag(PlayerData.CheatKey); }
        set { SetFlag(PlayerData.CheatKey, value); }
    }

    // Stars over every course: free play, championship and timed.
    public int GetNumStars()
    {
        int stars = 0;
        foreach (CourseData course in Courses)
        {
            stars += course.GetNumFreePlayStars() + course.GetNumChampionshipStars() + course.GetNumTimedModeStars();
        }
        return stars;
    }

    public void StartChampMode()
    {
        StartRound();
    }

    public void StartTimedMode()
    {
        StartRound();
    }

    // A new round: no hole played, no time on the clock.
    void StartRound()
    {
        foreach (CourseData course in Courses)
        {
            foreach (HoleData hole in course.Holes)
            {
                hole.ScoreThisRound = 0;
            }
        }
        foreach (PlayerInfo player in GameScene.Players)
        {
            player.Reset();
        }
    }

    // A single-player hole holed out.
    public void FinishHole()
    {
        Stats.HolesWon++;
        Stats.TotalScoreDiff += GameScene.CurrentScore - GameScene.CurrentHole.Par;
        Save();
    }

    public void FinishChampMode()
    {
        SocialConfig.UnlockAchievement("ACH_Championship_" + GameScene.CurrentCourse.name);
    }

    public void FinishTimedMode()
    {
        SocialConfig.UnlockAchievement("ACH_Timed_" + GameScene.CurrentCourse.name);
    }

    public void ResetStats()
    {
        Stats = new StatsData();
        Save();
    }

    // Forgets the progress held in the course and hole assets (PlayerData.EraseData clears the saved copy).
    public void ResetData()
    {
        foreach (CourseData course in Courses)
        {
            course.BestScore = 0;
            course.BestTime = 0f;
            foreach (HoleData hole in course.Holes)
            {
                hole.BestScore = 0;
                hole.ScoreThisRound = 0;
                hole.SecretFound = false;
            }
        }
    }

    public TutorialData GetTutorial(TutorialData.TutorialType type)
    {
        return Array.Find(Tutorials, t => t.Type == type);
    }

    // A stroke played.
    public void DoShot(float strengthRatio, bool isRisky, bool isPutt, bool perfectRisky)
    {
        GameScene.SetCurrentScore(GameScene.CurrentScore + 1);
        Stats.NumShots++;
        if (isRisky)
        {
            Stats.NumPowerShots++;
        }
        if (perfectRisky)
        {
            Stats.NumPerfectShots++;
        }
        if (isPutt)
        {
            Stats.NumPutts++;
        }
        Save();
    }

    // A penalty stroke. special: the ball rests on an out-of-bounds tile or region; it counts as out of bounds.
    public void OOB(bool water = false, bool special = false)
    {
        GameScene.SetCurrentScore(GameScene.CurrentScore + 1);
        if (water)
        {
            Stats.NumWater++;
        }
        else
        {
            Stats.NumOutOfBounds++;
        }
        Save();
    }

    public void LandOnSurface(TerrainTile.ETileType surface)
    {
        Stats.Landings[(int)surface]++;
        Save();
    }

    public void Load()
    {
        Stats.NumOutOfBounds = PlayerPrefs.GetInt("Stats_OutOfBounds");
        Stats.NumWater = PlayerPrefs.GetInt("Stats_Water");
        Stats.NumShots = PlayerPrefs.GetInt("Stats_Shots");
        Stats.NumPowerShots = PlayerPrefs.GetInt("Stats_PowerShots");
        Stats.NumPerfectShots = PlayerPrefs.GetInt("Stats_PerfectShots");
        Stats.NumPutts = PlayerPrefs.GetInt("Stats_Putts");
        Stats.HolesWon = PlayerPrefs.GetInt("Stats_HolesWon");
        Stats.TotalScoreDiff = PlayerPrefs.GetInt("Stats_ScoreDiff");
        Stats.TimePlayed = PlayerPrefs.GetFloat("Stats_TimePlayed");
        for (int i = 0; i < Stats.Landings.Length; i++)
        {
            Stats.Landings[i] = PlayerPrefs.GetInt(LandingKey(i));
        }
        PlayerData.Load(this);
    }

    void Save()
    {
        PlayerPrefs.SetInt("Stats_OutOfBounds", Stats.NumOutOfBounds);
        PlayerPrefs.SetInt("Stats_Water", Stats.NumWater);
        PlayerPrefs.SetInt("Stats_Shots", Stats.NumShots);
        PlayerPrefs.SetInt("Stats_PowerShots", Stats.NumPowerShots);
        PlayerPrefs.SetInt("Stats_PerfectShots", Stats.NumPerfectShots);
        PlayerPrefs.SetInt("Stats_Putts", Stats.NumPutts);
        PlayerPrefs.SetInt("Stats_HolesWon", Stats.HolesWon);
        PlayerPrefs.SetInt("Stats_ScoreDiff", Stats.TotalScoreDiff);
        PlayerPrefs.SetFloat("Stats_TimePlayed", Stats.TimePlayed);
        for (int i = 0; i < Stats.Landings.Length; i++)
        {
            PlayerPrefs.SetInt(LandingKey(i), Stats.Landings[i]);
        }
        PlayerPrefs.Save();
    }

    static bool GetFlag(string key)
    {
        return PlayerPrefs.GetInt(key) == 1;
    }

    static void SetFlag(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    static string LandingKey(int surface)
    {
        return "Stats_Land_" + (TerrainTile.ETileType)surface;
    }
}
