/*
 * Keeps the active player's name and best score, keeps a local top list for each mode as XML in
 * PlayerPrefs, and exchanges scores with a remote service. The constructor restores the name,
 * creates the three lists and loads the Classic local list. Changing mode saves the outgoing list,
 * swaps the storage key and URL format, clears the online lists and reloads. AddResult and the
 * name setter update the local list and the current entry. OnlineRequest runs when the IEnumerator
 * from PutAndFetchOnline or FetchOnline is iterated; it fills the online lists, which are returned
 * only while marked valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameScore
{
	/// <summary>
	/// Selects which PlayerPrefs key and which score URL format are in use; see the mode setter.
	/// </summary>
	public enum modeTag {Classic, Extended};

	public const string DefaultName = "Flying Penguin";
	/// <summary>
	/// Twelve digits, two each for year, month, day, hour, minute and second, stamped into
	/// current.playedWhen by AddResult.
	/// </summary>
	public static string DateTimeFormat = "yyMMddHHmmss";
	/// <summary>
	/// Entering this as a player name wipes the stored local scores and saved name instead of
	/// renaming; see playerName.
	/// </summary>
	public const string DeleterName = "DeleteLocalScores";
	public GameObject connectingIconPrefab;
	public const int NameLengthMax = 20;

	/// <summary>
	/// The active player's entry; its score tracks that player's best in the loaded local list, not
	/// the last game played.
	/// </summary>
	public ScoreEntry current;

	string prefsKeyLocalScores = PrefsKeyLocalScoresClassic;

	string scoreURLFormat = ScoreClassicBaseURL;
	GameObject connectingIcon;

	int lastScore = 0;

	/// <summary>
	/// Placeholders: {0} device id, {1} player name, {2} score, {3} check code, {4} games played,
	/// {5} device name; the two formats differ only in the mode parameter.
	/// </summary>
	const string ScoreClassicBaseURL = "http://www.scores.example/iphone/yeti4highscore.php?id={0}&name={1}&score={2:d}&code={3:d}&gamesplayed={4:d}&device={5}&modus=classic";
	const string ScoreExtendedBaseURL = "http://www.scores.example/iphone/yeti4highscore.php?id={0}&name={1}&score={2:d}&code={3:d}&gamesplayed={4:d}&device={5}&modus=extended";

	/// <summary>
	/// Seeded into PlayerPrefs by FetchLocal when the Classic key holds no data; the Extended list
	/// below plays the same role for Extended.
	/// </summary>
	const string DefaultScoresClassic =
		"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"+
		"<lists>\n"+
		"	<topscore>\n"+
		"		<player name=\"*Frosty*\" score=\"2000\" gamesplayed=\"35\" />\n"+
		"		<player name=\"*Snowball*\" score=\"1800\" gamesplayed=\"20\" />\n"+
		"		<player name=\"*Iceberg*\" score=\"1600\" gamesplayed=\"30\" />\n"+
		"		<player name=\"*Blizzard*\" score=\"1400\" gamesplayed=\"25\" />\n"+
		"		<player name=\"*Glacier*\" score=\"1200\" gamesplayed=\"15\" />\n"+
		"		<player name=\"*Spacefrog*\" score=\"1000\" gamesplayed=\"12\" />\n"+
		"		<player name=\"*Yeti*\" score=\"800\" gamesplayed=\"10\" />\n"+
		"		<player name=\"*Tundra*\" score=\"500\" gamesplayed=\"8\" />\n"+
		"		<player name=\"*Candy*\" score=\"300\" gamesplayed=\"5\" />\n"+
		"		<player name=\"*WereWolf*\" score=\"100\" gamesplayed=\"3\" />\n"+
		"	</topscore>\n"+
		"</lists>";
	
	const string DefaultScoresExtended =
		"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"+
		"<lists>\n"+
		"	<topscore>\n"+
		"		<player name=\"*Frosty X*\" score=\"5000\" gamesplayed=\"35\" />\n"+
		"		<player name=\"*Snowball X*\" score=\"4500\" gamesplayed=\"20\" />\n"+
		"		<player name=\"*Iceberg X*\" score=\"4000\" gamesplayed=\"30\" />\n"+
		"		<player name=\"*Blizzard X*\" score=\"3500\" gamesplayed=\"25\" />\n"+
		"		<player name=\"*Glacier X*\" score=\"3000\" gamesplayed=\"15\" />\n"+
		"		<player name=\"*Spacefrog X*\" score=\"2500\" gamesplayed=\"12\" />\n"+
		"		<player name=\"*Yeti X*\" score=\"2000\" gamesplayed=\"10\" />\n"+
		"		<player name=\"*Tundra X*\" score=\"1500\" gamesplayed=\"8\" />\n"+
		"		<player name=\"*Candy X*\" score=\"1000\" gamesplayed=\"5\" />\n"+
		"		<player name=\"*WereWolf X*\" score=\"500\" gamesplayed=\"3\" />\n"+
		"	</topscore>\n"+
		"</lists>";
	
	static string DeviceID = "VANILLA";
	static string[] DeviceName = new string[] {
		"iPhone3G", "iPhone3GS", "iPodTouch1Gen", "iPodTouch2Gen",
		"iPodTouch3Gen", "iPad1Gen", "iPhone4", "iPodTouch4Gen",
		"NonAppleDevice"
	};
	/// <summary>
	/// Index of the last device name; OnlineRequest reports this one.
	/// </summary>
	static readonly int NonAppleDeviceIndex = DeviceName.Length-1;

	/// <summary>
	/// _scoresLocal mirrors PlayerPrefs for the current mode; the two online lists are filled only
	/// by OnlineRequest.
	/// </summary>
	ScoreList _scoresLocal;
	ScoreList _scoresOnline;
	ScoreList _scoresOnlineTop;
	
	const string PrefsKeyName = "Name";
	const string PrefsKeyLocalScoresClassic = "LocalScoresClassic";
	const string PrefsKeyLocalScoresExtended = "LocalScoresExtexnded";

	XMLParser scoreParser = new XMLParser();

	modeTag _mode;
	/// <summary>
	/// Set true only inside OnlineRequest; the public setters can only clear them. A rank of -1
	/// means none is known.
	/// </summary>
	bool _scoresOnlineValid = false;
	bool _scoresOnlineTopValid = false;
	int _scoresOnlinePlayerRank = -1;
	int _scoresOnlineTopPlayerRank = -1;

	/// <summary>
	/// Held while a request is in flight so HardKillWWWRequest can abort it.
	/// </summary>
	WWW webRequest;
	/// <summary>
	/// When true, every change to the local list and every mode switch writes the list back at
	/// once.
	/// </summary>
	static bool localAutoSave = true;
	bool _isConnecting = false;
	bool _lastConnectFailed = false;
	string _lastConnectResult = null;
	
	public GameScore()
	{
		// A stored name longer than NameLengthMax is clamped below.
		current = new ScoreEntry(PlayerPrefs.GetString(PrefsKeyName, DefaultName));
		if (current.playerName.Length > NameLengthMax) {
			current.playerName = current.playerName.Substring(0, NameLengthMax);
		}

		_scoresLocal = new ScoreList(ScoreList.ScoreListLength);
		_scoresOnline = new ScoreList(ScoreList.ScoreListLength);
		_scoresOnlineTop = new ScoreList(ScoreList.ScoreListLength);
		
		// _mode already defaults to Classic, so this setter call changes nothing and the explicit
		// FetchLocal below is what loads the list.
		this.mode = modeTag.Classic;
		FetchLocal();
	}

	public modeTag mode
	{
		get { return _mode; }
		set
		{
			if (value != _mode)
			{
				// Saves under the old key before prefsKeyLocalScores is switched, so the outgoing
				// list is not written under the new mode's key.
				if (localAutoSave) PutLocal();
				switch (value)
				{
					case modeTag.Classic:
						prefsKeyLocalScores = PrefsKeyLocalScoresClassic;
						scoreURLFormat = ScoreClassicBaseURL;
						// Online lists belong to the previous mode, so they are cleared and their
						// ranks reset to -1.
						scoresOnlineValid = scoresOnlineTopValid = false;
					break;
					case modeTag.Extended:
						prefsKeyLocalScores = PrefsKeyLocalScoresExtended;
						scoreURLFormat = ScoreExtendedBaseURL;
						scoresOnlineValid = scoresOnlineTopValid = false;
					break;
				}
				_mode = value;
				// Loads the new mode's list and recomputes current.score from it.
				FetchLocal();
			}
		}
	}

	/// <summary>
	/// Returns the player's best local score after merging newScore. Example: stored 500, new 700:
	/// the old entry is dropped, current.score becomes 700 and a copy is appended and sorted.
	/// Stored 900, new 700: the list is unchanged and 900 is returned. A name not in the list is
	/// always appended.
	/// </summary>
	public int AddResult(int newScore)
	{
		current.gamesPlayed++;
		current.playedWhen = DateTime.Now.ToString(DateTimeFormat);

		bool isNewLocalHighscore = true;
		int oldScoreIndex = -1;
		
		foreach(ScoreEntry oldScoreEntry in _scoresLocal)
		{
			// The name match here is case-sensitive, unlike the rename check in playerName.
			if(oldScoreEntry.playerName == current.playerName)
			{
				current.score = oldScoreEntry.score;
				
				if(oldScoreEntry.score < newScore)
				{
					current.score = newScore;
					oldScoreIndex = _scoresLocal.IndexOf(oldScoreEntry);
				}
				else
				{
					isNewLocalHighscore = false;
				}
			}
		}
		
		// Removal waits until the loop ends so the list is not changed while it is enumerated.
		if(oldScoreIndex >= 0)
			_scoresLocal.RemoveAt(oldScoreIndex);
		
		if(isNewLocalHighscore)
		{
			current.score = newScore;
			_scoresLocal.AppendCopyAndTrim(current);
			_scoresLocal.Sort();
		}
		
		if (localAutoSave) PutLocal();
		return scoreBest;
	}
	
	/// <summary>
	/// Removes only the first entry whose name matches exactly; the local list is saved afterwards
	/// whichever list was passed.
	/// </summary>
	public void RemoveFromScores(ScoreList list, string pname)
	{
		ScoreEntry foundEntry = null;
		foreach(ScoreEntry se in list)
		{
			if(pname == se.playerName)
			{
				foundEntry = se;
				break;
			}
		}
		if(foundEntry!=null)
		{
			list.Remove(foundEntry);
		}
		if (localAutoSave) PutLocal();
	}

	public static void ErasePlayerName()
	{
		PlayerPrefs.DeleteKey(PrefsKeyName);
	}

	public int scoreBest
	{
		get { return current.score; }
	}

	public string playerName
	{
		get { return current.playerName; }
		set
		{
			// The sentinel name resets the current mode's local scores, then continues as a rename
			// to DefaultName.
			if(value == DeleterName)
			{
				EraseLocal();
				ErasePlayerName();
				value = DefaultName;
				FetchLocal();
				Debug.Log("GameScore: Local scores deleted...");
			}

			// Case-insensitive: "flying penguin" against "Flying Penguin" is ignored, so a
			// case-only change is neither stored nor reaches Reset.
			if (value.ToUpper() != current.playerName.ToUpper())
			{
				if (value.Length > NameLengthMax)
				{
					current.playerName = value.Substring(0, NameLengthMax);
				}
				else
				{
					current.playerName = value;
				}
				PlayerPrefs.SetString(PrefsKeyName, current.playerName);
				// Reset is called only on a real rename, after the new name has been persisted.
				current.Reset();
			}
		}
	}

	public int playedGames
	{
		get { return current.gamesPlayed; }
	}

	public ScoreList scoresLocal
	{
		get { return _scoresLocal; }
	}

	public ScoreList scoresOnline
	{
		// Null while invalid, so callers must check before use; the same holds for
		// scoresOnlineTop.
		get { return (scoresOnlineValid)? _scoresOnline : null; }
	}

	public int scoresOnlinePlayerRank
	{
		get { return _scoresOnlinePlayerRank; }
	}

	public ScoreList scoresOnlineTop
	{
		get { return (_scoresOnlineTopValid)? _scoresOnlineTop : null; }
	}

	public int scoresOnlineTopPlayerRank
	{
		get { return _scoresOnlineTopPlayerRank; }
	}

	public bool scoresOnlineValid
	{
		get { return _scoresOnlineValid; }
		set
		{
			// Only false has an effect; assigning true is ignored. The list is cleared only while
			// valid, because the getter returns null otherwise.
			if (!value)
			{
				if (scoresOnline != null)
				{
					scoresOnline.Clear();
				}
				_scoresOnlineValid = false ;
				_scoresOnlinePlayerRank = -1;
			}
		}
	}

	public bool scoresOnlineTopValid
	{
		get { return _scoresOnlineTopValid; }
		set
		{
			if (!value)
			{
				if (scoresOnlineTop != null)
				{
					scoresOnlineTop.Clear();
				}
				_scoresOnlineTopValid = false ;
				_scoresOnlineTopPlayerRank = -1;
			}
		}
	}

	public IEnumerator PutAndFetchOnline()
	{
		// The returned IEnumerator must be iterated, for example as a coroutine, for the request
		// to run.
		return OnlineRequest(current.score);
	}

	public IEnumerator FetchOnline()
	{
		// Sends score 0, only reading the lists back.
		return OnlineRequest(0);
	}

	public string DumpOnlineString()
	{
		return _scoresOnline.ToXML(XMLTags.xmlNameTopScores);
	}

	public void DumpOnline()
	{
		Debug.Log(DumpOnlineString());
	}
	
	public void ShowBusy()
	{
		if(connectingIconPrefab!=null)
			connectingIcon = (GameObject) GameObject.Instantiate(connectingIconPrefab);
	}
	
	public void HideBusy()
	{
		GameObject.Destroy(connectingIcon);
		connectingIcon = null;
	}

	/// <summary>
	/// Marks the connection failed before disposing, so lastConnectFailed reads true; the busy icon
	/// is removed whether or not a request existed.
	/// </summary>
	public void HardKillWWWRequest()
	{
		if (webRequest != null)
		{
			_lastConnectFailed = true;
			webRequest.Dispose();
		}
		HideBusy();
	}
	
	public bool lastConnectFailed
	{
		get { return _lastConnectFailed; }
	}
	
	public string lastConnectResult
	{
		get { return _lastConnectResult; }
	}

	public bool isConnecting
	{
		get { return _isConnecting; }
	}

	private IEnumerator OnlineRequest(int score)
	{
		// Without network reachability the method skips to the end, leaving flags and lists
		// untouched.
		int deviceIndex = NonAppleDeviceIndex;
		
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			// The check code is the character code of the name at index score mod name length,
			// times score. Example: name "Ann", score 10: index 1, 'n' is 110, code 1100. An empty
			// name gives 0.
			int scorecode = (current.playerName.Length == 0)? 0 : current.playerName[score % current.playerName.Length] * score;
			string req = string.Format(scoreURLFormat, WWW.EscapeURL(DeviceID), WWW.EscapeURL(current.playerName), score, scorecode, current.gamesPlayed, WWW.EscapeURL(DeviceName[deviceIndex]));
	
			webRequest = new WWW(req);
			ShowBusy();
			
			_lastConnectFailed = false;
			_isConnecting = true;
			// Wait until done
			yield return webRequest;

			_isConnecting = false;
			HideBusy();
	
			// Both online lists are invalidated before parsing so a failed or partial response
			// leaves no stale list visible.
			scoresOnlineValid = scoresOnlineTopValid = false;

			if (webRequest != null)
			{
				if (webRequest.error == null)
				{
					string onlineXml = webRequest.text;

					try {
						// If the parser returns null for the scores group, that list stays invalid
						// while the top-score group is still tried.
						Hashtable[] scoreList = scoreParser.ParseString(onlineXml, XMLTags.xmlNameScores, XMLTags.xmlNamePlayer);
	
						if (scoreList != null)
						{
							_scoresOnline.Clear();
							_scoresOnline.Fill(scoreList);
							string tmpString = XMLParser.GetGroupAttribute(onlineXml, XMLTags.xmlNameScores, XMLTags.xmlAttributeBaseRank);
							// A missing base rank defaults to 1 and a missing player rank to -1; a
							// non-numeric value throws into the catch below.
							if (!String.IsNullOrEmpty(tmpString))
								_scoresOnline.baseRank = Int32.Parse(tmpString);
							else
								_scoresOnline.baseRank = 1;
							
							tmpString = XMLParser.GetGroupAttribute(onlineXml, XMLTags.xmlNameScores, XMLTags.xmlAttributePlayerRank);
							if (!String.IsNullOrEmpty(tmpString))
								_scoresOnlinePlayerRank = Int32.Parse(tmpString);
							else
								_scoresOnlinePlayerRank = -1;
	
							_scoresOnlineValid = true;
						}
						scoreList = null;
						
						scoreList = scoreParser.ParseString(onlineXml, XMLTags.xmlNameTopScores, XMLTags.xmlNamePlayer);
						if (scoreList != null)
						{
							_scoresOnlineTop.Clear();
							_scoresOnlineTop.Fill(scoreList);
							string tmpString = XMLParser.GetGroupAttribute(onlineXml, XMLTags.xmlNameTopScores, XMLTags.xmlAttributeBaseRank);
							if (!String.IsNullOrEmpty(tmpString))
								_scoresOnlineTop.baseRank = Int32.Parse(tmpString);
							else
								_scoresOnlineTop.baseRank = 1;
							
							tmpString = XMLParser.GetGroupAttribute(onlineXml, XMLTags.xmlNameTopScores, XMLTags.xmlAttributePlayerRank);
							if (!String.IsNullOrEmpty(tmpString))
								_scoresOnlineTopPlayerRank = Int32.Parse(tmpString);
							else
								_scoresOnlineTopPlayerRank = -1;
	
							_scoresOnlineTopValid = true;
						}
					} catch (Exception e) {
						// Any parse failure invalidates both lists, even one already filled.
						_lastConnectFailed = true;
						_lastConnectResult = e.ToString();
						Debug.Log("GameScore/OnlineRequest: "+_lastConnectResult);
						_scoresOnlineTopValid = _scoresOnlineValid = false;
					}
				}
				else
				{
					_lastConnectFailed = true;
					_lastConnectResult = webRequest.error;
					Debug.Log("GameScore/OnlineRequest: WebRequest completed with Error: "+_lastConnectResult);
				}
			}
			else
			{
				_lastConnectFailed = true;
				Debug.Log("GameScore/OnlineRequest: WebRequest returned NULL");
			}
		}
		// Reached on every path, so the request is released and the field cleared once the
		// coroutine ends.
		if (webRequest != null) webRequest.Dispose();
		webRequest = null;

		yield return null;
	}

	//-- Local methods

	public void EraseLocal()
	{
		// Deletes only the current mode's key; the other mode's list survives.
		PlayerPrefs.DeleteKey (prefsKeyLocalScores);
	}

	void FetchLocal()
	{
		// An empty stored value counts as absent: the mode's default list is used and also written
		// back.
		string data = PlayerPrefs.GetString(prefsKeyLocalScores, null);
		if (data == string.Empty)
		{
			if (mode == modeTag.Classic)
			{
				data = DefaultScoresClassic;
			}
			else
			{
				data = DefaultScoresExtended;
			}
			PlayerPrefs.SetString(prefsKeyLocalScores, data);
		}
		Hashtable[] ht = scoreParser.ParseString(data, XMLTags.xmlNameTopScores, XMLTags.xmlNamePlayer);
		_scoresLocal.Clear();
		_scoresLocal.Fill(ht);
		// current.score becomes the player's stored best, or 0 when the name is not in the list.
		int own = _scoresLocal.IndexOf(current.playerName);
		current.score = (own < 0)? 0 : ((ScoreEntry)_scoresLocal[own]).score;
	}

	void PutLocal()
	{
		// Overwrites the current mode's key with the whole list as XML.
		PlayerPrefs.SetString(prefsKeyLocalScores, _scoresLocal.ToXML(XMLTags.xmlNameTopScores));
	}

	public string DumpLocalString()
	{
		return _scoresLocal.ToXML(XMLTags.xmlNameTopScores);
	}

	public void DumpLocal()
	{
		Debug.Log(DumpLocalString());
	}
}
