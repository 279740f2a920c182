// Stand-in for the game's server: the Attendance calls (daily attendance in the month, and the week of rewards for a
// player who comes back after a long absence). Days are UTC days.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Player
	{
		[JsonIgnore] public int AttendanceMonth;
		[JsonIgnore] public readonly bool[] AttendedDays = new bool[31];
		[JsonIgnore] public short ConsecutiveCount;
		[JsonIgnore] public DateTime LastAttendance;

		[JsonIgnore] public short ComebackID;
		[JsonIgnore] public DateTime ComebackStart;
		[JsonIgnore] public readonly bool[] ComebackTaken = new bool[7];
	}

	public sealed partial class World
	{
		public const int AlreadyAttended = -12009, NoComeback = -12010;
		/// <summary>How long a player must have been away to get the comeback week.</summary>
		public static readonly TimeSpan ComebackAbsence = TimeSpan.FromDays(30);

		public static DateTime Today() { return DateTime.UtcNow.Date; }

		/// <summary>The item a reward icon stands for (extra resources 201 to 204); rewards are free currency.</summary>
		public static Item IconItem(int icon)
		{
			switch (icon)
			{
			case 201: return Item.FreeDiamond;
			case 202: return Item.FreeRhythmPoint;
			case 203: return Item.FreeHeadphone;
			case 204: return Item.CardPackNormal;
			default: throw new ApiException(ApiException.BadParameter, "no item for icon " + icon);
			}
		}

		/// <summary>A new month starts with no day attended and no streak.</summary>
		public static void AttendanceMonthOf(Player player)
		{
			var today = Today();
			int month = today.Year * 100 + today.Month;
			if (player.AttendanceMonth == month) return;
			player.AttendanceMonth = month;
			Array.Clear(player.AttendedDays);
			player.ConsecutiveCount = 0;
		}

		/// <summary>
		/// Today's attendance: the reward of today's row of the attendance table (a row per day of each month), tagged
		/// attendanceReward, and, when the streak reaches the month's consecutive row, that reward, tagged
		/// attendanceConsecutiveReward.
		/// </summary>
		public List<object> Attend(Player player)
		{
			AttendanceMonthOf(player);
			var today = Today();
			if (player.AttendedDays[today.Day - 1]) throw new ApiException(AlreadyAttended, "already attended today");
			player.AttendedDays[today.Day - 1] = true;
			player.ConsecutiveCount = (short)(player.LastAttendance == today.AddDays(-1) ? player.ConsecutiveCount + 1 : 1);
			player.LastAttendance = today;

			var rewards = new List<object>();
			foreach (JObject row in Table("AttendanceData"))
			{
				if ((int)row["days"] != today.Day || (int)row["months"] != today.Month) continue;
				for (int i = 1; i <= 5; i++)
					if (row["icon" + i] != null && row["quantity" + i] != null)
						rewards.Add(Grant(player, IconItem((int)row["icon" + i]), (int)row["quantity" + i], "attendanceReward"));
			}
			foreach (JObject row in Table("AttendanceConsecutiveData"))
				if ((int)row["months"] == today.Month && (int)row["consecutive"] == player.ConsecutiveCount)
					rewards.Add(Grant(player, IconItem((int)row["icon"]), (int)row["quantity"], "attendanceConsecutiveReward"));
			return rewards;
		}

		/// <summary>Starts the comeback week (the first comeback table row) for a player back after ComebackAbsence.</summary>
		public void CheckComeback(Player player)
		{
			if (player.lastLogin != 0 && DateTimeOffset.FromUnixTimeMilliseconds(player.lastLogin).UtcDateTime + ComebackAbsence <= DateTime.UtcNow)
			{
				player.ComebackID = (short)(int)Table("ComebackAttendanceData")[0]["code"];
				player.ComebackStart = Today();
				Array.Clear(player.ComebackTaken);
			}
		}

		/// <summary>The day of the player's comeback week (0 for its first), or -1 outside one.</summary>
		public static int ComebackDay(Player player)
		{
			int day = (Today() - player.ComebackStart).Days;
			return player.ComebackID != 0 && day < player.ComebackTaken.Length ? day : -1;
		}

		public static long ComebackEnd(Player player)
		{
			return new DateTimeOffset(player.ComebackStart.AddDays(player.ComebackTaken.Length), TimeSpan.Zero).ToUnixTimeMilliseconds();
		}
	}

	static class Attendance
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("AttendanceGetAttendanceInfo", call => {
				var player = call.Player;
				World.AttendanceMonthOf(player);
				var info = new JObject { ["consecutiveCount"] = player.ConsecutiveCount };
				for (int day = 1; day <= 31; day++)
					info["day" + day] = player.AttendedDays[day - 1];
				return info;
			});

			server.Add("AttendanceCheckAttendance", call => new { AttendanceList = world.Attend(call.Player) });

			// The day of the comeback week's reward is the number of days since it started; its tag ends in "-" and the day (from 1),
			// which the client's popup reads.
			server.Add("AttendanceComebackAttendanceGetAndTake", call => {
				var player = call.Player;
				int day = World.ComebackDay(player);
				if (day < 0) throw new ApiException(World.NoComeback, "no comeback week");
				var take = new List<object>();
				if (!player.ComebackTaken[day])
				{
					var row = world.Row("ComebackAttendanceData", player.ComebackID);
					take.Add(world.Grant(player, World.IconItem((int)row["icon" + (day + 1)]), (int)row["quantity" + (day + 1)], "comebackAttendanceReward-" + (day + 1)));
					player.ComebackTaken[day] = true;
				}
				var status = new JObject { ["comebackAttendanceID"] = player.ComebackID, ["endAt"] = World.ComebackEnd(player) };
				for (int i = 0; i < player.ComebackTaken.Length; i++)
					status["isTakeReward" + (i + 1)] = player.ComebackTaken[i];
				return new { status, take };
			});
		}
	}
}
