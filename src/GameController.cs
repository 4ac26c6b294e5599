/*
 * Runs a round-based catapult-and-flight game as a single scene controller: Awake checks the scene
 * setup and throws on anything missing, Start measures the camera view and spawns level items, and
 * Update advances a state machine one step per frame. Pointer presses, GUI buttons and the public
 * On... callbacks move the state through init, ready, launched, flying, crashed or landed, and
 * results. Coroutines spawn birds, spawn level items ahead of the camera, and push score, distance
 * and energy to GameGUIHandler. Spawned objects are parented under root GameObjects, so restarts
 * and turn cleanup can destroy them by walking each root's children.
 */
using UnityEngine;

/// <summary>
/// Awake fetches ItemArrayHandler with GetComponent on this same object, so it must be present
/// here.
/// </summary>
[RequireComponent(typeof(ItemArrayHandler))]
public class GameController : MonoBehaviour {

    #region GameSingleton

    private static GameController _instance = null;
    public static GameController instance
    {
        get {
            // The lookup is lazy and repeats on every access while nothing is found; each failed
            // lookup logs a message and returns null.
            if(_instance == null) {
                _instance = FindObjectOfType(typeof(GameController)) as GameController;
                if(_instance == null)
                    Debug.Log("GameController: Could not locate an GameController object. You have to have exactly one GameController in the scene.");
            }
            
            return _instance;
        }
    }

    #endregion

    #region GameConfiguration
    /// <summary>
    /// This is the z plane the game is played on. The camera edge properties pass worldZPos minus
    /// the camera's z as the depth to ScreenToWorldPoint.
    /// </summary>
    public float worldZPos = 0.0f;
    /// <summary>
    /// This is the energy each press asks for. FlapWings receives only the fraction actually
    /// granted: with 4 energy left, 4 / 10 = 0.4.
    /// </summary>
    public float energyPerWingFlap = 10.0f;
    public float energyRecoveryRate = 1.0f;
    /// <summary>
    /// Recovery per second blends from energyRecoveryRate toward this ceiling over
    /// energyRecoveryGraceTime seconds after the last flap (see Update, PinguFlying).
    /// </summary>
    public float energyRecoveryRateCeiling = 3.0f;
    public float energyRecoveryGraceTime = 3.0f;
    public float worldFloor;
    public float distanceScale = 5.0f;
    public float worldWidth = 20.0f;
    /// <summary>
    /// This scales the bird spawn frequency (see BirdLauncher). birdMaxCount caps the birds spawned
    /// per game, and in extended mode every turboBirdRate-th bird is a turbo bird.
    /// </summary>
    public int birdBirthRate = 4;
    public int birdMaxCount = 20;
    public int turboBirdRate = 3;
    public GameObject pinguPrefab = null;
    public GameObject pinguDeathPrefab = null;
    public GameObject signPostPrefab = null;
    public GameObject birdPrefab = null;
    public GameObject birdShadowPrefab = null;
    public GameObject turboBirdPrefab = null;
    public GameGUIHandler gameGui = null;
    private UIProgressBar guiEnergyBar;
    public AudioClip[] birdSounds;
    public bool defaultToExtendedMode = false;
    public bool unlimitedEnergy = false;
    public bool useLazyItemSpawning = false;
    public bool levelDesignTest = false;
    public TextAsset levelDescription = null;
    public string quitToSceneName = "scene_Launch";
    public int targetFPS = 120;
    /// <summary>
    /// These are filled in Awake from layer names. NameToLayer gives -1 for a name that does not
    /// exist.
    /// </summary>
    [HideInInspector]public int birdLayer, speedBirdLayer, beachLayer, pinguLayer;    

    #endregion

    #region Gamestates

    /// <summary>
    /// STATES_COUNT only counts the entries; this class never assigns it as a state.
    /// </summary>
    public enum stateTag { 
        GameInit, 
        GamePaused, 
        ResultsShowing,
        UserActionRequired,
        PinguInit, 
        PinguReady,
        PinguLaunched,    
        PinguFlying,
        PinguCrashed,
        PinguLanded,

