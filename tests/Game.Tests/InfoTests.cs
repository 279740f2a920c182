using Xunit;

namespace Game.Tests
{
	public class InfoTests
	{
		/// <summary>
		/// The top bar's info screen: its edit popup changes the profile picture, and its option the language, each kept
		/// by the server.
		/// </summary>
		[Fact]
		public void InfoChangesProfilePictureAndLanguage()
		{
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				NewPlayer.PassLobbyPopups(host);

				host.Tap("btnInfo");
				host.Tap("btnEdit");
				host.Tap("btnProfile");
				var before = player.profileImage;
				host.Tap("2");
				host.Tap("btnOk");
				Assert.NotEqual(before, player.profileImage);

				host.Back();
				host.Tap("btnLanguage");
				Assert.True(host.Shows("languageButtons"), host.Screen());
				var language = player.language;
				host.Tap("languageButtons");
				host.Tap("btnOk");
				Assert.NotEqual(language, player.language);
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
