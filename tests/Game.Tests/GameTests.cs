// The game scene's jobs (J10-J15), played through the Player; birds are put in the pingu's way by hand
// where a test needs a catch.
using System;
using Xunit;
using UnityEngine;
using State = GameController.stateTag;

public class GameTests {
	/// <summary>
	/// The getter reads GameController.instance on every access, so each test sees whatever
	/// controller that field holds at that moment and never a value cached earlier.
	/// </summary>
	static GameController game { get { return GameController.instance; } }

	/// <summary>
	/// Starts the Player with saved preferences given as key=value strings, such as
	/// "ExtendedGameMode=1". It then presses the start button and lets one second run, and the
	/// first pingu must then be ready. Every test here starts with this.
	/// </summary>
	static void StartGame(params string[] prefs) {
		Play.Begin(prefs);
		Play.Do("press startGameButton", "wait 1");
		Assert.Equal(State.PinguReady, game.gameState);
	}

	/// <summary>
	/// Polls in steps of 0.1 s of game time, up to 150 steps (15 s). It stops as soon as the state
	/// is any of the given ones, and the assert below fails the test if the limit ran out first.
	/// </summary>
	static void WaitFor(params State[] states) {
		for (int i = 0; i < 150 && Array.IndexOf(states, game.gameState) < 0; i++) Play.Do("wait 0.1");
		Assert.Contains(game.gameState, states);
	}

	// no more birds, none still to come: the pingu flies alone
	static void ClearSky() {
		// The launcher coroutine is stopped before the birds are destroyed, so no new bird can
		// appear afterwards. DestroyImmediate removes the birds within this frame, so the next
		// command already runs in an empty sky.
		game.StopCoroutine("BirdLauncher");
		foreach (BirdHandler b in UnityEngine.Object.FindObjectsOfType(typeof(BirdHandler))) UnityEngine.Object.DestroyImmediate(b.gameObject);
	}

	/// <summary>
	/// The "as" cast gives null instead of throwing if the returned array is not a T[].
	/// </summary>
	static T[] All<T>() where T : class { return UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[]; }

	// launches and puts a bird on the pingu: it catches it
	static BirdHandler Catch(string layer) {
		// Launches the pingu and waits until it is in the air, so a bird can be moved onto it.
		Play.Do("tap");
		WaitFor(State.PinguLaunched);
		BirdHandler bird = null;
		// Looks for a bird on the named layer, advancing one frame per try for up to 60 frames. If
		// several birds match, the last one found wins. If none shows up in time, bird stays null
		// and the next line throws.
		for (int i = 0; i < 60 && bird == null; i++) {
			foreach (BirdHandler b in All<BirdHandler>()) if (b.gameObject.layer == LayerMask.NameToLayer(layer)) bird = b;
			if (bird == null) Engine.Frame();
		}
		// A bird placed on the pingu and given 0.05 s of game time is enough for the catch to take
		// effect, and the state must then be PinguFlying.
		bird.transform.position = Play.Find<PinguHandler>().transform.position;
		Play.Do("wait 0.05");
		Assert.Equal(State.PinguFlying, game.gameState);
		return bird;
	}

	/// <summary>
	/// One tap, and then the next pingu must come up ready within WaitFor's limit.
	/// </summary>
	static void NextTurn() {
		Play.Do("tap");
		WaitFor(State.PinguReady);
	}

