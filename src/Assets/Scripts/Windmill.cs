/*
 * Turns SpinTarget through alternating idle and spinning phases of random length, easing its speed
 * toward a random target while spinning and back to zero while idle. Update advances the phase
 * timer, flips the phase when it runs out and draws the next phase's length, then applies the
 * rotation and picks sounds from the current speed. Above MinSpeedForLoopSound a looping sound
 * plays; below it, turned degrees add up to one-shot creaks.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using Random = UnityEngine.Random;

public class Windmill : MonoBehaviour
{
    public Vector3 SpinAxis =
        new Vector3(1, 0, 0);

    public float MinSpinAngleSpeed = 50;
    public float MaxSpinAngleSpeed = 100;
    public float MinDelay = 5;
    public float MaxDelay = 20;
    public float MinSpinDuration = 3;
    public float MaxSpinDuration = 10;
    public float AccelRate = 50;
    public float DecelRate = 30;
    public float DegreesTurnedForCreak = 180;
    public float MinSpeedForLoopSound = 90;

    private bool _isSpinning;
    private float _timeInSpinPhase;
    private float _spinPhaseDuration;

    private float _spinSpeed;
    public Transform SpinTarget;
    private float _spinSpeedTarget;

    [SoundGroup]
    public string CreakSound;

    [SoundGroup]
    public string SpinLoopSound;


    private float _degreesSinceLastSound;
    private SoundGroupVariation _loopSound;

    private void OnEnable()
    {
        CalculateSpinPhaseDuration();
    }

    private void OnDestroy()
    {
        if (_loopSound != null && _loopSound.IsPlaying)
        {
            _loopSound.Stop();
            _loopSound = null;
        }
    }

    private void CalculateSpinPhaseDuration()
    {
        // Reads _isSpinning, so it must run after the flag flips to size the phase just entered;
        // OnEnable runs it while the flag is still false, so a first enable starts with an idle
        // delay.
        _spinPhaseDuration = _isSpinning ? Random.Range(MinSpinDuration, MaxSpinDuration) : Random.Range(MinDelay, MaxDelay);
    }

    private void Update()
    {
        _timeInSpinPhase += Time.deltaTime;
        if (_timeInSpinPhase > _spinPhaseDuration)
        {
            _isSpinning = !_isSpinning;
            _timeInSpinPhase = 0;
            CalculateSpinPhaseDuration();
            if (_isSpinning)
            {
                _spinSpeedTarget = Random.Range(MinSpinAngleSpeed, MaxSpinAngleSpeed);
            }
        }

        if (_isSpinning)
        {
            // MoveTowards caps the change per frame: with AccelRate 50, going from 0 to 100
            // degrees per second takes 2 seconds, and a short phase can end before the target is
            // reached.
            _spinSpeed = Mathf.MoveTowards(_spinSpeed, _spinSpeedTarget, AccelRate * Time.deltaTime);
        }
        else
        {
            _spinSpeed = Mathf.MoveTowards(_spinSpeed, 0, DecelRate * Time.deltaTime);
        }

        SpinTarget.localRotation *= Quaternion.Euler(SpinAxis * _spinSpeed * Time.deltaTime);
        _degreesSinceLastSound += _spinSpeed * Time.deltaTime;

        if (_spinSpeed > MinSpeedForLoopSound)
        {
            // Clearing the count while fast means a creak only follows another
            // DegreesTurnedForCreak degrees turned below the threshold.
            _degreesSinceLastSound = 0;
            if (!string.IsNullOrEmpty(SpinLoopSound))
            {
                if (_loopSound == null || !_loopSound.IsPlaying)
                {
                    PlaySoundResult result = MasterAudio.PlaySound3DAtTransform(SpinLoopSound, transform);
                    _loopSound = result.ActingVariation;
                }
            }
        }
        else
        {
            if (_loopSound != null && _loopSound.IsPlaying)
            {
                _loopSound.Stop();
                _loopSound = null;
            }
            // At 60 degrees per second with the default 180, this fires about every 3 seconds.
            if (_degreesSinceLastSound > DegreesTurnedForCreak)
            {
                MasterAudio.PlaySound3DAndForget(CreakSound, transform);
                _degreesSinceLastSound = 0;
            }
        }
    }
}
