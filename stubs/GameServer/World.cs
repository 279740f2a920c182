// Stand-in for the game's server: the in-memory state of every account and player.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GameServer
{
	/// <summary>A sign-in: the provider's user id and the secret that proves it.</summary>
	public sealed class Authentication
	{
		public long objectID;
		public int provider;
		public string userID;
		public string localPassword;
		public long userObjectID;
	}

	/// <summary>A player as the client's Player model reads it.</summary>
	public sealed partial class Player
	{
		public long objectID;
		public string nickname;
		public short? profileImage;
		public short LeaderCardId;
		public int LeaderCardGrade = -1;
		public short LeaderCardLevel;
		public int device;
		public int language;
		public int tutorialStep;
		public int cardInvenExpandCount;
		public int maxCardInvenCount;
		public int diamond;
		public int freeDiamond;
		public int rhythmPoint;
		public int freeRhythmPoint;
		public int headphone;
		public int freeHeadphone;
		public int nicknameChanger;
		public long lastHeadphoneCharge;
		public long lastLogin;

		[Newtonsoft.Json.JsonIgnore]
		public string AccessToken;

		/// <summary>The public part, as the client's User model reads it.</summary>
		public object User()
		{
			return new { objectID, nickname, profileImage, LeaderCardId, LeaderCardGrade, LeaderCardLevel };
		}
	}

	public sealed partial class World
	{
		// Codes the client's LoginControl tells apart.
		public const int AuthNotFound = -3001, AuthFailed = -3002, AuthTaken = -3006, NicknameDuplicated = -5000, BadNickname = -5001,
			UserNotFound = -5002, AlreadyCreated = -5007;

		public readonly Dictionary<string, Authentication> Auths = new Dictionary<string, Authentication>();
		public readonly Dictionary<long, Player> Players = new Dictionary<long, Player>();
		long nextID = 1000;

		public long NewID() { return ++nextID; }

		public static string NewSecret()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
		}

		public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		public Player FindPlayer(long objectID)
		{
			Player player;
			return Players.TryGetValue(objectID, out player) ? player : null;
		}

		public Player FindPlayer(string nickname)
		{
			foreach (var player in Players.Values)
				if (player.nickname == nickname) return player;
			return null;
		}

		/// <summary>Checks a sign-in: the user id must be known and the secret must match.</summary>
		public Authentication CheckAuth(int provider, string userID, string secret)
		{
			Authentication auth;
			if (userID == null || !Auths.TryGetValue(userID, out auth) || auth.provider != provider)
				throw new ApiException(AuthNotFound, "unknown account");
			if (auth.localPassword != secret) throw new ApiException(AuthFailed, "wrong secret");
			return auth;
		}

		/// <summary>A nickname must have the config table's least to most characters, not be blank, and not be taken by another player.</summary>
		public void CheckNickname(string nickname, Player self)
		{
			if (string.IsNullOrWhiteSpace(nickname) || nickname.Length < Config(NicknameMinimumLength) || nickname.Length > Config(NicknameMaximumLength)
				|| nickname.Trim() != nickname)
				throw new ApiException(BadNickname, "bad nickname");
			var other = FindPlayer(nickname);
			if (other != null && other != self) throw new ApiException(NicknameDuplicated, "nickname taken");
		}
	}
}
