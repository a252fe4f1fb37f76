using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The persistent UI singleton: the canvas, scene loads and fades, the yes/no popup, the tutorial panels and button sounds.
public class GameUI : MonoBehaviour
{
    public const string ButtonSound = "UI_Button";

    public static GameUI Instance;
    public static bool IsIPhoneX; // the notch layout; set at start-up on that device

    public float FadeDuration = 0.5f;
    public Canvas Canvas;
    public TutorialUI TutorialUI;
    public TutorialUI SecondaryTutorialUI; // the cancel-shot hint
    public MapSelectorView MapSelectorUI;
    public GameObject PopupUI;
    public Text PopupText;
    public Button PopupYesButton;
    public Text PopupYesText;
    public Button PopupNoButton;
    public Text PopupNoText;

    public bool IsFading { get; private set; }
    public bool ShowingTouches { get; private set; }

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static void PlayButtonSound()
    {
        MasterAudio.PlaySoundAndForget(ButtonSound);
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

    // Fades to black and back: atMidpoint runs when the screen is black, in real time (the game may be paused).
    public void FadeUpAndDown(Action atMidpoint, float delay, float duration)
    {
        StartCoroutine(FadeMidpoint(atMidpoint, delay + duration));
    }

    IEnumerator FadeMidpoint(Action atMidpoint, float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        atMidpoint();
    }

    // The yes/no popup. The labels may be keys or texts already localized; Yes closes it and runs onYes, No closes it.
    public void ShowPopupUI(string message, string yesLabel, string noLabel, Action onYes = null)
    {
        PopupText.text = message;
        PopupYesText.text = Localization.Get(yesLabel);
        PopupNoText.text = Localization.Get(noLabel);
        PopupYesButton.onClick.RemoveAllListeners();
        PopupYesButton.onClick.AddListener(() =>
        {
            PopupUI.SetActive(false);
            if (onYes != null)
            {
                onYes();
            }
        });
        PopupNoButton.onClick.RemoveAllListeners();
        PopupNoButton.onClick.AddListener(() => PopupUI.SetActive(false));
        PopupUI.SetActive(true);
    }

    // The on-screen touch indicators, for recording the screen.
    public void EnableTouchIndicators()
    {
        ShowingTouches = true;
    }

    public void DisableTouchIndicators()
    {
        ShowingTouches = false;
    }
}
