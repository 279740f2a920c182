using System.IO;
using System.Linq;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.scene;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		/// <summary>
		/// The game from its first scene, as a new player taps it: Entry, then Title (language, the two pages of terms,
		/// the data download, tap to start, a nickname that another player has, refused, then a free one) and the Lobby; started again, a new device asks for the language, this one logs in by itself.
		/// </summary>
		[Fact]
		public void NewPlayerGoesFromEntryThroughTitleToLobby()
		{
			// a device the game has not run on yet
			UnityEngine.PlayerPrefs.DeleteAll();
			var taken = Harness.Server.World.AddDummy(1).nickname;
			var host = new UnityPlayer.Host();
			string data = UnityEngine.Application.persistentDataPath;
			System.Func<string[]> tables = () => Directory.GetFiles(AssetPathControl.PATH_FOLDER_DOCUMENT.ToString(), "*", SearchOption.AllDirectories).Select(f => f + "@" + File.GetLastWriteTimeUtc(f).Ticks).ToArray();
			try
			{
				host.Start();
				NewPlayer.ToTitle(host);
				// the loading panel hidden with its labels
				var title = host.Find<TitleView>();
				Assert.All(new[] { title.DownloadWaitText, title.DownloadText, title.UpdatingText, title.LoadingText }, label => Assert.False(label.gameObject.activeInHierarchy, label.text));

				// tap to start: the welcome notice, the nickname and its confirmation
				host.Tap("mainBase");
				host.Tap("btnOk");
				host.Type(taken);
				host.Tap("btnOk");
				host.Tap("btnOk#2");
				Assert.True(host.RunUntil(() => host.Shows("is taken by another player")), host.Screen());
				host.Tap("btnOk#2");

				var nickname = Harness.NewNickname();
				host.Type(nickname);
				host.Tap("btnOk");
				host.Tap("btnOk#2");
				Assert.True(host.RunUntil(() => SceneControl.SceneId == SceneControl.SCENE_TYPE.Lobby, 30), host.Screen());

				// each group's emblem installed from the CDN
				Assert.True(GroupControl.IsDone);
				Assert.Equal(GroupControl.Map.Count, EmblemInfo.OrderList.Count);
				Assert.All(EmblemInfo.OrderList, emblem => Assert.True(File.Exists(emblem.imagePath), emblem.imagePath));
				host.Quit();

				// started on another device (data folder) the game asks for the language; started again on this one,
				// it logs the player in by itself, its tables kept, and the tutorial goes on
				var installed = tables();
				UnityEngine.Application.persistentDataPath = Path.Combine(data, "other");
				host = new UnityPlayer.Host();
				host.Start();
				Assert.True(host.RunUntil(() => host.Shows("languageButtons"), 30), host.Screen());
				host.Quit();
				UnityEngine.Application.persistentDataPath = data;
				host = new UnityPlayer.Host();
				host.Start();
				Assert.True(host.RunUntil(() => host.Screen().StartsWith("== scene Lobby ==") && host.Shows("Profile picture"), 30), host.Screen());
				Assert.Equal(nickname, UserControl.Nickname);
				Assert.Equal(installed, tables());
			}
			finally
			{
				host.Quit();
				UnityEngine.Application.persistentDataPath = data;
			}
		}
	}
}
