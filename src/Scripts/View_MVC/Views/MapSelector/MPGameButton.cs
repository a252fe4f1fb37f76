using System;
using UnityEngine;
using UnityEngine.UI;

// A row of the online match list: the opponent and whose turn it is; a click shows the match's info.
public class MPGameButton : MonoBehaviour
{
    public static Action<MatchData, MPGameButton> OnShowInfo;

    public Button Button;
    public Text NameText;
    public Text StatusText;
    public Color SelectedColor = new Color(1f, 0.9f, 0.4f, 1f);
    public Color NormalColor = Color.white;

    // A match whose record can't be read (null) gets no row.
    public void Init(MatchData match)
    {
        if (match == null)
        {
            gameObject.SetActive(false);
            return;
        }
        NameText.text = match.WaitForOpponent ? "..." : match.PlayerData[match.OpponentPlayerIdx].Participant.DisplayName;
        StatusText.text = Localization.Get(match.Match.Status == UM_TBM_MatchStatus.Ended ? "LOC_MultiplayerMatchEnded"
            : match.IsLocalPlayerTurn ? "LOC_MultiplayerYourTurn" : "LOC_MultiplayerTheirTurn");
        Button.onClick.AddListener(() =>
        {
            if (OnShowInfo != null)
            {
                OnShowInfo(match, this);
            }
        });
    }
}
