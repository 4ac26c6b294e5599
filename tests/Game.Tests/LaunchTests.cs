// The menu scene's jobs (J1-J9), played through the Player as a person would.
using System;
using Xunit;
using UnityEngine;

public class LaunchTests {
	/// <summary>
	/// A saved classic local list of three players, in preference key=value form. Ann is second
	/// with 1500.
	/// </summary>
	const string AnnsScores = "LocalScoresClassic=<lists><topscore><player name=\"Bob\" score=\"3000\" gamesplayed=\"4\" /><player name=\"Ann\" score=\"1500\" gamesplayed=\"2\" /><player name=\"Cid\" score=\"200\" gamesplayed=\"1\" /></topscore></lists>";

	[Fact]
	public void MenuStartsWithSavedNameModeAndMusic() {
		// Play.Begin returns the start-up output, which must include the menu music.
		string start = Play.Begin("Name=Ann", "ExtendedGameMode=1", "MusicEnabled=1");
		string screen = Play.Show();
		Assert.Contains("sound: menuMusic", start);
		Assert.Contains("panel mainMenuPanel", screen);
		Assert.Contains("field playerNameField: Ann", screen);
		Assert.Contains("radio extendedModeButton: on", screen);
		Assert.Contains("radio classicModeButton: off", screen);
		Assert.Contains("toggle musicButton: state 0", screen);
		Assert.True(PersistenceHandler.instance.musicEnabled && PersistenceHandler.instance.extendedGameMode);
	}

	[Fact]
	public void StartGameSavesTheTypedNameAndLoadsTheGame() {
		Play.Begin();
		Assert.Contains("field playerNameField: Flying Penguin", Play.Show());
		PersistenceHandler flame = PersistenceHandler.instance;
		// The typed name has 23 characters, and the field keeps the first 20: "A very long player
		// n". The first start press leaves the menu showing, and only the second one below loads
		// the game.
		Play.Do("press playerEditButton", "type A very long player name", "press startGameButton");
		Assert.Contains("field playerNameField: A very long player n\n", Play.Show());
		string run = Play.Do("press startGameButton");
		Assert.Contains("panel guiLoadingScreenPanel", run);
		Assert.Contains("scene scene_Game", run);
		Assert.Contains("sound: gameMusic", run);
		Assert.Equal("A very long player n", PlayerPrefs.GetString("Name", null));
		// The same PersistenceHandler object is still the instance after scene_Game has loaded.
		Assert.Same(flame, PersistenceHandler.instance);
		Assert.Contains("text playerNameDisplay: A very long player n", Play.Show());
	}

	[Fact]
	public void EmptyNameFieldTakesTheSavedName() {
		Play.Begin("Name=Ann");
		// A blank typed name starts the game under the saved name "Ann" and saves that name again.
		Play.Do("press playerEditButton", "type  ", "press startGameButton");
		Assert.Equal("Ann", PlayerPrefs.GetString("Name", null));
		Assert.Equal("scene_Game", Engine.loadedScene);
	}

	[Fact]
	public void GameModeButtonsSwitchSaveAndTheScoresFollow() {
		Play.Begin();
		// The mode button saves ExtendedGameMode at once, and the score panel opens on the
		// matching list.
		Play.Do("press extendedModeButton");
		Assert.Equal(1, PlayerPrefs.GetInt("ExtendedGameMode", 0));
		string screen = Play.Do("press highScoresButton", "show");
		Assert.Contains("radio scoreExtendedButton: on", screen);
		Assert.Contains("entry: 1 *Frosty X* 5000", screen);
		// Switching back to classic saves 0, and the classic list then leads with "*Frosty* 2000".
		Play.Do("press scoreQuitButton", "press classicModeButton");
		Assert.Equal(0, PlayerPrefs.GetInt("ExtendedGameMode", 1));
		Assert.Contains("entry: 1 *Frosty* 2000", Play.Do("press highScoresButton", "show"));
	}

	[Fact]
	public void LocalScoresListTheModeWithThePlayerHighlighted() {
		Play.Begin("Name=Ann", AnnsScores);
		string screen = Play.Do("press highScoresButton", "show");
		Assert.Contains("text scoreHeader: LOCAL HIGHSCORE", screen);
		Assert.Contains("entry: 1 Bob 3000\n", screen);
		// The saved player's own row carries the highlight mark.
		Assert.Contains("entry: 2 Ann 1500  [highlighted]", screen);
		screen = Play.Do("press scoreExtendedButton", "show");
		// Splitting on "entry:" gives one part more than there are entries, so 11 parts mean 10
		// entries.
		Assert.Equal(10, screen.Split("entry:").Length - 1);
		Assert.Contains("entry: 10 *WereWolf X* 500", screen);
		screen = Play.Do("press scoreQuitButton", "show");
		Assert.Contains("panel mainMenuPanel", screen);
		Assert.DoesNotContain("entry:", screen);
	}

