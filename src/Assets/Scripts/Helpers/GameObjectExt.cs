using System.Collections;
using UnityEngine;

// The game's MonoBehaviour base: OnUpdate runs each frame, and game coroutines hold while the game is paused.
// Only Update is used here: subclasses declare their own Start, OnDestroy, OnEnable and OnDisable.
public class GameObjectExt : MonoBehaviour
{
    void Update()
    {
        OnUpdate();
    }

    public virtual void OnUpdate()
    {
    }

    // Returns the running routine, to pass to StopGameCoroutine.
    public IEnumerator StartGameCoroutine(IEnumerator routine)
    {
        IEnumerator game = RunGameCoroutine(routine);
        StartCoroutine(game);
        return game;
    }

    public void StopGameCoroutine(IEnumerator routine)
    {
        if (routine != null)
        {
            StopCoroutine(routine);
        }
    }

    IEnumerator RunGameCoroutine(IEnumerator routine)
    {
        while (true)
        {
            while (TimeHelper.Paused)
            {
                yield return null;
            }
            if (!routine.MoveNext())
            {
                yield break;
            }
            yield return routine.Current;
        }
    }
}
