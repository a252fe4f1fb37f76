// Stand-in for Ultimate Mobile's UM_TBM_MatchStatus (Stan's Assets plugin).
public enum UM_TBM_MatchStatus
{
    Unknown,
    Active,
    Matching,
    Ended
}
