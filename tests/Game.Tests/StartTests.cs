using System.IO;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		/// <summary>
		/// The game from its first scene, as a new player taps it: Entry, then Title (language, the two pages of terms,
		/// the data download, tap to start, a nickname that another player has, refused, then a free one) and the Lobby.
		/// </summary>
		[Fact]
		public void NewPlayerGoesFromEntryThroughTitleToLobby()
		{
			// a device the game has not run on yet
			UnityEngine.PlayerPrefs.DeleteAll();
			var taken = Harness.Server.World.AddDummy(1).nickname;
			var host = new UnityPlayer.Host();
			try
			{
				host.Start();
				NewPlayer.ToTitle(host);

				// tap to start: the welcome notice, the nickname and its confirmation
				host.Tap("mainBase");
				host.Tap("btnOk");
				host.Type(taken);
				host.Tap("btnOk");
				host.Tap("btnOk#2");
				Assert.True(host.RunUntil(() => host.Shows("is taken by another player")), host.Screen());
				host.Tap("btnOk#2");

				host.Type(Harness.NewNickname());
				host.Tap("btnOk");
				host.Tap("btnOk#2");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby, 30), host.Screen());

				// each group's emblem installed from the CDN
				Assert.True(GroupControl.IsDone);
				Assert.Equal(GroupControl.Map.Count, EmblemInfo.OrderList.Count);
				Assert.All(EmblemInfo.OrderList, emblem => Assert.True(File.Exists(emblem.imagePath), emblem.imagePath));
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
