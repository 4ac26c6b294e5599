/*
 * Drives a high-score panel that shows one GameScore's local, online or world-top list in a scroll
 * list, and lets the player cycle views and switch between classic and extended scores. Assigning
 * gameScore is the entry point: it syncs the mode radio buttons and enters Local view, and every
 * later view change goes through the mode setter. Online views use a cached list when it is valid.
 * Otherwise the panel locks while a coroutine chain pushes and fetches scores under a timeout
 * watchdog, then sets mode again so the now-valid cache fills the list. Message panels are spawned
 * as children for the online consent prompt and for errors.
 */
using System.Collections;
using UnityEngine;

public class ScorePanelHandler : MonoBehaviour {
	/// <summary>
	/// Receives OnScorePanelQuitPressed via SendMessage on quit; Awake falls back to this panel
	/// when it is unset.
	/// </summary>
	public MonoBehaviour masterCtrl;
	public enum modeTag: int { Local = 0, Online = 1, OnlineTop = 2 };
	
	const string LocalScoreHeader = "LOCAL HIGHSCORE";
	const string OnlineScoreHeader = "ONLINE HIGHSCORE";
	const string OnlineTopScoreHeader = "WORLD TOP SCORES";
	
	const string OnlineConnectPromptHeader = "ONLINE NOTIFICATION";
	const string OnlineConnectPromptBody =
		"This will transmit your current\n" +
		"Score and Game Statistics only.\n"	+
		"This Message will reappear after\n" +
		"you restarted the Application\n";
	
	const string NetworkConnectHeader = "CONNECTING...";
	
	const string NetworkErrorMessageHeader = "CONNECTION FAILED...";
	const string NetworkServerErrorMessage = "System reports the following reason:\n";
	const string NetworkNotAvailableMessage = "Internetconnection is\n" +
		"currently unavailable.\n" +
		"Please check your\n" +
		"Device's internet settings.";

	public SpriteText headerText;
	public UIRadioBtn classicModeButton;
	public UIRadioBtn extendedModeButton;
	public UIListItemContainer scrollListItemPrefab;
	public GameObject messagePanelPrefab;
	public GameObject connectingIconPrefab;

	SpriteText classicModeButtonLabel;
	SpriteText extendedModeButtonLabel;
	public bool showScoreModeButtons = true;
	static Color enabledLabelColorTint = Color.white;
	static Color disabledLabelColorTint = new Color(0.5f, 0.5f, 0.5f, 0.6f);

	int scrollListBaseRank = 1;
	bool _modeButtonsEnabled;
	
	UIPanel _panel;
	UIManager ezGuiCtrl;
	UIScrollList scoreScrollList;
	MessagePanelHandler messagePanelCtrl;

	modeTag _mode;
	GameScore _gameScore = null;
	GameScore.modeTag initialGameScoreType;
	/// <summary>
	/// While true, each fetch also uploads the current score through PutAndFetchOnline instead of
	/// only fetching.
	/// </summary>
	bool autoPushScore = true;
	/// <summary>
	/// Set when the device is unreachable or the last request failed; the mode setter reads it
	/// right after starting a fetch to decide whether to restore the previous header.
	/// </summary>
	bool networkAccessFailed = false;
	/// <summary>
	/// Seconds the KillOnlineFetcher watchdog waits before aborting a request that is still
	/// connecting.
	/// </summary>
	float onlineTimeOut = 25f;
	
