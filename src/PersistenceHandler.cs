using UnityEngine;


/// <summary>
/// Single persistent object holding music playback and saved preferences, reached through instance.
/// </summary>
public class PersistenceHandler : MonoBehaviour
{
	public const string prefsKeyMusicEnabled = "MusicEnabled";
	public const string prefsKeyExtendedGameMode = "ExtendedGameMode";
	
	public UIInteractivePanel 	musicPlayer;
	public bool 				musicEnabled;			// true, if user wants background music 	
	public bool 				titleScreenShown;		// true, if the title screen has already been shown, so no need to do it again
	public bool					allowOnline;			// true, if user has allowed game center to be used
	public bool					extendedGameMode;		// true, if we want the game mode with big level graphics	
	
	public AudioClip musicInMenuTrackToPlay;
	public AudioClip musicInGameTrackToPlay;
		
	// private instance vars
	
	private AudioClip nextTrack;		// the next music track to play
	private float nextVolume;			// volume for that track
	private bool _musicPaused;

	// singleton accessor - attaches itself to the only persistent object in the scene
	
	private static PersistenceHandler _instance;

	public static PersistenceHandler instance 
	{
		get 
		{
			// Looked up on first access and cached. It stays null, with a log, when no such object
			// exists in the scene.
			if (_instance == null)
			{
                _instance = FindObjectOfType(typeof(PersistenceHandler)) as PersistenceHandler;
                if(_instance == null)
                	Debug.Log("PersistenceHandler: no instance found in scene");
			}
			return _instance;
		}
	}

	void Awake() 
	{
		// music only started once, never restarted for different scenes	
		DontDestroyOnLoad(this);
		
		musicPlayer = gameObject.GetComponent<UIInteractivePanel>();
		if ( musicPlayer == null ) throw new System.Exception("PersistenceHandler: Musicplayer pseudopanel not found !!!");
		
		// Missing keys give music on and extended mode off.
		musicEnabled   		= (PlayerPrefs.GetInt(prefsKeyMusicEnabled,1) != 0);
		extendedGameMode    = (PlayerPrefs.GetInt(prefsKeyExtendedGameMode,0) != 0);
	}

	// MusicPlayer Functions
	
	// set function for the music controller
	
	public AudioClip musicTrack 
	{
		get { return audio.clip; }
		set { audio.clip = value; }
	}
	
	public void MusicPause()
	{
		// Only a clip that is actually playing is marked paused, so MusicUnpause ignores clips
		// stopped by other means.
		if (audio.isPlaying) {
			_musicPaused = true;
			audio.Pause();
		}
	}
	
	public void MusicUnpause()
	{
		if (musicPaused){
			_musicPaused = false;
			audio.Play();
		}
	}
	
	public bool musicPaused 
	{
		get { return _musicPaused; }
	}
	
	public void MusicFadeIn()
	{
		if ( !_musicPaused && audio.clip != null && !audio.isPlaying)
		{
			// Clearing nextTrack means a later fade-out ends in silence instead of chaining to a
			// queued track.
			nextTrack = null;
			MusicFade(true);
		}
	}
	
	public void MusicFadeOut()
	{
		if ( audio.clip != null && audio.isPlaying) MusicFade(false);
	}
	
	private void MusicFade(bool fadeIn) {
		if (fadeIn) {
			audio.Play();
			musicPlayer.Reveal();
		}
		else {
			// The delegate must be attached before Hide so it fires when this hide transition
			// completes.
			musicPlayer.AddTempTransitionDelegate(OnMusicFadeOutDone);
			musicPlayer.Hide();
		}
	}
	
	private void OnMusicFadeInDone(UIPanelBase panel, EZTransition trans) {
	}
	
	private void OnMusicFadeOutDone(UIPanelBase panel, EZTransition trans) {
		audio.Stop();
		// A null nextTrack leaves no clip loaded.
		audio.clip = nextTrack;
		
		if (nextTrack != null)
			MusicFade (true);		// fade in the next track ...
	}
	
	private static void LockKeyboardOrientationLandscape() 
	{
	    TouchScreenKeyboard.autorotateToPortraitUpsideDown = false;
    	TouchScreenKeyboard.autorotateToPortrait = false;
    	TouchScreenKeyboard.autorotateToLandscapeRight = true;
    	TouchScreenKeyboard.autorotateToLandscapeLeft = true;
	}

	private static void LockKeyboardOrientation() 
	{
	    TouchScreenKeyboard.autorotateToLandscapeRight = false;
    	TouchScreenKeyboard.autorotateToLandscapeLeft = false;
    	TouchScreenKeyboard.autorotateToPortraitUpsideDown = false;
	    TouchScreenKeyboard.autorotateToPortrait = false;
	}

}
