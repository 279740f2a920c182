using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.scene;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class ExtrasTests
	{
		/// <summary>
		/// The lobby's extras in Korean (the language the CDN's news, update notice and help pictures are for): the
		/// update notice on the lobby's entry, the news opening its page in the web view, and the help's topics.
		/// </summary>
		[Fact]
		public void LobbyShowsUpdateNoticeNewsAndHelp()
		{
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				NewPlayer.PassLobbyPopups(host);
				host.Tap("btnInfo");
				host.Tap("btnLanguage");
				host.Tap("languageButtons#3");
				host.Tap("btnOk");

				// the lobby opened again in Korean: its update notice, then the special offer
				Assert.True(host.RunUntil(() => host.Find<UpdateNoticePopup>() != null), host.Screen());
				Assert.True(host.Shows("New songs"), host.Screen());
				host.Back();
				Assert.True(host.RunUntil(() => host.Find<SpecialStorePopup>() != null), host.Screen());
				host.Back();
				host.Tap("btnOk#2");

				// the news' cell opens its page in the web view, whose close hides it
				host.Settle();
				host.Tap("button#22");
				host.Wait(1);
				var web = host.Find<WebViewObject>();
				Assert.True(web != null && web.GetVisibility(), host.Screen());
				Assert.EndsWith("/cdn/news/1.html", web.Url);
				host.Tap("btnClose");
				Assert.False(web.GetVisibility());

				// help: its topics, one chosen, and back to the lobby
				host.Tap("help");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Help, 30), host.Screen());
				host.Settle();
				// the first topic (the league) has its one picture, the second (the music) none
				Assert.True(host.Shows("리그"), host.Screen());
				Assert.Equal(1, Pages());
				host.Tap("1");
				Assert.Equal(0, Pages());
				host.Back();
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby, 30), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// A week's play and its end: the music's clear reward shows without the video ad's bonus (no ad is ready), and
		/// after the server ends the week the lobby shows the league's ranking, the class change and its reward.
		/// </summary>
		[Fact]
		public void WeekPlayedEndsInTheLeaguesReward()
		{
			Harness.WaitOutDayEnd();
			var world = Harness.Server.World;
			world.EndWeek();
			NewPlayer.ToLobby(out var other).Quit();
			world.AddLeagueScore(other, 1, 1, GameServer.World.Now());
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				NewPlayer.PassLobbyPopups(host);
				int start = player.freeRhythmPoint;
				Assert.False(host.Shows("btnPresent"), host.Screen());
				host.Tap("btnReady");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.SelectMusic, 30), host.Screen());
				host.Settle();
				host.Tap("button#4");
				host.Tap("btnStart");
				Assert.True(host.RunUntil(() => host.Find<IngameView>() != null, 30), host.Screen());
				host.Find<IngameView>().IsAutoPlay = true;
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Result, 300), host.Screen());
				host.Settle();
				host.Tap("btnOk");

				// the music's unlock, then its clear reward in rhythm points, with no ad bonus to offer
				Assert.NotNull(host.Find<RewardPopup>());
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => host.Find<RewardPopup>() != null && host.Screen().Contains("\"+" + (player.freeRhythmPoint - start) + "\"")), host.Screen());
				host.Settle();
				Assert.False(host.Shows("btnBonus"), host.Screen());
				int rhythmPoints = player.freeRhythmPoint;
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => host.Find<RewardPopup>() == null), host.Screen());
				Assert.Equal(rhythmPoints, player.freeRhythmPoint);

				world.EndWeek();
				int diamonds = player.diamond;
				host.Tap("btnMenu");
				// the other player overtaken: the moved-up popup, then the headphones received, counted once
				var row = "(RankingItem): \"" + player.nickname + "\"";
				Assert.True(host.RunUntil(() => host.Find<LeagueRankingReversalPopup>() != null && host.Screen().Contains(row), 30), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => host.Find<GiveHeadphonePopup>() != null && host.Screen().Contains(row), 30), host.Screen());
				host.Tap("btnOk");
				Assert.Equal(player.headphone + player.freeHeadphone, UserControl.Headphone);
				// the closed week's ranking: its class, the player's row
				Assert.True(host.RunUntil(() => host.Find<LeagueRankingPopup>() != null, 30), host.Screen());
				host.Settle();
				Assert.True(host.Shows("Class A") && host.Screen().Contains(row), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.Find<LeagueResultPopup>() != null && host.Shows("Class B"), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.Shows("You received the league's reward") && host.Shows("+100"), host.Screen());
				Assert.Equal(diamonds + 100, player.diamond);
				Assert.Equal(1, player.LeagueClass);
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => host.Find<SpecialStorePopup>() != null), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// A player overtaken in the week's league, back through the title, takes the headphone that the overtaker gave.
		/// </summary>
		[Fact]
		public void OvertakenPlayerBackThroughTheTitleTakesTheHeadphone()
		{
			Harness.WaitOutDayEnd();
			var world = Harness.Server.World;
			world.EndWeek();
			NewPlayer.ToLobby(out var overtaker).Quit();
			var host = NewPlayer.ToLobby(out var player);
			host.Quit();
			world.AddLeagueScore(overtaker, 1, 100000, GameServer.World.Now());
			int headphones = player.freeHeadphone;

			host = new UnityPlayer.Host();
			try
			{
				// the game logs in by itself and goes to the lobby
				host.Start();
				Assert.True(host.RunUntil(() => host.Find<TakeHeadphonePopup>() != null, 60), host.Screen());
				host.Settle();
				Assert.True(host.Shows(overtaker.nickname) && host.Shows("+1"), host.Screen());
				Assert.Equal(headphones + 1, player.freeHeadphone);
				host.Tap("btnOk");
				Assert.True(host.RunUntil(() => host.Find<SpecialStorePopup>() != null), host.Screen());
				Assert.Equal(headphones + 1, player.freeHeadphone);
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// The tutorial from its first step to its last: the profile picture, the starter card pack, and the account
		/// question; "later" resets the device's account, which starts again at the title with a new nickname and
		/// comes to the lobby with its tutorial done.
		/// </summary>
		[Fact]
		public void TutorialRunsToItsLastStepAndLaterStartsOverWithANewNickname()
		{
			UnityEngine.PlayerPrefs.DeleteAll();
			var world = Harness.Server.World;
			var host = new UnityPlayer.Host();
			try
			{
				host.Start();
				var nickname = NewPlayer.ToProfileQuestion(host);
				var player = world.FindPlayer(nickname);
				Assert.InRange(player.tutorialStep, 0, GameServer.World.StarterPackStep - 1);
				int cards = player.Cards.Count;
				host.Tap("0");
				host.Tap("btnOk");
				Assert.Equal((short?)1, player.profileImage);
				Assert.Equal(GameServer.World.StarterPackStep, player.tutorialStep);
				Assert.Equal(cards + GameServer.World.StarterPackCards, player.Cards.Count);
				NewPlayer.OpenCardPack(host);

				// the account question: later
				Assert.True(host.Shows("Register an account"), host.Screen());
				host.Tap("btnCancel");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Title && host.Shows("Choose a nickname to start the game"), 30), host.Screen());
				host.Tap("btnOk");
				var renamed = Harness.NewNickname();
				host.Type(renamed);
				host.Tap("btnOk");
				host.Tap("btnOk#2");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby && host.Shows("Daily attendance"), 30), host.Screen());
				Assert.Same(player, world.FindPlayer(renamed));
				Assert.Equal(GameServer.World.StarterPackStep, player.tutorialStep);
				Assert.False(host.Shows("Profile picture"), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>The help's pages on screen that show a picture.</summary>
		static int Pages()
		{
			return UnityEngine.Object.FindObjectsOfType(typeof(HelpPageCellView)).Cast<HelpPageCellView>().Count(c => c.name != "cellViewPrefab" && c.Image.texture != null);
		}
	}
}
