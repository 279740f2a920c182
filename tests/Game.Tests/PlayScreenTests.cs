using com.quaretra.project.app;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.scene;
using Ext.Unity3D.Cdn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PlayScreenTests
	{
		/// <summary>A new player through the day's attendance and the special offer to the music selection, the music's cell tapped.</summary>
		static UnityPlayer.Host ToSelection(string cell, out GameServer.Player player)
		{
			Harness.WaitOutDayEnd();
			var host = NewPlayer.ToLobby(out player);
			NewPlayer.PassLobbyPopups(host, true);
			host.Tap("btnReady");
			Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.SelectMusic, 30), host.Screen());
			host.Settle();
			host.Tap(cell);
			return host;
		}

		/// <summary>
		/// On the selection the picked music's preview plays, its ranking opens from the record with another player's
		/// score, and Start downloads its sound and charts before the play.
		/// </summary>
		[Fact]
		public void SelectionPreviewsRanksAndDownloadsTheMusic()
		{
			var other = Harness.Server.World.AddDummy(0);
			var host = ToSelection("button#3", out var player);
			try
			{
				var music = GameControl.SelectedMusic;
				Assert.Equal(0, music.Code);
				int preview = BgmPlayer.FindIndex(WWWFile.DownloadPath.GetFileInstalledUri(music.SoundPreviewDownloadPath));
				Assert.True(preview >= 0 && MiniAudioCS.GetState(BgmPlayer.GetAt(preview).Handle) == 101 /* playing */, "no preview playing");

				host.Tap("recordBase");
				Assert.True(host.RunUntil(() => host.Shows("World ranking")), host.Screen());
				Assert.True(host.Shows(other.nickname) && host.Shows(other.Records[0].highscore.ToString("N0")), host.Screen());
				host.Tap("btnOk");

				Assert.False(music.IsInstalledAll);
				host.Tap("btnStart");
				Assert.True(host.RunUntil(() => host.Find<IngameView>() != null, 30), host.Screen());
				Assert.True(music.IsInstalledAll);
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// A player who has spent every headphone (each play started and left from its pause popup) starts a music: the
		/// shortage popup, whose OK opens the headphone store. An hour away then refills only up to the rechargeable most.
		/// </summary>
		[Fact]
		public void StartWithNoHeadphonesLeftGetsTheShortagePopup()
		{
			var host = ToSelection("button#3", out var player);
			try
			{
				while (UserControl.Headphone > 0)
				{
					host.Tap("btnStart");
					Assert.True(host.RunUntil(() => host.Find<IngameView>() != null && host.Find<IngameView>().State == IngameView.STATE.Running, 30), host.Screen());
					host.Pause();
					host.Resume();
					host.Tap("leave");
					Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby && host.Shows("Recommended pack"), 30), host.Screen());
					host.Back();
					host.Tap("btnOk#2");
					host.Tap("btnReady");
					Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.SelectMusic, 30), host.Screen());
					host.Settle();
					host.Tap("button#3");
				}
				Assert.Equal(0, player.headphone + player.freeHeadphone);
				host.Tap("btnStart");
				Assert.True(host.RunUntil(() => host.Shows("You have no headphones left")), host.Screen());
				host.Tap("btnOk");
				Assert.NotNull(host.Find<StorePopup>());
				Assert.Equal(SceneControl.SCENE_TYPE.SelectMusic, SceneControl.SceneId);

				// an hour away: the refill stops at the rechargeable most, on the client and on the server
				UserControl.LastHeadphoneChargeMs -= 12 * UserControl.HeadphoneChargeTermMs;
				lock (Harness.Server.World) player.lastHeadphoneCharge -= 12 * UserControl.HeadphoneChargeTermMs;
				host.Step();
				Assert.Equal(UserControl.MaxRechagableHeadphone, UserControl.Headphone);
				lock (Harness.Server.World) Harness.Server.World.RechargeHeadphones(player);
				Assert.Equal(UserControl.MaxRechagableHeadphone, player.headphone + player.freeHeadphone);
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// A play by touches on the last lane: paused and resumed, a note touched in time at its lane's centre is judged super
		/// perfect, the next of the lane let pass is missed; when the gauge runs out the continue popup asks, and giving up
		/// ends in the game-over popup, whose lobby button leaves the play.
		/// </summary>
		[Fact]
		public void PlayByTouchesJudgesAHitAndAMiss()
		{
			var host = ToSelection("button#2", out var player);
			try
			{
				Assert.Equal(2, GameControl.SelectedMusicCode);
				int headphones = UserControl.Headphone;
				host.Tap("btnStart");
				Assert.True(host.RunUntil(() => host.Find<IngameView>() != null, 30), host.Screen());
				var play = host.Find<IngameView>();
				Assert.True(host.RunUntil(() => play.State == IngameView.STATE.Running && play.Sequencer.Sec > 1f, 30), host.Screen());

				// the app to the background and back: the play waits paused under its pause popup until Continue
				host.Pause();
				host.Resume();
				int tick = play.Sequencer.Tick;
				host.Wait(1);
				Assert.True(play.IsPaused && host.Shows("continue") && play.Sequencer.Tick == tick, host.Screen());
				host.Tap("continue");
				Assert.True(host.RunUntil(() => !play.IsPaused && play.Sequencer.Tick > tick, 5), host.Screen());

				// the last lane (channel 12): a finger where its note meets the judgement arc, in screen pixels (at the
				// reference resolution an NGUI unit, from the screen's centre), is on that lane's collider, at its centre
				IngameView.Note hit = null, miss = null;
				for (int i = 0; i < play.Notes.Count; i++)
				{
					var note = play.Notes[i];
					if (note.ChannelId != IngameView.TRACK_MAX_NUM - 1) continue;
					if (hit == null) hit = note;
					else if (miss == null) miss = note;
				}
				Assert.True(host.RunUntil(() => play.Sequencer.Sec >= hit.SecCali - 0.03f, 10), host.Screen());
				var sphere = play.Renderer.NoteSphere;
				var at = sphere.Center + (hit.PosCali2d - sphere.Center) / hit.PosCaliAccel01 + new Vector2(Screen.width / 2, Screen.height / 2);
				Input.SetTouches(new Touch { fingerId = 1, position = at, phase = TouchPhase.Began });
				host.Step();
				Input.SetTouches(new Touch { fingerId = 1, position = at, phase = TouchPhase.Ended });
				host.Step();
				Assert.True(hit.Judge == IngameView.JUDGEMENT.SuperPerfect && host.Shows(hit.Judge.ToString()), host.Screen());
				Assert.True(host.RunUntil(() => miss.Judge != IngameView.JUDGEMENT.None, 10), host.Screen());
				Assert.Equal(IngameView.JUDGEMENT.Miss, miss.Judge);

				Assert.True(host.RunUntil(() => host.Shows("Watch an ad to continue?"), 30), host.Screen());
				host.Tap("giveUp");
				Assert.True(host.Shows("retry") && host.Shows("lobby") && !host.Shows("giveUp") && !host.Shows("Watch an ad to continue?"), host.Screen());
				host.Tap("lobby");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby, 30), host.Screen());
				// the stage cost a headphone and, failed, left no record
				Assert.Equal(headphones - 1, player.headphone + player.freeHeadphone);
				Assert.False(player.Records.ContainsKey(2));
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