	[Fact]
	public void UncaughtPinguCrashesAndTheNextTurnStarts() {
		StartGame();
		// The sky is cleared before the launch, so no bird can catch this pingu.
		ClearSky();
		Play.Do("tap");
		WaitFor(State.PinguLaunched);
		// The start position is read only once the pingu is launched, so the x check below
		// measures flight from that point.
		Vector3 start = Play.Find<PinguHandler>().transform.position;
		Assert.Equal(State.PinguLaunched, game.gameState);
		// After 0.3 s the pingu must be more than 1 unit further along x, and the main camera must
		// have moved past x = 0.5 to follow it.
		Play.Do("tap", "wait 0.3");
		Assert.True(Play.Find<PinguHandler>().transform.position.x > start.x + 1);
		Assert.True(Camera.main.transform.position.x > 0.5f);
		ClearSky();
		WaitFor(State.UserActionRequired);
		string screen = Play.Do("wait 0.2", "show");
		// One life of three is gone: a new game shows x3, as the restart test below checks.
		Assert.Contains("text lifeCount: x2", screen);
		Assert.Contains("sprite PinguDeath(Clone)", screen);
		Assert.Contains("(hidden)", screen);
		// Leading zeros are allowed, but a non-zero digit must follow them, so the distance
		// counted must be positive.
		Assert.Matches("text distanceText: DISTANCE: 0*[1-9]", screen);
		// The sign post colour must have full red and alpha, a fractional green and blue below
		// 0.10. Its label must begin with a non-zero digit.
		Assert.Matches("sprite SignPost\\(Clone\\): RGBA\\(1.00, 0.[0-9]+, 0.0[0-9], 1.00\\)\ntext signPostLabel: [1-9][0-9.]+\n", screen);
		// either side of the middle threshold the post shows nearly the middle colour
		DistancePostHandler post = Play.Find<DistancePostHandler>();
		// The distance is set 1 below and 1 above midValue. Each time, the summed red and green
		// difference from midColor must stay under 0.05, so the colour does not jump at the
		// threshold.
		foreach (float d in new[] { post.midValue - 1, post.midValue + 1 }) {
			post.distance = d;
			Color c = post.GetComponent<SimpleSprite>().Color;
			Assert.True(Mathf.Abs(c.r - post.midColor.r) + Mathf.Abs(c.g - post.midColor.g) < 0.05f);
		}
		Assert.Matches("text scoreText: TOTAL: 0*[1-9]", screen);
		// Tapping after the crash plays a click and readies the catapult. The lives stay at x2, so
		// starting the next turn costs no life.
		string next = Play.Do("tap", "wait 1.5");
		Assert.Contains("sound: click", next);
		Assert.Contains("sound: catapultReady", next);
		Assert.Equal(State.PinguReady, game.gameState);
		Assert.Contains("text lifeCount: x2", Play.Show());
	}

	[Fact]
	public void CaughtPinguFlapsSpendingEnergyAndLands() {
		StartGame();
		// One second of play gives the launcher time to send birds, so Catch has one to pick.
		Play.Do("wait 1");
		BirdHandler bird = Catch("Birds");
		// A caught pingu is parented to the transform of the bird carrying it.
		Assert.Same(bird.transform, Play.Find<PinguHandler>().transform.parent);
		// Array.Find gives null if no second bird exists, and the next line would then throw.
		BirdHandler stray = Array.Find(All<BirdHandler>(), b => b != bird);
		// The stray bird is put 100 units ahead of the camera. Within 0.2 s it must be back within
		// two view widths of the camera.
		stray.transform.position = new Vector3(Camera.main.transform.position.x + 100, 2, 0);
		Play.Do("wait 0.2");
		Assert.True(Mathf.Abs(stray.transform.position.x - Camera.main.transform.position.x) < 2 * game.camViewWidth);
		Assert.Contains("sound: birdFlap", Play.Do("tap"));
		Play.Do("wait 0.2");
		// One flap drains the energy bar to a value shown as starting with 0.9.
		Assert.Contains("bar energyBar: 0.9", Play.Show());
		Play.Do("tap", "tap", "tap");
		// After three more flaps the bar is read. If the pingu is still flying 0.4 s later, the
		// bar must have refilled above that low value.
		float low = game.gameGui.guiEnergyBar.Value;
		Play.Do("wait 0.4");
		if (game.gameState == State.PinguFlying) Assert.True(game.gameGui.guiEnergyBar.Value > low);
		WaitFor(State.UserActionRequired);
		Assert.Matches("text signPostLabel: [0-9.]+", Play.Show());
		Assert.True(Play.Find<PinguHandler>().renderer.enabled);
	}

