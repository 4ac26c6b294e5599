// The rules the game's jobs rest on: local and online scores, the XML they travel in, the level file, the turn's stats.
using System;
using System.Collections;
using System.IO;
using Xunit;
using UnityEngine;

/// <summary>
/// Each test builds its own state; the ones that touch preferences first call Play.Begin, which
/// rewrites the preference file and reseeds the random generator.
/// </summary>
public class RulesTests {
	const string Header = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";

	// the local list saved under a preference key
	static ScoreList Saved(string key) {
		// Reads back what a GameScore saved: the stored XML string is parsed for "player" items
		// under the "topscore" group and loaded into a list capped at 50 entries.
		return new ScoreList(new XMLParser().ParseString(PlayerPrefs.GetString(key, null), "topscore", "player"), 50);
	}

	static void AssertSorted(ScoreList list) {
		// Checks the order is by score from best down, with equal neighbours allowed; an empty or
		// one-entry list passes trivially.
		for (int i = 1; i < list.Count; i++) Assert.True(((ScoreEntry)list[i - 1]).score >= ((ScoreEntry)list[i]).score);
	}

	static ScoreEntry At(ScoreList list, int i) { return (ScoreEntry)list[i]; }

	/// <summary>
	/// Builds a row shaped like a parsed XML item: name, score and gamesplayed, all as strings, so
	/// ScoreList can be fed without going through the parser.
	/// </summary>
	static Hashtable Row(string name, string score) {
		Hashtable h = new Hashtable();
		h["name"] = name; h["score"] = score; h["gamesplayed"] = "1";
		return h;
	}

	[Fact]
	public void AddResult_KeepsThePlayersBestSortedAndSavedPerMode() {
		Play.Begin("Name=Ann");
		GameScore gs = new GameScore();
		// A fresh Classic list already holds 10 default entries, so Ann's first result makes it
		// 11.
		Assert.Equal(10, gs.scoresLocal.Count);
		Assert.Equal(1500, gs.AddResult(1500));
		Assert.Equal(1500, gs.AddResult(900));	// lower: the best stays
		Assert.Equal(11, gs.scoresLocal.Count);
		Assert.Equal(2500, gs.AddResult(2500));	// higher: replaces the old entry
		Assert.Equal(11, gs.scoresLocal.Count);
		// IndexOf looks an entry up by player name; 2500 beats every default, so Ann is first.
		Assert.Equal(0, gs.scoresLocal.IndexOf("Ann"));
		AssertSorted(gs.scoresLocal);
		ScoreList saved = Saved("LocalScoresClassic");
		Assert.Equal(11, saved.Count);
		Assert.Equal("Ann", At(saved, 0).playerName);
		Assert.Equal(2500, At(saved, 0).score);

		// the other mode has its own list and key
		gs.mode = GameScore.modeTag.Extended;
		Assert.Equal(10, gs.scoresLocal.Count);
		// Switching mode swaps in a separate default list whose top entry is this name, and no
		// Extended result exists yet, so the best there is 0.
		Assert.Equal("*Frosty X*", At(gs.scoresLocal, 0).playerName);
		Assert.Equal(0, gs.scoreBest);
		gs.AddResult(4200);
		ScoreList extended = Saved("LocalScoresExtexnded");
		Assert.Equal(4200, At(extended, extended.IndexOf("Ann")).score);
		// The Extended result must not touch the Classic key, which still holds Ann plus the 10
		// defaults.
		Assert.Equal(11, Saved("LocalScoresClassic").Count);

		gs.mode = GameScore.modeTag.Classic;
		Assert.Equal(2500, gs.scoreBest);
		Assert.Equal(-1, gs.scoresLocal.IndexOf("*Frosty X*"));

		// a GameScore made later starts with the player's best
		Assert.Equal(2500, new GameScore().current.score);
	}

	[Fact]
	public void PlayerName_IsCutTo20AndDeleterNameErasesLocalScores() {
		Play.Begin();
		GameScore gs = new GameScore();
		gs.playerName = "Abcdefghijklmnopqrstuvwxyz";
		// 26 letters go in, the first 20 are kept, and the cut name is also stored under the
		// "Name" preference.
		Assert.Equal("Abcdefghijklmnopqrst", gs.playerName);
		Assert.Equal("Abcdefghijklmnopqrst", PlayerPrefs.GetString("Name", null));
		gs.playerName = "ABCDEFGHIJKLMNOPQRST";	// only the case differs: kept as it was
		Assert.Equal("Abcdefghijklmnopqrst", gs.playerName);

		gs.AddResult(3000);
		Assert.Equal(11, Saved("LocalScoresClassic").Count);
		gs.playerName = GameScore.DeleterName;
		Assert.Equal(GameScore.DefaultName, gs.playerName);
		Assert.Equal(GameScore.DefaultName, PlayerPrefs.GetString("Name", null));
		// Setting the deleter name removes the player's entry from memory and from the saved key,
		// leaving only the 10 defaults.
		Assert.Equal(10, gs.scoresLocal.Count);
		Assert.Equal(-1, gs.scoresLocal.IndexOf("Abcdefghijklmnopqrst"));
		Assert.Equal(10, Saved("LocalScoresClassic").Count);
	}

