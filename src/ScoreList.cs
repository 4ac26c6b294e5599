using System;
using System.Collections;

// this is a number of entries in sorted descending order of score
// score can be appended up to the length of the incoming list, then some score must be dropped
// to maintain length.
// 
// persistence of scorelist as XML html text 

public class ScoreList : ArrayList
{
	public const int ScoreListLength = 50;
	
	/// <summary>
	/// Fill and AppendCopyAndTrim stop at maxCount, while appends are capped at ScoreListLength.
	/// </summary>
	private int maxCount;   // max count can be less than list length, but never more
	public int baseRank = 1;  // shows the first rank, when this list is contained within another list
	
	public ScoreList(int limit) {
		if ((maxCount = limit) < 1) throw new ArgumentException("ScoreList cannot be zero sized","original");
	}
	
	public ScoreList(Hashtable[] src, int limit) {
		if ((maxCount = limit) < 1) throw new ArgumentException("ScoreList cannot be zero sized","original");			
		Fill(src);
	}
	
	public void Fill(Hashtable[] src) {
		if (src != null) {
			// Adds to any existing entries and reads at most maxCount items. A missing or
			// unparsable score turns into an ArgumentException.
			for (int i = 0; i < src.Length && i < maxCount; i++) {
				try {
					ScoreEntry se = new ScoreEntry(src[i][XMLTags.xmlAttributePlayerName] as string);
					se.score = int.Parse(src[i][XMLTags.xmlAttributeScore] as string);
					if (!int.TryParse(src[i][XMLTags.xmlAttributeGamesPlayed] as string,out se.gamesPlayed)) se.gamesPlayed = 0;
					try{
						if (src[i].ContainsKey(XMLTags.xmlAttributeTimestamp)) se.playedWhen = src[i][XMLTags.xmlAttributeTimestamp] as string;
					} catch {}  // do not care if not found, playedWhen stays at current time
					Add(se);
				} catch {
					throw new ArgumentException("ScoreList Format Error","original");		
				}
			}
			Sort();
		}
	}
	
	public void AppendCopyAndTrim(ScoreEntry srcentry) {
		// The insert position does not matter since Sort reorders everything. Once Count exceeds
		// maxCount nothing is added.
		int insertIdx = Count - 1;  // insert before last item
		if ( insertIdx < 0 ) insertIdx = 0;  // if it is the first score, put it just there
		if ( insertIdx < maxCount) {
			// create clone
			ScoreEntry se = new ScoreEntry(srcentry);
			Insert(insertIdx,se);
			// if we get too long, ie. more than maxcount, drop last
			Sort();
			// Drops one entry, the lowest score after sorting, trimming an overflowing list back
			// to 50.
			if ( Count > ScoreListLength ) RemoveAt(Count - 1);
		}
	}
	
	public void AppendCopy(ScoreEntry srcentry) {
		// Once full, further entries are ignored whatever their score.
		if ( Count < ScoreListLength) {
			ScoreEntry se = new ScoreEntry(srcentry);
			Add(se);
			Sort();
		}
	}
	
	// IndexOf finds the index for the first occurensce of this playername
	
	public int IndexOf(string pname) {
		// Only the first maxCount entries are searched, unlike LastIndexOf.
		for (int i = 0; i < this.Count && i < maxCount; i++) {
			if ( ((ScoreEntry)this[i]).playerName == pname ) return i;
		}
		return -1;
	}
	
	// LastIndexOf finds the index for the last occurensce of this playername
	
	public int LastIndexOf(string pname) {
		for (int i = this.Count - 1; i >= 0; i--) {
			if ( ((ScoreEntry)this[i]).playerName == pname ) return i;
		}
		return -1;
	}	
	
	// this converts this scorelist into an XML document string

	public string ToXML(string groupname) {
		string s = 	"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
					"<lists>\n";
		s += "\t<" + groupname + " baserank=\"" + baseRank + "\">\n" ;				
		foreach (ScoreEntry se in this) {
			s += 	"\t\t<player " +
					"name=\"" + System.Security.SecurityElement.Escape(se.playerName) + "\" " +
					"score=\"" + se.score + "\" " +
					"gamesplayed=\"" + se.gamesPlayed + "\" " +
					"playedwhen=\"" + se.playedWhen + "\"/>\n";
		}
		
		s += 	"\t</" + groupname + ">\n" + 
				"</lists>\n";
		return s;						
	}	
}