	void Awake(){
		_panel = gameObject.GetComponent<UIPanel>();

		ezGuiCtrl = FindObjectOfType(typeof(UIManager)) as UIManager;
		if(ezGuiCtrl == null){
			throw new System.Exception("LaunchController: ezGui-UIManager not found !!!");
		}
			
		scoreScrollList = gameObject.GetComponentInChildren<UIScrollList>();
		// Routes every child button and radio button to this script, so handlers such as
		// OnQuitPressed and OnGameModeButtonPressed below are invoked here.
		foreach(UIButton button in gameObject.GetComponentsInChildren<UIButton>()){
			button.scriptWithMethodToInvoke = this;
		}
		foreach(UIRadioBtn radioButton in gameObject.GetComponentsInChildren<UIRadioBtn>()){
			radioButton.scriptWithMethodToInvoke = this;
		}
		
		// All of these are dereferenced later without further checks, so a missing reference fails
		// here at startup instead.
		if(scoreScrollList==null || scrollListItemPrefab==null || _panel==null || headerText == null || messagePanelPrefab==null
		  || classicModeButton==null|| extendedModeButton == null){
			throw new System.Exception("PanelHandler: "+name+" setup contains errors");
		}
		
		// Without a master, quit messages go to this object and land on the empty
		// OnScorePanelQuitPressed.
		if(masterCtrl == null){
			Debug.Log("PanelHandler: "+name+"master controller not set, attaching to self");
			masterCtrl = this;
		}
		
		// acquire text icons of the mode buttons
		classicModeButtonLabel = classicModeButton.gameObject.GetComponentInChildren<SpriteText>();
		extendedModeButtonLabel = extendedModeButton.gameObject.GetComponentInChildren<SpriteText>();
		extendedModeButtonLabel.Color = disabledLabelColorTint;
		// No gameScore exists yet, so the mode setter does nothing here; _mode keeps its default
		// of Local, and the list fills once gameScore is assigned.
		mode = modeTag.Local;

	}
	
	public bool modeButtonsEnabled{
		get{	
			return _modeButtonsEnabled;
		}
		set{
			// Disabled buttons get fully transparent labels. Enabled ones are tinted by
			// extendedScoresActive, which reads gameScore, so gameScore must be assigned before
			// enabling.
			if(!value){
				classicModeButtonLabel.Color = extendedModeButtonLabel.Color = Color.clear;
			}else{
				if(extendedScoresActive){
					classicModeButtonLabel.Color = disabledLabelColorTint;
					extendedModeButtonLabel.Color = enabledLabelColorTint;
				} else {
					classicModeButtonLabel.Color = enabledLabelColorTint;
					extendedModeButtonLabel.Color = disabledLabelColorTint;
				}
			}
			classicModeButton.controlIsEnabled = extendedModeButton.controlIsEnabled = value;
			_modeButtonsEnabled = value;
		}
	}

	public UIPanel panel {
		get{
			return _panel;
		}
	}
	
	public string panelHeader {
		get{
			return headerText.Text;
		}
		set{
			headerText.Text = value;
		}
	}
	
	public GameScore gameScore {
		get {
			return _gameScore;
		}
		set {
			// Order matters: extendedScoresActive pushes the score's own mode onto the radio
			// buttons and rebuilds the list, and only then is that mode kept as
			// initialGameScoreType for OnQuitPressed to restore.
			if (value != null) {
				_gameScore = value;
				_gameScore.connectingIconPrefab = connectingIconPrefab;
				extendedScoresActive = _gameScore.mode == GameScore.modeTag.Extended;
				initialGameScoreType = _gameScore.mode;
				mode = modeTag.Local;
			} else {
				// Once the reference is null, the mode setter ignores all view changes.
				ClearScrollList();
				_gameScore = null;
			}
		}
	}
	
	public bool extendedScoresActive {
		get {
			return gameScore.mode == GameScore.modeTag.Extended;
		}
		
		set {
			// Both branches keep the radio pair, the label tints and gameScore.mode in step, then
			// re-enter Local so the list is rebuilt after the score mode change.
			if (value == true) {
				classicModeButton.Value = false;
				extendedModeButton.Value = true;
				classicModeButtonLabel.Color = disabledLabelColorTint;
				extendedModeButtonLabel.Color = enabledLabelColorTint;
				
				gameScore.mode = GameScore.modeTag.Extended;
				mode = modeTag.Local;
			} else {
				classicModeButton.Value = true;
				extendedModeButton.Value = false;
				classicModeButtonLabel.Color = enabledLabelColorTint;
				extendedModeButtonLabel.Color = disabledLabelColorTint;
				
				gameScore.mode = GameScore.modeTag.Classic;
				mode = modeTag.Local;
			}
		}
	}
	
	public bool onlineScoresEnabled{
		get{
			// Backed by PersistenceHandler.allowOnline; reads false and drops writes when there is
			// no instance.
			return PersistenceHandler.instance ? PersistenceHandler.instance.allowOnline : false;
		}
		set{
			if(PersistenceHandler.instance)
				PersistenceHandler.instance.allowOnline = value;
		}
	}

	/// <summary>
	/// Disables the list and its items while an online request runs; Unlock reverses it when the
	/// fetch ends, fails or times out.
	/// </summary>
	public void Lock(){
		foreach(UIListItemContainer item in scoreScrollList.GetComponentsInChildren<UIListItemContainer>()){
			item.controlIsEnabled = false;
		}
		scoreScrollList.controlIsEnabled = false;
	}

