using System;
using UnityEngine;

// A course asset: its holes, scene, modes and targets, where and how it shows on the course map, and the player's bests.
public class CourseData : ScriptableObject
{
    public string Name; // localization key
    public string Scene; // the course's hole map
    public HoleData[] Holes;
    public bool Hidden;
    public int DefaultPosition;
    public bool IsNightTime;
    public int StarsRequired;
    public Sprite IconSource;
    public Color UIBackgroundColor = Color.white;
    public bool CanPlayChampionship = true;
    public float TargetTimeGold, TargetTimeSilver, TargetTimeBronze; // seconds
    public string ScoresLeaderboardID, TimesLeaderboardID;

    // The player's bests (0 = none), kept by PlayerData.
    public int BestScore;
    public float BestTime;

    public bool IsHidden()
    {
        return Hidden;
    }

    public int GetIndex(HoleData hole)
    {
        return Array.IndexOf(Holes, hole);
    }

    // Championship and timed mode open once every hole but the secret ones has been holed.
    public bool IsChampionshipUnlocked()
    {
        return Array.TrueForAll(Holes, h => h.IsSecret || h.BestScore > 0);
    }

    public int GetNumFreePlayStars()
    {
        int stars = 0;
        foreach (HoleData hole in Holes)
        {
            stars += hole.IsSecret ? 0 : hole.GetNumStars();
        }
        return stars;
    }

    public int GetPossibleFreePlayStars()
    {
        return 3 * Array.FindAll(Holes, h => !h.IsSecret).Length;
    }

    // As the round's end screen gives them: under the course's par 3, on it 2, over it 1.
    public int GetNumChampionshipStars()
    {
        int par = 0;
        foreach (HoleData hole in Holes)
        {
            par += hole.IsSecret ? 0 : hole.Par;
        }
        return BestScore == 0 ? 0 : BestScore < par ? 3 : BestScore == par ? 2 : 1;
    }

    public int GetNumTimedModeStars()
    {
        return BestTime == 0f ? 0 : BestTime <= TargetTimeGold ? 3 : BestTime <= TargetTimeSilver ? 2 : BestTime <= TargetTimeBronze ? 1 : 0;
    }
}
