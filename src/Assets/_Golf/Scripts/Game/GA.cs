/*
 * Records analytics events in the log only. Each method writes one Debug.Log line tagged "GA" with
 * the event's name, followed by its flags and counts in argument order.
 */
using UnityEngine;

// The game's analytics wrapper: each event goes to the log with its values.
public static class GA
{
    public static void ClippedTree()
    {
        Debug.Log("GA ClippedTree");
    }

    public static void StartHole()
    {
        Debug.Log("GA StartHole");
    }

    public static void RetryHole()
    {
        Debug.Log("GA RetryHole");
    }

    public static void FinishHole(bool beatHoleScore, bool isNewHole, int starsGained)
    {
        // string.Format fills the placeholders in order. For example, FinishHole(true, false, 2)
        // logs "GA FinishHole best True new False stars 2".
        Debug.Log(string.Format("GA FinishHole best {0} new {1} stars {2}", beatHoleScore, isNewHole, starsGained));
    }

    public static void FinishChampionship(bool newBest, bool firstCompletion, int totalPars, int starsGained)
    {
        Debug.Log(string.Format("GA FinishChampionship best {0} first {1} pars {2} stars {3}", newBest, firstCompletion, totalPars, starsGained));
    }

    public static void FinishTimedMode(bool newBestTime, bool firstCompletion, int starsGained)
    {
        Debug.Log(string.Format("GA FinishTimedMode best {0} first {1} stars {2}", newBestTime, firstCompletion, starsGained));
    }

    public static void StartMultiplayer(CourseData course)
    {
        // A null course logs "none" and does not throw. The log shows the asset's name, not its
        // Name localization key.
        Debug.Log("GA StartMultiplayer " + (course != null ? course.name : "none"));
    }

    public static void FinishMultiplayer()
    {
        Debug.Log("GA FinishMultiplayer");
    }
}
