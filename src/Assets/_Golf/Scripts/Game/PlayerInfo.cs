// One seat of a game: the player's names, scores and course time.
public class PlayerInfo
{
    public string PlayerName;
    public string ActualPlayerName;
    public int TotalScore;
    public int NumHolesPlayed;
    public float TotalCourseTime; // seconds, for timed mode
    public int[] ChampionshipScores = new int[GameScene.HOLES_PER_MATCH];

    private readonly string _seatName;

    // seatName: what pass-and-play calls the seat ("Player 2"); an online match names its players after Reset.
    public PlayerInfo(string seatName = null)
    {
        _seatName = PlayerName = ActualPlayerName = seatName;
    }

    // Clears the per-game state; the seat gets its own name back.
    public void Reset()
    {
        PlayerName = ActualPlayerName = _seatName;
        TotalScore = 0;
        NumHolesPlayed = 0;
        TotalCourseTime = 0f;
        ChampionshipScores = new int[GameScene.HOLES_PER_MATCH];
    }
}
