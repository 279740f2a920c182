// Stand-in for the game's server: starts it on 127.0.0.1 (port 51892, the client's endpoint, unless --port says otherwise).
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 51892;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--port") port = int.Parse(args[i + 1]);

			using (var server = new Server(port))
			{
				Console.WriteLine("GameServer listening on " + server.Endpoint);
				var quit = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
				quit.Wait();
			}
		}
	}
}
