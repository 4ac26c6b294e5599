// The host's part: builds scene_Launch and scene_Game in code, with every object, prefab, layer, tag and
// reference that the game's scripts look up or use, as the Unity scenes would hold them. Art is blank:
// clips have names, meshes are plain quads.
using System.IO;
using UnityEngine;

public static class Scenes {

	/// <summary>
	/// Fills in the layer names the builders rely on: birds get 8 or 9, the beach 10 and the pingu
	/// 11, and the shadow prefab names "Beach". This must run before Engine.Start, which looks
	/// scenes up by the names registered here.
	/// </summary>
	public static void Register() {
		Engine.layers[0] = "Default";
		Engine.layers[8] = "Birds";
		Engine.layers[9] = "SpeedBird";
		Engine.layers[10] = "Beach";
		Engine.layers[11] = "Pingu";
		Physics.gravity = new Vector3(0, -2, 0); // the project's physics settings: a flapped bird holds the pingu up
		Engine.Register("scene_Launch", BuildLaunch);
		Engine.Register("scene_Game", BuildGame);
	}

	// -- helpers

	static GameObject Obj(string name, Transform parent, float x, float y) {
		GameObject go = new GameObject(name);
		// The parent is set before the local position because assigning Transform.parent keeps the
		// world position. The new object sits at the world origin, so setting x and y afterwards
		// makes them offsets from the parent.
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}
	static GameObject Obj(string name, Transform parent) { return Obj(name, parent, 0, 0); }

	// a prefab's root; marked as a prefab once all its parts are added
	static GameObject Prefab(string name) { return new GameObject(name); }

	static SpriteText Text(string name, Transform parent, string text) {
		SpriteText t = Obj(name, parent).AddComponent<SpriteText>();
		t.Text = text;
		return t;
	}

	/// <summary>
	/// The object gets the given name, which is what Host's press command looks up. The control
	/// keeps the script and only the method's name, as a string.
	/// </summary>
	static T Control<T>(string name, Transform parent, MonoBehaviour script, string method) where T : UIControl {
		T c = Obj(name, parent).AddComponent<T>();
		c.scriptWithMethodToInvoke = script;
		c.methodToInvoke = method;
		return c;
	}

	static UIPanel Panel(string name, Transform parent) { return Obj(name, parent).AddComponent<UIPanel>(); }

	// a panel with a manager of its pages and its Forward, Back and Quit buttons
	static UIPanel PagedPanel(string name, Transform parent, out Transform pages) {
		// Names are built from the stem: "help" gives helpPanel, helpPages, helpForwardButton,
		// helpBackButton and helpQuitButton. The three buttons get no script, and the caller adds
		// its page panels under the returned pages transform.
		UIPanel panel = Panel(name + "Panel", parent);
		pages = Obj(name + "Pages", panel.transform).AddComponent<UIPanelManager>().transform;
		Control<UIButton>(name + "ForwardButton", panel.transform, null, "OnForwardPressed");
		Control<UIButton>(name + "BackButton", panel.transform, null, "OnBackwardPressed");
		Control<UIButton>(name + "QuitButton", panel.transform, null, "OnQuitPressed");
		return panel;
	}

	static AudioSource Audio(GameObject go, string clip) {
		AudioSource a = go.AddComponent<AudioSource>();
		a.clip = clip == null ? null : new AudioClip(clip, 1);
		a.playOnAwake = false;
		return a;
	}

	static Collider Box(GameObject go, bool trigger) {
		Collider c = go.AddComponent<Collider>();
		c.isTrigger = trigger;
		return c;
	}

	static Mesh Quad() {
		Mesh m = new Mesh();
		// The square spans -0.5 to 0.5 on x and y, so the scale Sprite sets is the sprite's size:
		// Sprite(pingu, 0.2f, 0.2f) gives a 0.2 by 0.2 quad.
		m.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
		m.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
		return m;
	}
	static void Sprite(GameObject go, float width, float height) {
		go.AddComponent<MeshFilter>().mesh = Quad();
		go.AddComponent<MeshRenderer>();
		go.transform.localScale = new Vector3(width, height, 1);
	}