        STATES_COUNT
    }
    private stateTag _gameState = stateTag.GameInit;

    #endregion

    #region GameVariables

    private GameStats currentStats;
    private int currentScore = 0;
    private GameScore _gameScore = null;
    private int birdCount = 0;
    private float _worldLeftEdge;
    /// <summary>
    /// These two are saved when pausing and restored on resume by OnGuiPausePressed.
    /// </summary>
    private float prePauseFixedDeltaTime;
    private stateTag prePauseGameState;
    /// <summary>
    /// While true, further presses in UserActionRequired do not queue another DelayedStateSwitch.
    /// </summary>
    private bool delayedStateSwitchPending = false;

    private PinguHandler pingu;
    private CatapultHandler pinguCatapult;
    private BirdShadowHandler birdShadowCtrl = null;
    private ItemArrayHandler itemArrayCtrl = null;
    private ItemArrayHandler.Item nextGameItem = null;
    private BirdCatchedHandler _controlledBird;
    private PersistenceHandler _eternalFlame;
    private GameCameraHandler _gameCam;
    private UIManager ezGuiCtrl;

    private float guiUpdateTick = 0.2f;
    private float spawnCheckTick = 0.1f;
    private float _camViewWidth;
    /// <summary>
    /// StartGame sets this to (PI/2) / energyRecoveryGraceTime, so the cosine argument in Update
    /// reaches PI/2 exactly grace seconds after a flap. With a grace time of 3, it is about 0.524.
    /// </summary>
    private float energyRecoveryGraceMagic; //constant for energyRecovery decay calculation
    /// <summary>
    /// This struct is held by value in currentStats. Its methods are called on that field directly,
    /// so their changes persist.
    /// </summary>
    public struct GameStats {
        /// <summary>
        /// These are static, so one value is shared by every instance. StartEnergy is also the cap
        /// used by RecoverEnergy and the refill value.
        /// </summary>
        public static float StartEnergy = 100.0f;
        public static int StartPenguins = 3;
        
        public int penguinsLeft;
        public float energyLeft;
        public float currentDistance;
        public float totalDistance;

        private GameController gameCtrl;

        public GameStats(GameController parent) {
            gameCtrl = parent;
            penguinsLeft = StartPenguins;
            energyLeft = StartEnergy;
            currentDistance = totalDistance = 0;
        }
        public void Reset() {
            penguinsLeft = StartPenguins;
            energyLeft = StartEnergy;
            currentDistance = totalDistance = 0;
        }
        /// <summary>
        /// Banks the turn's distance into the total and refills energy. Update calls this at every
        /// GameInit, including the first turn, when currentDistance is already 0 after Reset.
        /// </summary>
        public void EndTurn() {
            totalDistance += currentDistance;
            energyLeft = StartEnergy;
            currentDistance = 0;
        }
        /// <summary>
        /// Lives never go below zero. The remaining count is returned so the caller can detect game
        /// over.
        /// </summary>
        public int KillPenguin() {
            if(penguinsLeft > 0) {
                penguinsLeft--;
            }
            return penguinsLeft;
        }
        /// <summary>
        /// Recovery is clamped at StartEnergy; for example, 98 + 5 gives 100.
        /// </summary>
        public void RecoverEnergy(float e) {
            energyLeft += e;
            if(energyLeft > StartEnergy)
                energyLeft = StartEnergy;
        }
        /// <summary>
        /// Reduce energy left by requested amount.
        /// </summary>
        /// <returns>Amount actually deducted from available reserves</returns>
        public float UseEnergy(float e) {
        // When less is left than requested, only the remainder is granted. Asking for 10 with 4
        // left returns 4 and leaves 0.
        if (energyLeft < e) {
                e = energyLeft;
                energyLeft = 0;
                return e;
            }
            energyLeft -= e;
            return e;
        }
    };

    #endregion

    #region Gameitem_Spawning

