// The game's online play over the turn-based service.
public static class Multiplayer
{
    public static MatchData CurrentMatch;
}
