/*
 * Drives AssetControl's table download against Harness.Server and checks what ends up installed in
 * the document folder. Load opens the control and steps frames until it reaches Done or Except.
 * Installed lists every file together with its last write time, so two listings differ whenever a
 * file is added, removed or rewritten. These tests do not derive from ControlTests; each sets up
 * the server state it needs.
 */
using System.IO;
using System.Linq;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	public class AssetTests
	{
		/// <summary>The asset check against the stand-in server, run until it is done or fails.</summary>
		static AssetControl.STATE Load()
		{
			AssetControl.Open(false);
			Harness.RunUntil(() => AssetControl.State == AssetControl.STATE.Done || AssetControl.State == AssetControl.STATE.Except);
			return AssetControl.State;
		}

		static string[] Installed()
		{
			var folder = AssetPathControl.PATH_FOLDER_DOCUMENT.ToString();
			// Each entry is the path, "@", then the write time in ticks, sorted so that two
			// listings compare element by element.
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f + "@" + File.GetLastWriteTimeUtc(f).Ticks).OrderBy(f => f).ToArray();
		}

		[Fact]
		public void StartOfGameInstallsEveryTableOnceAndControlsAnswerFromThem()
		{
			Harness.Server.ToString();
			TimeControl.Open(null);
			Harness.RunUntil(() => TimeControl.IsSynced);
			// Deleting the folder makes the first Load install every table from nothing.
			if (Directory.Exists(AssetPathControl.PATH_FOLDER_DOCUMENT.ToString()))
				Directory.Delete(AssetPathControl.PATH_FOLDER_DOCUMENT.ToString(), true);
			LocaleControl.LanguageCode = (short)Language.enUS;

			Assert.Equal(AssetControl.STATE.Done, Load());
			var installed = Installed();
			Assert.Contains(installed, f => f.StartsWith(AssetPathControl.PATH_FILE_ASSET_MUSIC + "@"));

			Assert.Equal(AssetControl.STATE.Done, Load());
			// A second Load on an installed folder writes nothing: every file and its write time
			// are unchanged.
			Assert.Equal(installed, Installed());

			Assert.Equal("First Song", MusicControl.GetData(1).MusicName);
			Assert.Equal("Star Road", MusicControl.GetData(2).MusicName);
			Assert.Equal("Stella", MusicControl.GetData(2).Group.Name);
			Assert.Equal("Mina", CardControl.Find(1).Artist.Name);
			Assert.Equal(5, ConfigControl.GetSafe(0, GameConfig.MAX_CARD_LEVEL));
			Assert.Equal(2, CardStoreControl.DisplayList.Count);
			Assert.Equal(new short[] { 1, 2 }, new[] { CardStoreControl.DisplayList[0].Code, CardStoreControl.DisplayList[1].Code });
		}

		[Fact]
		public void AssetCheckTheServerRefusesEndsInExcept()
		{
			Harness.Server.ToString();
			NetworkControl.Open();
			try
			{
				Harness.RunUntil(() => NetworkControl.IsDone);
				bool set = false;
				// Maintenance is switched on through the admin command, and the test waits until
				// that command answers.
				Manage.setMaintenanceState(handle => set = handle.isSucceed, true);
				Harness.RunUntil(() => set);

				Assert.Equal(AssetControl.STATE.Except, Load());
			}
			finally
			{
				// Maintenance is cleared directly on the world, so later tests are not refused
				// even when the assertion failed.
				Harness.Server.World.Maintenance = false;
				NetworkControl.Close();
			}
		}

		[Fact]
		public void TableTheServerFailsToServeEndsInExceptUntilServedAgain()
		{
			var server = Harness.Server;
			string cdn = server.CdnFolder;
			string broken = Path.Combine(Path.GetTempPath(), "cdn-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(broken);
			// Every table except MusicData.json is copied, so the server serves a folder that
			// lacks that one table.
			foreach (var file in Directory.GetFiles(cdn, "*.json").Where(f => Path.GetFileName(f) != "MusicData.json"))
				File.Copy(file, Path.Combine(broken, Path.GetFileName(file)));
			server.CdnFolder = broken;
			try
			{
				Assert.Equal(AssetControl.STATE.Except, Load());
				// With that table missing, the music control is never opened.
				Assert.False(MusicControl.IsOpened);
			}
			finally
			{
				server.CdnFolder = cdn;
				Directory.Delete(broken, true);
			}

			// Once the folder is restored, the same check completes and the music data is present.
			Assert.Equal(AssetControl.STATE.Done, Load());
			Assert.NotNull(MusicControl.GetData(1));
		}
	}
}
