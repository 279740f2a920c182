using System;
using System.Collections.Generic;
using UnityEngine;
using SEQ;
using Ext.Collection.AntiGC;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.ingame;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.client;
using com.quaretra.project.client.model.type;
using DownloadPath = Ext.Unity3D.Cdn.WWWFile.DownloadPath;

namespace com.quaretra.project.app.scene
{
	/// <summary>
	/// The loading scene before play. The server is told the stage starts (a headphone is used), then
	/// the chosen music's chart, song, background and card images are read (installed from the CDN if
	/// they are not yet), and Datas is filled with all that IngameView plays from: the chart and its
	/// notes, the song and the eleven sound effects, the cards, score and fever tables. Then Ingame opens.
	/// </summary>
	public class IngameLoadingScene : Scene
	{
		public enum STATE
		{
			StageStart,
			Load,
			GoToIngame,
		}

		/// <summary>
		/// What the last loading prepared; IngameScene hands it to its view and clears it.
		/// </summary>
		public static IngameLoadingDatas Datas = new IngameLoadingDatas();

		/// <summary>
		/// The ingame sound effects in INGAME_SFX order; the last is the gem sound.
		/// </summary>
		private static readonly string[] IngameSfxNames =
		{
			AssetControl.SOUND_RAVE1, AssetControl.SOUND_RAVE2, AssetControl.SOUND_RAVE3, AssetControl.SOUND_RAVE4,
			AssetControl.SOUND_RAVEFAIL, AssetControl.SOUND_PAUSE, AssetControl.SOUND_RESUMEBEEP, AssetControl.SOUND_SELECT,
			AssetControl.SOUND_CANCEL, AssetControl.SOUND_GAMEOVER, AssetControl.SOUND_GEMOBTAIN,
		};

		private IngameLoadingView sceneView;

		private MusicControl.Data music;
		private Difficult difficult;

		protected override void OnOpen()
		{
			sceneView = (IngameLoadingView)SceneViewComponent;
			music = GameControl.SelectedMusic;
			difficult = GameControl.SelectedDifficult;

			IngameView.IsLogin = LoginControl.IsLogined;
			IngameView.IsSyncMode = (GameControl.PLAYMODE_TYPE.AutoSync == GameControl.PlayMode);

			if (IngameView.IsSyncMode)
			{
				sceneView.ShowSyncLayout(!TutorialControl.IsCompleted);
			}
			else if (GameControl.PLAYMODE_TYPE.HiddenGame == GameControl.PlayMode)
			{
				sceneView.ShowHiddenLayout(GameControl.SelectedHiddenGame.LoadingImagePath);
			}
			else
			{
				sceneView.ShowNormalLayout();
			}
			sceneView.MusicName.text = music.MusicName;
			sceneView.GroupName.text = music.DisplayGroupName;
			sceneView.Difficult.text = LocaleControl.GetString(Const.STRING.DIFFICULT + (int)difficult);

			SetStateStageStart();
		}

		private void SetStateStageStart()
		{
			SetState(STATE.StageStart);

			// The sync play of the tutorial is no stage: nothing is told to the server.
			if (IngameView.IsSyncMode || !LoginControl.IsLogined)
			{
				SetStateLoad();
				return;
			}

			LoadingIndicator.Active();
			GameControl.StageStart((API_RESULT result) =>
			{
				LoadingIndicator.Complete();
				if (API_RESULT.Ok == result)
				{
					SetStateLoad();
				}
				else
				{
					ApiExceptControl.Except(Client.NetworkHandler.lastErrorCode, null);
					SetStateOpenScene(SceneControl.SCENE_TYPE.SelectMusic);
				}
			}, true);
		}

		private void SetStateLoad()
		{
			SetState(STATE.Load);
			sceneView.StartProgress();

			InventoryControl.GroupItem groupItem = InventoryControl.FindToGroupItem(music.GroupCode);
			int memberCount = music.Group.MemberCount;

			// The chart, the song and the background first, then each member's card and tier image.
			var loads = new List<WWWFile.Result>();
			WWWFile.Result seqLoad = Load(loads, WWWFile.TYPE.BINARY, music.SeqDownloadPath(difficult));
			WWWFile.Result soundLoad = Load(loads, WWWFile.TYPE.BINARY, music.SoundDownloadPath);
			WWWFile.Result bgLoad = Load(loads, WWWFile.TYPE.TEXTURE, music.ImagePath);
			var cardLoads = new WWWFile.Result[memberCount];
			var tierLoads = new WWWFile.Result[memberCount];
			for (int i = 0; i < memberCount; i++)
			{
				InventoryControl.CardItem card = groupItem.CardItemList[i];
				if (null != card)
				{
					cardLoads[i] = Load(loads, WWWFile.TYPE.TEXTURE, card.Card.SmallImagePath);
					tierLoads[i] = Load(loads, WWWFile.TYPE.TEXTURE, card.Card.ThemeType.GetGradeImagePath(card.Grade, ThemeTypeControl.TYPE.Small));
				}
			}

			AddStateTask(() =>
			{
				int done = loads.FindAll(load => load.Value.IsDone).Count;
				sceneView.UpdateProgress((float)done / loads.Count);
				if (done < loads.Count)
				{
					return;
				}
				ClearStateTask();
				sceneView.HideProgress();

				Datas.Clear();
				Datas.LoadedContext = seqLoad.Value.IsSucceed ? SeqContext.Open(seqLoad.Value.Bytes) : null;
				if (null == Datas.LoadedContext || !soundLoad.Value.IsSucceed)
				{
					Debug.LogWarning("ingame loading failed: " + music.Code + " " + difficult);
					Datas.Clear();
					SetStateOpenScene(SceneControl.SCENE_TYPE.SelectMusic);
					return;
				}
				FillDatas(groupItem, memberCount, soundLoad, bgLoad, cardLoads, tierLoads);
				SetStateGoToIngame();
			});
		}

