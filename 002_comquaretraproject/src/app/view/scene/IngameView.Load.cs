using UnityEngine;
using SEQ;
using Ext.Collection.AntiGC;

namespace com.quaretra.project.app.view.scene
{
    public partial class IngameView
    {
        /// <summary>
        /// Picks the lanes of the key mode: keyCount 4, 7 or 13, or 0 for the difficulty's (Easy
        /// 4, Normal 7, Hard 13). The lanes' touch rectangles come from their colliders, and the
        /// stride spreads the lanes over the 13 channels: 4 keys use channels 0, 4, 8 and 12, 7
        /// keys every second channel.
        /// </summary>
        private void LoadTrackInfo(int keyCount)
        {
            if (0 == keyCount)
            {
                keyCount = Difficult == DIFFICULT_MODE.Hard ? 13 : Difficult == DIFFICULT_MODE.Normal ? 7 : 4;
            }

            switch (keyCount)
            {
                case 4:
                    Mode = MODE._4K;
                    TouchTrackRectsSelected = TouchTrackRects4Key;
                    TouchTrackRectsSideSelected = TouchTrackRects4KeySide;
                    break;

                case 7:
                    Mode = MODE._7K;
                    TouchTrackRectsSelected = TouchTrackRects7Key;
                    TouchTrackRectsSideSelected = TouchTrackRects7KeySide;
                    break;

                default:
                    keyCount = TRACK_MAX_NUM;
                    Mode = MODE._13K;
                    TouchTrackRectsSelected = TouchTrackRects13Key;
                    TouchTrackRectsSideSelected = TouchTrackRects13KeySide;
                    break;
            }

            TouchTrackStride = (TRACK_MAX_NUM - 1) / (keyCount - 1);

            TouchTrackRects = new Rect[TouchTrackRectsSelected.Length];
            for (int i = 0; i < TouchTrackRects.Length; i++)
            {
                TouchTrackRects[i] = ToTouchRect(TouchTrackRectsSelected[i]);
            }
            TouchTrackSideRects = new Rect[TouchTrackRectsSideSelected.Length];
            for (int i = 0; i < TouchTrackSideRects.Length; i++)
            {
                TouchTrackSideRects[i] = ToTouchRect(TouchTrackRectsSideSelected[i]);
            }
        }

        /// <summary>
        /// The collider's box in the lanes' local coordinates (NGUI units).
        /// </summary>
        private static Rect ToTouchRect(BoxCollider2D box)
        {
            Vector3 scale = box.transform.localScale;
            Vector2 size = new Vector2(box.size.x * scale.x, box.size.y * scale.y);
            Vector2 center = (Vector2)box.transform.localPosition + new Vector2(box.offset.x * scale.x, box.offset.y * scale.y);
            return new Rect(center.x - size.x * 0.5f, center.y - size.y * 0.5f, size.x, size.y);
        }

        /// <summary>
        /// The notes of a chart, one per event (channels 0 to 12 are played, the others only drive
        /// the music and the chart), the single play notes and the count of play notes; the long
        /// notes are linked. The loading scene builds them the same way.
        /// </summary>
        public static unsafe void LoadNotes(SeqContext context, out FastArray<Note> notes, out FastArray<Note> singleNotes, out int playNoteCount)
        {
            int eventCount = context.Info.eventCount;
            float noteSyncSec = NoteSyncSec;
            float calibrationSec = CalibrationSec;
            notes = new FastArray<Note>(eventCount);
            singleNotes = new FastArray<Note>(eventCount);
            playNoteCount = 0;
            for (int i = 0; i < eventCount; i++)
            {
                SEQEvent* raw = context.GetEvent(i);
                var note = new Note(context, raw, raw->channelId < TRACK_MAX_NUM, noteSyncSec, calibrationSec);
                notes.Add(note);
                if (note.IsPlayNote)
                {
                    playNoteCount++;
                    if (!note.IsLongNote)
                    {
                        singleNotes.Add(note);
                    }
                }
            }
            for (int i = 0; i < eventCount; i++)
            {
                if (notes[i].IsLongStart)
                {
                    LongNoteInfo.Create(notes[i], notes);
                }
            }
        }

        /// <summary>
        /// Loads without the loading scene: the chart and start tick the editing tool gives on the
        /// command line, or else the test chart and music of the key (difficulty) set in the
        /// inspector. Builds the notes (channels 0 to 12 are played, the others only drive the
        /// music and the chart), links the long notes and makes the score and fever tables.
        /// </summary>
        private unsafe void LoadSequencer_Test()
        {
            string patternUri;
            string audioUri = null;
            int startTick;

            IsLoadFromTool = LoadFromTool(out patternUri, out startTick);
            if (!IsLoadFromTool)
            {
                LoadTestUnity(out patternUri, out audioUri);
            }

            Context = SeqContext.Open(patternUri);
            Sequencer = new SeqSequencer(Context);
            AudioUri = audioUri;
            Audio = audioUri != null ? MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(audioUri), true) : null;

            this.LoadTrackInfo(0);

            SequenceInfo = Context.Info;
            Tempo = Context.Tempo;

            int eventCount = SequenceInfo.eventCount;
            LoadNotes(Context, out Notes, out SingleNotes, out PlayNoteCount);

            BottomNotes = new CachedList<Note>(eventCount);
            LongNotes = new CachedList<LongNoteInfo>(eventCount);
            SpecialNotesBuffer = new CachedList<Note>(SingleNotes.Count);

            Score = new ScoreData(PlayNoteCount, Cards.Count, Difficult, 0);
            FeverTable = new FeverTableData(PlayNoteCount);

            if (IsLoadFromTool)
            {
                TestPlayTime = startTick / Tempo.tickPerSec;
            }
        }
    }
}
