// Stand-in for the game's server: the Account calls (sign-in, account creation, profile changes, leaving).
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	static class Account
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("AccountCreateAuthentication", call => {
				var auth = new Authentication { objectID = world.NewID(), provider = 0, userID = Guid.NewGuid().ToString("N"), localPassword = World.NewSecret() };
				world.Auths.Add(auth.userID, auth);
				return new { userObjectID = auth.userObjectID, auth.provider, auth.userID, auth.localPassword };
			});

			server.Add("AccountCreateAccount", call => {
				var auth = world.CheckAuth(call.Get<int>("AuthProviderValue"), call.Get<string>("UserID"), call.Get<string>("AccessToken"));
				if (auth.userObjectID != 0) throw new ApiException(World.AlreadyCreated, "account exists");
				string nickname = call.Get<string>("Nickname");
				world.CheckNickname(nickname, null);
				var player = new Player {
					objectID = world.NewID(), nickname = nickname,
					language = call.Get<short>("LanguageCode"), device = call.Get<short>("DeviceValue"),
					maxCardInvenCount = (int)world.Config(World.InitMaxCardInventory), tutorialStep = -1, nicknameChanger = 1,
					lastHeadphoneCharge = World.Now(),
					// Full rechargeable headphones (the config table says how many), and a few diamonds and rhythm points.
					freeHeadphone = (int)world.Config(World.MaxRechargeableHeadphone), freeDiamond = 50, freeRhythmPoint = 500,
				};
				world.Players.Add(player.objectID, player);
				auth.userObjectID = player.objectID;
				// One card of each kind, in the card book from the start, and welcome messages with a card pack and diamonds attached.
				foreach (var kind in world.Table("CardData"))
				{
					var card = world.NewCard(player, (short)kind["code"], 0);
					player.CardBook.Add(card.cardID, new CardBookEntry { cardID = card.cardID, grade = card.grade, createdAt = World.Now() });
				}
				world.Send(player, Item.CardPackNormal, 1, World.Operator, Message.Notice, "Welcome!", "A card pack to start with.");
				world.Send(player, Item.FreeDiamond, 100, World.Operator, Message.Event, "Opening event", "Diamonds for the opening.");
				return null;
			});

			server.Add("AccountLogin", call => {
				var auth = world.CheckAuth(call.Get<int>("AuthProviderValue"), call.Get<string>("UserID"), call.Get<string>("AccessToken"));
				var player = world.FindPlayer(auth.userObjectID);
				if (player == null) throw new ApiException(World.UserNotFound, "no account for this sign-in");
				player.device = call.Get<short>("Device");
				world.CheckComeback(player);
				if (World.ComebackDay(player) >= 0) call.Invoke("comebackAttendanceAvailable");
				player.lastLogin = World.Now();
				world.Logins.Add((DateTime.UtcNow, player.objectID));
				player.AccessToken = World.NewSecret();
				return new { user = player, player.nickname, authObjectID = auth.objectID, AccessToken = player.AccessToken };
			});

			server.Add("AccountRefreshAccessToken", call => {
				var player = call.Player;
				player.AccessToken = World.NewSecret();
				call.Invoke("refreshAccessToken", player.AccessToken);
				return null;
			});

			server.Add("AccountLeave", call => {
				var player = call.Player;
				var auth = world.CheckAuth(call.Get<int>("AuthProviderValue"), call.Get<string>("AuthUserID"), call.Get<string>("AuthAccessToken"));
				if (auth.userObjectID != player.objectID) throw new ApiException(World.AuthFailed, "sign-in of another player");
				world.Players.Remove(player.objectID);
				world.Auths.Remove(auth.userID);
				return null;
			});

			server.Add("AccountChangeAuthentication", call => {
				var player = call.Player;
				long authObjectID = call.Get<long>("AuthObjectID");
				Authentication current = null;
				foreach (var a in world.Auths.Values)
					if (a.objectID == authObjectID && a.userObjectID == player.objectID) current = a;
				if (current == null || current.localPassword != call.Get<string>("CurrentAuthProviderAccessToken"))
					throw new ApiException(World.AuthFailed, "current sign-in does not match");
				string userID = call.Get<string>("NewAuthProviderUserID");
				if (world.Auths.ContainsKey(userID) && world.Auths[userID] != current) throw new ApiException(World.AuthTaken, "sign-in taken");
				world.Auths.Remove(current.userID);
				// A guest's first sign-up gets the gift its popup names: a card pack, as the card store's normal pack (row 1).
				var gift = new JArray();
				if (current.provider == 0)
					gift.Add(JObject.FromObject(world.Grant(player, Item.CardPackNormal, (int)world.Row("CardStoreData", 1)["quantity"], "signUp")));
				current.provider = call.Get<int>("NewAuthProviderValue");
				current.userID = userID;
				current.localPassword = call.Get<string>("NewAuthProviderAccessToken");
				world.Auths.Add(userID, current);
				player.device = call.Get<int>("NewDevice");
				return new { AuthenticationRewardList = gift };
			});

			server.Add("AccountChangeLanguage", call => {
				call.Player.language = call.Get<short>("NewLanguageValue");
				return null;
			});

			server.Add("AccountChangeProfileImage", call => {
				call.Player.profileImage = call.Get<short>("NewArtistCode");
				return null;
			});

			server.Add("AccountIsValidNickname", call => {
				world.CheckNickname(call.Get<string>("NewNickname"), call.Player);
				return null;
			});

			server.Add("AccountChangeNickname", call => {
				var player = call.Player;
				string nickname = call.Get<string>("NewNickname");
				world.CheckNickname(nickname, player);
				// A rename uses a ticket; without one it costs the config table's diamonds.
				if (player.nicknameChanger > 0) player.nicknameChanger--;
				else world.Charge(player, Item.Diamond, (int)world.Config(World.NicknameChangeDiamondCost));
				player.nickname = nickname;
				return null;
			});

			server.Add("AccountGetUserData", call => {
				_ = call.Player;
				var player = world.FindPlayer(call.Get<long>("SearchUserObjectID"));
				if (player == null) throw new ApiException(World.UserNotFound, "no such user");
				return new { User = player.User() };
			});

			server.Add("AccountGetUserDataWithNickname", call => {
				_ = call.Player;
				var player = world.FindPlayer(call.Get<string>("SearchNickname"));
				if (player == null) throw new ApiException(World.UserNotFound, "no such user");
				return new { User = player.User() };
			});
		}
	}
}
