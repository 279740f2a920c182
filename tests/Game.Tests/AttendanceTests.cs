using System;
using Xunit;

namespace Game.Tests
{
	public class AttendanceTests
	{
		/// <summary>
		/// A new player's first lobby of the day shows the attendance calendar: today's cell gives its reward (the server
		/// marks the day attended and pays it).
		/// </summary>
		[Fact]
		public void NewDayShowsAttendanceAndItsReward()
		{
			Harness.WaitOutDayEnd();
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				var today = GameServer.World.Today();
				int quantity = (int)Harness.Server.World.Row("AttendanceData", today.Month * 100 + today.Day)["quantity1"];
				Assert.True(host.RunUntil(() => host.Shows("Daily attendance")), host.Screen());
				int free = player.freeDiamond + player.freeRhythmPoint + player.freeHeadphone;
				host.Tap("button#" + today.Day);
				Assert.Contains("\"+" + quantity + "\"", host.Screen());
				Assert.True(player.AttendedDays[today.Day - 1]);
				Assert.Equal(free + quantity, player.freeDiamond + player.freeRhythmPoint + player.freeHeadphone);
				host.Tap("btnOk#2");
				Assert.True(host.Shows("You received today's attendance reward"), host.Screen());
				host.Tap("btnOk#2");
				host.Tap("btnOk");
				Assert.False(host.Shows("Daily attendance"), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// A player back after a month, logging in by e-mail on the title, gets the comeback popup in the lobby: its first
		/// day's reward taken (the server marks it).
		/// </summary>
		[Fact]
		public void PlayerBackAfterAMonthGetsTheComebackPopup()
		{
			Harness.WaitOutDayEnd();
			var world = Harness.Server.World;
			NewPlayer.ToLobby(out var player).Quit();
			// an e-mail sign-in on the server (as the info screen's sign-up keeps it), and the last login a month ago
			string email = player.nickname + "@example.com", password = "secret12";
			world.Auths.Add(email, new GameServer.Authentication { objectID = world.NewID(), provider = 1, userID = email, localPassword = password, userObjectID = player.objectID });
			player.lastLogin -= (long)TimeSpan.FromDays(31).TotalMilliseconds;

			UnityEngine.PlayerPrefs.DeleteAll();
			var host = new UnityPlayer.Host();
			try
			{
				host.Start();
				NewPlayer.ToTitle(host);
				host.Tap("btnLogin");
				host.Type(email, "input");
				host.Type(password, "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("Welcome back"), host.Screen());
				host.Tap("btnOk");

				NewPlayer.PassLobbyPopups(host);
				Assert.True(host.RunUntil(() => host.Shows("Comeback attendance")), host.Screen());
				Assert.True(player.ComebackTaken[0]);
				host.Tap("button");
				Assert.True(host.Shows("+100"), host.Screen());
				host.Tap("btnOk");
				Assert.False(host.Shows("Comeback attendance") || host.Shows("+100"), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
