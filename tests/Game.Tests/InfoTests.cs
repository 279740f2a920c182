using Xunit;

namespace Game.Tests
{
	public class InfoTests
	{
		/// <summary>
		/// The top bar's info screen: its music timing's two choices are on one at a time; its edit popup changes the
		/// profile picture, and its option the language, each kept by the server.
		/// </summary>
		[Fact]
		public void InfoChangesProfilePictureAndLanguage()
		{
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				NewPlayer.PassLobbyPopups(host);

				host.Tap("btnInfo");
				host.Tap("toggles#2");
				Assert.Contains("[toggles (off)] [toggles#2 (on)]", host.Screen());
				host.Tap("btnEdit");
				host.Tap("btnProfile");
				host.Tap("2");
				host.Tap("2");
				// one picture on at a time: the tutorial's goes off, the chosen one stays on when tapped again
				Assert.True(host.Screen().Contains("[0 (off)]") && host.Screen().Contains("[2 (on)]"), host.Screen());
				host.Tap("btnOk");
				// the third profile picture: artist 3
				Assert.Equal((short?)3, player.profileImage);

				host.Back();
				host.Tap("btnLanguage");
				Assert.True(host.Shows("languageButtons"), host.Screen());
				host.Tap("languageButtons");
				host.Tap("btnOk");
				// the first language, Japanese (Language.jaJP)
				Assert.Equal(0, player.language);
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
