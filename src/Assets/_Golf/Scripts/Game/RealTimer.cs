// A countdown in unscaled real time: it runs while the game is paused and while Time.timeScale is 0.
public class RealTimer : GameRealTimer
{
    public RealTimer(float seconds) : base(seconds)
    {
    }
}
