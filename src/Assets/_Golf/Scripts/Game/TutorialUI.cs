using System;
using UnityEngine;
using UnityEngine.UI;

// A tutorial panel of the game UI: shows one prompt's text until it is completed.
public class TutorialUI : MonoBehaviour
{
    public Text Text;

    public void ShowTutorial(TutorialData tutorial)
    {
        Text.text = Localization.Get(tutorial.TextKey);
        gameObject.SetActive(true);
    }

    public void CompleteTutorial(Action onFinished)
    {
        gameObject.SetActive(false);
        if (onFinished != null)
        {
            onFinished();
        }
    }
}
