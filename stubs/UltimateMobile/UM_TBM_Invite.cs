// Stand-in for Ultimate Mobile's UM_TBM_Invite (Stan's Assets plugin): only held by the game; the in-process service sends no invitations.
public class UM_TBM_Invite
{
}
