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
    }

    public CourseData[] Courses;
    public string BuildNumber;
    public StatsData Stats = new StatsData();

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
        for (int i = 0; i < Stats.Landings.Length; i++)
        {
            Stats.Landings[i] = PlayerPrefs.GetInt(LandingKey(i));
        }
    }

    void Save()
    {
        PlayerPrefs.SetInt("Stats_OutOfBounds", Stats.NumOutOfBounds);
        PlayerPrefs.SetInt("Stats_Water", Stats.NumWater);
        for (int i = 0; i < Stats.Landings.Length; i++)
        {
            PlayerPrefs.SetInt(LandingKey(i), Stats.Landings[i]);
        }
        PlayerPrefs.Save();
    }

    static string LandingKey(int surface)
    {
        return "Stats_Land_" + (TerrainTile.ETileType)surface;
    }
}
