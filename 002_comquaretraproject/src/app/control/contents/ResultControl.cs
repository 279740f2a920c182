/*
 * Keeps one tally per note judgement, SuperPerfect through Miss, for a play result. Open creates
 * the Note entries with Index equal to the enum value. ClearNoteList zeroes them for reuse and
 * needs Open first, since NoteList is null otherwise.
 */
using System;
using UnityEngine;
using Ext.Collection.AntiGC;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.model;

namespace com.quaretra.project.app.control.contents
{
	public class ResultControl
	{
		//--------------------------------------------------//
		public class Note
		{
			//--------------------------------------------------//
			public Note( int index)
			{
				Index = index;
				Count = 0;
				IsBest = false;
			}
			
			public int Index { get; private set; }
			public string NoteURL { get; private set; }
			public string NotePath { get; private set; }
			public int Count { get; set; }
			public bool IsBest { get; set; }
		}

		//--------------------------------------------------//
		public enum NOTE_TYPE{ SuperPerfect = 0, Perfect, Good, Miss, MaxNum }

		//--------------------------------------------------//
		public static void ClearNoteList()
		{
			for( int i = 0; i < NoteList.Count; ++i)
			{
				Note note = NoteList[i];
				note.Count = 0;
				note.IsBest = false;
			}
			// Re-sorting by Index puts NoteList[i] back on NOTE_TYPE i if the list has been
			// reordered.
			NoteList.Sort( (l, r) => { return l.Index > r.Index ? 1 : (l.Index < r.Index ? -1 : 0); });
		}

		//--------------------------------------------------//
		public static FastArray<Note> NoteList { get; private set; }
		public static bool IsOpened{ get; private set; }
		
		public static void Open()
		{
			Close();
			IsOpened = true;

			// MaxNum is 4, so exactly four notes are made, with Index 0 to 3.
			NoteList = new FastArray<Note>( (int)NOTE_TYPE.MaxNum);

			for( int i = 0, notetype = (int)NOTE_TYPE.MaxNum; i < notetype; ++i)
			{
				Note note = new Note( i);
				NoteList.Add( note);
			}
		}
		
		public static void Close()
		{
			if( IsOpened)
			{
				IsOpened = false;
				NoteList = null;
			}
		}
	}
}
