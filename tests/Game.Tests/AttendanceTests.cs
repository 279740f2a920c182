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
				Assert.True(host.RunUntil(() => host.Shows("Daily attendance")), host.Screen());
				int free = player.freeDiamond + player.freeRhythmPoint + player.freeHeadphone;
				host.Tap("button#" + today.Day);
				Assert.True(host.Shows("+"), host.Screen());
				Assert.True(player.AttendedDays[today.Day - 1]);
				Assert.True(player.freeDiamond + player.freeRhythmPoint + player.freeHeadphone > free);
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
	}
}
