using UnityEngine;
using UnityEngine.UI;

// A scorecard row: the player's name, each hole's par and the player's score on it, and (when shown) the total.
public class ParBoard : MonoBehaviour
{
    public Text PlayerNameText;
    public Text[] ParTexts = new Text[GameScene.HOLES_PER_MATCH];
    public Text[] ScoreTexts = new Text[GameScene.HOLES_PER_MATCH];
    public Text TotalText;
    public Image Background;
    public GameObject Highlight;
    public bool ShowTotalScores;

    public void HighlightPlayer(bool highlight)
    {
        Highlight.SetActive(highlight);
    }

    public void SetColorHighlight(Color color)
    {
        Background.color = color;
    }

    public void UpdateForPlayer(PlayerInfo player)
    {
        UpdateForPlayerCourse(player, GameScene.CurrentCourse);
    }

    // Secret holes have no cell; a hole not played yet shows "-".
    public void UpdateForPlayerCourse(PlayerInfo player, CourseData course)
    {
        PlayerNameText.text = player.PlayerName;
        int cell = 0;
        for (int i = 0; i < course.Holes.Length && cell < ParTexts.Length; i++)
        {
            if (!course.Holes[i].IsSecret)
            {
                int score = player.ChampionshipScores[i];
                ParTexts[cell].text = course.Holes[i].Par.ToString();
                ScoreTexts[cell].text = score > 0 ? score.ToString() : "-";
                cell++;
            }
        }
        for (; cell < ParTexts.Length; cell++)
        {
            ParTexts[cell].text = ScoreTexts[cell].text = string.Empty; // past the course's holes
        }
        TotalText.text = player.TotalScore.ToString();
        TotalText.gameObject.SetActive(ShowTotalScores);
    }
}
