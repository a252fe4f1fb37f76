using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this runs before every test body and puts back
    /// every static the tests change.
    /// </summary>
    protected GameTest()
    {
        Project.Setup();
        // This clears saved progress, including what the tutorials have already shown.
        PlayerPrefs.DeleteAll();
        Engine.Errors.Clear();
        // One terrain test sets this false; this puts it back.
        Application.isPlaying = true;
        GameScene.InOnlineGame = false;
        GameScene.WatchingReplay = false;
        GameScene.InPassAndPlay = false;
        GameScene.CurrentPlayerIdx = 0;
        GameScene.NumPlayers = 1;
        GameScene.HoleIndex = 0;
        GameScene._inChampionshipMode = GameScene._inTimedMode = false;
        GameScene.Players.ForEach(p => p.Reset());
        TimeHelper.Paused = false;
        Multiplayer.CurrentMatch = null;
        Multiplayer.MatchIdToAutoPlay = null;
        Project.Data = null; // a new run: the data asset as the project holds it
        // This drops any scene-load hook left by an earlier test.
        UnityEngine.SceneManagement.SceneManager.SceneLoadRequested = null;
    }
}
