using DarkTonic.MasterAudio;
using UnityEngine;

// A tree or prop standing on a terrain block; the ball bounces off or passes through it.
public class TerrainProp : MonoBehaviour
{
    public TerrainBlock Block;
    public GameObject MainMesh;
    public float PassTroughEnergyLossScalar = 1f;
    [SoundGroup] public string BounceSound;
    [SoundGroup] public string ImpactSound;
    public ParticleSystem ImpactFX;

    public void PlayBounce(Vector3 pos, Vector3 velocity)
    {
        Play(BounceSound, pos);
    }

    public void PlayImpact(Vector3 pos, Vector3 velocity)
    {
        Play(ImpactSound, pos);
    }

    private void Play(string sound, Vector3 pos)
    {
        if (!string.IsNullOrEmpty(sound))
        {
            MasterAudio.PlaySoundAndForget(sound);
        }
        if (ImpactFX != null)
        {
            ImpactFX.transform.position = pos;
            ImpactFX.Play();
        }
    }
}