	[Fact]
	public void FlappingInRhythmKeepsTheCarryingBirdUp() {
		StartGame();
		Play.Do("wait 1");
		BirdHandler bird = Catch("Birds");
		// 15 taps 0.2 s apart give 3 s of steady flapping, after which the bird must still fly
		// above y = 1.
		for (int i = 0; i < 15; i++) Play.Do("tap", "wait 0.2");
		Assert.Equal(State.PinguFlying, game.gameState);
		Assert.True(bird.transform.position.y > 1);
	}

	[Fact]
	public void ThirdPinguEndsTheGameAndGoRestartsUnderTheTypedName() {
		StartGame();
		// Each turn is flown with an empty sky, so each pingu is lost. The results state is
		// accepted because the third loss ends the game.
		for (int turn = 0; turn < 3; turn++) {
			if (turn > 0) NextTurn();
			ClearSky();
			Play.Do("tap");
			WaitFor(State.UserActionRequired, State.ResultsShowing);
		}
		Assert.Equal(State.ResultsShowing, game.gameState);
		Play.Do("wait 2");
		string screen = Play.Show();
		// The score text looks like "TOTAL: 00123". Substring(7) drops the 7 characters "TOTAL: ",
		// and int.Parse turns "00123" into 123.
		int total = int.Parse(game.gameGui.guiScoreText.Text.Substring(7));
		Assert.Contains("panel resultsPanel", screen);
		Assert.Contains("text resultsScoreText: " + total + "\n", screen);
		Assert.Contains("text resultsBestScoreText: " + total + "\n", screen);
		// The finished game is saved in the classic local list under the default name, with the
		// same total.
		Assert.Contains("name=\"Flying Penguin\" score=\"" + total + "\"", PlayerPrefs.GetString("LocalScoresClassic", null));
		// Losing focus on the results screen neither pauses the game nor stops fixed time.
		Play.Do("unfocus");	// the game is over: nothing to pause
		Assert.Equal(State.ResultsShowing, game.gameState);
		Assert.True(Time.fixedDeltaTime > 0);

		// The name typed into the results field is used when Go restarts the game. The new game
		// has three lives and a zero score, and the name is saved under "Name".
		screen = Play.Do("press resultsNameField", "type Zed", "press goButton", "wait 0.3", "show");
		Assert.DoesNotContain("resultsPanel", screen);
		Assert.Contains("text playerNameDisplay: Zed", screen);
		Assert.Contains("text lifeCount: x3", screen);
		Assert.Contains("TOTAL: 00000", screen);
		Assert.Equal("Zed", PlayerPrefs.GetString("Name", null));
	}