	[Fact]
	public void OnlineScoresAskConsentThenShowRanksAndTopScores() {
		// Port 0 lets the system choose a free port, and server.Port gives the one actually used.
		// http_proxy is set before Play.Begin, so the game's score request goes to this server.
		ScoreServer server = new ScoreServer(0);
		server.Start();
		try {
			Environment.SetEnvironmentVariable("http_proxy", "127.0.0.1:" + server.Port);
			Play.Begin("Name=Ann", AnnsScores);
			string screen = Play.Do("press highScoresButton", "press scoreForwardButton", "show");
			Assert.Contains("text messageHeader: ONLINE NOTIFICATION", screen);
			// Cancelling the consent message leaves allowOnline false and stays on the local list.
			screen = Play.Do("press messageCancelButton", "show");
			Assert.DoesNotContain("messageHeader", screen);
			Assert.Contains("text scoreHeader: LOCAL HIGHSCORE", screen);
			Assert.False(PersistenceHandler.instance.allowOnline);

			// After OK the online list is shown. The server starts empty, so Ann with 1500 ranks
			// first.
			screen = Play.Do("press scoreForwardButton", "press messageOkButton", "show");
			Assert.Contains("text scoreHeader: ONLINE HIGHSCORE", screen);
			Assert.Contains("entry: 1 Ann 1500  [highlighted]", screen);
			// Each forward press moves on from online to world top scores, and then back to local.
			screen = Play.Do("press scoreForwardButton", "show");
			Assert.Contains("text scoreHeader: WORLD TOP SCORES", screen);
			Assert.Contains("entry: 1 Ann 1500", screen);
			Assert.Contains("text scoreHeader: LOCAL HIGHSCORE", Play.Do("press scoreForwardButton", "show"));
		} finally {
			server.Stop();
			Environment.SetEnvironmentVariable("http_proxy", null);
		}
	}

	[Fact]
	public void OnlineScoresWithNoServerShowTheFailureAndStayLocal() {
		ScoreServer server = new ScoreServer(0);
		// Starting and then stopping the server leaves a known port with nothing listening, so the
		// game's request is refused.
		server.Start();
		server.Stop();
		try {
			Environment.SetEnvironmentVariable("http_proxy", "127.0.0.1:" + server.Port);
			Play.Begin();
			string screen = Play.Do("press highScoresButton", "press scoreForwardButton", "press messageOkButton", "show");
			Assert.Contains("text messageHeader: CONNECTION FAILED...", screen);
			Assert.Contains("System reports the following reason:\n    Connection refused", screen);
			Assert.Contains("text scoreHeader: LOCAL HIGHSCORE", screen);
			// One more OK closes the failure message, and the local list stays.
			Assert.DoesNotContain("messageHeader", Play.Do("press messageOkButton", "show"));
		} finally {
			Environment.SetEnvironmentVariable("http_proxy", null);
		}
	}

	[Fact]
	public void AboutPagesMoveForwardAndBack() {
		Play.Begin();
		string screen = Play.Do("press aboutButton", "show");
		Assert.Contains("text aboutHeader: ABOUT US", screen);
		// Page 1 shows first. Forward hides it and shows page 2, and back returns to page 1.
		Assert.Contains("panel aboutPage1", screen);
		screen = Play.Do("press aboutForwardButton", "show");
		Assert.Contains("panel aboutPage2", screen);
		Assert.DoesNotContain("aboutPage1", screen);
		Assert.Contains("panel aboutPage1", Play.Do("press aboutBackButton", "show"));
		Assert.Contains("panel mainMenuPanel", Play.Do("press aboutQuitButton", "show"));
	}

	[Fact]
	public void HelpShowsClassicThenExtendedPage() {
		Play.Begin();
		string screen = Play.Do("press helpButton", "show");
		// The classic page shows first, with nothing extended on screen, until forward moves to
		// the extended page.
		Assert.Contains("text helpHeader: HOW TO PLAY\n", screen);
		Assert.DoesNotContain("EXTENDED", screen);
		screen = Play.Do("press helpForwardButton", "show");
		Assert.Contains("text helpHeaderExtended: HOW TO PLAY: EXTENDED", screen);
		Assert.DoesNotContain("helpClassicPage", screen);
		Assert.Contains("panel helpClassicPage", Play.Do("press helpBackButton", "show"));
		Assert.Contains("panel mainMenuPanel", Play.Do("press helpQuitButton", "show"));
	}

	[Fact]
	public void MusicToggleStopsAndStartsTheMenuTrack() {
		Play.Begin();
		AudioSource music = PersistenceHandler.instance.audio;
		Assert.True(music.isPlaying);
		// The toggle stops the menu track and saves 0. A second press plays it again and saves 1.
		Play.Do("press musicButton");
		Assert.False(music.isPlaying);
		Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
		Assert.Contains("sound: menuMusic", Play.Do("press musicButton"));
		Assert.True(music.isPlaying);
		Assert.Equal(1, PlayerPrefs.GetInt("MusicEnabled", 0));
	}

	[Fact]
	public void TitleWebsiteAndExit() {
		Play.Begin();
		Assert.Contains("panel mainMenuPanel", Play.Do("press titleButton", "show"));
		Assert.Contains("open url: http://www.flyinggame.example", Play.Do("press websiteButton"));
		// Host.Run returns false for the exit button, which is what ends the Player's input loop.
		Assert.False(Host.Run("press exitButton"));
	}
}
