// Stand-in for Ultimate Mobile's UM_TBM_Outcome (Stan's Assets plugin): how a participant's match ended.
public enum UM_TBM_Outcome
{
    None,
    Won,
    Lost,
    Tied,
    Disconnected
}
