/*
 * Emits single particles at random points above the terrain's bounds, moving along this object's
 * forward direction, and draws that direction as an arrow in the Scene view.
 */
using UnityEngine;

public class TerrainFXSpawner : MonoBehaviour
{
    public ParticleSystem Particles;
    public float MinHeight;
    public float MaxHeight = 3f;
    public float ParticleEmitFrequency = 3f;
    public float ParticleHeightMin = 5f;
    public float ParticleHeightMax = 9f;
    public float Strength = 7f;

    [System.NonSerialized]
    private Vector3 _force;
    private float _nextEmitTime;
    private Terrain _terrain;

    void Awake()
    {
        _force = transform.forward * Strength;
        // Update reads the first Terrain found here to get its spawn area.
        _terrain = GameObject.FindObjectOfType<Terrain>();
    }

    void Update()
    {
        //  Spawn a particle over the terrain at the emit frequency.
        if (Time.time > _nextEmitTime)
        {
            ParticleSystem.EmitParams particleParams = new ParticleSystem.EmitParams();
            Rect bounds = _terrain.GetBounds();
            // The rect's y range is used as world z, so positions spread across the ground plane
            // at a random height.
            particleParams.position = new Vector3(Random.Range(bounds.min.x, bounds.max.x), Random.Range(ParticleHeightMin, ParticleHeightMax), Random.Range(bounds.min.y, bounds.max.y));
            // Moves the spawn point back along forward by Strength, e.g. 7 units behind for
            // Strength 7.
            particleParams.position -= (transform.forward * Strength);
            particleParams.velocity = transform.forward * Particles.main.startSpeed.constant * Strength;
            Particles.Emit(particleParams, 1);
            // Emits at most one particle per frame; a frequency of 3 spaces emissions about 0.333
            // s apart.
            _nextEmitTime = Time.time + (1f / ParticleEmitFrequency);
        }
    }

    void OnDrawGizmos()
    {
        DebugExtension.DrawArrow(transform.position, transform.forward * Strength, Color.red);
    }
}