	[Fact]
	public void PauseStopsTimeResumeRestartQuitAndFocusLoss() {
		StartGame();
		Play.Do("tap", "wait 0.2");
		Assert.Equal(State.PinguLaunched, game.gameState);
		Assert.Contains("panel pausePanel", Play.Do("press pauseButton", "show"));
		Assert.Equal(State.GamePaused, game.gameState);
		// The pingu's position while paused is kept. A second of waiting must not move it, because
		// time is stopped.
		Vector3 held = Play.Find<PinguHandler>().transform.position;
		Play.Do("wait 1");
		Assert.Equal(held, Play.Find<PinguHandler>().transform.position);
		Assert.DoesNotContain("pausePanel", Play.Do("press resumeButton", "show"));
		Assert.Equal(State.PinguLaunched, game.gameState);
		Assert.Equal(1, Time.timeScale);

		// Restarting from the pause panel starts a fresh game with three lives and restores normal
		// time.
		Play.Do("press pauseButton", "press restartButton", "wait 1");
		Assert.Equal(State.PinguReady, game.gameState);
		Assert.Equal(1, Time.timeScale);
		Assert.Contains("text lifeCount: x3", Play.Show());

		// A focus loss pauses with timeScale 0. A second focus loss must not toggle it back.
		Play.Do("unfocus");
		Assert.Equal(State.GamePaused, game.gameState);
		Assert.Equal(0, Time.timeScale);
		Play.Do("unfocus");	// losing the focus again keeps it paused
		Assert.Equal(State.GamePaused, game.gameState);
		Assert.Equal(0, Time.timeScale);
		// Quitting from pause loads scene_Launch and sets the time scale back to 1.
		Assert.Contains("panel mainMenuPanel", Play.Do("press quitButton", "show"));
		Assert.Equal("scene_Launch", Engine.loadedScene);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void InGameHighScoresListTheModeWithItsButtonsDisabled() {
		StartGame("ExtendedGameMode=1");
		string screen = Play.Do("press pauseButton", "press pauseHighScoresButton", "show");
		Assert.Contains("panel scorePanel(Clone)", screen);
		Assert.Contains("entry: 1 *Frosty X* 5000", screen);
		// In game, the mode buttons show the current mode but are disabled, so pressing the
		// classic button below leaves them unchanged.
		Assert.Contains("radio scoreExtendedButton: on (disabled)", screen);
		Assert.Contains("radio scoreClassicButton: off (disabled)", screen);
		Assert.Contains("radio scoreClassicButton: off (disabled)", Play.Do("press scoreClassicButton", "show"));
		// Leaving the score panel returns to the pause panel, not to the game.
		screen = Play.Do("press scoreQuitButton", "show");
		Assert.DoesNotContain("scorePanel", screen);
		Assert.Contains("panel pausePanel", screen);
	}

	[Fact]
	public void ExtendedModePlacesTheLevelTurboBirdsAndHandOver() {
		StartGame("ExtendedGameMode=1");
		string screen = Play.Show();
		// Extended mode tints the HUD background grey.
		Assert.Contains("sprite hudBackground: RGBA(0.50, 0.50, 0.50, 1.00)", screen);
		Assert.Contains("items Energizer: 7\nitems Thrower: 4\nitems Blocker: 4", screen);
		Play.Do("wait 2");
		// After 2 s the regex demands at least one turbo bird among the birds.
		Assert.Matches("birds: [0-9]+ \\(turbo: [1-9]", Play.Show());
		BirdHandler carrier = Catch("Birds");
		BirdHandler turbo = null;
		foreach (BirdHandler b in All<BirdHandler>()) if (b.gameObject.layer == LayerMask.NameToLayer("SpeedBird")) turbo = b;
		// The turbo bird is moved onto the bird that carries the pingu. The catch hands the pingu
		// and control over to the turbo bird.
		turbo.transform.position = carrier.transform.position;
		Assert.Contains("sound: turboEngine", Play.Do("wait 0.05"));
		Assert.True(Mathf.Abs(turbo.rigidbody.velocity.y) < 0.4f);	// a carried pingu brings no push
		Assert.Same(turbo.GetComponent<BirdCatchedHandler>(), game.controlledBird);
		Assert.Same(turbo.transform, Play.Find<PinguHandler>().transform.parent);
		WaitFor(State.UserActionRequired);
		// In extended mode the sign post's middle threshold is 800.
		Assert.Equal(800, Play.Find<DistancePostHandler>().midValue);
	}

	[Fact]
	public void ExtendedItemsActOnTheCarryingBird() {
		StartGame("ExtendedGameMode=1");
		Play.Do("wait 1");
		BirdHandler bird = Catch("Birds");
		// Returns the object of the first ItemHandler with the given tag, or null if there is
		// none.
		Func<string, GameObject> item = tag => { foreach (ItemHandler i in All<ItemHandler>()) if (i.tag == tag) return i.gameObject; return null; };
		float energy = game.gameGui.guiEnergyBar.Value;
		// Flying the carrier through the Energizer flaps, and the energy bar must not drop.
		bird.transform.position = item("Energizer").transform.position;
		Assert.Contains("sound: birdFlap", Play.Do("wait 0.05"));
		Assert.True(game.gameGui.guiEnergyBar.Value >= energy);

		// The Thrower frees the pingu: it is launched again with no parent.
		bird.transform.position = item("Thrower").transform.position;
		string thrown = Play.Do("wait 0.05");
		Assert.Contains("sound: throwerSound", thrown);
		Assert.Contains("sound: pinguLaunch", thrown);
		Assert.Equal(State.PinguLaunched, game.gameState);
		Assert.Null(Play.Find<PinguHandler>().transform.parent);

		Play.Do("wait 0.2");
		bird = null;
		// The pingu is caught again by the last bird found on the Birds layer, which may be the
		// same bird as before.
		foreach (BirdHandler b in All<BirdHandler>()) if (b.gameObject.layer == LayerMask.NameToLayer("Birds")) bird = b;
		bird.transform.position = Play.Find<PinguHandler>().transform.position;
		Play.Do("wait 0.05");
		Assert.Equal(State.PinguFlying, game.gameState);
		// The Blocker ends the flight: the pingu is either landed or waiting for the user.
		bird.transform.position = item("Blocker").transform.position;
		Assert.Contains("sound: blockerSound", Play.Do("wait 0.05"));
		Assert.Contains(game.gameState, new[] { State.PinguLanded, State.UserActionRequired });
	}

	[Fact]
	public void TheWorldAroundFollowsTheCamera() {
		StartGame();
		Camera gui = UIManager.instance.uiCameras[0].camera;
		Assert.True(gui.orthographic);
		// An orthographic size of 160 gives a GUI view 320 units high, which places the pause
		// button at (216, 136).
		Assert.Equal(160, gui.orthographicSize);
		Vector3 pause = game.gameGui.guiPauseButton.transform.position;
		Assert.Equal(216, pause.x, 2);
		Assert.Equal(136, pause.y, 2);
		Assert.False(GameObject.FindObjectOfType(typeof(LevelEditHandler)));
		Assert.Contains("text FPSLabel: 60.00", Play.Show());

		Camera.main.transform.position = new Vector3(25, 1, -3);
		Play.Do("wait 0.2");
		float[] tiles = { 0, 0 };
		// Only "GroundTile1" writes slot 0. Any other tile writes slot 1, and the last one found
		// wins.
		foreach (TileHandler t in All<TileHandler>()) tiles[t.name == "GroundTile1" ? 0 : 1] = t.transform.position.x;
		// With the camera at x = 25, the two ground tiles must sit at 20 and 30, one on each side
		// of it.
		Assert.Equal(new float[] { 20, 30 }, tiles);

		// The icon's position is sampled twice, 0.05 s apart, and must have changed in between.
		GameObject icon = (GameObject)UnityEngine.Object.Instantiate(game.gameGui.scorePanelPrefab.GetComponent<ScorePanelHandler>().connectingIconPrefab);
		Play.Do("wait 0.05");
		Vector3 turned = icon.transform.position;
		Play.Do("wait 0.05");
		Assert.NotEqual(turned, icon.transform.position);

		Play.Do("wait 1");
		BirdHandler bird = Catch("Birds");
		Play.Do("wait 0.05");
		BirdShadowHandler shadow = Play.Find<BirdShadowHandler>();
		Assert.True(shadow.enableShadow);
		float height = bird.transform.position.y;
		Assert.Equal(0, shadow.transform.position.y, 3);
		// Height is clamped to 0.1–2.8 and mapped linearly onto an intensity from 1 down to 0. For
		// example, height 1.45 gives 1 - 1.35/2.7 = 0.5.
		Assert.Equal(1 - (Mathf.Clamp(height, 0.1f, 2.8f) - 0.1f) / 2.7f, shadow.renderer.material.GetFloat("_Intensity"), 3);
	}
}
