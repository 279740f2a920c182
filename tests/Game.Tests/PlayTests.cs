/*
 * Stages are played through GameControl's calls against the harness's server, with results filled
 * in by the test instead of a play on the screen. Play sets the selection, starts the stage, fills
 * the results and the client's record, then completes the stage and returns its rewards. The tests
 * use it to check that a completion needs a start, that the world ranking is ordered and cached to
 * a file, that the weekly league reward can be taken once, and that the music selection's folders
 * follow the unlock mission. Each test begins by signing up and logging in through ControlTests.
 */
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
	/// <summary>Playing for results through the controls, with scores the test makes up (a play on the screen: MusicTests, PlayScreenTests).</summary>
	public class PlayTests : ControlTests
	{
		/// <summary>A stage of the selected music and difficulty, as the play screen ends it: the results, the client's record, then StageComplete.</summary>
		static List<ProvideControl.Data> Play(short music, Difficult difficult, int score, int miss, int good = 20, int perfect = 100, int sPerfect = 80)
		{
			// SelectedMusic below reads this code back, so the star thresholds are those of the
			// music played.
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
			// NoteCount is the sum of the four judgement counts: with the defaults and 3 misses, 3
			// + 20 + 100 + 80 = 203.
			results.NoteCount = miss + good + perfect + sPerfect;
			results.MaxCombo = perfect;
			results.TotalScore = results.IngameScore = score;
			var md = GameControl.SelectedMusic;
			// The miss rate is a percentage: 3 misses of 203 notes give about 1.48.
			float missRate = miss * 100f / results.NoteCount;
			// The stars are the highest count whose threshold the miss rate does not exceed, or 0
			// when it exceeds all three.
			results.StarCount = md.ThreeStarMaxMiss >= missRate ? 3 : md.TwoStarMaxMiss >= missRate ? 2 : md.OneStarMaxMiss >= missRate ? 1 : 0;
			var grade = GameControl.ToScoreGrade(results.StarCount, difficult);
			// The grade goes only into the slot of the played difficulty, and the other two stay
			// null.
			results.IsNewRecord = GameControl.SetRecord_ForClient(music, score, TimeControl.RealTimeMs,
				difficult == Difficult.EASY ? grade : null, difficult == Difficult.NORMAL ? grade : null, difficult == Difficult.HARD ? grade : null);

			List<ProvideControl.Data> rewards = null;
			// The rewards are taken from the callback before done hands the result to Wait.
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => GameControl.StageComplete((result, list, count) => { rewards = list; done(result); })));
			return rewards;
		}

		[Fact]
		public void StageCompletesOnlyAfterAStart()
		{
			SignUpAndLogin();
			GameControl.OpenResults().TotalScore = 100000;
			// With no StageStart, the completion is refused with World.NoSession.
			Assert.Equal((API_RESULT.Except, GameServer.World.NoSession), Refused(done => GameControl.StageComplete((result, list, count) => done(result))));
			// The refused completion leaves no client record for music 1.
			Assert.Null(GameControl.GetRecord(1));
		}

		[Fact]
		public void WorldRecordsListBothPlayersInScoreOrderAndAreCached()
		{
			var first = SignUpAndLogin();
			Play(2, Difficult.HARD, 510000, 3);
			var second = SignUpAndLogin();
			// The ranking is per music code, so the EASY and HARD plays of music 2 compete, 530000
			// against 510000.
			Play(2, Difficult.EASY, 530000, 1);

			var data = Wait<MusicRankingControl.Data>(done => MusicRankingControl.LoadRankData(2, true, MusicRank.Type.Full, done));
			var ids = data.List.Select(r => r.User.ObjectID).ToList();
			// The higher score comes first.
			Assert.True(ids.IndexOf(second.objectID) < ids.IndexOf(first.objectID));
			Assert.Equal(510000, data.List[ids.IndexOf(first.objectID)].Score);
			// MyRanking is the player logged in last, the second one.
			Assert.Equal(second.objectID, data.MyRanking.User.ObjectID);
			Assert.Equal(530000, data.MyRanking.Score);

			// The list is also kept in a file of the player's, which reads back once the memory is emptied.
			string file = string.Format("{0}{1}/2.json", AssetControl.PATH_FOLDER_DATA, UserControl.ObjectID);
			// The file may appear only after LoadRankData has returned, so the test waits for it.
			Harness.RunUntil(() => File.Exists(file));
			MusicRankingControl.Open();
			var cached = Wait<MusicRankingControl.Data>(done => MusicRankingControl.Data.LoadCacheAsync(null, 2, done));
			Assert.Equal(ids, cached.List.Select(r => r.User.ObjectID).ToList());
		}

		[Fact]
		public void WeeksRewardIsGivenOnce()
		{
			// The first EndWeek closes any open week, and the second closes the week of this play,
			// making its reward claimable.
			Harness.Server.World.EndWeek();
			SignUpAndLogin();
			Play(1, Difficult.EASY, 700000, 0);
			Harness.Server.World.EndWeek();
			Assert.Equal(API_RESULT.Ok, Wait<API_RESULT>(done => LeagueControl.GetReward((r, w) => done(r))));
			int diamonds = UserControl.Diamond;

			// A second claim returns HaveReward and adds no diamonds.
			Assert.Equal(API_RESULT.HaveReward, Wait<API_RESULT>(done => LeagueControl.GetReward((r, w) => done(r))));
			Assert.Equal(diamonds, UserControl.Diamond);
		}

		[Fact]
		public void SelectMusicListsTheMusicsWithTheirRecordsAndLocks()
		{
			SignUpAndLogin();
			MusicControl.UpdateDisplayList();
			GameControl.UnlockMission.Update();
			// Music 3 is locked but playable, while music 4 stays unplayable until music 3 is
			// cleared.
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
			// The team's folder holds one music, with 2 of its 3 stars.
			Assert.Equal(new[] { 1, 2, 3 }, new[] { folder.SubSlotCount, folder.StarCurrent, folder.StarMax });
			// The cleared music sits directly under its team's header.
			Assert.Equal(header + 1, SelectMusicControl.FindMusicIndex(3));
			Assert.Equal(header + 1, SelectMusicControl.SearchIndex(header, 2, SelectMusicControl.SEARCH_TYP_MUSIC));
			var locked = (SelectMusicControl.FoldableData)SelectMusicControl.DisplayList[SelectMusicControl.FindHeaderIndex(SelectMusicControl.FOLDER_TAG_LOCKED)].Data;
			// The locked folder still holds two musics.
			Assert.Equal(2, locked.SubSlotCount);
			Assert.True(GameControl.IsCanPlay(MusicControl.GetData(4), Difficult.EASY));
		}
	}
}
