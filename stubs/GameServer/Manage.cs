// Stand-in for the game's server: the Manage calls, an admin tool's. The master data is the CDN's tables: converting
// reads each table's file (a file that is no JSON array of rows is refused), importing has the rules read the tables
// again, and a change of the master version changes the version the asset check reports and each table's version in
// its manifest, so that clients fetch the tables again. Maintenance: while it is on, every call but the admin calls is
// answered with the client's maintenance code, unless it comes from an address let through. A player named by nickname
// can be sent an item message, have the unlock missions of every locked music marked done, or have a sign-in's secret
// reset (no e-mail address is kept here, so the nickname alone names the account); a dummy player's world record can be
// added to a music.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class World
	{
		// InMaintenance is the client's Client.Error_Maintenance.
		public const int InMaintenance = -99999, NoSuchMasterVersion = -14001, NoSuchMaster = -14002, BadMaster = -14003;

		/// <summary>The master data's version, which the asset check reports.</summary>
		public int MasterVersion = 1;
		public bool Maintenance;
		/// <summary>The addresses whose calls are answered in maintenance too.</summary>
		public readonly HashSet<string> MaintenanceAddresses = new HashSet<string>();

		/// <summary>Has the rules read the data tables from their files again.</summary>
		public void ReloadTables() { tables.Clear(); }

		/// <summary>A player of no sign-in, "Dummy" and its id, with a high score of its own drawn on a music.</summary>
		public Player AddDummy(short music)
		{
			var dummy = new Player { objectID = NewID() };
			dummy.nickname = "Dummy" + dummy.objectID;
			dummy.Records.Add(music, new Record { musicID = music, highscore = random.Next(1, 1000000), updatedAt = Now() });
			Players.Add(dummy.objectID, dummy);
			return dummy;
		}

		public Player FindPlayerOrRefuse(string nickname)
		{
			var player = FindPlayer(nickname);
			if (player == null) throw new ApiException(UserNotFound, "no such user");
			return player;
		}
	}

	static class Manage
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.AddAdmin("ConvertMasterDataFromExcel", call => new { MasterList = Server.AssetNames.Select(name => new { name, count = Master(server, name).Count }) });

			server.AddAdmin("ImportMasterData", call => {
				foreach (var name in Server.AssetNames) Master(server, name);
				world.ReloadTables();
				return new { MasterNameList = Server.AssetNames };
			});

			server.AddAdmin("ChangeMasterVersion", call => {
				world.MasterVersion = call.Get<int>("MasterVersion");
				return new { world.MasterVersion };
			});

			server.AddAdmin("GetMasterVersion", call => new { world.MasterVersion });

			server.AddAdmin("GetAllMasterNames", call => {
				Version(call);
				return new { MasterNameList = Server.AssetNames };
			});

			server.AddAdmin("GetMasterData", call => {
				Version(call);
				var rows = Master(server, call.Get<string>("MasterName"));
				int offset = call.Get<int>("Offset"), count = call.Get<int>("Count");
				if (offset < 0 || count < 0) throw new ApiException(ApiException.BadParameter, "bad offset or count");
				return new { MasterDataList = rows.Skip(offset).Take(count), TotalCount = rows.Count };
			});

			server.AddAdmin("RegisterInitialShardMap", call => null);

			server.AddAdmin("CreateDummyWorldRecord", call => {
				short music = (short)call.Get<int>("MusicID");
				if (world.Row("MusicData", music) == null) throw new ApiException(ApiException.BadParameter, "no such music");
				var dummy = world.AddDummy(music);
				return new { User = dummy.User(), dummy.Records[music].highscore };
			});

			server.AddAdmin("AddItemMessage", call => {
				var player = world.FindPlayerOrRefuse(call.Get<string>("Nickname"));
				int item = call.Get<int>("AddItemId"), quantity = call.Get<int>("AddItemQuantity");
				if (!Enum.IsDefined(typeof(Item), item) || quantity <= 0) throw new ApiException(ApiException.BadParameter, "bad item");
				var message = world.Send(player, (Item)item, quantity, World.Operator, Message.Event, call.Get<string>("Subject"), call.Get<string>("Description"));
				return new { MessageObjectID = message.objectID };
			});

			// The unlock missions are the locked musics: each gets at least the one-star grade of every difficulty.
			server.AddAdmin("CreateAllMissionRecord", call => {
				var player = world.FindPlayerOrRefuse(call.Get<string>("Nickname"));
				foreach (var music in world.Table("MusicData").Where(m => (bool)m["isLocked"]).Select(m => (short)m["code"]))
				{
					Record record;
					if (!player.Records.TryGetValue(music, out record)) player.Records.Add(music, record = new Record { musicID = music });
					record.EasyScoreGrade = Math.Max(record.EasyScoreGrade, 0);
					record.NormalScoreGrade = Math.Max(record.NormalScoreGrade, 3);
					record.HardScoreGrade = Math.Max(record.HardScoreGrade, 6);
				}
				return new { musicList = player.Records.Values };
			});

			server.AddAdmin("GetMaintenanceState", call => MaintenanceState(world));

			server.AddAdmin("SetMaintenanceState", call => {
				world.Maintenance = call.Get<int>("SetMaintenanceState") != 0;
				return MaintenanceState(world);
			});

			server.AddAdmin("AddMaintenanceIgnoreIPAddress", call => {
				IPAddress address;
				if (!IPAddress.TryParse(call.Get<string>("IPAddress"), out address)) throw new ApiException(ApiException.BadParameter, "bad address");
				world.MaintenanceAddresses.Add(address.ToString());
				return MaintenanceState(world);
			});

			// Each key given (not empty) must match: the player's id, a part of the nickname, the e-mail address (none is kept).
			server.AddAdmin("SearchUser", call => {
				string id = (string)call.Data["UserIdStr"], name = (string)call.Data["UserName"], mail = (string)call.Data["EmailAddress"];
				return new {
					UserList = world.Players.Values.Where(p => (string.IsNullOrEmpty(id) || p.objectID.ToString() == id)
						&& (string.IsNullOrEmpty(name) || (p.nickname ?? string.Empty).Contains(name)) && string.IsNullOrEmpty(mail))
						.Select(p => p.User()).ToList(),
				};
			});

			server.AddAdmin("CreateUserInfoExcel", call => {
				var player = world.FindPlayer(call.Get<long>("UserId"));
				if (player == null) throw new ApiException(World.UserNotFound, "no such user");
				return new { Csv = KPI.Csv(new[] { JObject.FromObject(player) }) };
			});

			server.AddAdmin("ResetPassword", call => {
				var player = world.FindPlayerOrRefuse(call.Get<string>("Nickname"));
				string secret = call.Get<string>("ResetPassword");
				if (secret.Length == 0) throw new ApiException(ApiException.BadParameter, "empty password");
				foreach (var auth in world.Auths.Values.Where(a => a.userObjectID == player.objectID)) auth.localPassword = secret;
				return null;
			});
		}

		static object MaintenanceState(World world)
		{
			return new { MaintenanceState = world.Maintenance ? 1 : 0, IPAddressList = world.MaintenanceAddresses.ToList() };
		}

		/// <summary>Refuses a call for a master version other than the one in force.</summary>
		static void Version(Call call)
		{
			if (call.Get<long>("MasterVersion") != call.World.MasterVersion) throw new ApiException(World.NoSuchMasterVersion, "no such master version");
		}

		/// <summary>A table's rows as the CDN serves them.</summary>
		static JArray Master(Server server, string name)
		{
			var file = Path.Combine(server.CdnFolder, name + ".json");
			if (!Server.AssetNames.Contains(name) || !File.Exists(file)) throw new ApiException(World.NoSuchMaster, "no such master");
			try { return JArray.Parse(server.CdnText(file)); }
			catch (JsonReaderException) { throw new ApiException(World.BadMaster, "not a table: " + name); }
		}
	}
}
