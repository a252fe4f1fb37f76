// Stand-in for Ultimate Mobile's UM_GameServiceManager (Stan's Assets plugin): sign-in of the local player, leaderboards and
// achievements, held in process. It is a sign-in and game-server stand-in, not a rebuild: nothing is shown or sent.
using System;
using System.Collections.Generic;

public class UM_GameServiceManager
{
    public static UM_GameServiceManager Instance { get; } = new UM_GameServiceManager();

    public bool IsConnected { get; private set; }
    public event Action OnConnectionStateChanged;

    // Best score per leaderboard id, and the achievements unlocked.
    public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
    public readonly HashSet<string> Achievements = new HashSet<string>();

    // The native screen last asked for ("leaderboard:<id>", "leaderboards", "achievements"), as the platform would show it.
    public string LastShownUI { get; private set; }

    public void Connect()
    {
        IsConnected = true;
        OnConnectionStateChanged?.Invoke();
    }

    public void Disconnect()
    {
        IsConnected = false;
        OnConnectionStateChanged?.Invoke();
    }

    public void SubmitScore(string leaderboardId, long score)
    {
        long best;
        // A lower score always wins here; the platforms' services decide by each leaderboard's
        // configured sort order.
        if (IsConnected && (!Scores.TryGetValue(leaderboardId, out best) || score < best))
        {
            Scores[leaderboardId] = score;
        }
    }

    public void UnlockAchievement(string achievementId)
    {
        if (IsConnected)
        {
            Achievements.Add(achievementId);
        }
    }

    public void ResetAchievements()
    {
        Achievements.Clear();
    }

    public void ShowLeaderBoardUI(string leaderboardId)
    {
        LastShownUI = "leaderboard:" + leaderboardId;
    }

    public void ShowLeaderBoardsUI()
    {
        LastShownUI = "leaderboards";
    }

    public void ShowAchievementsUI()
    {
        LastShownUI = "achievements";
    }
}
