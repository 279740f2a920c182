/*
 * Builds the on-device file layout for downloaded content and turns download URLs into local
 * target paths. Static folder builders are chained from a document root, a temp root and the
 * streaming-assets root, and fixed data-file and video paths are derived from them once, when the
 * type initializes. ToPath appends a file name, an optional suffix and an extension to one of
 * those shared folder builders, reads the full path, then trims the builder back so it can be
 * reused. The typed helpers only choose the extension, and ConvertImageURL inserts a suffix into
 * an image URL's file name. Open and Close only toggle the IsOpened flag.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using static Ext.Unity3D.Cdn.WWWFile;
using com.quaretra.project.app.view;

namespace com.quaretra.project.app.control
{
	public class AssetPathControl
	{
		#region Fields

		////////////////////////////////////////////////////////////////////////////////////////////////////
		private const string CLASSNAME = "AssetPathControl";
		/// <summary>
		/// This is only the starting capacity; a StringBuilder grows past 512 characters if a path
		/// needs it.
		/// </summary>
		private const int STRING_BUILDER_CAPACITY = 512;

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public static readonly StringBuilder PATH_FOLDER_DOCUMENT = new StringBuilder(UnityPath.DocumentPath + "/ss/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_TEMP = new StringBuilder(UnityPath.TempPath + "/ss/", STRING_BUILDER_CAPACITY);
		/// <summary>
		/// Built-in content sits under Unity's streaming-assets folder, outside the document root
		/// that the downloaded folders below share.
		/// </summary>
		public static readonly StringBuilder PATH_FOLDER_BUILTIN = new StringBuilder(string.Concat(Application.streamingAssetsPath, '/'), STRING_BUILDER_CAPACITY);

		/// <summary>
		/// Static fields initialize in textual order, so PATH_FOLDER_DOCUMENT already holds its
		/// text here; concatenating a StringBuilder calls ToString, so each derived folder copies
		/// the parent's text once and does not follow later edits to the parent builder.
		/// </summary>
		public static readonly StringBuilder PATH_FOLDER_DATA = new StringBuilder(PATH_FOLDER_DOCUMENT + "data/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE = new StringBuilder(PATH_FOLDER_DOCUMENT + "image/", STRING_BUILDER_CAPACITY);

		public static readonly StringBuilder PATH_FOLDER_VIDEO = new StringBuilder(PATH_FOLDER_DOCUMENT + "video/", STRING_BUILDER_CAPACITY);

		public static readonly StringBuilder PATH_FOLDER_IMAGE_ARTIST_NAME = new StringBuilder(PATH_FOLDER_IMAGE + "artistName/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_ARTIST_PROFILE = new StringBuilder(PATH_FOLDER_IMAGE + "artistProfile/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_ARTIST_EMPTY = new StringBuilder(PATH_FOLDER_IMAGE + "artistEmpty/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_CARD = new StringBuilder(PATH_FOLDER_IMAGE + "card/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_ICON = new StringBuilder(PATH_FOLDER_IMAGE + "icon/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_EMBLEM = new StringBuilder(PATH_FOLDER_IMAGE + "emblem/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_HIDDEN = new StringBuilder(PATH_FOLDER_IMAGE + "hidden/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_NEWS = new StringBuilder(PATH_FOLDER_IMAGE + "news/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_LEAGUE_TIP = new StringBuilder(PATH_FOLDER_IMAGE + "leagueTip/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_HELP = new StringBuilder(PATH_FOLDER_IMAGE + "help/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_HELP_FULL = new StringBuilder(PATH_FOLDER_IMAGE + "helpFull/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_UPDATE_NOTICE = new StringBuilder(PATH_FOLDER_IMAGE + "updateNotice/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE = new StringBuilder(PATH_FOLDER_IMAGE + "store/", STRING_BUILDER_CAPACITY);
		/// <summary>
		/// Store subfolders are chained from PATH_FOLDER_IMAGE_STORE instead of PATH_FOLDER_IMAGE,
		/// giving paths of the form document/ss/image/store/special/.
		/// </summary>
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_SPECIAL = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "special/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_RECOMMNEND = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "recommend/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_DIAMOND = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "diamond/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_RHYTHM_POINT = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "rhythmPoint/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_HEADPHONE = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "heaphone/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_CARD = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "card/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_STORE_CARD_INVEN_EXPAND = new StringBuilder(PATH_FOLDER_IMAGE_STORE + "cardInvenExpand/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_THEME_NAME = new StringBuilder(PATH_FOLDER_IMAGE + "themeName/", STRING_BUILDER_CAPACITY);
        public static readonly StringBuilder PATH_FOLDER_IMAGE_MESSAGE = new StringBuilder(PATH_FOLDER_IMAGE + "message/", STRING_BUILDER_CAPACITY);
        public static readonly StringBuilder PATH_FOLDER_IMAGE_ALBUM = new StringBuilder(PATH_FOLDER_IMAGE + "album/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_MUSIC = new StringBuilder(PATH_FOLDER_IMAGE + "music/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_CASH_PURCHASE_EVENT = new StringBuilder(PATH_FOLDER_IMAGE + "cashPurchaseEvent/", STRING_BUILDER_CAPACITY);

		/// <summary>
		/// These three share a themeType/ level under the image folder that has no builder of its
		/// own.
		/// </summary>
		public static readonly StringBuilder PATH_FOLDER_IMAGE_THEME_TYPE_GRADE = new StringBuilder(PATH_FOLDER_IMAGE + "themeType/grade/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_THEME_TYPE_BG = new StringBuilder(PATH_FOLDER_IMAGE + "themeType/bg/", STRING_BUILDER_CAPACITY);
		public static readonly StringBuilder PATH_FOLDER_IMAGE_THEME_TYPE_BG_ANIM = new StringBuilder(PATH_FOLDER_IMAGE + "themeType/bgAnim/", STRING_BUILDER_CAPACITY);


		/// <summary>
		/// The data-file paths are plain strings taken from PATH_FOLDER_DATA at initialization, so
		/// they are fixed for the run and are not meant for the folder parameter of ToPath.
		/// </summary>
		public static readonly String PATH_FILE_ASSET_MUSIC = PATH_FOLDER_DATA + "msd.bin";
		public static readonly String PATH_FILE_ASSET_CARD = PATH_FOLDER_DATA + "cdd.bin";
		public static readonly String PATH_FILE_ASSET_ARTIST = PATH_FOLDER_DATA + "atd.bin";
		public static readonly String PATH_FILE_ASSET_CARD_GRADE_BONUS = PATH_FOLDER_DATA + "cgd.bin";
		public static readonly String PATH_FILE_ASSET_GAME_CONFIG = PATH_FOLDER_DATA + "gcd.bin";
		public static readonly String PATH_FILE_ASSET_GROUP = PATH_FOLDER_DATA + "grd.bin";
		public static readonly String PATH_FILE_ASSET_COMBACKATTENDANCE = PATH_FOLDER_DATA + "cad.bin";
		public static readonly String PATH_FILE_ASSET_LANGUAGE = PATH_FOLDER_DATA + "lgd.bin";
		public static readonly String PATH_FILE_ASSET_LOCALE = PATH_FOLDER_DATA + "lcd.bin";
		public static readonly String PATH_FILE_ASSET_THEME = PATH_FOLDER_DATA + "tmd.bin";
		public static readonly String PATH_FILE_ASSET_THEME_TYPE = PATH_FOLDER_DATA + "ttd.bin";
		public static readonly String PATH_FILE_ASSET_CARD_SELL = PATH_FOLDER_DATA + "csd.bin";
		public static readonly String PATH_FILE_ASSET_CARD_INTENSIFY = PATH_FOLDER_DATA + "cid.bin";
		public static readonly String PATH_FILE_ASSET_CARD_BALANCE = PATH_FOLDER_DATA + "cbd.bin";
		public static readonly String PATH_FILE_ASSET_NEWS = PATH_FOLDER_DATA + "nsd.bin";
		public static readonly String PATH_FILE_ASSET_EXTRA_RESOURCE = PATH_FOLDER_DATA + "erd.bin";
		public static readonly String PATH_FILE_ASSET_INPUT_CHAR_RANGE = PATH_FOLDER_DATA + "icd.bin";
		public static readonly String PATH_FILE_ASSET_HIDDEN_GAME = PATH_FOLDER_DATA + "hgd.bin";
		public static readonly String PATH_FILE_ASSET_LEAGUE_WEEKLY_INFO = PATH_FOLDER_DATA + "lwi.bin";
		public static readonly String PATH_FILE_ASSET_LEAGUE_WEEKLY_REWARD = PATH_FOLDER_DATA + "lwr.bin";
		public static readonly String PATH_FILE_ASSET_NPC = PATH_FOLDER_DATA + "npd.bin";
		public static readonly String PATH_FILE_ASSET_ATTENDANCE = PATH_FOLDER_DATA + "add.bin";
		public static readonly String PATH_FILE_ASSET_ATTENDANCE_CONSECUTIVE = PATH_FOLDER_DATA + "acd.bin";
		public static readonly String PATH_FILE_ASSET_RECOMMEND_STORE = PATH_FOLDER_DATA + "rcs.bin";
		public static readonly String PATH_FILE_ASSET_CARD_STORE = PATH_FOLDER_DATA + "cds.bin";
		public static readonly String PATH_FILE_ASSET_CARD_INVEN_EXPAND_STORE = PATH_FOLDER_DATA + "ces.bin";
		public static readonly String PATH_FILE_ASSET_DIAMOND_STORE = PATH_FOLDER_DATA + "dis.bin";
		public static readonly String PATH_FILE_ASSET_SPECIAL_STORE = PATH_FOLDER_DATA + "sts.bin";
		public static readonly String PATH_FILE_ASSET_HEADPHONE_STORE = PATH_FOLDER_DATA + "hps.bin";
		public static readonly String PATH_FILE_ASSET_RHYTHMPOINT_STORE = PATH_FOLDER_DATA + "rps.bin";
		public static readonly String PATH_FILE_ASSET_INTENSIFY_TIME_DATA = PATH_FOLDER_DATA + "itd.bin";
		public static readonly String PATH_FILE_ASSET_CASH_PUREVENT_DATA = PATH_FOLDER_DATA + "ced.bin";
		public static readonly String PATH_FILE_ASSET_UPDATE_NOTICE_DATA = PATH_FOLDER_DATA + "und.bin";
		public static readonly String PATH_FILE_ASSET_WORD_FILTER_DATA = PATH_FOLDER_DATA + "wfd.bin";

		////////////////////////////////////////////////////////////////////////////////////////////////////
		// Video
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public static readonly string VIDEO_MAIN = PATH_FOLDER_VIDEO + "main.webm";
		public static readonly string VIDEO_EASY = PATH_FOLDER_VIDEO + "easy.webm";
		public static readonly string VIDEO_NORMAL = PATH_FOLDER_VIDEO + "normal.webm";
		public static readonly string VIDEO_HARD = PATH_FOLDER_VIDEO + "hard.webm";
		/// <summary>
		/// Unlike the other videos, this one resolves against the streaming-assets folder, not the
		/// document folder.
		/// </summary>
		public static readonly string VIDEO_BUILTIN = PATH_FOLDER_BUILTIN + "video/main_24.webm";

		/// <summary>
		/// PATH_FOLDER_IMAGE_SYNC is a string, not a StringBuilder, so it can be concatenated into
		/// fixed paths like the one below but cannot be passed to ToPath.
		/// </summary>
		public static readonly string PATH_FOLDER_IMAGE_SYNC = PATH_FOLDER_IMAGE + "sync/";
		public static readonly string PATH_FOLDER_AUTO_SYNC = PATH_FOLDER_IMAGE_SYNC + "auto_sync.i.bytes";
		#endregion

		#region Functions

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public static bool IsOpened { get; private set; }

		///////////////////////////////////////////////////////////////////////////////////////////////////////////////
		public static void Open()
		{
			// Calling Close first makes a repeated Open behave the same as a first Open.
			Close();
			IsOpened = true;
		}

		public static void Close()
		{
			// Close only clears the flag; it releases nothing else, and calling it while closed
			// does nothing.
			if (true == IsOpened)
			{
				IsOpened = false;
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public static DownloadPath ToPath(string url, StringBuilder folder, string filename, string suffix, string ext)
		{
			// url 이 null 일때 exception 처리
			if (true == string.IsNullOrEmpty(url)) { url = string.Format("http://unknown-service-provider.empty-url-exception.com/unknwon/data{0}", ext); }

			// With a null or empty filename there is no local target, so the method skips path
			// building and falls through to the URL-only DownloadPath below.
			if (false == string.IsNullOrEmpty(filename))
			{
				// The shared static builder is about to be extended in place, so its original
				// length is saved to restore it afterwards.
				var folderLength = folder.Length;

				// Example: folder ".../image/card/", filename "c01", suffix "_s", ext ".i.bytes"
				// gives ".../image/card/c01_s.i.bytes"; the suffix is appended as given, with no
				// separator added.
				folder.Append(filename);

				if (false == string.IsNullOrEmpty(suffix)) { folder.Append(suffix); }
				folder.Append(ext);

				var full = folder.ToString();

				// Truncating back to the saved length undoes the appends, so the next caller using
				// the same builder starts again from the bare folder path.
				folder.Length = folderLength;

				// The query text taken from the URL travels with the path in the result, alongside
				// the URL and the full local file name.
				var query = UriQuery.ExtractQueryText(url);

				return new DownloadPath(url, full, query, true);
			}

			// On this path neither the folder builder nor the suffix and ext arguments are used;
			// only the url, possibly replaced above, reaches the result.
			return new DownloadPath(url);
		}

		/// <summary>
		/// The typed helpers differ only in the extension they pass to ToPath: ".i.bytes" for
		/// images, ".w.bytes" for video, ".a.bytes" for sound, ".b.bytes" for binary and ".seq" for
		/// sequences.
		/// </summary>
		public static DownloadPath ToImagePath(string url, StringBuilder folder, string filename, string suffix = null)
		{
			return ToPath(url, folder, filename, suffix, ".i.bytes");
		}

		public static DownloadPath ToVideoPath(string url, StringBuilder folder, string filename, string suffix = null)
		{
			return ToPath(url, folder, filename, suffix, ".w.bytes");
		}

		public static DownloadPath ToSoundPath(string url, StringBuilder folder, string filename, string suffix = null)
		{
			return ToPath(url, folder, filename, suffix, ".a.bytes");
		}

		public static DownloadPath ToBinaryPath(string url, StringBuilder folder, string filename, string suffix = null)
		{
			return ToPath(url, folder, filename, suffix, ".b.bytes");
		}

		public static DownloadPath ToSeqPath(string url, StringBuilder folder, string filename, string suffix = null)
		{
			return ToPath(url, folder, filename, suffix, ".seq");
		}

		public static string ConvertImageURL(string imageURL, string suffix)
		{
			var extensions = new[] { ".png", ".jpg", ".jpeg" };
			var extension = Path.GetExtension(imageURL);

			// StartsWith is used so an extension followed by extra text, such as ".png?v=2" taken
			// from a URL with a query, still passes; an unknown extension is only logged, and the
			// URL is still rebuilt and returned.
			if (extensions.Select(v => extension.StartsWith(v)).Aggregate((x, y) => x || y) == false)
			{
				Debug.LogError(string.Format("ImgaeURL extension is not contain {0} ( {1} )", string.Join("/", extensions), imageURL));
			}

			var builder = new StringBuilder();
			// Path.GetDirectoryName treats the URL as a file path, so the directory part may come
			// back with backslashes and with the scheme's double slash cut down to one; the
			// Replace calls below undo both.
			builder.Append(Path.GetDirectoryName(imageURL));
			builder.Append("/").Append(Path.GetFileNameWithoutExtension(imageURL));
			builder.Append("_").Append(suffix);
			builder.Append(extension);
			// All backslashes become forward slashes before the scheme check, so "http:\\" or
			// "http:\" forms become "http:/" and can be repaired below.
			builder.Replace("\\", "/");
			
			if (false == builder.ToString().Contains("http://")) { builder.Replace("http:/", "http://"); }
			if (false == builder.ToString().Contains("https://")) { builder.Replace("https:/", "https://"); }

			return builder.ToString();
		}
		#endregion
	}
}
