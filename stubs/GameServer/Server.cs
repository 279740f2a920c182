// Stand-in for the game's server: answers the client's API calls over HTTP on 127.0.0.1, in the client's wire
// protocol (form field "param" holding the AES-encrypted request; a JSON envelope whose "Param" holds the
// encrypted {Code, Result}). Players live in memory. The admin calls (KPI, Manage) send no player; while the server is
// in maintenance, every other call is answered with the client's maintenance code, unless its address is let through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>An API failure: the client receives Code with no result.</summary>
	public sealed class ApiException : Exception
	{
		public const int UnknownApi = -1, BadParameter = -2;

		public readonly int Code;

		public ApiException(int code, string message) : base(message) { Code = code; }
	}

	/// <summary>One API call: its parameters, and the invoke notices to send back with the answer.</summary>
	public sealed class Call
	{
		public readonly World World;
		public readonly JObject Data;
		public readonly List<object> Invokes = new List<object>();

		public Call(World world, JObject data) { World = world; Data = data ?? new JObject(); }

		public T Get<T>(string key)
		{
			var token = Data[key];
			if (token == null || token.Type == JTokenType.Null) throw new ApiException(ApiException.BadParameter, "missing " + key);
			try { return token.ToObject<T>(); }
			catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidCastException || e is OverflowException)
			{
				throw new ApiException(ApiException.BadParameter, "bad " + key);
			}
		}

		/// <summary>A JSON array sent as one string (e.g. "[5,9]").</summary>
		public T[] Array<T>(string key)
		{
			try { return JsonConvert.DeserializeObject<T[]>(Get<string>(key)) ?? new T[0]; }
			catch (JsonException) { throw new ApiException(ApiException.BadParameter, "bad " + key); }
		}

		/// <summary>The calling player, checked against UserObjectID and AccessToken.</summary>
		public Player Player
		{
			get
			{
				var player = World.FindPlayer(Get<long>("UserObjectID"));
				if (player == null) throw new ApiException(World.UserNotFound, "no such user");
				if (player.AccessToken != Get<string>("AccessToken")) throw new ApiException(World.AuthFailed, "bad access token");
				return player;
			}
		}

		public void Invoke(string method, params object[] args)
		{
			Invokes.Add(new { method, @params = args });
		}
	}

	public sealed partial class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, Func<Call, object>> apis = new Dictionary<string, Func<Call, object>>();
		readonly HashSet<string> admin = new HashSet<string>();
		readonly byte[] key;

		public readonly World World = new World();
		public readonly int Port;

		public Server(int port)
		{
			Port = port;
			// The settings shared with the client's SystemBridgeCS stand-in hold the AES key under 3549345.
			var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SystemBridge.json")));
			key = new byte[16];
			var text = Encoding.UTF8.GetBytes((string)settings["3549345"]);
			Array.Copy(text, key, Math.Min(text.Length, key.Length));

			Account.Register(this);
			Platform.Register(this);
			Attendance.Register(this);
			PostBox.Register(this);
			CardBook.Register(this);
			Tutorial.Register(this);
			Game.Register(this);
			Ranking.Register(this);
			League.Register(this);
			Home.Register(this);
			Store.Register(this);
			CardInventory.Register(this);
			KPI.Register(this);
			Manage.Register(this);

			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public string Endpoint { get { return "http://127.0.0.1:" + Port + "/api"; } }

		public void Add(string name, Func<Call, object> api) { apis[name] = api; }

		/// <summary>An admin call: answered in maintenance too.</summary>
		public void AddAdmin(string name, Func<Call, object> api) { Add(name, api); admin.Add(name); }

		void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (path.StartsWith("/api/"))
					Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Answer(path.Substring(5), ReadForm(context.Request), context.Request.RemoteEndPoint.Address.ToString())));
				else if (path.StartsWith("/cdn/"))
					ServeCdn(context, path.Substring(5));
				else
					Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				try { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes("error")); } catch (Exception) { }
			}
		}

		static void Reply(HttpListenerContext context, int status, string type, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
			var form = new Dictionary<string, string>();
			foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		/// <summary>
		/// Runs one API call and returns the response envelope: Code 0 with the result (an empty object for none),
		/// or the failure's code with no result. The result is written out under the lock, as it may hold live state.
		/// In maintenance, a call that is no admin call and comes from an address not let through is refused.
		/// </summary>
		string Answer(string name, Dictionary<string, string> form, string address)
		{
			string inner;
			Call call = null;
			try
			{
				string param;
				if (!form.TryGetValue("param", out param)) throw new ApiException(ApiException.BadParameter, "no param");
				JObject request;
				try { request = JObject.Parse(Cipher(Convert.FromBase64String(param), false)); }
				catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException)
				{
					throw new ApiException(ApiException.BadParameter, "unreadable param");
				}
				call = new Call(World, request["Data"] as JObject);
				Func<Call, object> api;
				if (!apis.TryGetValue(name, out api)) throw new ApiException(ApiException.UnknownApi, "unknown api " + name);
				lock (World)
				{
					if (World.Maintenance && !admin.Contains(name) && !World.MaintenanceAddresses.Contains(address))
						throw new ApiException(World.InMaintenance, "in maintenance");
					inner = JsonConvert.SerializeObject(new { Code = 0, Result = api(call) ?? new object() });
				}
			}
			catch (ApiException e)
			{
				inner = JsonConvert.SerializeObject(new { Code = e.Code, Result = (object)null });
			}
			var envelope = new JObject { ["Param"] = Encrypt(inner) };
			if (call != null && call.Invokes.Count > 0) envelope["invoke"] = JArray.FromObject(call.Invokes);
			return envelope.ToString(Formatting.None);
		}

		string Encrypt(string text) { return Cipher(Encoding.UTF8.GetBytes(text), true); }

		/// <summary>AES-128-CBC, PKCS7, zero IV: the cipher the client's VELRANEX context uses.</summary>
		string Cipher(byte[] data, bool encrypt)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = key;
				aes.IV = new byte[16];
				if (encrypt) return Convert.ToBase64String(aes.EncryptCbc(data, aes.IV));
				return Encoding.UTF8.GetString(aes.DecryptCbc(data, aes.IV));
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