    /// <summary>
    /// SPAWNING: Pull in and spawn next item to appear
    /// </summary>
    private void SpawnGameItem(ItemArrayHandler.Item item) {
        // The x position is the item's distance plus the array's distanceOffset, y is its height,
        // and z is 0. The prefab index is the item type cast to int. Lazily spawned items go under
        // perTurnRoot and are cleared at the next GameInit; eagerly spawned ones go under
        // gameItemRoot and stay across turns and games.
        if(item != null) {
            tmpVec3.x = item.positionAtDistance + itemArrayCtrl.distanceOffset;
            tmpVec3.y = item.positionAtHeight;
            tmpVec3.z = 0;
            GameObject newItem = Instantiate(itemArrayCtrl.itemPrefabs[(int)item.type]) as GameObject;
            newItem.transform.position = tmpVec3;
            if(useLazyItemSpawning)
                newItem.transform.parent = perTurnRoot.transform;
            else
                newItem.transform.parent = gameItemRoot.transform;
        }
    }
    /// <summary>
    /// Rewinds the item list and then polls every spawnCheckTick seconds. It spawns the next item
    /// once the camera x plus lazySpawnerSafeSpace passes that item's positionAtDistance. Items are
    /// checked one at a time in NextItem order, so an item not yet reached holds back every later
    /// one. It only loops when lazy spawning is on, and it ends when the list runs out.
    /// </summary>
    private System.Collections.IEnumerator ItemSpawner(float interval) {
        itemArrayCtrl.Rewind();   
        nextGameItem = itemArrayCtrl.NextItem();
        while(useLazyItemSpawning && nextGameItem != null) {
            while(nextGameItem != null) {
                if(gameCam.transform.position.x + lazySpawnerSafeSpace > nextGameItem.positionAtDistance) {
                    SpawnGameItem(nextGameItem);
                    // move to next Item
                    nextGameItem = itemArrayCtrl.NextItem();
                }
                // wait for next spawncheck
                yield return new WaitForSeconds(spawnCheckTick);
            }
        }
    }
    /// <summary>
    /// Start sets this to 1.5 view widths, so items appear well before they scroll into view.
    /// </summary>
    private float lazySpawnerSafeSpace;

    #endregion
        
    #region Gui Updates

    /// <summary>
    /// PERIODIC: GUI-Update
    /// </summary>
    private System.Collections.IEnumerator GUIUpdater() {
        // WaitForSeconds uses scaled time, so this loop stops refreshing while the pause sets
        // timeScale to 0.
        while(true) {
            gameGui.score = currentScore;
            gameGui.distance = currentStats.currentDistance;
            gameGui.energyValue = currentStats.energyLeft;
            yield return new WaitForSeconds(guiUpdateTick);
        }
    }

    #endregion

    #region Bird_Spawn_ManagerCoroutine

    /// <summary>
    /// PERIODIC: Bird launcher - continuously adds a new timeslice-generator every 1/nth second
    /// </summary>
    private System.Collections.IEnumerator BirdLauncher() {
        // The wait is 1 / ((0.1 + rand) * birdBirthRate). With a rate of 4, that is between 1/4.4
        // ≈ 0.23 s and 1/0.4 = 2.5 s. birdCount only goes back to zero in StopGame, so at most
        // birdMaxCount birds spawn per game.
        while(birdCount < birdMaxCount) {
            // waait for next bird spawn time interval         
            yield return new WaitForSeconds( 1.0f / ((0.1f+Random.value) * birdBirthRate) );
            birdCount++;
            GameObject newBird;
            // With a turboBirdRate of 3, birds 3, 6, 9 and so on are turbo birds, but only in
            // extended mode.
            if(extendedGameMode && birdCount % turboBirdRate == 0)
                newBird = Instantiate(turboBirdPrefab) as GameObject;
            else
                newBird = Instantiate(birdPrefab) as GameObject;
            newBird.transform.parent = birdRoot.transform;
        }
    }
    /// <summary>
    /// Awake creates these roots. StartGame, StopGame and Update destroy the children of birdRoot,
    /// perGameRoot and perTurnRoot to clean up.
    /// </summary>
    private GameObject birdRoot = null;
    private GameObject gameItemRoot = null;
    private GameObject perGameRoot = null;
    private GameObject perTurnRoot = null;

