/*
 * Runs one play session of a rhythm game as a partial Unity view. It loads the sequence, notes,
 * audio and card data, taking them from preloaded data or from built-in and test fallbacks, and
 * then moves a state machine from Waiting through Running to Ending in Update. On each running
 * frame UpdateGame reads the sequencer clock and turns screen touches into per-channel track
 * states through MakeIngameTouches, ContainsTrack and UpdateInputParse. UpdateViewNotes then walks
 * the events in view, judges them against those states by timing and position, updates combo,
 * score, life and fever, and hands notes to the renderer. Long notes are Note chains linked
 * through LongPrev/LongNext that share one LongNoteInfo built by LongNoteInfo.Create. Most tuning
 * values and the life and fever state are static, so every instance shares them; Load must finish
 * before Update can leave Waiting, and Unload releases the sequencer, context and sounds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SEQ;
using Ext.Collection.AntiGC;
using Ext.Unity3D;
using com.quaretra.project.app.view.ingame;

namespace com.quaretra.project.app.view.scene
{
    public partial class IngameView : MainView
    {
		// #define ($TOOLVER)
		public bool IsToolVer = false;
		/// <summary>
		/// Load forces this on when IsToolVer is set. While it is true, UpdateViewNotes passes each
		/// due note to UpdateAutoPlay, which drives the AutoL/AutoR touches in place of the player.
		/// </summary>
		public bool IsAutoPlay = false;
		// #end
		// #define ($TOOLFEATURE)
		[HideInInspector] public bool IsTestMode = false;
		/// <summary>
		/// Difficulty that LoadTestUnity copies into Difficult through SetDifficult before it picks
		/// a test pattern file.
		/// </summary>
		public DIFFICULT_MODE TestKey;
		/// <summary>
		/// Divides the look-ahead in LoadLastSetup, so 2.0 shows half as many ticks ahead as 1.0.
		/// It is overwritten from the loaded data when loading succeeds.
		/// </summary>
		public float Speed = 1.0f;
		// #end
		// #define ($SYNCMODE)
		public static bool IsSyncMode = false;
		// #end
        public UIRoot Root;

        /// <summary>
        /// Hidden in Awake while IsSyncMode is set and disabled by OnGameOver. ContainsGUI reacts
        /// to it only while its GameObject is active.
        /// </summary>
        public UIButton BtnPause;
		/// <summary>
		/// Its rect is hit-tested in ContainsGUI, but only against touches that ContainsTrack
		/// placed on no track, so the pause button shares the note touch path.
		/// </summary>
		public UIButtonCode BtnPauseCode;
		public UIButtonCode BtnAutoCode;
		public UIButtonCode BtnResetCode;
		public UIButtonCode BtnClearCode;
        
		/// <summary>
		/// Deactivated by the resume-countdown callbacks in OnClickContinue and OnClickAdContinue
		/// once their three seconds end.
		/// </summary>
		public UIPanel PopupPanel;
        /// <summary>
        /// Activated whenever a pause, game-over or continue popup opens. UpdateViewNotes checks
        /// its active flag so that music starting under an open popup starts paused.
        /// </summary>
        public com.quaretra.project.ngui.UICache PopupPanelObj;
		public com.quaretra.project.ngui.UICache PopupPause;
		/// <summary>
		/// Shown by OpenPausePopup in place of PopupPause when IsNetworkConnected reports no
		/// reachability.
		/// </summary>
		public com.quaretra.project.ngui.UICache PopupNetworkPause;
		/// <summary>
		/// Countdown popup shown for three seconds between a continue click and Resume.
		/// OpenPausePopup hides it and cancels its timer and beep if a pause arrives during the
		/// countdown.
		/// </summary>
		public com.quaretra.project.ngui.UICache PopupPauseContinue;
		/// <summary>
		/// While active, this popup blocks the pause button and AppSuspend's pause popup. Its
		/// activeInHierarchy flag also stops OnGameOver from running twice.
		/// </summary>
		public com.quaretra.project.ngui.UICache PopupGameOver;
		/// <summary>
		/// If Reset opened it, GameStart parks the state in Intro and Update starts play only once
		/// IsOpened turns false.
		/// </summary>
		public app.view.ingame.IngameThemeBonus PopupThemeBonus;
		public BoxCollider BtnPauseLeaveBox;
		public com.quaretra.project.ngui.UICache BtnPauseLeaveDisabled;
		/// <summary>
		/// Turned off in Start and not touched again by the code shown.
		/// </summary>
		public BoxCollider WaitCollider;
		/// <summary>
		/// The continue-offer popup shown by ShowContinuePopup. While it is active the pause button
		/// and AppSuspend's pause popup are suppressed.
		/// </summary>
		public com.quaretra.project.ngui.UICache PopupContinue;
		/// <summary>
		/// Text objects inside the continue popup; ShowContinuePopup fills them with localized
		/// strings looked up by id.
		/// </summary>
		public com.quaretra.project.ngui.UICache ContinueMessageText;
		public com.quaretra.project.ngui.UICache ExitMessageText;

		/// <summary>
		/// Set only by Reset. GameStart reads it to decide between the Intro state and starting at
		/// once.
		/// </summary>
		[HideInInspector] public bool IsUsingThemeBonus = false;
		/// <summary>
		/// PlaySfx indexes this list by INGAME_SFX, so entry i must be the sound for enum value i.
		/// LoadSfxs adds the built-in sounds in exactly that order.
		/// </summary>
		public FastArray<MiniAudioCS> PreloadedIngameSfxs;
		/// <summary>
		/// Every sequence event, indexed by event id. Sequencer.ViewEventList and
		/// LongNoteInfo.Create both index it that way, and Reset clears the first
		/// SequenceInfo.eventCount entries.
		/// </summary>
		[HideInInspector] public FastArray<Note> Notes;
		/// <summary>
		/// Rebuilt on every UpdateViewNotes call from the unjudged, on-screen notes inside
		/// TouchTrackArea. ContainsTrack searches only this list for auto-aim targets on the next
		/// frame.
		/// </summary>
		[HideInInspector] public CachedList<Note> BottomNotes;
		/// <summary>
		/// Long chains that have entered view. UpdateViewNotes draws their lines, auto-finishes
		/// them once the last note ends, and removes them from the list.
		/// </summary>
		[HideInInspector] public CachedList<LongNoteInfo> LongNotes;
		/// <summary>
		/// Pool of candidate gem notes. ResetSpecial copies all of them into SpecialNotesBuffer
		/// before it picks.
		/// </summary>
		[HideInInspector] public FastArray<Note> SingleNotes;
		/// <summary>
		/// Scratch list that ResetSpecial refills and DoGenerateSpecialNotes drains, so that no
		/// note receives two gem types.
		/// </summary>
		[HideInInspector] public CachedList<Note> SpecialNotesBuffer;
		/// <summary>
		/// Copied from the loaded data and zeroed by Unload.
		/// </summary>
		[HideInInspector] public int PlayNoteCount = 0;
		/// <summary>
		/// Lowest event id not yet ended. It is passed to Sequencer.ViewEvent and moves up by one
		/// only when the note with exactly this id ends, so it waits at the first unfinished note.
		/// </summary>
		[HideInInspector] public int BeforePlayStartEventId = 0;
		/// <summary>
		/// Sequencer context used by Note.Resync to convert seconds to ticks. Unload closes it.
		/// </summary>
		[HideInInspector] public SeqContext Context;
		[HideInInspector] public SeqSequencer Sequencer;
		/// <summary>
		/// Loaded music track. Its Info.secTimeLength bounds every start and resume position.
		/// </summary>
		[HideInInspector] public MiniAudioCS Audio;
		/// <summary>
		/// Not read or written anywhere in the shown code.
		/// </summary>
		[HideInInspector] public string AudioUri;
		/// <summary>
		/// Handle of the playing music, or -1 when none. Pause, Resume and UpdateAudioSync skip
		/// their work at -1, and Stop and Unload reset it to -1.
		/// </summary>
		[HideInInspector] public int AudioHandle;
		/// <summary>
		/// Set once the music has been started for this run, so it starts only once; Stop clears
		/// it.
		/// </summary>
		[HideInInspector] public bool IsAudioPlayStart = false;
		/// <summary>
		/// Sequence second at which the music began. AudioSyncSec subtracts it to map sequencer
		/// time onto track time.
		/// </summary>
		[HideInInspector] public float AudioStartSec = 0f;
		/// <summary>
		/// Loaded sequence header; Reset reads eventCount from it to know how many notes to clear.
		/// </summary>
		[HideInInspector] public SEQInfo SequenceInfo;
		/// <summary>
		/// Tempo used by LoadLastSetup for tickPerSec and secPerBeat.
		/// </summary>
		[HideInInspector] public SEQTempo Tempo;
		/// <summary>
		/// Ticks of look-ahead drawn on screen, set in LoadLastSetup. UpdateViewNotes asks for
		/// events up to tick plus this value.
		/// </summary>
		[HideInInspector] public int ViewDuration;
		/// <summary>
		/// Seconds of holding that earn one long-note combo step, computed in LoadLastSetup as one
		/// sixth of a beat.
		/// </summary>
		[HideInInspector] public float ComboDivision;
		
		/// <summary>
		/// Receives every drawing, effect, gauge and card call made by this view.
		/// </summary>
		public ingame.IngameRenderer Renderer;

		/// <summary>
		/// Rectangle in local UI space. Touches outside it never reach a track, and notes outside
		/// it never enter BottomNotes.
		/// </summary>
		public Rect TouchTrackArea;
		/// <summary>
		/// Per-layout hit rectangles assigned in the inspector. UpdateAutoPlay places synthetic
		/// touches at TouchTrackRects13Key positions, indexed by channel id.
		/// </summary>
		public BoxCollider2D[] TouchTrackRects4Key;
		public BoxCollider2D[] TouchTrackRects4KeySide;
		public BoxCollider2D[] TouchTrackRects7Key;
		public BoxCollider2D[] TouchTrackRects7KeySide;
		public BoxCollider2D[] TouchTrackRects13Key;
		public BoxCollider2D[] TouchTrackRects13KeySide;
		/// <summary>
		/// X centre of each channel, read by CheckJudgementByPosition. It is indexed by channel id,
		/// so it needs TRACK_MAX_NUM entries.
		/// </summary>
		public float[] TouchTrackCenter13Positions;
		/// <summary>
		/// Selected layout's colliders, chosen outside the shown code.
		/// </summary>
		[HideInInspector] public BoxCollider2D[] TouchTrackRectsSelected;
		[HideInInspector] public BoxCollider2D[] TouchTrackRectsSideSelected;
		/// <summary>
		/// Main hit rectangle per touch track. A touch inside rectangle i is placed on channel i *
		/// TouchTrackStride.
		/// </summary>
		[HideInInspector] public Rect[] TouchTrackRects;
		/// <summary>
		/// Side rectangles used only when no main rectangle matched. Index 0 maps to channel 0 and
		/// index 1 maps to channel TRACK_MAX_NUM - 1.
		/// </summary>
		[HideInInspector] public Rect[] TouchTrackSideRects;
		/// <summary>
		/// One TrackInfo per channel, created in Start. UpdateInputParse and UpdateAutoPlay write
		/// it; UpdateNoteJudgement, UpdateLongTouch and the renderer read it.
		/// </summary>
		[HideInInspector] public TrackInfo[] TouchTrackInfo;
		/// <summary>
		/// Per-channel flag cleared at the start of each input pass and set to 1 when a note on
		/// that channel is judged, so each channel is judged at most once per frame.
		/// </summary>
		[HideInInspector] public int[] TouchTrackJudgement;
		/// <summary>
		/// Multiplier from a touch-track index to a channel id. With a stride of 4, touch track 2
		/// maps to channel 8.
		/// </summary>
		[HideInInspector] public int TouchTrackStride;

		/// <summary>
		/// Play layout value; the shown code never reads it.
		/// </summary>
		[HideInInspector] public MODE Mode;
		/// <summary>
		/// Channel count; it sizes TouchTrackInfo, TouchTrackJudgement and the side-track mapping.
		/// </summary>
		public const int TRACK_MAX_NUM = 13;
		/// <summary>
		/// Per-channel touch state that UpdateInputParse and UpdateAutoPlay rebuild on every frame
		/// and that judgement reads in the same frame.
		/// </summary>
		public class TrackInfo
        {
			/// <summary>
			/// UseBegan, UseMoved and Use mean a finger is on the track (new press, slid in, held).
			/// End and Lost last one frame, because UpdateInput turns them back into Idle on the
			/// next frame. A fresh TrackInfo starts at None.
			/// </summary>
			public enum TRACK_STATE
            {
                None = -1,
                Idle,
                UseBegan,
                UseMoved,
                Use,
                Lost,
                End,
                UseOnetime,
            };

			public TRACK_STATE State;
			public IngameTouch Touch;

            public TrackInfo()
            {
                State = TRACK_STATE.None; 
                Touch = null;
            }

            /// <summary>
            /// Moves any state except None back to Idle and drops the touch; a track still at None
            /// stays None.
            /// </summary>
            public void Clear()
            {
                if (State != TRACK_STATE.None)
                {
                    State = TRACK_STATE.Idle;
                }
                Touch = null;
            }
        }

		public Transform TrackTransform;

		/// <summary>
		/// Preloaded session assets. Whenever IngameLoadingDatas.IsSucceed rejects them, the
		/// loaders fall back to built-in or test content.
		/// </summary>
		public app.view.ingame.IngameLoadingDatas LoadingDatas;
		/// <summary>
		/// Chooses the look-ahead length, the life-gauge tuning set and the test pattern.
		/// </summary>
		public DIFFICULT_MODE Difficult;

		// #define ($CARD)
		[HideInInspector] public FastArray<IngameCard> Cards;
		/// <summary>
		/// Order of card indices. CardFrontIndex, CardRearIndex and CardTempIndex read it
		/// cyclically with CardIndexer.
		/// </summary>
		[HideInInspector] public FastValueArray<int> CardRandomList;
		/// <summary>
		/// True while the renderer's card-change animation is playing. UpdateCard clears it and
		/// redraws the cards once IsPlayCardChangeEnd reports the end.
		/// </summary>
		[HideInInspector] public bool CardAnimation;
		/// <summary>
		/// Number of whole four-measure blocks played so far. CardIndexerPrev holds the last value
		/// acted on, so a change is detected only once.
		/// </summary>
		[HideInInspector] public int CardIndexer;
		[HideInInspector] public int CardIndexerPrev;
		// #end

		public int[] JudgementCount;
		/// <summary>
		/// Counts chain notes that were still unjudged when their chain ended without a miss; each
		/// of them receives an automatic Good.
		/// </summary>
		public int LongExceptCount;
		/// <summary>
		/// Gems collected per type; Reset zeroes them.
		/// </summary>
		[HideInInspector] public int GemNormalTouch;
		[HideInInspector] public int GemSpecialTouch;
		[HideInInspector] public int GemEve1Touch;
		[HideInInspector] public int GemEve2Touch;
		/// <summary>
		/// Gem types in the order they were collected. Its count minus one positions each new icon
		/// in ShowGemUI.
		/// </summary>
		[HideInInspector] public FastValueArray<int> GemList = new FastValueArray<int>(32);

		/// <summary>
		/// Up to two long chains held during the last UpdateViewNotes. The next UpdateGame checks
		/// them for a lifted touch and then clears them.
		/// </summary>
		private LongNoteInfo LongL;
		private LongNoteInfo LongR;
		/// <summary>
		/// Synthetic touches for auto play. They are never stored in Touches and are freed by
		/// setting OriginChannelId to -1.
		/// </summary>
		private IngameTouch AutoL = new IngameTouch(10001);
		private IngameTouch AutoR = new IngameTouch(10002);
		/// <summary>
		/// Notes positioned this frame. UpdateViewNotes draws them in reverse after it has drawn
		/// the long lines.
		/// </summary>
		private FastArray<Note> RenderNoteBuffer = new FastArray<Note>(1024);

        // #define ($NEWLOAD)
        public void SetLoadingDatas(app.view.ingame.IngameLoadingDatas datas)
        {
            // Must be set before Load, because every loader reads LoadingDatas.
            LoadingDatas = datas;
        }

        public void SetDifficult(DIFFICULT_MODE difficult)
        {
            Difficult = difficult;
        }

        /// <summary>
        /// Runs the loaders in a fixed order: cards, sounds, sequencer and notes, gem animations,
        /// then LoadLastSetup. LoadLastSetup needs Tempo, Difficult and the fever table from the
        /// earlier steps and sets IsLoaded, which lets Update leave Waiting.
        /// </summary>
        public void Load()
        {
			// The tool build always auto-plays and hides the background when nobody is logged in.
			if (this.IsToolVer)
            {
				this.IsAutoPlay = true;

                if (!IsLogin)
                {
					Renderer.BG.gameObject.SetActive(false);
                }
            }

			// #condition($CARD)
            LoadCard();
			// #end
			// #condition($SOUND)
			LoadSfxs(false);
			// #end

			LoadSequencer();
            // #condition($SPECIAL_NOTE)
            if (!IsSyncMode)
            {
				// Gem animations are skipped in sync mode, as are gem placements in Reset.
				LoadSpecialNoteAnim();
            }
			// #end
			LoadLastSetup();
        }

        // #condition($CARD)
        private void LoadCard()
        {
            // Successful preloading supplies the card order and the card and tier sprites.
            // Otherwise a random order of 3 to 6 cards is built and the sprites are loaded by
            // count.
            if (IngameLoadingDatas.IsSucceed(LoadingDatas))
            {
                CardRandomList = LoadingDatas.LoadedCardRandomList;
                Renderer.LoadCardSprites_FromLoadedData(LoadingDatas.LoadedCardAtlasSprites);
                Renderer.LoadTierSprites_FromLoadedData(LoadingDatas.LoadedTierAtlasSprites);
            }
            else
            {
                CardRandomList = new FastValueArray<int>(64);
                // Random.Range with int bounds excludes the upper bound, so iMax is 3 to 6 and the
                // list holds the values 0 to iMax - 1.
                for (int i = 0, iMax = UnityEngine.Random.Range(3, 7); i < iMax; i++)
                {
                    CardRandomList.Add(i);
                }
                // The comparer returns -1, 0 or 1 at random, which makes Sort shuffle the card
                // order.
                CardRandomList.Sort((int l, int r) => {
                    return UnityEngine.Random.Range(-1, 2);
                });

                Renderer.LoadCardSprites(CardRandomList.Count);
                Renderer.LoadTierSprites(CardRandomList.Count);
            }

            // #define ($CARDDATA)
            if (IsLogin && IngameView.EnableCardData)
            {
                // Logged-in play with card data enabled uses the loaded card list; every other
                // case builds an array with no card data.
                Cards = LoadingDatas.LoadedCardList;
            }
            else
            {
                // Sized to CardRandomList.Count so every index taken from CardRandomList is in
                // range. No card is filled in here.
                Cards = new FastArray<IngameCard>(CardRandomList.Count);
                Cards.Resize(CardRandomList.Count);
            }
            // #end
        }
		// #end

		// #condition($SOUND)
        private void LoadSfxs(bool isReload)
        {
            // A reload, or missing preloaded data, opens every built-in effect again. The Add
            // order must follow INGAME_SFX because PlaySfx indexes by that enum.
            if (isReload || !IngameLoadingDatas.IsSucceed(LoadingDatas))
            {
				PreloadedIngameSfxs = new FastArray<MiniAudioCS>((int)INGAME_SFX.MaxNum);
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_RAVE1), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_RAVE2), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_RAVE3), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_RAVE4), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_RAVEFAIL), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_PAUSE), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_RESUMEBEEP), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_SELECT), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_CANCEL), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_GAMEOVER), false));
				PreloadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(quaretra.project.app.control.AssetControl.PATH_BUILTIN_SOUNDFX + quaretra.project.app.control.AssetControl.SOUND_GEMOBTAIN), false));
            }
            else
            {
				// Otherwise the preloaded list is used directly, and Unload closes its entries
				// later.
				PreloadedIngameSfxs = LoadingDatas.LoadedIngameSfxs;
			}
        }
		// #end

        private void LoadSequencer()
        {
            // Copies everything the game loop needs from the loaded data. LoadTrackInfo(0) runs
            // after Sequencer is assigned and before the note lists.
            if (IngameLoadingDatas.IsSucceed(LoadingDatas))
            {
				Renderer.BG.mainTexture = (Texture) LoadingDatas.LoadedBG;
				Renderer.BG.isChanged = true;


                Audio = LoadingDatas.LoadedAudio;
                Context = LoadingDatas.LoadedContext;
                Sequencer = LoadingDatas.LoadedSequencer;

				this.LoadTrackInfo(0);

                Notes = LoadingDatas.LoadedNotes;
                BottomNotes = LoadingDatas.LoadedBottomNotes;
                LongNotes = LoadingDatas.LoadedLongNotes;
                SingleNotes = LoadingDatas.LoadedSingleNotes;
                // Capacity equals SingleNotes.Count because ResetSpecial copies every single note
                // into it.
                SpecialNotesBuffer = new CachedList<Note>(SingleNotes.Count);
                PlayNoteCount = LoadingDatas.LoadedPlayNoteCount;
                
                SequenceInfo = LoadingDatas.LoadedSequenceInfo;
                Tempo = LoadingDatas.LoadedTempo;

                // #define ($REFACTORING_DIFFICULT)
                Speed = LoadingDatas.LoadedSpeed;
                // #end

                Score = LoadingDatas.LoadedScore;
                // Fever thresholds, already scaled to this chart's note count by FeverTableData.
                FeverTable = LoadingDatas.LoadedFeverTable;
            }
            else
            { 
                // Test path used when nothing was preloaded.
                LoadSequencer_Test();
            }
        }

		// #condition($SPECIAL_NOTE)
        private void LoadSpecialNoteAnim()
        {
            // For each active gem slot, builds twelve animation names from the prefix "s", the
            // slot number plus one and an animation number plus one, then applies all slots
            // together. For example, slot 2 with animation value 4 yields "s35".
            if (LoadingDatas.LoadedGemData != null)
            {
                StringBuilder sb = null;
                for(int i = 0; i < LoadingDatas.LoadedGemData.Items.Length; i++)
                {
                    var item = LoadingDatas.LoadedGemData.Items[i];
                    if (item.isActive)
                    {
                        if (sb == null)
                        {
                            // One builder is reused across slots. Cutting Length back to the
                            // prefix length leaves only "s" before the slot number is appended.
                            sb = new StringBuilder("s", 16);
                        }
                        else
                        {
                            sb.Length = "s".Length;
                        }
                        sb.Append(item.slot + 1);
                        // End of the prefix and slot part. Length is reset to this after each
                        // suffix so every name shares it.
                        int fileNameEnd = sb.Length;
                        int[] animNumbers = item.animation;

                        // Twelve or more numbers give twelve names from the first twelve entries.
                        // A null or shorter array gives the name with suffix 1 for all twelve;
                        // slot 0 then gets "s11" everywhere.
                        if (animNumbers != null && animNumbers.Length >= 12)
                        {
                            int idx = 0;
                            string anim0 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim1 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim2 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim3 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim4 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim5 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim6 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim7 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim8 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim9 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim10 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;
                            string anim11 = sb.Append(animNumbers[idx++] + 1).ToString();
                            sb.Length = fileNameEnd;

                            Renderer.SetupSpecialNoteAnimations(item.slot,
                                anim0, anim1, anim2, anim3, anim4, anim5, anim6, anim7, 
                                anim8, anim9, anim10, anim11);
                        }
                        else
                        {
                            string anim = sb.Append(1).ToString();
                            sb.Length = fileNameEnd;
							Renderer.SetupSpecialNoteAnimations(item.slot,
                                anim, anim, anim, anim, anim, anim, anim, anim, anim, anim, anim, anim);
						}
					}
                }
                // Applied once after every slot has been configured.
                Renderer.ApplySpecialNoteAnimations();
            }
        }
        
        /// <summary>
        /// Clears the gem buffer, refills it with all single notes, then places the four gem types
        /// in order. Every pick removes its note from the buffer, so no note gets two types and
        /// later types get fewer notes once the pool runs out.
        /// </summary>
        private void ResetSpecial()
        {

            // Reseeds Unity's global random generator from the platform clock, so gem placement
            // differs between resets.
            UnityEngine.Random.seed = (int)seq.seq_platform_time_ms();
            
            SpecialNotesBuffer.Clear();
            for(int i = 0, iMax = SingleNotes.Count; i < iMax; i++)
            {
                SpecialNotesBuffer.AddLast(SingleNotes[i]);
            }

            // Counts come from the static GemNormalCount and related statics, which are zero by
            // default, so no gems are placed unless those statics are set.
            DoGenerateSpecialNotes(0, GemNormalCount);
            DoGenerateSpecialNotes(1, GemSpecialCount);
            DoGenerateSpecialNotes(2, GemEvent1Count);
            DoGenerateSpecialNotes(3, GemEvent2Count);
        }

        /// <summary>
        /// Picks count random notes from the buffer, marks each with the type and removes it. Once
        /// the buffer is empty, the remaining picks are skipped.
        /// </summary>
        private void DoGenerateSpecialNotes(int type, int count)
        {
            for(int i = 0; i < count; i++)
            {
                if (SpecialNotesBuffer.Count > 0)
                {
                    // Range(0, Count) never returns Count, so the walk along the linked list stays
                    // inside it.
                    int randomPick = UnityEngine.Random.Range(0, SpecialNotesBuffer.Count);
                    var node = SpecialNotesBuffer.First;

                    for(int j = 0; j < randomPick; j++)
                    {
                        node = node.Next;
                    }

                    node.Value.SetSpecial(type);
                    SpecialNotesBuffer.Remove(node);
                }
            }
        }
		// #end

        private void LoadTestUnity(out string patternUri, out string audioUri)
        {
            // Builds test paths under streaming assets. Easy, Normal and Hard pick the _4, _7 or
            // _13 pattern, and any other value falls back to _4.
            SetDifficult(TestKey);

            audioUri = UnityEngine.Application.streamingAssetsPath + "/test/music_ek_ove.a.bytes";
            string mainName = "music_ek_ove";
            switch (Difficult)
            {
                case DIFFICULT_MODE.Easy:
                    patternUri = UnityEngine.Application.streamingAssetsPath + "/test/" + mainName + "_4.seq";
                    break;
                case DIFFICULT_MODE.Normal:
                    patternUri = UnityEngine.Application.streamingAssetsPath + "/test/" + mainName + "_7.seq";
                    break;
                case DIFFICULT_MODE.Hard:
                    patternUri = UnityEngine.Application.streamingAssetsPath + "/test/" + mainName + "_13.seq";
                    break;
                default:
                    patternUri = UnityEngine.Application.streamingAssetsPath + "/test/" + mainName + "_4.seq";
                    break;
            }
        }
        
        // #define ($TOOLVER)
        private bool LoadFromTool(out string patternUri, out int startTick)
		{

			// A tool launch is recognized by exactly three command-line arguments: the executable,
			// the pattern path and a start tick.
			string[] args = System.Environment.GetCommandLineArgs();

			bool fromTool = (3 == args.Length);
			if (fromTool)
			{
				patternUri = args[1];
				// int.Parse throws if the third argument is not an integer.
				startTick = int.Parse(args[2]);


				// The tool runs in a fixed windowed resolution of 1136 by 640.
				Screen.SetResolution(568*2, 320*2, false);

				return true;

			}
			else
			{
				patternUri = null;
				startTick = 0;

				return false;
			}

		}
		// #end
        public bool IsLoadFromTool { get; private set; }

		// #define ($RESYNC)
		public void ResyncNotes()
        {
            // Recomputes every note's shifted seconds and ticks from the current sync and
            // calibration settings, which are read once before the loop.
            float noteSyncSec = NoteSyncSec;
            float calibrationSec = CalibrationSec;
            for (int i = 0, iMax = Notes.Count; i < iMax; i++)
            {
                Notes[i].Resync(Context, noteSyncSec, calibrationSec);
            }
        }
		// #end

        private void Play(float sec)
        {
            // Nothing can play without a loaded sequencer.
            if (this.Sequencer == null)
            {
                return;
            }

            // A positive start second seeks. The sequencer is updated at that time, the
            // previous-frame values are seeded from it, and UpdateViewNotes runs in seek mode, so
            // notes already passed become misses with no effects and nothing is drawn.
            if (0f < sec)
            {
                int tick;
                float tickReal;
                int tickRound;
                float beat01;
                float measure01;

                Sequencer.Sec = secPrev = sec;
                Sequencer.Update();
                tick = tickPrev = Sequencer.Tick;
                tickReal = tickRealPrev = (float)Sequencer.TickReal;
                // Rounds to the nearest tick: a tickReal of 12.6 gives 13.
                tickRound = tickRoundPrev = (int)(tickReal + 0.5);
                beat01 = beat01Prev = Sequencer.Beat01;
                measure01 = measure01Prev = Sequencer.Measure01;
                measurePrev = Sequencer.Measure;

                UpdateViewNotes(tick, tickReal, tickRound, sec, 0f, beat01, true);
            }
            else
            {
                // A zero or negative start plays from the beginning with zeroed previous-frame
                // values.
                tickPrev = tickRoundPrev = 0;
                tickRealPrev = secPrev = 0f;
                beat01Prev = measure01Prev = measurePrev = 0f;
            }

            // Called after the seek so playback continues from the position set above.
            this.Sequencer.Play();
        }

        public bool IsPaused { get; private set; }

        /// <summary>
        /// Pauses the sequencer and, when the music is in one of the states listed below, pauses it
        /// too and moves it to AudioSyncSec so Resume restarts in line with the notes. IsPaused
        /// blocks auto play.
        /// </summary>
        private void Pause()
        {
            if (Sequencer == null)
            {
                return;
            }

            Sequencer.Pause();

            if (AudioHandle != -1)
            {
                var state = MiniAudioCS.GetState(AudioHandle);
                if (state == 101 || state == 104 || state == 105)
                {
                    MiniAudioCS.Pause(AudioHandle);

					float audioSec = AudioSyncSec;
					MiniAudioCS.SetSecTime(AudioHandle, audioSec);
                }
            }

            IsPaused = true;
        }

        /// <summary>
        /// Restarts the sequencer and resumes the music only if its sync position lies before the
        /// end of the track and its state is 102. A full garbage collection then runs.
        /// </summary>
        public void Resume()
        {
            if (Sequencer == null)
            {
                return;
            }

            Sequencer.Play();


            if (AudioHandle != -1)
            {
                float audioSec = AudioSyncSec;

				// When the sequencer time has already passed the track length, the music stays
				// stopped.
				if (audioSec < Audio.Info.secTimeLength)
				{
					var state = MiniAudioCS.GetState(AudioHandle);
					if (state == 102)
					{

						MiniAudioCS.SetSecTime(AudioHandle, audioSec);
						MiniAudioCS.Resume(AudioHandle);
					}
				}
			}

            IsPaused = false;

            System.GC.Collect();
        }

        /// <summary>
        /// Sets Stopped, stops the music and the sequencer, and clears the audio start flag.
        /// AudioHandle goes back to -1, so Pause, Resume and UpdateAudioSync skip the audio from
        /// then on.
        /// </summary>
        public void Stop()
        {
            if (this.Sequencer == null)
            {
                return;
            }


            State = STATE.Stopped;

            if (AudioHandle != -1)
            {
                MiniAudioCS.Stop(AudioHandle);
                AudioHandle = -1;
            }
            IsAudioPlayStart = false;

            this.Sequencer.Stop();
        }

        /// <summary>
        /// Returns a loaded session to its start without reloading anything. It clears notes,
        /// places gems again, zeroes counts and lists, rewinds the sequencer tick, refills life,
        /// and resets score, combo, renderer, cards and the theme bonus popup. LoadLastSetup calls
        /// it last, after the gauge tuning and fever table are ready.
        /// </summary>
        public void Reset()
        {
            if (this.Sequencer == null)
            {
                return;
            }
            // Clearing a long-start note also clears its shared LongNoteInfo, as Note.Clear shows.
            for (int i = 0, iMax = this.SequenceInfo.eventCount; i < iMax; i++)
            {
                Notes[i].Clear();
            }

            // #condition($SPECIAL_NOTE)
            if (!IsSyncMode)
            {
                ResetSpecial();
            }
			// #end
			for (int i = 0, iMax = (int)JUDGEMENT.MaxNum; i < iMax; i++)
            {
                JudgementCount[i] = 0;
            }
            LongExceptCount = 0;
            GemNormalTouch = GemSpecialTouch = GemEve1Touch = GemEve2Touch = 0;
            GemList.Clear();
   
            // Both lists are rebuilt as notes come back into view.
            BottomNotes.Clear();
            LongNotes.Clear();

            // Rewinds only the tick. Play later sets the second for a seek, or starts from zero.
            Sequencer.Tick = 0;
            BeforePlayStartEventId = 0;
			
            // #define ($RESETGAUGE)
			CurrentLifeGauge = LifeGaugeMax;
			// A full gauge makes IsLifeMax true, so SetLifeGaugeState below enters fever Begin
			// rather than LifeGauge.
			CurrentLifeGaugeNormalized = 1f;

			// #define ($CARD)
			if (TestCardSytemValue)
			{
				// Test values let the card system be tried without card data.
				CurrentLifeGaugeCardPoint = this.TestLifeGaugePoint;
				CurrentCardPointValue = TestCardPoint;
			}
			else
			{
				CurrentLifeGaugeCardPoint = 0;
				CurrentCardPointValue = 0;
			}
			// #end
			SetLifeGaugeState();
			//#end
			Score.Reset();

            ComboCount = ComboCountMax = 0;
            // Drops any held chains remembered from the last run.
            LongL = LongR = null;
           
            Renderer.Clear();

			// #define ($TOPVIEW)
			Renderer.RenderTopView((int)Score.CurrentScore);
			// #end

			// #define ($CARD)
			CardAnimation = false;
            // Index 0 shows the first card block again; ResetCardImage and SetCardInfo redraw it.
            CardIndexerPrev = CardIndexer = 0;
            if (Cards != null)
            {
                ResetCardImage();
                SetCardInfo();
            }
			// #end

			if (EnableThemeBonus && !IsCustomMode && PopupThemeBonus.IsFirst)
            {
                // The popup opens only when theme bonus is enabled, custom mode is off and
                // PopupThemeBonus.IsFirst holds. GameStart then waits in Intro.
                IsUsingThemeBonus = true;
                if (IsUsingThemeBonus)
                {
                    PopupThemeBonus.Open(LoadingDatas.LoadedRaveBonus);
                }
            }
            else
            {
                IsUsingThemeBonus = false;
                // In every other case the popup is closed and play starts without the intro.
                PopupThemeBonus.Close();
            }
        }

        /// <summary>
        /// Pool of tracked fingers created in Awake and reused every frame, so the pool size limits
        /// how many fingers are followed at once.
        /// </summary>
        public FixedPool<IngameTouch> Touches { get; private set; }

		/// <summary>
		/// Getter with side effects that syncs the pool with Input touches for this frame. Existing
		/// entries are first marked for erasure. Each Unity touch then refreshes the entry with its
		/// finger id or takes a free slot. Entries not refreshed get Canceled once and are removed
		/// on the next frame, so a finger that vanished still reports an end.
		/// </summary>
		public FixedPool<IngameTouch> MakeIngameTouches
		{
			get
			{
				int iTouchCount = Input.touchCount;
				int iAreadyTouchCount = Touches.Count;
				
				// #define ($ANTIGC)
				for(int i = 0; i < iAreadyTouchCount; i++)
				{
					// Any entry still marked after the loop below was not reported by Input this
					// frame.
					Touches[i].EraseMask = true;
				}
				// #end

				for (int i = 0; i < iTouchCount; i++)
				{
					var tiTouchI = Input.GetTouch(i);
					var phase = tiTouchI.phase;
					IngameTouch it = null;
					if (phase == TouchPhase.Began)
					{
						// A press with no free slot is dropped for this frame. Its later phases
						// can still claim a slot in the branch below.
						if (0 < Touches.FreeCount)
						{
							it = Touches.Alloc();

							it.Reset();
							it.Id = tiTouchI.fingerId;
							it.Pos = NGUIPosition.TouchPosToNGUILocalPos(tiTouchI.position);
							it.Phase = phase;
                            it.EraseMask = false;
						}
					}
					else
					{
						int findId = tiTouchI.fingerId;
						for(int j = 0; j < iAreadyTouchCount; j++)
						{
							if (findId == Touches[j].Id)
							{
								it = Touches[j];
								break;
							}
						}

						if (it != null)
						{
							it.Pos = NGUIPosition.TouchPosToNGUILocalPos(tiTouchI.position);
							it.Phase = phase;
                            it.EraseMask = false;
						}
						else
						{
							// A finger that is already moving but has no entry, such as one
							// dropped for lack of space, is adopted as a new press.
							if (0 < Touches.FreeCount)
							{
								it = Touches.Alloc();

								it.Reset();
								it.Id = tiTouchI.fingerId;
								it.Pos = NGUIPosition.TouchPosToNGUILocalPos(tiTouchI.position);
								it.Phase = TouchPhase.Began;
                                it.EraseMask = false;
							}
						}
					}
				}

                // #define ($ANTIGC)
                for (int i = iAreadyTouchCount - 1; 0 <= i; i--)
                {
                    // Walks backwards so RemoveAt does not shift entries still to be visited. Only
                    // entries that existed before this frame are examined, and an entry is removed
                    // on the frame after it reached Ended or Canceled.
                    if (Touches[i].EraseMask)
                    {
                        var it = Touches[i];
                        if (it.Phase != TouchPhase.Ended && it.Phase != TouchPhase.Canceled)
                        {
                            it.Phase = TouchPhase.Canceled;
                        }
                        else
                        {
                            Touches.RemoveAt(i);
                        }
                    }
                }
                // #end

                return Touches;
			}
		}

		/// <summary>
		/// Decides which channel a touch is on this frame and returns whether it hit a track or an
		/// auto-aim target. A fresh press aims at the best unjudged start or single note it covers
		/// in BottomNotes, and a held touch can only re-aim at its own chain's next middle or end
		/// note. ChannelId prefers the aim, so a touch slightly off a track still hits the note it
		/// covers.
		/// </summary>
		private bool ContainsTrack(IngameTouch it, float sec)
		{

			// Saved before anything changes, so UpdateInputParse can tell when the touch has moved
			// to another channel.
			it.OldChannelId = it.ChannelId;

			var cTouch = it.Pos;
			if (TouchTrackArea.Contains(cTouch))
			{
				bool isIntoAutoAim = false;
				if (it.Phase == TouchPhase.Began || it.Phase == TouchPhase.Moved || it.Phase == TouchPhase.Stationary)
				{
						if (0 < BottomNotes.Count)
						{
							if (it.Phase == TouchPhase.Began)
							{
								for (var ni = BottomNotes.First; ni != null; ni = ni.Next)
								{
									Note note = ni.Value;
									if (note.Judge == JUDGEMENT.None)
									{
										// A fresh tap can only lock onto long starts and single
										// notes, never onto long middle or end notes.
										if (note.IsLongStart || !note.IsLongNote)
										{
											if (note.TouchRect2d.Contains(cTouch))
											{
												if (note == it.AutoAimNote)
												{
													isIntoAutoAim = true;
												}
												else
												{
													// distSq holds the plain distance from note centre
													// to touch, the same measure UpdateInput stores in
													// AutoAimDistance.
													float distSq = (note.Pos2d - cTouch).magnitude;

													// Priority order: take the note when nothing is
													// aimed or the aimed note has ended or been judged;
													// otherwise when it has a larger Pos01 than the
													// aimed note; otherwise when it is closer than the
													// current aim.
													if (it.AutoAimChannelId == -1
														|| (it.AutoAimNote != null && (it.AutoAimNote.IsEnd || it.AutoAimNote.Judge != JUDGEMENT.None)))
													{
														it.SetAutoAim(note.ChannelId, distSq, note);
														isIntoAutoAim = true;
													}
													else if (it.AutoAimNote != null && it.AutoAimNote.Pos01 < note.Pos01)
													{
														it.SetAutoAim(note.ChannelId, distSq, note);
														isIntoAutoAim = true;
													}
													else if (it.AutoAimDistance > distSq)
                                                    {
                                                        it.SetAutoAim(note.ChannelId, distSq, note);
                                                        isIntoAutoAim = true;
													}
												}
											}
										}
									}
								}
							}
							else
							{
								for (var ni = BottomNotes.First; ni != null; ni = ni.Next)
								{
									Note note = ni.Value;
									// A held touch may only follow its own chain, onto the current
									// note or the one after it. The next note must already be
									// inside its front window, meaning GetRateLong is positive.
									if (note.Judge == JUDGEMENT.None && !note.IsLongStart && note.IsLongNote && !note.LongInfo.IsMiss &&
										note.LongInfo.Current != null && (note.LongInfo.Current == note || note.LongInfo.Current.LongNext == note) &&
										(note.LongInfo.Current == note || 0 < GetRateLong(sec, note.LongInfo.Current.LongNext.SecCali)) &&
										note.LongInfo.Touch == it && note.TouchRect2d.Contains(cTouch))
									{
										if (note == it.AutoAimNote)
										{
											isIntoAutoAim = true;
										}
										else
										{
											float distSq = (note.Pos2d - cTouch).magnitude;

											if (it.AutoAimChannelId == -1
												|| (it.AutoAimNote != null && (it.AutoAimNote.IsEnd || it.AutoAimNote.Judge != JUDGEMENT.None)))
											{
												it.SetAutoAim(note.ChannelId, distSq, note);
												isIntoAutoAim = true;
											}
											else if (it.AutoAimDistance > distSq)
                                            {
                                                it.SetAutoAim(note.ChannelId, distSq, note);
                                                isIntoAutoAim = true;
											}
										}
									}
								}
							}
						}
					
				}
				else
				{
					if (it.IsAlreadyAutoAim && (it.Phase == TouchPhase.Moved || it.Phase == TouchPhase.Stationary))
					{
						if (it.OriginChannelId != -1 && TouchTrackRects[it.OriginChannelId / TouchTrackStride].Contains(cTouch))
                        {
                            isIntoAutoAim = true;
                        }
					}
				}

				// Raw channel from the first main rectangle that holds the touch; with a stride of
				// 4, rectangle 2 gives channel 8.
				int iChannelInst = -1;
				for (int i = 0; i < TouchTrackRects.Length; i++)
				{
					if (TouchTrackRects[i].Contains(cTouch))
					{
						iChannelInst = (i * TouchTrackStride);
						break;
					}
				}
				// Side areas beside the outer tracks map to the first and last channel.
				if (iChannelInst == -1)
				{
					if (TouchTrackSideRects[0].Contains(cTouch))
					{
						iChannelInst = 0;
					}
					else if (TouchTrackSideRects[1].Contains(cTouch))
					{
						iChannelInst = TRACK_MAX_NUM - 1;
					}
				}
				// Without an aim, the raw channel is stored directly. With an aim, moving to
				// another raw channel keeps the aim only while the touch is still on the aimed
				// note.
				if (!it.IsAlreadyAutoAim)
				{
					it.OriginChannelId = iChannelInst;
				}
				else
				{
					if (it.OriginChannelId != iChannelInst)
					{
						if (!isIntoAutoAim)
						{
							it.ClearAutoAim();
                        }
						it.OriginChannelId = iChannelInst;
					}
				}

				// True when the touch is on some track or on its aimed note; a false result sends
				// it to ContainsGUI.
				return (iChannelInst != -1) || isIntoAutoAim;
			}

			// Outside the play area the touch loses both aim and channel, so ChannelId becomes -1.
			it.ClearAutoAim();
			it.OriginChannelId = -1;
			
			return false;
		}
        
		/// <summary>
		/// With tracks enabled, one-frame End and Lost states fall back to Idle and the judgement
		/// flags clear; then touches are refreshed and each is routed to track parsing or to the
		/// pause button, and auto play releases its synthetic touches. With tracks disabled, every
		/// track not at None becomes Lost, except that End or Lost becomes Idle.
		/// </summary>
		private void UpdateInput(bool trackEnabled, float sec)
		{
			if (trackEnabled)
			{
				for (int iTrack = 0, iTrackMax = TouchTrackInfo.Length; iTrack < iTrackMax; iTrack++)
				{
					if (TouchTrackInfo[iTrack].State == TrackInfo.TRACK_STATE.End ||
							TouchTrackInfo[iTrack].State == TrackInfo.TRACK_STATE.Lost)
					{
						TouchTrackInfo[iTrack].State = TrackInfo.TRACK_STATE.Idle;
					}

					TouchTrackJudgement[iTrack] = 0;
				}


				var tTouchs = MakeIngameTouches;

                for (int i = 0, iMax = tTouchs.Count; i < iMax; i++)
                {
                    IngameTouch it = tTouchs[i];
					if (it.AutoAimNote != null)
					{
						// Both the note and the finger move, so the distance to the aimed note is
						// refreshed before ContainsTrack compares it with other candidates.
						it.AutoAimDistance = (it.AutoAimNote.Pos2d - it.Pos).magnitude;
					}


                    if (ContainsTrack(it, sec))
                    {
                        UpdateInputParse(it);
                    }
                    else
                    {
						ContainsGUI(it);
                    }

                    // A touch is new only during its first pass.
                    it.IsNew = false;
                }

                // Synthetic touches pressed by UpdateAutoPlay during the previous UpdateViewNotes
                // are released here as Ended, which marks their tracks End. Clearing
                // OriginChannelId frees them for the next due notes.
                if (IsAutoPlay)
                {
					AutoL.Phase = TouchPhase.Ended;
                    AutoR.Phase = TouchPhase.Ended;
                    UpdateInputParse(AutoL);
                    UpdateInputParse(AutoR);

                    AutoL.OriginChannelId = -1;
                    AutoR.OriginChannelId = -1;
                    AutoL.IsNew = AutoR.IsNew = false;
                }
			}
			else
			{
				for (int iTrack = 0, iTrackMax = TouchTrackInfo.Length; iTrack < iTrackMax; iTrack++)
				{
					if (TouchTrackInfo[iTrack].State != TrackInfo.TRACK_STATE.None)
					{
						if (TouchTrackInfo[iTrack].State == TrackInfo.TRACK_STATE.End ||
							TouchTrackInfo[iTrack].State == TrackInfo.TRACK_STATE.Lost)
						{
							TouchTrackInfo[iTrack].State = TrackInfo.TRACK_STATE.Idle;
						}
						else
						{
							TouchTrackInfo[iTrack].State = TrackInfo.TRACK_STATE.Lost;
						}
					}

					TouchTrackJudgement[iTrack] = 0;
				}
			}
        }

        /// <summary>
        /// Turns one touch's phase, its channel and its previous channel into track states. Began
        /// claims the new track as UseBegan. Moved or Stationary give Use on the same track, or
        /// UseMoved on a new one, only if the touch already held a track. Ended or Canceled give
        /// End. A track the touch left becomes Lost, or End when the touch ends, and loses the
        /// touch.
        /// </summary>
        private void UpdateInputParse(IngameTouch it)
        {
            int trackId = it.ChannelId;
            int trackIdOld = it.OldChannelId;

            TrackInfo trackInfo = trackId != -1 ? TouchTrackInfo[trackId] : null;
            TrackInfo trackInfoOld = trackIdOld != -1 ? TouchTrackInfo[trackIdOld] : null;

            switch (it.Phase)
            {
                case TouchPhase.Began:
                {
                    if (trackId != -1)
                    {
                        trackInfo.State = TrackInfo.TRACK_STATE.UseBegan;
                        trackInfo.Touch = it;
                    }
                    if (trackIdOld != -1 && trackIdOld != trackId)
                    {
                        if (trackInfoOld.State != TrackInfo.TRACK_STATE.End)
                        {
                            trackInfoOld.State = TrackInfo.TRACK_STATE.Lost;
                        }
                        trackInfoOld.Touch = null;
                    }
                }
                    break;

                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                {
                    if (trackId != -1)
                    {
                        // Sliding in from outside any track does not claim the track; the touch
                        // must already be holding one, or the target track must already be in Use.
                        if (trackInfo.State == TrackInfo.TRACK_STATE.Use || (trackIdOld != -1 && (
                            trackInfoOld.State == TrackInfo.TRACK_STATE.Use || trackInfoOld.State == TrackInfo.TRACK_STATE.UseBegan || trackInfoOld.State == TrackInfo.TRACK_STATE.UseMoved)))
                        {
                            if (trackIdOld != trackId)
                            {
                                trackInfo.State = TrackInfo.TRACK_STATE.UseMoved;
                            }
                            else
                            {
                                trackInfo.State = TrackInfo.TRACK_STATE.Use;
                            }
                            trackInfo.Touch = it;
                        }
                    }
                    if (trackIdOld != -1 && trackIdOld != trackId)
                    {
                        // A track that already ended this frame keeps End rather than being
                        // downgraded to Lost.
                        if (trackInfoOld.State != TrackInfo.TRACK_STATE.End)
                        {
                            trackInfoOld.State = TrackInfo.TRACK_STATE.Lost;
                        }
                        trackInfoOld.Touch = null;
                    }
                }
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                {
                    if (trackId != -1)
                    {
                        trackInfo.State = TrackInfo.TRACK_STATE.End;
                        trackInfo.Touch = null;
                    }
                    if (trackIdOld != -1 && trackIdOld != trackId)
                    {
                        trackInfoOld.State = TrackInfo.TRACK_STATE.End;
                        trackInfoOld.Touch = null;
                    }
                }
                    break;
            }
        }

		private void PreUpdateAutoAim(int tick, float tickReal, int tickRound)
        {
            if (this.Sequencer == null)
            {
                return;
            }           
        }

        /// <summary>
        /// Marks a note Miss, which for a long note misses every unjudged note in its chain, and
        /// resets the combo. With effects on, it hides the guide and, unless the chain had already
        /// missed, applies the gauge penalty, judgement text and shake.
        /// </summary>
        private void OnMiss(Note note, int tick, bool isEffect)
        {
            // Read before SetJudgement sets LongInfo.IsMiss, so only the first miss of a chain
            // shows its effects.
            bool hideEffect = !note.IsLongNote || !note.LongInfo.IsMiss;

            note.SetJudgement(this, 0f, JUDGEMENT.Miss, tick);

            ComboCount = 0;

            if (isEffect)
            {
                Renderer.HideNoteGuide(note);

                if (hideEffect)
                {
					// #define ($GAUGE)
					if (EnableRaveAndGauge)
					{
						CalcLifeAndFeverState(note.Judge);
					}
					// #end
					// #define ($JUDGEMENT)
					if (EnableMiss && EnableJudgement)
					{
						Renderer.RenderJudgement(note, ComboCount, true);
					}
					// #end
					// #define ($MISS)
					if (EnableMiss)
					{
						Renderer.PlayMissShake();
					}
					// #end
					// #define ($GAUGE)
					if (EnableRaveAndGauge)
					{
						Renderer.RenderFeverAndLifeGauge(CurrentFeverIndex, CurrentGaugeNormalized, false);
					}
					// #end
				}
            }
        }

        /// <summary>
        /// Core of each frame. It asks the sequencer for events from BeforePlayStartEventId up to
        /// tick plus ViewDuration. For each event not yet ended it registers long chains entering
        /// view, runs auto play, misses late notes, positions and judges visible notes, updates
        /// combo, score and effects, starts the music at the first object-id-1 note and ends
        /// finished notes. It then walks the long chains, draws the collected notes, and refreshes
        /// the long coolbomb and top score. In seek mode nothing is drawn and misses show no
        /// effects.
        /// </summary>
        private void UpdateViewNotes(int tick, float tickReal, int tickRound, float sec, float deltaSec, float beat01, bool isSeek)
        {
            if (Sequencer == null)
            {
                return;
            }

            // Example: at tick 960 with a ViewDuration of 1920, events up to tick 2880 are
            // requested.
            int tickEnd = ViewDuration + tick;
            float tickRealEnd = ViewDuration + tickReal;

            // Cleared here so that next frame's ContainsTrack sees only notes still waiting for
            // judgement on screen.
            BottomNotes.Clear();

            bool isLongUpdated = false;
            bool isEffectPlay = false;
            LongL = LongR = null;

			// ViewEvent fills Sequencer.ViewEventList with indices into Notes. When it returns
			// false the event loop is skipped, but the long-chain walk and drawing below still
			// run.
			bool cond = Sequencer.ViewEvent(0, tickEnd, false, BeforePlayStartEventId);

			if (cond)
            {
                RenderNoteBuffer.Clear();
                for (int i = 0; i < Sequencer.ViewEventList.Count; i++)
                {
					int index = Sequencer.ViewEventList[i];
					Note note = Notes[index];
					// Ended notes do no work but still advance the start id, so later queries
					// begin after them.
					if (note.IsEnd)
					{
						if (BeforePlayStartEventId == note.Id)
						{
							BeforePlayStartEventId++;
						}
					}
					else
					{
						bool endFlag = false;

						if (note.IsPlayNote)
						{
							// When a note is first seen, a long start registers its chain. A later
							// chain note seen before its start registers the chain and marks the
							// start viewed, so each chain is added only once.
							if (!note.IsView)
							{
								note.IsView = true;

								if (note.IsLongStart)
								{
									LongNotes.AddLast(note.LongInfo);
								}
								else
								{
									if (note.IsLongNote && !note.LongInfo.Start.IsView)
									{
										note.LongInfo.Start.IsView = true;
										LongNotes.AddLast(note.LongInfo);
									}
								}
							}
							// Runs before the judgement below, so the track state that auto play
							// sets is seen by this note's own UpdateNoteJudgement in the same
							// pass.
							if (!IsPaused && IsAutoPlay)
							{
								UpdateAutoPlay(note, tick);
							}

							// Late-miss windows. A single note with SecCali 10.0 misses once sec
							// passes 10.3 with the default 0.3 s rear window. Middles use the long
							// window and chain ends use the long-end window.
							if (note.Judge == JUDGEMENT.None)
							{
								if (note.IsLongEnd)
								{
									endFlag = sec > note.SecCali + SEC_JUDGEMENT_REAR_LONGEND;
								}
								else
								{
									if (note.IsLongMiddle)
									{
										endFlag = sec > note.SecCali + SEC_JUDGEMENT_REAR_LONG;
									}
									else
									{
										endFlag = sec > note.SecCali + SEC_JUDGEMENT_REAR;
									}
								}
							}
							if (endFlag)
                            {
                                OnMiss(note, tick, !isSeek);
                            }

							bool isViewedNote = false;
							bool isFirstNote = false;
                            // Only live notes outside a seek are positioned and collected for
                            // drawing. They count as viewed when not missed, when a long note is
                            // the chain start, the current note or the one right after it, and
                            // once PosCali01 passes 0.7.
                            if (!endFlag && !isSeek)
                            {
								Renderer.UpdateNotePosition(note, tickRealEnd, ViewDuration);


								RenderNoteBuffer.Add(note);
								isFirstNote = note.IsFirst;
                                isViewedNote = (JUDGEMENT.Miss != note.Judge);
                                if (note.IsLongNote)
                                {
                                    isViewedNote &= note.IsLongStart || note.IsLongCurrent || (note.LongInfo.Current != null && note.LongInfo.Current.LongNext == note);
                                }
                                isViewedNote &= (0.7f < note.PosCali01);
                            }
                            if (isViewedNote)
							{
								int longHitCount = 0;
								JUDGEMENT judgeOld = note.Judge;
							   
								if (note.Judge == JUDGEMENT.None)
								{
									// For an unjudged note, true means a touch judged it this
									// frame.
									endFlag = UpdateNoteJudgement(tick, sec, note);
									if (endFlag)
									{
										// Each judged note is worth one combo step.
										longHitCount = 1;
										if (JUDGEMENT.Miss < note.Judge)
										{
											if (note.IsLongNote)
											{
												isLongUpdated = true;
											}
											else
											{
												// Only a successful hit on a single gem note counts
												// the gem, shows its icon and plays the pickup
												// sound.
												if (note.IsSpecial)
												{
													switch (note.SpecialType)
													{
														case 0: GemNormalTouch++; break;
														case 1: GemSpecialTouch++; break;
														case 2: GemEve1Touch++; break;
														case 3: GemEve2Touch++; break;
													}
													GemList.Add(note.SpecialType);

													// When the gem data has no entry for this type, the
													// icon gets no effect.
													var item = app.view.ingame.IngameLoadingGemData.Instance.Find(note.SpecialType);
													Renderer.ShowGemUI(note.SpecialType, GemList.Count - 1,
														(app.view.ingame.IngameRenderer.GEM_EFFECT_TYPE)(item != null ? item.iconEffectType : (int)app.view.ingame.IngameRenderer.GEM_EFFECT_TYPE.NONE));
													PlaySfx(INGAME_SFX.GEMOBTAIN);
												}
											}
										}
									}
								}
								else if (note.IsLongCurrent && JUDGEMENT.Miss != note.Judge)
								{
									// The chain's current note earns combo steps while it is held.
									// A result of -1 means nothing is held, and 0 means held
									// without a full step yet.
									longHitCount = UpdateLongTouch(tick, sec, deltaSec, note.LongInfo);
									isLongUpdated |= (-1 < longHitCount);
									// Once any long update has happened this frame, up to two
									// chains are kept in LongL and LongR for the long coolbomb and
									// for next frame's release check; further chains are not kept.
									if (isLongUpdated)
                                    {
                                        if (LongL == null)
                                        {
                                            LongL = note.LongInfo;
                                        }
										else if(LongR == null)
                                        {
                                            LongR = note.LongInfo;
                                        }
									}
								}

								// A judgement that changed during this pass means the note was
								// just judged.
								bool isComboUpdated = (judgeOld != note.Judge);

								// Effects play for a first hit, a fresh judgement, any single
								// note, or a long chain that has never been released or missed.
								bool isEffectStart = (isFirstNote || isComboUpdated || !note.IsLongNote || (!note.LongInfo.IsReleasedEvenOnce && !note.LongInfo.IsMissEvenOnce));
							  
								if (endFlag || isComboUpdated ||
									(0 < longHitCount && note.IsLongCurrent))
								{
									// #define ($GUIDE)
									if (note.NoteType != Note.NOTE_TYPE.Long)
									{
										Renderer.HideNoteGuide(note);
									}
									// #end

									if (0 < longHitCount)
                                    {
                                        // A chain that was released or missed earlier keeps
                                        // earning nothing, so its combo stays frozen.
                                        if (isEffectStart)
                                        {
                                            ComboCount += (uint)(0 < longHitCount ? longHitCount : 0);
                                            if (ComboCountMax < ComboCount)
                                            {
                                                ComboCountMax = ComboCount;
                                            }
                                        }
                                        
                                        // isFirstNote was read before judgement cleared IsFirst,
                                        // so score is added only once per note.
                                        if (isFirstNote)
                                        {
                                            Score.AddScore(note.Judge);
                                        }

                                        // At fever level Fever or above, which has index 2 and up,
                                        // the top view shows the pending rave bonus, never less
                                        // than 1.
                                        if (EnableRaveFx && 2 <= (int)CurrentFeverState)
                                        {
                                            uint raveBonus = (uint)UnityEngine.Mathf.Max((int)Score.CurrentRaveBonus, 1);
                                            Renderer.SetTopRaveBonus(raveBonus);
                                        }

										if (isFirstNote || isComboUpdated || note.Judge != JUDGEMENT.Miss)
										{

											if (isEffectStart)
											{
												// #define ($JUDGEMENT)
												if (EnableJudgement)
												{
													Renderer.RenderJudgement(note, ComboCount, isFirstNote);
												}
												// #end

												if (isFirstNote)
												{
													// #define ($CARDBONUS)
													if (EnableCardBonus)
													{
														Renderer.RenderCardBonus(note, (uint)Score.CurrentCardBonus);
													}
													// #end
													// #define ($GAUGE)
													if (EnableRaveAndGauge)
													{
														CalcLifeAndFeverState(note.Judge);
														Renderer.RenderFeverAndLifeGauge(CurrentFeverIndex, CurrentGaugeNormalized, false);
													}
													// #end
												}
											}

											if (note.Judge != JUDGEMENT.Miss)
											{
												// #define ($COOLBOMB)
												if (EnableCoolbomb)
												{
													Renderer.RenderCoolbomb(note, isFirstNote);
												}
												// #end
												if (note.IsLongNote && note.LongInfo.IsMiss)
												{
													// A good hit after a chain miss clears the active
													// miss flag but keeps IsMissEvenOnce.
													note.LongInfo.IsMiss = false;
												}
											}
										}

										isEffectPlay = true;
									}
								}
								else
								{
									// A note not yet judged shows its guide and, when inside the
									// play area, becomes an auto-aim candidate for the next frame.
									if (JUDGEMENT.None == note.Judge)
									{
										if (note.NoteType != Note.NOTE_TYPE.Long)
										{
											// #define ($GUIDE)
											if (EnableNoteGuide)
											{
												Renderer.RenderNoteGuide(note);
											}
											// #end
										}
										if(this.TouchTrackArea.Contains(note.Pos2d))
										{
											BottomNotes.AddLast(note);
										}
									}
								}
							}
						}
						else
						{
							// Events that are not play notes end once the sequencer passes their
							// end tick.
							endFlag = (note.TickEnd < tick);
						}

						// The first note with object id 1 that is reached starts the music at the
						// offset already elapsed. A note at 2.0 s reached at sec 2.05 starts
						// playback 0.05 s into the track.
						if(note.ObjectId == 1 && !IsAudioPlayStart && note.SecOrigin <= sec)
						{
							AudioStartSec = note.SecOrigin;
							this.IsAudioPlayStart = true;
							if (this.Audio != null)
							{
								float audioSec = sec - AudioStartSec;


								if (audioSec < Audio.Info.secTimeLength)
								{
									AudioHandle = Audio.Play(1f, 0.5f, audioSec, false);

									// When suspended or behind a popup, playback starts paused,
									// and a later Resume continues it.
									if (this.IsSuspended || this.PopupPanelObj.gameObject.activeSelf)
									{
										MiniAudioCS.Pause(AudioHandle);
									}
								}
							}
						}

						// A single note ends with its end flag; long notes end through the
						// chain-end rules below or the chain walk.
						if (!note.IsLongNote)
						{

							if (endFlag)
							{
								note.End();

								if (BeforePlayStartEventId == note.Id)
								{
									BeforePlayStartEventId++;
								}
							}

						}
						else
						{
							// A judged chain end finishes once it scrolls past 1.025. An unjudged
							// end is missed and finished at 1.5.
							if (note.IsLongEnd)
							{
								if (note.Judge != JUDGEMENT.None)
								{
									if (1.025f < note.Pos01)
									{
										note.End();
									}
								}
								else
								{
									if (1.5f < note.Pos01)
									{
										OnMiss(note, tick, !isSeek);
										note.End();
									}
								}
							}
						}
					}
				}
            }

            {
                // For each chain in view: once its last note has ended, every note is finished,
                // and unjudged ones become Miss when the chain missed, or Good at rate 0.1 counted
                // in LongExceptCount otherwise. Until then, lines are drawn from the start up to
                // the first note not yet viewed. Finished or null entries are removed by stepping
                // to the next node before Remove.
                var ln = LongNotes.First;

                while (ln != null)
                {
                    var li = ln.Value;
                    if (li != null)
                    {
                        var s = li.Start;
                        var l = li.Last;

                        for (; s != null; s = s.LongNext)
                        {
                            if (l.IsEnd)
                            {
                                if (s.Judge == JUDGEMENT.None)
                                {
                                    if (li.IsMiss)
                                    {
                                        s.SetJudgement(this, 0f, JUDGEMENT.Miss, tick);
                                    }
                                    else
                                    {
                                        s.SetJudgement(this, 0.1f, JUDGEMENT.Good, tick);
                                        LongExceptCount++;
                                    }
                                }
                                s.End();
								if (BeforePlayStartEventId == s.Id)
								{
									BeforePlayStartEventId++;
								}
                            }
                            else
                            {
                                if (s.IsView && s.HasLongLine)
                                {
                                    if (!isSeek)
                                    {
                                        Renderer.RenderLongLine(s, s.LongNext, beat01, li.IsMiss);
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }


                        if (l.IsEnd)
                        {
                            var ln_t = ln;
                            ln = ln.Next;

                            LongNotes.Remove(ln_t);
                        }
                        else
                        {
                            ln = ln.Next;
                        }
                    }
                    else
                    {
                        var ln_t = ln;
                        ln = ln.Next;

                        LongNotes.Remove(ln_t);
                    }
                }
            }

            // Drawn from the last collected note to the first.
            for (int ci = RenderNoteBuffer.Count - 1; ci >= 0; ci--)
            {
                Renderer.RenderNote(RenderNoteBuffer[ci], beat01);
            }

            if (!isSeek)
            {
                // #define ($COOLBOMB_LONG)
                if (EnableCoolbombLong)
                {
                    // A chain without a touch passes channel -1.
                    Renderer.RenderLongCoolbomb(isLongUpdated,
                        LongL != null && LongL.Touch != null ? LongL.Touch.ChannelId : -1,
                        LongR != null && LongR.Touch != null ? LongR.Touch.ChannelId : -1);
                }
                // #end

                if (isEffectPlay)
                {
                    // #define ($TOPVIEW)
                    if (EnableTopScore)
                    {
                        Renderer.RenderTopView((int)Score.CurrentScore);
                    }
                    // #end
                }
            }
        }

        /// <summary>
        /// Decides whether the channel's track state counts as a hit for this note type, then
        /// grades it by timing. Singles need a fresh press, and long starts a press or a slide-in;
        /// middles and ends depend on whether the chain missed or was released. GetRate gives 1 at
        /// the note time and falls to 0 at the window edge. A Perfect close enough to the channel
        /// centre becomes SuperPerfect.
        /// </summary>
        private bool UpdateNoteJudgement(int tick, float sec, Note note)
        {
            bool isHit = false;
            IngameTouch it = null;

            var info = TouchTrackInfo[note.ChannelId];
            switch (note.NoteType)
            {
                // Any unlisted type, including None, is judged like a single note.
                default:
                case Note.NOTE_TYPE.Default:
                {
                    isHit = TrackInfo.TRACK_STATE.UseBegan == info.State;
                    it = info.Touch;
                }
                break;

                case Note.NOTE_TYPE.LongStart:
                {
                    isHit = info.State == TrackInfo.TRACK_STATE.UseBegan || TrackInfo.TRACK_STATE.UseMoved == info.State;
                    it = info.Touch;
                }
                break;

                case Note.NOTE_TYPE.Long:
                // A missed chain can't score again, though its touch is still recorded.
                if (note.LongInfo.IsMiss)
                {
                    isHit = false;
                    it = info.Touch;
                }
                else if (note.LongInfo.IsReleased)
                {
                    // A released chain can be picked up again by touching the track. Its end can
                    // also be hit by releasing: with the default 0.3 s, from 0.225 s before the
                    // note onward.
                    if (note.Judge == JUDGEMENT.None)
					{
						if (info.State == TrackInfo.TRACK_STATE.End)
						{
							if (note.IsLongEnd)
							{
								isHit = SEC_JUDGEMENT_FRONT_LONGEND * 0.75f >= note.SecCali - sec;
							}
						}
						else
						{
							isHit = info.State == TrackInfo.TRACK_STATE.UseBegan || info.State == TrackInfo.TRACK_STATE.UseMoved || TrackInfo.TRACK_STATE.Use == info.State;
						}
                    }
                    it = info.Touch;
                }
                else 
                {
                    // Lost is accepted too, so a finger that slid off this frame still holds the
                    // chain.
                    if (info.State == TrackInfo.TRACK_STATE.UseBegan || info.State == TrackInfo.TRACK_STATE.UseMoved || info.State == TrackInfo.TRACK_STATE.Use || info.State == TrackInfo.TRACK_STATE.Lost)
                    {
                        // Notes on the same tick in a slide count as hit whenever the track is
                        // held; the rate below still decides the grade.
                        if (note.IsLongSlide)
                        {
                            isHit = true;
                        }
                        else
                        {
                            if (note.Judge == JUDGEMENT.None)
                            {
                                isHit = note.SecCali - SEC_JUDGEMENT_FRONT_LONG <= sec || note.SecCali + SEC_JUDGEMENT_REAR_LONG >= note.SecCali;
                            }
                            else
                            {
                                isHit = note.SecCali >= sec;
                            }
                        }
                        it = info.Touch;
                    }
                }
                break;
            }


            // Example with default windows: a tap 0.1 s early gives rate 1 - 0.1 / 0.3 = 0.67, a
            // Perfect; 0.25 s early gives about 0.17, a Good.
            if (isHit && TouchTrackJudgement[note.ChannelId] == 0)
			{
				bool isMissFake = false;
				float rate = note.IsLongEnd ? GetRateLongEnd(sec, note.SecCali) :
					note.IsLongMiddle ? GetRateLong(sec, note.SecCali) : GetRate(sec, note.SecCali);
				if (0f < rate)
				{
					if (note.NoteType == Note.NOTE_TYPE.Long || note.IsLongSlide)
					{
						if (info.State != TrackInfo.TRACK_STATE.End)
						{
							// After an earlier miss or release, the chain scores a fixed Good at
							// rate 0.1. Otherwise it inherits the previous note's rate.
							if (note.LongInfo.IsMissEvenOnce || note.LongInfo.IsReleasedEvenOnce)
							{
								rate = 0.1f;
								isMissFake = true;
							}
							else
							{
								if (note.LongPrev != null)
								{
									rate = note.LongPrev.JudgeRate;
								}
							}

							note.LongInfo.IsReleased = false;
						}
						else
						{
							// A release in the End state that reaches here marks the chain
							// released and gives the fixed Good.
							note.LongInfo.IsReleased = note.LongInfo.IsReleasedEvenOnce = true;
							rate = 0.1f;
						}
					}
				}


				if (0f < rate)
				{
					var judge = isMissFake ? JUDGEMENT.Good : CheckJudgementByTiming(rate);
                    if (judge != JUDGEMENT.None)
                    {
                        if (note.IsLongNote)
                        {
                            note.LongInfo.Touch = it;
                        }

                        // Blocks a second judgement on this channel during this frame.
                        TouchTrackJudgement[note.ChannelId] = 1;

                        // A middle note copies the previous note's grade when that note has one.
                        // Otherwise any grade other than Good is lowered to Good at rate 0.1.
                        if (note.IsLongMiddle && note.LongPrev != null)
                        {
                            if (!isMissFake && note.LongPrev.Judge != JUDGEMENT.None)
                            {
                                judge = note.LongPrev.Judge;
                            }
                            else if (judge != JUDGEMENT.Good)
                            {
                                judge = JUDGEMENT.Good;
                                rate = 0.1f;
                                isMissFake = true;
                            }
                        }
                        else if (judge == JUDGEMENT.Perfect && CheckJudgementByPosition(note.ChannelId, info))
                        {
                            // Position upgrade, applied only to non-middle notes judged Perfect.
                            judge = JUDGEMENT.SuperPerfect;
                            rate = 1f;
                        }

                        note.SetJudgement(this, rate, judge, tick); // #define ($EFFECT)

                        return true;
                    }
                }
            }

            return false;
        }

        // #define ($COOLBOMB_LONG)
        private int UpdateLongTouch(int tick, float sec, float deltaSec, LongNoteInfo longInfo)
        {
            // Counts combo steps for a held chain. The hold counts when any touch sits on any
            // channel in a held state, not only the chain's channel. Held time is added in units
            // of ComboDivision; whole units become steps and the fraction carries over. With
            // ComboDivision 0.1 s and a 0.25 s frame from zero, it returns 2 and keeps 0.5.
            int hitCount = 0;

            bool isHit = false;
            
            for (int ti = 0, tiMax = Touches.Count; ti < tiMax; ti++)
            {
                int iTouch = Touches[ti].ChannelId;

                if (0 <= iTouch && iTouch < TouchTrackInfo.Length)
                {
                    var info = TouchTrackInfo[iTouch].State;
                    if (info == TrackInfo.TRACK_STATE.Use || info == TrackInfo.TRACK_STATE.UseBegan || info == TrackInfo.TRACK_STATE.UseMoved)
                    {
                        isHit = true;
                        break;
                    }
                }
            }
             
			if (isHit)
			{
				longInfo.ComboDuration += deltaSec / this.ComboDivision;

				// Strictly greater than 1, so exactly one unit waits for the next frame.
				if (1f < longInfo.ComboDuration)
				{
					hitCount = (int)longInfo.ComboDuration;
					longInfo.ComboDuration -= hitCount;
				}
			}


			return isHit ? hitCount : -1;
        }
        // #end

        private void UpdateAutoPlay(Note note, int tick)
        {
            // A note whose tick has come and that is still unjudged is pressed with a free
            // synthetic touch, AutoL first and AutoR second. With both busy the note waits for a
            // later pass.
            bool isHit = false;
            TrackInfo.TRACK_STATE state = TrackInfo.TRACK_STATE.UseBegan;
            switch (note.NoteType)
            {
                case Note.NOTE_TYPE.Default:
                {
                    if (note.Judge == JUDGEMENT.None)
                    {
                        if (note.Tick <= tick)
                        {
                            isHit = true;
                            state = TrackInfo.TRACK_STATE.UseBegan;
                        }
                    }
                }
                break;

                case Note.NOTE_TYPE.LongStart:
                case Note.NOTE_TYPE.Long:
                {
                    if (note.Judge == JUDGEMENT.None)
                    {
                        if (note.Tick <= tick)
                        {
                            isHit = true;
                            state = TrackInfo.TRACK_STATE.UseBegan;
                        }
                    }
                }
                break;
            }

            if (isHit)
            {
                // A synthetic touch is free while its OriginChannelId is -1; UpdateInput frees
                // both every frame.
                var it = AutoL.OriginChannelId == -1 ? AutoL : AutoR.OriginChannelId == -1 ? AutoR : null;

                if (it != null)
                {
                    int trackId = note.ChannelId;

                    it.OriginChannelId = trackId;
					it.Phase = state == TrackInfo.TRACK_STATE.UseBegan ? TouchPhase.Began : TouchPhase.Moved;
                    // The touch sits at the 13-key rectangle of the channel, which
                    // CheckJudgementByPosition compares with the channel centre.
                    it.Pos = TouchTrackRects13Key[trackId].transform.localPosition;

                    // Setting the track directly lets the same UpdateViewNotes pass judge the
                    // note.
                    TouchTrackInfo[trackId].State = state;
                    TouchTrackInfo[trackId].Touch = it;
                }
            }
        }
        
        // #define ($CARD)
        private void UpdateCard(bool isPlaying, float measure, float sec)
        {
			// #condition($ACCEPTANCE)
			if (!EnableCardAction || !EnableCardChange)
			{
				// Either switch turned off stops card changes completely.
				return;
			}
			// #end

			if (Cards != null)
            {
                // When the change animation has finished, the images are redrawn for the new
                // index.
                if (CardAnimation)
                {
                    if (Renderer.IsPlayCardChangeEnd())
                    {
                        CardAnimation = false;
                        ResetCardImage();
                    }
                }
                if (isPlaying)
                {
                    // The card advances every four measures: measure 9.5 gives index 2.
                    CardIndexer = (int)(measure / 4f);

					if (CardIndexerPrev != CardIndexer)
                    {
                        CardIndexerPrev = CardIndexer;

                        CardAnimation = true;
                        SetCardInfo();
                        Renderer.PlayCardChange();
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends the front, rear and next card slots to the renderer with grade and level, using -1
        /// for a slot without a card.
        /// </summary>
        private void ResetCardImage()
        {
            int f, r, t;
            f = CardFrontIndex;
            r = CardRearIndex;
            t = CardTempIndex;
            
            var cf = Cards[f];
            var cr = Cards[r];
            var ct = Cards[t];
            int gf, gr, gt;
            int lf, lr, lt;
            gf = cf != null ? cf.Grade : -1;
            gr = cr != null ? cr.Grade : -1;
            gt = ct != null ? ct.Grade : -1;
            lf = cf != null ? cf.Level : -1;
            lr = cr != null ? cr.Level : -1;
            lt = ct != null ? ct.Level : -1;
            Renderer.ResetCardImage(f, gf, lf, r, gr, lr, t, gt, lt);
        }

		/// <summary>
		/// Card point value used by ScoreData.CalcNoteScore. It is static, so every session shares
		/// it.
		/// </summary>
		public static int CurrentCardPointValue;
		public static int CurrentCardTier = 0;
        public int TestCardPoint = 50;

        /// <summary>
        /// Reads CardRandomList cyclically. With 4 cards and CardIndexer 5, front is entry 1, rear
        /// entry 2 and temp entry 3.
        /// </summary>
        public int CardFrontIndex
        {
            get { return CardRandomList[CardIndexer % CardRandomList.Count]; }
        }

        public int CardRearIndex
        {
            get { return CardRandomList[(CardIndexer + 1) % CardRandomList.Count]; }
        }

        public int CardTempIndex
        {
            get { return CardRandomList[(CardIndexer + 2) % CardRandomList.Count]; }
        }

        /// <summary>
        /// Makes the front card active: its grade becomes the tier, the score switches member, and
        /// its score and energy become the card point values used by scoring and the gauge. A
        /// missing card sets them to -1 for the tier and 0 for the points.
        /// </summary>
        private void SetCardInfo()
        {
            int front = CardFrontIndex;
            var tCard = Cards[front];
            int nextCardTier = tCard != null ? tCard.Grade : -1;
            CurrentCardTier = nextCardTier;
            Score.NextCard(CardFrontIndex);

            if (tCard != null)
            {
				CurrentCardPointValue = tCard.Score;
				CurrentLifeGaugeCardPoint = tCard.Energy;
            }
            else
            {
                CurrentCardPointValue = 0;
                CurrentLifeGaugeCardPoint = 0;
            }
            
			// #define ($TIER_COLOR)
			if (EnableCardAction)
            {
                Renderer.SetCardTierColor(nextCardTier);
            }
            // #end
            // #define ($TOPVIEW)
            if (EnableTopScore)
            {
                Renderer.RenderTopView((int)Score.CurrentScore);
            }
            // #end
        }
		// #end

        // #define ($GAUGE)
        // #define ($TESTDEV)
        public bool TestCardSytemValue = false;
		public int TestLifeGaugePoint = 100;
		// #end

		public static float CurrentLifeGauge;
        /// <summary>
        /// Life divided by LifeGaugeMax. IsLifeMax compares it exactly with 1.
        /// </summary>
        public static float CurrentLifeGaugeNormalized;
		/// <summary>
		/// Card energy that softens miss penalties and boosts recovery in CalcLifeAndFeverState.
		/// </summary>
		public static int CurrentLifeGaugeCardPoint;

		/// <summary>
		/// Life tuning per difficulty. LoadLastSetup copies one set into the instance fields below.
		/// </summary>
		public static float LifeGaugeMax = 100f;
		public static float LifeGaugeEasyPenalty = 10f;
		public static float LifeGaugeEasyRecover = 1f;
		public static float LifeGaugeEasyCardPenalty = 0.05f;
		public static float LifeGaugeEasyCardRecover = 0.05f;

		public static float LifeGaugeNormalPenalty = 20f;
		public static float LifeGaugeNormalRecover = 0.5f;
		public static float LifeGaugeNormalCardPenalty = 0.05f;
		public static float LifeGaugeNormalCardRecover = 0.05f;
		
		public static float LifeGaugeHardPenalty = 30f;
		public static float LifeGaugeHardRecover = 0.3334f; // (4+10/3)%
		public static float LifeGaugeHardCardPenalty = 0.05f;
		public static float LifeGaugeHardCardRecover = 0.05f;

		/// <summary>
		/// Upper cap applied when life recovers; LifeGaugeMax is the divisor for normalising.
		/// </summary>
		public float LifeGauge = IngameView.LifeGaugeMax;
		public float LifeGaugeMissPenalty = IngameView.LifeGaugeEasyPenalty;
		public float LifeGaugeRecover = IngameView.LifeGaugeEasyRecover;
		public float LifeGaugeCardPenalty = IngameView.LifeGaugeEasyCardPenalty;
		public float LifeGaugeCardRecover = IngameView.LifeGaugeEasyCardRecover;

		public static float JudgementLifeGood = 0f;
        public static float JudgementLifePerfect = 1f;
        public static float JudgementLifeSuperPerfect = 1f;
        
		/// <summary>
		/// Life recovery multiplier per judgement, filled in Awake. A Miss has 0, so it never
		/// recovers life.
		/// </summary>
		public static float[] JudgementLifeRate = new float[(int)JUDGEMENT.MaxNum];

        /// <summary>
        /// Built by the loader; Reset and LoadSequencer depend on it being non-null.
        /// </summary>
        public ScoreData Score { get; private set; }
        public uint ComboCount { get; private set; }
        public uint ComboCountMax { get; private set; }

        /// <summary>
        /// Static fever state shared by every session. Its integer value indexes the FeverTableData
        /// arrays.
        /// </summary>
        public static FEVER CurrentFeverState { get; private set; }
        public static int CurrentFeverIndex
        {
            get { return (int)CurrentFeverState; }
        }
        public static float CurrentFeverGauge { get; private set; }
        public static float CurrentFeverGaugeNormalized { get; private set; }
        public static int CurrentFeverCount { get; private set; }
        public static double CurrentRaveBonusRate { get; private set; }
        public FeverTableData FeverTable { get; private set; }

        /// <summary>
        /// True only when the normalised life is exactly 1, which happens after Reset or when
        /// recovery reaches a LifeGauge cap equal to LifeGaugeMax.
        /// </summary>
        public static bool IsLifeMax
        {
            get { return 1f == CurrentLifeGaugeNormalized; }
        }

        /// <summary>
        /// A single value for the renderer: life until the gauge is full, then progress toward the
        /// next fever level.
        /// </summary>
        public static float CurrentGaugeNormalized
        {
            get { return IsLifeMax ? CurrentFeverGaugeNormalized : CurrentLifeGaugeNormalized; }
        }
        
		/// <summary>
		/// On a Miss, life drops by a card-softened penalty of at least 1. Any level of Fever or
		/// above is lost with its rave bonus paid out, and the state falls back to LifeGauge; game
		/// over follows at zero life when allowed. Other judgements in fever raise the fever gauge
		/// on Perfect or better and count down hits, climbing or dropping a level. In the LifeGauge
		/// state, hits recover life and a full gauge enters Begin.
		/// </summary>
		private void CalcLifeAndFeverState(JUDGEMENT judge)
        {
            if (judge == JUDGEMENT.Miss)
            {
                // Easy example: penalty 10, card point 20 and card penalty 0.05 give 10 × 1 × 0.1
                // = 1, so life drops by 9.
                float modifiedMissPenalty = LifeGaugeMissPenalty * (CurrentLifeGaugeCardPoint * LifeGaugeCardPenalty) * 0.1f;
                float calculatedMissPenalty = Mathf.Max(1, LifeGaugeMissPenalty - modifiedMissPenalty);
                CurrentLifeGauge -= calculatedMissPenalty;
                CurrentLifeGauge = Mathf.Max(0, CurrentLifeGauge);
                CurrentLifeGaugeNormalized = CurrentLifeGauge / IngameView.LifeGaugeMax;

				if (CurrentFeverState != FEVER.LifeGauge)
				{
					if (FEVER.Fever <= CurrentFeverState)
					{
						PlaySfx(INGAME_SFX.RAVEFAIL);

						// Pays the pending rave bonus into the score before the fever level is
						// lost.
						int iBonus = Score.ApplyRaveBonus();
						
						// #define ($TOPVIEW)
						Renderer.RenderTopView((int)Score.CurrentScore);
						// #end
						// #define ($RAVEYEAH)
						Renderer.PlayRaveComplete(iBonus);
						// #end
					}

					SetLifeGaugeState(); // #define ($GAUGE)
				}

                // Game over needs zero life, a logged-in session and IsGameOverReachability.
                if (IsGameOverReachability && IsLogin && CurrentLifeGauge == 0)
                {
                    this.OnGameOver(); // #define ($GAMEOVER)
                }
            }
            else if (judge != JUDGEMENT.None)
            {
                if (CurrentFeverState != FEVER.LifeGauge)
                {
                    if (judge == JUDGEMENT.Perfect || judge == JUDGEMENT.SuperPerfect)
                    {
                        // By default a Perfect adds 1 point and a SuperPerfect adds 2.
                        CurrentFeverGauge += JudgementScoreRate[(int)judge];
                    }
                    CurrentFeverCount--;

                    // With a ratio of 1, reaching 10 points at Begin (index 1) climbs to Fever.
                    // Climbing past the last level stays at FeverFinal.
                    if (CurrentFeverGauge >= FeverTable.FeverLevelPoint[CurrentFeverIndex])
                    {
                        FEVER nextFever = CurrentFeverState + 1;

                        if (FEVER.FeverMaxNum <= nextFever)
                        {
                            nextFever = FEVER.FeverFinal;
                        }

                        SetFeverState(nextFever, true);
                    }
                    else if (0 >= CurrentFeverCount)
                    {
                        // Running out of counted hits drops one level, but never below Begin.
                        FEVER nextFever = CurrentFeverState - 1;

                        if (FEVER.Begin > nextFever)
                        {
                            nextFever = FEVER.Begin;
                        }

                        SetFeverState(nextFever, true);
                    }
                    else
                    {
                        UpdateFeverGaugeNormalized();
                    }
                }
                else
                {
                    // Normal example: recover 0.5, card point 20 and card recover 0.05 add 0.5 × 1
                    // × 0.5 = 0.25, so a Perfect (rate 1) recovers 0.75.
                    float rate = JudgementLifeRate[(int)judge];
                    if (rate != 0)
                    {
                        float moidyfiedRecover = LifeGaugeRecover * (CurrentLifeGaugeCardPoint * LifeGaugeCardRecover) * 0.5f;
                        float computedRecover = LifeGaugeRecover + moidyfiedRecover;
                        CurrentLifeGauge += rate * computedRecover;
                        CurrentLifeGauge = Mathf.Min(LifeGauge, CurrentLifeGauge);
                        CurrentLifeGaugeNormalized = CurrentLifeGauge / IngameView.LifeGaugeMax;
                    }
                    if (IsLifeMax)
                    {
                        SetFeverState(FEVER.Begin, true);
                    }
                    else if (CurrentFeverState != FEVER.LifeGauge)
                    {
                        SetLifeGaugeState();
                    }
                }
            }
        }

        /// <summary>
        /// Plays a rave sound only when climbing above Begin, chosen by the target level. It then
        /// either reverts to the LifeGauge state or enters the level with an empty gauge, a fresh
        /// hit count and that level's bonus rate.
        /// </summary>
        public void SetFeverState(FEVER fever, bool usingSfx)
        {
            if (usingSfx && FEVER.Begin < fever && CurrentFeverState < fever)
            {
                if (fever == FEVER.Fever)
                {
                    PlaySfx(INGAME_SFX.RAVE1);
                }
                else if (fever == FEVER.FeverEx)
                {
                    PlaySfx(INGAME_SFX.RAVE2);
                }
                else if (fever == FEVER.FeverEx2)
                {
                    PlaySfx(INGAME_SFX.RAVE3);
                }
                else
                {
                    PlaySfx(INGAME_SFX.RAVE4);
                }
            }

            if (fever == FEVER.LifeGauge)
            {
                SetLifeGaugeState();
            }
            else
            {
                CurrentFeverState = fever;
                CurrentFeverGauge = 0f;
                CurrentFeverCount = FeverTable.FeverCount;
                CurrentRaveBonusRate = FeverTable.FeverLevelBonus[CurrentFeverIndex];
                CurrentFeverGaugeNormalized = 0f;
            }
        }

        /// <summary>
        /// Progress toward the current level's threshold. With the default 10 points for Begin and
        /// a ratio of 1, 5 points gives 0.5.
        /// </summary>
        private void UpdateFeverGaugeNormalized()
        {
            if (CurrentFeverState == FEVER.LifeGauge)
            {
                return;
            }

            CurrentFeverGaugeNormalized = CurrentFeverGauge / FeverTable.FeverLevelPoint[CurrentFeverIndex];
        }

        /// <summary>
        /// Restarts fever tracking: Begin when life is full, LifeGauge otherwise, with the bonus
        /// rate from entry 0.
        /// </summary>
        private void SetLifeGaugeState()
        {
            CurrentFeverState = IsLifeMax ? FEVER.Begin : FEVER.LifeGauge;
            CurrentFeverGauge = 0f;
            CurrentFeverCount = FeverTable.FeverCount;
            CurrentRaveBonusRate = FeverTable.FeverLevelBonus[0];
            CurrentFeverGaugeNormalized = 0f;
        }
		// #end

		private void LoadLastSetup()
        {
            // The on-screen travel time gets shorter as difficulty rises.
            float endDurationSec = 
                Difficult == DIFFICULT_MODE.Hard ? 3.5f : 
                Difficult == DIFFICULT_MODE.Normal ? 4.25f : 5f;
            
            // Example: 960 ticks per second, Normal's 4.25 s and Speed 1 give 4080 ticks of
            // look-ahead; Speed 2 halves it.
            ViewDuration = (int)((Tempo.tickPerSec * endDurationSec) / Speed);

            // Example: 0.5 s per beat gives about 0.083 s of holding per combo step.
            ComboDivision = (float)(Tempo.secPerBeat / 6d);

            // Lets Update call GameReady from the Waiting state.
            IsLoaded = true;

			// #define ($NEW_GAUGE_SETTING)
			switch (Difficult)
			{
				case DIFFICULT_MODE.Easy:
					this.LifeGaugeMissPenalty = IngameView.LifeGaugeEasyPenalty;
					this.LifeGaugeRecover = IngameView.LifeGaugeEasyRecover;
					this.LifeGaugeCardPenalty = IngameView.LifeGaugeEasyCardPenalty;
					this.LifeGaugeCardRecover = IngameView.LifeGaugeEasyCardRecover;
					break;

				case DIFFICULT_MODE.Normal:
					this.LifeGaugeMissPenalty = IngameView.LifeGaugeNormalPenalty;
					this.LifeGaugeRecover = IngameView.LifeGaugeNormalRecover;
					this.LifeGaugeCardPenalty = IngameView.LifeGaugeNormalCardPenalty;
					this.LifeGaugeCardRecover = IngameView.LifeGaugeNormalCardRecover;
					break;

				case DIFFICULT_MODE.Hard:
					this.LifeGaugeMissPenalty = IngameView.LifeGaugeHardPenalty;
					this.LifeGaugeRecover = IngameView.LifeGaugeHardRecover;
					this.LifeGaugeCardPenalty = IngameView.LifeGaugeHardCardPenalty;
					this.LifeGaugeCardRecover = IngameView.LifeGaugeHardCardRecover;
					break;
			}
			// #end
			SetLifeGaugeState();

			// #define ($TOPMISSION)
            if (EnableTopScore && EnableMission)
            {
				if (IsLogin)
				{
					int iMissionValue = this.LoadingDatas.LoadedMissionValue;
					if (0 < iMissionValue)
					{
						// A positive mission value from the loaded data is shown; every other case
						// shows 0.
						Renderer.SetTopMission((uint)iMissionValue);
					}
					else
					{
						Renderer.SetTopMission(0u);
					}
				}
				else
				{
					Renderer.SetTopMission(0u);
				}
            }
			else
			{
				Renderer.SetTopMission(0u);
			}
            // #end
			Reset();
        }

        /// <summary>
        /// Start second that GameFireRun passes to Play in test mode; a positive value seeks.
        /// </summary>
        public float TestPlayTime = 0;

        /// <summary>
        /// Drives Update's dispatch. Stop, OnClose and the start functions are the only places the
        /// shown code moves it.
        /// </summary>
        public STATE State = STATE.Waiting;

        bool IsLoaded = false;
        bool IsPlayStart = false;

        /// <summary>
        /// Sequencer values from the previous frame. UpdateGame falls back to them without a
        /// sequencer and derives deltaSec from secPrev.
        /// </summary>
        int tickPrev = 0;
        float tickRealPrev = 0;
        int tickRoundPrev = 0;
        float secPrev = 0;
        float beat01Prev = 0;
        float measure01Prev = 0;
        float measurePrev = 0;

        /// <summary>
        /// Consecutive frames with audio drift at or above tolerance, counted by UpdateAudioSync.
        /// </summary>
        int AudioSyncCheckFrame = 0;

        bool IsGameOver = false;
		/// <summary>
		/// Timer of the running resume countdown, so OpenPausePopup can cancel it.
		/// </summary>
		Wait.Data PauseContinueHandle = null;
     
		/// <summary>
		/// Set by AppSuspend and cleared by AppResume. It makes newly started music start paused
		/// and makes GameFireRun pause straight away.
		/// </summary>
		bool IsSuspended = false;

        // #default($e:app.control.contents.GameControl)
        public enum EVENT
        {
            /// <summary>
            /// Codes passed to DoEvent by the ending, leave, lobby, retry and continue paths.
            /// </summary>
            Clear = 0,
            Leave,
            Gameover,
            Lobby,
            Retry,
			DeprecatedInterface_SendLeague,
			DeprecatedInterface_ClearTutorial,
			Continue,
        };
        // #default($e:)
        /// ====================================================================================== ///

		protected void Awake()
        {
            // The pause button is hidden in sync mode.
            this.BtnPause.CachedGameObject.SetActive(!IngameView.IsSyncMode);

			SetupFatalLog(); // #define ($COLLECTER)

			// Allocated before the enabled check, so a disabled view still has the counts array.
			JudgementCount = new int[(int)JUDGEMENT.MaxNum];

            // A disabled view skips the touch pool, track arrays and table setup.
            if (!this.enabled)
			{
				return;
			}
			
			// #define ($ANTIGC)
			this.Touches = new FixedPool<IngameTouch>(16, 16, (FixedPool<IngameTouch> x) => { return new IngameTouch(); });
			// #end
			
			this.TouchTrackInfo = new TrackInfo[IngameView.TRACK_MAX_NUM];

			this.TouchTrackJudgement = new int[IngameView.TRACK_MAX_NUM];

			// Copies the tunable statics into the score-rate table. Later edits to those statics
			// only take effect when Awake runs again.
			JudgementScoreRate[(int)JUDGEMENT.Miss] = JudgementScoreMiss;
			JudgementScoreRate[(int)JUDGEMENT.Good] = JudgementScoreGood;
			JudgementScoreRate[(int)JUDGEMENT.Perfect] = JudgementScorePerfect;
			JudgementScoreRate[(int)JUDGEMENT.SuperPerfect] = JudgementScoreSuperPerfect;

			// #define ($GAUGE)
			JudgementLifeRate[(int)JUDGEMENT.Miss] = 0f;
			JudgementLifeRate[(int)JUDGEMENT.Good] = JudgementLifeGood;
			JudgementLifeRate[(int)JUDGEMENT.Perfect] = JudgementLifePerfect;
			JudgementLifeRate[(int)JUDGEMENT.SuperPerfect] = JudgementLifeSuperPerfect;
			// #end
        }

        void Start()
        {
            // Publishes this view as the static Instance; Unload clears it.
            Instance = this;
            
            GameInit();

            // Track infos are created here, after Awake has allocated the arrays.
            for (int i = 0, iMax = IngameView.TRACK_MAX_NUM; i < iMax; i++)
            {
                TouchTrackInfo[i] = new TrackInfo();
                TouchTrackJudgement[i] = 0;
            }

            // #define ($NEWLOAD)
            this.PopupPanelObj.Rebuild(this.PopupPanelObj.gameObject, false);
            this.PopupPause.Rebuild(this.PopupPause.gameObject, false);
            this.PopupNetworkPause.Rebuild(this.PopupNetworkPause.gameObject, false);
            this.PopupPauseContinue.Rebuild(this.PopupPauseContinue.gameObject, false);
            // #define ($GAMEOVER)
            PopupGameOver.Rebuild(PopupGameOver.gameObject, false);
            PopupContinue.Rebuild(PopupContinue.gameObject, false);
            ContinueMessageText.Rebuild(ContinueMessageText.gameObject, false);
            ExitMessageText.Rebuild(ExitMessageText.gameObject, false);
            // #end
            this.WaitCollider.gameObject.SetActive(false);
            // #end

            if (IsTestMode)
            {
                // Test mode loads immediately; in other modes Load is left to other callers.
                Load();
            }
        }

        public void GameInit()
        {
            State = STATE.Waiting;
            CheckFrame1 = CheckFrame1_Initial;
        }

        private int CheckFrame1 = 3;
                
        /// <summary>
        /// Called from Waiting once loading is done. It frees unused assets, then after the
        /// fade-in, or at once without a fade, moves to ReadyToStart and, outside custom mode,
        /// starts the game.
        /// </summary>
        public void GameReady()
        {
            State = STATE.Idle;

            UnityExtension.UnloadUnusedAndGC();

            if (Fade.IsActive)
            {
                Fade.In(Color.black, 1f, () => {
                    State = STATE.ReadyToStart;

                    if (!IsCustomMode)
                    {
                        GameStart();
                    }
                }, -100);
            }
            else
            {
                State = STATE.ReadyToStart;
                if (!IsCustomMode)
                {
                    GameStart();
                }
            }
        }

        /// <summary>
        /// Plays the theme bonus intro first when Reset opened it; otherwise play starts right
        /// away.
        /// </summary>
        public void GameStart()
        {
            if (IsUsingThemeBonus)
            {
                State = STATE.Intro;
                PopupThemeBonus.Play();
            }
            else
            {
                GameFireRun();
            }
        }

        private int CheckFrame2 = 10;

        private const int CheckFrame1_Initial = 3;
        private const int CheckFrame2_Initial = 10;

        /// <summary>
        /// Starts the sequencer and enters Running, then pauses again if a pause popup is already
        /// open or the app was suspended during the intro. Update is called once directly, so the
        /// first frame runs without waiting.
        /// </summary>
        public void GameFireRun()
        {
            Play(IsTestMode ? TestPlayTime : 0);
            State = STATE.Running;

            CheckFrame2 = CheckFrame2_Initial;

            if (PopupPause.gameObject.activeSelf)
            {
                Pause();
            }
            else if (IsSuspended)
            {
                if (IsCustomMode)
                {
                    Pause();
                }
                else
                {
					this.OpenPausePopup(); // #define ($PAUSE)
                }
            }

            UnityExtension.UnloadUnusedAndGC();

            Update();
        }

        bool IsNetworkConnected()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
                
        /// <summary>
        /// Frame dispatch: Waiting polls IsLoaded, Intro waits for the theme bonus popup to close,
        /// Running drives the game and EndingRaveFinal only draws. Other states do nothing.
        /// </summary>
        void Update()
        {
            switch (State)
            {
                case STATE.Waiting:

                    if (IsLoaded)
                    {
                        GameReady();
                    }
                    break;
                    
                case STATE.Intro:
                    {
                        if (!PopupThemeBonus.IsOpened)
                        {
                            GameFireRun();
                        }

                        UpdateEmpty();
                    }
                    break;

                case STATE.Running:

                    // Losing the network while running suspends the game, which opens the pause
                    // popup outside custom mode.
                    if (!IsNetworkConnected())
                    {
                        AppSuspend();
                    }

                    // #define ($CHECKFRAME)
                    if (0 < CheckFrame2)
                    {
                        // Forces a collection on each of the first ten running frames after
                        // GameFireRun.
                        CheckFrame2--;
                        GC.Collect();
                    }
                    // #end
                    UpdateGame();
                    break;

				case STATE.EndingRaveFinal:
					{
                        UpdateEmpty();
                    }
					break;
            }
        }

        /// <summary>
        /// Runs one game frame. It advances the sequencer, stops and ends the game when the
        /// sequencer reports finished, reads the clock, processes input, releases held chains whose
        /// touch lifted, updates notes, sides and cards, corrects audio drift, and stores this
        /// frame's values.
        /// </summary>
        private void UpdateGame()
        {
            int tick = tickPrev;
            float tickReal = tickRealPrev;
            int tickRound = tickRoundPrev;
            float sec = secPrev;
            float beat01 = beat01Prev;
            float measure01 = measure01Prev;
            float measure = measurePrev;

            bool sequencerUpdated = false;

            if (this.Sequencer != null)
            {
                sequencerUpdated = this.Sequencer.IsPlaying();
                if (sequencerUpdated)
                {
                    int ret = 1;

                    ret = this.Sequencer.Update();
  
                    // A zero or negative result ends play: Stop, then OnEnd if the sequence really
                    // ended outside custom mode. In the Ending state the frame stops here.
                    if (0 == ret || 0 > ret)
                    {
                        if (State != STATE.Ending && State != STATE.EndingRaveFinal)
                        {
                            Stop();

                            if (Sequencer.IsEnd() && !IsCustomMode)
                            {
                                this.OnEnd();
                            }
                        }
                        if (State == STATE.Ending)
                        {
                            return;
                        }
                    }
                }

                tick = this.Sequencer.Tick;
                tickReal = (float)this.Sequencer.TickReal;
                tickRound = (int)(tickReal + 0.5);
                sec = this.Sequencer.Sec;
                beat01 = this.Sequencer.Beat01;
                measure01 = this.Sequencer.Measure01;
                measure = this.Sequencer.Measure;
            }
            else
            {
                // Without a sequencer, beat and measure phases come from real time with 0.5 s
                // beats and 2 s measures.
                float t = UnityEngine.Time.time;

                beat01 = (t % 0.5f) / 0.5f;
                measure01 = (t % 2.0f) / 2.0f;
            }

            this.Renderer.BeginRender();
            
			PreUpdateAutoAim(tick, tickReal, tickRound);
            UpdateInput(sequencerUpdated, sec);
            
			// #define ($COOLBOMB_LONG)
			if (LongL != null && LongL.Touch != null)
            {
				// A held chain whose touch lifted is marked released, and its current note moves
				// to the next, so judging continues from there.
				if (LongL.Touch.Phase == TouchPhase.Ended || LongL.Touch.Phase == TouchPhase.Canceled)
                {
                    LongL.IsReleased = LongL.IsReleasedEvenOnce = true;
                    if (LongL.Current != null)
                    {
                        LongL.Current = LongL.Current.LongNext;
                    }
                }
            }
            if (LongR != null && LongR.Touch != null)
            {
				if (LongR.Touch.Phase == TouchPhase.Ended || LongR.Touch.Phase == TouchPhase.Canceled)
                {
                    LongR.IsReleased = LongR.IsReleasedEvenOnce = true;
                    if (LongR.Current != null)
                    {
                        LongR.Current = LongR.Current.LongNext;
                    }
                }
            }
            LongL = LongR = null;
            // #end

            float deltaSec = sec > secPrev ? sec - secPrev : 0f;

            // deltaSec is zero whenever sec did not move forward, so held chains earn no combo on
            // such frames.
            UpdateViewNotes(tick, tickReal, tickRound, sec, deltaSec, beat01, false);

            Renderer.RenderSide(beat01);

            // #define ($CARD)
            UpdateCard(sequencerUpdated, measure, sec);
            // #end

            this.Renderer.EndRender(this.TouchTrackInfo);

            UpdateAudioSync();

            tickPrev = tick;
            tickRealPrev = tickReal;
            tickRoundPrev = tickRound;
            secPrev = sec;
            beat01Prev = beat01;
            measure01Prev = measure01;
            measurePrev = measure;
        }

        private void UpdateEmpty()
        {
            Renderer.BeginRender();
            Renderer.EndRender(TouchTrackInfo);
        }

        /// <summary>
        /// Keeps the music near the sequencer clock. A drift of 0.05 s or more must last more than
        /// 20 frames before a seek, and a lagging track jumps half the drift beyond the target.
        /// Sync 10.0 s against music at 9.9 s gives a seek to 10.05 s. Any frame within tolerance
        /// resets the counter.
        /// </summary>
        private void UpdateAudioSync()
        {
            if (AudioHandle != -1)
            {
                var state = MiniAudioCS.GetState(AudioHandle);
                if (state == 101 || state == 104 || state == 105)
                {
                    var audioSec = MiniAudioCS.GetSecTime(AudioHandle);
                    var audioSyncSec = AudioSyncSec;
                    if (audioSec != audioSyncSec)
                    {
                        float interval = audioSyncSec > audioSec ? audioSyncSec - audioSec : audioSec - audioSyncSec;
                        if (0.05f <= interval)
                        {
                            AudioSyncCheckFrame++;
                            if (20 < AudioSyncCheckFrame)
                            {
                                AudioSyncCheckFrame = 0;
                                float safeMargin = audioSyncSec > audioSec ? interval * 0.5f : 0;
                                float syncSecWithSafeMargin = audioSyncSec + safeMargin;

                                MiniAudioCS.SetSecTime(AudioHandle, syncSecWithSafeMargin);
                            }
                            return;
                        }
                    }
                }
            }

            AudioSyncCheckFrame = 0;
        }

        // #define ($DEBUG_SCENE)
        public void ForceStageClear()
        {
            // Debug path: every unjudged note becomes a Miss, then play stops and the normal
            // ending runs.
            for (int i = 0; i < Notes.Count; i++)
            {
                if (Notes[i].Judge != JUDGEMENT.None)
                {
                    continue;
                }
                Notes[i].SetJudgement(this, 0f, JUDGEMENT.Miss, Sequencer != null ? Sequencer.Tick : 0);
            }
            
            Stop();
            OnEnd();
        }
        // #end

		private void ContainsGUI(IngameTouch it)
		{
			// Only a fresh press on the visible pause button opens the pause popup.
			if (it.Phase != TouchPhase.Began)
			{
				return;
			}

			if (BtnPauseCode.rect.Contains(it.Pos) && BtnPause.CachedGameObject.activeSelf)
			{
				this.BtnPause.PressColor(true);
				this.OnPauseButton();
				return;
			}
		}

		/// <summary>
		/// Ignored while the game-over or continue popup is showing.
		/// </summary>
		public void OnPauseButton()
        {
            // #define ($GAMEOVER)
            if (PopupGameOver.gameObject.activeSelf)
            {
                return;
            }

            if (PopupContinue.gameObject.activeSelf)
            {
                return;
            }
            // #end

            PlaySfx(INGAME_SFX.PAUSE); // #define ($SOUND)
            OpenPausePopup();
        }

        /// <summary>
        /// Cancels any running resume countdown and its beep, then shows the network or normal
        /// pause popup and pauses. Touch processing is turned back on so the popup can be used.
        /// </summary>
        private void OpenPausePopup()
        {
            UICamera.EnableProcessTouch = true;
            if (PopupPauseContinue.gameObject.activeSelf)
            {
                if (PauseContinueHandle != null)
                {
                    Wait.Stop(PauseContinueHandle);
                    PauseContinueHandle = null;
                }
                // #define ($SOUND)
                if (PauseContinueAudioHandle != -1)
                {
                    // The handle is checked together with its unique key before the beep is
                    // stopped.
                    if (0 <= MiniAudioCS.mina_is_valid(PauseContinueAudioHandle, PauseContinueAudioHandleUniqueKey))
                    {
						MiniAudioCS.Stop(PauseContinueAudioHandle);
					}
					PauseContinueAudioHandle = PauseContinueAudioHandleUniqueKey = -1;
                }
                // #end
                PopupPauseContinue.AnimationPlayAndShow(false, true);
            }
            this.PopupPanelObj.gameObject.SetActive(true);
            if (!IsNetworkConnected())
			{
                this.PopupNetworkPause.gameObject.SetActive(true);
            }
            else
            {
                this.PopupPause.gameObject.SetActive(true);
            }
            Pause();
        }

        // #define ($GAMEOVER)
        public void ShowGameOverPopup()
        {
            // Shows the game-over popup and hides any pause or countdown popup.
            PlaySfx(INGAME_SFX.GAMEOVER); // #define ($SOUND)

            this.PopupPanelObj.gameObject.SetActive(true);
            PopupGameOver.AnimationPlayAndShow(true, true);
            this.PopupPause.gameObject.SetActive(false);
            this.PopupPauseContinue.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the continue offer with localized texts looked up by id and hides the pause
        /// popups.
        /// </summary>
        public void ShowContinuePopup()
        {
            this.PopupPanelObj.gameObject.SetActive(true);
            PopupContinue.gameObject.SetActive(true);
			ContinueMessageText.gameObject.GetComponent<TextMesh>().text = quaretra.project.app.control.LocaleControl.GetString(90000011);
			ContinueMessageText.gameObject.SetActive(true);
			ExitMessageText.gameObject.GetComponent<TextMesh>().text = quaretra.project.app.control.LocaleControl.GetString(90000012);
            ExitMessageText.gameObject.SetActive(true);
            this.PopupPause.gameObject.SetActive(false);
            this.PopupPauseContinue.gameObject.SetActive(false);
        }
        // #end

        private void OnGameOver()
        {
            // #define ($GAMEOVER)
            if (PopupGameOver.gameObject.activeInHierarchy || IsGameOver)
            {
                // Runs at most once per session.
                return;
            }
            // #end

            UICamera.EnableProcessTouch = true;
            this.BtnPause.isEnabled = false;

            this.Pause();

            // #define ($GAMEOVER)
            if (!quaretra.project.app.control.contents.GameControl.IsContinued)
            {
                // The first game over offers a continue. Once a continue has been used, it goes
                // straight to Gameover.
                this.DoEvent((int)EVENT.Continue, null);
            }
            else
            {
                IsGameOver = true;
                this.DoEvent((int)EVENT.Gameover, null);
            }
            // #end
        }

        private void OnEnd()
        {
            // #define ($RAVEYEAH)
            if (0 < Score.CurrentRaveBonus && FEVER.Fever <= CurrentFeverState)
            {
                // A rave bonus still pending in fever is paid first and shown for three seconds
                // before OnClose.
                State = STATE.EndingRaveFinal;

                int iBonus = Score.ApplyRaveBonus();
                
                // #define ($TOPVIEW)
                Renderer.RenderTopView((int)Score.CurrentScore);
                // #end
                Renderer.PlayRaveComplete(iBonus);
                Renderer.HideTopRaveBonus(false);

                Wait.Active(3f, true, (Wait.Data h)=>
                {
                    this.OnClose();
                });

                return;


            }
            // #end

            OnClose();
        }

        // #define ($ALLINONE)
        private void OnClose()
        {
            // Fades to black, then reports Clear.
            State = STATE.Ending;
            Fade.Out(Color.black, 0.5f, () =>
            {
                this.DoEvent((int)EVENT.Clear, null);
            }, -100);
        }
        // #end
        
        void OnDestroy()
        {
            Unload();
        }

		/// <summary>
		/// Releases the sequencer, context, sounds, music and loaded data.
		/// </summary>
		public void Unload()
        {
            // Instance is cleared before the release starts, so a second call returns here.
            if (!Instance)
            {
                return;
            }

            Instance = null;
            Stop();
            // #define ($TOOLVER)
            if (this.Sequencer != null)
            {
                this.Sequencer.Close();
                this.Sequencer = null;
            }
            if (this.Context != null)
            {
                this.Context.Close();
                this.Context = null;
            }
            // #end
            // #define ($SOUND)
            if (PreloadedIngameSfxs != null)
            {
                for (int i = 0; i < PreloadedIngameSfxs.Count; i++)
                {
                    var sfx = PreloadedIngameSfxs[i];
                    if (sfx != null)
                    {
                        sfx.Close();
                    }
                }
                PreloadedIngameSfxs.Clear();
                PreloadedIngameSfxs = null;
            }
            // #end
            if (Audio != null)
            {
                Audio.Close();
                Audio = null;
                AudioHandle = -1;
            }
            this.Notes = null;
            this.PlayNoteCount = 0;
            // #define ($NEWLOAD)
            if (LoadingDatas != null)
            {
                LoadingDatas.Clear();
            }
            // #end
        }

        // #define ($PAUSE)
        int PauseContinueAudioHandle = -1;
        int PauseContinueAudioHandleUniqueKey = -1;
		/// <summary>
		/// Starts a three-second resume countdown with a beep while touch processing is off. When
		/// the timer ends, the countdown and panel are hidden and play resumes. OpenPausePopup can
		/// cancel it through PauseContinueHandle.
		/// </summary>
		public void OnClickContinue()
		{
            this.BtnPause.PressColor(false);
            UICamera.EnableProcessTouch = false;
            
            PauseContinueAudioHandle = PlaySfx(INGAME_SFX.RESUMEBEEP); // #define ($SOUND)
            PauseContinueAudioHandleUniqueKey = MiniAudioCS.GetUniqueKey(PauseContinueAudioHandle);

            this.PopupPause.gameObject.SetActive(false);
            this.PopupNetworkPause.gameObject.SetActive(false);
            PopupPauseContinue.AnimationPlayAndShow(true, true);

			// The callback clears the beep handle, because by then the beep has been played.
			PauseContinueHandle =
			Wait.Active(3f, true, (Wait.Data _)=>
			{
                PauseContinueAudioHandle = PauseContinueAudioHandleUniqueKey = -1;
                PauseContinueHandle = null;
				PopupPauseContinue.AnimationPlayAndShow(false, true);
				this.PopupPanel.gameObject.SetActive(false);
				this.Resume();
			});
		}

        // #define ($GAMEOVER)
        public void OnClickAdContinue()
        {
            // Example: a recovery rate of 30 gives Ceiling(100 × 0.3) = 30 life, capped at
            // LifeGauge.
            CurrentLifeGauge = (float)Math.Ceiling(LifeGaugeMax * (quaretra.project.app.control.contents.GameControl.ContinueRecoveryEnergyRate / 100.0f));
            CurrentLifeGauge = Mathf.Min(LifeGauge, CurrentLifeGauge);
            CurrentLifeGaugeNormalized = CurrentLifeGauge / IngameView.LifeGaugeMax;
            Renderer.RenderFeverAndLifeGauge(CurrentFeverIndex, CurrentGaugeNormalized, false);


            this.BtnPause.PressColor(false);
            UICamera.EnableProcessTouch = false;

            // Once this is set, the next game over goes straight to Gameover.
            quaretra.project.app.control.contents.GameControl.IsContinued = true;

            PauseContinueAudioHandle = PlaySfx(INGAME_SFX.RESUMEBEEP); // #define ($SOUND)
            PauseContinueAudioHandleUniqueKey = MiniAudioCS.GetUniqueKey(PauseContinueAudioHandle);

            PopupContinue.gameObject.SetActive(false);
            PopupPauseContinue.AnimationPlayAndShow(true, true);

			PauseContinueHandle =
			Wait.Active(3f, true, (Wait.Data _)=>
			{
                PauseContinueAudioHandle = PauseContinueAudioHandleUniqueKey = -1;
                PauseContinueHandle = null;
				PopupPauseContinue.AnimationPlayAndShow(false, true);
				this.PopupPanel.gameObject.SetActive(false);
				this.Resume();
			});
        }

        /// <summary>
        /// Reports Leave after the select sound.
        /// </summary>
        private void OnClickLeave()
        {
            PlaySfx(INGAME_SFX.SELECT); // #define ($SOUND)
            this.DoEvent((int)EVENT.Leave, null);
        }

        /// <summary>
        /// Declining the continue offer ends the run with Gameover.
        /// </summary>
        private void OnClickGameOver()
        {
            PlaySfx(INGAME_SFX.SELECT); // #define ($SOUND)
            PopupContinue.gameObject.SetActive(false);
            IsGameOver = true;
            this.DoEvent((int)EVENT.Gameover, null);
        }

        /// <summary>
        /// Reports Lobby after the cancel sound.
        /// </summary>
        private void OnClickLobby()
        {
            PlaySfx(INGAME_SFX.CANCEL); // #define ($SOUND)
            this.DoEvent((int)EVENT.Lobby, null);
        }

        /// <summary>
        /// Reports Retry after the cancel sound.
        /// </summary>
        private void OnClickRetry()
        {
            // #condition($SOUND)
            PlaySfx(INGAME_SFX.CANCEL);
            // #end
            this.DoEvent((int)EVENT.Retry, null);
        }
        // #end

        public void AppSuspend()
        {
            // Outside custom mode a running game opens the pause popup, unless a game-over or
            // continue popup is already up. Custom mode only pauses.
            IsSuspended = true;
            
            if (IsCustomMode)
            {
				// #define ($TOOLVER)
                if (State == STATE.Running)
                {
                    Pause();
                }
				// #end
			}
			else
            {
                if (State == STATE.Running)
                {
                    // #define ($GAMEOVER)
                    if (!PopupGameOver.gameObject.activeSelf && !PopupContinue.gameObject.activeSelf)
                    {
                        OpenPausePopup(); // #define ($PAUSE)
                    }
                    // #end
                }
            }
        }

        public void AppResume()
        {
            // Custom mode resumes directly. Other modes call Pause again, so play continues only
            // through a continue countdown.
            IsSuspended = false;

            if (IsCustomMode)
            {
				// #define ($TOOLVER)
                if (State == STATE.Running)
                {
                    Resume();
                }
                // #end
            }
            else
			{
				if (State == STATE.Running)
                {
                    Pause();
                }
            }
        }

        #region [Sequence]
		// #define ($TOOLVER)
		public static bool EnableHud = true;
		// #end
		public static bool EnableMiss = true;
		/// <summary>
		/// Feature switches read during play. They are static, so they apply to every session.
		/// </summary>
		public static bool EnableJudgement = true;
		public static bool EnableCoolbomb = true;
		public static bool EnableCoolbombLong = true;
        public static bool EnableNoteGuide = true;
        // #define ($CARD)
		public static bool EnableCardData = true;
        public static bool EnableCardBonus = true;
        public static bool EnableCardAction = true;
        public static bool EnableCardChange = true;
		// #end
		public static bool EnableTopScore = true;

		// #define ($TOPMISSION)
        public static bool EnableMission = true;
		// #end
		
		// #define ($GAUGE)
		public static bool EnableRaveAndGauge = true;
		// #end
		public static bool EnableRaveFx = true;
        public static bool EnableRaveParticle = true;
        
		// #define ($THEMEBONUS)
		public static bool EnableThemeBonus = true;
		// #end
		public static bool EnableAnalytics = true;
		public static bool EnableNetwork = true;
		
		// #define ($CUSTOM_MODE)
		public static bool IsCustomMode = false;
		// #end

		// #define ($TUTORIAL)
		public static bool IsTutorialPlay = false;
		public static bool IsTutorialNext = false;
		// #end
		// #define ($COLLECTER)
		public static bool IsLogin = false;
        // #end
        // #define ($INVINCIBLE)
        public static bool IsInvincible = false;
        // #end

        public static IngameView Instance = null;

        /// <summary>
        /// With networking enabled, game over is blocked in tutorial, sync and invincible modes.
        /// With networking disabled, game over is always allowed.
        /// </summary>
        public static bool IsGameOverReachability
        {
            get
            {
                if (EnableNetwork)
                {
                    return
                        !IngameView.IsTutorialPlay
                        && !IngameView.IsSyncMode
                        && !IngameView.IsInvincible; // #define ($INVINCIBLE)
                }
                return true;
            }
        }

        #endregion
        #region [Judgement]

        /// <summary>
        /// Rate thresholds for GetRate results: any positive rate reaches Good, and 0.5 or more
        /// reaches Perfect.
        /// </summary>
        public const float RATE_JUDGEMENT_GOOD = 1e-05f;
        public const float RATE_JUDGEMENT_PERFECT = 0.5f;
        public const float RATE_JUDGEMENT_SPERFECT_X_POS_DISTANCE = 31.800001f;
        /// <summary>
        /// Default judgement windows in seconds before (front) and after (rear) a note, for single
        /// notes, long middles and long ends.
        /// </summary>
        public const float SEC_JUDGEMENT_FRONT_DEFAULT = 0.3f;
        public const float SEC_JUDGEMENT_FRONT_LONG_DEFAULT = 0.2f;
        public const float SEC_JUDGEMENT_FRONT_LONGEND_DEFAULT = 0.3f;
        public const float SEC_JUDGEMENT_REAR_DEFAULT = 0.3f;
        public const float SEC_JUDGEMENT_REAR_LONG_DEFAULT = 0.2f;
        public const float SEC_JUDGEMENT_REAR_LONGEND_DEFAULT = 0.3f;

        /// <summary>
        /// Ordered from low to high. CheckJudgementByTiming maps index i to JUDGEMENT value i + 1,
        /// so the order must follow the enum.
        /// </summary>
        public static readonly float[] RATE_JUDGEMENTS = new float[] { RATE_JUDGEMENT_GOOD, RATE_JUDGEMENT_PERFECT };
        /// <summary>
        /// Live windows, static so every session uses the same values.
        /// </summary>
        public static float SEC_JUDGEMENT_FRONT = SEC_JUDGEMENT_FRONT_DEFAULT;
        public static float SEC_JUDGEMENT_REAR = SEC_JUDGEMENT_REAR_DEFAULT;
        public static float SEC_JUDGEMENT_FRONT_LONG = SEC_JUDGEMENT_FRONT_LONG_DEFAULT;
        public static float SEC_JUDGEMENT_REAR_LONG = SEC_JUDGEMENT_REAR_LONG_DEFAULT;
        public static float SEC_JUDGEMENT_FRONT_LONGEND = SEC_JUDGEMENT_FRONT_LONGEND_DEFAULT;
        public static float SEC_JUDGEMENT_REAR_LONGEND = SEC_JUDGEMENT_REAR_LONGEND_DEFAULT;

        /// <summary>
        /// Score and fever multipliers per judgement; Awake copies them into JudgementScoreRate.
        /// </summary>
        public static float JudgementScoreMiss = 0f;
        public static float JudgementScoreGood = 0.5f;
        public static float JudgementScorePerfect = 1f;
        public static float JudgementScoreSuperPerfect = 2f;
        public static float[] JudgementScoreRate = new float[(int)JUDGEMENT.MaxNum];

        /// <summary>
        /// Added to the card point value in ScoreData.CalcNoteScore.
        /// </summary>
        public static int CardBalanceValue = 3;
        public static int NoteBalanceValue = 10000;
        /// <summary>
        /// Indexed by DIFFICULT_MODE through ScoreData.DifficultyBonus. The float literals widen to
        /// double.
        /// </summary>
        public static double DifficultyBonusEasy = 0.8f;
        public static double DifficultyBonusNormal = 0.9f;
        public static double DifficultyBonusHard = 1d;

        /// <summary>
        /// Fever tuning for a 100-note chart; FeverTableData scales it by the actual note count.
        /// </summary>
        public static int BaseFeverNoteCount = 100;
        public static double FeverLevel_1_Score = 0.1f;
        public static double FeverLevel_2_Score = 0.2f;
        public static double FeverLevel_3_Score = 0.3f;
        public static double FeverLevel_4_Score = 0.4f;
        public static int FeverLevelEnterCount = 10;
        public static float FeverLevel_1_Enter = 10f;
        public static float FeverLevel_2_Enter = 12f;
        public static float FeverLevel_3_Enter = 14f;
        public static float FeverLevel_4_Enter = 16f;
        public static float FeverLevel_5_Enter = 16f;

        /// <summary>
        /// Gems placed per type on each Reset.
        /// </summary>
        public static int GemNormalCount = 0;
        public static int GemSpecialCount = 0;
        public static int GemEvent1Count = 0;
        public static int GemEvent2Count = 0;
        public static int GemGradeMax = 100;
        public static int GemGradeBonus = 1000;
        public static int AlternativeGemRpQuantity = 100;

        /// <summary>
        /// Linear closeness: 1 at the note time, 0 at the window edge and negative beyond it. With
        /// a front window of 0.3, being 0.06 s early gives 0.8.
        /// </summary>
        public float GetRate(float sec, float noteSec, float frontSec, float rearSec)
        {
            if (sec < noteSec)
            {
                return 1f - (noteSec - sec) / frontSec;
            }
            return 1f - (sec - noteSec) / rearSec;
        }

        public float GetRate(float sec, float noteSec)
        {
            return GetRate(sec, noteSec, SEC_JUDGEMENT_FRONT, SEC_JUDGEMENT_REAR);
        }

        public float GetRateLong(float sec, float noteSec)
        {
            return GetRate(sec, noteSec, SEC_JUDGEMENT_FRONT_LONG, SEC_JUDGEMENT_REAR_LONG);
        }

        public float GetRateLongEnd(float sec, float noteSec)
        {
            return GetRate(sec, noteSec, SEC_JUDGEMENT_FRONT_LONGEND, SEC_JUDGEMENT_REAR_LONGEND);
        }

        /// <summary>
        /// Scans the thresholds from the highest down. A rate below all of them returns None.
        /// </summary>
        public JUDGEMENT CheckJudgementByTiming(float rate)
        {
            JUDGEMENT judge = JUDGEMENT.None;
            for (int i = RATE_JUDGEMENTS.Length - 1; i >= 0; i--)
            {
                if (RATE_JUDGEMENTS[i] <= rate)
                {
                    judge = (JUDGEMENT)(i + 1);
                    break;
                }
            }
            return judge;
        }

        /// <summary>
        /// True when the touch's x lies within RATE_JUDGEMENT_SPERFECT_X_POS_DISTANCE of the
        /// channel centre; a track without a touch never qualifies.
        /// </summary>
        public bool CheckJudgementByPosition(int channelId, TrackInfo trackInfo)
        {
            if (trackInfo.Touch != null)
            {
                float touchX = trackInfo.Touch.Pos.x;
                float centerX = TouchTrackCenter13Positions[channelId];
                float distance = Mathf.Abs(centerX - touchX);
                return RATE_JUDGEMENT_SPERFECT_X_POS_DISTANCE > distance;
            }
            return false;
        }

        #endregion
        #region [Audio & SFX]

        // #define ($SOUND)
        public int PlaySfx(INGAME_SFX sfx)
        {
            // Returns the play handle, which the continue countdown keeps so it can stop the beep.
            return PreloadedIngameSfxs[(int)sfx].Play(1f, 0.5f, 0f, false);
        }
        // #end

        #endregion
        #region [Sequencer]

        public float AudioSyncSec
        {
            // Sequencer time since the music started; it needs a sequencer.
            get { return Sequencer.Sec - AudioStartSec; }
        }

        public static float DefaultNoteSyncSec
        {
            get { return 0.08f; }
        }

        /// <summary>
        /// Example: a NoteSync setting of 2 gives 0.08 + 0.08 = 0.16 s.
        /// </summary>
        public static float NoteSyncSec
        {
            get { return DefaultNoteSyncSec + Setting.NoteSync * 0.04f; }
        }

        public static float DefaultCalibrationSec
        {
            get { return 0.1f; }
        }

        public static float CalibrationSec
        {
            // Default 0.1 s plus the user calibration; judgement windows compare against note
            // times shifted by this.
            get { return DefaultCalibrationSec + Setting.Calibration; }
        }

        #endregion
		#region [Debug]

		// #define ($COLLECTER)
        public static void WriteFatalLog(string log)
        {
            // Forwards to Unity's warning log.
            UnityEngine.Debug.LogWarning(log);
        }

        private static void SetupFatalLog()
        {
        }
        // #end

		#endregion

        #region [Types]

        public sealed class LongNoteInfo
        {
            /// <summary>
            /// Shared state of one long chain. Start and Last bound the linked Note list, and
            /// Current is the note the player has reached. The flags record misses and releases,
            /// both now and at any time in this run.
            /// </summary>
            public Note Start;
            public Note Last;
            public Note Current;
            public float ComboDuration;
            public bool IsMiss;
            public bool IsMissEvenOnce;
            public bool IsReleased;
            public bool IsReleasedEvenOnce;
            public bool IsTouchTest;
            public IngameTouch Touch;

            /// <summary>
            /// Private, so Create is the only way to build a chain.
            /// </summary>
            private LongNoteInfo()
            {
            }

            /// <summary>
            /// Static scratch of 16 entries shared by every Create call. A tick group can collect
            /// at most 16 slide entries.
            /// </summary>
            private static SlideOrderBuffer[] SlideBuffer = new SlideOrderBuffer[16];

            public override string ToString()
            {
                return new StringBuilder(256)
                    .Append("{s:").Append(Start != null ? Start.Id : -1)
                    .Append(", l:").Append(Last != null ? Last.Id : -1)
                    .Append(", c:").Append(Current != null ? Current.Id : -1)
                    .Append(", comboDur:").Append(ComboDuration)
                    .Append(", miss:").Append(IsMiss)
                    .Append(", missEvenOnce:").Append(IsMissEvenOnce)
                    .Append(", released:").Append(IsReleased)
                    .Append(", relEvenOnce:").Append(IsReleasedEvenOnce)
                    .Append("}").ToString();
            }

            /// <summary>
            /// Builds a chain from a long start by scanning the id-ordered notes. Same-group notes
            /// on the start's tick with lower ids join first as a slide. Later notes are then
            /// linked tick by tick, with several same-group notes on one tick linked together in
            /// ascending property order. The next start with the same property ends the chain.
            /// Notes already in a chain are skipped.
            /// </summary>
            public static void Create(Note start, FastArray<Note> notes)
            {
                if (start.LongInfo != null)
                {
                    return;
                }

                LongNoteInfo info = start.LongInfo = new LongNoteInfo();
                info.Start = info.Last = start;
                // Property 11 starts the low group, which takes properties up to 20; other starts
                // take properties of 20 and above.
                bool isLowGroup = start.Property == 11;
                int tick = start.Tick;
                int slideCount = 0;
                SlideOrderBuffer slide = new SlideOrderBuffer();

                // Backward scan over notes sharing the start's tick.
                for (int i = start.Id - 1; 0 <= i; i--)
                {
                    Note prev = notes[i];
                    if (tick != prev.Tick)
                    {
                        if (0 < slideCount)
                        {
                            CollectSlide(info, notes, slideCount);
                        }
                        break;
                    }

                    if (prev.IsLongNote && prev.LongInfo == null)
                    {
                        if (prev.IsLongStart)
                        {
                            continue;
                        }
                        if (isLowGroup && 20 < prev.Property)
                        {
                            continue;
                        }
                        if (!isLowGroup && prev.Property < 20)
                        {
                            continue;
                        }

                        slide.Id = prev.Id;
                        slide.Property = prev.Property;
                        slide.Use = true;
                        slide.BufferIdx = slideCount;
                        SlideBuffer[slideCount++] = slide;
                    }
                }

                bool isNextStart = false;
                for (int i = start.Id + 1, iMax = notes.Count; i < iMax; i++)
                {
                    Note next = notes[i];
                    if (tick != next.Tick)
                    {
                        if (isNextStart)
                        {
                            break;
                        }
                        tick = next.Tick;
                    }

                    if (next.IsLongNote && next.LongInfo == null)
                    {
                        if (next.IsLongStart)
                        {
                            // The next start with the same property ends this chain.
                            if (start.Property == next.Property)
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (isLowGroup && 20 < next.Property)
                            {
                                continue;
                            }
                            if (!isLowGroup && next.Property < 20)
                            {
                                continue;
                            }

                            // Looks ahead through the rest of this tick for same-group companions,
                            // and also for a same-property start.
                            slideCount = 0;
                            for (int j = i + 1; j < iMax; j++)
                            {
                                Note same = notes[j];
                                if (tick != same.Tick)
                                {
                                    break;
                                }

                                if (same.IsLongStart)
                                {
                                    if (start.Property == same.Property)
                                    {
                                        isNextStart = true;
                                    }
                                }
                                else
                                {
                                    if (!same.IsLongNote)
                                    {
                                        continue;
                                    }
                                    if (isLowGroup && 20 < same.Property)
                                    {
                                        continue;
                                    }
                                    if (!isLowGroup && same.Property < 20)
                                    {
                                        continue;
                                    }

                                    slide.Id = same.Id;
                                    slide.Property = same.Property;
                                    slide.Use = true;
                                    slide.BufferIdx = slideCount;
                                    SlideBuffer[slideCount++] = slide;
                                }
                            }

                            // A same-property start on this tick ends the chain without taking
                            // next.
                            if (isNextStart)
                            {
                                break;
                            }

                            // With companions, next joins them and the group is linked in property
                            // order; alone, next is appended directly.
                            if (0 < slideCount)
                            {
                                slide.Id = next.Id;
                                slide.Property = next.Property;
                                slide.Use = true;
                                slide.BufferIdx = slideCount;
                                SlideBuffer[slideCount++] = slide;
                                CollectSlide(info, notes, slideCount);
                            }
                            else
                            {
                                info.Last.LongNext = next;
                                next.LongPrev = info.Last;
                                info.Last = next;
                                next.LongInfo = info;
                            }
                        }
                    }
                }

                MarkSetSlide(info);
            }

            /// <summary>
            /// Selection sort over the buffer: each round appends the unused entry with the
            /// smallest property and marks it used. Properties 23, 21 and 22 are linked as 21, 22,
            /// 23.
            /// </summary>
            private static void CollectSlide(LongNoteInfo thiz, FastArray<Note> notes, int slideCnt)
            {
                SlideOrderBuffer pick = new SlideOrderBuffer();
                for (int remain = slideCnt; 0 < remain; remain--)
                {
                    pick.Property = int.MaxValue;
                    for (int i = 0; i < slideCnt; i++)
                    {
                        if (!SlideBuffer[i].Use)
                        {
                            continue;
                        }
                        if (pick.Property > SlideBuffer[i].Property)
                        {
                            pick = SlideBuffer[i];
                        }
                    }

                    Note note = notes[pick.Id];
                    thiz.Last.LongNext = note;
                    note.LongPrev = thiz.Last;
                    thiz.Last = note;
                    note.LongInfo = thiz;
                    SlideBuffer[pick.BufferIdx].Use = false;
                }
            }

            /// <summary>
            /// Marks both notes of every link that stays on the same tick as slide notes.
            /// </summary>
            private static void MarkSetSlide(LongNoteInfo thiz)
            {
                for (Note note = thiz.Start; note != null; note = note.LongNext)
                {
                    if (note.LongNext != null && note.Tick == note.LongNext.Tick)
                    {
                        note.IsLongSlide = true;
                        note.LongNext.IsLongSlide = true;
                    }
                }
            }

            /// <summary>
            /// Keeps the chain links and resets only the runtime flags, combo progress, current
            /// note and touch.
            /// </summary>
            public void Clear()
            {
                IsMiss = IsMissEvenOnce = false;
                IsReleased = IsReleasedEvenOnce = false;
                ComboDuration = 0f;
                Current = null;
                Touch = null;
            }

            private struct SlideOrderBuffer
            {
                public int Id;
                public int Property;
                public bool Use;
                public int BufferIdx;

                public override string ToString()
                {
                    return "id:" + Id + ", p:" + Property + ", u:" + Use + ", bidx:" + BufferIdx;
                }
            }
        }

        public sealed class Note
        {
            /// <summary>
            /// One sequence event plus its runtime state. Origin values come straight from the
            /// event, Sec and Tick are shifted by the note sync offset, and the Cali values are
            /// shifted by the calibration offset that the judgement windows use.
            /// </summary>
            public SEQEvent Raw;
            public bool IsPlayNote;
            /// <summary>
            /// True until the first judgement or End. It decides score and first-hit effects.
            /// </summary>
            public bool IsFirst;
            public bool IsEnd;
            public float JudgeRate;
            public int JudgeTick;
            public JUDGEMENT Judge;
            public int Id;
            public int ChannelId;
            public int IndexInChannel;
            public int TickOrigin;
            public int TickEndOrigin;
            public int Tick;
            public int TickEnd;
            public int TickCali;
            public int TickEndCali;
            public float SecOrigin;
            public float SecEndOrigin;
            public float Sec;
            public float SecEnd;
            public float SecCali;
            public float SecCaliEnd;
            public bool IsView;
            public int Duration;
            public int ObjectId;
            public int Property;
            public float PosOrigin01;
            public float Pos01;
            public float PosAccel01;
            public float PosCali01;
            public float PosCaliAccel01;
            public Vector2 Pos2d;
            public Vector2 PosCali2d;
            public Vector2 Size2d;
            public Vector2 RenderSize2d;
            public Rect Rect2d;
            public Vector2 TouchSize2d;
            public Rect TouchRect2d;
            public LongNoteInfo LongInfo;
            public Note LongPrev;
            public Note LongNext;
            public bool IsLongNote;
            public bool IsLongSlide;
            public bool IsSpecial;
            public NOTE_TYPE NoteType;
            /// <summary>
            /// -1 means the note carries no gem.
            /// </summary>
            public int SpecialType = -1;

            /// <summary>
            /// Copies the raw event and derives its shifted times and ticks. A play note with
            /// property 0 is a single note; 11 and 21 start a long chain, and any other nonzero
            /// property is a long middle or end. Non-play events get the type None.
            /// </summary>
            public unsafe Note(SeqContext context, SEQEvent* raw, bool isPlayNote, float noteSyncSec, float calibrationSec)
            {
                Raw = *raw;
                IsPlayNote = isPlayNote;
                Id = Raw.eventId;
                ChannelId = Raw.channelId;
                IndexInChannel = Raw.indexInChannel;
                SecOrigin = Raw.sec;
                SecEndOrigin = Raw.secEnd;
                Sec = Raw.sec + noteSyncSec;
                SecEnd = Raw.secEnd + noteSyncSec;
                SecCali = Raw.sec + calibrationSec;
                SecCaliEnd = Raw.secEnd + calibrationSec;
                TickOrigin = Raw.tick;
                TickEndOrigin = Raw.tickEnd;
                Tick = context.SecToTick(Sec);
                TickEnd = context.SecToTick(SecEnd);
                TickCali = context.SecToTick(SecCali);
                TickEndCali = context.SecToTick(SecCaliEnd);
                Duration = Raw.duration;
                ObjectId = Raw.objectId;
                Property = Raw.property;

                if (isPlayNote)
                {
                    if (Property == 0)
                    {
                        NoteType = NOTE_TYPE.Default;
                    }
                    else
                    {
                        NoteType = (Property == 11 || Property == 21) ? NOTE_TYPE.LongStart : NOTE_TYPE.Long;
                        IsLongNote = true;
                    }
                }
                else
                {
                    NoteType = NOTE_TYPE.None;
                }

                Clear();
            }

            public bool IsLongStart
            {
                get { return NOTE_TYPE.LongStart == NoteType; }
            }

            public bool IsLongMiddle
            {
                get { return NOTE_TYPE.Long == NoteType; }
            }

            /// <summary>
            /// Any long note without a successor counts as an end, including an unlinked start.
            /// </summary>
            public bool IsLongEnd
            {
                get { return IsLongNote && null == LongNext; }
            }

            /// <summary>
            /// True when this note is the note its chain has currently reached.
            /// </summary>
            public bool IsLongCurrent
            {
                get { return LongInfo != null && LongInfo.Current == this; }
            }

            public bool HasLongLine
            {
                get { return IsLongNote && !IsLongEnd; }
            }

            /// <summary>
            /// Resets runtime state for a replay; links and timing stay. Only the start note clears
            /// the chain's shared state.
            /// </summary>
            public void Clear()
            {
                Judge = JUDGEMENT.None;
                JudgeRate = 0f;
                JudgeTick = 0;
                IsFirst = true;
                IsEnd = false;
                IsView = false;
                PosOrigin01 = 0f;
                Pos01 = 0f;
                PosAccel01 = 0f;
                PosCali01 = 0f;
                PosCaliAccel01 = 0f;

                if (IsLongStart && LongInfo != null)
                {
                    LongInfo.Clear();
                }

                IsSpecial = false;
                SpecialType = -1;
            }

            /// <summary>
            /// Passing -1 clears the gem.
            /// </summary>
            public void SetSpecial(int specialType)
            {
                IsSpecial = specialType != -1;
                SpecialType = specialType;
            }

            /// <summary>
            /// Same derivation as the constructor, run again after a change in sync or calibration
            /// settings.
            /// </summary>
            public void Resync(SeqContext context, float noteSyncSec, float calibrationSec)
            {
                Sec = Raw.sec + noteSyncSec;
                SecEnd = Raw.secEnd + noteSyncSec;
                SecCali = Raw.sec + calibrationSec;
                SecCaliEnd = Raw.secEnd + calibrationSec;
                Tick = context.SecToTick(Sec);
                TickEnd = context.SecToTick(SecEnd);
                TickCali = context.SecToTick(SecCali);
                TickEndCali = context.SecToTick(SecCaliEnd);
            }

            public void SetJudgement(IngameView scene, float rate, JUDGEMENT judge, int tick)
            {
                OnJudgement(scene, rate, judge, tick);
            }

            /// <summary>
            /// Counts the first real judgement of a play note, stores the result and clears
            /// IsFirst. For long notes, the first Miss misses every unjudged note in the chain,
            /// hides the guides of those in view and drops the touch; any judgement makes this note
            /// current.
            /// </summary>
            private void OnJudgement(IngameView scene, float rate, JUDGEMENT judge, int tick)
            {
                if (IsPlayNote && Judge == JUDGEMENT.None && judge != JUDGEMENT.None)
                {
                    scene.JudgementCount[(int)judge]++;
                }

                JudgeRate = rate;
                Judge = judge;
                JudgeTick = tick;
                IsFirst = false;

                if (IsLongNote)
                {
                    if (judge == JUDGEMENT.Miss)
                    {
                        if (!LongInfo.IsMiss)
                        {
                            // IsMiss is set before the loop, so the nested calls for other notes
                            // do not repeat it.
                            LongInfo.IsMiss = true;
                            LongInfo.IsMissEvenOnce = true;
                            LongInfo.Touch = null;
                            for (Note note = LongInfo.Start; note != null; note = note.LongNext)
                            {
                                if (note.Judge == JUDGEMENT.None)
                                {
                                    note.OnJudgement(scene, 0f, JUDGEMENT.Miss, tick);
                                    if (note.IsView)
                                    {
                                        scene.Renderer.HideNoteGuide(note);
                                    }
                                }
                            }
                            LongInfo.Current = this;
                        }
                    }
                    else
                    {
                        LongInfo.Current = this;
                    }
                }
            }

            /// <summary>
            /// IsEnd lets UpdateViewNotes skip the note and advance BeforePlayStartEventId.
            /// </summary>
            public void End()
            {
                IsFirst = false;
                IsEnd = true;
            }

            public enum NOTE_TYPE
            {
                None = -1,
                Default = 0,
                LongStart = 1,
                Long = 2,
            }
        }

        /// <summary>
        /// Card stats. SetCardInfo feeds Score and Energy into the card point values, and
        /// ResetCardImage sends Grade and Level to the renderer.
        /// </summary>
        public class IngameCard
        {
            public int Grade;
            public int Level;
            public int Score;
            public int Energy;
            public bool IsRaveBonusEffect;
        }

        public class ScoreData
        {
            /// <summary>
            /// Plain and Score grow by judgement points, RealScore also includes the rave share,
            /// and CurrentRaveBonus holds the unpaid difference until ApplyRaveBonus adds it to
            /// Score.
            /// </summary>
            public double CurrentPlainScore;
            public double CurrentScore;
            public double CurrentRealScore;
            public double CurrentRaveBonus;
            public double CurrentCardBonus;
            public int NoteCount;
            public double NoteCountInv;
            public int SelectedMember;
            public double SelectedDifficultyBonus;
            public int StartGradeBonus;
            public FastValueArray<double> MemberScores = new FastValueArray<double>(15);

            /// <summary>
            /// A noteCount of 0 makes NoteCountInv infinite.
            /// </summary>
            public ScoreData(int noteCount, int memberCount, DIFFICULT_MODE difficulty, int startGradeBonus)
            {
                NoteCount = noteCount;
                NoteCountInv = 1f / noteCount;
                MemberScores.Resize(memberCount);
                SelectedDifficultyBonus = DifficultyBonus[(int)difficulty];
                StartGradeBonus = startGradeBonus;
                Reset();
            }

            /// <summary>
            /// Filled once when the type is initialized, so later edits to the difficulty statics
            /// do not reach it.
            /// </summary>
            public static double[] DifficultyBonus = new double[]
            {
                IngameView.DifficultyBonusEasy,
                IngameView.DifficultyBonusNormal,
                IngameView.DifficultyBonusHard,
            };

            /// <summary>
            /// Base score per note: with 500 notes and card point 7, it is 10000 / 500 × (7 + 3) =
            /// 200.
            /// </summary>
            private double CalcNoteScore()
            {
                return NoteCountInv * IngameView.NoteBalanceValue * (IngameView.CurrentCardPointValue + IngameView.CardBalanceValue);
            }

            /// <summary>
            /// With base 200, Perfect rate 1, rave rate 0.2 and Hard bonus 1, this gives 240
            /// against a judge score of 200, so 40 goes to the pending rave bonus.
            /// </summary>
            private double CalcRaveScore(double noteScore, JUDGEMENT judge)
            {
                return noteScore * (IngameView.JudgementScoreRate[(int)judge] + IngameView.CurrentRaveBonusRate) * SelectedDifficultyBonus;
            }

            private double CalcJudgeScore(double noteScore, JUDGEMENT judge)
            {
                return noteScore * IngameView.JudgementScoreRate[(int)judge] * SelectedDifficultyBonus;
            }

            /// <summary>
            /// None adds nothing, and Miss only clears the card bonus value shown.
            /// </summary>
            public void AddScore(JUDGEMENT judge)
            {
                if (JUDGEMENT.Miss >= judge)
                {
                    if (judge == JUDGEMENT.Miss)
                    {
                        CurrentCardBonus = 0d;
                    }
                    return;
                }

                double noteScore = CalcNoteScore();
                double raveScore = CalcRaveScore(noteScore, judge);
                double judgeScore = CalcJudgeScore(noteScore, judge);

                CurrentPlainScore += judgeScore;
                CurrentScore += judgeScore;
                CurrentRealScore += raveScore;
                CurrentRaveBonus += raveScore - judgeScore;
                CurrentCardBonus = judgeScore;
                MemberScores[SelectedMember] = MemberScores[SelectedMember] + raveScore;
            }

            /// <summary>
            /// Truncates to int. The rave output is total minus plain, so it also includes any
            /// bonus already paid into CurrentScore.
            /// </summary>
            public void CalcIngameScore(out int ingameCardScore, out int ingameScore, out int ingameRaveBonus)
            {
                int cardScore = (int)CurrentPlainScore;
                int totalScore = (int)(CurrentScore + CurrentRaveBonus);
                ingameCardScore = cardScore;
                ingameScore = totalScore;
                ingameRaveBonus = ingameScore - ingameCardScore;
            }

            /// <summary>
            /// Every total restarts from the start grade bonus, while the member scores restart at
            /// zero.
            /// </summary>
            public void Reset()
            {
                CurrentPlainScore = StartGradeBonus;
                CurrentScore = StartGradeBonus;
                CurrentRealScore = StartGradeBonus;
                CurrentRaveBonus = 0d;
                CurrentCardBonus = 0d;
                for (int i = 0; i < MemberScores.Count; i++)
                {
                    MemberScores[i] = 0d;
                }
            }

            public void NextCard(int selectedMember)
            {
                SelectedMember = selectedMember;
            }

            /// <summary>
            /// Moves the pending rave bonus into the score and returns it truncated to int.
            /// </summary>
            public int ApplyRaveBonus()
            {
                CurrentScore = CurrentRealScore = CurrentScore + CurrentRaveBonus;
                int bonus = (int)CurrentRaveBonus;
                CurrentRaveBonus = 0d;
                return bonus;
            }

            public enum Operator
            {
                Add = 0,
                Minus = 1,
                Multiply = 2,
            }
        }

        public class FeverTableData
        {
            /// <summary>
            /// Scaled by note count against BaseFeverNoteCount. 250 notes give a ratio of 2.5, so
            /// the hit count becomes 25 and the thresholds become 25, 30, 35, 40 and 40.
            /// </summary>
            public int FeverCount = IngameView.FeverLevelEnterCount;
            /// <summary>
            /// Indexed by FEVER value: entry 0 is LifeGauge and entry 1 is the threshold for
            /// leaving Begin.
            /// </summary>
            public float[] FeverLevelPoint = new float[]
            {
                0f,
                IngameView.FeverLevel_1_Enter,
                IngameView.FeverLevel_2_Enter,
                IngameView.FeverLevel_3_Enter,
                IngameView.FeverLevel_4_Enter,
                IngameView.FeverLevel_5_Enter,
            };
            /// <summary>
            /// Bonus rate per FEVER value; LifeGauge and Begin give none.
            /// </summary>
            public double[] FeverLevelBonus = new double[]
            {
                0d,
                0d,
                IngameView.FeverLevel_1_Score,
                IngameView.FeverLevel_2_Score,
                IngameView.FeverLevel_3_Score,
                IngameView.FeverLevel_4_Score,
            };

            public FeverTableData(int noteCount)
            {
                float ratio = (float)noteCount / (float)IngameView.BaseFeverNoteCount;
                FeverCount = (int)Mathf.Ceil(FeverCount * ratio);
                for (int i = 0; i < FeverLevelPoint.Length; i++)
                {
                    FeverLevelPoint[i] = FeverLevelPoint[i] * ratio;
                }
            }
        }

        public class IngameTouch
        {
            /// <summary>
            /// One tracked finger. OriginChannelId is the track under it, the AutoAim fields hold
            /// the note it locked onto, and EraseMask marks an entry Input did not refresh this
            /// frame.
            /// </summary>
            public Vector2 Pos;
            public int Id;
            public TouchPhase Phase;
            public int AutoAimChannelId;
            public Note AutoAimNote;
            public bool IsNew;
            public int OriginChannelId;
            public int OldChannelId;
            public bool EraseMask;
            /// <summary>
            /// A large sentinel value, so any real distance beats it.
            /// </summary>
            public float AutoAimDistance = 1e+09f;

            public IngameTouch()
            {
                Reset();
            }

            public IngameTouch(int id)
            {
                Reset();
                Id = id;
            }

            /// <summary>
            /// The aimed channel wins over the raw track whenever an aim is set.
            /// </summary>
            public int ChannelId
            {
                get { return IsAlreadyAutoAim ? AutoAimChannelId : OriginChannelId; }
            }

            public bool IsChannelMoved
            {
                get { return ChannelId != OriginChannelId; }
            }

            public bool IsAlreadyAutoAim
            {
                get { return -1 != AutoAimChannelId; }
            }

            /// <summary>
            /// Clears the aim and channels and marks the touch new; Id, Pos and Phase keep their
            /// values.
            /// </summary>
            public void Reset()
            {
                ClearAutoAim();
                OriginChannelId = -1;
                OldChannelId = -1;
                IsNew = true;
            }

            public void SetAutoAim(int channelId, float distance, Note note)
            {
                AutoAimChannelId = channelId;
                AutoAimDistance = distance;
                AutoAimNote = note;
            }

            public void ClearAutoAim()
            {
                AutoAimChannelId = -1;
                AutoAimDistance = 1e+09f;
                AutoAimNote = null;
            }
        }

        /// <summary>
        /// The order matters because ScoreData.DifficultyBonus is indexed by these values.
        /// </summary>
        public enum DIFFICULT_MODE
        {
            Easy = 0,
            Normal = 1,
            Hard = 2,
        }

        /// <summary>
        /// Levels move by adding or subtracting 1, and the value indexes the fever tables.
        /// </summary>
        public enum FEVER
        {
            LifeGauge = 0,
            Begin = 1,
            Fever = 2,
            FeverEx = 3,
            FeverEx2 = 4,
            FeverFinal = 5,
            FeverMaxNum = 6,
        }

        /// <summary>
        /// Positions in PreloadedIngameSfxs, in the same order LoadSfxs adds them.
        /// </summary>
        public enum INGAME_SFX
        {
            RAVE1 = 0,
            RAVE2 = 1,
            RAVE3 = 2,
            RAVE4 = 3,
            RAVEFAIL = 4,
            PAUSE = 5,
            RESUMEBEEP = 6,
            SELECT = 7,
            CANCEL = 8,
            GAMEOVER = 9,
            GEMOBTAIN = 10,
            MaxNum = 11,
        }

        /// <summary>
        /// Miss through SuperPerfect index JudgementCount and the rate tables. Comparisons such as
        /// Miss &lt; judge depend on this order.
        /// </summary>
        public enum JUDGEMENT
        {
            None = -1,
            Miss = 0,
            Good = 1,
            Perfect = 2,
            SuperPerfect = 3,
            MaxNum = 4,
        }

        public enum MODE
        {
            Unknown = -1,
            _4K = 104,
            _7K = 107,
            _13K = 113,
        }

        /// <summary>
        /// Update handles Waiting, Intro, Running and EndingRaveFinal; the remaining states do
        /// nothing in Update.
        /// </summary>
        public enum STATE
        {
            Waiting = 0,
            Idle = 1,
            ReadyToStart = 2,
            Intro = 3,
            Running = 4,
            Stopped = 5,
            EndingRaveFinal = 6,
            Ending = 7,
        }

        #endregion
	}
}
