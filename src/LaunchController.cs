/*
 * Drives the launch menu. Awake finds the UI manager, the panel handlers and the persistent
 * handler, creating that one from a prefab if none exists, and throws on any missing piece. Start
 * builds a GameScore, syncs mode, name and music from the persistent handler and shows the main
 * menu. Button handlers switch panels and toggle mode and music, persisting both to PlayerPrefs.
 * OnStartGamePressed loads the game scene.
 */
using System;
using UnityEngine;

public class LaunchController : MonoBehaviour
{
	const string ScoreOnlineBrowseURL = "http://www.flyinggame.example/scores?id={0}&name={1}";
	const string GameWebsiteURL = "http://www.flyinggame.example";
	const string FullVersionURL = "http://www.flyinggame.example";

	/// <summary>
	/// Instantiated only when no PersistenceHandler instance exists yet, so the existing one is
	/// reused otherwise.
	/// </summary>
	public GameObject eternalFlamePrefab;
	public UITextField playerTextField;
	public UIRadioBtn classicModeButton, extendedModeButton;
	public string gameSceneName = "scene_Game";

	private UIManager ezGuiCtrl;
	public UIPanelManager panelManager;
	public UIPanel mainMenuPanel;

	private ScorePanelHandler scorePanelCtrl;
	private AboutPanelHandler aboutPanelCtrl;
	private HelpPanelHandler helpPanelCtrl;
	public UIStateToggleBtn musicOnOffButton;

	PersistenceHandler eternalFlame;
	GameScore launchScore;
	bool _extendedGameMode = false;

	AudioSource defaultButtonAudio;

	void Awake()
	{
		Input.multiTouchEnabled = false;
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// Set up  ezGui environment
		ezGuiCtrl = GameObject.FindObjectOfType(typeof(UIManager)) as UIManager;
		if (ezGuiCtrl==null) { throw new System.Exception("LaunchController: ezGui-UIManager not found !!!"); }
		if (panelManager==null) { throw new System.Exception("LaunchController: ezGui-PanelManager(s) not found !!!"); }

		scorePanelCtrl = ezGuiCtrl.GetComponentInChildren<ScorePanelHandler>();
		aboutPanelCtrl = ezGuiCtrl.GetComponentInChildren<AboutPanelHandler>();
		helpPanelCtrl = ezGuiCtrl.GetComponentInChildren<HelpPanelHandler>();

		if (scorePanelCtrl==null || aboutPanelCtrl == null || helpPanelCtrl == null)
		{
			throw new System.Exception("LaunchController: some panelCtrls where not found !!!");
		}

		// Game etrnal flame controller
		if (PersistenceHandler.instance == null)
			Instantiate(eternalFlamePrefab);
		eternalFlame = PersistenceHandler.instance;
		if (eternalFlame==null) { throw new System.Exception("LaunchController: Persistent DataHandler not found !!!"); }

		if (mainMenuPanel==null) { throw new System.Exception("LaunchController: mainMenupanel not set !!!"); }
		if (musicOnOffButton==null || classicModeButton==null || extendedModeButton==null) { throw new System.Exception("LaunchController: buttons not set up correctly..."); }

		if (ezGuiCtrl.uiCameras.Length>0)
		{
			// Every button gets the first UI camera's AudioSource as its click sound, if that
			// camera has one.
			defaultButtonAudio = ezGuiCtrl.uiCameras[0].camera.audio;
			if (defaultButtonAudio)
			{
				UIButton[] buttons = ezGuiCtrl.GetComponentsInChildren<UIButton>();
				foreach (UIButton button in buttons)
				{
					button.soundOnClick = defaultButtonAudio;
				}
			}
		}
	}

	// Use this for initialization
	public void Start()
	{
		launchScore = new GameScore();
		// Must follow creating launchScore, because the setter switches its mode.
		extendedGameMode = eternalFlame.extendedGameMode;
		scorePanelCtrl.gameScore = launchScore;

		playerName = launchScore.playerName;

		musicOnOffButton.SetToggleState( (eternalFlame.musicEnabled)? 0 : 1);
		if (eternalFlame.musicEnabled)
		{
			eternalFlame.musicTrack = eternalFlame.musicInMenuTrackToPlay;
			eternalFlame.MusicFadeIn();
		}
		panelManager.BringIn(mainMenuPanel);
	}