    #endregion

    #region GameAPI

    /// <summary>
    /// Return instance of persisting settings.
    /// </summary>
    public PersistenceHandler eternalFlame { get { return _eternalFlame; } }
    /// <summary>
    /// True if extended Prototype version is selected
    /// </summary>
    public bool extendedGameMode {
        get {
            // Without a persistence handler, the game always runs in classic mode.
            if(_eternalFlame != null) {
                return _eternalFlame.extendedGameMode;
            } else
                return false;
        }
    }

    /// <summary>
    /// Return current game state
    /// </summary>
    public stateTag gameState { get {return _gameState;} }

    /// <summary>
    /// Return Reference to Game scores
    /// </summary>
    public GameScore gameScore { get {return _gameScore;} }

    /// <summary>
    /// Return this games camera reference
    /// </summary>
    public GameCameraHandler gameCam { get {return _gameCam;} }

    /// <summary>
    /// World x-coordinate clossest to left screen edge ... ideal for birds to start their turbo flight appraoch.
    /// </summary>
    public float worldLeftEdge { get { return _worldLeftEdge; } }


    /// <summary>
    /// Current screen left edge world coordinate
    /// </summary>
    public float camLeftEdge { 
        get {
            // Screen x 0 is the left edge, and the depth maps it onto the game plane at worldZPos.
            // Only x is used, so the screen y of 0 does not matter.
            return gameCam.camera.ScreenToWorldPoint(new Vector3(0, 0, worldZPos-gameCam.transform.position.z)).x;
        }
    }
    /// <summary>
    /// Current screen right edge world coordinate
    /// </summary>
    public float camRightEdge { 
        get {
            return gameCam.camera.ScreenToWorldPoint(new Vector3(Screen.width, 0, worldZPos-gameCam.transform.position.z)).x;
        }
    }

    /// <summary>
    /// Current screen center world coordinate
    /// </summary>
    public float camCenter {
        get {
            return (camRightEdge + camLeftEdge) / 2;
        }
    }

    /// <summary>
    /// Current screen view width in visible world coordinates
    /// </summary>
    public float camViewWidth {
        get {
            // This is cached once in Start, so later camera zoom changes are not reflected.
            return _camViewWidth;
        }
    }

    /// <summary>
    /// Set or Get reference to bird player is currently controlling. Will be NULL whenever player is not flying one.
    /// </summary>
    public BirdCatchedHandler controlledBird {
        get {
            return _controlledBird;
        }
        set {
            // Taking control of a bird points the shadow at it, switches the state to PinguFlying
            // and refills energy. Clearing control only detaches the shadow caster; it leaves
            // enableShadow and the game state unchanged.
            if(value != null) {
                _controlledBird = value;
                birdShadowCtrl.shadowCaster = _controlledBird.gameObject;
                birdShadowCtrl.enableShadow = true;
                _gameState = stateTag.PinguFlying;
                currentStats.energyLeft = GameStats.StartEnergy;
            }
            else {
                birdShadowCtrl.shadowCaster = null;
                _controlledBird = null;
            }
        }
    }

    public void OnCatapultLaunched(GameObject ammo) {
        // Launches of anything other than the current pingu are ignored.
        if(ammo == pingu.gameObject) { 
            _gameState = stateTag.PinguLaunched;
            Follow(pingu.gameObject);
            pingu.OnLaunched();
        }
    }
    public void OnPinguReady() {
        _gameState = stateTag.PinguReady;
    }
    public void OnPinguCrashed() {
        _gameState = stateTag.PinguCrashed;
        // The death effect keeps the prefab's y and z but takes the pingu's x. It sits under
        // perGameRoot, so it stays until StartGame clears it. The pingu itself is only hidden
        // here.
        GameObject pinguDeath = Instantiate(pinguDeathPrefab) as GameObject;
        tmpVec3 = pinguDeath.transform.position;
        tmpVec3.x = pingu.transform.position.x;
        pinguDeath.transform.position = tmpVec3;
        pinguDeath.transform.parent = perGameRoot.transform;
        pingu.renderer.enabled = false;
    }
    public void OnPinguLanded() {
        _gameState = stateTag.PinguLanded;
    }
    /// <summary>
    /// Set or Clear a GameObject to follow
    /// </summary>
    public void Follow(GameObject go) {
        // Passing null also sets PinguLanded. StartGame calls this with null and then overwrites
        // the state with GameInit.
        if(go)
            _gameCam.target = go.transform;
        else
    {
            _gameState = stateTag.PinguLanded;
            _gameCam.target = null;
        }
    }

