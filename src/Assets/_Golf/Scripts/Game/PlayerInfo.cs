// One seat of a game: the player's names and scores.
public class PlayerInfo
{
    public string PlayerName;
    public string ActualPlayerName;
    public int TotalScore;
    public int NumHolesPlayed;
    public int[] ChampionshipScores = new int[GameScene.HOLES_PER_MATCH];

    // Clears the per-game state; the names stay.
    public void Reset()
    {
        TotalScore = 0;
        NumHolesPlayed = 0;
        ChampionshipScores = new int[GameScene.HOLES_PER_MATCH];
    }
}
