// Stand-in for Ultimate Mobile's UM_TurnBasedMultiplayerManager (Stan's Assets plugin): an in-process turn-based game service.
using System.Collections.Generic;

public class UM_TurnBasedMultiplayerManager
{
    public static UM_TurnBasedMultiplayerManager Instance { get; } = new UM_TurnBasedMultiplayerManager();

    private readonly List<UM_TBM_Match> _matches = new List<UM_TBM_Match>();

    // The signed-in player; change it to play the other side of a match.
    public string LocalPlayerId = "player-1";
    public string LocalPlayerName = "Player 1";

    // The local player's matches, less those they removed.
    public List<UM_TBM_Match> Matches
    {
        get { return _matches.FindAll(m => m.LocalParticipant != null && !m.RemovedBy.Contains(LocalPlayerId)); }
    }

    // A new match, the local player's turn; without opponents it waits for one to join.
    public UM_TBM_Match CreateMatch(params UM_TBM_Participant[] opponents)
    {
        UM_TBM_Match match = new UM_TBM_Match("match-" + (_matches.Count + 1));
        UM_TBM_Participant local = new UM_TBM_Participant(LocalPlayerId, LocalPlayerName);
        match.Participants.Add(local);
        match.Participants.AddRange(opponents);
        match.CurrentParticipant = local;
        match.Status = opponents.Length > 0 ? UM_TBM_MatchStatus.Active : UM_TBM_MatchStatus.Matching;
        _matches.Add(match);
        return match;
    }

    // Matchmaking: joins another player's match that waits for an opponent (its first turn taken), else makes one that waits.
    public UM_TBM_Match FindMatch()
    {
        UM_TBM_Match match = _matches.Find(m => m.Status == UM_TBM_MatchStatus.Matching && m.CurrentParticipant == null && m.LocalParticipant == null);
        if (match == null)
        {
            return CreateMatch();
        }
        JoinMatch(match, LocalPlayerId, LocalPlayerName);
        return match;
    }

    // The host starts the service afresh: no matches.
    public void Clear()
    {
        _matches.Clear();
    }

    // An opponent joins a waiting match, and plays next if nobody has the turn.
    public void JoinMatch(UM_TBM_Match match, string playerId, string displayName)
    {
        UM_TBM_Participant participant = new UM_TBM_Participant(playerId, displayName);
        match.Participants.Add(participant);
        match.Status = UM_TBM_MatchStatus.Active;
        if (match.CurrentParticipant == null)
        {
            match.CurrentParticipant = participant;
        }
    }
}