    #endregion
        
    #region Input
    /// <summary>
    /// Gui Button Callbacks
    /// </summary>
    public void OnGuiPausePressed() {
        // This toggles pause. Pausing puts the rigidbodies to sleep, saves fixedDeltaTime and the
        // state, and sets both timeScale and fixedDeltaTime to 0. Resuming restores fixedDeltaTime
        // and the saved state, but sets timeScale back to 1 rather than any earlier value.
        switch(_gameState) {
        case stateTag.ResultsShowing:
            // game is over: nothing to pause or resume
            break;
        case stateTag.GamePaused:
            // Resume unpaused game state
            Time.fixedDeltaTime = prePauseFixedDeltaTime;
            Time.timeScale = 1.0f;
            if(pingu && pingu.rigidbody)
                pingu.rigidbody.WakeUp();
            if(_controlledBird && _controlledBird.rigidbody)
                _controlledBird.rigidbody.WakeUp();
            _gameState = prePauseGameState;
            gameGui.OnUnpaused();
            break;
        default:
            // Pause game - save old state
            gameGui.OnPaused();
            if(pingu && pingu.rigidbody)
                pingu.rigidbody.Sleep();
            if(_controlledBird && _controlledBird.rigidbody)
                _controlledBird.rigidbody.Sleep();
            prePauseFixedDeltaTime = Time.fixedDeltaTime;
            Time.timeScale = Time.fixedDeltaTime = 0;
            prePauseGameState = _gameState;
            _gameState = stateTag.GamePaused;
            break;
        }
    }
    public void OnGuiRestartPressed() {
        // StopGame runs first. A paused game is then resumed, so time runs again before StartGame
        // sets GameInit. An open results panel is hidden instead.
        StopGame();
        switch(_gameState) {
        case stateTag.GamePaused:
            OnGuiPausePressed();
            break;
        case stateTag.ResultsShowing:
            gameGui.OnResultsHide();
            break;
        default:
            break;
        }
        StartGame();
    }
    public void OnGuiQuitPressed() {
        // Time.timeScale is global and survives loading a scene, so the game is unpaused before it
        // leaves.
        if(_gameState == stateTag.GamePaused)
            OnGuiPausePressed();
        Application.LoadLevel(quitToSceneName);
    }
    public void HandleInput(POINTER_INFO pInfo)
    {
        // Only presses count. Presses that hit a UI object are left to that object.
        if (pInfo.evt != POINTER_INFO.INPUT_EVENT.PRESS)
            return;

        if (pInfo.targetObj != null)
            return;


        //then handle input
        switch (_gameState)
        {
        case stateTag.PinguReady:
            pinguCatapult.Launch(pingu.gameObject);
            break;
        case stateTag.PinguFlying:
            if (_controlledBird)
            {
                // The flap strength is the granted fraction of a full flap, from 0 to 1. With
                // unlimitedEnergy, energy is refilled right after each flap.
                _controlledBird.FlapWings(currentStats.UseEnergy(energyPerWingFlap) / energyPerWingFlap);
                if (unlimitedEnergy)
                    currentStats.energyLeft = GameStats.StartEnergy;
            }
            break;
        case stateTag.UserActionRequired:
            // Each press plays the GUI camera's sound, but only one delayed switch to GameInit is
            // pending at a time.
            ezGuiCtrl.uiCameras[0].camera.audio.Play();

            //if the dalayed next pingu spawn hasn't been issued yet
            if (!delayedStateSwitchPending)
            {
                //then pause a moment, then issue another one
                StartCoroutine(DelayedStateSwitch(stateTag.GameInit, 0.75f));  
            }
            break;
        default:
            break;
        }
    }
    #endregion

