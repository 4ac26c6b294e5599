// UnityEngine stand-in: the player's services that the game calls - PlayerPrefs kept in a file, Application,
// Screen, Input, the touch keyboard's flags, and WWW over HttpClient. Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine {

	/// <summary>
	/// Gives fixed answers for device state (a 480 by 320 landscape screen, a network always
	/// reachable over LAN) and records scene loads and quits for the engine. PlayerPrefs are stored
	/// in a tab-separated text file rewritten on every change, and WWW pages are fetched
	/// synchronously.
	/// </summary>
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Application {
		public static int targetFrameRate = -1;
		public static NetworkReachability internetReachability {
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}
		public static void LoadLevel(string name) { Engine.pendingScene = name; }
		public static void Quit() { Engine.quitRequested = true; }
		public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
	}

	public static class Screen {
		public static int width { get { return 480; } }
		public static int height { get { return 320; } }
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class Input {
		public static bool multiTouchEnabled = true;
	}

	public static class TouchScreenKeyboard {
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown;
		public static bool autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true;
	}

	// kept in a file: UNITY_PLAYERPREFS, else PlayerPrefs.txt in the working folder; one "key<TAB>s|i<TAB>value" a line
	public static class PlayerPrefs {
		static Dictionary<string, string> values;

		static string FilePath {
			get {
				string p = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
				return string.IsNullOrEmpty(p) ? "PlayerPrefs.txt" : p;
			}
		}
		internal static void Reload() { values = null; }

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath)) {
						foreach (string line in File.ReadAllLines(FilePath)) {
							string[] f = line.Split('\t');
							if (f.Length == 3) values[Unescape(f[0])] = f[1] + Unescape(f[2]);
						}
					}
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t").Replace("\r", "\\r"); }
		static string Unescape(string s) {
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}

		static void Save() {
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in Values) {
				b.Append(Escape(kv.Key)).Append('\t').Append(kv.Value[0]).Append('\t').Append(Escape(kv.Value.Substring(1))).Append('\n');
			}
			File.WriteAllText(FilePath, b.ToString());
		}

		public static string GetString(string key, string defaultValue) {
			string v;
			return Values.TryGetValue(key, out v) && v[0] == 's' ? v.Substring(1) : defaultValue ?? "";
		}
		public static int GetInt(string key, int defaultValue) {
			string v;
			return Values.TryGetValue(key, out v) && v[0] == 'i' ? int.Parse(v.Substring(1)) : defaultValue;
		}
		public static void SetString(string key, string value) { Values[key] = "s" + value; Save(); }
		public static void SetInt(string key, int value) { Values[key] = "i" + value; Save(); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
	}

	// an HTTP GET, done before the next frame; http_proxy points it at a proxy
	public class WWW : IDisposable {
		public string url { get; private set; }
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		/// <summary>
		/// Unlike Unity, the request finishes inside the constructor and blocks the caller for up
		/// to the 10-second timeout, so isDone is already true when it returns.
		/// </summary>
		public WWW(string url) {
			this.url = url;
			text = "";
			HttpClientHandler handler = new HttpClientHandler();
			string proxy = Environment.GetEnvironmentVariable("http_proxy");
			handler.UseProxy = !string.IsNullOrEmpty(proxy);
			if (handler.UseProxy) handler.Proxy = new WebProxy(proxy.Contains("://") ? proxy : "http://" + proxy);
			using (HttpClient client = new HttpClient(handler)) {
				client.Timeout = TimeSpan.FromSeconds(10);
				try {
					HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult();
					text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				} catch (Exception e) {
					error = e.Message;
				}
			}
			isDone = true;
		}

		public void Dispose() {}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
