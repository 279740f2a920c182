// Stand-in for the game's server: the Game calls of play (stage start and complete, records, the day's challenge,
// the advert bonus after a stage) and the headphones a stage costs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameServer
{
	/// <summary>A player's best on one music, as the client's Record reads it (grades: -1 none, else ScoreGrade).</summary>
	public sealed class Record
	{
		public short musicID;
		public int highscore;
		public int EasyScoreGrade = -1;
		public int NormalScoreGrade = -1;
		public int HardScoreGrade = -1;
		public long updatedAt;
		public bool isForceUnlock;
	}

	/// <summary>A challenge as the client's Challenge reads it; musicID 0 is none.</summary>
	public sealed class Challenge
	{
		public short musicID;
		public short missionType;
		public int achieveReference;
		public int rewardItem;
		public short quantity;
	}

	/// <summary>A started stage: StageComplete ends it, and its clear reward is the base of the advert bonus.</summary>
	public sealed class Session
	{
		public long id;
		public short music;
		public int difficult;
		public int reward;
		public bool completed;
		public bool adTaken;
	}

	public sealed partial class Player
	{
		[JsonIgnore]
		public readonly Dictionary<short, Record> Records = new Dictionary<short, Record>();
		[JsonIgnore]
		public Session Session;
		[JsonIgnore]
		public Challenge Challenge;
		[JsonIgnore]
		public long ChallengeDay = -1;
	}

	public sealed partial class World
	{
		public const int NoSession = -7001;
		public const long DayMs = 24 * 60 * 60 * 1000L;
		// TutorialStep.PROFILE_SETTING: plays before it is done cost nothing, as the client's music selection lets them.
		public const int ProfileSetting = 1;

		/// <summary>Free headphones come back one per period while the player holds fewer (paid and free) than the rechargeable most.</summary>
		public void RechargeHeadphones(Player player)
		{
			long term = (long)(Config(HeadphoneRechargePeriod) * 1000), now = Now();
			int max = (int)Config(MaxRechargeableHeadphone);
			if (player.headphone + player.freeHeadphone >= max || player.lastHeadphoneCharge + term > now) return;
			long elapsed = now - player.lastHeadphoneCharge;
			Grant(player, Item.FreeHeadphone, (int)Math.Min(elapsed / term, max - player.headphone - player.freeHeadphone), null);
			player.lastHeadphoneCharge = player.headphone + player.freeHeadphone < max ? now - elapsed % term : now;
		}

		/// <summary>The day's challenge: beat one's own best on a challengable music, for a free headphone; null once done or given up.</summary>
		public Challenge DayChallenge(Player player)
		{
			long day = Now() / DayMs;
			if (player.ChallengeDay != day)
			{
				player.ChallengeDay = day;
				player.Challenge = null;
				var musics = Table("MusicData").Where(m => (bool)m["challengable"]).ToList();
				if (musics.Count > 0)
				{
					short music = (short)musics[(int)(day % musics.Count)]["code"];
					Record record;
					player.Challenge = new Challenge {
						musicID = music, missionType = -1, rewardItem = (int)Item.FreeHeadphone, quantity = 1,
						achieveReference = player.Records.TryGetValue(music, out record) ? record.highscore : 0,
					};
				}
			}
			return player.Challenge;
		}

		/// <summary>The ScoreGrade of a clear (-1 for none): stars by the miss rate in percent against the music's limits.</summary>
		public int Grade(short music, int difficult, int miss, int notes)
		{
			var row = Row("MusicData", music);
			float missRate = miss == 0 ? 0 : miss * 100f / notes;
			int stars = (float)row["threeStarMaxMiss"] >= missRate ? 3 : (float)row["twoStarMaxMiss"] >= missRate ? 2 : (float)row["oneStarMaxMiss"] >= missRate ? 1 : 0;
			return stars == 0 ? -1 : difficult * 3 + stars - 1;
		}

		/// <summary>
		/// The rhythm points of a clear, as the client's result counts them: score over the revision, a flat bonus and the
		/// difficulty's bonus weighted by the judgement that dominates, all twice (the reward and its level bonus).
		/// </summary>
		public int ClearReward(int score, int difficult, int good, int perfect, int sPerfect)
		{
			double judgement = Config(JudgementScoreSPerfect);
			if (perfect > sPerfect) judgement = good <= perfect ? Config(JudgementScorePerfect) : Config(JudgementScoreGood);
			else if (good > sPerfect) judgement = Config(JudgementScoreGood);
			double reward = score / Config(RPBonusRevision) + Config(RPBonus) + Config(RPBonusEasy + difficult) * judgement;
			return (int)Math.Round(reward * 2);
		}
	}

	static class Game
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("GameStageStart", call => {
				var player = call.Player;
				short music = call.Get<short>("MusicID");
				int difficult = call.Get<short>("Difficult");
				if (world.Row("MusicData", music) == null || difficult < 0 || difficult > 2) throw new ApiException(ApiException.BadParameter, "no such stage");
				world.RechargeHeadphones(player);
				if (player.tutorialStep >= World.ProfileSetting)
				{
					if (player.headphone + player.freeHeadphone == (int)world.Config(World.MaxRechargeableHeadphone)) player.lastHeadphoneCharge = World.Now();
					world.Charge(player, Item.Headphone, 1);
				}
				player.Session = new Session { id = world.NewID(), music = music, difficult = difficult };
				world.Plays.Add((DateTime.UtcNow, player.objectID, music));
				return new { musicID = player.Session.id, challenge = world.DayChallenge(player) };
			});

			server.Add("GameStageComplete", call => {
				var player = call.Player;
				var session = player.Session;
				if (session == null || session.id != call.Get<long>("SessionID") || session.completed) throw new ApiException(World.NoSession, "no stage started");
				int score = call.Get<int>("Score"), miss = call.Get<short>("Miss"), good = call.Get<short>("Good"),
					perfect = call.Get<short>("Perfect"), sPerfect = call.Get<short>("SPerfect");
				long leaderCard = call.Get<long>("LeaderCardObjectID");
				bool missionVerify = call.Get<bool>("MissionVerify");
				session.completed = true;
				long now = World.Now();

				Record record;
				if (!player.Records.TryGetValue(session.music, out record)) player.Records.Add(session.music, record = new Record { musicID = session.music });
				if (record.highscore < score || record.updatedAt == 0)
				{
					record.highscore = score;
					record.updatedAt = now;
				}
				int grade = world.Grade(session.music, session.difficult, miss, miss + good + perfect + sPerfect);
				if (session.difficult == 0) record.EasyScoreGrade = Math.Max(record.EasyScoreGrade, grade);
				else if (session.difficult == 1) record.NormalScoreGrade = Math.Max(record.NormalScoreGrade, grade);
				else record.HardScoreGrade = Math.Max(record.HardScoreGrade, grade);

				// The leader card the client chose for the result stands for the player in rankings.
				player.Lead(player.Cards.Find(c => c.objectID == leaderCard));

				session.reward = world.ClearReward(score, session.difficult, good, perfect, sPerfect);
				var rewards = new List<object> { world.Grant(player, Item.FreeRhythmPoint, session.reward, "clearReward") };
				var challenge = world.DayChallenge(player);
				if (missionVerify && challenge != null && challenge.musicID == session.music && challenge.achieveReference <= score)
				{
					player.Challenge = null;
					rewards.Add(world.Grant(player, (Item)challenge.rewardItem, challenge.quantity, "clearReward"));
				}
				int overtaken = world.AddLeagueScore(player, session.music, score, now);
				if (overtaken > 0) rewards.Add(world.Grant(player, Item.FreeHeadphone, overtaken, "leagueGiftHeadPhone"));
				return new { StageCompleteRewardList = rewards };
			});

			server.Add("GameGetStageStatus", call => {
				var player = call.Player;
				return new { musicList = player.Records.Values, challenge = world.DayChallenge(player) ?? new Challenge() };
			});

			server.Add("GameGiveUpChallenge", call => {
				var player = call.Player;
				world.DayChallenge(player);
				player.Challenge = null;
				return null;
			});

			// A download log, which nothing here reads.
			server.Add("GameCreateMusicDownloadLog", call => {
				_ = call.Player;
				return null;
			});

			// The advert after a clear adds the rate (in percent) of its clear reward, once per stage.
			server.Add("GameGetRPAfterMovieAds", call => {
				var player = call.Player;
				var session = player.Session;
				if (session == null || session.id != call.Get<long>("SessionID") || !session.completed || session.adTaken) throw new ApiException(World.NoSession, "no cleared stage");
				session.adTaken = true;
				int bonus = (int)(session.reward * world.Config(World.AdRewardRate) / 100);
				return new { GetRpRewardList = new[] { world.Grant(player, Item.FreeRhythmPoint, bonus, "adReward") } };
			});
		}
	}
}