    #region GameFlow_Logic

    public enum soundTag {
        OneBird,
        MultipleBirds,
        Flap,
        Land,
        SweetSpot
    }

    /// <summary>
    /// The flag is raised for the whole delay, so HandleInput can see that a switch is already
    /// queued.
    /// </summary>
    System.Collections.IEnumerator DelayedStateSwitch(stateTag newState, float delay)
    {
        delayedStateSwitchPending = true;
        yield return new WaitForSeconds(delay);
        _gameState = newState;
        delayedStateSwitchPending = false;
    }


    /// <summary>
    /// Starting the coroutine by name lets StopGame stop it with StopCoroutine("BirdLauncher").
    /// Destroy takes effect at the end of the frame, and setting GameInit last lets the next Update
    /// run the per-turn setup.
    /// </summary>
    public void StartGame() {
        // Birds are fed into action by coroutine. Start it now ... 
        StartCoroutine("BirdLauncher");
        Follow(null);
        if(pingu) {
            Destroy(pingu.gameObject);
        }
        foreach(Transform child in perGameRoot.transform) {
            Destroy(child.gameObject);
        }
        gameGui.playerName = _gameScore.current.playerName;
        currentStats.Reset();
        currentScore = 0;
        // This is recomputed every game, so a changed energyRecoveryGraceTime applies at the next
        // restart.
        energyRecoveryGraceMagic = (Mathf.PI/2) / energyRecoveryGraceTime;
        _gameState = stateTag.GameInit;
    }
    public void StopGame() {
        StopCoroutine("BirdLauncher");
        foreach(Transform child in birdRoot.transform) {
            Destroy(child.gameObject);
        }
        // Resetting the count lets the restarted BirdLauncher spawn a full set of birdMaxCount
        // birds again.
        birdCount = 0;
        if(pingu) {
            Destroy(pingu.gameObject);
        }
    }
    #endregion

    #region Unity Subroutines

    /// <summary>
    /// Very begining - Setup instance, check our setup - error out on missing prefabs and references
    /// </summary>
    public void Awake() {
        Application.targetFrameRate = targetFPS;

        // Reading instance also caches this controller, or the first one found, for other scripts.
        if(GameController.instance == null) {
            throw new System.Exception("System-Exception: Could not create GameController");
        }

        // get Unity's EZGui UIManager - source of all UI input events
        ezGuiCtrl = FindObjectOfType(typeof(UIManager)) as UIManager;
        if(ezGuiCtrl == null) {
            throw new System.Exception("Game Setup: Could not find UIManager");
        }
        // We need to monitor ALL GUI input ...
        UIManager.instance.AddMouseTouchPtrListener(HandleInput);

        // get single Catapult object instance
        pinguCatapult = FindObjectOfType(typeof(CatapultHandler)) as CatapultHandler;

        if(levelDescription == null)
            throw new System.Exception("Game Setup: Level description asset not defined");
        if(pinguCatapult == null)
            throw new System.Exception("Game Setup: Could not find required Catapult");
        if(gameGui == null)
            throw new System.Exception("Game Setup: GameGUIHandler not set");

        // get relevant Camera objecs in our scene - needed for Raycasting and screen-to-work-coordinates
        foreach(Camera cam in Camera.allCameras) {
            // Each miss assigns null, so _gameCam ends up as the first camera with a
            // GameCameraHandler, or null if none has one.
            if(_gameCam = cam.GetComponent<GameCameraHandler>())
                break;
        }
        if(_gameCam == null) {
            throw new System.Exception("Game Setup: Could not find required GameCam Handler");
        }

        // init our "map" roots from which on all game-item lists start - for easier managment
        birdRoot = new GameObject("_BirdRoot");
        perGameRoot = new GameObject("_PerGameItems");
        perTurnRoot = new GameObject("_PerTurnItems");
        gameItemRoot = new GameObject("_ActiveGameItems");

        // Create a global shadow handler to be used for the bird the user is currently controlling
        birdShadowCtrl = (Instantiate(birdShadowPrefab) as GameObject).GetComponent<BirdShadowHandler>();
        birdShadowCtrl.enableShadow = false;

        // Acquire certain Layer IDs we need for raycastcollision 
        birdLayer = LayerMask.NameToLayer("Birds");
        speedBirdLayer = LayerMask.NameToLayer("SpeedBird");
        beachLayer = LayerMask.NameToLayer("Beach");
        pinguLayer = LayerMask.NameToLayer("Pingu");

        // get persistence for user settings retrieval
        _eternalFlame = PersistenceHandler.instance;
        if(_eternalFlame != null) {
            // A missing preference defaults to 1, which means music is on.
            _eternalFlame.musicEnabled = PlayerPrefs.GetInt(PersistenceHandler.prefsKeyMusicEnabled,1) == 1;
        }

        // if the GUI had sounds attached, use the UIManager's camera to attach them to all buttons within it
        if(ezGuiCtrl.uiCameras.Length > 0) {
            AudioSource guiAudio = ezGuiCtrl.uiCameras[0].camera.audio;
            if(guiAudio) {
                UIButton[] allOurButtons = ezGuiCtrl.GetComponentsInChildren<UIButton>();
                foreach(UIButton b in allOurButtons) {
                    b.soundOnClick = guiAudio;
                }
            }
        }
                
        itemArrayCtrl = GetComponent<ItemArrayHandler>();
    }

