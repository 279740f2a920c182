// Stand-in for the game's CDN: serves the data tables in the folder cdn/ (one JSON array of rows per table, the
// asset manifest lists them with a version taken from their content and the master version) and the art, sound and
// charts they name.
// The files name the CDN as "{cdn}", which is replaced by this server's address when served. Art, sounds and
// charts that the folder lacks are served as blank placeholders: a 1x1 transparent PNG, or an empty file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public sealed partial class Server
	{
		static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

		/// <summary>The folder the CDN serves; the data tables are its *.json files.</summary>
		public string CdnFolder = World.DataFolder;

		public string CdnUrl { get { return "http://127.0.0.1:" + Port + "/cdn/"; } }

		/// <summary>
		/// The manifest: each table's name, the URL of its file and its version (0 when the CDN lacks the file), which
		/// changes with the file and with the master version, so that a new master version is fetched again.
		/// </summary>
		public Dictionary<string, object> AssetManifest()
		{
			var manifest = new Dictionary<string, object>();
			foreach (var name in AssetNames)
			{
				var file = Path.Combine(CdnFolder, name + ".json");
				int version = File.Exists(file) ? BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(World.MasterVersion + "\n" + File.ReadAllText(file))), 0) & int.MaxValue : 0;
				manifest[name] = new { file = CdnUrl + name + ".json", version };
			}
			return manifest;
		}

		/// <summary>The tables the CDN ships with.</summary>
		public static readonly string[] AssetNames = Array.ConvertAll(Directory.GetFiles(World.DataFolder, "*.json"), Path.GetFileNameWithoutExtension);

		/// <summary>A data file as the CDN serves it, with its own address in place of "{cdn}".</summary>
		public string CdnText(string file)
		{
			return File.ReadAllText(file).Replace("{cdn}", CdnUrl.TrimEnd('/'));
		}

		void ServeCdn(HttpListenerContext context, string name)
		{
			var file = Path.Combine(CdnFolder, name.Replace('/', Path.DirectorySeparatorChar));
			string ext = Path.GetExtension(name).ToLowerInvariant();
			if (!File.Exists(file) && ext == ".json")
				Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			else if (ext == ".json")
				Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(CdnText(file)));
			else if (File.Exists(file))
				Reply(context, 200, "application/octet-stream", File.ReadAllBytes(file));
			else
				Reply(context, 200, "application/octet-stream", ext == ".png" || ext == ".jpg" ? BlankPng : new byte[0]);
		}
	}
}
