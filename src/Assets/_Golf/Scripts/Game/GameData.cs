using System;
using UnityEngine;

// The game's configuration (courses, build) and the player's stats, kept in PlayerPrefs.
public class GameData : ScriptableObject
{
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
        public float TimePlayed; // seconds
    }

    public CourseData[] Courses;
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
        Stats.TimePlayed = PlayerPrefs.GetFloat("Stats_TimePlayed");
        for (int i = 0; i < Stats.Landings.Length; i++)
        {
            Stats.Landings[i] = PlayerPrefs.GetInt(LandingKey(i));
        }
    }

    void Save()
    {
        PlayerPrefs.SetInt("Stats_OutOfBounds", Stats.NumOutOfBounds);
        PlayerPrefs.SetInt("Stats_Water", Stats.NumWater);
        PlayerPrefs.SetInt("Stats_Shots", Stats.NumShots);
        PlayerPrefs.SetInt("Stats_PowerShots", Stats.NumPowerShots);
        PlayerPrefs.SetInt("Stats_PerfectShots", Stats.NumPerfectShots);
        PlayerPrefs.SetInt("Stats_Putts", Stats.NumPutts);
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
