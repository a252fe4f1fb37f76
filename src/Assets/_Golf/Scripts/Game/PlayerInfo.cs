// One seat of a game: the player's names, scores and course time.
public class PlayerInfo
{
    public string PlayerName;
    public string ActualPlayerName;
    public int TotalScore;
    public int NumHolesPlayed;
    public float TotalCourseTime; // seconds, for timed mode
    public int[] ChampionshipScores = new int[GameScene.HOLES_PER_MATCH];

    // Clears the per-game state; the names stay.
    public void Reset()
    {
        TotalScore = 0;
        NumHolesPlayed = 0;
        TotalCourseTime = 0f;
        ChampionshipScores = new int[GameScene.HOLES_PER_MATCH];
    }
}
