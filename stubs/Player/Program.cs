// Stand-in for the Unity player: the console program that runs the game with the stand-in server in-process (or
// another server, --endpoint), the game's log on standard error and the touch screen and back key as lines typed on
// standard input (see Usage); after each line it prints what is on screen (Host.Screen).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.quaretra.project.client;

namespace UnityPlayer
{
	static class Program
	{
		const string Usage =
@"The game on the Unity player stand-in, with the stand-in server.
  dotnet run --project stubs/Player [-- options]
    --endpoint URL  the game server's API address (default: the stand-in server, started in this process)
    --port N        the stand-in server's port (default: a free one on 127.0.0.1)
    --data DIR      the game's data folder (default: a new folder under the temp folder, deleted at the end)
    --scene NAME    the first scene (default: the first of Scenes/BuildSettings.txt)
The game's log goes to standard error (lines starting '| '), the screen to standard output after each line typed:
  NAME            tap the button or toggle of that name on screen (as listed in [ ]; NAME#2: the second of it)
  tap NAME        the same
  type TEXT       type TEXT into the first input field on screen (listed in < >; its text is replaced)
  NAME=TEXT       type TEXT into the input field of that name
  back            the back key (Escape)
  pause, resume   the app goes to the background and comes back
  wait N          let N seconds pass (wait Nf: N frames)
  until TEXT      run until a button or field of that name, or a text holding TEXT, is on screen (at most 60 s)
  screen          print the screen again (an empty line does too)
  autoplay        the play on screen plays itself (IngameView.IsAutoPlay, the box a developer ticks in the editor)
  The in-process stand-in server, as its operator:
  maintenance on  it refuses the game's calls as in maintenance (maintenance off: it serves them again)
  endweek         the week's league ends now (World.EndWeek)
  away N          its players' last logins move N days back, as if they had been away
  quit            quit the game (also at the end of the input, or Ctrl+C)
  help            this text
";

		static GameServer.Server server;

		static int Main(string[] args)
		{
			string endpoint = null, data = null, scene = null;
			int port = 0;
			for (int i = 0; i < args.Length; i++)
			{
				string next = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--endpoint": endpoint = next; i++; break;
					case "--port": port = int.Parse(next); i++; break;
					case "--data": data = next; i++; break;
					case "--scene": scene = next; i++; break;
					default:
						Console.Write(Usage);
						return args[i] == "--help" || args[i] == "help" ? 0 : 2;
				}
			}

			bool ownData = data == null;
			data = data ?? Path.Combine(Path.GetTempPath(), "game-player-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(data);
			UnityEngine.Application.persistentDataPath = data;
			Console.SetError(new LogWriter(Console.Error));

			if (endpoint == null)
			{
				if (port == 0)
				{
					var probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
				}
				server = new GameServer.Server(port);
				endpoint = server.Endpoint;
			}
			Client.endpoint = endpoint;
			Console.WriteLine("Game server " + endpoint + (server != null ? " (stand-in, in this process)" : "") + "; data in " + data + ". Type help for the commands.");

			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true, Name = "stdin" }.Start();
			Console.CancelKeyPress += (s, e) =>
			{
				e.Cancel = true;
				try { lines.Add("quit"); } catch (InvalidOperationException) { }
			};

			var host = new Host();
			host.Start(scene);
			Console.Write(host.Screen());
			while (!host.HasQuit)
			{
				if (lines.TryTake(out var line, host.Paused ? 50 : 0))
				{
					if (Console.IsInputRedirected) Console.WriteLine("> " + line);
					Run(host, line.Trim());
				}
				else if (lines.IsCompleted) Run(host, "quit");
				else host.Step();
			}

			server?.Dispose();
			if (ownData)
			{
				try { Directory.Delete(data, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
			}
			return 0;
		}

		static void Run(Host host, string line)
		{
			string word = line.Split(' ')[0], rest = line.Substring(word.Length).Trim();
			try
			{
				switch (word)
				{
					case "":
					case "screen": break;
					case "help": Console.Write(Usage); return;
					case "quit": host.Quit(); break;
					case "back": host.Back(); break;
					case "pause": host.Pause(); break;
					case "resume": host.Resume(); break;
					case "tap": host.Tap(rest); break;
					case "autoplay":
						var play = host.Find<com.quaretra.project.app.view.scene.IngameView>();
						if (play == null) throw new InvalidOperationException("No play on screen");
						play.IsAutoPlay = true;
						break;
					case "maintenance":
					case "endweek":
					case "away":
						if (server == null) throw new InvalidOperationException("The server is not the in-process stand-in");
						lock (server.World)
						{
							if (word == "maintenance") server.World.Maintenance = rest == "on";
							else if (word == "endweek") server.World.EndWeek();
							else foreach (var player in server.World.Players.Values) player.lastLogin -= int.Parse(rest) * 86400000L;
						}
						break;
					case "type": host.Type(rest); break;
					case "wait":
						if (rest.EndsWith("f")) host.Step(int.Parse(rest.TrimEnd('f')));
						else host.Wait(float.Parse(rest, CultureInfo.InvariantCulture));
						break;
					case "until":
						if (!host.RunUntil(() => host.Shows(rest), 60f)) Console.WriteLine("('" + rest + "' not on screen" + (host.Paused ? ": paused)" : " after 60 s)"));
						break;
					default:
						int eq = line.IndexOf('=');
						if (eq > 0) host.Type(line.Substring(eq + 1), line.Substring(0, eq).Trim());
						else host.Tap(line);
						break;
				}
			}
			catch (InvalidOperationException e) { Console.WriteLine(e.Message + " (help: the commands)"); }
			catch (FormatException) { Console.WriteLine("a number is needed: wait 2, wait 30f (frames), away 31"); }
			Console.Write(host.HasQuit ? "The game has quit.\n" : host.Screen());
		}

		/// <summary>The game's log on standard error, each line marked so that it stands apart from the screen.</summary>
		sealed class LogWriter : TextWriter
		{
			readonly TextWriter inner;
			bool lineStart = true;

			public LogWriter(TextWriter inner) { this.inner = inner; }

			public override Encoding Encoding { get { return inner.Encoding; } }

			public override void Write(char value) { Write(value.ToString()); }

			public override void Write(char[] buffer, int index, int count) { Write(new string(buffer, index, count)); }

			public override void Write(string value)
			{
				var sb = new StringBuilder();
				foreach (var c in value ?? "")
				{
					if (lineStart) sb.Append("| ");
					sb.Append(c);
					lineStart = c == '\n';
				}
				inner.Write(sb.ToString());
			}

			public override void Flush() { inner.Flush(); }
		}
	}
}