	static exSpriteAnimClip Clip(string name, float length, string endEvent, int arg) {
		// With no end event, the clip is built with true and no event. Otherwise it is built with
		// false and one event placed at the clip's end (time equals length), naming the method and
		// carrying arg as its int.
		if (endEvent == null) return new exSpriteAnimClip(name, length, true);
		return new exSpriteAnimClip(name, length, false, new exSpriteAnimClip.EventInfo { time = length, methodName = endEvent, intParam = arg });
	}

	// the UIManager with its UI camera (GUIController, the click sound)
	static UIManager Gui() {
		// The UI camera is an orthographic camera 100 units toward -z under the UIManager,
		// carrying GUIController and the click sound. uiCameras gets that camera, read back
		// through the object's Camera component.
		UIManager ui = new GameObject("UIManager").AddComponent<UIManager>();
		GameObject cam = Obj("UICamera", ui.transform);
		cam.transform.localPosition = new Vector3(0, 0, -100);
		cam.AddComponent<Camera>().orthographic = true;
		cam.AddComponent<GUIController>();
		Audio(cam, "click");
		ui.uiCameras = new UICamera[] { new UICamera { camera = cam.camera } };
		return ui;
	}

	// the score panel, a scene object in the menu and a prefab in the game
	static ScorePanelHandler ScorePanel(Transform parent) {
		// In scene_Launch the panel is built under the menu's panel manager as a scene object.
		// scene_Game passes null, which makes it a root that BuildGame then marks as a prefab as a
		// whole.
		UIPanel panel = Panel("scorePanel", parent);
		ScorePanelHandler score = panel.gameObject.AddComponent<ScorePanelHandler>();
		score.headerText = Text("scoreHeader", panel.transform, "");
		Obj("scoreList", panel.transform).AddComponent<UIScrollList>();
		score.classicModeButton = Control<UIRadioBtn>("scoreClassicButton", panel.transform, null, "OnGameModeButtonPressed");
		Text("scoreClassicLabel", score.classicModeButton.transform, "Classic");
		score.extendedModeButton = Control<UIRadioBtn>("scoreExtendedButton", panel.transform, null, "OnGameModeButtonPressed");
		Text("scoreExtendedLabel", score.extendedModeButton.transform, "Extended");
		Control<UIButton>("scoreForwardButton", panel.transform, null, "OnForwardPressed");
		Control<UIButton>("scoreBackButton", panel.transform, null, "OnBackwardPressed");
		Control<UIButton>("scoreQuitButton", panel.transform, null, "OnQuitPressed");

		// The entry, the message panel and the busy icon are separate root prefabs. Each is marked
		// as soon as its parts are added and is reached only through the score handler's fields.
		GameObject entry = Prefab("scoreEntry");
		ScoreListEntryHandler entryCtrl = entry.AddComponent<ScoreListEntryHandler>();
		// The list item prefab is the UIListItemContainer on the entry root. Host's show prints
		// each live copy as a single entry line built from its rank, name and score texts.
		score.scrollListItemPrefab = entry.AddComponent<UIListItemContainer>();
		entryCtrl.rankSpriteText = Text("rank", entry.transform, "");
		entryCtrl.nameSpriteText = Text("name", entry.transform, "");
		entryCtrl.scoreSpriteText = Text("score", entry.transform, "");
		entryCtrl.backgroundDummy = Control<UIButton>("background", entry.transform, null, null);
		Engine.MarkPrefab(entry);

		GameObject message = Prefab("messagePanel");
		message.AddComponent<UIPanel>();
		MessagePanelHandler messageCtrl = message.AddComponent<MessagePanelHandler>();
		messageCtrl.headerText = Text("messageHeader", message.transform, "");
		messageCtrl.bodyText = Text("messageBody", message.transform, "");
		messageCtrl.okButton = Control<UIButton>("messageOkButton", message.transform, null, "OnOkPressed");
		// OK sits at x -40 and Cancel at x 40, both 60 below the message panel's origin.
		messageCtrl.okButton.transform.localPosition = new Vector3(-40, -60, 0);
		messageCtrl.cancelButton = Control<UIButton>("messageCancelButton", message.transform, null, "OnCancelPressed");
		messageCtrl.cancelButton.transform.localPosition = new Vector3(40, -60, 0);
		Engine.MarkPrefab(message);
		score.messagePanelPrefab = message;

		score.connectingIconPrefab = Prefab("connectingIcon");
		score.connectingIconPrefab.AddComponent<BusyCursorHandler>();
		Engine.MarkPrefab(score.connectingIconPrefab);
		return score;
	}

