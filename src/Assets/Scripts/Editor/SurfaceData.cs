/*
 * Plain serialized settings with no behaviour of their own. ToString returns Name, so a list of
 * these shows each entry by its name, or nothing when Name is unset.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

// Physics, FX, sound and shot tuning of one surface kind.
[Serializable]
public class SurfaceData
{
    public string Name;
    public PhysicMaterial Material;
    public ParticleSystem ShootFX;
    public ParticleSystem ImpactFX;

    public bool CanSpawnGrass;
    public ParticleSystem GrassParticles;
    /// <summary>
    /// The float multipliers and the ratio all default to 1, so a fresh entry leaves whatever they
    /// scale unchanged until it is tuned.
    /// </summary>
    public float GrassParticlesProbability = 1f;

    public bool StickToSurface;
    public float RollExtraFriction;
    public float Bounciness;
    public float BounceAngleLoss;
    public int RestPriority;

    /// <summary>
    /// The SoundGroup attribute is MasterAudio's and marks these strings as sound group names.
    /// </summary>
    [SoundGroup] public string ImpactSound;
    [SoundGroup] public string ShootSound;
    [SoundGroup] public string HitBallSoundOverride;
    [SoundGroup] public string HitBallStrongSoundOverride;
    [SoundGroup] public string HitBallWeakSoundOverride;

    public bool AllowsRiskyShot;
    public float StrengthMultiplier = 1f;
    public float InaccuracyMultiplier = 1f;
    public float RiskyShotInaccuracyMultiplier = 1f;
    public float RiskyShotStrengthMultiplier = 1f;
    public float PredictionArcRatio = 1f;
    public float PitchMultiplier = 1f;

    public override string ToString()
    {
        return Name;
    }
}
