// The host's part: starts the game on scene_Launch and runs the Player's commands, the frames between them,
// and what `show` prints of the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Host {
	// game time that passes after each input, as a person's pause between two
	public const float Settle = 0.1f;

	/// <summary>
	/// The builders must be registered before Engine.Start loads scene_Launch through that
	/// registry. The single Frame after it sends Start to the scene's scripts, so the first command
	/// meets a started scene.
	/// </summary>
	public static void Begin() {
		Scenes.Register();
		Engine.Start("scene_Launch");
		Engine.Frame();
	}

	// runs one command; false once the Player ends
	public static bool Run(string line) {
		line = line.Trim();
		// Blank lines and lines starting with # are skipped, and no frames run for them.
		if (line == "" || line.StartsWith("#")) return true;
		// The command is the text before the first space and the argument is the trimmed rest, so
		// "press   exitButton" gives command press and argument exitButton. A line with no space
		// gets an empty argument.
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (command) {
			case "press":
				UIControl control = Find(arg);
				if (control == null) { Console.WriteLine("no control named " + arg); return true; }
				UIManager.instance.Press(control);
				break;
			case "type":
				if (!UIManager.instance.Type(arg)) { Console.WriteLine("no text field has the focus"); return true; }
				break;
			case "tap":
				UIManager.instance.Press(null);
				break;
			case "wait":
				float seconds;
				// Seconds are parsed with the invariant culture, so "0.5" works on any locale.
				// Wait then runs its frames (0.5 gives 30) without the extra Settle and without
				// reporting a scene change.
				if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) { Console.WriteLine("wait needs seconds"); return true; }
				Engine.Run(seconds);
				return !Engine.quitRequested;
			case "show":
				Show();
				return true;
			case "unfocus":
				Engine.Focus(false);
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command " + command + "; commands: press NAME, type TEXT, tap, wait SECONDS, show, unfocus, quit");
				return true;
		}
		// The scene is read before settling, so a load that finishes during those frames shows as
		// a changed name. A load the command asked for is still only pending here, because
		// Engine.Frame performs loads at the end of a frame; the panels listed are therefore the
		// old scene's active ones.
		string scene = Engine.loadedScene;
		if (Engine.loadingScene != null) {
			Console.WriteLine("loading " + Engine.loadingScene);
			foreach (UIPanel p in UnityEngine.Object.FindObjectsOfType(typeof(UIPanel))) Console.WriteLine("panel " + p.name);
		}
		Engine.Run(Settle);
		if (Engine.loadedScene != scene) Console.WriteLine("scene " + Engine.loadedScene);
		return !Engine.quitRequested;
	}

	// the control on the object of that name, a shown one first
	static UIControl Find(string name) {
		UIControl hidden = null;
		foreach (GameObject go in Engine.Live()) {
			UIControl c = go.name == name ? go.GetComponent<UIControl>() : null;
			if (c != null && go.activeInHierarchy) return c;
			if (c != null && hidden == null) hidden = c;
		}
		return hidden;
	}

	static bool InListItem(GameObject go) {
		// Only ancestors are checked, so the container object itself answers false and is printed
		// as the entry.
		for (Transform t = go.transform.parent; t != null; t = t.parent) if (t.gameObject.GetComponent<UIListItemContainer>() != null) return true;
		return false;
	}

	public static void Show() {
		// Each active object outside list items prints one line per kind of part it has (panel,
		// text, label, sprite, bar, then its control), so one object can give several lines.
		foreach (GameObject go in Engine.Live()) {
			if (!go.activeInHierarchy || InListItem(go)) continue;
			UIListItemContainer item = go.GetComponent<UIListItemContainer>();
			// A list item prints as one entry line: the texts of the item and its active
			// descendants, joined by spaces, marked highlighted when any of them is not white.
			if (item != null) {
				List<string> parts = new List<string>();
				bool highlighted = false;
				foreach (SpriteText t in go.GetComponentsInChildren<SpriteText>()) {
					parts.Add(t.Text.Trim());
					highlighted |= t.Color != Color.white;
				}
				Console.WriteLine("entry: " + string.Join(" ", parts.ToArray()) + (highlighted ? "  [highlighted]" : ""));
				continue;
			}
			string name = go.name;
			if (go.GetComponent<UIPanelBase>() != null && go.GetComponent<UIInteractivePanel>() == null) Console.WriteLine("panel " + name);
			SpriteText text = go.GetComponent<SpriteText>();
			if (text != null) Console.WriteLine("text " + name + ": " + text.Text.Replace("\n", "\n    ") + Tint(text.Color));
			GUIText label = go.GetComponent<GUIText>();
			if (label != null) Console.WriteLine("text " + name + ": " + label.text);
			SimpleSprite sprite = go.GetComponent<SimpleSprite>();
			if (sprite != null) Console.WriteLine("sprite " + name + ": " + sprite.Color);
			UIProgressBar bar = go.GetComponent<UIProgressBar>();
			if (bar != null) Console.WriteLine("bar " + name + ": " + bar.Value.ToString("F2", CultureInfo.InvariantCulture));
			UIControl control = go.GetComponent<UIControl>();
			// Hidden controls are left out here, though any text or sprite lines for the same
			// object were already printed above.
			if (control == null || control.hidden) continue;
			string off = control.controlIsEnabled ? "" : " (disabled)";
			if (control is UITextField) Console.WriteLine("field " + name + ": " + ((UITextField)control).Text + off);
			else if (control is UIRadioBtn) Console.WriteLine("radio " + name + ": " + (((UIRadioBtn)control).Value ? "on" : "off") + off);
			else if (control is UIStateToggleBtn) Console.WriteLine("toggle " + name + ": state " + ((UIStateToggleBtn)control).StateNum + off);
			else Console.WriteLine("button " + name + off);
		}
		if (Engine.loadedScene == "scene_Game" && GameController.instance != null) ShowGame();
	}

	static string Tint(Color c) { return c == Color.white ? "" : "  " + c; }

	static void ShowGame() {
		Console.WriteLine("state: " + GameController.instance.gameState);
		foreach (PinguHandler p in UnityEngine.Object.FindObjectsOfType(typeof(PinguHandler))) {
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "pingu: x={0:F2} y={1:F2}{2}", p.transform.position.x, p.transform.position.y, p.renderer.enabled ? "" : " (hidden)"));
		}
		int birds = 0, turbo = 0;
		foreach (BirdHandler b in UnityEngine.Object.FindObjectsOfType(typeof(BirdHandler))) {
			birds++;
			if (b.GetComponent<TurboHandler>() != null) turbo++;
		}
		Console.WriteLine("birds: " + birds + " (turbo: " + turbo + ")");
		// Items are counted by tag. TryGetValue leaves n at 0 for a tag not yet seen, so a new
		// tag's count starts at 1.
		Dictionary<string, int> items = new Dictionary<string, int>();
		foreach (ItemHandler i in UnityEngine.Object.FindObjectsOfType(typeof(ItemHandler))) {
			int n;
			items.TryGetValue(i.tag, out n);
			items[i.tag] = n + 1;
		}
		foreach (KeyValuePair<string, int> kv in items) Console.WriteLine("items " + kv.Key + ": " + kv.Value);
	}
}
