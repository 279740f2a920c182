using com.quaretra.project.app.control;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.scene;
using Xunit;

namespace Game.Tests
{
	public class MusicTests
	{
		/// <summary>
		/// A new player picks a music and its difficulty on the music selection, plays it by autoplay to the result
		/// (its score, the new record popup, the reward) and, back on the selection, finds the record there.
		/// </summary>
		[Fact]
		public void MusicPlayedByAutoplayLeavesItsRecord()
		{
			Harness.WaitOutDayEnd();
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				// the day's attendance and the special offer, then Play
				NewPlayer.PassLobbyPopups(host, true);
				host.Tap("btnReady");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.SelectMusic, 30), host.Screen());
				host.Settle();
				host.Tap("button#4");
				host.Tap("1");
				host.Tap("0");
				// the chosen difficulty tapped again stays on
				host.Tap("0");
				Assert.True(host.Shows("No record yet") && host.Screen().Contains("[0 (on)]"), host.Screen());

				host.Tap("btnStart");
				Assert.True(host.RunUntil(() => host.Find<IngameView>() != null, 30), host.Screen());
				host.Find<IngameView>().IsAutoPlay = true;
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Result, 300), host.Screen());
				host.Settle();
				var record = Assert.Single(player.Records.Values);
				var score = record.highscore.ToString("N0");
				// the play's own score, and three stars (2, EASY_THREE_STAR: autoplay misses nothing)
				Assert.True(record.highscore == com.quaretra.project.app.control.contents.GameControl.ResultsInstance.TotalScore && record.EasyScoreGrade == 2, host.Screen());
				Assert.NotNull(host.Find<NewRecordPopup>());
				Assert.True(host.Shows("Blue Wind") && host.Shows(score), host.Screen());
				host.Tap("btnOk");
				// the unlock mission's music opened, then the day's challenge headphone and the clear's rhythm points: each closed before the menu under them
				Assert.True(host.Shows("Blue Wind is unlocked"), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.Shows("You received a reward"), host.Screen());
				for (int i = 0; i < 3 && host.Shows("You received a reward"); i++) host.Tap("btnOk");

				// back through the lobby to the selection, where the record now shows
				host.Tap("btnMenu");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby && host.Shows("Recommended pack"), 30), host.Screen());
				host.Back();
				host.Tap("btnOk#2");
				host.Tap("btnReady");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.SelectMusic, 30), host.Screen());
				host.Settle();
				host.Tap("button#4");
				Assert.True(host.Shows(score) && host.Screen().Contains("[0 (on)]"), host.Screen());
				// its world ranking: the player's own row
				host.Tap("recordBase");
				var row = "(RankingItem): \"" + player.nickname + "\" \"" + score + "\"";
				Assert.True(host.RunUntil(() => host.Screen().Contains(row)), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
