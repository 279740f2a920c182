/*
 * Loads the full ranking for the currently selected music and, if the select-music scene is
 * showing, refreshes its world-record and my-record panels. It then preloads the profile texture
 * of every ranked entry and opens a ranking popup. One static instance is created lazily by Open
 * and dropped by Close. A result that arrives after the scene generation has changed is discarded.
 * Clicking a row of another user hides the popup while that user's info is shown.
 */
using System;
using System.Collections.Generic;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.asset.custom;
using UnityEngine;

namespace com.quaretra.project.app.scene
{
	public class MusicRankingAssist
	{
		static private MusicRankingAssist Instance = null;

		public delegate void CompleteCallback();

		private CompleteCallback completeCallback = null;
		/// <summary>
		/// Assigned when the ranking arrives so that OnMusicRankingItemClick can map a clicked
		/// row's index back to its entry.
		/// </summary>
		private MusicRankingControl.Data rankData = null;

		static public void Open(MusicRankingAssist.CompleteCallback callback = null)
		{
			if(Instance == null)
				Instance = new MusicRankingAssist ();

			Instance.Start (callback);
		}

		static public void Close()
		{
			Instance = null;
		}

		/// <summary>
		/// Invokes the stored callback and then clears it, so a second call finds null and does
		/// nothing.
		/// </summary>
		private void Complete()
		{
			if (this.completeCallback != null)
				this.completeCallback ();

			this.completeCallback = null;
		}
		