		private static WWWFile.Result Load(List<WWWFile.Result> loads, WWWFile.TYPE type, DownloadPath path)
		{
			WWWFile.Result load = WWWFile.LoadFrom_File_or_Location(type, path.FilePath(), path.Version(), path.Locations(), 0, WWWFile.ORDER.Auto, null);
			loads.Add(load);
			return load;
		}

		private void FillDatas(InventoryControl.GroupItem groupItem, int memberCount, WWWFile.Result soundLoad, WWWFile.Result bgLoad, WWWFile.Result[] cardLoads, WWWFile.Result[] tierLoads)
		{
			SeqContext context = Datas.LoadedContext;
			Datas.LoadedSequencer = new SeqSequencer(context);
			Datas.LoadedSequenceInfo = context.Info;
			Datas.LoadedTempo = context.Tempo;

			int playNoteCount;
			FastArray<IngameView.Note> notes;
			FastArray<IngameView.Note> singleNotes;
			IngameView.LoadNotes(context, out notes, out singleNotes, out playNoteCount);
			Datas.LoadedNotes = notes;
			Datas.LoadedSingleNotes = singleNotes;
			Datas.LoadedPlayNoteCount = playNoteCount;
			Datas.LoadedBottomNotes = new CachedList<IngameView.Note>(context.Info.eventCount);
			Datas.LoadedLongNotes = new CachedList<IngameView.LongNoteInfo>(context.Info.eventCount);

			Datas.LoadedAudio = MiniAudioCS.OpenOneshot(WWWFile.DownloadPath.GetFileInstalledUri(music.SoundDownloadPath), true);
			Datas.LoadedIngameSfxs = new FastArray<MiniAudioCS>(IngameSfxNames.Length);
			for (int i = 0; i < IngameSfxNames.Length; i++)
			{
				Datas.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(AssetControl.PATH_BUILTIN_SOUNDFX + IngameSfxNames[i]), false));
			}
			Datas.LoadedBG = bgLoad.Value.Texture;

			// One card a member, in the group's order; a member without a card is a null card.
			Datas.LoadedCardList = new FastArray<IngameView.IngameCard>(memberCount);
			Datas.LoadedCardRandomList = new FastValueArray<int>(memberCount);
			Datas.LoadedCardAtlasSprites = new Texture[memberCount];
			Datas.LoadedTierAtlasSprites = new Texture[memberCount];
			for (int i = 0; i < memberCount; i++)
			{
				InventoryControl.CardItem card = groupItem.CardItemList[i];
				IngameView.IngameCard ingameCard = null;
				if (null != card)
				{
					ingameCard = new IngameView.IngameCard();
					ingameCard.Grade = (int)card.Grade;
					ingameCard.Level = card.Level;
					ingameCard.Score = card.Score;
					ingameCard.Energy = card.Energy;
					Datas.LoadedCardAtlasSprites[i] = cardLoads[i].Value.Texture;
					Datas.LoadedTierAtlasSprites[i] = tierLoads[i].Value.Texture;
				}
				Datas.LoadedCardList.Add(ingameCard);
			}

			// The members' cards come up in a shuffled order.
			int[] order = new int[memberCount];
			for (int i = 0; i < memberCount; i++)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				order[i] = order[j];
				order[j] = i;
			}
			for (int i = 0; i < memberCount; i++)
			{
				Datas.LoadedCardRandomList.Add(order[i]);
			}

			IngameView.DIFFICULT_MODE mode = (Difficult.HARD == difficult) ? IngameView.DIFFICULT_MODE.Hard : (Difficult.NORMAL == difficult) ? IngameView.DIFFICULT_MODE.Normal : IngameView.DIFFICULT_MODE.Easy;
			Datas.LoadedScore = new IngameView.ScoreData(playNoteCount, memberCount, mode, groupItem.GradeBonusValue);
			Datas.LoadedFeverTable = new IngameView.FeverTableData(playNoteCount);
			Datas.LoadedGemData = IngameLoadingGemData.Instance;
			Datas.LoadedMissionValue = GameControl.GetGoalsValue(music, difficult);
		}

		private void SetStateGoToIngame()
		{
			SetState(STATE.GoToIngame);
			SetStateOpenScene(SceneControl.SCENE_TYPE.Ingame);
		}
	}
}