	// -- scene_Launch: LaunchController and the panels under its UIManager

	static void BuildLaunch() {
		LaunchController launch = new GameObject("LaunchController").AddComponent<LaunchController>();
		UIManager ui = Gui();

		// EternalFlame is a prefab handed to LaunchController. It carries a looping audio source
		// with no clip, while the menu and game music clips sit in PersistenceHandler's fields.
		GameObject flame = Prefab("EternalFlame");
		PersistenceHandler persistence = flame.AddComponent<PersistenceHandler>();
		flame.AddComponent<UIInteractivePanel>();
		Audio(flame, null).loop = true;
		persistence.musicInMenuTrackToPlay = new AudioClip("menuMusic", 90);
		persistence.musicInGameTrackToPlay = new AudioClip("gameMusic", 90);
		Engine.MarkPrefab(flame);
		launch.eternalFlamePrefab = flame;

		// Every menu panel below is a child of this manager, which itself sits under the
		// UIManager.
		launch.panelManager = Obj("panelManager", ui.transform).AddComponent<UIPanelManager>();
		Transform panels = launch.panelManager.transform;

		Control<UIButton>("titleButton", Panel("titlePanel", panels).transform, launch, "OnTitlePanelPressed");

		UIPanel main = launch.mainMenuPanel = Panel("mainMenuPanel", panels);
		MainScreenPanelHandler mainCtrl = main.gameObject.AddComponent<MainScreenPanelHandler>();
		// The name field has no script or method. Only the buttons, the radio buttons and the
		// music toggle here name LaunchController methods.
		launch.playerTextField = Control<UITextField>("playerNameField", main.transform, null, null);
		Control<UIButton>("playerEditButton", main.transform, launch, "OnPlayerEditPressed");
		Control<UIButton>("startGameButton", main.transform, launch, "OnStartGamePressed");
		launch.classicModeButton = Control<UIRadioBtn>("classicModeButton", main.transform, launch, "OnGameModeButtonPressed");
		launch.extendedModeButton = Control<UIRadioBtn>("extendedModeButton", main.transform, launch, "OnGameModeButtonPressed");
		Control<UIButton>("highScoresButton", main.transform, launch, "OnHighScoresPressed");
		Control<UIButton>("aboutButton", main.transform, launch, "OnAboutPressed");
		Control<UIButton>("helpButton", main.transform, launch, "OnHelpPressed");
		launch.musicOnOffButton = Control<UIStateToggleBtn>("musicButton", main.transform, launch, "OnMusicOnOffButtonPressed");
		Control<UIButton>("websiteButton", main.transform, launch, "OnOpenGameWebsitePressed");
		mainCtrl.exitButton = Control<UIButton>("exitButton", main.transform, launch, "OnExitButtonPressed");

		// Here the score panel is a scene object, and its handler's masterCtrl points at
		// LaunchController.
		ScorePanel(panels).masterCtrl = launch;

		Transform aboutPages;
		AboutPanelHandler aboutCtrl = PagedPanel("about", panels, out aboutPages).gameObject.AddComponent<AboutPanelHandler>();
		aboutCtrl.masterCtrl = launch;
		// Only the first about page gets texts; aboutPage2 is an empty panel.
		UIPanel aboutPage = Panel("aboutPage1", aboutPages);
		aboutCtrl.headerText = Text("aboutHeader", aboutPage.transform, "");
		aboutCtrl.bodyText = Text("aboutBody", aboutPage.transform, "");
		Panel("aboutPage2", aboutPages);

		Transform helpPages;
		// The help panel has one page per game mode, classic and extended, each with its own
		// header and body text.
		HelpPanelHandler helpCtrl = PagedPanel("help", panels, out helpPages).gameObject.AddComponent<HelpPanelHandler>();
		helpCtrl.masterCtrl = launch;
		UIPanel classic = Panel("helpClassicPage", helpPages);
		helpCtrl.headerText = Text("helpHeader", classic.transform, "");
		helpCtrl.bodyText = Text("helpBody", classic.transform, "");
		UIPanel extended = Panel("helpExtendedPage", helpPages);
		helpCtrl.headerTextExtended = Text("helpHeaderExtended", extended.transform, "");
		helpCtrl.bodyTextExtended = Text("helpBodyExtended", extended.transform, "");

		Panel("guiLoadingScreenPanel", panels);
	}

