using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.model.asset.custom;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	/// <summary>Playing for results through the controls, with scores the test makes up (the play screen comes later).</summary>
	public class PlayTests : ControlTests
	{
		/// <summary>A stage of the selected music and difficulty, as the play screen ends it: the results, the client's record, then StageComplete.</summary>
		static List<ProvideControl.Data> Play(short music, Difficult difficult, int score, int miss, int good = 20, int perfect = 100, int sPerfect = 80, Action<int> overtaken = null)
		{
			GameControl.SelectedMusicCode = music;
			GameControl.SelectedDifficult = difficult;
			// The music selection takes a headphone once the profile step of the tutorial is done.
			bool useHeadphone = TutorialControl.Step >= TutorialStep.PROFILE_SETTING;
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => GameControl.StageStart(done, useHeadphone)));

			var results = GameControl.OpenResults();
			results.IsStageClear = true;
			results.MissCount = miss;
			results.GoodCount = good;
			results.PerfectCount = perfect;
			results.SPerfectCount = sPerfect;
			results.NoteCount = miss + good + perfect + sPerfect;
			results.MaxCombo = perfect;
			results.TotalScore = results.IngameScore = score;
			var md = GameControl.SelectedMusic;
			float missRate = miss * 100f / results.NoteCount;
			results.StarCount = md.ThreeStarMaxMiss >= missRate ? 3 : md.TwoStarMaxMiss >= missRate ? 2 : md.OneStarMaxMiss >= missRate ? 1 : 0;
			var grade = GameControl.ToScoreGrade(results.StarCount, difficult);
			results.IsNewRecord = GameControl.SetRecord_ForClient(music, score, TimeControl.RealTimeMs,
				difficult == Difficult.EASY ? grade : null, difficult == Difficult.NORMAL ? grade : null, difficult == Difficult.HARD ? grade : null);

			List<ProvideControl.Data> rewards = null;
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => GameControl.StageComplete((result, list, count) => { rewards = list; if (overtaken != null) overtaken(count); done(result); })));
			return rewards;
		}

		[Fact]
		public void FinishingASongKeepsTheRecordAndGradeAndGivesTheRewards()
		{
			var player = SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => TutorialControl.TutorialStepComplete(TutorialStep.PROFILE_SETTING, (result, list) => done(result))));
			int headphones = UserControl.Headphone, rhythmPoints = UserControl.FreeRhythmPoint;

			int overtaken = 0;
			var rewards = Play(1, Difficult.NORMAL, 420000, 2, overtaken: count => overtaken = count);
			Assert.True(GameControl.ResultsInstance.IsNewRecord);
			// A stage costs a headphone; each player overtaken in the week's league gives one.
			Assert.Equal(headphones - 1 + overtaken, UserControl.Headphone);
			Assert.Equal(player.headphone + player.freeHeadphone, UserControl.Headphone);
			var clear = rewards.Single(r => r.Tag == "clearReward");
			Assert.Equal(ItemCategory.FREE_RHYTHM_POINT, clear.Item);
			Assert.True(clear.Quantity > 0);
			Assert.Equal(rhythmPoints + clear.Quantity, UserControl.FreeRhythmPoint);
			Assert.Equal(player.freeRhythmPoint, UserControl.FreeRhythmPoint);

			Play(1, Difficult.NORMAL, 300000, 60);
			Assert.False(GameControl.ResultsInstance.IsNewRecord);

			// The server's records, loaded again as at login, agree with what the client kept.
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => GameControl.GetStageStatus(done)));
			var record = GameControl.GetRecord(1);
			Assert.Equal(420000, record.highscore);
			Assert.Equal(ScoreGrade.NORMAL_THREE_STAR, record.normalScoreGrade);
			Assert.Null(record.easyScoreGrade);
			Assert.Equal(3, GameControl.GetMusicStarCount(1, Difficult.NORMAL));
		}

		[Fact]
		public void StageNeedsAHeadphoneAndAStart()
		{
			var player = SignUpAndLogin();
			GameControl.OpenResults().TotalScore = 100000;
			Assert.Equal((API_RESULT.Except, GameServer.World.NoSession), Refused(done => GameControl.StageComplete((result, list, count) => done(result))));
			Assert.Null(GameControl.GetRecord(1));

			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => TutorialControl.TutorialStepComplete(TutorialStep.PROFILE_SETTING, (result, list) => done(result))));
			player.headphone = player.freeHeadphone = 0;
			player.lastHeadphoneCharge = GameServer.World.Now();
			int headphones = UserControl.Headphone;
			GameControl.SelectedMusicCode = 1;
			Assert.Equal((API_RESULT.Except, GameServer.World.HeadphoneShortage), Refused(done => GameControl.StageStart(done, true)));
			Assert.Equal(headphones, UserControl.Headphone);
			Assert.Equal(0, player.freeHeadphone);
		}

		[Fact]
		public void WorldRecordsListBothPlayersInScoreOrderAndAreCached()
		{
			var first = SignUpAndLogin();
			Play(2, Difficult.HARD, 510000, 3);
			var second = SignUpAndLogin();
			Play(2, Difficult.EASY, 530000, 1);

			var data = Wait<MusicRankingControl.Data>(done => MusicRankingControl.LoadRankData(2, true, MusicRank.Type.Full, done));
			var ids = data.List.Select(r => r.User.ObjectID).ToList();
			Assert.True(ids.IndexOf(second.objectID) < ids.IndexOf(first.objectID));
			Assert.Equal(510000, data.List[ids.IndexOf(first.objectID)].Score);
			Assert.Equal(second.objectID, data.MyRanking.User.ObjectID);
			Assert.Equal(530000, data.MyRanking.Score);

			// The list is also kept in a file of the player's, which reads back once the memory is emptied.
			string file = string.Format("{0}{1}/2.json", AssetControl.PATH_FOLDER_DATA, UserControl.ObjectID);
			Harness.RunUntil(() => File.Exists(file));
			MusicRankingControl.Open();
			var cached = Wait<MusicRankingControl.Data>(done => MusicRankingControl.Data.LoadCacheAsync(null, 2, done));
			Assert.Equal(ids, cached.List.Select(r => r.User.ObjectID).ToList());
		}

		[Fact]
		public void WeeklyLeagueRanksTheClassAndGivesTheWeeksRewardOnce()
		{
			Harness.Server.World.EndWeek();
			var second = SignUpAndLogin();
			var account = Tuple.Create(LoginControl.Auth, LoginControl.AccountCode, LoginControl.LoginAccessToken);
			Play(1, Difficult.EASY, 700000, 0);
			var first = SignUpAndLogin();
			Play(2, Difficult.EASY, 990000, 0);

			// The overtaken player logs in again: the week's table of the class, then the headphone the overtaker left.
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => LoginControl.Login(account.Item1, account.Item2, account.Item3, false, (result, list) => done(result))));
			var table = Enumerable.Range(0, LeagueControl.MaxCount).Select(LeagueControl.Find).ToList();
			Assert.All(table, r => Assert.NotNull(r.User));
			Assert.Equal(new[] { first.objectID, second.objectID }, table.Take(2).Select(r => r.User.ObjectID));
			Assert.Equal(990000, table[0].Score);
			Assert.Same(table[1], LeagueControl.MyRanking);
			int headphones = UserControl.FreeHeadphone;
			var gifts = Wait<List<LeagueControl.LeagueTakeHeadphone>>(done => LeagueControl.TakeLeagueGiftAll((r, list) => done(list)));
			Assert.Equal(first.nickname, gifts.Single().Nickname);
			Assert.Equal(headphones + 1, UserControl.FreeHeadphone);
			Assert.Equal(second.freeHeadphone, UserControl.FreeHeadphone);

			Harness.Server.World.EndWeek();
			int diamonds = UserControl.Diamond;
			var reward = Wait<Tuple<API_RESULT, LeagueControl.Reward>>(done => LeagueControl.GetReward((r, w) => done(Tuple.Create(r, w))));
			Assert.Equal(API_RESULT.Ok, reward.Item1);
			Assert.Equal(LeagueWeeklyClass.CLASS_A, reward.Item2.LeagueClass);
			Assert.Equal(LeagueWeeklyClass.CLASS_B, reward.Item2.UpdateClass);
			Assert.Equal(1, reward.Item2.MyRanking.Rank);
			Assert.Equal(50, reward.Item2.ProvideList.Single().Quantity);
			Assert.Equal(diamonds + 50, UserControl.Diamond);

			Assert.Equal(API_RESULT.HaveReward, Wait<API_RESULT>(done => LeagueControl.GetReward((r, w) => done(r))));
			Assert.Equal(diamonds + 50, UserControl.Diamond);
		}

		[Fact]
		public void SelectMusicListsTheMusicsWithTheirRecordsAndLocks()
		{
			SignUpAndLogin();
			MusicControl.UpdateDisplayList();
			GameControl.UnlockMission.Update();
			Assert.True(GameControl.IsLocked(MusicControl.GetData(3), Difficult.EASY));
			Assert.True(GameControl.IsCanPlay(MusicControl.GetData(3), Difficult.EASY));
			Assert.False(GameControl.IsCanPlay(MusicControl.GetData(4), Difficult.EASY));

			// Clearing the unlock mission's music moves it from the locked folder to its team's, with its stars.
			Play(3, Difficult.EASY, 400000, 30);
			GameControl.UnlockMission.Update();
			int team = SelectMusicControl.GroupCodeToFolderTag(3);
			SelectMusicControl.Open(SelectMusicControl.OPTION.Sort, Difficult.EASY, new[] { team, SelectMusicControl.FOLDER_TAG_LOCKED });
			int header = SelectMusicControl.FindHeaderIndex(team);
			var folder = (SelectMusicControl.FoldableGroupData)SelectMusicControl.DisplayList[header].Data;
			Assert.Equal(new[] { 1, 2, 3 }, new[] { folder.SubSlotCount, folder.StarCurrent, folder.StarMax });
			Assert.Equal(header + 1, SelectMusicControl.FindMusicIndex(3));
			var locked = (SelectMusicControl.FoldableData)SelectMusicControl.DisplayList[SelectMusicControl.FindHeaderIndex(SelectMusicControl.FOLDER_TAG_LOCKED)].Data;
			Assert.Equal(2, locked.SubSlotCount);
			Assert.True(GameControl.IsCanPlay(MusicControl.GetData(4), Difficult.EASY));
		}
	}
}