		private void Start(MusicRankingAssist.CompleteCallback callback)
		{
			this.completeCallback = callback;
			MusicControl.Data data = GameControl.SelectedMusic;

			// With no selected music nothing is loaded, and the stored callback is not invoked
			// here.
			if (data == null)
				return;

			// Snapshot of the scene generation; if the scene has changed by the time the ranking
			// arrives, the result is ignored.
			int generation = SceneControl.Generation;
			MusicRankingControl.LoadRankData (data.Code, true, MusicRank.Type.Full, (_rankData) => {
				
				if(generation != SceneControl.Generation)
					return;
				
				rankData = _rankData;

				Record record = GameControl.GetRecord (data.Code);

				// 씬이 Select 일때 바로 반영 시켜준다. (AssetDownload도 포함)
				MusicRankingControl.MusicRanking worldRanker = _rankData != null ? _rankData.CalcWorldRanker (UserControl.Me, record) : null;
				// The panels are refreshed only when a scene instance and its view both exist;
				// otherwise only the popup is shown.
				SelectMusicScene selectMusicScene = (SelectMusicScene)SceneControl.SceneInstance;
				if(selectMusicScene != null)
				{
					SelectMusicView selectMusicView = (SelectMusicView)selectMusicScene.SceneViewComponent;
					if(selectMusicView)
					{
						selectMusicView.WorldRecordView.Refresh (GetWorldRecordViewData(worldRanker));
						selectMusicView.MyRecordView.Refresh (GetMyRecordViewData (record));
					}
				}

				// Collects a profile path for each ranked entry and preloads them all before the
				// popup opens.
				List<WWWFile.DownloadPath> downloadPathList = new List<WWWFile.DownloadPath> ();
				foreach (MusicRankingControl.MusicRanking musicRanking in _rankData.List)
				{
					AssetControl.AddPathSafe (downloadPathList, ViewControl.ToProfilePath (musicRanking.ProfileArtistCode));	
				}
				AssetControl.PreloadTexture (downloadPathList, () => {
					// The loading indicator is completed only after the textures have finished
					// preloading.
					LoadingIndicator.Complete();

					MusicRankingPopup.Params param = new MusicRankingPopup.Params ();
					param.icon = LocaleControl.GetString (80401001);
					param.title = LocaleControl.GetString (80402001);
					param.btnOkText = LocaleControl.GetString(80404001);
					param.useBtnX = true;

					param.musicParam = ViewControl.GetAlbumItemViewData (data, null);

					List<MusicRankingControl.MusicRanking> rankList = _rankData.List;
					// The array is sized to the full list, and a null entry leaves its slot null,
					// so slot i always matches rankData.List[i].
					param.itemParams = new RankingItem.Params[rankList.Count];
					for(int i=0; i<rankList.Count; i++)
					{
						MusicRankingControl.MusicRanking aRanking = rankList[i];
						if(aRanking != null)
						{
							// The player's own entry is drawn bold and every other entry plainly.
							RankingItem.TYPE type = aRanking.IsMe ? RankingItem.TYPE.Bold : RankingItem.TYPE.None;
							param.itemParams[i] = GetRankingItemData (aRanking, type);
						}
					}
					param.itemClickedCallback = OnMusicRankingItemClick;

					// Whichever button closes the popup, the captured callback passed to Start is
					// called directly.
					Popup.Open("Custom/Popup_Music_Ranking", param, (pop, btn) => {
						if(callback != null)
							callback();

					}, null);
				});
				
			}, true);
		}
		/// <summary>
		/// Parses the clicked object's name as an index into rankData.List and ignores names that
		/// are not numbers, the player's own row, and users whose ObjectID is -1. The popup is
		/// hidden while the info view is open and shown again afterwards, then closed if the info
		/// view changed the scene.
		/// </summary>
		private void OnMusicRankingItemClick(MusicRankingPopup musicRankingPopup, GameObject go)
		{
			int index;
			if(go != null && int.TryParse(go.name, out index))
			{
				Debug.Log (index);
				MusicRankingControl.MusicRanking ranking = rankData.List [index];

				if(ranking != null)
				{
					if(ranking.IsMe == false)
					{
						if(ranking.User.ObjectID != -1)
						{
							SoundFx.Play (AssetControl.SOUND_SELECT);
							musicRankingPopup.Hide ();

							InfoAssist.Open (ranking, InfoPopup.TYPE.MusicRanking, (bool isChangeScene) => {
								musicRankingPopup.Show();
								if(isChangeScene)
									musicRankingPopup.Close ();
							});
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds one popup row from a ranking entry; the type defaults to None and is set to Bold
		/// by the caller for the player's own row.
		/// </summary>
		private RankingItem.Params GetRankingItemData(Ranking ranking, RankingItem.TYPE type = RankingItem.TYPE.None)
		{
			RankingItem.Params rankingItemData = new RankingItem.Params ()
			{
				type = type,
				rank = ranking.Rank,
				emblemPath = ViewControl.ToEmblemPath(ranking.EmblemGroupCode),
				profilePath = ViewControl.ToProfilePath(ranking.ProfileArtistCode),
				nickname = ranking.Name,
				score = ranking.Score,
				cardParams = ViewControl.GetSmallCardViewData(ranking.CardItem, null, false)
			};

			return rankingItemData;
		}
		/// <summary>
		/// A null ranker, meaning no world record, gives a null profile, the placeholder nickname
		/// and a score of 0. The noRecord text is the same in both branches.
		/// </summary>
		private SelectMusicRecordView.Params GetWorldRecordViewData(MusicRankingControl.MusicRanking ranking)
		{
			SelectMusicRecordView.Params worldRecordViewData = new SelectMusicRecordView.Params ();
			worldRecordViewData.isWorldRecord = true;
			string noRecord = LocaleControl.GetString (80303002);
			if(ranking != null)
			{
				worldRecordViewData.profilePath = ViewControl.ToProfilePath(ranking.ProfileArtistCode);
				worldRecordViewData.nickname = ranking.Name;
				worldRecordViewData.score = ranking.Score;
				worldRecordViewData.noRecord = noRecord;
			}
			else
			{
				worldRecordViewData.profilePath = null;
				worldRecordViewData.nickname = LocaleControl.GetString (80303001);
				worldRecordViewData.score = 0;
				worldRecordViewData.noRecord = noRecord;
			}

			return worldRecordViewData;
		}
		/// <summary>
		/// The profile and nickname come from UserControl only while IsOpened. The score is
		/// record.highscore, or 0 when there is no record.
		/// </summary>
		private SelectMusicRecordView.Params GetMyRecordViewData(Record record)
		{
			SelectMusicRecordView.Params myRecordViewData = new SelectMusicRecordView.Params ();
			myRecordViewData.isWorldRecord = false;
			if(UserControl.IsOpened)
			{
				myRecordViewData.profilePath = ViewControl.ToProfilePath(UserControl.ProfileArtistCode);
				myRecordViewData.nickname = UserControl.Nickname;
			}
			else
			{
				myRecordViewData.profilePath = null;
				myRecordViewData.nickname = LocaleControl.GetString (80303001);
			}

			string noRecord = LocaleControl.GetString (80303002);
			if(record != null)
			{
				myRecordViewData.score = record.highscore;
				myRecordViewData.noRecord = noRecord;
			}
			else
			{
				myRecordViewData.score = 0;
				myRecordViewData.noRecord = noRecord;
			}

			return myRecordViewData;
		}
	}
}
