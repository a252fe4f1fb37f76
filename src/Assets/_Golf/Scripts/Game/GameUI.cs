using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// The persistent UI singleton: fades out and loads the next scene.
public class GameUI : MonoBehaviour
{
    public static GameUI Instance;

    public float FadeDuration = 0.5f;
    public TutorialUI TutorialUI;
    public TutorialUI SecondaryTutorialUI; // the cancel-shot hint

    public bool IsFading { get; private set; }

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void LoadSceneWithFade(string scene, float delay = 0f)
    {
        StartCoroutine(FadeAndLoad(scene, delay));
    }

    IEnumerator FadeAndLoad(string scene, float delay)
    {
        IsFading = true;
        yield return new WaitForSecondsRealtime(delay + FadeDuration);
        IsFading = false;
        SceneManager.LoadScene(scene);
    }
}