	public void Unlock(){
		foreach(UIListItemContainer item in scoreScrollList.GetComponentsInChildren<UIListItemContainer>()){
			item.controlIsEnabled = true;
		}
		scoreScrollList.controlIsEnabled = true;
	}

	public void HighLightRank(int rank)
	{
		// rank is a zero-based index within the list, with -1 meaning no rank. Example with 20
		// items and rank 7: index becomes 8, then min(19, 7) = 7, and the scroll position is 7 /
		// (20 - 6) = 0.5. Lists of six or fewer items stay at position 0, ranks past the end
		// select the last item, and a rank on an empty list does nothing.
		int index = rank+1;
		
		if (index > 0 && scoreScrollList.Count > 0)
		{
			index = Mathf.Min(scoreScrollList.Count-1, index-1);

			scoreScrollList.ScrollPosition = (scoreScrollList.Count > 6)? Mathf.Clamp((index / (scoreScrollList.Count - 6f)), 0, 1f) : 0;
			scoreScrollList.SetSelectedItem(index);
			if(scoreScrollList.SelectedItem != null){
				scoreScrollList.SelectedItem.gameObject.GetComponent<ScoreListEntryHandler>().highlight = true;
			}

		}else if(rank < 0){
			// we are anonymous, reset to beginning of list !
			scoreScrollList.ScrollPosition = 0;
			scoreScrollList.SetSelectedItem(0);
		}
	}
	
	public void ClearScrollList(){
		scoreScrollList.ClearList(true);
	}

	// rank is (-1 = anonymous|no rank, >=0 index of list entry)
	public void FillScrollList(ScoreList slist, int rank)
	{
		// Clears first, so a null slist leaves an empty list and no selection.
		scoreScrollList.ClearList(true);
		
		if (slist != null) {
			scrollListBaseRank = slist.baseRank;
			
			// Item ranks count up from slist.baseRank; with baseRank 11, the first three entries
			// show ranks 11, 12 and 13.
			int r = slist.baseRank;
			foreach (ScoreEntry item in slist) {	
				
				UIListItemContainer uio = scoreScrollList.CreateItem(scrollListItemPrefab.gameObject, r) as UIListItemContainer;
				uio.data = item;
	
				ScoreListEntryHandler entryCtrl = uio.gameObject.GetComponent<ScoreListEntryHandler>();
				entryCtrl.rank = r;
				entryCtrl.playerName = item.playerName;
				entryCtrl.score = item.score;
				++r;
			}
			
			// Re-applies the list's own active state to its whole hierarchy so the newly created
			// items match it.
			scoreScrollList.gameObject.SetActiveRecursively(scoreScrollList.gameObject.active);
			// Converts the absolute rank to an index on this page: rank 13 with baseRank 11
			// highlights index 2, and any rank below baseRank gives a negative value and resets
			// the list to the top.
			HighLightRank(rank - slist.baseRank);
		}
	}
	