	[Fact]
	public void ScoreList_FillSortsStopsAtLimitAndRejectsBadEntries() {
		// With a limit of 3, rows are sorted by score (b 300, c 200, a 100) and the lowest, d with
		// 50, is left out.
		ScoreList list = new ScoreList(new Hashtable[] { Row("a", "100"), Row("b", "300"), Row("c", "200"), Row("d", "50") }, 3);
		Assert.Equal(new[] { "b", "c", "a" }, new[] { At(list, 0).playerName, At(list, 1).playerName, At(list, 2).playerName });
		// A score that is not a number, and a limit of 0, are both rejected with
		// ArgumentException.
		Assert.Throws<ArgumentException>(() => new ScoreList(new Hashtable[] { Row("a", "lots") }, 3));
		Assert.Throws<ArgumentException>(() => new ScoreList(0));
	}

	[Fact]
	public void ScoreList_AppendCopyAndTrimKeepsOrderAndToXmlReadsBack() {
		ScoreList list = new ScoreList(new Hashtable[] { Row("Ann Lee", "300"), Row("Bob", "100") }, 10);
		ScoreEntry mine = new ScoreEntry("Cy");
		mine.score = 200;
		list.AppendCopyAndTrim(mine);
		mine.score = 999;	// a copy went in
		Assert.Equal(new[] { 300, 200, 100 }, new[] { At(list, 0).score, At(list, 1).score, At(list, 2).score });

		// baseRank is not part of the entries; it travels as an attribute of the group element,
		// checked below.
		list.baseRank = 7;
		string xml = list.ToXML("scorelist");
		ScoreList back = new ScoreList(new XMLParser().ParseString(xml, "scorelist", "player"), 10);
		Assert.Equal(3, back.Count);
		for (int i = 0; i < 3; i++) {
			Assert.Equal(At(list, i).playerName, At(back, i).playerName);
			Assert.Equal(At(list, i).score, At(back, i).score);
			Assert.Equal(At(list, i).gamesPlayed, At(back, i).gamesPlayed);
			// The round trip must keep all four entry fields, not just name and score.
			Assert.Equal(At(list, i).playedWhen, At(back, i).playedWhen);
		}
		Assert.Equal("7", XMLParser.GetGroupAttribute(xml, "scorelist", "baserank"));

		// a name with characters the XML uses comes back as it was
		mine = new ScoreEntry("Ice_Man \"A=1\" </>");
		list.AppendCopyAndTrim(mine);
		back = new ScoreList(new XMLParser().ParseString(list.ToXML("scorelist"), "scorelist", "player"), 10);
		// The newcomer's score is below 100, so it sorts to the end at index 3, and its quotes,
		// equals sign, slash and angle brackets must survive escaping.
		Assert.Equal(3, back.IndexOf(mine.playerName));

		// a full list keeps its best: a lower newcomer is the one dropped
		Hashtable[] rows = new Hashtable[ScoreList.ScoreListLength];
		// Scores run 1000, 999, … down to 1000 - (ScoreListLength - 1), all above the newcomer's
		// 1.
		for (int i = 0; i < rows.Length; i++) rows[i] = Row("P" + i, (1000 - i).ToString());
		ScoreList full = new ScoreList(rows, ScoreList.ScoreListLength);
		mine.score = 1;
		full.AppendCopyAndTrim(mine);
		Assert.Equal(ScoreList.ScoreListLength, full.Count);
		Assert.Equal(-1, full.IndexOf(mine.playerName));
		// The old last entry stays last: for a length of 10 that is 1000 - 10 + 1 = 991.
		Assert.Equal(1000 - rows.Length + 1, At(full, full.Count - 1).score);
	}

