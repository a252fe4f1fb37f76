/*
 * Drives the menu scene where the player picks a course or a hole, plays a mode, changes settings
 * or enters multiplayer. Start creates one 3D label per SceneSelection terrain and subscribes to
 * Multiplayer, SocialConfig and MPGameButton events, which OnDestroy removes. LateUpdate moves the
 * labels to follow the menu camera, and UpdateView turns confirm, back and menu input into the
 * same handlers that the buttons call. Each mode handler writes the GameScene static flags and
 * player state before LoadSceneWithFade, so the next scene reads the chosen mode. Visibility
 * across panels depends on shared fields, mainly _coursePanelTargetAlpha, _showOptions and
 * _mpScreenActive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

using DarkTonic.MasterAudio;

public class MapSelectorView : View 
{
	public HoleUI3D HoleUI3dPrefab;

	public CourseUI3D CourseUI3dPrefab;
	public CanvasGroup CourseUIParent;
	/// <summary>
	/// World-space offset added to a terrain's position before it is projected through the menu
	/// camera. Course labels use only the projected x, because their y comes from
	/// CourseUIYPosPortrait or CourseUIYPosLandscape. Hole labels use both axes.
	/// </summary>
	public Vector3 CourseUIOffset = new Vector3(4f, 2f, -6f);
	public Vector3 CourseUIOffsetSelected;
	public CanvasGroup CourseLockedPrompt;
	public Text CourseLockedText;
	public Text StarsText;
	public GameObject StarHolder;
	public Transform HoleInfoGroup;
	public Text BuildNumberText;
	public Text ChampionshipLockedText;
	public Text ChampionshipScoreText;
	public Text ChampionshipParText;
	public CanvasGroup CourseCanvasGroup;
	public Button FreePlayButton;
	public GameObject FreePlayGroup;
	public Button ChampionshipButton;
	public GameObject ChampionshipDisabled;
	public Button BackButton;
	public Image LanguageButton;
	public Transform LanguageGridTV;
	public Text ChampionshipStarsText;
	public Text FreePlayStarsText;
    public GameObject ChampionshipGroup;
	public RectTransform CourseInfoContent;
	public Transform CourseInfoLandscapePanel;
	public Transform CourseInfoPortraitPanel;
	public RawImage CourseInfoBackgroundPanel;
	public Button CancelCourseInfoButton;
	public Text CourseInfoNumHolesText;
	public Sprite AudioOnIconSource;
	public Sprite AudioOffIconSource;
	public Sprite LowQualityIconSource;
	public Sprite MediumQualityIconSource;
	public Sprite HighQualityIconSource;
	public Sprite GooglePlayConnectedIconSource;
	public Sprite GooglePlayDisconnectIconSource;
    public Sprite GooglePlayMultiplayerIconSrc;
	public Image QualityButton;
	public Image AudioButton;
	public Text TimedModeText;
	public Text ChampionshipModeText;
	public GameObject TimedModeGroup;
	public Button TimedModeButton;
	public GameObject TimedModeDisabled;
	public Text TimedModeLockedText;
	public Image bg1;
	public Image image1;
	public Image bg4;
	public Image image2;
	public Text BestTimeText;
	public Text TargetTimeBronzeText;
	public Text TargetTimeSilverText;
	public Text TargetTimeGoldText;
	public GameObject TargetTimeGroup;
	public GameObject TargetTimeCourseInfoGroup;
	public Text TimedModeStarsText;

	public Button InfoPageBackButton;
	public Button LanguageBackButton;
	public Button RightArrow;
	public Button LeftArrow;
	public Button MPButton;
	public Image MPButtonIcon;
	public Sprite MPSprite;
	public Sprite MPCancelSprite;
	public Button PlayOfflineButton;
	public Button PlayOnlineButton;
	public CanvasGroup PlayOnlineButtonGroup;
	public Image PlayOnlineImage;
	public Button DismissMPButton;
	public GameObject MPScreen;
	/// <summary>
	/// True while the multiplayer match list is open. OnMultiplayerPressed sets it and DismissMP
	/// clears it. LateUpdate, UpdateView, ToggleOptions' animation and AnimateMPScreen read it to
	/// decide scrolling, input routing, label alpha and blur target.
	/// </summary>
	bool _mpScreenActive;
	public Text MPGameTypeText;

	public GameObject MPChooseCourse;
	public GameObject MPChooseModeGroup;
	public GameObject MPChooseNumPlayersGroup;

	public MPGameButton MPGameButtonPrefab;

	public GameObject MPGamesListGroup;
	public GridLayoutGroup MPGamesHolder;
	public GameObject MPGamesSpinner;
	public Button RefreshMatchesButton;
	public Text AwaitingConnectionText;

	public GameObject MPGameInfoGroup;
	public GameObject MPGameInfoContentsGroup;
	public ParBoard YourMPGameParBoard;
	public ParBoard TheirMPGameParBoard;
	public Text MPMatchNameText;
	public Text GetMatchInfoPrompt;

	public CanvasGroup TVChoosePlayersGroup;
	public Button TVChooseOnePlayerButton;

	public Button WaitForMatchButton;
	public Button PlayMatchButton;
	public Button QuitMatchButton;

	public Text CreditsText;
	[System.NonSerialized]
	float _lastTimeDraggedCredits;
	/// <summary>
	/// Match whose details are shown, set by OnShowMatchInfo and used by the play and quit buttons.
	/// It stays null until a match button is clicked.
	/// </summary>
	MatchData _selectedMatch;
	public Text CheatUnlockText;

	public DotMenuUI DotMenu;

	/// <summary>
	/// Pairs a language key, compared against GameData.Language, with its flag icon.
	/// SetupLanguagePanel and OnChangedLanguage search this array both by key and by sprite.
	/// </summary>
	[Serializable]
	public class LanguageSprite
	{
		public string Language;
		public Sprite LanguageIconSource;
	}

	[SoundGroup]
	public string GameModeScreenAppear;
	[SoundGroup]
	public string GameModeScreenClose;
	[SoundGroup]
	public string PlayGameModeSound;

	/// <summary>
	/// Terrain whose course panel was last opened. OnFreePlay, OnChampionship and OnTimedMode read
	/// its Course, so they only work after OnShowMapUI has passed the star check and stored it.
	/// </summary>
	SceneSelection _currentSelector;
	MenuCamera _menuCamera;

	/// <summary>
	/// Time.time when the course panel opened. OnCancelMapUI ignores close requests for 0.3 s after
	/// it.
	/// </summary>
	float _courseSelectorAppearTime;
	/// <summary>
	/// 1 while the course panel should be visible and 0 when it should be hidden. FadeCourseInfo
	/// moves CourseCanvasGroup.alpha toward this value. Input and options code test for 1 to know
	/// whether the panel is open, even during the fade.
	/// </summary>
	float _coursePanelTargetAlpha;
	public LanguageSprite[] LanguageSprites = new LanguageSprite[0];
	
	public RectTransform SubOptions;
	public Button OptionsButton;
	public Image OptionsIcon;
	public GameObject InfoPanel;
	public GameObject LanguagePanel;
	public Button StatsButton;
	public GameObject InfoPageContents;
	public GameObject StatsPageContents;
	public GridLayoutGroup StatsGrid;
	public StatsEntryUI StatsEntryPrefab;
	List<StatsEntryUI> _stats;
	/// <summary>
	/// Anchored Y of SubOptions when hidden; OptionsOpenY below is the Y when shown.
	/// AnimateSubOptions eases between the two.
	/// </summary>
	public float OptionsClosedY = 120f;
	public float OptionsOpenY = 21f;
	/// <summary>
	/// Current animated Y of SubOptions. ToggleOptions compares it with the resting Y to tell
	/// whether an animation is already running.
	/// </summary>
	float _currentOptionsY;
	bool _showOptions;
	public Text QualityText;
	/// <summary>
	/// Static copy of _showOptions for other classes, kept in step by ToggleOptions and reset to
	/// false in Start.
	/// </summary>
	public static bool InOptionsMenu;

	/// <summary>
	/// Set in Start when at least one course terrain produced a label. False means the scene lists
	/// holes, which changes back-button handling and which labels LateUpdate updates.
	/// </summary>
	bool _inCourseSelector;

	List<CourseUI3D> _courseUI = new List<CourseUI3D>();
	List<HoleUI3D> _holeUI = new List<HoleUI3D>();

	[System.NonSerialized]
	List<MPGameButton> _mpGameButtons = new List<MPGameButton>();

	public Image[] OtherLanguageButtonIcons;
	/// <summary>
	/// Handle of the running locked-course prompt, so a second locked click stops the old fade
	/// before starting a new one.
	/// </summary>
	IEnumerator _courseLockedPromptCoroutine;
	public Button ShowTouchesButton;
	public Button HideTouchesButton;
	public Button InfoBackButton;
	public Button PrivacyButton;
	public Button SupportButton;
	public Button ResetStatsButton;
	public Button CheatUnlockButton;
	public Button ResetAchievementsButton;
	public Button LeaderboardButton;
	public Button LeaderboardSubButton1;
	public Button LeaderboardSubButton2;
	public Button MiscButton;
	public Image MiscButtonImage;
	public Image LeaderboardButtonImage;
	public Button PumpkinButton;
	public Button GiftsButton;
	public Image PumpkinHuntInactiveImage;
	public Image GiftHuntInactiveImage;
	public Text PumpkinCount;
	public Text GiftsCount;

	bool _extraLeaderboardsButtonsOpened;

	bool _isLandscape = true;
	public float BGFadeLandscapeWidth = 510f;
	public float BGFadePortraitWidth = 200f;

	public float CourseUIYPosPortrait = -160;
	public float CourseUIYPosLandscape = -194;

	/// <summary>
	/// Static index into GameData.Courses of the course chosen for an online match. OnChampionship
	/// resets it to 0 before searching, so an unmatched course leaves index 0.
	/// </summary>
	static int _desiredCourseIdx = 0;

	/// <summary>
	/// Whether the multiplayer button may appear. It needs the course selector and at least the
	/// stars of the first course.
	/// </summary>
	bool _canShowMP;

	private void Start()
	{
		// Clears every player's state from any earlier game so the menu starts with player 0 and
		// no carried-over scores.
		GameScene.CurrentPlayerIdx = 0;
		for (int i = 0; i < GameScene.Players.Count; i++)
		{
			GameScene.Players[i].Reset();
		}

        // Restores normal game speed in case the previous scene left the time scale changed.
        Time.timeScale = 1;

		// Base Y of the hole info group, cached before UpdateView starts shifting it down by 20 in
		// iPhone X portrait.
		_holeInfoY = HoleInfoGroup.localPosition.y;

		int numStars = GameScene.Instance.GameData.GetNumStars();
        StarsText.text = numStars.ToString();

		CourseLockedPrompt.gameObject.SetActive(false);

		UpdateCheatUnlockText();

        Terrain[] terrains = GameObject.FindObjectsOfType<Terrain>();

        // Subscribed here and removed in OnDestroy, like the Multiplayer and MPGameButton events
        // further down.
        SocialConfig.OnConnectionStatusEvent += OnConnectionStatusChanged;
		MiscButton.gameObject.SetActive(false);
		if (GooglePlayMultiplayerIconSrc != null)
		{
			PlayOnlineImage.sprite = GooglePlayMultiplayerIconSrc;
		}

		// No multiplayer mode survives into the menu. These flags are set again only through the
		// multiplayer buttons.
		GameScene.InOnlineGame = false;
		GameScene.InPassAndPlay = false;
		GameScene.WatchingReplay = false;
		MPScreen.SetActive(false);
		UpdateGameType();
		MPChooseCourse.SetActive(false);
		MPGameInfoGroup.SetActive(false);
		DismissMPButton.gameObject.SetActive(false);

		UpdateSecretHuntIcons();

		// Each terrain with a SceneSelection becomes either a hole label or a course label,
		// depending on which reference it holds. A terrain with both is treated as a hole.
		for (int i = 0; i < terrains.Length; i++)
		{
			SceneSelection selector = terrains[i].GetComponent<SceneSelection>();
			if (selector != null)
			{
				//check if hole
				if (selector.Hole != null)
				{
					// A hole that does not exist gets no label and no dot.
					if (!selector.Hole.Exists)
					{
						continue;
					}
					// A hole that is not visible while hidden is shown only when it is a secret
					// hole already found. For example, IsVisibleWhenHidden false, IsSecret true,
					// SecretFound false skips the hole.
					if (!selector.Hole.IsVisibleWhenHidden)
					{
						if (!selector.Hole.IsSecret || !selector.Hole.SecretFound)
						{
							continue;
						}
					}
					// Hole labels sit under this view's own transform. Course labels go under
					// CourseUIParent so that a single alpha can fade all of them.
					HoleUI3D holeUI = Instantiate<HoleUI3D>(HoleUI3dPrefab);
					holeUI.name = "holeUI " + selector.Hole.name;
					_holeUI.Add(holeUI);
					holeUI.transform.SetParent(transform, false);
					holeUI.transform.localScale = Vector3.one;
					holeUI.InitHole(selector);
					// Positioned once now so the label does not show at the prefab origin before
					// the first LateUpdate.
					UpdateHoleUIPos(holeUI);

					// The options button is hidden whenever the scene lists holes.
					OptionsButton.gameObject.SetActive(false);
					// One dot per label. The dot's index is passed back to SelectDotMenuItem, so
					// dots and labels must stay in the same order.
					DotMenu.AddButton(SelectDotMenuItem);
				}
				else if (selector.Course != null)
				{
					// Hidden courses get no label and no dot.
					if (selector.Course.IsHidden())
					{
						continue;
					}

					int numHiddenBeforeMe = 0;
					for (int j = 0; j < GameScene.Instance.GameData.Courses.Length; j++)
					{
						CourseData cmpCourse = GameScene.Instance.GameData.Courses[j];
						if (cmpCourse.IsHidden() && selector.Course.DefaultPosition > cmpCourse.DefaultPosition)
						{
							numHiddenBeforeMe++;
						}
					}

					CourseUI3D courseUI = Instantiate<CourseUI3D>(CourseUI3dPrefab);
					_courseUI.Add(courseUI);
					courseUI.name = "courseUI " + terrains[i].name;
					// Passing false keeps the prefab's local layout under the canvas parent.
					courseUI.transform.SetParent(CourseUIParent.transform, false); 
					courseUI.transform.localScale = Vector3.one;
					UpdateCourseUIPos(courseUI);
					courseUI.InitCourse(selector);

					// The back button is hidden once any course label exists, since the course
					// selector is the top-level menu.
					BackButton.gameObject.SetActive(false);
					_inCourseSelector = true;
					DotMenu.AddButton(SelectDotMenuItem);
				}
			}
		}
		// Extra dots are trimmed in the course selector and in landscape. Portrait hole lists keep
		// all of them.
		if (_inCourseSelector || Screen.height < Screen.width)
		{
			DotMenu.RemoveUnneededDots();
		}
		_canShowMP = _inCourseSelector;
		// Example: if the first course needs 3 stars and the player has 2, the multiplayer button
		// stays hidden even in the course selector.
		if (numStars < GameScene.Instance.GameData.Courses[0].StarsRequired)
		{
			_canShowMP = false;
		}
		MPButton.gameObject.SetActive(_canShowMP);

		// Called once directly because the event only fires on a change, and the online button
		// state must match the current connection now.
		OnConnectionStatusChanged();

		LanguagePanel.gameObject.SetActive(false);
		SetupLanguagePanel();

		// Options start closed and inactive at their resting Y, which matches the state
		// ToggleOptions expects for its first toggle.
		SubOptions.SetY(OptionsClosedY);
		SubOptions.gameObject.SetActive(false);
		_currentOptionsY = OptionsClosedY;

		SetQualityIcon();
		SetAudioIcon();

		CourseCanvasGroup.gameObject.SetActive(false);
		TVChoosePlayersGroup.gameObject.SetActive(false);

		InOptionsMenu = false;

		BuildNumberText.text = GameScene.Instance.GameData.BuildNumber;

		// Applies the orientation-dependent background width once before the first resolution
		// event.
		OnViewResolutionChanged(new Vector2(Screen.width, Screen.height));

		// The match list depends on these callbacks. Multiplayer.LoadMatches only returns its
		// results through OnMatchDataLoaded.
		Multiplayer.OnMatchDataLoaded += OnMatchDataLoaded;
		Multiplayer.OnMatchFound += OnMatchFound;
		Multiplayer.OnMatchDataBeginUpdating += OnMatchBeginUpdating;
		MPGameButton.OnShowInfo += OnShowMatchInfo;

		UpdateGooglePlayButtons();
	}

	private void OnDestroy()
	{
		// The events are static, so without unsubscribing they would keep calling into this
		// destroyed view after a scene change.
		Multiplayer.OnMatchDataLoaded -= OnMatchDataLoaded;
		Multiplayer.OnMatchFound -= OnMatchFound;
		Multiplayer.OnMatchDataBeginUpdating -= OnMatchBeginUpdating;
		MPGameButton.OnShowInfo -= OnShowMatchInfo;
		SocialConfig.OnConnectionStatusEvent -= OnConnectionStatusChanged;
	}

	/// <summary>
	/// Projects the label's world point through the menu camera and maps viewport x from 0..1 onto
	/// canvas coordinates centred on 0. Example: canvas width 1600 and viewport x 0.75 give 1200 -
	/// 800 = 400. For the focused course it also blends the label toward the centre and the name
	/// toward the left edge as the camera focuses.
	/// </summary>
	void UpdateCourseUIPos(CourseUI3D uiObj)
	{
		// With no menu camera the label keeps its last position.
		if (MenuCamera.Instance == null || MenuCamera.Instance.Camera == null)
		{
			return;
		}
		RectTransform canvasRect = GameUI.Instance.Canvas.GetComponent<RectTransform>();
		float yPos = (Screen.width <= Screen.height) ? CourseUIYPosPortrait : CourseUIYPosLandscape;
		// A label without a selector uses its stored Pos instead of a terrain transform.
		if (uiObj.Selector == null)
		{
			Vector3 pos = uiObj.Pos + CourseUIOffset;
			Vector2 ViewportPosition = MenuCamera.Instance.Camera.WorldToViewportPoint(pos);
			Vector2 ScreenToCanvasPosition = new Vector2(
					ViewportPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
					yPos);
			uiObj.RectTransform.anchoredPosition = ScreenToCanvasPosition;
		}
		else
		{
			Vector3 pos = uiObj.Selector.transform.position + CourseUIOffset;
			Vector2 ViewportPosition = MenuCamera.Instance.Camera.WorldToViewportPoint(pos);
			Vector2 ScreenToCanvasPosition = new Vector2(
					ViewportPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
					yPos);
			uiObj.RectTransform.anchoredPosition = ScreenToCanvasPosition;
			if (uiObj.Selector == MenuCamera.Instance.CurrentSelector)
			{
				// FocusLerp is eased through a cubic curve. 0 means unfocused and 1 means fully
				// focused.
				float lerp = (MenuCamera.Instance.CurrentSelector == uiObj.Selector) ?
					iTween.FloatInterp(0f, 1f, MenuCamera.Instance.FocusLerp, iTween.EaseType.easeInOutCubic) : 0f;

				// At lerp 1 the whole label sits at canvas x 0, the horizontal centre.
				ScreenToCanvasPosition.x = Mathf.Lerp(ScreenToCanvasPosition.x, 0f, lerp);
				uiObj.RectTransform.anchoredPosition = ScreenToCanvasPosition;

				// Fraction of canvas width the name moves left when focused. Example: landscape
				// width 1600 gives a name x of -768 at full focus.
				float width = (_isLandscape) ? 0.48f : 0.6f;

				Vector3 namePosition = uiObj.NameText.rectTransform.anchoredPosition;
				namePosition.x = Mathf.Lerp(0f, -canvasRect.rect.width * width, lerp);


				// Font grows from the cached size to the cached size times FocusedFontScale and is
				// truncated to an int. Example: 40 with scale 1.5 at lerp 0.5 gives 50.
				uiObj.NameText.resizeTextMaxSize = (int)Mathf.Lerp(uiObj.CachedFontSize, uiObj.CachedFontSize * uiObj.FocusedFontScale, lerp);
				uiObj.NameText.fontSize = uiObj.NameText.resizeTextMaxSize;
				// The pivot slides from centre to the left edge, so at full focus the text grows
				// rightward from the shifted anchor rather than around its middle.
				uiObj.NameText.rectTransform.pivot = new Vector3(Mathf.Lerp(0.5f, 0f, lerp), 0.5f);
				uiObj.NameText.rectTransform.anchoredPosition = namePosition;
				uiObj.bg.rectTransform.pivot = new Vector3(Mathf.Lerp(0.5f, 0f, lerp), 0.5f);
				uiObj.bg.rectTransform.anchoredPosition = new Vector3(namePosition.x, uiObj.bg.rectTransform.anchoredPosition.y, namePosition.z); 
				// Alignment flips from centred to left once the focus passes halfway. The location
				// text below flips at the same point.
				uiObj.NameText.alignment = (lerp <= 0.5f) ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
				

				Vector3 locationPosition = uiObj.LocationText.rectTransform.anchoredPosition;
				locationPosition.x = Mathf.Lerp(0f, -canvasRect.rect.width * width, lerp);
				uiObj.LocationText.rectTransform.pivot = new Vector3(Mathf.Lerp(0.5f, 0f, lerp), 0.5f);
				uiObj.LocationText.rectTransform.anchoredPosition = locationPosition;
				uiObj.LocationText.alignment = (lerp <= 0.5f) ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft; 

			}

		}
	}
	/// <summary>
	/// Hole labels map both viewport axes onto the canvas. Example: canvas 1600x900 with viewport
	/// (0.25, 0.5) gives (-400, 0).
	/// </summary>
	void UpdateHoleUIPos(HoleUI3D uiObj)
	{
		if (MenuCamera.Instance == null || MenuCamera.Instance.Camera == null)
		{
			return;
		}

		RectTransform canvasRect = GameUI.Instance.Canvas.GetComponent<RectTransform>();
		Vector3 pos = uiObj.Pos + CourseUIOffset;
		{
			Vector2 ViewportPosition = MenuCamera.Instance.Camera.WorldToViewportPoint(pos);
			Vector2 ScreenToCanvasPosition = new Vector2(
				ViewportPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
				ViewportPosition.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
			uiObj.RectTransform.anchoredPosition = ScreenToCanvasPosition;
		}
	}

	/// <summary>
	/// Runs after every Update, so the labels follow camera moves made during Update in the same
	/// frame.
	/// </summary>
	void LateUpdate()
	{

		if (_inCourseSelector)
		{
			for (int i = 0; i < _courseUI.Count; i++)
			{
				UpdateCourseUIPos(_courseUI[i]);
			}
		}
		else
		{
			for (int i = 0; i < _holeUI.Count; i++)
			{
				UpdateHoleUIPos(_holeUI[i]);
			}
		}

		if (_mpScreenActive)
		{
			if (MPGamesHolder.transform.childCount > 0)
			{
				// Highest allowed scroll offset is one cell per button after the first. Example: 4
				// buttons with cell height 100 give 300, so the list cannot scroll past its last
				// entry.
				float maxPos = MPGamesHolder.cellSize.y * (MPGamesHolder.transform.childCount - 1);
				if (MPGamesHolder.transform.localPosition.y > maxPos)
				{
					Vector3 pos = MPGamesHolder.transform.localPosition;
					pos.y = maxPos;
					MPGamesHolder.transform.localPosition = pos;
				}
			}
		}

		// Credits scroll automatically. A press records the time and restores elastic scrolling.
		// After three idle seconds the text gets an upward velocity of 45 with unrestricted
		// movement.
		if (InfoPanel.activeSelf)
		{
			ScrollRect rect = CreditsText.transform.parent.GetComponent<ScrollRect>();

			if (Input.GetMouseButtonDown(0))
			{
				_lastTimeDraggedCredits = Time.realtimeSinceStartup;
				rect.movementType = ScrollRect.MovementType.Elastic;
			}
			else if (Time.realtimeSinceStartup > _lastTimeDraggedCredits + 3f)
			{
				Vector3 pos = CreditsText.transform.localPosition;
				rect.velocity = new Vector2(0, 45);
				rect.movementType = ScrollRect.MovementType.Unrestricted;
				// Once the text has risen past its own height, it jumps to minus the viewport
				// height so it scrolls in again from below.
				if (pos.y > CreditsText.preferredHeight)
				{
					float height = ((RectTransform)rect.transform).sizeDelta.y;
					pos.y = -height;
					CreditsText.transform.localPosition = pos;
				}
			}
		}
	}

	protected override void OnViewResolutionChanged(Vector2 resolution)
	{
		base.OnViewResolutionChanged(resolution);

		// A square resolution counts as portrait.
		if (resolution.x > resolution.y)
		{
			_isLandscape = true;
			Rect rect = CourseInfoBackgroundPanel.rectTransform.rect;
			CourseInfoBackgroundPanel.rectTransform.sizeDelta = new Vector2(BGFadeLandscapeWidth, rect.height);
		}
		else
		{
			_isLandscape = false;
			Rect rect = CourseInfoBackgroundPanel.rectTransform.rect;
			CourseInfoBackgroundPanel.rectTransform.sizeDelta = new Vector2(BGFadePortraitWidth, rect.height);
		}
	}


	/// <summary>
	/// Clears every mode flag so free play loads the course's own scene rather than a hole scene.
	/// </summary>
	public void OnFreePlay()
	{
		GameScene.Instance.InChampionshipMode = false;
		GameScene.InOnlineGame = false;
		GameScene.InPassAndPlay = false;
        GameScene.Instance.InTimedMode = false;
		for (int i = 0; i < GameScene.Players.Count; i++)
		{
			GameScene.Players[i].Reset();
		}

		MasterAudio.PlaySoundAndForget(PlayGameModeSound);

		GameUI.Instance.LoadSceneWithFade(_currentSelector.Course.Scene);
	}

	public void OnChampionship()
	{
		MasterAudio.PlaySoundAndForget(PlayGameModeSound);

		// An online match hands the chosen course to the current match and lets Multiplayer start
		// it. Offline play goes straight into championship.
		if (GameScene.InOnlineGame)
		{
			_desiredCourseIdx = 0;
            for (int i = 0; i < GameScene.Instance.GameData.Courses.Length; i++)
            {
                // Linear search for the selected course's position in GameData.Courses. The match
                // stores it as an index.
                if (GameScene.Instance.GameData.Courses[i] == _currentSelector.Course)
                {
					_desiredCourseIdx = i;
                }
            }
			Multiplayer.CurrentMatch.Course = _desiredCourseIdx;
			Multiplayer.PlayMatch(Multiplayer.CurrentMatch, true);
			GA.StartMultiplayer((_desiredCourseIdx > -1) ? GameScene.Instance.GameData.Courses[_desiredCourseIdx] : null);
		}
		else
		{
			StartChampionshipGame();
		}
	}

	/// <summary>
	/// Players are reset and championship state started before the first hole loads, so scoring
	/// begins from zero.
	/// </summary>
	private void StartChampionshipGame()
	{
		for (int i = 0; i < GameScene.Players.Count; i++)
		{
			GameScene.Players[i].Reset();
		}
		GameScene.Instance.InChampionshipMode = true;
		GameScene.Instance.GameData.StartChampMode();
		// Only pass-and-play also passes the course to GA.StartMultiplayer here. The online path
		// calls it in OnChampionship.
		if (GameScene.InPassAndPlay)
		{
			GA.StartMultiplayer(_currentSelector.Course);
		}
		GameUI.Instance.LoadSceneWithFade(_currentSelector.Course.Holes[0].Scene);
	}

	/// <summary>
	/// Timed mode starts on the first hole of the selected course, like championship, but with
	/// InTimedMode set instead.
	/// </summary>
	public void OnTimedMode()
	{
		for (int i = 0; i < GameScene.Players.Count; i++)
		{
			GameScene.Players[i].Reset();
		}

		MasterAudio.PlaySoundAndForget(PlayGameModeSound);

		GameScene.Instance.InTimedMode = true;
        GameScene.Instance.GameData.StartTimedMode();
        GameUI.Instance.LoadSceneWithFade(_currentSelector.Course.Holes[0].Scene);
	}
	float _holeInfoY;
	/// <summary>
	/// Input is handled in priority order. While the course panel is visible (alpha above 0.75 and
	/// target 1), confirm presses the current button and back or menu close it. Otherwise confirm
	/// on any button wins, and then back or menu act according to whether this is a hole list, the
	/// top menu, or the multiplayer or options state.
	/// </summary>
	protected override void UpdateView()
	{
		base.UpdateView();

		if (GameUI.IsIPhoneX)
		{
			// iPhone X portrait moves the hole info 20 units down from its cached Y. Landscape
			// restores it.
			if (Screen.height > Screen.width)
			{
				Vector3 pos = HoleInfoGroup.localPosition;
				pos.y = _holeInfoY - 20f;
				HoleInfoGroup.localPosition = pos;
			}
			else
			{
				Vector3 pos = HoleInfoGroup.localPosition;
				pos.y = _holeInfoY;
				HoleInfoGroup.localPosition = pos;
			}
		}

		if (MPGamesSpinner.activeSelf)
		{
			// The spinner turns 200 degrees per second while matches load.
			MPGamesSpinner.transform.localEulerAngles += new Vector3(0f, 0f, 200f * Time.deltaTime);
		}

		if (CourseCanvasGroup.alpha > 0.75f && _coursePanelTargetAlpha == 1f)
		{
			if (InputHelper.PressedConfirmButton())
			{
				PressCurrentButton();
			}
			else if (InputHelper.PressedBackButton() || InputHelper.PressedMenuButton())
			{
				// Backing out of the player-count group returns to the course panel instead of
				// closing it.
				if (TVChoosePlayersGroup.gameObject.activeSelf)
				{
					TVChoosePlayersGroup.gameObject.SetActive(false);
					CourseCanvasGroup.gameObject.SetActive(true);
					FreePlayButton.Select();
				}
				else
				{
					OnCancelMapUI();
				}
			}
		}
		else if (InputHelper.PressedConfirmButton() && PressAnyCurrentButton())
		{

		}
		else if (!_inCourseSelector)
		{
			if (InputHelper.PressedBackButton() || InputHelper.PressedMenuButton())
			{
				GameUI.Instance.MapSelectorUI.OnBack();
			}
		}
		else if (OptionsButton.gameObject.activeSelf)
		{
			if (InputHelper.PressedBackButton() || InputHelper.PressedMenuButton())
			{
				// In the top menu, back closes the info panel if open and otherwise quits the
				// application.
				if (InfoPanel.activeSelf)
				{
					OnCloseInfo();
				}
				else
				{
					Application.Quit();
				}
			}
		}
		else if (InputHelper.PressedMenuButton())
		{
			if (_mpScreenActive)
			{
				OnDismissMultiplayer();
			}
			else
			{
				OnToggleOptions();
			}
		}
		else if ((GameScene.InMultiplayerGame || _mpScreenActive || MPChooseCourse.activeSelf) && InputHelper.PressedBackButton())
		{
			OnMultiplayerPressed();
		}
	}

	public bool OptionsButtonHighlighted()
	{
		return OptionsButton.gameObject.activeSelf && EventSystem.current.currentSelectedGameObject == OptionsButton.gameObject;
	}

	public bool IsButtonHighlighted(Button button)
	{
		return button.gameObject.activeSelf && EventSystem.current.currentSelectedGameObject == button.gameObject;
	}

	void SetAllowExitToHome(bool allow)
	{
	}

	/// <summary>
	/// Closes the course panel and restores the menu around it. It does nothing while the
	/// player-count group is open.
	/// </summary>
	public void OnCancelMapUI()
	{
		if (TVChoosePlayersGroup.gameObject.activeSelf)
		{
			return;
		}
		// The 0.3 s guard stops the press that opened the panel from closing it on the same input.
		if (Time.time > _courseSelectorAppearTime + 0.3f && _coursePanelTargetAlpha == 1f)
		{
			DotMenu.gameObject.SetActive(true);
			_coursePanelTargetAlpha = 0f;
			MasterAudio.PlaySoundAndForget(GameModeScreenClose);

			UpdateMapUIPanel();

            if (_menuCamera)
			{
				// Gives the menu camera back its normal control after the panel closes.
				_menuCamera.RestoreControl();
            }
		}
		// These run whether or not the panel was open. The options button returns a frame later
		// unless the multiplayer screen is up.
		ShowExtraLeaderboardButtons(false);
		if (!_mpScreenActive)
		{
			StartCoroutine(EnableOptionsButton());
		}
		// The dismiss button stays only while a multiplayer game is waiting for its course choice.
		DismissMPButton.gameObject.SetActive(MPChooseCourse.activeSelf);
	}

	/// <summary>
	/// Shows the locked prompt at full opacity for 1 s of real time, then fades it out over 0.5 s
	/// and hides it.
	/// </summary>
	private IEnumerator ShowCourseLockedPrompt()
	{
		CourseLockedPrompt.gameObject.SetActive(true);
		CourseLockedPrompt.alpha = 1f;

		RealTimer timer = new RealTimer(1f);
		while (!timer.Expired)
		{
			yield return true;
		}

		timer.Start(0.5f);
		while (!timer.Expired)
		{
			yield return true;
			// Alpha is set after the yield, so the first fade frame still shows full opacity.
			// ElapsedFraction runs from 0 to 1 over the 0.5 s.
			CourseLockedPrompt.alpha = 1f - timer.ElapsedFraction;
		}
		CourseLockedPrompt.gameObject.SetActive(false);

		yield break;
	}

	public bool CanShowMapUI()
	{
		return !MPScreen.activeSelf;
	}

    /// <summary>
    /// Opens the course panel for a selector, or shows the locked prompt when the player lacks
    /// stars. The panel's mode buttons, texts and gamepad navigation are all rebuilt from the
    /// course each time.
    /// </summary>
    public void OnShowMapUI(SceneSelection selector, MenuCamera menuCamera) 
    {
		if (_showOptions)
		{
			OnToggleOptions();
		}

		int numStars = GameScene.Instance.GameData.GetNumStars();
		// Example: a course needing 10 stars with 7 earned shows the prompt with 3 and returns
		// before anything else changes. Unlocking everything by cheat bypasses this check.
		if (numStars < selector.Course.StarsRequired && !GameScene.Instance.GameData.HasUnlockedAllByCheat)
		{
			StopGameCoroutine(_courseLockedPromptCoroutine);

			CourseLockedText.text = string.Format(Localization.Get("LOC_Prompt_CourseLocked"), selector.Course.StarsRequired - numStars);
			_courseLockedPromptCoroutine = StartGameCoroutine(ShowCourseLockedPrompt());
			return;
		}

		DismissMPButton.gameObject.SetActive(false);
		DotMenu.gameObject.SetActive(false);
		OptionsButton.gameObject.SetActive(false);

		MasterAudio.PlaySoundAndForget(GameModeScreenAppear);

        _currentSelector = selector;
        _menuCamera = menuCamera;

        if (selector != null && selector.Course != null)
        {
			CourseInfoBackgroundPanel.color = selector.Course.UIBackgroundColor;

            _courseSelectorAppearTime = Time.time;

			bool hasCompletedAll = true;

			int totalPar = 0;
			int numHoles = 0;
			// Secret holes are left out of hole count and par. Any counted hole with BestScore 0
			// keeps championship and timed mode locked.
			for (int i = 0; i < selector.Course.Holes.Length; i++)
			{
				if (selector.Course.Holes[i].IsSecret)
				{
					//don't count secret holes
					continue;
				}

				numHoles++;
				totalPar += selector.Course.Holes[i].Par;
				if (selector.Course.Holes[i].BestScore == 0)
				{
					hasCompletedAll = false;
				}
			}
			if (GameScene.Instance.GameData.HasUnlockedAllByCheat)
			{
				hasCompletedAll = true;
			}
			ChampionshipParText.text = string.Format("{0}", totalPar);
			CourseInfoNumHolesText.text = string.Format("{0}", numHoles);

			FreePlayStarsText.text = string.Format("{0}/{1}", selector.Course.GetNumFreePlayStars(), selector.Course.GetPossibleFreePlayStars());

			FreePlayGroup.SetActive(!GameScene.InMultiplayerGame);
            ChampionshipGroup.SetActive(hasCompletedAll);
            ChampionshipLockedText.gameObject.SetActive(!hasCompletedAll);
            ChampionshipModeText.color = (!hasCompletedAll) ? TimedModeLockedText.color : Color.white;
            // Locked background keeps its colour but takes the locked text's alpha. Unlocked uses
            // full alpha.
            bg1.color = (!hasCompletedAll) ? new Color(15f / 255f, 41f / 255f, 50f / 255f, TimedModeLockedText.color.a) : new Color(15f / 255f, 41f / 255f, 50f / 255f, 1f);
            image1.color = (!hasCompletedAll) ? TimedModeLockedText.color : Color.white;
            ChampionshipButton.gameObject.SetActive(hasCompletedAll);
            ChampionshipDisabled.SetActive(!hasCompletedAll);
			if (hasCompletedAll)
			{
				ChampionshipScoreText.text = string.Format(Localization.Get("LOC_BestScore"), selector.Course.BestScore);
				ChampionshipStarsText.text = string.Format("{0}/3", selector.Course.GetNumChampionshipStars());
				UnityEngine.UI.Navigation freePlayNav = FreePlayButton.navigation;
				// Down from Free Play points at Championship only when it is unlocked. Otherwise
				// it is null, so a gamepad cannot land on a hidden button.
				freePlayNav.selectOnDown = ChampionshipButton; // undo a locked course's null
				FreePlayButton.navigation = freePlayNav;
			}
			else
			{
				UnityEngine.UI.Navigation navigation = FreePlayButton.navigation;
				navigation.selectOnDown = null;
				FreePlayButton.navigation = navigation;
			}

			// A course that cannot play championship hides all championship widgets, whatever its
			// completion state. Timed mode is hidden for it below as well.
			if (!selector.Course.CanPlayChampionship)
			{
                ChampionshipLockedText.gameObject.SetActive(false);
                ChampionshipGroup.SetActive(false);
                ChampionshipButton.gameObject.SetActive(false);
                ChampionshipDisabled.SetActive(false);
				ChampionshipModeText.gameObject.SetActive(false);
			}

			TimedModeGroup.SetActive(!GameScene.InMultiplayerGame && selector.Course.CanPlayChampionship);
            TargetTimeGroup.SetActive(hasCompletedAll);
            TargetTimeCourseInfoGroup.SetActive(hasCompletedAll);
            TimedModeLockedText.gameObject.SetActive(!hasCompletedAll);
            TimedModeText.color = (!hasCompletedAll) ? TimedModeLockedText.color : Color.white;
            bg4.color = (!hasCompletedAll) ? new Color(15f/255f, 41f/255f, 50f/255f, TimedModeLockedText.color.a) : new Color(15f/255f, 41f/255f, 50f/255f, 1f);
            image2.color = (!hasCompletedAll) ? TimedModeLockedText.color : Color.white;
			TimedModeButton.gameObject.SetActive(hasCompletedAll);
            TimedModeDisabled.gameObject.SetActive(!hasCompletedAll);
			if (hasCompletedAll)
			{
				// Splits seconds into minutes and seconds. Example: 125.7 gives minutes 2 and
				// seconds 125 - 120 = 5, shown as 2:05.
				int minutes = Mathf.FloorToInt(selector.Course.BestTime / 60f);
				int seconds = Mathf.FloorToInt(selector.Course.BestTime) - minutes * 60;
				// A best time of zero or less shows --:-- instead of a time.
				if (selector.Course.BestTime > 0)
				{
					BestTimeText.text = string.Format(Localization.Get("LOC_BestTime") + " {0}:{1:00}", minutes, seconds);
				}
				else
				{
					BestTimeText.text = Localization.Get("LOC_BestTime") + " --:--";
				}

				minutes = Mathf.FloorToInt(selector.Course.TargetTimeBronze / 60f);
				seconds = Mathf.FloorToInt(selector.Course.TargetTimeBronze) - minutes * 60;
				TargetTimeBronzeText.text = string.Format("{0}:{1:00}", minutes, seconds);

				minutes = Mathf.FloorToInt(selector.Course.TargetTimeSilver / 60f);
				seconds = Mathf.FloorToInt(selector.Course.TargetTimeSilver) - minutes * 60;
				TargetTimeSilverText.text = string.Format("{0}:{1:00}", minutes, seconds);

				minutes = Mathf.FloorToInt(selector.Course.TargetTimeGold / 60f);
				seconds = Mathf.FloorToInt(selector.Course.TargetTimeGold) - minutes * 60;
				TargetTimeGoldText.text = string.Format("{0}:{1:00}", minutes, seconds);

				TimedModeStarsText.text = string.Format("{0}/3", selector.Course.GetNumTimedModeStars());
				UnityEngine.UI.Navigation championshipNav = ChampionshipButton.navigation;
				championshipNav.selectOnDown = TimedModeButton;
				ChampionshipButton.navigation = championshipNav;
			}
			else
			{
				UnityEngine.UI.Navigation navigation = ChampionshipButton.navigation;
				navigation.selectOnDown = null;
				ChampionshipButton.navigation = navigation;
			}

            // The panel starts invisible and fades in because the target alpha is set to 1 before
            // UpdateMapUIPanel.
            CourseCanvasGroup.alpha = 0f;
            CourseCanvasGroup.gameObject.SetActive(true);

			View.DeselectAllButtons();
			if (InputHelper.IsUsingGamepad)
			{
				FreePlayButton.Select();
			}
			_coursePanelTargetAlpha = 1f;

            UpdateMapUIPanel();
        }
    }

	/// <summary>
	/// Each call starts another fade coroutine. They all move toward the same target alpha, so
	/// overlapping ones converge on it.
	/// </summary>
	void UpdateMapUIPanel()
	{
		StartCoroutine(FadeCourseInfo());
	}

	void OnCourseInfoFinishedSlideOff()
	{
		CourseCanvasGroup.gameObject.SetActive(false);
	}

	void OnCourseInfoFinishedSlideOn()
	{

	}

	/// <summary>
	/// Fades at 3 alpha per second of unscaled time, about a third of a second for a full fade, and
	/// deactivates the panel once it reaches 0.
	/// </summary>
	IEnumerator FadeCourseInfo()
	{
		while (_coursePanelTargetAlpha != CourseCanvasGroup.alpha)
		{
			CourseCanvasGroup.alpha = Mathf.MoveTowards(CourseCanvasGroup.alpha, _coursePanelTargetAlpha, Time.unscaledDeltaTime * 3f);
			yield return null;
		}
		if (_coursePanelTargetAlpha == 0f)
		{
			CourseCanvasGroup.gameObject.SetActive(false);
		}
	}

	bool UpdateCourseInfoFade()
	{
		if (_coursePanelTargetAlpha != CourseCanvasGroup.alpha)
		{
			CourseCanvasGroup.alpha = Mathf.MoveTowards(CourseCanvasGroup.alpha, _coursePanelTargetAlpha, Time.unscaledDeltaTime * 3f);
		}
		return _coursePanelTargetAlpha == CourseCanvasGroup.alpha;
	}

	/// <summary>
	/// Reloads the course selector scene.
	/// </summary>
	public void OnBack()
	{
		GameUI.PlayButtonSound();
		GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.CourseSelectorScene);
	}

	public void OnToggleQuality()
	{
		LanguagePanel.SetActive(false);

		// Cycles the quality level, stores the new level in GameData.QualityType, then updates the
		// icon and label.
		QualitySettingData.CycleQuality();
		GameData.QualityType = QualitySettingData.QualitySetting;
		GameUI.PlayButtonSound();
		SetQualityIcon();
	}

	private void SetQualityIcon()
	{
		QualityText.text = Localization.Get(QualitySettingData.GetQualityInfo().LocName);
		// Any level other than High or Medium gets the low-quality icon.
		if (QualitySettingData.QualitySetting == QualitySettingData.Setting.High)
		{
			QualityButton.sprite = HighQualityIconSource;
		}
		else if (QualitySettingData.QualitySetting == QualitySettingData.Setting.Medium)
		{
			QualityButton.sprite = MediumQualityIconSource;
		}
		else
		{
			QualityButton.sprite = LowQualityIconSource;
		}
	}

	public void OnToggleAudio()
	{
		LanguagePanel.SetActive(false);

		// Icon first, then volume, both read the flipped GameData.AudioOn.
		GameData.AudioOn = !GameData.AudioOn;
		SetAudioIcon();
		GameScene.UpdateAudioVolume();
		GameUI.PlayButtonSound();
	}

	private void SetAudioIcon()
	{
		AudioButton.sprite = (GameData.AudioOn) ? AudioOnIconSource : AudioOffIconSource;
	}

	/// <summary>
	/// Opens the info panel on its info page and hides course labels and stars so they do not
	/// overlap it.
	/// </summary>
	public void OnShowInfo()
	{
		LanguagePanel.SetActive(false);

		StatsPageContents.SetActive(false);
		InfoPanel.SetActive(true);

		for (int i = 0; i < _courseUI.Count; i++)
		{
			_courseUI[i].gameObject.SetActive(false);
		}
		if (InputHelper.IsUsingGamepad)
		{
			InfoPageBackButton.Select();
		}

		SetAllowExitToHome(false);
		GameUI.PlayButtonSound();
		StarHolder.SetActive(false);

		// Resets the idle timer so the credits wait three seconds before scrolling.
		_lastTimeDraggedCredits = Time.realtimeSinceStartup;
		CreditsText.text = Localization.Get("LOC_CreditsAndroid");
	}

	/// <summary>
	/// Back from stats returns to the info page and restores its navigation and hunt icons. Back
	/// from the info page closes the panel and brings the course labels back.
	/// </summary>
	public void OnCloseInfo()
	{
		if (StatsPageContents.activeSelf)
		{
			InfoPageContents.SetActive(true);
			StatsPageContents.SetActive(false);
			UnityEngine.UI.Navigation navigation = InfoBackButton.navigation;
			// On the info page, down from the back button leads to the stats button. OnShowStats
			// points it at reset instead.
			navigation.selectOnDown = StatsButton;
			InfoBackButton.navigation = navigation;
			if (InputHelper.IsUsingGamepad)
			{
				InfoBackButton.Select();
			}
			StatsButton.gameObject.SetActive(true);
			GiftHuntInactiveImage.transform.parent.gameObject.SetActive(true);
			PumpkinHuntInactiveImage.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			InfoPanel.SetActive(false);

			for (int i = 0; i < _courseUI.Count; i++)
			{
				_courseUI[i].gameObject.SetActive(true);
			}
			if (InputHelper.IsUsingGamepad)
			{
				OptionsButton.Select();
			}

			SetAllowExitToHome(true);
			GameUI.PlayButtonSound();
		}
		StarHolder.SetActive(true);
	}

	/// <summary>
	/// Switches the info panel to its stats page. Entries are built only the first time, or again
	/// after a reset.
	/// </summary>
	public void OnShowStats()
	{
		if (InputHelper.IsUsingGamepad)
		{
			InfoBackButton.Select();
		}
		UnityEngine.UI.Navigation navigation = InfoBackButton.navigation;
		navigation.selectOnDown = ResetStatsButton;
		InfoBackButton.navigation = navigation;

		InfoPageContents.SetActive(false);
		StatsPageContents.SetActive(true);
		StatsButton.gameObject.SetActive(false);
		GiftHuntInactiveImage.transform.parent.gameObject.SetActive(false);
		PumpkinHuntInactiveImage.transform.parent.gameObject.SetActive(false);

		if (GameUI.IsIPhoneX)
		{
			if (Screen.height > Screen.width)
			{
				// In iPhone X portrait the stats grid is scaled to 0.8 so it fits.
				StatsGrid.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			}
			else
			{
				StatsGrid.transform.localScale = Vector3.one;
			}
		}

		UpdateSecretHuntIcons();
		CreateStats();
	}

	/// <summary>
	/// Builds the stat rows once from GameData.Stats. Later calls do nothing while _stats is
	/// non-null.
	/// </summary>
	private void CreateStats()
	{
		if (_stats == null)
		{
			_stats = new List<StatsEntryUI>();
			GameData.StatsData playerStats = GameScene.Instance.GameData.Stats;
			
			//Create stats
			CreateStat("LOC_Stats_NumShots", playerStats.NumShots.ToString());
			CreateStat("LOC_Stats_NumPowerShots", playerStats.NumPowerShots.ToString());
			// Perfect shots as a share of power shots. Example: 40 of 160 gives 25.0%. Zero power
			// shots shows "0" and avoids dividing by zero.
			CreateStat("LOC_Stats_PerfectShotRatio", (playerStats.NumPowerShots > 0) ? string.Format("{0:0.0}%", playerStats.NumPerfectShots * 100f / playerStats.NumPowerShots) : "0");
			// Example: 27 putts over 9 holes gives 3.0.
			CreateStat("LOC_Stats_NumPuttsPerHole", (playerStats.HolesWon > 0) ? string.Format("{0:0.0}", (float)playerStats.NumPutts / (float)playerStats.HolesWon) : "0");
			// Integer division truncates toward zero. Example: a difference of 7 over 3 holes
			// gives 2, shown as "+2", and -7 gives -2. Zero or negative values get no plus sign.
			int avgScore = (playerStats.HolesWon > 0) ? playerStats.TotalScoreDiff / playerStats.HolesWon : 0;
			string plus = string.Empty;
			if (avgScore > 0)
			{
				plus = "+";
			}
			CreateStat("LOC_Stats_AverageScore", string.Format("{0}{1}", plus, avgScore));
			TimeSpan playedSpan = TimeSpan.FromSeconds(playerStats.TimePlayed);
			// Hours come from TotalHours so they can exceed 23. Example: 3725 s gives 1, 2 and 5.
			CreateStat("LOC_Stats_TimePlayed", string.Format(Localization.Get("LOC_Stats_TimeFormat"), (int)playedSpan.TotalHours, playedSpan.Minutes, playedSpan.Seconds));
		}
	}

	public void ResetStats()
	{
		// ResetData is passed as the popup callback and is not called here.
		GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Prompt_ResetData"), Localization.Get("LOC_ButtonYes"), Localization.Get("LOC_ButtonCancel"), ResetData);
	}

	/// <summary>
	/// Rebuilds the stats page from cleared stats, then erases and saves player data. Afterwards it
	/// refreshes the star count and each course label's lock state so the menu matches the wiped
	/// progress.
	/// </summary>
	private void ResetData()
	{
		GameScene.Instance.GameData.ResetStats();

		for (int j = _stats.Count - 1; j >= 0; j--)
		{
			Destroy(_stats[j].gameObject);
		}
		_stats = null;
		CreateStats();

		PlayerData.EraseData();
		GameScene.Instance.GameData.ResetData();
        PlayerData.Save();
		
        int numStars = GameScene.Instance.GameData.GetNumStars();
        StarsText.text = numStars.ToString();
		for (int i = 0; i < _courseUI.Count; i++)
		{
			_courseUI[i].RefreshLockedStatus();
		}
	}

	private void CreateStat(string stat, string value)
	{
		StatsEntryUI statEntry = Instantiate<StatsEntryUI>(StatsEntryPrefab);
		statEntry.name = "stat " + stat;
		_stats.Add(statEntry);
		// Assigning parent directly keeps world position, so the scale is forced back to one right
		// after.
		statEntry.transform.parent = StatsGrid.transform;
		statEntry.transform.localScale = Vector3.one;
		statEntry.Init(stat, value);
	}

	/// <summary>
	/// Makes the pumpkin hunt the active secret hunt. The winter handler below does the same for
	/// gifts.
	/// </summary>
	public void OnActivatePumpkinHunt()
	{
		SecretObjectController.ActiveSecretHunt = SecretObject.EType.Halloween2017;
		UpdateSecretHuntIcons();
	}

	public void OnActivateWinterGiftHunt()
	{
		SecretObjectController.ActiveSecretHunt = SecretObject.EType.Winter2017;
		UpdateSecretHuntIcons();
	}

	/// <summary>
	/// Hunt buttons are hidden while the stats page is open. For each hunt controller in the scene,
	/// it shows the inactive overlay when that hunt is off and the found/needed count.
	/// </summary>
	void UpdateSecretHuntIcons()
	{
		if (StatsPageContents.activeSelf)
		{
			PumpkinButton.gameObject.SetActive(false);
			GiftsButton.gameObject.SetActive(false);
		}
		else
		{
			PumpkinButton.gameObject.SetActive(true);
			GiftsButton.gameObject.SetActive(true);
		}
		
		SecretObjectController[] secretObjects = FindObjectsOfType<SecretObjectController>();
		for (int i = 0; i < secretObjects.Length; i++)
		{
			if (secretObjects[i].SecretType == SecretObject.EType.Halloween2017)
			{
				PumpkinHuntInactiveImage.gameObject.SetActive(!secretObjects[i].IsActive);
				PumpkinCount.text = string.Format("{0}/{1}", secretObjects[i].GetNumFound(), secretObjects[i].NumNeededToFind);
			}
			else if (secretObjects[i].SecretType == SecretObject.EType.Winter2017)
			{
				GiftHuntInactiveImage.gameObject.SetActive(!secretObjects[i].IsActive);
				GiftsCount.text = string.Format("{0}/{1}", secretObjects[i].GetNumFound(), secretObjects[i].NumNeededToFind);
			}
		}
		View.DeselectAllButtons();
	}

	/// <summary>
	/// Opening the language panel rebuilds its gamepad navigation a frame later and hides the
	/// leaderboard sub-buttons. Closing it shows them again if connected.
	/// </summary>
	public void OnToggleLanguage()
	{
		LanguagePanel.SetActive(!LanguagePanel.activeSelf);
		GameUI.PlayButtonSound();
		if (LanguagePanel.activeSelf)
		{
			StartCoroutine(UpdateLanguageNav());
			ShowExtraLeaderboardButtons(false);
		}
		else
		{
			UpdateGooglePlayButtons();
		}
	}

	/// <summary>
	/// Puts the current language's flag on the main button and fills the other flag slots, in array
	/// order, with every other language. Example: sprites A, B, C with B current give slot 0 A and
	/// slot 1 C. There must be at least one slot fewer than languages.
	/// </summary>
	private void SetupLanguagePanel()
	{
		string language = GameData.Language;
		int idx = 0;
		for (int i = 0; i < LanguageSprites.Length; i++)
		{
			if (LanguageSprites[i].Language == language)
			{
				LanguageButton.sprite = LanguageSprites[i].LanguageIconSource;
			}
			else
			{
				OtherLanguageButtonIcons[idx].sprite = LanguageSprites[i].LanguageIconSource;
				idx++;
			}
		}

		QualityText.text = Localization.Get(QualitySettingData.GetQualityInfo().LocName);
	}

	/// <summary>
	/// Waits one frame so the grid has laid out. It then turns each automatic navigation into
	/// explicit, keeping up and down links only within LanguageGridTV. Buttons already explicit are
	/// skipped on later openings.
	/// </summary>
	private IEnumerator UpdateLanguageNav()
	{
		yield return null;
		foreach (Image buttonIcon in OtherLanguageButtonIcons)
		{
			Button button = buttonIcon.transform.parent.GetComponent<Button>();
			Navigation navigation = button.navigation;
			if (navigation.mode == Navigation.Mode.Automatic)
			{
				navigation.selectOnRight = button.FindSelectableOnRight();
				navigation.selectOnLeft = button.FindSelectableOnLeft();
				Selectable tempSelectable = button.FindSelectableOnUp();
				if (tempSelectable != null && tempSelectable.transform.parent == LanguageGridTV)
				{
					navigation.selectOnUp = tempSelectable;
				}
				else
				{
					navigation.selectOnUp = null;
				}

				tempSelectable = button.FindSelectableOnDown();
				if (tempSelectable != null && tempSelectable.transform.parent == LanguageGridTV)
				{
					navigation.selectOnDown = tempSelectable;
				}
				else
				{
					navigation.selectOnDown = null;
				}

				navigation.mode = Navigation.Mode.Explicit;
				button.navigation = navigation;
			}
		}
	}

	/// <summary>
	/// Each of these handlers passes its zero-based slot in OtherLanguageButtonIcons to
	/// OnChangedLanguage.
	/// </summary>
	public void OnOtherLanguage1()
	{
		GameUI.PlayButtonSound();
		OnChangedLanguage(0);
	}

	public void OnOtherLanguage2()
	{
		GameUI.PlayButtonSound();
		OnChangedLanguage(1);
	}

	public void OnOtherLanguage3()
	{
		GameUI.PlayButtonSound();
		OnChangedLanguage(2);
	}

	public void OnOtherLanguage4()
	{
		GameUI.PlayButtonSound();
		OnChangedLanguage(3);
	}

	public void OnOtherLanguage5()
	{
		GameUI.PlayButtonSound();
		OnChangedLanguage(4);
	}

	public void OnOtherLanguage6()
	{
		GameUI.PlayButtonSound();
		OnChangedLanguage(5);
	}

    public void OnOtherLanguage7()
    {
        GameUI.PlayButtonSound();
        OnChangedLanguage(6);
    }

    public void OnOtherLanguage8()
    {
        GameUI.PlayButtonSound();
        OnChangedLanguage(7);
    }

    public void OnOtherLanguage9()
    {
        GameUI.PlayButtonSound();
        OnChangedLanguage(8);
    }

    public void OnOtherLanguage10()
    {
        GameUI.PlayButtonSound();
        OnChangedLanguage(9);
    }

    /// <summary>
    /// Finds the language whose flag is the clicked sprite and stores it in GameData.Language. It
    /// refills the other slots without it, then relocalizes stats entries, the cheat text and the
    /// quality label.
    /// </summary>
    private void OnChangedLanguage(int otherLanguageIdx)
	{
		LanguageButton.sprite = OtherLanguageButtonIcons[otherLanguageIdx].sprite;
		// The parameter is reused as the fill position for the remaining slots.
		otherLanguageIdx = 0;
		for (int i = 0; i < LanguageSprites.Length; i++)
		{
			if (LanguageSprites[i].LanguageIconSource == LanguageButton.sprite)
			{
				GameData.Language = LanguageSprites[i].Language;
			}
			else
			{
				OtherLanguageButtonIcons[otherLanguageIdx].sprite = LanguageSprites[i].LanguageIconSource;
				otherLanguageIdx++;
			}
		}

		if (_stats != null)
		{
			for (int i = _stats.Count - 1; i >= 0; i--)
			{
				_stats[i].UpdateLocalization();
			}
		}

		UpdateCheatUnlockText();
		SetupLanguagePanel();
	}

	void UpdateCheatUnlockText()
	{
		// The button reads as unlock while the cheat is off and as remove once it is on.
		CheatUnlockText.text = Localization.Get(!GameScene.Instance.GameData.HasUnlockedAllByCheat ? "LOC_CheatUnlock" : "LOC_CheatRemove");
	}

	public void OnToggleOptions()
	{
        Debug.Log("options,CytarenSdk.PlayVideo(WatchVideoSuc);");

		GameUI.PlayButtonSound();
		ToggleOptions();
	}

	/// <summary>
	/// Flips the options state. It starts an animation only when SubOptions rests at its previous
	/// target. Example: closed and at OptionsClosedY starts opening. Mid-animation no new coroutine
	/// starts, and the running one sees the flipped _showOptions and reverses.
	/// </summary>
	private void ToggleOptions()
	{
		// An open course panel is closed first so options and the panel are not shown together.
		if (_coursePanelTargetAlpha == 1)
		{
			OnCancelMapUI();
		}

		float targetY = (_showOptions) ? OptionsOpenY : OptionsClosedY;
		bool active = (targetY != _currentOptionsY);

		_showOptions = !_showOptions;
		InOptionsMenu = _showOptions;
		OptionsButton.image.color = new Color(1, 1, 1, 1f);
		LanguagePanel.SetActive(false);

		UpdateGooglePlayButtons();

		if (!active)
		{
			StartCoroutine(AnimateSubOptions());
		}
	}

	public void OnLeaderboardButton()
	{
		GameUI.PlayButtonSound();
		// The button toggles the social service connection. The resulting status change arrives
		// through OnConnectionStatusChanged.
		if (SocialConfig.IsConnected())
		{
			SocialConfig.Disconnect();
		}
		else
		{
			SocialConfig.Connect();
		}
		EventSystem.current.SetSelectedGameObject(null);
		LanguagePanel.SetActive(false);
	}

	public void OnLeaderboardSubButton1()
	{
		ShowLeaderboard();
		EventSystem.current.SetSelectedGameObject(null);
	}

	public void OnLeaderboardSubButton2()
	{
		ShowAchievements();
		EventSystem.current.SetSelectedGameObject(null);
	}

	/// <summary>
	/// Shows or hides the leaderboard and achievements sub-buttons. Hiding also clears the
	/// selection so focus does not stay on a hidden button.
	/// </summary>
	void ShowExtraLeaderboardButtons(bool show)
	{
		_extraLeaderboardsButtonsOpened = show;
		LeaderboardSubButton1.gameObject.SetActive(show);
		LeaderboardSubButton2.gameObject.SetActive(show);
		if (!show)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public void ShowLeaderboard()
	{
		SocialConfig.ShowLeaderboards();
	}

	public void ShowAchievements()
	{
		SocialConfig.ShowAchievements();
	}

	public void ResetAchievements()
	{
		SocialConfig.ResetAchievements();
	}

	/// <summary>
	/// With the cheat on, the button removes it and reloads the course selector. Otherwise it loads
	/// the cheat unlock scene.
	/// </summary>
	public void CheatUnlockCourses()
	{
		if (GameScene.Instance.GameData.HasUnlockedAllByCheat)
		{
			CheatRemove();
		}
		else
		{
			GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.CheatUnlockScene);
		}
	}

	public void CheatRemove()
	{
		GameScene.Instance.GameData.HasUnlockedAllByCheat = false;
		GameUI.Instance.LoadSceneWithFade(GameScene.Instance.GameData.CourseSelectorScene);
	}

	/// <summary>
	/// Waits a frame so the input that closed the panel is not taken by the returning options
	/// button. It restores the button only in the course selector and only when the panel is still
	/// closing.
	/// </summary>
	IEnumerator EnableOptionsButton()
	{
		yield return null;
		if (_inCourseSelector)
		{
			if (_coursePanelTargetAlpha < 0.5f)
			{
				OptionsButton.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Terrain clicks pass only with options closed, neither the options nor the multiplayer button
	/// focused, and in the course selector only while the options button is showing.
	/// </summary>
	public bool CanClickOnTerrain()
	{
		return !SubOptions.gameObject.activeSelf && !OptionsButtonHighlighted() && !IsButtonHighlighted(MPButton) && (!_inCourseSelector || OptionsButton.gameObject.activeSelf);
	}

	/// <summary>
	/// Slides SubOptions between its closed and open Y, turns the options icon to -45 or 0 degrees
	/// and fades the course labels opposite to the panel. At the end it sets the final visibility
	/// of options, labels and the multiplayer buttons.
	/// </summary>
	IEnumerator AnimateSubOptions()
	{
		float origY = _currentOptionsY;
		float targetSubOptionsY = OptionsOpenY;
		float origRot = OptionsIcon.rectTransform.localEulerAngles.z;
		// Brings the angle into -180..180 so the lerp takes the short way. Example: 315 becomes
		// -45.
		if (origRot > 180)
		{
			origRot -= 360;
		}
		float targetRot = (_showOptions) ? -45 : 0;
		float lerp = 0f;

        SubOptions.gameObject.SetActive (true);
        if (_showOptions)
		{
			OptionsButton.gameObject.SetActive(true);
		}
        SetAllowExitToHome(_showOptions);

		if (InputHelper.IsUsingGamepad)
		{
			OptionsButton.Select();
		}
		MPButton.gameObject.SetActive(false);
		if (_showOptions)
		{
			MPChooseCourse.SetActive(false);
		}

		do
		{
			// If _showOptions flips mid-animation, the lerp restarts from the current Y toward the
			// new target.
			float desiredSubOptionsY = (_showOptions) ? OptionsOpenY : OptionsClosedY;
			if (targetSubOptionsY != desiredSubOptionsY)
			{
				lerp = 0f;
				origY = _currentOptionsY;
				targetSubOptionsY = desiredSubOptionsY;
			}
			// Advances at 3 per second of real time, about a third of a second for a full slide.
			lerp = Mathf.MoveTowards(lerp, 1f, TimeHelper.RealTime.DeltaTime * 3f);
			OptionsIcon.rectTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(origRot, targetRot, lerp));
			_currentOptionsY = iTween.FloatInterp(origY, targetSubOptionsY, lerp, iTween.EaseType.easeInOutCubic);
			Vector2 pos = SubOptions.anchoredPosition;
			pos.y = _currentOptionsY;
			SubOptions.anchoredPosition = pos;
			CourseUIParent.alpha = Mathf.Lerp(0f, 1f, (_showOptions) ? 1f - lerp : lerp);
			yield return null;
		}
		while (_currentOptionsY != targetSubOptionsY);

		OptionsButton.image.color = new Color(1, 1, 1, (_showOptions) ? 1f : 0.5f);
		// Labels come back only when options are closed and no multiplayer screen is open.
		CourseUIParent.alpha = (!_showOptions && !_mpScreenActive) ? 1f : 0f;
		SubOptions.gameObject.SetActive (targetSubOptionsY == OptionsOpenY);

		if (!SubOptions.gameObject.activeSelf)
		{
			if (OptionsButtonHighlighted())
			{
				View.DeselectAllButtons();
			}

			if (CourseCanvasGroup.gameObject.activeSelf)
			{
				if (InputHelper.IsUsingGamepad)
				{
					FreePlayButton.Select();
				}
				OptionsButton.gameObject.SetActive(false);
			}
			
		}
		else if (InputHelper.IsUsingGamepad)
		{
			OptionsButton.Select();
		}

		// Closing options during pass-and-play or online play brings the course choice prompt
		// back.
		if (GameScene.InPassAndPlay || GameScene.InOnlineGame)
		{
			if (!_showOptions)
			{
				MPChooseCourse.SetActive(true);
			}
		}
		// The multiplayer button returns only when options are closed, multiplayer is allowed and
		// no course choice is pending.
		MPButton.gameObject.SetActive(!_showOptions && _canShowMP && !MPChooseCourse.activeSelf);
	}

	public void OnShowTouches()
	{
		GameUI.Instance.EnableTouchIndicators();
		ShowTouchesButton.gameObject.SetActive(false);
		HideTouchesButton.gameObject.SetActive(true);
		if (InputHelper.IsUsingGamepad)
		{
			HideTouchesButton.Select();
		}

		UpdateInfoPageNav();
	}

	public void OnHideTouches()
	{
		GameUI.Instance.DisableTouchIndicators();
		ShowTouchesButton.gameObject.SetActive(true);
		HideTouchesButton.gameObject.SetActive(false);
		if (InputHelper.IsUsingGamepad)
		{
			ShowTouchesButton.Select();
		}

		UpdateInfoPageNav();
	}

	/// <summary>
	/// Left from the cheat button and down from the privacy button lead to whichever touches button
	/// is visible. Right from the touches buttons leads to the cheat button only after the risky
	/// tutorial has been shown.
	/// </summary>
	private void UpdateInfoPageNav()
	{
		UnityEngine.UI.Navigation navCheat = CheatUnlockButton.navigation;
		navCheat.selectOnLeft = (!GameUI.Instance.ShowingTouches) ? ShowTouchesButton : HideTouchesButton;
		CheatUnlockButton.navigation = navCheat;

		UnityEngine.UI.Navigation navPrivacy = PrivacyButton.navigation;
		navPrivacy.selectOnDown = (!GameUI.Instance.ShowingTouches) ? ShowTouchesButton : HideTouchesButton;
		PrivacyButton.navigation = navPrivacy;

		UnityEngine.UI.Navigation navTouches = ShowTouchesButton.navigation;
		navTouches.selectOnRight = (GameData.ShownRiskyTutorial) ? CheatUnlockButton : null;
		HideTouchesButton.navigation = navTouches;
		ShowTouchesButton.navigation = navTouches;
	}

	/// <summary>
	/// Callback given to each dot in Start. It asks the menu camera to focus the item at that
	/// index.
	/// </summary>
	private void SelectDotMenuItem(int index)
	{
		MenuCamera.Instance.SelectItem(index);
	}

	public void SetSelectedDotMenuItem(int index)
	{
		DotMenu.SetSelectedIndex(index);
	}

	/// <summary>
	/// Opens the privacy policy page in the system browser. OnSupport below does the same for the
	/// support page.
	/// </summary>
	public void OnPrivacyPolicy()
	{
		Application.OpenURL("https://dradetor.com/mini-golf-forever/privacy-policy/");
	}

	public void OnSupport()
	{
		Application.OpenURL("https://dradetor.com/mini-golf-forever/support/");
	}

    /// <summary>
    /// Toggles multiplayer. When any multiplayer state is active, it clears the flags and returns
    /// to the menu. Otherwise it opens the match screen on the mode choice, closes options, starts
    /// the blur wait, clears mode flags and requests the match list.
    /// </summary>
    public void OnMultiplayerPressed()
    {
        GameUI.PlayButtonSound();

        if (GameScene.InMultiplayerGame || _mpScreenActive || MPChooseCourse.activeSelf)
        {
            GameScene.InPassAndPlay = false;
			GameScene.InOnlineGame = false;
            GameScene.WatchingReplay = false;
            DismissMPButton.gameObject.SetActive(true);
            DismissMP();
            MPChooseCourse.SetActive(false);
            UpdateGameType();
			OnCancelMapUI();
			OptionsButton.gameObject.SetActive(true);
        }
        else
        {
        	MPGamesListGroup.SetActive(true);

			DotMenu.gameObject.SetActive(false);
			StarHolder.SetActive(false);

			MPScreen.SetActive(true);
			MPGameInfoGroup.SetActive(true);
			MPGameInfoContentsGroup.SetActive(false);
			GetMatchInfoPrompt.text = Localization.Get("LOC_MultiplayerMatchInfoPrompt");

			// Set before AnimateMPScreen starts so the coroutine aims at the blurred target.
			_mpScreenActive = true;
			MPChooseModeGroup.SetActive(true);
			MPChooseNumPlayersGroup.SetActive(false);

			if (_showOptions)
			{
				ToggleOptions();
			}
			OptionsButton.gameObject.SetActive(false);

            StartCoroutine(AnimateMPScreen());

            MPChooseCourse.SetActive(false);
            GameScene.InPassAndPlay = false;
			GameScene.InOnlineGame = false;
            GameScene.WatchingReplay = false;
            UpdateGameType();
			OnCancelMapUI();
			DismissMPButton.gameObject.SetActive(true);
			MPButton.gameObject.SetActive(false);

			RefreshMatches();
			View.DeselectAllButtons();
			// The dismiss button gets focus so a gamepad user can leave straight away.
			DismissMPButton.Select();
        }
    }

	/// <summary>
	/// Clears the list and, when connected, shows the spinner and requests matches. The results
	/// arrive later in OnMatchDataLoaded. When not connected, the spinner is hidden and the list
	/// stays empty.
	/// </summary>
	public void RefreshMatches()
	{
		//destroy current
		for (int i = 0; i < _mpGameButtons.Count; i++)
		{
			Destroy(_mpGameButtons[i].gameObject);
		}
		_mpGameButtons.Clear();
		MPGameInfoContentsGroup.SetActive(false);
		GetMatchInfoPrompt.text = Localization.Get("LOC_MultiplayerMatchInfoPrompt");

		if (SocialConfig.IsConnected())
		{
			MPGamesSpinner.SetActive(true);
			RefreshMatchesButton.gameObject.SetActive(false);
			Multiplayer.LoadMatches();
		}
		else
		{
			MPGamesSpinner.SetActive(false);
		}
	}

	/// <summary>
	/// Leaves multiplayer entirely. Championship mode and both multiplayer flags are cleared and
	/// the multiplayer button comes back.
	/// </summary>
	public void OnDismissMultiplayer()
	{
		GameUI.PlayButtonSound();
		GameScene.Instance.InChampionshipMode = false;
		GameScene.InOnlineGame = false;
		DismissMP();
		DismissMPButton.gameObject.SetActive(false);
		MPButton.gameObject.SetActive(true);
		MPChooseCourse.SetActive(false);
		GameScene.InPassAndPlay = false;
		GameScene.InOnlineGame = false;
	}

	private void DismissMP()
	{
		// Cleared before AnimateMPScreen starts so the coroutine waits for blur 0 and then shows
		// the labels.
		_mpScreenActive = false;

		View.DeselectAllButtons();
		StartCoroutine(AnimateMPScreen());

		MPScreen.SetActive(false);
		MPGameInfoGroup.SetActive(false);

		DotMenu.gameObject.SetActive(true);
		StarHolder.SetActive(true);
        // The multiplayer button stays hidden while a course choice is pending, so the callers'
        // order of setting MPChooseCourse matters.
        MPButton.gameObject.SetActive(!MPChooseCourse.activeSelf);
    }

	/// <summary>
	/// Does not change blurSize. It waits each frame until blurSize equals 2 while the screen is
	/// open, or 0 when it is closed, re-reading the target every frame. It then sets course label
	/// alpha and, on close, shows the options button.
	/// </summary>
	private IEnumerator AnimateMPScreen()
	{
		BlurOptimized blur = FindObjectOfType<BlurOptimized>();
		float targetBlur = (!_mpScreenActive) ? 0f : 2f;
		do
		{
			yield return null;
            targetBlur = (!_mpScreenActive) ? 0f : 2f;
		}
		while (blur.blurSize != targetBlur);

		CourseUIParent.alpha = (!_mpScreenActive) ? 1f : 0f;

		if (!_mpScreenActive)
		{
			OptionsButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Chooses pass-and-play and moves the screen from mode choice to player count. The match list
	/// and info are hidden.
	/// </summary>
	public void OnOfflinePlayPressed()
	{
		GameUI.PlayButtonSound();
		GameScene.InPassAndPlay = true;
		GameScene.InOnlineGame = false;
		GameScene.WatchingReplay = false;
		MPChooseModeGroup.SetActive(false);
		MPChooseNumPlayersGroup.SetActive(true);
		MPGameInfoGroup.SetActive(false);
		UpdateGameType();
		MPGamesListGroup.SetActive(false);
		DismissMPButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sets the player count and goes to course choice. MPChooseCourse is activated before
	/// DismissMP so the multiplayer button stays hidden. The 2, 3 and 4 player handlers follow the
	/// same steps.
	/// </summary>
	public void On1PlayersChosen()
	{
		GameUI.PlayButtonSound();
		GameScene.NumPlayers = 1;
		MPChooseCourse.SetActive(true);
        DotMenu.gameObject.SetActive(true);
        StarHolder.SetActive(true);
		DismissMP();
	}

	public void On2PlayersChosen()
	{
		GameUI.PlayButtonSound();
		GameScene.NumPlayers = 2;
		MPChooseCourse.SetActive(true);
        DotMenu.gameObject.SetActive(true);
        StarHolder.SetActive(true);
        DismissMP();
	}

	public void On3PlayersChosen()
	{
		GameUI.PlayButtonSound();
		GameScene.NumPlayers = 3;
		MPChooseCourse.SetActive(true);
        DotMenu.gameObject.SetActive(true);
        StarHolder.SetActive(true);
        DismissMP();
	}

	public void On4PlayersChosen()
	{
		GameUI.PlayButtonSound();
		GameScene.NumPlayers = 4;
		MPChooseCourse.SetActive(true);
        DotMenu.gameObject.SetActive(true);
        StarHolder.SetActive(true);
        DismissMP();
	}

	public void OnOnlinePlayPressed()
	{
		// Starting an online match reports back through OnMatchFound.
		Multiplayer.StartMatch();
		GameUI.PlayButtonSound();
	}

	/// <summary>
	/// With neither flag set, the label keeps its previous text.
	/// </summary>
	void UpdateGameType()
	{
		if (GameScene.InPassAndPlay)
		{
			MPGameTypeText.text = Localization.Get("LOC_MultiplayerOfflineActive");
		}
		else if (GameScene.InOnlineGame)
		{
			MPGameTypeText.text = Localization.Get("LOC_MultiplayerOnlineActive");
		}
	}

	/// <summary>
	/// Rebuilds one button per loaded match and stops the spinner. If an auto-play id is set, it
	/// starts that match directly, but only when it is active and it is the local player's turn.
	/// </summary>
	void OnMatchDataLoaded()
	{
		for (int i = 0; i < _mpGameButtons.Count; i++)
		{
			Destroy(_mpGameButtons[i].gameObject);
		}
		_mpGameButtons.Clear();

		MPGamesSpinner.SetActive(false);
		RefreshMatchesButton.gameObject.SetActive(true);

		List<MatchData> matches = Multiplayer.Matches;
		int matchesCount = matches.Count;
		for (int i = 0; i < matchesCount; i++)
		{
			MPGameButton gameButton = Instantiate<MPGameButton>(MPGameButtonPrefab);
			gameButton.transform.SetParent(MPGamesHolder.transform, false);
			gameButton.transform.localPosition = Vector3.zero;
			gameButton.transform.localScale = Vector3.one;
			_mpGameButtons.Add(gameButton);
            gameButton.Init(matches[i]);
		}

		if (!string.IsNullOrEmpty(Multiplayer.MatchIdToAutoPlay))
		{
			for (int i = 0; i < matchesCount; i++)
			{
				MatchData data = matches[i];
				if (data != null && data.Match != null && data.Match.Id == Multiplayer.MatchIdToAutoPlay && data.IsLocalPlayerTurn && data.Match.Status == UM_TBM_MatchStatus.Active)
				{
					PlayMatch(data);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Clears the list and match info while match data reloads. OnMatchDataLoaded fills them again.
	/// </summary>
	void OnMatchBeginUpdating()
	{
		MPGameInfoContentsGroup.SetActive(false);
		GetMatchInfoPrompt.text = Localization.Get("LOC_MultiplayerMatchInfoPrompt");

		MPGamesSpinner.SetActive(true);
		for (int i = 0; i < _mpGameButtons.Count; i++)
		{
			Destroy(_mpGameButtons[i].gameObject);
		}
		_mpGameButtons.Clear();
	}

	/// <summary>
	/// Ended matches are ignored. A match with data is played only on the local turn. A match with
	/// raw bytes but no parsed data waits for its update. Any other match is new: it enters online
	/// championship, stores the match as current and opens course choice, which OnChampionship
	/// completes.
	/// </summary>
	void OnMatchFound(MatchData match)
	{
		if (match.Match.Status == UM_TBM_MatchStatus.Ended)
		{
			return;
		}
		if (match.HasData())
		{
			if (!match.IsLocalPlayerTurn)
			{
				return;
			}
			PlayMatch(match);
		}
		else
		{
			if (match.Match.Data != null && match.Match.Data.Length > 0)
			{
				//should only wait for match to be updated
				return;
			}

	        MPChooseCourse.SetActive(true);
	        GameScene.InOnlineGame = true;
			GameScene.InPassAndPlay = false;
	        DismissMP();
	        UpdateGameType();
			GameScene.Instance.InChampionshipMode = true;
			GameScene.Instance.GameData.StartChampMode();
	        Multiplayer.CurrentMatch = match;
			DotMenu.gameObject.SetActive(true);
			StarHolder.SetActive(true);
			DismissMPButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Highlights the clicked match button by changing normal colours and shows both score boards.
	/// It then sets the prompt text and decides whether play, wait or neither button shows.
	/// </summary>
	void OnShowMatchInfo(MatchData match, MPGameButton button)
	{
		_selectedMatch = match;
		for (int i = 0; i < _mpGameButtons.Count; i++)
		{
			ColorBlock cb = _mpGameButtons[i].Button.colors;
			if (_mpGameButtons[i] == button)
			{
				cb.normalColor = _mpGameButtons[i].SelectedColor;
			}
			else
			{
				cb.normalColor = _mpGameButtons[i].NormalColor;
			}
			_mpGameButtons[i].Button.colors = cb;
		}

		MPGameInfoContentsGroup.SetActive(true);
		// Copies match scores into player info before the boards read PlayerData.
		match.CopyIntoPlayerInfo();
		YourMPGameParBoard.ShowTotalScores = true;
		TheirMPGameParBoard.ShowTotalScores = true;
		// A course of -1 (not yet chosen) or one beyond the local course list hides both boards.
		if (match.Course == -1 || match.Course >= GameScene.Instance.GameData.Courses.Length)
		{
			YourMPGameParBoard.gameObject.SetActive(false);
			TheirMPGameParBoard.gameObject.SetActive(false);
		}
		else
		{
			YourMPGameParBoard.gameObject.SetActive(true);
			TheirMPGameParBoard.gameObject.SetActive(true);
			YourMPGameParBoard.UpdateForPlayerCourse(match.PlayerData[match.LocalPlayerIdx].Player, GameScene.Instance.GameData.Courses[match.Course]);

			if (!match.WaitForOpponent && match.NumPlayers > 1)
			{
				TheirMPGameParBoard.UpdateForPlayerCourse(match.PlayerData[match.OpponentPlayerIdx].Player, GameScene.Instance.GameData.Courses[match.Course]);
			}
			else
			{
				// Without a real opponent, the board shows a "..." placeholder. Every hole of that
				// course in GameData gets ScoreThisRound 0 first, so the placeholder board shows
				// no scores.
				PlayerInfo dummyPlayer = new PlayerInfo();
				dummyPlayer.PlayerName = "...";
				CourseData course = GameScene.Instance.GameData.Courses[match.Course];
				foreach (var hole in course.Holes)
				{
					hole.ScoreThisRound = 0;
				}

				TheirMPGameParBoard.UpdateForPlayerCourse(dummyPlayer, course);
			}
		}
       
		
		if (_selectedMatch.IsLocalPlayerTurn && _selectedMatch.HasData() == false)
		{
			GetMatchInfoPrompt.text = Localization.Get("LOC_MultiplayerChooseCourse");
			MPMatchNameText.text = Localization.Get("LOC_MultiplayerMatchInfo");
		}
		else
		{
			GetMatchInfoPrompt.text = string.Empty;
			if (match.Course == -1 || match.Course >= GameScene.Instance.GameData.Courses.Length)
			{
				MPMatchNameText.text = Localization.Get("LOC_MultiplayerMatchInfo");
			}
			else
			{
				MPMatchNameText.text = Localization.Get(GameScene.Instance.GameData.Courses[match.Course].Name);
			}
		}

		// Ended matches and disconnected opponents get no action button. The local turn with data,
		// or with no course chosen yet, gets play. Any other case gets wait.
		if (_selectedMatch.Match != null && _selectedMatch.Match.Status == UM_TBM_MatchStatus.Ended)
		{
			WaitForMatchButton.gameObject.SetActive(false);
			PlayMatchButton.gameObject.SetActive(false);
		}
		else if (_selectedMatch.Match != null && _selectedMatch.Match.Competitor != null && _selectedMatch.Match.Competitor.Outcome == UM_TBM_Outcome.Disconnected)
		{
			WaitForMatchButton.gameObject.SetActive(false);
			PlayMatchButton.gameObject.SetActive(false);
		}
		else if (_selectedMatch.IsLocalPlayerTurn && (_selectedMatch.HasData() || _selectedMatch.Course == -1))
		{
			WaitForMatchButton.gameObject.SetActive(false);
			PlayMatchButton.gameObject.SetActive(true);
		}
		else
		{
			WaitForMatchButton.gameObject.SetActive(true);
			PlayMatchButton.gameObject.SetActive(false);
		}
	}

	public void OnPlayMatch()
	{
		PlayMatch(_selectedMatch);
	}

	/// <summary>
	/// Starts the match when it is the local turn. With data it resumes at the next hole, or at an
	/// opponent replay. Without data it raises OnMatchFound so course choice opens. A null match or
	/// an opponent's turn does nothing.
	/// </summary>
	void PlayMatch(MatchData match)
	{
		if (match != null)
		{
			if (match.Match.IsLocalPlayerTurn)
			{
				GameScene.Instance.InChampionshipMode = true;
				GameScene.Instance.GameData.StartChampMode();
				if (match.HasData())
				{
					// A course index beyond the local list, or a course without championship,
					// stops with an incompatibility popup.
					if (match.Course >= GameScene.Instance.GameData.Courses.Length || GameScene.Instance.GameData.Courses[match.Course].CanPlayChampionship == false)
					{
						GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerIncompatible"), "LOC_ButtonYes", "LOC_ButtonOK");
						return;
					}
					CourseData course = GameScene.Instance.GameData.Courses[match.Course];
					// NextHoleToPlay counts from 1, and holes are indexed from 0. A hole at or
					// beyond HOLES_PER_MATCH loads nothing.
					int holeToPlay = match.NextHoleToPlay - 1;
					//multiplayer can only be played for 9-hole courses.
					if (holeToPlay < GameScene.HOLES_PER_MATCH)
					{
						GameScene.InOnlineGame = true;
						GameScene.InPassAndPlay = false;
						GameScene.Instance.InChampionshipMode = true;
						Multiplayer.PlayMatch(match);
						if (holeToPlay > 0)
						{
							// Example: NextHoleToPlay 4 gives hole 3. If the local score there is
							// 0 and the opponent's is above 0, the opponent becomes current,
							// WatchingReplay is set and Holes[2] loads.
							if (match.PlayerData[match.LocalPlayerIdx].Turns[holeToPlay].Score == 0 && match.PlayerData[match.OpponentPlayerIdx].Turns[holeToPlay].Score > 0)
							{
								//playing back opponent's replay
								GameScene.CurrentPlayerIdx = Multiplayer.CurrentMatch.OpponentPlayerIdx;
								GameScene.WatchingReplay = true;
								//back up a hole
								holeToPlay -= 1;
							}
						}
						else
						{
							// On the first hole there is nothing to back up to. A scored opponent
							// turn only switches to watching the replay.
							if (match.PlayerData[match.OpponentPlayerIdx].Turns[0].Score > 0)
							{
								//playing back opponent's replay
								GameScene.CurrentPlayerIdx = Multiplayer.CurrentMatch.OpponentPlayerIdx;
								GameScene.WatchingReplay = true;
							}
						}
						GameUI.Instance.LoadSceneWithFade(course.Holes[holeToPlay].Scene);
					}
				}
				else
				{
					if (Multiplayer.OnMatchFound != null)
					{
						Multiplayer.OnMatchFound(match);
					}
				}
			}
		}
	}

	public void OnQuitMatch()
	{
		if (_selectedMatch != null)
		{
			// QuitGame runs through the popup callback, not here.
			GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo", QuitGame);
		}
	}

	/// <summary>
	/// Quits in turn, naming the competitor, or out of turn depending on whose turn it is. It then
	/// removes the match and refreshes the list after 0.3 s of real time.
	/// </summary>
	void QuitGame()
	{
		if (_selectedMatch.Match.IsLocalPlayerTurn)
		{
			_selectedMatch.Match.QuitInTurn(_selectedMatch.Match.Competitor);
		}
		else
		{
			_selectedMatch.Match.QuitOutOfTurn();
		}
		_selectedMatch.Match.Remove();
		StartCoroutine(WaitToRefreshMatches());
	}

	IEnumerator WaitToRefreshMatches()
	{
		yield return new WaitForSecondsRealtime(0.3f);
		RefreshMatches();
	}

	public void OnMiscButtonPressed()
	{
		// Same connection toggle as the leaderboard button, without the button sound or closing
		// the language panel.
		if (SocialConfig.IsConnected())
		{
			SocialConfig.Disconnect();
		}
		else
		{
			SocialConfig.Connect();
		}
		EventSystem.current.SetSelectedGameObject(null);
	}

	/// <summary>
	/// The online play button is usable and fully opaque only while connected. Down from the
	/// dismiss button leads to whichever play button can be used.
	/// </summary>
	void OnConnectionStatusChanged()
	{
		PlayOnlineButton.interactable = SocialConfig.IsConnected();
		UnityEngine.UI.Navigation navigation = DismissMPButton.navigation;
		navigation.selectOnDown = (!SocialConfig.IsConnected()) ? PlayOfflineButton : PlayOnlineButton;
		DismissMPButton.navigation = navigation;

		PlayOnlineButtonGroup.alpha = (!SocialConfig.IsConnected()) ? 0.5f : 1f;
		AwaitingConnectionText.gameObject.SetActive(!SocialConfig.IsConnected());
		
		// Connecting while the match screen is open reloads the list after a short real-time
		// delay.
		if (SocialConfig.IsConnected() && _mpScreenActive)
		{
			StartCoroutine(WaitToRefreshMatches());
		}

		UpdateGooglePlayButtons();
	}

	/// <summary>
	/// The leaderboard icon shows connection state, and the sub-buttons appear only while
	/// connected.
	/// </summary>
	void UpdateGooglePlayButtons()
	{
        LeaderboardButtonImage.sprite = (!SocialConfig.IsConnected()) ? GooglePlayDisconnectIconSource : GooglePlayConnectedIconSource;

		if (SocialConfig.IsConnected())
		{
			ShowExtraLeaderboardButtons(true);
		}
		else
		{
			ShowExtraLeaderboardButtons(false);
		}
	}
}
