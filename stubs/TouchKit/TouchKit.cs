// Stand-in for TouchKit (prime31): a pinch recognizer that follows two touches from Input and raises its events.
// TouchKit updates its recognizers each frame from a hidden object, as the plugin does.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchKit : MonoBehaviour
{
    private static TouchKit _instance;
    private readonly List<TKPinchRecognizer> _recognizers = new List<TKPinchRecognizer>();

    public static void addGestureRecognizer(TKPinchRecognizer recognizer)
    {
        if (_instance == null)
        {
            _instance = new GameObject("TouchKit").AddComponent<TouchKit>();
        }
        _instance._recognizers.Add(recognizer);
    }

    public static void removeGestureRecognizer(TKPinchRecognizer recognizer)
    {
        if (_instance != null)
        {
            _instance._recognizers.Remove(recognizer);
        }
    }

    private void Update()
    {
        foreach (TKPinchRecognizer recognizer in _recognizers.ToArray())
        {
            recognizer.Update();
        }
    }
}

public class TKPinchRecognizer
{
    public event Action<TKPinchRecognizer> gestureRecognizedEvent;
    public event Action<TKPinchRecognizer> gestureCompleteEvent;

    public float InitialDistance { get; private set; }
    public float CurrentDistance { get; private set; }
    private bool _pinching;
    private Vector2 _location;

    public Vector2 touchLocation()
    {
        return _location;
    }

    internal void Update()
    {
        if (Input.touchCount == 2)
        {
            Vector2 a = Input.GetTouch(0).position, b = Input.GetTouch(1).position;
            _location = (a + b) * 0.5f;
            float distance = Vector2.Distance(a, b);
            if (!_pinching)
            {
                _pinching = true;
                InitialDistance = CurrentDistance = distance;
            }
            else if (distance != CurrentDistance)
            {
                CurrentDistance = distance;
                gestureRecognizedEvent?.Invoke(this);
            }
        }
        else if (_pinching)
        {
            _pinching = false;
            gestureCompleteEvent?.Invoke(this);
        }
    }
}