    /// <summary>
    /// When all sets ... initialise game environment.
    /// </summary>
    public void Start() {
        // This is the same value camLeftEdge gives, but captured once at startup.
        _worldLeftEdge = gameCam.camera.ScreenToWorldPoint(new Vector3(0, 0, worldZPos-gameCam.transform.position.z)).x;
        _camViewWidth = camRightEdge - camLeftEdge;
        lazySpawnerSafeSpace = 1.5f * _camViewWidth;
        _gameScore = new GameScore();

        if(_eternalFlame) {
            if(_eternalFlame.musicEnabled && _eternalFlame.musicInGameTrackToPlay != null) {
                _eternalFlame.musicTrack = _eternalFlame.musicInGameTrackToPlay;
                _eternalFlame.MusicFadeIn();
            } else
                _eternalFlame.MusicFadeOut();
        }

        // Extended mode builds the item list from levelDescription. Items are spawned all at once
        // unless lazy spawning or levelDesignTest is set, and with levelDesignTest neither path
        // spawns any items.
        if(extendedGameMode) {
            _gameScore.mode = GameScore.modeTag.Extended;
            itemArrayCtrl.Create(levelDescription);
            if(!useLazyItemSpawning && !levelDesignTest) {
                // all items directly
                for(int i=0;i<itemArrayCtrl.itemCount;i++) {
                    SpawnGameItem(itemArrayCtrl.NextItem());
                }            
            }
        }
        // The GUI updater starts once here and runs for the controller's lifetime. StartGame then
        // sets GameInit for the first turn.
        StartCoroutine(GUIUpdater());
        StartGame();
    }
    #endregion

    #region PerTurnHandlers

