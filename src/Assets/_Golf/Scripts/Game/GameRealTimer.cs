using UnityEngine;

// A countdown in real time: it runs while the game is paused and while Time.timeScale is 0.
public class GameRealTimer : GameTimer
{
    public GameRealTimer(float seconds) : base(seconds)
    {
    }

    protected override float Now()
    {
        return Time.realtimeSinceStartup;
    }

    protected override bool Running()
    {
        return true;
    }
}
