using com.quaretra.project.app.control;
using Xunit;

namespace Game.Tests
{
	/// <summary>A new player started on the player stand-in and taken to the Lobby as a user taps it.</summary>
	static class NewPlayer
	{
		/// <summary>
		/// From the first scene: language, terms, the download, tap to start, a nickname, and in the Lobby the
		/// tutorial's profile picture, its starter pack and its account question (register, then later in the sign-up, a guest);
		/// the host runs.
		/// </summary>
		public static UnityPlayer.Host ToLobby(out GameServer.Player player)
		{
			UnityEngine.PlayerPrefs.DeleteAll();
			var server = Harness.Server;
			var host = new UnityPlayer.Host();
			host.Start();
			var nickname = ToProfileQuestion(host);
			host.Tap("0");
			host.Tap("btnOk");
			OpenCardPack(host);
			Assert.True(host.Shows("Register an account"), host.Screen());
			host.Tap("btnOk");
			Assert.True(host.Shows("A gift for signing up"), host.Screen());
			host.Tap("btnLater");
			player = server.World.FindPlayer(nickname);
			Assert.NotNull(player);
			return host;
		}

		/// <summary>From the first scene to the Lobby under a new nickname, where the tutorial asks for a profile picture; the nickname.</summary>
		public static string ToProfileQuestion(UnityPlayer.Host host)
		{
			ToTitle(host);
			host.Tap("mainBase");
			host.Tap("btnOk");
			var nickname = Harness.NewNickname();
			host.Type(nickname);
			host.Tap("btnOk");
			host.Tap("btnOk#2");
			Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby && host.Shows("Profile picture"), 30), host.Screen());
			return nickname;
		}

		/// <summary>From the first scene to the title's start: the language (English), the terms of use and the privacy policy, the download.</summary>
		public static void ToTitle(UnityPlayer.Host host)
		{
			Assert.True(host.RunUntil(() => host.Shows("languageButtons"), 30), host.Screen());
			host.Settle();
			host.Tap("languageButtons#2");
			host.Tap("btnOk");
			for (int page = 0; page < 2; page++)
			{
				host.Tap("btnTerms");
				host.Tap("btnAgree");
			}
			Assert.True(host.RunUntil(() => host.Shows("mainBase"), 30), host.Screen());
		}

		/// <summary>A card pack in the card get popup (the tutorial's starter pack: three groups of ten cards): a tap opens the pack, then each group is opened and passed.</summary>
		public static void OpenCardPack(UnityPlayer.Host host, int groups = 3)
		{
			Assert.True(host.RunUntil(() => host.Shows("button"), 30), host.Screen());
			host.Wait(1);
			host.Tap("button");
			for (int i = 0; i < groups; i++)
			{
				host.Tap("btnOpen");
				Assert.True(host.RunUntil(() => host.Shows("btnOk")), host.Screen());
				host.Tap("btnOk");
			}
		}

		/// <summary>The Lobby's popups on entering: the attendance calendar (today's reward taken, if attend), then the special offer, closed after its warning.</summary>
		public static void PassLobbyPopups(UnityPlayer.Host host, bool attend = false)
		{
			Assert.True(host.RunUntil(() => host.Shows("Daily attendance"), 30), host.Screen());
			if (attend)
			{
				host.Tap("button#" + GameServer.World.Today().Day);
				host.Tap("btnOk#2");
				host.Tap("btnOk#2");
				host.Tap("btnOk");
			}
			else host.Back();
			Assert.True(host.RunUntil(() => host.Shows("Recommended pack")), host.Screen());
			host.Settle();
			host.Back();
			host.Tap("btnOk#2");
		}
	}
}