	[Fact]
	public void XmlParser_ReadsGroupItemsAndGroupAttributes() {
		string xml = Header + "<lists>\n<topscore baserank=\"4\">\n"
			+ "<player name=\"Big  Bird\" score=\"10\" />\n<player name=\"X\" score=\"5\" />\n</topscore>\n</lists>";
		XMLParser p = new XMLParser();
		Hashtable[] items = p.ParseString(xml, "topscore", "player");
		Assert.Equal(2, items.Length);
		// The double space inside the attribute value is kept as written.
		Assert.Equal("Big  Bird", items[0]["name"]);
		Assert.Equal("10", items[0]["score"]);
		Assert.Equal("X", items[1]["name"]);
		// Asking for a group the document lacks gives null rather than an empty array.
		Assert.Null(p.ParseString(xml, "scorelist", "player"));
		Assert.Equal("4", XMLParser.GetGroupAttribute(xml, "topscore", "baserank"));
		// A missing attribute, or a missing group, reads as an empty string, not null.
		Assert.Equal("", XMLParser.GetGroupAttribute(xml, "topscore", "playerrank"));
		Assert.Equal("", XMLParser.GetGroupAttribute(xml, "scorelist", "baserank"));
	}

	// runs Create and gives back what it logged
	static string Create(ItemArrayHandler level, string text) {
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		// Console.Out is put back in finally, so a Create that throws does not leave later output
		// captured here.
		try { level.Create(new TextAsset(text)); } finally { Console.SetOut(console); }
		return log.ToString();
	}

	[Fact]
	public void LevelFile_BadLineIsSkippedAndItemsWalkRewindAndLoop() {
		Play.Begin();
		ItemArrayHandler level = new GameObject("level").AddComponent<ItemArrayHandler>();
		// The first line is the item count; each further line is distance, height, type,
		// consumable flag and value, and "line #2" counts item lines from 1 after the header.
		string log = Create(level, "3\n10,1.5,0,1,0.1\n20,oops\n30,-2,2,0,0.2\n");
		Assert.Contains("error parsing level item entry, line #2", log);
		ItemArrayHandler.Item first = level.NextItem();
		Assert.Equal(10f, first.positionAtDistance);
		Assert.Equal(1.5f, first.positionAtHeight);
		Assert.Equal(ItemArrayHandler.itemType.Energizer, first.type);
		Assert.True(first.isConsumeable);
		Assert.Equal(0.1f, first.value);
		// A bad line keeps its slot and comes back as null, so callers of NextItem must allow for
		// null before the end.
		Assert.Null(level.NextItem());	// the bad line
		ItemArrayHandler.Item last = level.NextItem();
		Assert.Equal(ItemArrayHandler.itemType.Blocker, last.type);
		Assert.False(last.isConsumeable);
		Assert.Null(level.NextItem());	// the end
		level.Rewind();
		// Rewind returns to the very same Item object, not a re-parsed copy.
		Assert.Same(first, level.NextItem());

		// looping: past the end comes the first again, shifted by the last distance plus one step (30/3)
		level.AutoLoop = true;
		level.NextItem(); level.NextItem();
		Assert.Same(first, level.NextItem());
		// After the wrap the offset grows from 0 to 40, and Rewind sets it back to 0.
		Assert.Equal(40f, level.distanceOffset);
		level.Rewind();
		Assert.Equal(0f, level.distanceOffset);

		ItemArrayHandler fresh = new GameObject("level2").AddComponent<ItemArrayHandler>();
		// A header that is not a number leaves the handler with no items.
		Assert.Contains("error in level-description header", Create(fresh, "many\n10,1,0,1,0.1\n"));
		Assert.Equal(0, fresh.itemCount);

		// a bad last line, missing lines or no items at all still make a level
		Create(fresh, "2\n10,1,0,1,0.1\n20,oops\n");
		fresh.AutoLoop = true;
		fresh.NextItem(); fresh.NextItem(); fresh.NextItem();
		Assert.Equal(15f, fresh.distanceOffset);	// the last good distance plus one step (10/2)
		// The header promises 3 items but only 1 line follows, which is logged yet still loads.
		Assert.Contains("error in level-description, line #2", Create(fresh, "3\n10,1,0,1,0.1\n"));
		Create(fresh, "0\n");
		Assert.Equal(0, fresh.itemCount);
		Assert.Null(fresh.NextItem());
	}

