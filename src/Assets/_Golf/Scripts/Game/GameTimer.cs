using UnityEngine;

// A countdown in game time: it stops while the game is paused or time is frozen.
public class GameTimer
{
    private float _duration;
    private float _elapsed;
    private float _last;

    public GameTimer(float seconds)
    {
        Start(seconds);
    }

    public void Start(float seconds)
    {
        _duration = seconds;
        _elapsed = 0f;
        _last = Now();
    }

    protected virtual float Now()
    {
        return Time.time;
    }

    protected virtual bool Running()
    {
        return !TimeHelper.Paused;
    }

    // Time passed is counted when read (callers read it each frame).
    float Elapsed()
    {
        float now = Now();
        if (Running())
        {
            _elapsed += now - _last;
        }
        _last = now;
        return _elapsed;
    }

    public bool Expired
    {
        get { return Elapsed() >= _duration; }
    }

    public float ElapsedFraction
    {
        get { return Mathf.Clamp01(Elapsed() / _duration); }
    }
}
