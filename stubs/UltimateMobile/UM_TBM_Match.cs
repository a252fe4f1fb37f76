// Stand-in for Ultimate Mobile's UM_TBM_Match (Stan's Assets plugin): a turn-based match held in memory by UM_TurnBasedMultiplayerManager.
using System.Collections.Generic;

public class UM_TBM_Match
{
    // Players who removed the match from their list.
    internal readonly List<string> RemovedBy = new List<string>();

    internal UM_TBM_Match(string id)
    {
        Id = id;
    }

    public string Id { get; private set; }
    public UM_TBM_MatchStatus Status { get; internal set; }
    public byte[] Data { get; private set; }
    public List<UM_TBM_Participant> Participants { get; } = new List<UM_TBM_Participant>();
    // Whose turn it is; null while the match waits for an opponent or has ended.
    public UM_TBM_Participant CurrentParticipant { get; internal set; }

    // "Local" is whoever the service has signed in now, so one process can play both sides.
    public UM_TBM_Participant LocalParticipant
    {
        get { return Participants.Find(p => p.Playerid == UM_TurnBasedMultiplayerManager.Instance.LocalPlayerId); }
    }

    public UM_TBM_Participant Competitor
    {
        get
        {
            UM_TBM_Participant local = LocalParticipant;
            return Participants.Find(p => p != local);
        }
    }

    public bool IsLocalPlayerTurn
    {
        get { return CurrentParticipant != null && CurrentParticipant == LocalParticipant; }
    }

    // Without a next participant the turn goes to the one after the current one; a lone player leaves the match waiting for an opponent.
    public void TakeTrun(byte[] matchData, UM_TBM_Participant nextParticipant = null)
    {
        Data = matchData;
        if (nextParticipant == null)
        {
            UM_TBM_Participant next = Participants[(Participants.IndexOf(CurrentParticipant) + 1) % Participants.Count];
            if (next != CurrentParticipant)
            {
                nextParticipant = next;
            }
        }
        CurrentParticipant = nextParticipant;
        if (nextParticipant == null)
        {
            Status = UM_TBM_MatchStatus.Matching;
        }
    }

    public void Win(byte[] matchData)
    {
        Finish(matchData, UM_TBM_Outcome.Won, UM_TBM_Outcome.Lost);
    }

    public void Lose(byte[] matchData)
    {
        Finish(matchData, UM_TBM_Outcome.Lost, UM_TBM_Outcome.Won);
    }

    public void Tie(byte[] matchData)
    {
        Finish(matchData, UM_TBM_Outcome.Tied, UM_TBM_Outcome.Tied);
    }

    public void QuitInTurn(UM_TBM_Participant nextParticipant)
    {
        CurrentParticipant = nextParticipant;
        Leave();
    }

    public void QuitOutOfTurn()
    {
        Leave();
    }

    // Removes the match from the local player's list; the others still see it.
    public void Remove()
    {
        RemovedBy.Add(UM_TurnBasedMultiplayerManager.Instance.LocalPlayerId);
    }

    private void Finish(byte[] matchData, UM_TBM_Outcome local, UM_TBM_Outcome others)
    {
        UM_TBM_Participant localParticipant = LocalParticipant;
        Data = matchData;
        Status = UM_TBM_MatchStatus.Ended;
        CurrentParticipant = null;
        foreach (UM_TBM_Participant p in Participants)
        {
            p.Outcome = p == localParticipant ? local : others;
        }
    }

    // The games are for two players, so the one left cannot go on: the match ends.
    private void Leave()
    {
        LocalParticipant.Outcome = UM_TBM_Outcome.Disconnected;
        Status = UM_TBM_MatchStatus.Ended;
    }
}
