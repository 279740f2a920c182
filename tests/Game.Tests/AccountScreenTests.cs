using com.quaretra.project.app.control;
using Xunit;

namespace Game.Tests
{
	public class AccountScreenTests
	{
		/// <summary>From the Lobby's popups on entering (the attendance, the special offer and its warning) to the info screen.</summary>
		static void OpenInfo(UnityPlayer.Host host)
		{
			NewPlayer.PassLobbyPopups(host);
			host.Tap("btnInfo");
		}

		/// <summary>The info screen's sign-up, from the Lobby: an invalid e-mail is refused, a valid one registers the guest, who opens the gift.</summary>
		static void SignUp(UnityPlayer.Host host, string email, string password)
		{
			OpenInfo(host);
			host.Tap("buttons#3");
			// the first step shows its description, not the inputs or the confirmation
			Assert.False(host.Shows("input") || host.Shows("BtnYes"), host.Screen());
			host.Tap("btnRegister");
			host.Type("no mail", "input");
			host.Type(password, "input#2");
			host.Type(password, "input#3");
			Assert.True(host.Shows("The e-mail is not valid"), host.Screen());
			Assert.Contains("[btnNext \"Next\" (disabled)]", host.Screen());
			host.Type(email, "input");
			host.Tap("btnNext");
			host.Tap("BtnYes");
			Assert.True(host.Shows("Your account is registered"), host.Screen());
			host.Tap("btnOk");
			// the gift for signing up: a card pack, opened
			Assert.True(host.Shows("You got new cards"), host.Screen());
			NewPlayer.OpenCardPack(host, 1);
		}

		/// <summary>
		/// A guest signs up on the info screen (a card pack its gift), then changes its e-mail and password (a wrong password
		/// refused each time), and its nickname twice: with the new player's ticket, then for diamonds. The server keeps each.
		/// </summary>
		[Fact]
		public void GuestSignsUpAndChangesEmailPasswordAndNickname()
		{
			var host = NewPlayer.ToLobby(out var player);
			var world = Harness.Server.World;
			string email = player.nickname + "@example.com", changed = "new." + email;
			try
			{
				int cards = player.Cards.Count;
				SignUp(host, email, "pass1234");
				Assert.True(host.Shows("Registered account") && host.Shows(email), host.Screen());
				Assert.Equal(cards + 1, player.Cards.Count);
				Assert.Equal((player.objectID, "pass1234"), (world.Auths[email].userObjectID, world.Auths[email].localPassword));

				host.Tap("buttons#2");
				host.Type(changed, "input");
				host.Type("wrong123", "input#2");
				host.Tap("btnOk");
				Assert.Contains("\"The password is wrong\" [btnOk \"OK\"]", host.Screen());
				host.Tap("btnOk");
				host.Type("pass1234", "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("The e-mail is changed"), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.Shows(changed), host.Screen());

				host.Tap("buttons#3");
				host.Type("wrong123", "input");
				host.Type("word5678", "input#2");
				host.Type("word5678", "input#3");
				host.Tap("btnOk");
				Assert.Contains("\"The password is wrong\" [btnOk \"OK\"]", host.Screen());
				host.Tap("btnOk");
				host.Type("pass1234", "input");
				host.Tap("btnOk");
				Assert.True(host.Shows("The password is changed"), host.Screen());
				host.Tap("btnOk");
				Assert.False(world.Auths.ContainsKey(email));
				Assert.Equal((player.objectID, "word5678"), (world.Auths[changed].userObjectID, world.Auths[changed].localPassword));

				host.Tap("btnEdit");
				int diamonds = player.diamond + player.freeDiamond;
				string first = Harness.NewNickname(), second = Harness.NewNickname();
				host.Tap("btnNickname");
				host.Type(first);
				host.Tap("btnOk");
				Assert.True(host.Shows("Use the free ticket"), host.Screen());
				host.Tap("btnOk#2");
				Assert.Equal((first, 0, diamonds), (player.nickname, player.nicknameChanger, player.diamond + player.freeDiamond));
				host.Tap("btnNickname");
				host.Type(second);
				host.Tap("btnOk");
				Assert.True(host.Shows("Pay in diamonds"), host.Screen());
				host.Tap("btnOk#2");
				Assert.True(host.Shows(second), host.Screen());
				Assert.Equal((second, diamonds - 50), (player.nickname, player.diamond + player.freeDiamond));
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// A registered account is kept on the server; another guest leaves (its nickname typed; a wrong one refused), the
		/// game restarts to the title, whose login takes the account's e-mail and password (a wrong password refused) to
		/// its Lobby; there it leaves too (its password typed twice; a wrong one refused), and the title comes again.
		/// </summary>
		[Fact]
		public void GuestLeavesLogsInToAnAccountFromTheTitleAndLeavesIt()
		{
			var world = Harness.Server.World;
			var host = NewPlayer.ToLobby(out var account);
			string email = account.nickname + "@example.com";
			try
			{
				SignUp(host, email, "pass1234");
			}
			finally
			{
				host.Quit();
			}

			host = NewPlayer.ToLobby(out var guest);
			try
			{
				OpenInfo(host);
				host.Tap("btnLeave");
				host.Type(guest.nickname + "x");
				host.Tap("btnOk");
				Assert.True(host.Shows("The nickname does not match"), host.Screen());
				host.Tap("btnOk");
				host.Type(guest.nickname);
				host.Tap("btnOk");
				Assert.True(host.Shows("Your account is deleted"), host.Screen());
				Assert.Null(world.FindPlayer(guest.objectID));
				host.Tap("btnOk");

				Assert.True(host.RunUntil(() => host.Shows("languageButtons"), 30), host.Screen());
				host.Settle();
				host.Tap("languageButtons#2");
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => host.Shows("mainBase"), 30), host.Screen());
				host.Tap("btnLogin");
				host.Type(email, "input");
				host.Type("wrong123", "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("The e-mail or password is wrong"), host.Screen());
				host.Tap("btnOk");
				host.Type("pass1234", "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("Welcome back"), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby && host.Shows("Daily attendance"), 30), host.Screen());
				host.Settle();
				OpenInfo(host);
				Assert.True(host.Shows(account.nickname) && host.Shows(email), host.Screen());
				host.Tap("btnLeave");
				// the warning first, the password inputs after its OK
				Assert.False(host.Shows("input"), host.Screen());
				host.Tap("btnOk");
				host.Type("wrong123", "input");
				host.Type("wrong123", "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("The password is wrong"), host.Screen());
				host.Tap("btnOk");
				host.Type("pass1234", "input");
				host.Type("pass1234", "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("Your account is deleted"), host.Screen());
				Assert.Null(world.FindPlayer(account.objectID));
				Assert.False(world.Auths.ContainsKey(email));
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Title && host.Shows("languageButtons"), 30), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
