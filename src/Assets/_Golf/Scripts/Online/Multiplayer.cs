using System;
using System.Collections.Generic;

// The game's online play over the turn-based service: the local player's matches, matchmaking and the match being played.
public static class Multiplayer
{
    public static MatchData CurrentMatch;
    public static List<MatchData> Matches = new List<MatchData>();
    // Id of a match to open once the matches are loaded (from a turn notification).
    public static string MatchIdToAutoPlay;

    // Plain delegate fields: MapSelectorView raises OnMatchFound itself.
    public static Action OnMatchDataBeginUpdating;
    public static Action OnMatchDataLoaded;
    public static Action<MatchData> OnMatchFound;

    public static void LoadMatches()
    {
        if (OnMatchDataBeginUpdating != null)
        {
            OnMatchDataBeginUpdating();
        }
        Matches = new List<MatchData>();
        foreach (UM_TBM_Match match in UM_TurnBasedMultiplayerManager.Instance.Matches)
        {
            Matches.Add(MatchData.Load(match));
        }
        if (OnMatchDataLoaded != null)
        {
            OnMatchDataLoaded();
        }
    }

    // Matchmaking: a new match waiting for an opponent, or another player's waiting match joined.
    public static void StartMatch()
    {
        MatchData match = MatchData.Load(UM_TurnBasedMultiplayerManager.Instance.FindMatch());
        if (OnMatchFound != null)
        {
            OnMatchFound(match);
        }
    }

    // The callers that load a hole themselves leave loadScene false.
    public static void PlayMatch(MatchData match, bool loadScene = false)
    {
        CurrentMatch = match;
        match.PlayMatch(loadScene);
    }
}