    /// <summary>
    /// Advances the state machine by at most one state per frame. Each setup state runs once,
    /// because it changes the state before returning.
    /// </summary>
    private void Update() {
        switch(_gameState) {
        // Per-turn reset: tiles are reset, lazily spawned items are destroyed, the catapult is
        // reset, and EndTurn banks the distance and refills energy.
        case stateTag.GameInit:
            // perturn cleanup
            TileHandler[] tiles = FindObjectsOfType(typeof(TileHandler)) as TileHandler[];
            foreach(TileHandler t in tiles) {
                t.Reset();
            }
            foreach(Transform child in perTurnRoot.transform) {
                Destroy(child.gameObject);
            }
            pinguCatapult.Reset();
            currentStats.EndTurn();
            gameGui.lifeCount = currentStats.penguinsLeft;
            _gameState = stateTag.PinguInit;
            break;
        case stateTag.PinguInit:
            // Settle Camera-Anchor into position and ready
            _gameState = stateTag.PinguReady;
            // setup lazy spawning if requested and in extended GameMode
            if(extendedGameMode && useLazyItemSpawning && !levelDesignTest) {
                StopCoroutine("ItemSpawner");
                StartCoroutine("ItemSpawner", spawnCheckTick);
            }
            // The new pingu is created inactive and is not activated anywhere in this class.
            pingu = (Instantiate(pinguPrefab) as GameObject).GetComponent<PinguHandler>();
            pingu.gameObject.SetActive(false);
            break;
        case stateTag.PinguFlying:
            // Energy decay / regeneration
            if(_controlledBird!=null) {
                // With t = 1 - cos(seconds since flap * energyRecoveryGraceMagic), the rate is the
                // base at t = 0 and the ceiling at t = 1. Lerp clamps t to the range 0 to 1. With
                // a grace of 3, 1.5 s after a flap t ≈ 0.293, so the rate is 1 + 0.293 * 2 ≈ 1.59
                // per second.
                tmpFloat = Mathf.Lerp(energyRecoveryRate, energyRecoveryRateCeiling, 
                    1-Mathf.Cos((Time.time-_controlledBird.lastFlapTime) * energyRecoveryGraceMagic));
                // massive energy recovery while flying downwards
                if(_controlledBird.rigidbody.velocity.y <= 0)
                    tmpFloat -= 2 * _controlledBird.rigidbody.velocity.y;
                currentStats.RecoverEnergy( tmpFloat*Time.deltaTime );
            }
            // energy depletion is handled in bird:FlapWings()
            currentStats.currentDistance = pingu.distanceTravelled;
            break;
        // Both outcomes bank the rounded distance into the score and leave a distance sign post on
        // the pingu, then take a life. With no lives left, the result is recorded and the results
        // panel appears after 2 s; otherwise the next turn waits for a press.
        case stateTag.PinguCrashed:
        case stateTag.PinguLanded:
            StopCoroutine("ItemSpawner");
            currentStats.currentDistance = pingu.distanceTravelled;
            currentScore += Mathf.RoundToInt(currentStats.currentDistance);
            GameObject distanceSignPost = Instantiate(signPostPrefab) as GameObject;
            distanceSignPost.transform.position = pingu.transform.position;
            distanceSignPost.transform.parent = pingu.transform;
            distanceSignPost.GetComponent<DistancePostHandler>().distance = currentStats.currentDistance;
            if(currentStats.KillPenguin() < 1) {
                _gameScore.AddResult(currentScore);
                gameGui.OnResultsShow(currentScore, _gameScore.scoreBest, 2f);
                _gameState = stateTag.ResultsShowing;
            }
            else
                _gameState = stateTag.UserActionRequired;
            gameGui.lifeCount = currentStats.penguinsLeft;
            break;
        default:
            break;
        }
    }
    #endregion

    #region lifecycle_Callbacks

    void OnApplicationPause(bool pause) {
        // These calls are guarded so an already paused game is not toggled back to running.
        if(pause && _gameState != stateTag.GamePaused) {
            Debug.Log("User initiated pause ... pausing");
            OnGuiPausePressed();
        }
    }
    void OnApplicationFocus(bool hasFocus) {
        if(!hasFocus && _gameState != stateTag.GamePaused) {
            Debug.Log("Game lost Focus ... pausing");
            OnGuiPausePressed();
        }
    }

    #endregion

    #region variables_for_persistent_local_speed_gains

    /// <summary>
    /// These are scratch values shared by SpawnGameItem, OnPinguCrashed and Update; their contents
    /// do not survive between calls.
    /// </summary>
    private float tmpFloat;
    private Vector3 tmpVec3;
    #endregion


}
