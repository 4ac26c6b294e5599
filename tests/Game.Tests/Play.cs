// Drives the Player as a person does: a fresh start on scene_Launch, then its commands; returns what it prints.
using System;
using System.Globalization;
using System.IO;
using Xunit;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play {
	/// <summary>
	/// One preferences file per test process; the static constructor deletes it when the process
	/// exits.
	/// </summary>
	static readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId + ".prefs");

	// starts the Player afresh with these preferences ("key=value", a number is an int)
	static Play() { AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(prefs); }

	public static string Begin(params string[] settings) {
		// Keeps the number format the same on every machine, so "1.5" in level text and printed
		// output reads the same way.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefs);
		string lines = "";
		foreach (string s in settings) {
			int eq = s.IndexOf('='), n;
			string value = s.Substring(eq + 1);
			// Each setting needs an '='. "Name=Ann" becomes "Name\ts\tAnn". "Lives=3" becomes
			// "Lives\ti\t3".
			lines += s.Substring(0, eq) + "\t" + (int.TryParse(value, out n) ? "i" : "s") + "\t" + value + "\n";
		}
		File.WriteAllText(prefs, lines);
		// A fixed seed makes every run deal the same random values.
		UnityEngine.Random.Seed(1);
		return Capture(Host.Begin);
	}

	public static string Do(params string[] commands) {
		return Capture(() => { foreach (string c in commands) Host.Run(c); });
	}

	public static string Show() { return Do("show"); }

	static string Capture(Action action) {
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try { action(); } finally { Console.SetOut(console); }
		// Any recorded game error fails the test, with everything printed so far in the message.
		if (Engine.errors.Count > 0) throw new Exception("the game failed: " + output, Engine.errors[0]);
		return output.ToString();
	}

	public static T Find<T>() where T : class { return UnityEngine.Object.FindObjectOfType(typeof(T)) as T; }
}
