/*
 * Runs the heads-up display for one golf hole, from the title banner through play and pause to the
 * end-of-hole results. OnEnable resets every panel, builds one pause-menu par board per player,
 * starts the banner and subscribes to static game events; OnDisable removes the same handlers.
 * While the hole is being played, UpdateView adds frame time to the current player's course and
 * hole clocks and sends menu, back and confirm input to pause or to the selected button. When the
 * hole is won, the ShowWinUI coroutine records scores and best results, freezes the time scale,
 * picks a result panel for the current mode and animates stars and unlocks. The flags
 * _winUIActive, _finishedWinUI, _paused, _playedMulligan and _cachedScore are shared between these
 * paths and decide what input, timing and buttons are allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PaperPlaneTools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InGameView : View
{
	/// <summary>
	/// Prompt toggled by WatchVideoUI; OnHoleWon hides it before the results panel appears.
	/// </summary>
	public GameObject WatchvideoUI;
    public Text ParText;
	public Text ScoreText;
	public Text SecondsText, MinutesText;
	public GameObject TotalTimeBlock;
	public Text TitleText;
	public Image TitleTextBG;
	public GameObject WinUIContent;
	public GameObject WinUI;
	public Button RestartButton;
	public Text HoleName;
	public Image VertWinPanel;
	/// <summary>
	/// Local Y positions of the results panel; ShowWinUI moves it from the start value to the end
	/// value over 0.8 seconds.
	/// </summary>
	public float VertWinPanelStartY;
	public float VertWinPanelEndY;
	public Text WinUIHeaderText;
	public Text WinUIHeaderTextPortrait;
	public Text ScoreHeaderText;
	public GameObject NewBestBlock;
	public Text ScoreDiffText;
	public Button FreePlayNextButton;
	public GameObject ChampionshipWinUI;
	public Button ChampionshipNextButton;
	public ParBoard ChampionshipParBoard;
	public Button MulliganButton;
	public GameObject ChampionshipButtonsGroup;
	public GameObject MultiplayerButtonsGroup;
	public Button MPNextButton;
	public GameObject FinishMPGroup;
	public Transform WinMultiplayerScoresHolder;
	public ParBoard WinMultiplayerScorePrefab;
	public Text WinPlayerTurnText;
	/// <summary>
	/// Applied to every multiplayer results board whose total equals the lowest total, so tied
	/// players are all highlighted.
	/// </summary>
	public Color WinnerColor = Color.yellow;
	public GameObject PassDeviceGroup;
	public Text PassDeviceText;
	public GameObject TimedWinUI;
	public Text TimedCurrentTimeText;
	public Text TimedTargetTimeText;
	public GameObject SecretFoundUI;
	public Button SecretNextButton;
	public GameObject CheatUnlockedUI;
	public Button CheatUnlockedNextButton;
	/// <summary>
	/// The incomplete sprite marks a star not earned before this result, the previously-complete
	/// sprite marks one already earned, and the complete sprite replaces each one as it animates
	/// in.
	/// </summary>
	public Sprite IncompleteStarSource;
	public Sprite CompleteStarSource;
	public Sprite PreviouslyCompleteStarSource;
	public GameObject StarsGroup;
	/// <summary>
	/// Indexed up to numStars - 1, and numStars is at most 3, so three entries are needed whenever
	/// StarsGroup is shown.
	/// </summary>
	public Image[] Stars;
	/// <summary>
	/// True while the pause menu is open. Only TogglePause flips it; the title banner and
	/// AnimateSubOptions read it every frame.
	/// </summary>
	bool _paused;
	public RectTransform PauseOptions;
	/// <summary>
	/// Anchored Y of the pause options panel in the closed and open states.
	/// </summary>
	public float PauseOptionsClosedY = 95f;
	public float PauseOptionsOpenY = 21f;
	public Button PauseButton;
	public Image PauseIcon;
	/// <summary>
	/// Last Y written to the pause options panel. TogglePause compares its target with this value
	/// to decide whether a new slide animation must start.
	/// </summary>
	float _currentPauseOptionsY;
	[SoundGroup]
	public string TitleBannerSound = "UI_HoleStart_Screen", SlidingPanelSound = "UI_HoleEnd_Screen";
	[NonSerialized]
	List<ParBoard> _parBoards = new List<ParBoard>();
	/// <summary>
	/// Par of the current hole, cached in OnEnable and compared with ScoreThisRound when choosing
	/// free-play stars.
	/// </summary>
	int _par;
	/// <summary>
	/// Set only when a secret is found; GoToSecretHole loads its scene.
	/// </summary>
	HoleData _secretHole;
	[SoundGroup]
	public string StarSound, NewBestSound, NewCourseSound;
	/// <summary>
	/// Seconds to wait before the first star and between each later star, the new-best badge and
	/// the course-unlocked banner.
	/// </summary>
	public float StarAnimStartDelay = 0.6f, StarAnimDelay = 0.6f;
	[SoundGroup]
	public string BallOOBSound = "UI_BallOOB";
	public CanvasGroup OOBGroup;

	public GameObject CancelShot;

	/// <summary>
	/// Set at the start of ShowWinUI and cleared in ResetHole. While it is true the clocks stop,
	/// pause input is ignored and a second win event is ignored.
	/// </summary>
	bool _winUIActive;
	public GameObject CourseUnlockedGroup;
	public Text CourseUnlockedNameText;
	public Image CourseUnlockedImage;
	public GameObject ChampionshipUnlockedGroup;
	public Text TotalStars;
	public GameObject TotalStarsGroup;
	public Text PlayerTurnText;
	public Text PausedPlayerTurnText;

	/// <summary>
	/// Results-screen boards indexed by player. They are created on the first win and reused on
	/// later wins in the same scene.
	/// </summary>
	List<ParBoard> _winScreenParBoards = new List<ParBoard>();

	protected override void OnEnable()
	{
		base.OnEnable();

		// When several secret controllers are active, the icon and count of the last one in the
		// search order are the ones left on screen.
		SecretsGroup.SetActive(false);
		var secretControllers = FindObjectsOfType<SecretObjectController>();
		for(int i = 0; i < secretControllers.Length; i++)
		{
			if(secretControllers[i].IsActive)
			{
				SecretImage.sprite = secretControllers[i].InGameIcon;
				SecretsFoundText.text = string.Format("{0}/{1}", secretControllers[i].GetNumFound(), secretControllers[i].NumNeededToFind);
			}
		}
		// Subscribed on every enable and removed in OnDisable, so a found secret reaches this view
		// only while it is enabled.
		SecretObjectController.OnSecretObjectFound += OnSecretObjectFound;

		// Win and pause both set the time scale to 0, so it is restored here before the hole
		// starts.
		Time.timeScale = 1.0f;
		TimeHelper.Paused = false;

		HoleData currentHole = GameScene.CurrentHole;

		if(currentHole != null)
		{
			_par = currentHole.Par;

			ParText.text = string.Format(Localization.Get("LOC_Game_Par"), currentHole.Par);

			// Unnamed holes fall back to the course name plus a 1-based index; the third entry in
			// the course array (index 2) shows as 3.
			if(string.IsNullOrEmpty(currentHole.Name))
			{
				TitleText.text = string.Format(Localization.Get("LOC_Game_HoleTitle"), Localization.Get(GameScene.CurrentCourse.Name), GameScene.CurrentCourse.GetIndex(currentHole) + 1);
			}
			else
			{
				TitleText.text = Localization.Get(currentHole.Name);
			}

			if(HoleName != null)
			{
				HoleName.text = TitleText.text;
			}
			// The banner text has already been set above; the coroutine only shows it and fades it
			// out.
			StartCoroutine(UpdateTitleText());
		}

		if(HoleName != null)
		{
			HoleName.gameObject.SetActive(false);
		}

		ScoreText.text = "0";
		
		GameScene.OnScoreChanged += OnScoreChanged;
		GameScene.OnHoleWon += OnHoleWon;
		PlayerCamera.OnShowCancelShotPromptChanged += OnShowCancelShotPromptChanged;
		GolfBall.OnOutOfBounds += OnOutOfBounds;

		ObjectHelper.TransformSetY(PauseOptions, PauseOptionsClosedY);
		_currentPauseOptionsY = PauseOptionsClosedY;
		PauseOptions.gameObject.SetActive(false);
		MPPausedGroup.SetActive(false);

		WinUI.SetActive(false);
		ChampionshipWinUI.SetActive(false);
		WinPlayerTurnText.gameObject.SetActive(false);
		PassDeviceGroup.SetActive(false);
		TimedWinUI.SetActive(false);
		WinUIContent.SetActive(false);
		VertWinPanel.gameObject.SetActive(false);
		MPPausedGroup.SetActive(false);

		// One hidden board per player, parented without keeping world position, so that
		// TogglePause only has to fill and show them.
		for(int i = 0; i < GameScene.NumPlayers; i++)
		{
			var parBoard = Instantiate(WinMultiplayerScorePrefab);
			parBoard.transform.SetParent(ParBoardsHolder, false);
			parBoard.transform.localPosition = Vector3.zero;
			parBoard.transform.localScale = Vector3.one;
			parBoard.gameObject.SetActive(false);
			_parBoards.Add(parBoard);
		}

		if(!GameScene.WatchingReplay)
		{
			ReplayControls.SetActive(false);
		}

		if(GameScene.InMultiplayerGame)
		{
			UpdatePlayerTurnInfo();
		}
		else
		{
			PlayerTurnText.gameObject.SetActive(false);
		}
		
		// Restarting a single hole is not offered in championship or timed runs, which score the
		// whole course.
		if(GameScene.Instance.InChampionshipMode || GameScene.Instance.InTimedMode)
		{
			RestartButton.gameObject.SetActive(false);
		}
        MulliganButton.gameObject.SetActive(false);
		// The time block exists only in timed mode; calling UpdateTime once shows the carried-over
		// course time before the first frame.
		TotalTimeBlock.gameObject.SetActive(GameScene.Instance.InTimedMode);
		if(GameScene.Instance.InTimedMode)
		{
			UpdateTime();
		}
		
		OOBGroup.gameObject.SetActive(false);
		CancelShot.SetActive(false);

		GA.StartHole();

	}

	/// <summary>
	/// Removes every handler added in OnEnable so the static events stop calling this view once it
	/// is disabled.
	/// </summary>
	void OnDisable()
	{
		GameScene.OnScoreChanged -= OnScoreChanged;
		GameScene.OnHoleWon -= OnHoleWon;
		GolfBall.OnOutOfBounds -= OnOutOfBounds;
		PlayerCamera.OnShowCancelShotPromptChanged -= OnShowCancelShotPromptChanged;
		SecretObjectController.OnSecretObjectFound -= OnSecretObjectFound;
	}

	protected override void OnViewResolutionChanged(Vector2 resolution)
	{
		base.OnViewResolutionChanged(resolution);

		// Portrait means the width is smaller than the height. Only the results header has two
		// layouts, so the swap happens only while the results panel is up.
		if(_winUIActive)
		{
			bool portrait = (Screen.width < Screen.height);
			WinUIHeaderTextPortrait.gameObject.SetActive(portrait);
			WinUIHeaderText.gameObject.SetActive(!portrait);
		}
	}
	
    /// <summary>
    /// Callback after the video finishes: removes one stroke but never goes below zero (3 becomes
    /// 2, 0 stays 0), then raises OnScoreChanged so the score label and mulligan rule refresh.
    /// </summary>
    private void WatchVideoSuc()
    {
		if (GameScene._currentScore > 0)
			GameScene._currentScore--;
		
		if (GameScene.OnScoreChanged != null)
			GameScene.OnScoreChanged(GameScene._currentScore);
    }

    public void WatchVideo()
    {
		print ("WATCH VIDEO");
        // The stroke is removed only if the SDK invokes WatchVideoSuc.
        CytarenSdk.PlayVideo(WatchVideoSuc);
    }

	/// <summary>
	/// The video prompt is shown only while the results content is hidden.
	/// </summary>
	public void WatchVideoUI()
	{
		if (WinUIContent.activeSelf)
			WatchvideoUI.SetActive(false);
		else
			WatchvideoUI.SetActive(true);
	}

	protected override void UpdateView()
    {
        base.UpdateView();
        
		// The clocks run only after the intro camera has finished or the replay was skipped. They
		// also need a non-zero time scale, which pause and the win freeze both set to 0, and no
		// results panel on screen.
		if(PlayerCamera.IntroCameraFinished || _skipReplay)
		{
			if(Time.timeScale > 0.0f && _winUIActive == false)
			{
				// Time is added both to the current player's running course total and to the
				// per-hole clock.
				GameScene.Players[GameScene.CurrentPlayerIdx].TotalCourseTime += Time.deltaTime;
				GameScene.CurrentHoleTime += Time.deltaTime;
				if(GameScene.Instance.InTimedMode || _isTiming)
				{
					UpdateTime();
				}
			}
		}

		// Pause is blocked while results are shown, because the results panel hides the pause
		// button and options.
		if(_winUIActive == false && (InputHelper.PressedMenuButton() || InputHelper.PressedBackButton()))
		{
			OnTogglePause();
		}

		if(InputHelper.PressedConfirmButton())
		{
			PressCurrentButton();
		}
	}

	/// <summary>
	/// Splits the current player's course time into minutes and seconds. For 125.7 s: minutes =
	/// floor(2.095) = 2, seconds = 125 - 120 = 5, shown as "2:" and "05".
	/// </summary>
	void UpdateTime()
	{
		float time = GameScene.Players[GameScene.CurrentPlayerIdx].TotalCourseTime;
		int minutes = Mathf.FloorToInt(time / 60.0f);
		MinutesText.text = string.Format("{0}:", minutes);
		int seconds = Mathf.FloorToInt(time) - (minutes * 60);
		SecondsText.text = string.Format("{0:00}", seconds);
	}

	/// <summary>
	/// Shows the banner for 0.5 s, then over 1 s widens its background from its laid-out width to
	/// the screen resolution width and fades text and background to clear with cubic easing. Both
	/// are hidden on any frame where the game is paused.
	/// </summary>
	IEnumerator UpdateTitleText()
	{
		TitleTextBG.gameObject.SetActive(true);
		TitleText.gameObject.SetActive(true);

		MasterAudio.PlaySoundAndForget(TitleBannerSound);

		var timer = new GameTimer(0.5f);

		while(!timer.Expired)
		{
			yield return null;
			TitleTextBG.gameObject.SetActive(!_paused);
			TitleText.gameObject.SetActive(!_paused);
		}

		// The size fitter would keep resetting the background width, so it is turned off before
		// the width animation.
		var fitter = TitleTextBG.GetComponent<ContentSizeFitter>();
		if(fitter != null)
		{
			fitter.enabled = false;
		}
		// Moves the text out from under the background whose size is about to change. At the end
		// only the background is deactivated; the text stays active but fully transparent.
		TitleText.transform.SetParent(TitleTextBG.transform.parent);

		float startWidth = TitleTextBG.rectTransform.sizeDelta.x;

		timer = new GameTimer(1.0f);
		while(!timer.Expired)
		{
			yield return null;

			TitleTextBG.gameObject.SetActive(!_paused);
			TitleText.gameObject.SetActive(!_paused);

			float t = timer.ElapsedFraction;

			t = iTween.FloatInterp(0.0f, 1.0f, t, iTween.EaseType.easeInCubic);

			float width = Mathf.Lerp(startWidth, Screen.currentResolution.width, t);
			TitleTextBG.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			TitleText.color = Color.Lerp(Color.white, Color.clear, t);
			TitleTextBG.color = Color.Lerp(Color.black, Color.clear, t);
		}

		TitleTextBG.gameObject.SetActive(false);
	}

	/// <summary>
	/// Caches the score for the mulligan rule. The button shows only in multiplayer, before a
	/// mulligan is used, while no results are up, after at least one stroke, and outside a replay.
	/// </summary>
	void OnScoreChanged(int newScore)
	{
		ScoreText.text = newScore.ToString();
		_cachedScore = newScore;
		
        MulliganButton.gameObject.SetActive(GameScene.InMultiplayerGame && _playedMulligan == false && _winUIActive == false && _cachedScore > 0 && !GameScene.WatchingReplay);
    }

	void OnHoleWon(GolfHole hole, HoleData secretHole)
	{
		// Ignores a repeated win event while the results sequence is already running.
		if(_winUIActive == false)
		{
			WatchvideoUI.SetActive(false);
			StartCoroutine(ShowWinUI(hole, secretHole));
		}
	}

	void OnShowCancelShotPromptChanged(bool show)
	{
		CancelShot.SetActive(show);
	}

	/// <summary>
	/// Runs the end-of-hole sequence: records scores, slides the panel in, freezes time, fills the
	/// panel for the current mode, then animates stars, the new-best badge and at most one course
	/// unlock. A secret hole given by the event or attached to the golf hole takes the secret path.
	/// </summary>
	IEnumerator ShowWinUI(GolfHole hole, HoleData secretHole)
	{
		ReplayControls.SetActive(false);
		bool secretFound = (secretHole != null);

		// For secret holes, check if the golf hole is for a secret.
		// In that case, get the data from the golf hole and mark it as a secret
		if(hole != null && hole.SecretHole != null)
		{
			secretFound = true;
			secretHole = hole.SecretHole;
		}

		// Every score written below goes to the player whose turn just ended.
		PlayerInfo playerInfo = GameScene.Players[GameScene.CurrentPlayerIdx];

		if(GameScene.Instance.InChampionshipMode && !GameScene.WatchingReplay)
		{
			// Championship scores are stored at the hole's position in the course array, so secret
			// holes leave gaps and never receive a score.
			for(int i = 0; i < GameScene.CurrentCourse.Holes.Length; i++)
			{
				if(GameScene.CurrentCourse.Holes[i].IsSecret == false)
				{
					if(GameScene.CurrentCourse.Holes[i] == GameScene.CurrentHole)
					{
						playerInfo.ChampionshipScores[i] = GameScene.CurrentScore;
					}
				}
			}
		}
		
		if(GameScene.InOnlineGame && Multiplayer.CurrentMatch != null && GameScene.WatchingReplay == false)
		{
			// An online turn is ended at once, before any animation, so the match state does not
			// wait on the panel.
			Multiplayer.CurrentMatch.EndTurn();
		}
		_winUIActive = true;
		_finishedWinUI = false;


        MulliganButton.gameObject.SetActive(false);
		FinishMPGroup.SetActive(false);
		CourseUnlockedGroup.SetActive(false);
		VertWinPanel.gameObject.SetActive(true);

		VertWinPanel.rectTransform.localPosition = new Vector3(0, VertWinPanelStartY, 0);
		if(HoleName != null)
		{
			HoleName.gameObject.SetActive(false);
		}
		NewBestBlock.gameObject.SetActive(false);
		bool hasNewBest = false;
		bool beatHoleScore = false;
		// Total star count before this result is applied. It is used later to count the display up
		// and to detect courses whose star threshold was just crossed.
		int totalStars = GameScene.Instance.GameData.GetNumStars() ;
		TotalStars.text = totalStars.ToString();
		int currentStars = 0;
		bool championshipModeWasUnlocked = false;
		ScoreDiffText.gameObject.SetActive(true);
		ScoreHeaderText.gameObject.SetActive(true);


		// The played-hole count and the rating counter go up on every win, secret and multiplayer
		// included, before the rating prompt is offered.
		playerInfo.NumHolesPlayed++;
		RateBox.Instance.IncrementCustomCounter(1);
		RateBox.Instance.Show(Localization.Get("LOC_RateUs_Title"), Localization.Get("LOC_RateUs_Message"), Localization.Get("LOC_RateUs_RateButton"), Localization.Get("LOC_RateUs_PostponeButton"), Localization.Get("LOC_RateUs_RejectButton"));
		
		if(secretFound)
		{
			// A found secret is marked and saved, and no stroke score is recorded for it.
			secretHole.SecretFound = true;
			_secretHole = secretHole;
			PlayerData.Save();
		}
		else if(GameScene.CurrentHole != null && hole.UnlocksAllHolesCheat == false)
		{
			// A best score of 0 means the hole was never finished. In single-player free play the
			// best is replaced on a first finish or a strictly lower score: with a best of 4, a 3
			// replaces it and a 4 does not.
			bool isNewHole = (GameScene.CurrentHole.BestScore == 0);
			if(GameScene.InMultiplayerGame == false)
			{
				// Read before any result is saved, so the free-play branch can tell whether this
				// hole is what unlocked championship.
				championshipModeWasUnlocked = GameScene.CurrentCourse.IsChampionshipUnlocked();
				if(GameScene.Instance.InTimedMode == false && GameScene.Instance.InChampionshipMode == false)
				{
					// Stars held before this result. They show as previously earned, and the
					// animation counts only stars past this number as new.
					currentStars = GameScene.CurrentHole.GetNumStars();
					if(isNewHole)
					{
						GameScene.CurrentHole.BestScore = GameScene.CurrentScore;
						beatHoleScore = true;
					}
					else if(GameScene.CurrentScore < GameScene.CurrentHole.BestScore)
					{
						GameScene.CurrentHole.BestScore = GameScene.CurrentScore;
						beatHoleScore = true;
					}
				}
				else if(GameScene.Instance.InTimedMode)
				{
					currentStars = GameScene.CurrentCourse.GetNumTimedModeStars();
				}
				else if(GameScene.Instance.InChampionshipMode)
				{
					currentStars = GameScene.CurrentCourse.GetNumChampionshipStars();
				}
			}

			GameScene.CurrentHole.ScoreThisRound = GameScene.CurrentScore;
		
			// In a replay, the total is rebuilt from the opponent's recorded turns for non-secret
			// holes up to and including the current index. For holes [A, secret, B] with HoleIndex
			// 2, Turns[0] and Turns[2] are added.
			if(GameScene.WatchingReplay)
			{
				playerInfo.TotalScore = 0;
				for(int i = 0; i < GameScene.CurrentCourse.Holes.Length; i++)
				{
					if(!GameScene.CurrentCourse.Holes[i].IsSecret)
					{
						MatchData data = Multiplayer.CurrentMatch;
						int holeScore = data.PlayerData[data.OpponentPlayerIdx].Turns[i].Score;
						playerInfo.TotalScore += holeScore;
						if(GameScene.HoleIndex == i)
							break;
					}
				}
			}
			else
			{
				playerInfo.TotalScore += GameScene.CurrentScore;
				Debug.Log("added to score "+ playerInfo.TotalScore);
			}
			if(!GameScene.InMultiplayerGame)
			{
				GameScene.Instance.GameData.FinishHole();

				GA.FinishHole(beatHoleScore, isNewHole, GameScene.CurrentHole.GetNumStars() - currentStars);
			}
		}

		// Stays true in free play. Championship and timed runs look for any later non-secret hole;
		// only secret holes after the current one still count as the last hole.
		bool isLastHole = true;

		if(GameScene.Instance.InChampionshipMode || GameScene.Instance.InTimedMode)
		{
			// Go through the holes after the current one to see if there are any playable holes left.
			int currentHoleIndex = GameScene.HoleIndex;
			for(int i = currentHoleIndex + 1; i < GameScene.CurrentCourse.Holes.Length; i++)
			{
				// If there are any playable holes after the current one, this isn't the end of the course.
				if(!GameScene.CurrentCourse.Holes[i].IsSecret)
				{
					isLastHole = false;
					break;
				}
			}
		}

		// Pause for 0.8 s, then slide the panel from the start Y to the end Y over another 0.8 s.
		GameRealTimer timer = new GameRealTimer(0.8f);

		while(!timer.Expired)
		{
			yield return null;
		}

		MasterAudio.PlaySoundAndForget(SlidingPanelSound);
		timer = new GameRealTimer(0.8f);
		while(!timer.Expired)
		{
			yield return null;
			VertWinPanel.rectTransform.localPosition = new Vector3(0.0f, Mathf.Lerp(VertWinPanelStartY, VertWinPanelEndY, timer.ElapsedFraction), 0);
		}
		
		WinUIContent.SetActive(true);

		print ("Game win");
		
		// Freezing time stops ball physics and the clocks. ResetHole, OnNextHole, OnBackToMenu or
		// an unpause restore it.
		Time.timeScale = 0.0f;
		TimeHelper.Paused = true;

		if(HoleName != null)
		{
			HoleName.gameObject.SetActive(false);
		}
		PauseButton.gameObject.SetActive(false);
		PauseOptions.gameObject.SetActive(false);
		SecretsGroup.SetActive(false);
		MPPausedGroup.SetActive(false);
		// When won while paused, the pause-menu boards would stay visible over the results, so
		// they are hidden.
		if(_paused)
		{
			for(int i = 0; i < _parBoards.Count; i++)
			{
				_parBoards[i].gameObject.SetActive(false);
			}
		}

		int numStars = 0;
		if(GameScene.InMultiplayerGame)
		{
			ScoreHeaderText.gameObject.SetActive(false);
			ScoreDiffText.gameObject.SetActive(false);
			PlayerTurnText.gameObject.SetActive(false);
			FinishMPGroup.SetActive(true);

			for(int i = 0; i < GameScene.NumPlayers; i++)
			{
				// Creates a board only for a player index that has none yet; existing boards are
				// refilled with the latest totals.
				ParBoard winParBoard = i >= _winScreenParBoards.Count ? null : _winScreenParBoards[i];
				if(winParBoard == null)
				{
					winParBoard = Instantiate(WinMultiplayerScorePrefab);
					winParBoard.transform.parent = WinMultiplayerScoresHolder;
					winParBoard.transform.localPosition = Vector3.zero;
					winParBoard.transform.localScale = Vector3.one;

					_winScreenParBoards.Add(winParBoard);
				}

				winParBoard.ShowTotalScores = true;
				winParBoard.HighlightPlayer(GameScene.CurrentPlayerIdx == i);
				winParBoard.UpdateForPlayer(GameScene.Players[i]);
			}

			if(isLastHole)
			{
				// The end-of-match report fires on the last hole when online, or after the last
				// pass-and-play player.
				if(GameScene.InOnlineGame || GameScene.CurrentPlayerIdx >= GameScene.NumPlayers - 1)
				{
					GA.FinishMultiplayer();
				}
			}

			// The match is over on the last hole, outside a replay, when the last pass-and-play
			// player has finished or when the online opponent already has a non-zero score for
			// this hole.
			if(isLastHole && !GameScene.WatchingReplay && ((GameScene.InPassAndPlay && GameScene.CurrentPlayerIdx >= GameScene.NumPlayers - 1) || (GameScene.InOnlineGame && GameScene.Players[Multiplayer.CurrentMatch.OpponentPlayerIdx].ChampionshipScores[GameScene.HoleIndex] > 0)))
			{
				PassDeviceGroup.SetActive(false);
				FinishMPGroup.SetActive(true);
				PlayerInfo winningPlayer = null;
				// A strictly lower total resets the tie flag; an equal total sets it. Totals [30,
				// 28, 28] give lowest 28, winner player 1, tied; [28, 28, 25] give 25 with no tie.
				int lowestScore = 9999;
				bool isTied = false;
				for(int i = 0; i < GameScene.NumPlayers; i++)
				{
					Debug.Log("total score for "+i +" = "+ GameScene.Players[i].TotalScore);
					if(GameScene.Players[i].TotalScore < lowestScore)
					{
						lowestScore = GameScene.Players[i].TotalScore;
						winningPlayer = GameScene.Players[i];
						isTied = false;
					}
					else if(GameScene.Players[i].TotalScore == lowestScore)
					{
						isTied = true;
					}
				}

				for(int i = 0; i < GameScene.NumPlayers; i++)
				{
					if(GameScene.Players[i].TotalScore == lowestScore)
					{
						_winScreenParBoards[i].SetColorHighlight(WinnerColor);
					}
				}

				WinPlayerTurnText.gameObject.SetActive(true);
				if(isTied)
				{
					WinPlayerTurnText.text = Localization.Get("LOC_MultiplayerWinTied");
				}
				else
				{
					WinPlayerTurnText.text = string.Format(Localization.Get("LOC_MultiplayerWinningPlayer"), winningPlayer.ActualPlayerName);					
				}
			}
			else
			{
				PassDeviceGroup.SetActive(true);
				// Next player wraps around: with 3 players, index 2 is followed by 0.
				int nextPlayerIdx = GameScene.CurrentPlayerIdx + 1;
				if(nextPlayerIdx >= GameScene.NumPlayers)
				{
					nextPlayerIdx = 0;
				}
				
				if(GameScene.InOnlineGame)
				{
					// Online, nothing needs passing when it is still the local player's turn;
					// otherwise the end-turn message replaces the pass prompt.
					if(Multiplayer.CurrentMatch.IsLocalPlayerTurn)
					{
						PassDeviceGroup.SetActive(false);
					}
					else
					{
						PassDeviceText.text = Localization.Get("LOC_MultiplayerEndTurn");
					}
				}
				else
				{
					string playerName = GameScene.Players[nextPlayerIdx].PlayerName;

					if(InputHelper.IsUsingGamepad)
					{
						PassDeviceText.text = string.Format(Localization.Get("LOC_MultiplayerPassController"), playerName);
					}
					else
					{
						PassDeviceText.text = string.Format(Localization.Get("LOC_MultiplayerPassDevice"), playerName);
					}
				}
			}
		}

		// Normally the player's running total. In a multiplayer replay it is recomputed from
		// ChampionshipScores for non-secret holes up to and including the current one, ignoring
		// indices at or past HOLES_PER_MATCH.
		int currentTotalScore = playerInfo.TotalScore;
		if(GameScene.InMultiplayerGame)
		{
			TotalStarsGroup.SetActive(false);
			MultiplayerButtonsGroup.SetActive(true);
			ChampionshipButtonsGroup.SetActive(false);
			if(InputHelper.IsUsingGamepad)
			{
				MPNextButton.Select();
			}

			if(GameScene.WatchingReplay)
			{
				// Keep track of which holes we're replaying and only
				// calculate the score up until that point
				currentTotalScore = 0;
				int currentHoleIndex = -1;
				for(int i = 0; i < GameScene.CurrentCourse.Holes.Length; i++)
				{
					if(!GameScene.CurrentCourse.Holes[i].IsSecret)
					{
						if(GameScene.CurrentCourse.Holes[i] == GameScene.CurrentHole)
						{
							currentHoleIndex = i;
							if(i < GameScene.HOLES_PER_MATCH)
							{
								currentTotalScore += playerInfo.ChampionshipScores[i];
							}
						}
						else if(currentHoleIndex == -1)
						{
							if(i < GameScene.HOLES_PER_MATCH)
							{
								currentTotalScore += playerInfo.ChampionshipScores[i];
							}
						}
					}
				}
			}
		}
		if(GameScene.Instance.InChampionshipMode)
		{
			ChampionshipWinUI.SetActive(!GameScene.InMultiplayerGame);

			// Pars are summed for non-secret holes up to and including the current one, because
			// the current hole's par is added before index is set. The hole's score is written
			// again at the same position.
			int totalPars = 0;
			int index = -1;
			for(int i = 0; i < GameScene.CurrentCourse.Holes.Length; i++)
			{
				if(GameScene.CurrentCourse.Holes[i].IsSecret == false)
				{
					if(index == -1)
					{
						totalPars += GameScene.CurrentCourse.Holes[i].Par;
					}

					if(GameScene.CurrentCourse.Holes[i] == GameScene.CurrentHole)
					{
						index = i;
						playerInfo.ChampionshipScores[i] = GameScene.CurrentScore;
					}
				}
			}
			
			ChampionshipParBoard.ShowTotalScores = GameScene.InMultiplayerGame;
			ChampionshipParBoard.UpdateForPlayer(playerInfo);

			if(!GameScene.InMultiplayerGame)
			{
				ChampionshipButtonsGroup.SetActive(true);
				if(InputHelper.IsUsingGamepad)
				{
					ChampionshipNextButton.Select();
				}
			}

			// An under-par difference carries its own minus sign: total 25 against par 27 shows
			// "(25)-2" with 3 stars. Level shows "(27)+0" with 2 stars; 30 shows "(30)+3" with 1
			// star.
			if(currentTotalScore < totalPars)
			{
				ScoreDiffText.text = string.Format("({0}){1}", currentTotalScore, currentTotalScore - totalPars);
				ScoreHeaderText.text = Localization.Get((isLastHole == false) ? "LOC_Game_CurrentUnderPar" : "LOC_Game_FinalUnderPar");
				numStars = 3;
			}
			else
			{
				if(currentTotalScore == totalPars)
				{
					ScoreHeaderText.text = Localization.Get((isLastHole == false) ? "LOC_Game_CurrentPar" : "LOC_Game_FinalPar");
					numStars = 2;
				}
				else
				{
					ScoreHeaderText.text = Localization.Get((isLastHole == false) ? "LOC_Game_CurrentOverPar" : "LOC_Game_FinalOverPar");
					numStars = 1;
				}
				ScoreDiffText.text = string.Format("({0})+{1}", currentTotalScore, currentTotalScore - totalPars);
			}
			if(isLastHole && !GameScene.InMultiplayerGame)
			{
				bool hasNewBestScore = false;
				bool isNewBestScore = (GameScene.CurrentCourse.BestScore == 0);
				// The course best is replaced when the total is at or below the stored best, or
				// when the stored best is 0 (never set). Both cases save.
				if(currentTotalScore <= GameScene.CurrentCourse.BestScore)
				{
					hasNewBestScore = true;
					GameScene.CurrentCourse.BestScore = currentTotalScore;
					PlayerData.Save();
				}
				else if(isNewBestScore)
				{
					hasNewBestScore = true;
					GameScene.CurrentCourse.BestScore = currentTotalScore;
					PlayerData.Save();
				}
				hasNewBest = hasNewBestScore;
				GameScene.Instance.GameData.FinishChampMode();
				
				GA.FinishChampionship(hasNewBestScore, isNewBestScore, totalPars, GameScene.CurrentCourse.GetNumChampionshipStars() - currentStars);
				SocialConfig.ReportScore(GameScene.CurrentCourse, currentTotalScore);
				
				if(GameScene.OnCompletedCourse != null)
					GameScene.OnCompletedCourse();

				WinUIHeaderText.text = Localization.Get("LOC_Game_CourseCompleted");
			}
			else
			{
				// Mid-course the stars are hidden and the header shows the 1-based hole number.
				StarsGroup.gameObject.SetActive(false);
				WinUIHeaderText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentCourse.GetIndex(GameScene.CurrentHole) + 1);
			}
		}
		else if(GameScene.Instance.InTimedMode)
		{
			ScoreDiffText.gameObject.SetActive(false);
			ScoreHeaderText.gameObject.SetActive(false);

			TimedWinUI.SetActive(true);
			if(!GameScene.InMultiplayerGame)
			{
				ChampionshipButtonsGroup.SetActive(true);
				if(InputHelper.IsUsingGamepad)
				{
					ChampionshipNextButton.Select();
				}
			}


			CourseData currentCourse = GameScene.CurrentCourse;

			if(isLastHole && !GameScene.InMultiplayerGame)
			{
				bool hasBestTime = false;
				bool isNewBestTime = (currentCourse.BestTime == 0);
				// The comparison uses the unrounded course time while the stored best is in whole
				// seconds, and the new best is saved floored.
				int currentTime = Mathf.FloorToInt(playerInfo.TotalCourseTime);
				if(playerInfo.TotalCourseTime <= currentCourse.BestTime)
				{
					hasBestTime = true;
					currentCourse.BestTime = currentTime;
					PlayerData.Save();
				}
				else if(isNewBestTime)
				{
					hasBestTime = true;
					currentCourse.BestTime = currentTime;
					PlayerData.Save();
				}
				hasNewBest = hasBestTime;
				GameScene.Instance.GameData.FinishTimedMode();
				
				GA.FinishTimedMode(hasBestTime, isNewBestTime, GameScene.CurrentCourse.GetNumTimedModeStars() - currentStars);
				SocialConfig.ReportScore(GameScene.CurrentCourse, currentTotalScore);
				SocialConfig.ReportTime(GameScene.CurrentCourse, currentTime);
				
				if(GameScene.OnCompletedCourse != null)
					GameScene.OnCompletedCourse();

				WinUIHeaderText.text = Localization.Get("LOC_Game_CourseCompleted");
			}
			else
			{
				StarsGroup.gameObject.SetActive(false);
				WinUIHeaderText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentCourse.GetIndex(GameScene.CurrentHole) + 1);
			}

			int minutes = Mathf.FloorToInt(playerInfo.TotalCourseTime / 60.0f);
			int seconds = Mathf.FloorToInt(playerInfo.TotalCourseTime) - (minutes * 60);
			TimedCurrentTimeText.text = string.Format("{0:00}:{1:00}", minutes, seconds);

			// Gold gives 3 stars, silver 2, otherwise bronze's target is shown. With gold 60,
			// silver 90 and bronze 120, a time of 100 shows bronze and earns 1 star, while 130
			// shows bronze and earns 0.
			if(playerInfo.TotalCourseTime <= currentCourse.TargetTimeGold)
			{
				minutes = Mathf.FloorToInt(currentCourse.TargetTimeGold / 60.0f);
				seconds = Mathf.FloorToInt(currentCourse.TargetTimeGold) - (minutes * 60);
				TimedTargetTimeText.text = string.Format(Localization.Get("LOC_TargetTimeGold") + " {0:00}:{1:00}", minutes, seconds);
				numStars = 3;
			}
			else if(playerInfo.TotalCourseTime <= currentCourse.TargetTimeSilver)
			{
				minutes = Mathf.FloorToInt(currentCourse.TargetTimeSilver / 60.0f);
				seconds = Mathf.FloorToInt(currentCourse.TargetTimeSilver) - (minutes * 60);
				TimedTargetTimeText.text = string.Format(Localization.Get("LOC_TargetTimeSilver") + " {0:00}:{1:00}", minutes, seconds);
				numStars = 2;
			}
			else
			{
				minutes = Mathf.FloorToInt(currentCourse.TargetTimeBronze / 60.0f);
				seconds = Mathf.FloorToInt(currentCourse.TargetTimeBronze) - (minutes * 60);
				TimedTargetTimeText.text = string.Format(Localization.Get("LOC_TargetTimeBronze") + " {0:00}:{1:00}", minutes, seconds);
				
				if(playerInfo.TotalCourseTime <= currentCourse.TargetTimeBronze)
				{
					numStars = 1;
				}
			}
		}
		else if(secretFound)
		{
			// Secret and cheat results hide the score, header and stars and show only their own
			// panel.
			ScoreHeaderText.gameObject.SetActive(false);
			WinUIHeaderText.gameObject.SetActive(false);
			ScoreDiffText.gameObject.SetActive(false);
			StarsGroup.gameObject.SetActive(false);
			SecretFoundUI.SetActive(true);
			if(InputHelper.IsUsingGamepad)
			{
				SecretNextButton.Select();
			}
		}
		else if(hole.UnlocksAllHolesCheat)
		{
			GameScene.Instance.GameData.HasUnlockedAllByCheat = true;
			ScoreHeaderText.gameObject.SetActive(false);
			WinUIHeaderText.gameObject.SetActive(false);
			ScoreDiffText.gameObject.SetActive(false);
			StarsGroup.gameObject.SetActive(false);
			CheatUnlockedUI.SetActive(true);
			if(InputHelper.IsUsingGamepad)
			{
				CheatUnlockedNextButton.Select();
			}
		}
		else
		{
			if(!GameScene.InMultiplayerGame)
			{
				PlayerData.Save();
			}
			WinUI.SetActive(true);
			if(InputHelper.IsUsingGamepad)
			{
				FreePlayNextButton.Select();
			}
			WinUIHeaderText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentCourse.GetIndex(GameScene.CurrentHole) + 1);
			hasNewBest = beatHoleScore;
			// The unlock banner appears only when championship was locked before this hole and is
			// unlocked now.
			if(!championshipModeWasUnlocked && GameScene.CurrentCourse.CanPlayChampionship)
			{
				ChampionshipUnlockedGroup.gameObject.SetActive(GameScene.CurrentCourse.IsChampionshipUnlocked());
			}
			else
			{
				ChampionshipUnlockedGroup.gameObject.SetActive(false);
			}

			GameData.ScoreTerms[] scoreTerms = GameScene.Instance.GameData.ScoreText;

			// When several score terms share this difference from par, the last match wins. Par 4
			// with 3 strokes looks for a term with DiffFromPar -1.
			int scoreDiff = GameScene.CurrentScore - GameScene.CurrentHole.Par;
			bool gotMatchingText = false;
			for(int i = 0; i < scoreTerms.Length; i++)
			{
				if(scoreTerms[i].DiffFromPar == scoreDiff)
				{
					ScoreHeaderText.text = Localization.Get(scoreTerms[i].Text);
					gotMatchingText = true;
				}
			}

			// Under par gives 3 stars, level gives 2. Over par gives 1 star only up to 2 over: at
			// par 4, 6 strokes shows "+2" with 1 star and 7 shows "+3" with none.
			if(GameScene.CurrentHole.ScoreThisRound <= _par)
			{
				if(GameScene.CurrentHole.ScoreThisRound < _par)
				{
					if(gotMatchingText == false)
					{
						ScoreHeaderText.text = Localization.Get("LOC_Game_GotUnderPar");
					}
					ScoreDiffText.text = string.Format("{0}", scoreDiff);
					numStars = 3;
				}
				else
				{
					ScoreDiffText.text = "+0";
					numStars = 2;
				}
			}
			else
			{
				if(gotMatchingText == false)
				{
					ScoreHeaderText.text = Localization.Get("LOC_Game_GotOverPar");
				}
				ScoreDiffText.text = string.Format("+{0}", GameScene.CurrentScore - GameScene.CurrentHole.Par);
				if(GameScene.CurrentHole.ScoreThisRound <= _par + 2)
				{
					numStars = 1;
				}
			}
		}

		// The portrait header mirrors the final landscape text so a later rotation shows the same
		// words.
		WinUIHeaderTextPortrait.text = WinUIHeaderText.text;
		bool isPortrait = (Screen.width < Screen.height);
		WinUIHeaderTextPortrait.gameObject.SetActive(isPortrait);
		WinUIHeaderText.gameObject.SetActive(!isPortrait);

		if(StarsGroup.gameObject.activeSelf)
		{
			for(int i = 0; i < Stars.Length; i++)
			{
				// Star i starts as previously earned when i is less than the stars held before,
				// otherwise as incomplete.
				Stars[i].sprite = (currentStars <= i) ? IncompleteStarSource : PreviouslyCompleteStarSource;
			}

			int newNumStars = GameScene.Instance.GameData.GetNumStars();
			int oldTotalStars = totalStars;
			
			if(numStars > 0)
			{
				timer.Start(StarAnimStartDelay);

				// Each wait ends early if the scene starts fading out, so leaving during the
				// sequence does not stall it.
				while(!timer.Expired && GameScene.IsFadingOutScene == false)
				{
					yield return null;
				}
				
				int starsCounted = 0;
				
				while(starsCounted < numStars)
				{
					timer.Start(StarAnimDelay);

					while(!timer.Expired && GameScene.IsFadingOutScene == false)
					{
						yield return null;
					}


					Stars[starsCounted].sprite = CompleteStarSource;
					starsCounted++;

					MasterAudio.PlaySoundAndForget(StarSound);

					// Only stars past the earlier count raise the totals. With 1 star before and 3
					// now, star 0 just turns complete, while stars 1 and 2 each add one to the
					// display.
					if(starsCounted > currentStars)
					{
						currentStars++;
						totalStars++;
						TotalStars.text = totalStars.ToString();
					}
					

				}
			}

			if(hasNewBest)
			{
				timer.Start(StarAnimDelay);

				while(!timer.Expired && GameScene.IsFadingOutScene == false)
				{
					yield return null;
				}
				
				NewBestBlock.gameObject.SetActive(true);
				MasterAudio.PlaySoundAndForget(NewBestSound);
			}
			
			var courses = GameScene.Instance.GameData.Courses;
			for(int i = 0; i < courses.Length; i++)
			{
				// Announces the first visible course whose required stars lie in (old total, new
				// total]. With 10 stars before and 12 after, a course needing 12 is shown, then
				// the loop stops.
				if(courses[i].StarsRequired > oldTotalStars && courses[i].StarsRequired <= newNumStars && courses[i].IsHidden() == false)
				{
					timer.Start(StarAnimDelay);

					while(!timer.Expired && GameScene.IsFadingOutScene == false)
					{
						yield return null;
					}

					if(GameUI.IsIPhoneX && Screen.height > Screen.width)
					{
						CourseUnlockedGroup.transform.localPosition += new Vector3(45, 0, 0);
					}

					CourseUnlockedGroup.SetActive(true);
					CourseUnlockedNameText.text = Localization.Get(courses[i].Name);
					CourseUnlockedImage.sprite = courses[i].IconSource;
					MasterAudio.PlaySoundAndForget(NewCourseSound);
					break;
				}
			}
			
		}
		// Once set, GetFadeUpDelay returns 0, so leaving no longer waits for the sequence.
		_finishedWinUI = true;
	}

	public void OnQuit()
	{
		// Online outside a replay, a player who has already taken strokes is asked to retire,
		// which ends the match turn; with no strokes taken, only quitting is confirmed.
		if(GameScene.InOnlineGame && GameScene.WatchingReplay == false)
		{
			if(GameScene.CurrentScore > 0)
			{
				GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerRetireFromMatch"), "LOC_ButtonYes", "LOC_ButtonNo", OnRetire);
			}
			else
			{
				GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo", OnBackToMenu);
			}
		}
		else if(GameScene.InPassAndPlay)
		{
			GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo", OnBackToMenu);
		}
		else
		{
			OnBackToMenu();
		}
	}

	/// <summary>
	/// Quits in turn or out of turn depending on whose move it is, removes the match, then returns
	/// to the menu.
	/// </summary>
	void OnRetire()
	{
		if(Multiplayer.CurrentMatch.IsLocalPlayerTurn)
		{
			Multiplayer.CurrentMatch.Match.QuitInTurn(Multiplayer.CurrentMatch.Match.Competitor);
		}
		else
		{
			Multiplayer.CurrentMatch.Match.QuitOutOfTurn();
		}
		Multiplayer.CurrentMatch.Match.Remove();
		OnBackToMenu();
	}

	public void OnBackToMenu()
	{
		GameUI.PlayButtonSound();
		Time.timeScale = 1.0f;
		TimeHelper.Paused = false;

		// Championship and timed flags are cleared before leaving, so the next scene starts in
		// free play.
		if(GameScene.Instance.InChampionshipMode || GameScene.Instance.InTimedMode)
		{
			GameScene.Instance.InChampionshipMode = false;
			GameScene.Instance.InTimedMode = false;
			GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.CourseSelectorScene, GetFadeUpDelay());
		}
		else
		{
			CourseData course = GameScene.CurrentCourse;
			if(course != null)
			{
				GameUI.Instance.LoadSceneWithFade(course.Scene, GetFadeUpDelay());
			}
			else
			{
				// Without a current course, the first course's scene is loaded.
				GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.Courses[0].Scene, GetFadeUpDelay());
			}
		}
	}

	public void OnReset()
	{
		GameUI.PlayButtonSound();
		// ResetHole runs between the fade up and the fade down, so the reset happens off screen.
		GameUI.Instance.FadeUpAndDown(ResetHole, GetFadeUpDelay(), 0.3f);
	}

	public void OnNextHole()
	{
		GameUI.PlayButtonSound();
		Time.timeScale = 1.0f;
		
		if(GameScene.InPassAndPlay)
		{
			// In pass-and-play, another player replays the same hole in place without a scene
			// load. After the last player, the index wraps to 0 and play moves to the next hole.
			if(GameScene.CurrentPlayerIdx + 1 < GameScene.NumPlayers)
			{
				GameScene.CurrentPlayerIdx++;
				ResetHole();
				UpdatePlayerTurnInfo();
				return;
			}
			else
			{
				GameScene.CurrentPlayerIdx = 0;
			}
		}
		else if(GameScene.InOnlineGame)
		{
			// After replaying the opponent's latest hole, the local player takes over the same
			// hole live instead of loading a scene.
			if(GameScene.WatchingReplay && Multiplayer.CurrentMatch.NextHoleToPlay - 1 == GameScene.HoleIndex)
			{
				// Just finished replaying last hole; start the current hole now
				GameScene.CurrentPlayerIdx = Multiplayer.CurrentMatch.LocalPlayerIdx;
				GameScene.WatchingReplay = false;
				ResetHole();
				UpdatePlayerTurnInfo();
				PlayerTurnText.gameObject.SetActive(false);
				return;
			}
			if(Multiplayer.CurrentMatch.IsLocalPlayerTurn == false)
			{
				OnBackToCourseMenu();
				return;
			}
		}

		TimeHelper.Paused = false;
		CourseData course = GameScene.CurrentCourse;
		if(course != null)
		{
			// The current hole is marked only after its own check, so the first existing
			// non-secret hole after it is loaded. For [h0, h1, secret, h3] with h1 current, h3 is
			// loaded.
			int prevIndex = -1;
			for(int i = 0; i < course.Holes.Length; i++)
			{
				if(prevIndex > -1 && course.Holes[i].IsSecret == false && course.Holes[i].Exists)
				{
					GameUI.Instance.LoadSceneWithFade(course.Holes[i].Scene, GetFadeUpDelay());
					return;
				}
				if(GameScene.CurrentHole == course.Holes[i])
				{
					prevIndex = i;
				}
			}

			// A non-secret current hole with nothing after it ends the course; secret holes and
			// holes not found fall through to OnBackToMenu.
			if(prevIndex != -1 && GameScene.CurrentHole.IsSecret == false)
			{
				GameScene.Instance.InChampionshipMode = false;
				GameScene.Instance.InTimedMode = false;
				GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.CourseSelectorScene, GetFadeUpDelay());
				return;
			}
		}
		
		if(GameScene.CurrentCourse != null)
		{
			OnBackToMenu();
		}
	}

	float GetFadeUpDelay()
	{
		// Waits 0.5 s only when results are up and their animation is still running in single
		// player; otherwise 0.
		return (_winUIActive == false || _finishedWinUI || GameScene.InMultiplayerGame) ? 0.0f : 0.5f;
	}

	public void OnBackToCourseMenu()
	{
		GameUI.PlayButtonSound();
		Time.timeScale = 1.0f;
		TimeHelper.Paused = false;
		GameScene.Instance.InChampionshipMode = false;
		GameScene.Instance.InTimedMode = false;
		GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.CourseSelectorScene, GetFadeUpDelay());
	}

	void OnOutOfBounds()
	{
		StartCoroutine(DoOutOfBounds());
	}

	IEnumerator DoOutOfBounds()
	{
		// Starts fully opaque, holds for 1 s of scaled time, then fades alpha linearly to 0 over
		// 0.5 s and hides.
		OOBGroup.gameObject.SetActive(true);
		OOBGroup.alpha = 1.0f;
		MasterAudio.PlaySoundAndForget(BallOOBSound);
		yield return new WaitForSeconds(1.0f);
		var timer = new GameTimer(0.5f);
		while(timer.Expired == false)
		{
			OOBGroup.alpha = 1.0f - timer.ElapsedFraction;
			yield return null;
		}
		OOBGroup.gameObject.SetActive(false);
	}

	void ResetHole()
	{
		// Clears the skip and mulligan flags so the next attempt needs the intro camera again and
		// has a fresh mulligan.
		_skipReplay = false;
		_playedMulligan = false;
		GA.RetryHole();
		VertWinPanel.gameObject.SetActive(false);
		WinUI.gameObject.SetActive(false);

		WinUIContent.SetActive(false);

		Time.timeScale = 1.0f;
		TimeHelper.Paused = false;
		
		PauseButton.gameObject.SetActive(true);
		PauseOptions.gameObject.SetActive(true);
		SecretsGroup.SetActive(false);
		MPPausedGroup.SetActive(false);
		
		if(HoleName != null)
		{
			HoleName.gameObject.SetActive(false);
		}
		// Closes an open pause menu through TogglePause so the panel animation and time scale stay
		// in step.
		if(_paused)
		{
			TogglePause();
		}
		// The win flags are cleared before the game resets, so the mulligan check below and
		// UpdateView see a hole in play.
		_winUIActive = false;
		_finishedWinUI = false;
		GameScene.Instance.ResetGame();

		MulliganButton.gameObject.SetActive(GameScene.InMultiplayerGame && _playedMulligan == false && _winUIActive == false && _cachedScore > 0 && !GameScene.WatchingReplay);
	}

	public void GoToSecretHole()
	{
		GameUI.PlayButtonSound();
		// Only valid after a secret win has set _secretHole.
		GameUI.Instance.LoadSceneWithFade(_secretHole.Scene, 0.0f);
	}

	public void OnTogglePause()
	{
		print ("pause");
		GameUI.PlayButtonSound();
		TogglePause();
	}

	void TogglePause()
	{
		// The target is the resting Y of the old state, so an animation starts only when the panel
		// sits at rest. While it is moving, the running AnimateSubOptions sees _paused change and
		// retargets itself.
		float target = (_paused == false) ? PauseOptionsClosedY : PauseOptionsOpenY;
		bool shouldAnim = (target == _currentPauseOptionsY);
		_paused = !_paused;
		TimeHelper.Paused = _paused;
		Time.timeScale = (_paused == false) ? 1.0f : 0.0f;
		
		PauseButton.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

		// In multiplayer the pause menu shows every player's totals, with the current player
		// highlighted.
		if(GameScene.InMultiplayerGame)
		{
			if(_paused)
			{
				for(int i = 0; i < _parBoards.Count; i++)
				{
					_parBoards[i].ShowTotalScores = true;
					_parBoards[i].gameObject.SetActive(true);
					_parBoards[i].HighlightPlayer(GameScene.CurrentPlayerIdx == i);
					_parBoards[i].UpdateForPlayer(GameScene.Players[i]);
				}
			}
			else
			{
				for(int i = 0; i < _parBoards.Count; i++)
				{
					_parBoards[i].gameObject.SetActive(false);
				}
			}
		}

		if(HoleName != null)
		{
			HoleName.gameObject.SetActive(_paused);
		}

		if (!_playedMulligan)
			MulliganButton.gameObject.SetActive(GameScene.InMultiplayerGame && _playedMulligan == false && _winUIActive == false && _cachedScore > 0 && ! GameScene.WatchingReplay);

		if(shouldAnim)
			StartCoroutine(AnimateSubOptions());
	}

	public void ViewLeaderboard()
	{		
		if(GameScene.Instance.InTimedMode)
		{			
			SocialConfig.ShowLeaderboardByName(GameScene.CurrentCourse.TimesLeaderboardID);
			print ("InTimedMode");
		}
		else if(GameScene.Instance.InChampionshipMode)
		{			
			SocialConfig.ShowLeaderboardByName(GameScene.CurrentCourse.ScoresLeaderboardID);
			print ("InChampionshipMode");
		}
	}

	/// <summary>
	/// The icon angle is mapped into (-180, 180], so 315 becomes -45 and the turn toward 0 or -45
	/// takes the short way. The fraction advances 3 per real second (about 0.33 s). If pause flips
	/// mid-move, it restarts from the current Y toward the new target.
	/// </summary>
	IEnumerator AnimateSubOptions()
	{
		float origY = _currentPauseOptionsY;
		float targetSubOptionsY = PauseOptionsOpenY;
		float origRot = PauseIcon.rectTransform.localEulerAngles.z;
		if(origRot > 180.0f)
		{
			origRot -= 360.0f;
		}
		float targetRot = (_paused == false) ? 0 : -45;
		float lerp = 0.0f;
		PauseOptions.gameObject.SetActive(true);
		MPPausedGroup.SetActive(GameScene.InMultiplayerGame);
		PlayerTurnText.gameObject.SetActive(false);

		SecretsGroup.SetActive(true);

		do
		{
			float desiredSubOptionsY = (_paused == false) ? PauseOptionsClosedY : PauseOptionsOpenY;
			if(targetSubOptionsY != desiredSubOptionsY)
			{
				lerp = 0.0f;
				origY = _currentPauseOptionsY;
				targetSubOptionsY = desiredSubOptionsY;
			}

			lerp = Mathf.MoveTowards(lerp, 1.0f, TimeHelper.RealTime.DeltaTime * 3.0f);
			PauseIcon.rectTransform.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.Lerp(origRot, targetRot, lerp));

			_currentPauseOptionsY = iTween.FloatInterp(origY, targetSubOptionsY, lerp, iTween.EaseType.easeInOutCubic);
			Vector2 pos = PauseOptions.anchoredPosition;
			pos.y = _currentPauseOptionsY;
			PauseOptions.anchoredPosition = pos;

			yield return null;
		}
		while(_currentPauseOptionsY != targetSubOptionsY);

		// The pause button is dimmed to half alpha when closed. Panels, secrets and the
		// multiplayer group end active only while paused.
		PauseButton.image.color = new Color(1.0f, 1.0f, 1.0f, (_paused == false) ? 0.5f : 1.0f);
		PauseOptions.gameObject.SetActive(_paused);
		SecretsGroup.SetActive(_paused);
		MPPausedGroup.SetActive(GameScene.InMultiplayerGame && _paused);
		
		if(_paused)
		{
			if(InputHelper.IsUsingGamepad)
			{
				PauseButton.Select();
			}
		}
		else
		{
			if(GameScene.InPassAndPlay || GameScene.WatchingReplay)
			{
				PlayerTurnText.gameObject.SetActive(true);
			}

			// On close, selection is cleared so a confirm press does not trigger a hidden pause
			// option.
			GameObject eventSystem = GameObject.Find("EventSystem");
			eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(null);
		}
	}

	void UpdatePlayerTurnInfo()
	{
		PlayerTurnText.gameObject.SetActive(true);
		// The paused label copies the same name so both show the player whose turn it is.
		PlayerTurnText.text = GameScene.Players[GameScene.CurrentPlayerIdx].PlayerName;
		PausedPlayerTurnText.text = PlayerTurnText.text;
    }

    public void OnMulligan()
    {
        // Marks the mulligan used, puts the ball back at its launch position, then flips the pause
        // state. When pressed from the open pause menu this closes it and resumes time.
        _playedMulligan = true;
        MulliganButton.gameObject.SetActive(false);

        GolfBall ball = FindObjectOfType<GolfBall>();

        if(ball != null)
        {
            ball.ResetBallToLaunchPos();
        }
        TogglePause();
    }

	public ParBoard ParBoardPrefab;
	public GameObject MPPausedGroup;
	public Transform ParBoardsHolder;

	static bool _isTiming;

	bool _playedMulligan;

	int _cachedScore;

	public GameObject ReplayControls;
	/// <summary>
	/// Lets the clocks run without waiting for the intro camera; cleared by ResetHole.
	/// </summary>
	bool _skipReplay;
	
	public void OnSkipReplay()
	{
		PlayerCamera cam = FindObjectOfType<PlayerCamera>();
		// Acts only while the camera is playing a replay.
		if(cam != null && cam.ReplayActive)
		{
			_skipReplay = true;
			cam.SkipReplay = true;
		}
	}

	bool _finishedWinUI;
	public GameObject SecretsGroup;

	public Image SecretImage;
	public Text SecretsFoundText;

	void OnSecretObjectFound(SecretObjectController controller, int newTotal)
	{
		StartGameCoroutine(UpdateSecretFoundCount(newTotal, controller.NumNeededToFind));
	}

	IEnumerator UpdateSecretFoundCount(int newTotal, int totalPossible)
	{
		// Shows the counter for 0.5 s with its old value, updates it to the new total, keeps it
		// for 2 s, then hides it.
		SecretsGroup.SetActive(true);
		RealTimer timer = new RealTimer(0.5f);
		while(!timer.Expired)
		{
			yield return null;
		}
		SecretsFoundText.text = string.Format("{0}/{1}", newTotal, totalPossible);
		timer = new RealTimer(2.0f);
		while(!timer.Expired)
		{
			yield return null;
		}
		SecretsGroup.SetActive(false);
	}
}
