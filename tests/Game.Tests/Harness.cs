using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.quaretra.project.client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>One stand-in server for the whole run, on a free loopback port, with the client pointed at it.</summary>
	static class Harness
	{
		static Harness()
		{
			// The game keeps its files in a folder of this run's own.
			UnityEngine.Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		}

		static GameServer.Server server;

		public static GameServer.Server Server
		{
			get
			{
				if (server == null)
				{
					var probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					server = new GameServer.Server(port);
				}
				Client.endpoint = server.Endpoint;
				return server;
			}
		}

		/// <summary>Runs engine frames until done() holds; fails after ten seconds.</summary>
		public static void RunUntil(Func<bool> done)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
				UnityEngine.FrameLoop.Step();
				// The frame's updates that SystemControl.Update runs in the game.
				com.quaretra.project.app.control.NetworkControl.Update();
				com.quaretra.project.app.control.TimeControl.Update();
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Waits out the last half minute of a UTC day, so that a test runs within one day, week and month of the
		/// server's clock (attendance days, the day's challenge, the league week).
		/// </summary>
		public static void WaitOutDayEnd()
		{
			var now = DateTime.UtcNow;
			var left = now.Date.AddDays(1) - now;
			if (left < TimeSpan.FromSeconds(30)) Thread.Sleep(left + TimeSpan.FromSeconds(1));
		}

		static int serial;

		public static string NewNickname() { return "p" + Interlocked.Increment(ref serial) + "_" + Environment.ProcessId % 1000; }
	}
}
