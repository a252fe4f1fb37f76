/*
 * Tests a turn-based match against the multiplayer manager singleton. A match is created with one
 * or two participants, and MatchData.Load turns it into a record. PlayTurn plays and ends the
 * local player's turn, and the test then loads the same match again, often after signing in as
 * Bob, to read back what was stored. Load takes the record's Version from the scene's GameData, so
 * tests that check it call BuildScene first. The constructor resets the manager, the sign-in, the
 * hole index and Multiplayer's callbacks, because all of them are static.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Online matches on the turn-based service stand-in: Ann (player-1) against Bob (player-2), or Ann waiting for an opponent.
public class MatchDataTests : GameTest
{
    /// <summary>
    /// The manager is a static instance, so it carries matches from one test to the next unless the
    /// constructor clears it.
    /// </summary>
    readonly UM_TurnBasedMultiplayerManager _service = UM_TurnBasedMultiplayerManager.Instance;

    public MatchDataTests()
    {
        // Clear drops the matches that earlier tests left on the shared manager.
        _service.Clear();
        SignIn("player-1", "Ann");
        GameScene.HoleIndex = 0;
        // Multiplayer's callbacks are static, so handlers that a test assigns would otherwise stay
        // attached in the tests that follow.
        Multiplayer.OnMatchFound = null;
        Multiplayer.OnMatchDataBeginUpdating = null;
        Multiplayer.OnMatchDataLoaded = null;
    }

    /// <summary>
    /// Only the local identity changes here and the manager keeps its matches, so the same match
    /// can then be loaded from the other participant's side.
    /// </summary>
    void SignIn(string id, string name)
    {
        _service.LocalPlayerId = id;
        _service.LocalPlayerName = name;
    }

    UM_TBM_Match PairMatch()
    {
        // With Ann signed in, the new match puts her at index 0 and Bob at index 1. CreateMatch
        // without a participant gives a one-player match that waits for an opponent.
        return _service.CreateMatch(new UM_TBM_Participant("player-2", "Bob"));
    }

    // The menu scene as the game's scene file holds it: the GameScene with its GameData (one course) and the GameUI.
    static void BuildScene()
    {
        // The first hole's Scene is the name that PlayMatch later requests when it loads the first
        // hole. The second hole is left at its defaults.
        HoleData first = ScriptableObject.CreateInstance<HoleData>();
        first.Scene = "Links_1";
        CourseData course = ScriptableObject.CreateInstance<CourseData>();
        course.Holes = new[] { first, ScriptableObject.CreateInstance<HoleData>() };
        GameData data = ScriptableObject.CreateInstance<GameData>();
        // MatchData.Load reports this build number as the record's Version.
        data.BuildNumber = "2.1";
        data.Courses = new[] { course };
        GameObject scene = new GameObject("GameScene");
        // The object stays inactive until GameData is assigned, so the component's Awake, which
        // Unity runs on activation, already sees the data.
        scene.SetActive(false);
        scene.AddComponent<GameScene>().GameData = data;
        scene.SetActive(true);
        // GameUI.Instance is needed for the fade that PlayMatch starts.
        new GameObject("GameUI", typeof(GameUI));
    }

    // The local player's turn as the game plays it: the match on course 0, one shot, the holes' scores, end of turn.
    static MatchData PlayTurn(UM_TBM_Match match, params int[] scores)
    {
        MatchData data = MatchData.Load(match);
        data.Course = 0;
        // PlayMatch sets up GameScene's players from the record, so CurrentPlayerIdx then indexes
        // the local player, whose scores the next lines write.
        Multiplayer.PlayMatch(data);
        // The first argument is stored as the shot's BallPos, which the round-trip test checks
        // against (1, 0, 2).
        data.AddShot(new Vector3(1f, 0f, 2f), new Vector3(5f, 4f, 0f), 0.8f, false, false, 1);
        // Scores fill holes from index 0, so nine values cover holes 0 to 8.
        scores.CopyTo(GameScene.Players[GameScene.CurrentPlayerIdx].ChampionshipScores, 0);
        // EndTurn writes the record into the match's bytes and passes the turn, which the later
        // Load calls read back.
        data.EndTurn();
        return data;
    }

    [Fact]
    public void LoadWithoutDataMakesANewRecord()
    {
        BuildScene();
        MatchData pair = MatchData.Load(PairMatch());
        MatchData waiting = MatchData.Load(_service.CreateMatch());

        // A fresh two-player record reads: version 2.1, two players, local index 0, opponent index
        // 1, not waiting, the local player's turn, and no data yet.
        Assert.Equal(new object[] { "2.1", 2, 0, 1, false, true, false },
            new object[] { pair.Version, pair.NumPlayers, pair.LocalPlayerIdx, pair.OpponentPlayerIdx, pair.WaitForOpponent, pair.IsLocalPlayerTurn, pair.HasData() });
        // Each record slot refers to the GameScene player at the same index rather than to a copy.
        Assert.Same(GameScene.Players[1], pair.PlayerData[1].Player);
        Assert.Equal(1, waiting.NumPlayers);
        Assert.True(waiting.WaitForOpponent);
    }

    [Fact]
    public void LoadGivesBackTheRecordItsBytesHold()
    {
        BuildScene();
        // Four matches cover four cases: a two-player match, a waiting match, a match with
        // unreadable bytes, and a match whose bytes hold another serialized type.
        UM_TBM_Match pairMatch = PairMatch(), waitingMatch = _service.CreateMatch(), broken = _service.CreateMatch();
        PlayTurn(pairMatch, 4);
        PlayTurn(waitingMatch, 5);
        broken.TakeTrun(new byte[] { 1, 2, 3 });
        UM_TBM_Match other = _service.CreateMatch();
        MemoryStream bytes = new MemoryStream();
        // The bytes deserialize without error but give a List<int>, so Load must reject them by
        // their type.
        new BinaryFormatter().Serialize(bytes, new List<int> { 4 }); // a record of another type
        other.TakeTrun(bytes.ToArray());

        MatchData waiting = MatchData.Load(waitingMatch);
        // After one ended turn, the one-player record already has NextHoleToPlay at 2. The
        // two-player record that Bob loads below still has it at 1.
        Assert.Equal(new object[] { true, 1, 2 }, new object[] { waiting.WaitForOpponent, waiting.HoleInPlay, waiting.NextHoleToPlay });
        // Load gives null both for bytes it cannot deserialize and for bytes of the wrong type.
        Assert.Null(MatchData.Load(broken));
        Assert.Null(MatchData.Load(other));
        SignIn("player-2", "Bob");
        MatchData pair = MatchData.Load(pairMatch);
        // Seen by Bob, his index is 1, it is his turn, and Ann's first turn kept its score of 4 on
        // course 0.
        Assert.Equal(new object[] { "2.1", 0, 4, 1, 0, true, 1, 1 }, new object[] { pair.Version, pair.Course, pair.PlayerData[0].Turns[0].Score,
            pair.LocalPlayerIdx, pair.OpponentPlayerIdx, pair.IsLocalPlayerTurn, pair.HoleInPlay, pair.NextHoleToPlay });
        // BallPos is stored in a serializable form, and ToVector3 gives back the original
        // position.
        Assert.Equal(new Vector3(1f, 0f, 2f), pair.PlayerData[0].Turns[0].Shots[0].BallPos.ToVector3());
    }

    [Fact]
    public void ShotIntoThePondIsRecordedInTheTurn()
    {
        // HoleScene.Load supplies the ball and the hole, and no BuildScene is needed because
        // Version is not checked here.
        HoleScene hole = HoleScene.Load();
        MatchData data = MatchData.Load(PairMatch());
        data.Course = 0;
        // With InOnlineGame set, the launch below adds its shot to the current match's first turn,
        // as the assertions check.
        GameScene.InOnlineGame = true;
        Multiplayer.PlayMatch(data);

        hole.Ball.Launch(new Vector3(5f, 4f, 0f), 0.8f, false, true, false);
        // One frame is stepped first so the launch takes effect before RunUntil starts checking
        // CanAim on a ball that is still at rest.
        Engine.Step(Project.FrameTime);
        Project.RunUntil(() => hole.Ball.CanAim(), 20f);

        MatchData.ShotData shot = data.PlayerData[0].Turns[0].Shots[0];
        Assert.Same(GolfBall.LastShot, shot);
        // The shot is risky and not a putt, it was struck from a fairway block, and its recorded
        // Event counts as hitting water.
        Assert.Equal(new object[] { true, false, HoleScene.Fairway, true }, new object[] { shot.IsRisky(), shot.IsPutting(), shot.TileIndex, shot.HitWater(shot.Event) });
        Assert.Equal(0.8f, shot.ActualStrength(), 4);
        // BallPos is where the ball was struck, which matches the tee to one decimal place.
        Assert.Equal(hole.TeePosition.x, shot.BallPos.x, 1);
        Assert.NotEmpty(shot.TimeData);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Ann scores 4 on each of nine holes, for a total of 36. Bob scores 4 on eight holes (32) and
    /// bobsTotal minus 32 on the last. For example, 35 means 3 on the last hole, so Bob's lower
    /// total wins, and 36 is a tie.
    /// </summary>
    [Theory]
    [InlineData(35, UM_TBM_Outcome.Won, UM_TBM_Outcome.Lost)]
    [InlineData(37, UM_TBM_Outcome.Lost, UM_TBM_Outcome.Won)]
    [InlineData(36, UM_TBM_Outcome.Tied, UM_TBM_Outcome.Tied)]
    public void LastTurnEndsTheMatchOnTheTotals(int bobsTotal, UM_TBM_Outcome bob, UM_TBM_Outcome ann)
    {
        BuildScene();
        UM_TBM_Match match = PairMatch();
        // Ending Ann's turn with all nine holes scored passes the turn to Bob.
        PlayTurn(match, 4, 4, 4, 4, 4, 4, 4, 4, 4);
        Assert.Equal("player-2", match.CurrentParticipant.Playerid);

        SignIn("player-2", "Bob");
        // Bob's ninth hole is the last turn, and ending it closes the match and sets both
        // outcomes.
        PlayTurn(match, 4, 4, 4, 4, 4, 4, 4, 4, bobsTotal - 32);

        Assert.Equal(UM_TBM_MatchStatus.Ended, match.Status);
        Assert.Equal(new[] { ann, bob }, new[] { match.Participants[0].Outcome, match.Participants[1].Outcome });
    }

    [Fact]
    public void TurnInAWaitingMatchKeepsItsShotsForTheOpponent()
    {
        BuildScene();
        UM_TBM_Match match = _service.CreateMatch();
        PlayTurn(match, 5);

        // A turn in a waiting match leaves it in Matching status with nobody's turn until an
        // opponent joins.
        Assert.Equal(UM_TBM_MatchStatus.Matching, match.Status);
        Assert.Null(match.CurrentParticipant);
        Assert.Single(MatchData.Load(match).PlayerData[0].Turns[0].Shots);
    }

    [Fact]
    public void PlayMatchSetsUpTheGameAndLoadsTheFirstHole()
    {
        BuildScene();
        UM_TBM_Match match = PairMatch();
        PlayTurn(match, 4);
        SignIn("player-2", "Bob");

        // Loaded from Bob's side after Ann's turn, PlayMatch starts a fade before it loads the
        // first hole.
        Multiplayer.PlayMatch(MatchData.Load(match), true);

        Assert.True(GameUI.Instance.IsFading);
        Assert.True(GameScene.InOnlineGame && !GameScene.InPassAndPlay && GameScene.Instance.InChampionshipMode);
        // Expected values: two players, with Bob current at index 1. Ann keeps her name, total 4
        // and one hole played from the record. The local player is shown as "You", while
        // ActualPlayerName keeps "Bob", and his total is 0.
        Assert.Equal(new object[] { 2, 1, "Ann", "Ann", 4, 1, "You", "Bob", 0 }, new object[] { GameScene.NumPlayers, GameScene.CurrentPlayerIdx,
            GameScene.Players[0].PlayerName, GameScene.Players[0].ActualPlayerName, GameScene.Players[0].TotalScore, GameScene.Players[0].NumHolesPlayed,
            GameScene.Players[1].PlayerName, GameScene.Players[1].ActualPlayerName, GameScene.Players[1].TotalScore });
        // The hole scene is requested only after the fade ends, which happens within two seconds.
        Assert.True(Project.RunUntil(() => !GameUI.Instance.IsFading, 2f));
        Assert.Equal("Links_1", SceneManager.RequestedScene);
    }

    [Fact]
    public void MatchmakingPairsAWaitingPlayerWithTheNextOne()
    {
        BuildScene();
        List<string> events = new List<string>();
        MatchData found = null;
        Multiplayer.OnMatchFound = m => found = m;
        Multiplayer.OnMatchDataBeginUpdating = () => events.Add("begin");
        // The loaded event records how many matches exist at the moment it fires.
        Multiplayer.OnMatchDataLoaded = () => events.Add("loaded " + Multiplayer.Matches.Count);

        // With no waiting match on the manager, StartMatch creates one for Ann and hands its
        // record to OnMatchFound.
        Multiplayer.StartMatch();
        Assert.True(found.WaitForOpponent && !found.HasData() && found.IsLocalPlayerTurn);
        found.Course = 0;
        Multiplayer.PlayMatch(found);
        Assert.Same(found, Multiplayer.CurrentMatch);
        GameScene.Players[0].ChampionshipScores[0] = 3;
        found.EndTurn();

        SignIn("player-2", "Bob");
        // Bob's StartMatch reassigns found through the callback, so Ann's match object is kept
        // here for comparison.
        UM_TBM_Match waiting = found.Match;
        // Bob joins Ann's waiting match instead of creating one, and he receives it with her data
        // and the turn.
        Multiplayer.StartMatch();
        Assert.Same(waiting, found.Match);
        Assert.True(found.HasData() && found.IsLocalPlayerTurn && !found.WaitForOpponent);
        // LoadMatches raises begin and then loaded, and at that point only the joined match is
        // listed.
        Multiplayer.LoadMatches();
        Assert.Equal(new[] { "begin", "loaded 1" }, events);
        Assert.Equal(new object[] { waiting, 1, 3 }, new object[] { Multiplayer.Matches[0].Match, Multiplayer.Matches[0].LocalPlayerIdx, Multiplayer.Matches[0].PlayerData[0].Turns[0].Score });
    }
}
