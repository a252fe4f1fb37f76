/*
 * Stores the progress held on the course and hole assets in PlayerPrefs, under keys made of each
 * asset's name plus a suffix. Save and EraseData walk the running GameScene's GameData, while Load
 * fills whatever GameData it is handed.
 */
using UnityEngine;

// The player's progress in PlayerPrefs: hole bests and secret holes found, course bests and times, and the unlock cheat.
public static class PlayerData
{
    public const string CheatKey = "UnlockedAllByCheat";

    /// <summary>
    /// Writes every course's best and time and every hole's best and found flag, then flushes them
    /// with PlayerPrefs.Save. CheatKey is never written here, only erased.
    /// </summary>
    public static void Save()
    {
        foreach (CourseData course in GameScene.Instance.GameData.Courses)
        {
            PlayerPrefs.SetInt(course.name + "_Best", course.BestScore);
            PlayerPrefs.SetFloat(course.name + "_Time", course.BestTime);
            foreach (HoleData hole in course.Holes)
            {
                PlayerPrefs.SetInt(hole.name + "_Best", hole.BestScore);
                PlayerPrefs.SetInt(hole.name + "_Found", hole.SecretFound ? 1 : 0);
            }
        }
        PlayerPrefs.Save();
    }

    public static void Load(GameData data)
    {
        foreach (CourseData course in data.Courses)
        {
            // A key that was never saved reads as 0. A course or hole with no record therefore
            // gets a best of 0, and a hole gets SecretFound false.
            course.BestScore = PlayerPrefs.GetInt(course.name + "_Best");
            course.BestTime = PlayerPrefs.GetFloat(course.name + "_Time");
            foreach (HoleData hole in course.Holes)
            {
                hole.BestScore = PlayerPrefs.GetInt(hole.name + "_Best");
                hole.SecretFound = PlayerPrefs.GetInt(hole.name + "_Found") == 1;
            }
        }
    }

    /// <summary>
    /// Only the stored keys are removed. The course and hole assets already in memory keep their
    /// values until Load runs again.
    /// </summary>
    public static void EraseData()
    {
        foreach (CourseData course in GameScene.Instance.GameData.Courses)
        {
            PlayerPrefs.DeleteKey(course.name + "_Best");
            PlayerPrefs.DeleteKey(course.name + "_Time");
            foreach (HoleData hole in course.Holes)
            {
                PlayerPrefs.DeleteKey(hole.name + "_Best");
                PlayerPrefs.DeleteKey(hole.name + "_Found");
            }
        }
        PlayerPrefs.DeleteKey(CheatKey);
        PlayerPrefs.Save();
    }
}