	// -- scene_Game: GameController, GameGUIHandler and the objects they drive

	static void BuildGame() {
		UIManager ui = Gui();
		Camera uiCam = ui.uiCameras[0].camera;

		GameObject camGo = Obj("GameCamera", null, 0, 1);
		// The camera is created at (0, 1) and then moved to z -3, keeping the same x and y.
		camGo.transform.localPosition = new Vector3(0, 1, -3);
		camGo.tag = "MainCamera";
		camGo.AddComponent<Camera>();
		GameCameraHandler camCtrl = camGo.AddComponent<GameCameraHandler>();
		camCtrl.targetOffset = new Vector3(1.5f, 0, 0);

		GameObject ctrlGo = new GameObject("GameController");
		GameController game = ctrlGo.AddComponent<GameController>();
		// ItemArrayHandler is fetched, not added, so it must already be on the object after
		// AddComponent<GameController>. The engine's AddComponent does this by first adding every
		// type named in the class's RequireComponent attributes; a null here would throw on the
		// next line.
		ItemArrayHandler items = ctrlGo.GetComponent<ItemArrayHandler>();
		items.maxHeightRange = 2;
		// Each item prefab's tag is its type name, and Host's show counts items by that tag.
		items.itemPrefabs = new GameObject[] { Item("Energizer"), Item("Thrower"), Item("Blocker") };
		// The level text is read from the program's base directory while the scene builds. A
		// missing file makes File.ReadAllText throw out of the scene load.
		game.levelDescription = new TextAsset(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "LevelDescription.txt")));
		game.birdSounds = new AudioClip[] { new AudioClip("birdCatch", 1), new AudioClip("birdAirborne", 1), new AudioClip("birdFlap", 1), new AudioClip("birdCrash", 1) };

		GameObject pingu = Prefab("Pingu");
		// Layer 11 is "Pingu" in Register. The prefab's position (0, 0.6) and its 40-degree tilt
		// about z are what each copy starts with, because Engine.Instantiate gives a copy the
		// original's world position and rotation.
		pingu.layer = 11;
		pingu.transform.localPosition = new Vector3(0, 0.6f, 0);
		pingu.transform.localRotation = Quaternion.Euler(0, 0, 40);
		Sprite(pingu, 0.2f, 0.2f);
		Box(pingu, false);
		Rigidbody body = pingu.AddComponent<Rigidbody>();
		body.mass = 1;
		body.drag = 0.05f;
		Audio(pingu, null);
		pingu.AddComponent<exSpriteAnimation>().animations = new exSpriteAnimClip[] { Clip("pinguFly", 0.5f, null, 0), Clip("pinguLand", 0.5f, null, 0), Clip("pinguCrash", 0.5f, null, 0) };
		pingu.AddComponent<PinguHandler>().sounds = new AudioClip[] { new AudioClip("pinguReady", 1), new AudioClip("pinguLaunch", 1), new AudioClip("pinguLand", 1), new AudioClip("pinguCrash", 1) };
		Engine.MarkPrefab(pingu);
		game.pinguPrefab = pingu;

		game.pinguDeathPrefab = Prefab("PinguDeath");
		game.pinguDeathPrefab.transform.localPosition = new Vector3(0, 0.1f, 0);
		game.pinguDeathPrefab.AddComponent<SimpleSprite>();
		Engine.MarkPrefab(game.pinguDeathPrefab);

		GameObject post = game.signPostPrefab = Prefab("SignPost");
		post.AddComponent<SimpleSprite>();
		Audio(post, null);
		Text("signPostLabel", post.transform, "");
		DistancePostHandler postCtrl = post.AddComponent<DistancePostHandler>();
		postCtrl.lowSound = new AudioClip("signPostLow", 1);
		postCtrl.midSound = new AudioClip("signPostMid", 1);
		postCtrl.highSound = new AudioClip("signPostHigh", 1);
		Engine.MarkPrefab(post);

		// Bird and TurboBird differ only in layer, 8 "Birds" and 9 "SpeedBird", until TurboBird
		// gets its engine child and TurboHandler below.
		game.birdPrefab = Bird("Bird", 8);
		game.turboBirdPrefab = Bird("TurboBird", 9);
		GameObject engine = Obj("Engine", game.turboBirdPrefab.transform);
		TurboHandler turbo = game.turboBirdPrefab.AddComponent<TurboHandler>();
		turbo.engineAudio = Audio(engine, "turboEngine");
		turbo.engineAudio.loop = true;
		turbo.engineSmoke = engine.AddComponent<ParticleEmitter>();
		turbo.engineAnimation = engine.AddComponent<Animation>();
		turbo.engineDropOff = new AnimationClip("engineDropOff", 1);
		// Bird has already marked TurboBird, so it is marked again to make the Engine child, added
		// afterwards, a prefab part too. Without this, the engine object would count as a live
		// scene object in Engine.Live.
		Engine.MarkPrefab(game.turboBirdPrefab);

		GameObject shadow = game.birdShadowPrefab = Prefab("BirdShadow");
		BirdShadowHandler shadowCtrl = shadow.AddComponent<BirdShadowHandler>();
		// The receiver layer name matches layer 10, which the beach object gets below.
		shadowCtrl.recieverLayerName = "Beach";
		shadowCtrl.shadowMaterial = new Material("shadow");
		shadowCtrl.shadowMaterial.SetFloat("_Intensity", 1);
		Engine.MarkPrefab(shadow);

		// the GUI: HUD, pause and results panels
		GameGUIHandler gui = game.gameGui = Obj("GameGUI", ui.transform).AddComponent<GameGUIHandler>();
		gui.guiHUDBackground = Obj("hudBackground", ui.transform, 0, 140).AddComponent<SimpleSprite>();
		gui.guiEnergyBar = Obj("energyBar", ui.transform, -160, 140).AddComponent<UIProgressBar>();
		gui.guiScoreText = Text("scoreText", ui.transform, "");
		gui.guiDistanceText = Text("distanceText", ui.transform, "");
		gui.guiLifeCount = Text("lifeCount", ui.transform, "");
		gui.guiPlayerNameDisplay = Text("playerNameDisplay", ui.transform, "");
		UIStateToggleBtn pause = gui.guiPauseButton = Control<UIStateToggleBtn>("pauseButton", ui.transform, gui, "OnPausePressed");
		// SnapToScreenEdge is set to right and top with an offset of 24 by 24, and it is given the
		// UI camera rather than the game camera.
		SnapToScreenEdge snap = pause.gameObject.AddComponent<SnapToScreenEdge>();
		snap.snapHorizontal = SnapToScreenEdge.snapHTag.Right;
		snap.snapVertical = SnapToScreenEdge.snapVTag.Top;
		snap.relativeOffset = new Vector2(24, 24);
		snap.cameraToUse = uiCam;

		gui.guiPausePanel = Panel("pausePanel", ui.transform);
		Control<UIButton>("resumeButton", gui.guiPausePanel.transform, gui, "OnResumePressed");
		Control<UIButton>("restartButton", gui.guiPausePanel.transform, gui, "OnRestartPressed");
		Control<UIButton>("quitButton", gui.guiPausePanel.transform, gui, "OnQuitPressed");
		Control<UIButton>("pauseHighScoresButton", gui.guiPausePanel.transform, gui, "OnHighScoresPressed");

		gui.guiResultsPanel = Panel("resultsPanel", ui.transform);
		gui.guiResultsScoreText = Text("resultsScoreText", gui.guiResultsPanel.transform, "");
		gui.guiResultsBestScoreText = Text("resultsBestScoreText", gui.guiResultsPanel.transform, "");
		gui.guiPlayerNameInput = Control<UITextField>("resultsNameField", gui.guiResultsPanel.transform, null, null);
		Control<UIButton>("goButton", gui.guiResultsPanel.transform, gui, "OnResultsGoPressed");
		Control<UIButton>("resultsHighScoresButton", gui.guiResultsPanel.transform, gui, "OnHighScoresPressed");

		// Its inner prefabs are already marked inside ScorePanel. Marking the panel's root now
		// marks the rest of its tree, so no part of it stays in the scene.
		ScorePanelHandler scorePanel = ScorePanel(null);
		Engine.MarkPrefab(scorePanel.gameObject);
		gui.scorePanelPrefab = scorePanel.gameObject;

		// the world: catapult, beach, ground tiles, frame-rate label, level-edit object
		GameObject catapult = Obj("Catapult", null, 0, 0.5f);
		exSpriteAnimation catapultAnim = catapult.AddComponent<exSpriteAnimation>();
		catapultAnim.defaultAnimation = Clip("catapultIdle", 0.5f, "OnCatapultReady", 0);
		// The same launch clip object goes into the animation list and to CatapultHandler. Both
		// catapult clips end with an event naming a catapult method.
		exSpriteAnimClip launchClip = Clip("catapultLaunch", 0.3f, "OnCatapultLaunched", 0);
		catapultAnim.animations = new exSpriteAnimClip[] { catapultAnim.defaultAnimation, launchClip };
		Audio(catapult, null);
		CatapultHandler catapultCtrl = catapult.AddComponent<CatapultHandler>();
		catapultCtrl.launchAnimation = launchClip;
		catapultCtrl.catapultForce = 8;
		catapultCtrl.sounds = new AudioClip[] { new AudioClip("catapultReady", 1) };

		// The beach is a trigger 100000 units wide on layer 10, tagged Blocker like the Blocker
		// item. Show counts items by ItemHandler, so the beach is not among them.
		GameObject beach = Obj("Beach", null, 0, -0.5f);
		beach.layer = 10;
		beach.tag = "Blocker";
		Box(beach, true).size = new Vector3(100000, 1, 10);

		for (int i = 0; i < 2; i++) {
			// The two tiles are each 10 units wide, at x 0 and x 10, so together they cover x -5
			// to 15. Each is then moved to z 1 with the same x and y.
			GameObject tile = Obj("GroundTile" + (i + 1), null, i * 10, -0.5f);
			Sprite(tile, 10, 1);
			tile.transform.localPosition = new Vector3(i * 10, -0.5f, 1);
			tile.AddComponent<TileHandler>();
		}

		GameObject fps = Obj("FPSLabel", null);
		fps.AddComponent<GUIText>();
		fps.AddComponent<jwFPS>();
		Obj("LevelEdit", null).AddComponent<LevelEditHandler>();
	}

	static GameObject Item(string type) {
		// The tag is the type name, and the sound is named from it in lower case: "Energizer"
		// gives tag Energizer and clip energizerSound.
		GameObject item = Prefab(type);
		item.tag = type;
		Box(item, true).size = new Vector3(0.4f, 0.4f, 1);
		Audio(item, type.ToLower() + "Sound");
		item.AddComponent<ItemHandler>();
		Engine.MarkPrefab(item);
		return item;
	}

	static GameObject Bird(string name, int layer) {
		// Every bird is tagged Bird and gets a trigger box. Each of its five clips ends with an
		// event naming OnAnimClipCompleted and carrying that clip's own number.
		GameObject bird = Prefab(name);
		bird.tag = "Bird";
		bird.layer = layer;
		Sprite(bird, 0.4f, 0.3f);
		Box(bird, true);
		bird.AddComponent<exSpriteAnimation>().animations = new exSpriteAnimClip[] {
			Clip("birdFly", 0.4f, "OnAnimClipCompleted", 0), Clip("birdCatch", 0.3f, "OnAnimClipCompleted", 3),
			Clip("birdLand", 0.3f, "OnAnimClipCompleted", 2), Clip("birdGlide", 0.4f, "OnAnimClipCompleted", 3),
			Clip("birdFlap", 0.3f, "OnAnimClipCompleted", 3)
		};
		bird.AddComponent<BirdHandler>();
		Engine.MarkPrefab(bird);
		return bird;
	}
}
