/*
 * Holds one player's name, game count, timestamp text and score, and supports copying, sorting
 * with higher scores first, and a text dump for logging.
 */
using System;
public class ScoreEntry : IComparable
{
	public string playerName;
	public int gamesPlayed;
	public string playedWhen;
	public int score;
	
	public ScoreEntry(string n) {
		playerName = n;
		playedWhen = DateTime.Now.ToString(GameScore.DateTimeFormat);
		score = 0;
	}
	
	public ScoreEntry(ScoreEntry src) {
		playerName = src.playerName;
		gamesPlayed = src.gamesPlayed;
		playedWhen = src.playedWhen;
		score = src.score;
	}
	
	/// <summary>
	/// Reversed comparison: for scores 90 and 40 it returns -1, so the 90 entry sorts ahead; equal
	/// scores return 0.
	/// </summary>
	int IComparable.CompareTo(Object obj) {
		ScoreEntry se = obj as ScoreEntry;
		if (score < se.score) return 1;
		if (score > se.score) return -1;
		return 0;
	}
	
	public static void CloneFromTo(ScoreEntry src, ScoreEntry tgt) {
		// If either argument is null, nothing is copied.
		if (src != null && tgt != null) {
			tgt.playerName = src.playerName;
			tgt.gamesPlayed = src.gamesPlayed;
			tgt.playedWhen = src.playedWhen;
			tgt.score = src.score;			
		}
	}
	
	/// <summary>
	/// The score stays unchanged; only the game count and timestamp restart.
	/// </summary>
	public void Reset() {
		gamesPlayed = 0;
		playedWhen = DateTime.Now.ToString(GameScore.DateTimeFormat);
	}
	
	public string DumpString() {
		string s = "############ Begin ScoreEntry Dump ################\n" +
				"---------------------------------------------------" +
				"\nPlayernName:  \t" + playerName +
				"\n#GamesPlayed: \t" + gamesPlayed + 
				"\nScore:\t\t \t" + score +
				"\nPlayedWhen:   \t" + playedWhen;
		return s;			
	}
	
	public void Dump() {
		UnityEngine.Debug.Log(DumpString());
	}				
}