	public modeTag mode{
		get {
			return _mode;
		}
		set {
			// All view changes are ignored until gameScore is assigned.
			if(_gameScore != null){

				// cache current panel header for reset
				string lastHeader = panelHeader;
				
				// switch routines
				CancelOnlineRoutines();
				
				switch(value){
					case modeTag.Local:
						panelHeader = LocalScoreHeader;
						// FillScrollList subtracts baseRank from this value: if LastIndexOf
						// returns 4 and baseRank is 1, index 4 is highlighted, while a result of
						// -1 gives 0 and resets to the top.
						FillScrollList(_gameScore.scoresLocal, (_gameScore.scoresLocal.LastIndexOf(_gameScore.playerName)+1));
					break;
					
					case modeTag.Online:
						if(onlineScoresEnabled){
							panelHeader = OnlineScoreHeader;
							// Only the connecting header stays visible until the cached list or
							// the fetch result replaces it.
							panelHeader = NetworkConnectHeader;
							// A valid cache fills the list at once without a network request.
							if(_gameScore.scoresOnlineValid){
								_mode = value;
								FillScrollList(_gameScore.scoresOnline, _gameScore.scoresOnlinePlayerRank);
								panelHeader = OnlineScoreHeader;
							} else {

								Lock();
								// kill old processes if there are any
								KillOnlineFetcher(0);
								// retrieve scores
								StartCoroutine("StartOnlineFetcherCoroutine", false);
								// StartCoroutine runs the coroutine up to its first yield before
								// returning, so an unreachable network has already set
								// networkAccessFailed here. A failure flag left by an earlier
								// request also restores the previous header.
								if(networkAccessFailed || gameScore.lastConnectFailed){
									panelHeader = lastHeader;
								}
							}
						} else {
							// Consent is needed first. The prompt's OK handler sets mode to Online
							// again, and returning here skips the _mode update so the current view
							// stays as it was.
							ShowOnlineAcceptMessage();
							return;
						}
					break;
					
					case modeTag.OnlineTop:
						if(onlineScoresEnabled){
							panelHeader = OnlineTopScoreHeader;
							panelHeader = NetworkConnectHeader;
							// Same flow as Online, using the top-score cache and fetchTopScores
							// true.
							if(_gameScore.scoresOnlineTopValid){
								_mode = value;
								FillScrollList(_gameScore.scoresOnlineTop, _gameScore.scoresOnlineTopPlayerRank);
								panelHeader = OnlineTopScoreHeader;
							}else{

								Lock();
								// kill old processes if there are any
								KillOnlineFetcher(0);
								// retrieve scores
								StartCoroutine("StartOnlineFetcherCoroutine", true);
								
								if(networkAccessFailed || gameScore.lastConnectFailed){
									panelHeader = lastHeader;
								}
							}
						} else {
							ShowOnlineAcceptMessage();
							return;
						}
					break;

				}
				// Also reached while a fetch is pending, so _mode already names the requested
				// view; OnlineFetcher sets mode again when the data arrives.
				_mode = value;
			}			
		}
	}
		
	public void ShowOnlineAcceptMessage(){
		
		// A single prompt instance is created lazily and reused across calls; masterCtrl is this
		// panel, matching the OnMessagePanelOkPressed and OnMessagePanelCancelPressed handlers
		// below.
		if(messagePanelCtrl == null){
			messagePanelCtrl = (GameObject.Instantiate(messagePanelPrefab) as GameObject).GetComponent<MessagePanelHandler>();
		}
		
		messagePanelCtrl.transform.position = transform.position;
		messagePanelCtrl.transform.Translate(0,0,-50);
		messagePanelCtrl.transform.parent = transform;
		
		messagePanelCtrl.masterCtrl = this;
		messagePanelCtrl.panelHeader = OnlineConnectPromptHeader;
		messagePanelCtrl.panelBody = OnlineConnectPromptBody;
		messagePanelCtrl.panel.BringIn();
	}

	public void ShowMessage(string header, string body){
		// Unlike the prompt, each message is a new instance that destroys itself on dismiss, so
		// repeated failures can leave several panels open at once.
		MessagePanelHandler msgCtrl = (GameObject.Instantiate(messagePanelPrefab) as GameObject).GetComponent<MessagePanelHandler>();
		
		msgCtrl.transform.position = transform.position;
		msgCtrl.transform.Translate(0,0,-50);
		msgCtrl.transform.parent = transform;
		
		msgCtrl.mode = MessagePanelHandler.modeTag.Message;
		msgCtrl.panelHeader = header;
		msgCtrl.panelBody = body;
		msgCtrl.destroyOnDismiss = true;
		msgCtrl.panel.BringIn();
	}
	
	void CancelOnlineRoutines(){
		if (gameScore != null) {
			// StopCoroutine with a name only stops coroutines started by that name, which is why
			// the fetcher and the watchdog are started with strings.
			StopCoroutine("OnlineFetcher");
			StopCoroutine("KillOnlineFetcher");
			if(gameScore.isConnecting){
				// Also aborts a request that is still in flight.
				gameScore.HardKillWWWRequest();
			}
		}
	}
	
