using com.quaretra.project.app;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using Xunit;

namespace Game.Tests
{
	public class LifecycleTests
	{
		/// <summary>
		/// In the Lobby: the app suspended and resumed keeps the Lobby; the back key opens the exit popup, and its OK
		/// quits the game, SystemControl closed.
		/// </summary>
		[Fact]
		public void LobbySuspendsResumesAndQuitsByTheBackKey()
		{
			var host = NewPlayer.ToLobby(out _);
			try
			{
				int generation = Restart.Generation;
				host.Pause();
				Assert.True(SystemControl.IsPaused);
				host.Resume();
				Assert.False(SystemControl.IsPaused);
				Assert.StartsWith("== scene Lobby ==", host.Screen());
				Assert.Equal(generation, Restart.Generation);

				// the back key closes the popups over the Lobby (the attendance, the special offer after its warning),
				// then opens the exit popup
				host.Back();
				host.Back();
				host.Tap("btnOk#2");
				host.Back();
				Assert.True(host.Shows("Quit the game?"), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.HasQuit);
				Assert.False(SystemControl.IsOpened);
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>A resume after more than the restart delay restarts the game through Restart: the title again.</summary>
		[Fact]
		public void ResumeAfterTheRestartDelayRestartsToTheTitle()
		{
			UnityEngine.PlayerPrefs.DeleteAll();
			_ = Harness.Server;
			var host = new UnityPlayer.Host();
			float delay = SystemControl.RestartDelay;
			try
			{
				host.Start();
				Assert.True(host.RunUntil(() => host.Shows("languageButtons"), 30), host.Screen());
				host.Settle();
				int generation = Restart.Generation;
				SystemControl.RestartDelay = 1f;
				host.Pause();
				host.Wait(1.5f);
				host.Resume();
				Assert.True(host.RunUntil(() => Restart.Generation == generation + 1 && host.Shows("languageButtons"), 30), host.Screen());
				Assert.True(SystemControl.IsOpened);
				Assert.Equal(SceneControl.SCENE_TYPE.Title, SceneControl.SceneId);
			}
			finally
			{
				SystemControl.RestartDelay = delay;
				host.Quit();
			}
		}

		/// <summary>
		/// Calls refused by the server (its maintenance state set directly on the stand-in): the special offer's check leaves
		/// the Lobby shown without the offer; a nickname change reaches ApiExceptControl's popup, whose OK restarts the game
		/// through the title to the Lobby, its top bar filled.
		/// </summary>
		[Fact]
		public void RefusedCallShowsTheExceptionPopupAndRestarts()
		{
			var world = Harness.Server.World;
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				Assert.True(host.RunUntil(() => host.Shows("Daily attendance"), 30), host.Screen());
				world.Maintenance = true;
				host.Back();
				Assert.True(host.RunUntil(() => host.Shows("btnReady")), host.Screen());
				Assert.False(host.Shows("Recommended pack"), host.Screen());
				world.Maintenance = false;
				host.Tap("btnInfo");
				host.Tap("btnEdit");
				host.Tap("btnNickname");
				host.Type(Harness.NewNickname());
				world.Maintenance = true;
				host.Tap("btnOk");
				Assert.True(host.Shows("An error occurred. The game will restart"), host.Screen());
				world.Maintenance = false;

				int generation = Restart.Generation;
				host.Tap("btnOk#2");
				Assert.True(host.RunUntil(() => Restart.Generation == generation + 1 && SceneControl.SceneId == SceneControl.SCENE_TYPE.Title, 30), host.Screen());
				host.Settle();
				Assert.True(SystemControl.IsOpened);
				Assert.True(host.RunUntil(() => host.Shows("Recommended pack"), 30), host.Screen());
				host.Settle();
				host.Back();
				host.Tap("btnOk#2");
				Assert.Contains($"TopView: \"{player.nickname}\" \"Class A\" \"{UserControl.Diamond}\" \"{UserControl.RhythmPoint}\"", host.Screen());
			}
			finally
			{
				world.Maintenance = false;
				host.Quit();
			}
		}
	}
}
