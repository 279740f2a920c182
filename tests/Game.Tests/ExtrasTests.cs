using com.quaretra.project.app.control;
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
				host.Back();
				host.Back();
				host.Tap("btnOk#2");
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

		/// <summary>The help's pages on screen that show a picture.</summary>
		static int Pages()
		{
			return UnityEngine.Object.FindObjectsOfType(typeof(HelpPageCellView)).Cast<HelpPageCellView>().Count(c => c.name != "cellViewPrefab" && c.Image.texture != null);
		}
	}
}
