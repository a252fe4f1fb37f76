// Stand-in for Ultimate Mobile's UM_TBM_Participant (Stan's Assets plugin): a player in a turn-based match.
public class UM_TBM_Participant
{
    public UM_TBM_Participant(string playerId, string displayName)
    {
        Playerid = playerId;
        DisplayName = displayName;
    }

    public string Playerid { get; private set; }
    public string DisplayName { get; private set; }
    public UM_TBM_Outcome Outcome { get; internal set; }
}
