// Stand-in for the game's server: the KPI calls, an admin tool's reports of what the server saw. IUU counts the players
// whose first login fell in the day, DAU the players who logged in, purchase UU the players who paid for a purchase,
// the sales the paid purchases at their store table's price (per currency), the music info the stages started per
// music. A Sum call counts one day (the monthly sales: one month) and keeps its rows; a Get call returns the rows kept
// for a month (the monthly sales: a year); a Create...Excel call answers those rows as CSV text, no real spreadsheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class World
	{
		/// <summary>What the KPI sums count: each login, paid purchase (with its store row) and stage started, when and by whom.</summary>
		public readonly List<(DateTime at, long player)> Logins = new List<(DateTime, long)>();
		public readonly List<(DateTime at, long player, JObject row)> Sales = new List<(DateTime, long, JObject)>();
		public readonly List<(DateTime at, long player, short music)> Plays = new List<(DateTime, long, short)>();

		/// <summary>The rows each report's sums kept, by the day or month summed ("yyyy-MM-dd", "yyyy-MM").</summary>
		public readonly Dictionary<string, SortedDictionary<string, JObject[]>> Sums = new Dictionary<string, SortedDictionary<string, JObject[]>>();
	}

	static class KPI
	{
		// The periods, as their keys are written.
		const string Year = "yyyy", Month = "yyyy-MM", Day = "yyyy-MM-dd";

		public static void Register(Server server)
		{
			var world = server.World;

			Report(server, "IUU", Day, Month, (from, to) => new[] {
				new { IUU = world.Logins.GroupBy(l => l.player).Count(g => g.Min(l => l.at) >= from && g.Min(l => l.at) < to) },
			});

			Report(server, "DAU", Day, Month, (from, to) => new[] {
				new { DAU = world.Logins.Where(l => l.at >= from && l.at < to).Select(l => l.player).Distinct().Count() },
			});

			Report(server, "PurchaseUU", Day, Month, (from, to) => new[] {
				new { PurchaseUU = world.Sales.Where(s => s.at >= from && s.at < to).Select(s => s.player).Distinct().Count() },
			});

			Func<DateTime, DateTime, IEnumerable<object>> sales = (from, to) => world.Sales.Where(s => s.at >= from && s.at < to)
				.GroupBy(s => (string)s.row["currencyCode"])
				.Select(g => new { currencyCode = g.Key, purchases = g.Count(), sales = g.Sum(s => (decimal)s.row["price"]) });
			Report(server, "DailySales", Day, Month, sales);
			Report(server, "MonthlySales", Month, Year, sales);

			Report(server, "MusicInfo", Day, Month, (from, to) => world.Plays.Where(p => p.at >= from && p.at < to)
				.GroupBy(p => p.music).OrderBy(g => g.Key)
				.Select(g => new { musicID = g.Key, plays = g.Count(), players = g.Select(p => p.player).Distinct().Count() }));
		}

		/// <summary>
		/// The three calls of a report: KPISum{name} counts the period (unit) that TargetYear, TargetMonth and TargetDay
		/// name and keeps its rows, each headed by the period; KPIGet{name} returns the rows kept for the longer period
		/// (of) that TargetYear and TargetMonth name; KPICreate{name}Excel answers them as CSV.
		/// </summary>
		static void Report(Server server, string name, string unit, string of, Func<DateTime, DateTime, IEnumerable<object>> count)
		{
			var world = server.World;
			SortedDictionary<string, JObject[]> kept;
			if (!world.Sums.TryGetValue(name, out kept)) world.Sums[name] = kept = new SortedDictionary<string, JObject[]>();

			server.AddAdmin("KPISum" + name, call => {
				var from = Start(call, unit);
				string key = from.ToString(unit, CultureInfo.InvariantCulture);
				var rows = count(from, unit == Day ? from.AddDays(1) : from.AddMonths(1)).Select(row => {
					var line = new JObject { ["date"] = key };
					line.Merge(JObject.FromObject(row));
					return line;
				}).ToArray();
				kept[key] = rows;
				return new { KPIList = rows };
			});

			server.AddAdmin("KPIGet" + name, call => new { KPIList = Kept(kept, Start(call, of).ToString(of, CultureInfo.InvariantCulture)) });

			server.AddAdmin("KPICreate" + name + "Excel", call => new { Csv = Csv(Kept(kept, Start(call, of).ToString(of, CultureInfo.InvariantCulture))) });
		}

		static IEnumerable<JObject> Kept(SortedDictionary<string, JObject[]> kept, string period)
		{
			return kept.Where(k => k.Key.StartsWith(period)).SelectMany(k => k.Value);
		}

		/// <summary>The first moment (UTC) of the day, month or year that a call's TargetYear, TargetMonth and TargetDay name.</summary>
		static DateTime Start(Call call, string unit)
		{
			try
			{
				return new DateTime(call.Get<int>("TargetYear"), unit == Year ? 1 : call.Get<int>("TargetMonth"), unit == Day ? call.Get<int>("TargetDay") : 1,
					0, 0, 0, DateTimeKind.Utc);
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new ApiException(ApiException.BadParameter, "no such date");
			}
		}

		/// <summary>Rows as CSV text: a header of the first row's names, then a line per row (empty for no rows).</summary>
		public static string Csv(IEnumerable<JObject> rows)
		{
			var lines = new List<string>();
			foreach (var row in rows)
			{
				if (lines.Count == 0) lines.Add(string.Join(",", row.Properties().Select(p => p.Name)));
				lines.Add(string.Join(",", row.Properties().Select(p => Field((string)p.Value))));
			}
			return string.Join("\n", lines);
		}

		/// <summary>A CSV field, quoted when it holds a comma, quote or line break.</summary>
		static string Field(string value)
		{
			if (value == null) return string.Empty;
			return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