	IEnumerator StartOnlineFetcherCoroutine(bool fetchTopScores)
	{
		if (PersistenceHandler.instance.allowOnline) {
			if(Application.internetReachability != NetworkReachability.NotReachable){
				// The watchdog runs alongside the fetch and aborts it after onlineTimeOut seconds;
				// it is stopped once the fetch finishes in time.
				StartCoroutine("KillOnlineFetcher", onlineTimeOut);
				yield return StartCoroutine("OnlineFetcher", fetchTopScores);	
				if(gameScore.lastConnectFailed){
					// Appends the reason reported by gameScore to the fixed error prefix.
					ShowMessage(NetworkErrorMessageHeader, NetworkServerErrorMessage + gameScore.lastConnectResult);
				}
				StopCoroutine("KillOnlineFetcher");
			}else{
				// Handle error when network connection is not available
				networkAccessFailed = true;
				ShowMessage(NetworkErrorMessageHeader, NetworkNotAvailableMessage);
				Debug.Log("Connection Error: Network not available - "+Application.internetReachability);
			}
			
			// Unlocks in both outcomes.
			Unlock();
		}
		
	}
	
	IEnumerator OnlineFetcher(bool showTop){
		// With autoPushScore, the current score is uploaded along with the fetch; otherwise a
		// fetch happens only when one of the two caches is invalid.
		if(autoPushScore){
			yield return StartCoroutine(gameScore.PutAndFetchOnline());
		}else if(!gameScore.scoresOnlineValid || !gameScore.scoresOnlineTopValid){
			yield return StartCoroutine(gameScore.FetchOnline());
		}
		
		// The assignment stores the request outcome in networkAccessFailed, and the if tests that
		// stored value.
		if(networkAccessFailed = gameScore.lastConnectFailed){
			// Setting mode again now finds a valid cache and fills the list, or falls back to
			// Local on failure. With showTop false but only the top list valid, the panel still
			// ends on OnlineTop.
			mode = ScorePanelHandler.modeTag.Local;
			Unlock();
		}else if(!showTop && gameScore.scoresOnlineValid){
			mode = ScorePanelHandler.modeTag.Online;
			Unlock();
		}else if(gameScore.scoresOnlineTopValid){
			mode = ScorePanelHandler.modeTag.OnlineTop;
			Unlock();
		}
	}
	
	IEnumerator KillOnlineFetcher(float killdelay){
		yield return new WaitForSeconds(killdelay);
		
		// A request still connecting after the delay is aborted, and both caches are invalidated
		// so the next online view refetches; the header shows the failure and the list unlocks.
		if(gameScore.isConnecting){
			Debug.Log("Fetch timed out...");
			Debug.Log("ScorePanel: online request killed after "+killdelay+" secs timeout");
			StopCoroutine("OnlineFetcher");
			gameScore.HardKillWWWRequest();
			gameScore.scoresOnlineValid = gameScore.scoresOnlineTopValid = false;
			panelHeader = NetworkErrorMessageHeader;
			Unlock();
		}
	}
	
	// BUTTON HANDLERS
	public void OnQuitPressed(){
		CancelOnlineRoutines();
		// Restores the score mode the panel was opened with, undoing any classic/extended toggle
		// made here.
		gameScore.mode = initialGameScoreType;
		masterCtrl.gameObject.SendMessage("OnScorePanelQuitPressed");
	}
	
	/// <summary>
	/// Empty receiver, so SendMessage finds a method when masterCtrl fell back to this panel.
	/// </summary>
	public void OnScorePanelQuitPressed(){}
	// synthesized button responses
	public void OnMessagePanelOkPressed(){
		
		Debug.Log("ScorePanel: accepted online request prompt");
		onlineScoresEnabled = true;
		messagePanelCtrl.panel.Dismiss();
		
		// onlineScoresEnabled is now true, so this passes the consent check and starts the online
		// view.
		mode = ScorePanelHandler.modeTag.Online;
	}
	
	public void OnMessagePanelCancelPressed(){
		
		Debug.Log("ScorePanel: denied online request prompt");
		onlineScoresEnabled = false;
		// Declining leaves the current view and _mode unchanged.
		messagePanelCtrl.panel.Dismiss();
	}
	
	public void OnForwardPressed(){
		// Cycles Local, Online, OnlineTop and back to Local; if the consent prompt opens instead,
		// _mode stays put and the next press tries the same step.
		if(_mode < modeTag.OnlineTop){
			mode = (modeTag)((int)mode + 1);
		}else{
			mode = modeTag.Local;
		}
	}

	public void OnBackwardPressed(){
		mode = modeTag.Local;
	}
	
	public void OnGameModeButtonPressed(){
		// Runs after the radio change, so the extended button's Value names the newly chosen score
		// mode.
		extendedScoresActive = extendedModeButton.Value;
	}

	}
