/*
 * Passes sign-in, score, achievement and leaderboard-screen calls to the UM_GameServiceManager
 * singleton, which is read afresh on each call. It also relays that service's connection-state
 * changes to OnConnectionStatusEvent.
 */
using System;

// The game's side of the game service (sign-in, leaderboards, achievements) over Ultimate Mobile's UM_GameServiceManager.
public static class SocialConfig
{
    // Raised on sign-in and sign-out.
    public static Action OnConnectionStatusEvent;

    static UM_GameServiceManager Service
    {
        get { return UM_GameServiceManager.Instance; }
    }

    /// <summary>
    /// Runs once, on the first use of any SocialConfig member, so the relay is hooked before
    /// Connect can run. Handlers added to OnConnectionStatusEvent later still hear events, because
    /// the field is read each time an event fires.
    /// </summary>
    static SocialConfig()
    {
        Service.OnConnectionStateChanged += () =>
        {
            if (OnConnectionStatusEvent != null)
            {
                OnConnectionStatusEvent();
            }
        };
    }

    public static bool IsConnected()
    {
        return Service.IsConnected;
    }

    public static void Connect()
    {
        Service.Connect();
    }

    public static void Disconnect()
    {
        Service.Disconnect();
    }

    // A championship total to the course's scores leaderboard.
    public static void ReportScore(CourseData course, int score)
    {
        // Scores and times go to separate leaderboards, whose IDs are kept on the CourseData. A
        // time is submitted as whole seconds.
        Service.SubmitScore(course.ScoresLeaderboardID, score);
    }

    public static void ReportTime(CourseData course, int seconds)
    {
        Service.SubmitScore(course.TimesLeaderboardID, seconds);
    }

    public static void UnlockAchievement(string id)
    {
        Service.UnlockAchievement(id);
    }

    public static void ShowLeaderboardByName(string leaderboardId)
    {
        Service.ShowLeaderBoardUI(leaderboardId);
    }

    public static void ShowLeaderboards()
    {
        Service.ShowLeaderBoardsUI();
    }

    public static void ShowAchievements()
    {
        Service.ShowAchievementsUI();
    }

    public static void ResetAchievements()
    {
        Service.ResetAchievements();
    }
}