	public string playerName
	{
		get
		{
			// An empty field is refilled from the score's name and then from DefaultName, so the
			// getter never returns empty.
			if (String.IsNullOrEmpty(playerTextField.Text))
			{
				playerTextField.Text = launchScore.playerName;
				if (String.IsNullOrEmpty(playerTextField.Text))
					playerTextField.Text = GameScore.DefaultName;
			}
			return playerTextField.Text;
		}
		set
		{
			playerTextField.Text = value;
		}
	}

	public bool extendedGameMode
	{
		get { return _extendedGameMode; }
		set
		{
			// Also writes the persistent handler, so the mode carries into the game scene; setting
			// launchScore.mode saves and reloads local scores.
			_extendedGameMode = eternalFlame.extendedGameMode = value;
			if (_extendedGameMode)
			{
				this.launchScore.mode = GameScore.modeTag.Extended;
				this.classicModeButton.Value = false;
				this.extendedModeButton.Value = true;
			}
			else
			{
				this.launchScore.mode = GameScore.modeTag.Classic;
				this.extendedModeButton.Value = false;
				this.classicModeButton.Value = true;
			}
		}
	}

	public void OnStartGamePressed()
	{
		// The setter may truncate to 20 characters, turn the deleter name into DefaultName, or
		// ignore a case-only change; any mismatch rewrites the field and does not start. Only a
		// name that reads back unchanged loads the scene.
		launchScore.playerName = playerName;
		if (launchScore.playerName != playerName)
		{
			playerName = launchScore.playerName;
		}
		else
		{
			panelManager.BringInImmediate("guiLoadingScreenPanel");
			
			eternalFlame.MusicFadeOut();
			Application.LoadLevel(gameSceneName);
		}
	}

	public void OnPlayerEditPressed()
	{
		if (defaultButtonAudio)
			defaultButtonAudio.PlayOneShot(defaultButtonAudio.clip);
		UIManager.instance.FocusObject = playerTextField;
	}
	
	public void OnGameModeButtonPressed()
	{
		// The extended button's value picks the mode, and the setter updates both radio buttons.
		extendedGameMode = extendedModeButton.Value;
		PlayerPrefs.SetInt(PersistenceHandler.prefsKeyExtendedGameMode, (_extendedGameMode)? 1 : 0);
		Debug.Log("Gamemode switched to "+launchScore.mode);
	}

	public void OnHighScoresPressed()
	{
		scorePanelCtrl.gameScore = launchScore;
		scorePanelCtrl.mode = ScorePanelHandler.modeTag.Local;
		panelManager.BringIn(scorePanelCtrl.panel);
	}
	
	public void OnScorePanelQuitPressed()
	{
		panelManager.BringIn(mainMenuPanel);
	}

	public void OnAboutPressed()
	{
		panelManager.BringIn(aboutPanelCtrl.panel);
	}
	
	public void OnAboutPanelQuitPressed()
	{
		panelManager.BringIn(mainMenuPanel);
	}

	public void OnHelpPressed()
	{
		panelManager.BringIn(helpPanelCtrl.panel);
	}
	
	public void OnHelpPanelQuitPressed()
	{
		panelManager.BringIn(mainMenuPanel);
	}

	public void OnExitButtonPressed()
	{
		Debug.Log("User pressed exit on main panel, exiting...");
		Application.Quit();
	}

	public void OnMusicOnOffButtonPressed()
	{
		// State 0 means on, matching the mapping in Start.
		if (musicOnOffButton.StateNum==0)
		{
			eternalFlame.musicEnabled = true;
			eternalFlame.musicTrack = eternalFlame.musicInMenuTrackToPlay;
			eternalFlame.MusicFadeIn();
		}
		else
		{
			eternalFlame.musicEnabled = false;
			eternalFlame.MusicFadeOut();
		}
		PlayerPrefs.SetInt(PersistenceHandler.prefsKeyMusicEnabled, (eternalFlame.musicEnabled)? 1 : 0);
	}

	public void OnTitlePanelPressed()
	{
		panelManager.BringIn(mainMenuPanel);
	}

	public void OnOpenGameWebsitePressed()
	{
		if (Application.internetReachability!=NetworkReachability.NotReachable)
			Application.OpenURL(GameWebsiteURL);
	}
}
