// Score server stand-in: a plain replacement for the game's online high-score server (yeti4highscore.php), for local play and tests; it keeps scores in memory only.
// The game sends its request through this server as an HTTP proxy, so the request line may hold the whole URL.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class ScoreServer {
	const string ScorePath = "/iphone/yeti4highscore.php";
	const int ListLength = 10;

	class Entry {
		public string name;
		public int score, gamesPlayed;
		public long seq;	// when the score was stored, for ties
	}

	readonly int port;
	readonly object storeLock = new object();
	readonly Dictionary<string, List<Entry>> lists = new Dictionary<string, List<Entry>>();
	long nextSeq;
	TcpListener listener;
	volatile bool running;

	public ScoreServer(int port) {
		this.port = port;
	}

	// the port really listened on (useful when started with port 0)
	public int Port { get; private set; }

	public static int Main(string[] args) {
		int port;
		if (args.Length < 1 || !int.TryParse(args[0], out port)) {
			Console.Error.WriteLine("usage: ScoreServer PORT");
			return 2;
		}
		ScoreServer server = new ScoreServer(port);
		server.Start();
		Console.WriteLine("score server listening on 127.0.0.1:" + server.Port);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	// binds the port now, accepts on a background thread
	public void Start() {
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		running = true;
		new Thread(AcceptLoop) { IsBackground = true }.Start();
	}

	public void Stop() {
		running = false;
		if (listener != null) listener.Stop();
	}

	void AcceptLoop() {
		while (running) {
			TcpClient client;
			try { client = listener.AcceptTcpClient(); } catch { break; }	// listener stopped
			Task.Run(() => Handle(client));
		}
	}

	void Handle(TcpClient client) {
		try {
			using (client) {
				client.ReceiveTimeout = 10000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);
				string requestLine = reader.ReadLine();
				if (string.IsNullOrEmpty(requestLine)) return;
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }	// skip headers

				string[] parts = requestLine.Split(' ');
				string target = parts.Length > 1 ? parts[1] : "/";
				int scheme = target.IndexOf("://");
				if (scheme >= 0) {
					int slash = target.IndexOf('/', scheme + 3);
					target = slash < 0 ? "/" : target.Substring(slash);
				}
				int q = target.IndexOf('?');
				string path = q < 0 ? target : target.Substring(0, q);
				string query = q < 0 ? "" : target.Substring(q + 1);

				if (path == ScorePath)
					Respond(stream, "200 OK", Answer(ParseQuery(query)));
				else
					Respond(stream, "404 Not Found", "not found\n");
			}
		} catch {
			// a broken client only loses its own answer
		}
	}

	static void Respond(Stream stream, string status, string body) {
		byte[] data = Encoding.UTF8.GetBytes(body);
		string head = "HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n";
		byte[] headData = Encoding.ASCII.GetBytes(head);
		stream.Write(headData, 0, headData.Length);
		stream.Write(data, 0, data.Length);
		stream.Flush();
	}

	static Dictionary<string, string> ParseQuery(string query) {
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string pair in query.Split('&')) {
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			result[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return result;
	}

	// the game's XML parser is naive: no quotes or angle brackets in names, one player per line
	static string CleanName(string name) {
		StringBuilder sb = new StringBuilder();
		foreach (char c in name ?? "")
			if (c != '"' && c != '<' && c != '>' && !char.IsControl(c)) sb.Append(c);
		return sb.ToString();
	}

	string Answer(Dictionary<string, string> query) {
		string value;
		string name = CleanName(query.TryGetValue("name", out value) ? value : "");
		int score, games;
		int.TryParse(query.TryGetValue("score", out value) ? value : "", out score);
		int.TryParse(query.TryGetValue("gamesplayed", out value) ? value : "", out games);
		string modus = query.TryGetValue("modus", out value) && value.Length > 0 ? value : "classic";

		lock (storeLock) {
			List<Entry> ranked;
			if (!lists.TryGetValue(modus, out ranked)) lists[modus] = ranked = new List<Entry>();
			Entry mine = ranked.Find(e => e.name == name);
			if (score > 0 && name.Length > 0) {
				if (mine == null) ranked.Add(mine = new Entry { name = name, score = score, seq = nextSeq++ });
				else if (score > mine.score) { mine.score = score; mine.seq = nextSeq++; }
				mine.gamesPlayed = games;
			}
			ranked.Sort((a, b) => a.score != b.score ? b.score.CompareTo(a.score) : a.seq.CompareTo(b.seq));
			return ToXml(ranked, name);
		}
	}

	// scorelist: up to 10 entries from 4 ranks above the player; topscore: the best 10
	static string ToXml(List<Entry> ranked, string name) {
		int playerRank = ranked.FindIndex(e => e.name == name) + 1;
		if (playerRank == 0) playerRank = -1;
		int baseRank = 1;
		if (playerRank > 0) baseRank = Math.Max(1, Math.Min(playerRank - 4, ranked.Count - ListLength + 1));

		StringBuilder sb = new StringBuilder();
		sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<lists>\n");
		AppendGroup(sb, "scorelist", ranked, baseRank, playerRank);
		AppendGroup(sb, "topscore", ranked, 1, playerRank);
		sb.Append("</lists>\n");
		return sb.ToString();
	}

	static void AppendGroup(StringBuilder sb, string group, List<Entry> ranked, int baseRank, int playerRank) {
		sb.Append("<" + group + " baserank=\"" + baseRank + "\" playerrank=\"" + playerRank + "\">\n");
		for (int i = baseRank - 1; i < ranked.Count && i < baseRank - 1 + ListLength; i++) {
			Entry e = ranked[i];
			sb.Append("<player name=\"" + e.name + "\" score=\"" + e.score + "\" gamesplayed=\"" + e.gamesPlayed + "\" />\n");
		}
		sb.Append("</" + group + ">\n");
	}
}
