// The console Player: starts the game on scene_Launch and reads commands from standard input, one a line.
// Optional argument: a seed for the game's random numbers.
using System;
using System.Globalization;

public static class Program {
	public static int Main(string[] args) {
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		if (args.Length > 0) UnityEngine.Random.Seed(int.Parse(args[0]));
		Host.Begin();
		string line;
		while (!UnityEngine.Engine.quitRequested && (line = Console.ReadLine()) != null) {
			if (Console.IsInputRedirected && line.Trim() != "") Console.WriteLine("> " + line.Trim());
			if (!Host.Run(line)) break;
		}
		return 0;
	}
}
