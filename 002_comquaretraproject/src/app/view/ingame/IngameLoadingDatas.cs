using System;
using UnityEngine;
using SEQ;
using Ext.Collection.AntiGC;
using com.quaretra.project.app.view.scene;

namespace com.quaretra.project.app.view.ingame
{
	/// <summary>
	/// What the loading scene prepares for a play, handed to IngameView: the chart and its notes,
	/// the music and sound effects, the cards, the background, score and fever tables. The view
	/// closes the chart, music and sounds itself when it unloads; Clear only lets go of them.
	/// </summary>
	[Serializable]
	public class IngameLoadingDatas
	{
		public FastValueArray<int> LoadedCardRandomList;
		public Texture[] LoadedCardAtlasSprites;
		public Texture[] LoadedTierAtlasSprites;
		public FastArray<IngameView.IngameCard> LoadedCardList;
		public FastArray<MiniAudioCS> LoadedIngameSfxs;
		public Texture2D LoadedBG;
		public MiniAudioCS LoadedAudio;
		public SeqContext LoadedContext;
		public SeqSequencer LoadedSequencer;
		public FastArray<IngameView.Note> LoadedNotes;
		public FastArray<IngameView.Note> LoadedSingleNotes;
		public CachedList<IngameView.Note> LoadedBottomNotes;
		public CachedList<IngameView.LongNoteInfo> LoadedLongNotes;
		public int LoadedPlayNoteCount;
		public SEQInfo LoadedSequenceInfo;
		public SEQTempo LoadedTempo;
		public float LoadedSpeed = 1f;
		public IngameView.ScoreData LoadedScore;
		public IngameView.FeverTableData LoadedFeverTable;
		public IngameLoadingGemData LoadedGemData;
		public int LoadedRaveBonus;
		public int LoadedMissionValue;

		/// <summary>
		/// Loading succeeded when the chart, its sequencer and its notes are there.
		/// </summary>
		public static bool IsSucceed(IngameLoadingDatas datas)
		{
			return datas != null && datas.LoadedContext != null && datas.LoadedSequencer != null && datas.LoadedNotes != null;
		}

		public void Clear()
		{
			LoadedCardRandomList = null;
			LoadedCardAtlasSprites = null;
			LoadedTierAtlasSprites = null;
			LoadedCardList = null;
			LoadedIngameSfxs = null;
			LoadedBG = null;
			LoadedAudio = null;
			LoadedContext = null;
			LoadedSequencer = null;
			LoadedNotes = null;
			LoadedSingleNotes = null;
			LoadedBottomNotes = null;
			LoadedLongNotes = null;
			LoadedPlayNoteCount = 0;
			LoadedSequenceInfo = default(SEQInfo);
			LoadedTempo = default(SEQTempo);
			LoadedSpeed = 1f;
			LoadedScore = null;
			LoadedFeverTable = null;
			LoadedGemData = null;
			LoadedRaveBonus = 0;
			LoadedMissionValue = 0;
		}
	}
}