	[Fact]
	public void GameStats_EnergyIsCappedAndPenguinsStopAtZero() {
		GameController.GameStats s = new GameController.GameStats(null);
		// The starting energy is 100 here: using 30 leaves 70, and asking for 100 then yields only
		// the 70 left.
		Assert.Equal(30f, s.UseEnergy(30f));
		Assert.Equal(70f, s.energyLeft);
		Assert.Equal(70f, s.UseEnergy(100f));	// only what was left
		Assert.Equal(0f, s.energyLeft);
		s.RecoverEnergy(20f);
		Assert.Equal(20f, s.energyLeft);
		s.RecoverEnergy(500f);
		Assert.Equal(GameController.GameStats.StartEnergy, s.energyLeft);
		// Three penguins to start: each kill returns what is left, and the count stops at 0
		// instead of going negative.
		Assert.Equal(new[] { 2, 1, 0, 0 }, new[] { s.KillPenguin(), s.KillPenguin(), s.KillPenguin(), s.KillPenguin() });
	}

	[Fact]
	public void GameStats_EndTurnAddsDistanceAndResetStartsOver() {
		GameController.GameStats s = new GameController.GameStats(null);
		s.currentDistance = 50f; s.UseEnergy(60f);
		// EndTurn adds the turn's distance to the total, clears it and refills energy, so 50 + 25
		// gives 75.
		s.EndTurn();
		s.currentDistance = 25f;
		s.EndTurn();
		Assert.Equal(75f, s.totalDistance);
		Assert.Equal(0f, s.currentDistance);
		Assert.Equal(GameController.GameStats.StartEnergy, s.energyLeft);
		s.KillPenguin(); s.UseEnergy(10f);
		// Reset undoes kills, energy use and the total distance alike.
		s.Reset();
		Assert.Equal(GameController.GameStats.StartPenguins, s.penguinsLeft);
		Assert.Equal(GameController.GameStats.StartEnergy, s.energyLeft);
		Assert.Equal(0f, s.totalDistance);
	}

	/// <summary>
	/// Drives a coroutine to its end on this thread by calling MoveNext until it stops; the yielded
	/// values are ignored.
	/// </summary>
	static void Run(IEnumerator e) { while (e.MoveNext()) {} }

	[Fact]
	public void Online_ListsComeBackAsServerRanksThemAndFailureInvalidates() {
		Play.Begin();
		ScoreServer server = new ScoreServer(0);
		server.Start();
		try {
			// The game's web requests are sent to the local test server through this proxy
			// variable, which is process-wide and cleared in finally.
			Environment.SetEnvironmentVariable("http_proxy", "127.0.0.1:" + server.Port);
			GameScore gs = null;
			for (int i = 1; i <= 12; i++) {	// "Pen 1" best ... "Pen 12" last
				gs = new GameScore();
				gs.playerName = "Pen " + i;
				// Scores fall from 1200 for "Pen 1" to 100 for "Pen 12", so each new player ranks
				// last.
				gs.current.score = 1300 - 100 * i;
				Run(gs.PutAndFetchOnline());
				Assert.False(gs.lastConnectFailed);
			}
			Assert.Equal(12, gs.scoresOnlinePlayerRank);
			// Ranked 12th, the player would be shown from rank 8, but a window of 10 ending at 12
			// has to start at 3; its first entry is "Pen 3" and its tenth is "Pen 12" with 100.
			Assert.Equal(3, gs.scoresOnline.baseRank);	// from 4 above, but a full 10
			Assert.Equal(10, gs.scoresOnline.Count);
			Assert.Equal("Pen 3", At(gs.scoresOnline, 0).playerName);
			Assert.Equal(100, At(gs.scoresOnline, 9).score);
			// The top list starts at rank 1 with "Pen 1" and 1200, while still reporting the
			// player's own rank, 12.
			Assert.Equal(12, gs.scoresOnlineTopPlayerRank);
			Assert.Equal(1, gs.scoresOnlineTop.baseRank);
			Assert.Equal("Pen 1", At(gs.scoresOnlineTop, 0).playerName);
			Assert.Equal(1200, At(gs.scoresOnlineTop, 0).score);
			gs.playerName = "";	// an empty name only asks
			Run(gs.FetchOnline());
			Assert.False(gs.lastConnectFailed);

			// with the server gone the request fails and the lists are dropped
			server.Stop();
			Run(gs.FetchOnline());
			// A failed request sets the flag, leaves a message, and drops both the online list and
			// the player's rank to null and -1.
			Assert.True(gs.lastConnectFailed);
			Assert.False(string.IsNullOrEmpty(gs.lastConnectResult));
			Assert.False(gs.scoresOnlineValid);
			Assert.Null(gs.scoresOnline);
			Assert.Equal(-1, gs.scoresOnlinePlayerRank);
		} finally {
			// Stop is called again in case an assertion failed before the first Stop.
			server.Stop();
			Environment.SetEnvironmentVariable("http_proxy", null);
		}
	}
}
