using UnityEngine;

// A moving platform: goes from its start to start + Offset and back once every Period seconds.
public class MovingBlock : MonoBehaviour
{
    public Vector3 Offset;
    public float Period = 4f;

    private Vector3 _startPos;
    private float _phase;

    void Start()
    {
        _startPos = transform.localPosition;
    }

    void Update()
    {
        _phase = (_phase + Time.deltaTime / Period) % 1f;
        transform.localPosition = _startPos + Offset * (1f - Mathf.Abs(2f * _phase - 1f));
    }
}
