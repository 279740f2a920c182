/*
 * Builds the flat row list behind music selection from MusicControl.DisplayList. Open either lists
 * every music in order or groups the musics into foldable folders: one header per team group with
 * cleared musics, then a locked folder of uncleared ones. A folder's musics are added only when
 * its tag is in openFolders. Each row is a Slot holding a MusicData or a FoldableData header, and
 * DisplayMusicMap maps each listed music to its row. The lookup helpers read these lists, so they
 * need Open first.
 */
using System.Collections.Generic;
using Ext.Collection.AntiGC;
using UnityEngine;
using Ext.Unity3D.Cdn;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control.contents
{
	public class SelectMusicControl
	{
		//--------------------------------------------------//
		public class Slot
		{
			public Slot( CATEGORY category, TYPE type, Data data)
			{
				Category = category;
				Type = type;
				Data = data;
			}
			
			public CATEGORY Category { get; set; }
			public TYPE Type { get; set; }
			public Data Data { get; set; }
			
			/// <summary>
			/// Non-null only for a Team header whose data is a FoldableGroupData; locked headers
			/// and music rows give null.
			/// </summary>
			public InventoryControl.GroupItem GroupItem
			{
				get
				{
					if( Category == CATEGORY.Team && Type == TYPE.Header)
					{
						FoldableGroupData foldableGroupData = Data as FoldableGroupData;
						if( foldableGroupData != null)
						{
							return foldableGroupData.GroupItem;
						}
					}
					return null;
				}
			}

			/// <summary>
			/// Non-null only for a music row whose data is a MusicData.
			/// </summary>
			public MusicControl.Data Music
			{
				get
				{
					if( Type == TYPE.Music)
					{
						MusicData musicData = Data as MusicData;
						if( musicData != null)
						{
							return musicData.Music;
						}
					}

					return null;
				}
			}

			/// <summary>
			/// Adds the album image path of a music row to pathList; headers add nothing.
			/// </summary>
			public void ExtractPath( List<WWWFile.DownloadPath> pathList)
			{
				if( Type == TYPE.Music)
				{
					AssetControl.AddPathSafe( pathList, Music.AlbumImagePath);				
				}
			}
		}
		
		//--------------------------------------------------//
		public abstract class Data
		{
			public Data( Slot parent)
			{
				Parent = parent;
			}
			
			/// <summary>
			/// Null for header data and for rows built by CollectDefault. A music row inside a
			/// folder points at its header Slot.
			/// </summary>
			public Slot Parent { get; private set; }
		}
		
		//--------------------------------------------------//
		public class MusicData : SelectMusicControl.Data
		{
			public MusicData( Slot parent, MusicControl.Data music) : base( parent)
			{
				Music = music;
			}
			
			public MusicControl.Data Music { get; private set; }
		}
		
		//--------------------------------------------------//
		public class FoldableData : SelectMusicControl.Data
		{
			/// <summary>
			/// StarCurrent and StarMax are totals over the folder's musics. SubSlotCount counts the
			/// folder's musics whether or not it is open.
			/// </summary>
			public FoldableData( Slot parent, int folderTag, bool opened, int subSlotCount, int starCurrent, int starMax) : base( parent)
			{
				FolderTag = folderTag;
				IsOpened = opened;
				SubSlotCount = subSlotCount;
				StarCurrent = starCurrent;
				StarMax = starMax;
			}
			
			public int FolderTag { get; private set; }
			public bool IsOpened { get; private set; }
			public int SubSlotCount { get; private set; }
			public int StarCurrent { get; private set;}
			public int StarMax { get; private set;}
		}
		
		//--------------------------------------------------//
		public class FoldableGroupData : FoldableData
		{
			public FoldableGroupData( Slot parent, int folderTag, bool opened, int subSlotCount, int starCurrent, int starMax, InventoryControl.GroupItem groupItem) : 
				base( parent, folderTag, opened, subSlotCount, starCurrent, starMax)
			{
				GroupItem = groupItem;
			}
			
			public InventoryControl.GroupItem GroupItem { get; set; }			
		}
		
		//--------------------------------------------------//
		public enum CATEGORY{ Default = 0, Team, Locked}
		public enum OPTION{ None = 0, Sort }
		public enum TYPE{ Header = 0, Music}
		
		//--------------------------------------------------//
		const string CLASSNAME = "SelectMusicControl";

		//--------------------------------------------------//
		public const int FOLDERTAG_TEAM_BASE	= 100000;
		/// <summary>
		/// Team tags span 100000 to 199999, so the locked tag 200000 never falls inside the team
		/// range.
		/// </summary>
		public const int FOLDERTAG_TEAM_END		= FOLDERTAG_TEAM_BASE + 99999;
		public const int FOLDER_TAG_LOCKED		= 200000;
		
		/// <summary>
		/// Search flags pack row types in bits 0 to 3, categories in bits 4 to 7 and open state in
		/// bits 8 and 9.
		/// </summary>
		public const int SEARCH_TYP_HEADER		= 1;
		public const int SEARCH_TYP_MUSIC		= 2;
		public const int SEARCH_TYP_TAIL		= 4;
		public const int SEARCH_TYP_REWARD		= 8;
		public const int SEARCH_TYP_OBJECT		= SEARCH_TYP_HEADER | SEARCH_TYP_MUSIC | SEARCH_TYP_REWARD;
		public const int SEARCH_TYP_ALL			= SEARCH_TYP_HEADER | SEARCH_TYP_MUSIC | SEARCH_TYP_REWARD;

		public const int SEARCH_CAT_TEAM		= 1 << 4;
		public const int SEARCH_CAT_DAYS		= 1 << 5;
		public const int SEARCH_CAT_LOCK		= 1 << 6;
		public const int SEARCH_CAT_CHAPTER		= 1 << 7;
		public const int SEARCH_CAT_ALL			= SEARCH_CAT_CHAPTER;
		
		public const int SEARCH_OPENED			= 1 << 8;
		public const int SEARCH_CLOSED			= 1 << 9;
		public const int SEARCH_OPENCLOSE		= SEARCH_OPENED | SEARCH_CLOSED;
		
		//--------------------------------------------------//
		public static bool IsOpened { get; private set; }
		public static FastArray< Slot> DisplayList { get; private set; }
		public static Dictionary<short, int> DisplayMusicMap { get; private set; }
		
		/// <summary>
		/// openFolders is read only by the Sort option. A null array leaves every folder closed.
		/// </summary>
		public static void Open( OPTION option, Difficult difficult, int[] openFolders)
		{
			Close();
			IsOpened = true;

			DisplayList = new FastArray<Slot>( MusicControl.DisplayList.Count * 2);
			DisplayMusicMap = new Dictionary<short, int>( DisplayList.Capacity);

			switch( option)
			{
			case OPTION.None:
				CollectDefault( difficult);
				break;
			case OPTION.Sort:
				CollectSorted( difficult, openFolders);
				break;
			}
		}
		
		public static void Close()
		{
			if( IsOpened)
			{
				IsOpened = false;
				DisplayList = null;
				DisplayMusicMap = null;
			}
		}

		//--------------------------------------------------//
		private static void CollectDefault( Difficult difficult)
		{
			int displayIndex = 0;
			for( int i = 0; i < MusicControl.DisplayList.Count; ++i)
			{
				MusicControl.Data musicData = MusicControl.DisplayList[i];
				// Rows here get no parent, and each row index equals the music's position in
				// MusicControl.DisplayList. Dictionary.Add throws if the same code appears twice.
				DisplayList.Add( new Slot( CATEGORY.Default, TYPE.Music, new MusicData( null, musicData)));
				DisplayMusicMap.Add( musicData.Code, displayIndex++);
			}
		}

		private static void CollectSorted( Difficult difficult, int[] openFolders)
		{
			// Team folders are added before the locked folder, so they come first in DisplayList.
			CollectSorted_Team( difficult, openFolders);
			CollectSorted_Locked( difficult, openFolders);
		}

		private static void CollectSorted_Team( Difficult difficult, int[] openFolders)
		{
			InventoryControl.UpdateDisplayGroupList();
			for( int i = 0; i < InventoryControl.DisplayGroupList.Count; ++i)
			{
				InventoryControl.GroupItem groupItem = InventoryControl.DisplayGroupList[i];
				int folderTag = GroupCodeToFolderTag( groupItem.Group.Code);
				FastArray<MusicControl.Data> groupMusicList = ExtractMusics( CATEGORY.Team, groupItem, difficult);
				// A group gets a header only when at least one of its musics is cleared at this
				// difficulty; groups with none are left out entirely.
				if( 0 < groupMusicList.Count)
				{
					int starCountTemp = GetStarCountByDifficult( groupMusicList, difficult); 
					// Three stars per music: a group of 4 musics gives StarMax 12.
					int starCountMax = groupMusicList.Count * 3;
					bool isOpened = IsContains( openFolders, folderTag);
					FoldableGroupData header = new FoldableGroupData( null, folderTag, isOpened, groupMusicList.Count, starCountTemp, starCountMax, groupItem);
					Slot headerSlot = new Slot( CATEGORY.Team, TYPE.Header, header);
					DisplayList.Add( headerSlot);

					// Example: with 4 rows already present, the header lands at index 4 and three
					// opened musics get 5, 6 and 7. A closed folder adds no music rows and no map
					// entries.
					if( isOpened)
					{
						// The value stored per code is the absolute index in DisplayList.
						int displayIndex = DisplayList.Count;
						for( int j = 0; j < groupMusicList.Count; ++j)
						{
							MusicControl.Data musicData = groupMusicList[j];
							DisplayList.Add( new Slot( headerSlot.Category, TYPE.Music, new MusicData( headerSlot, musicData)));
							DisplayMusicMap.Add( musicData.Code, displayIndex++);
						}
					}
				}
			}
		}

		private static void CollectSorted_Locked( Difficult difficult, int[] openFolders)
		{
			int folderTag = FOLDER_TAG_LOCKED;
			// Every music not cleared at this difficulty lands here whatever its group. Team
			// folders take only cleared musics, so no music is listed in two folders.
			FastArray<MusicControl.Data> lockedMusicList = ExtractMusics( CATEGORY.Locked, null, difficult);
			if( 0 < lockedMusicList.Count)
			{
				int starCountTemp = 0;
				int starCountMax = lockedMusicList.Count * 3;
				bool isOpened = IsContains( openFolders, folderTag);
				FoldableData header = new FoldableData( null, folderTag, isOpened, lockedMusicList.Count, starCountTemp, starCountMax);
				Slot headerSlot = new Slot( CATEGORY.Locked, TYPE.Header, header);
				DisplayList.Add( headerSlot);
				
				if( isOpened)
				{
					int displayIndex = DisplayList.Count;
					for( int i = 0; i < lockedMusicList.Count; ++i)
					{
						MusicControl.Data musicData = lockedMusicList[i];
						DisplayList.Add( new Slot( headerSlot.Category, TYPE.Music, new MusicData( headerSlot, musicData)));
						DisplayMusicMap.Add( musicData.Code, displayIndex++);
					}
				}
			}
		}

		private static FastArray<MusicControl.Data> ExtractMusics( CATEGORY category, InventoryControl.GroupItem groupItem, Difficult difficult)
		{
			FastArray<MusicControl.Data> musicList = new FastArray<MusicControl.Data>( SEARCH_CAT_DAYS);
			// The Default category matches no case, and a Team request with a null group or null
			// group data adds nothing, so both return an empty list.
			switch( category)
			{
			case CATEGORY.Team:
				if( groupItem != null)
				{
					GroupControl.Data groupData = groupItem.Group;
					if( groupData != null)
					{
						MusicControl.ExtractFromDisplayList( musicList, ( musicData) => { return ( musicData.GroupCode == groupData.Code) && GameControl.IsCleared( musicData, difficult); });
					}
				}					
				break;
			case CATEGORY.Locked:
				MusicControl.ExtractFromDisplayList( musicList, ( musicData) => { return !GameControl.IsCleared( musicData, difficult); });
				break;
			}
			return musicList;
		}

		//--------------------------------------------------//
		public static bool FolderTagIsTeam( int folderTag)
		{
			// Inclusive range check: 100042 is a team tag and 200000 is not.
			return ( FOLDERTAG_TEAM_BASE <= folderTag) && ( folderTag <= FOLDERTAG_TEAM_END);
		}
	
		public static short FolderTagToGroupCode( int folderTag)
		{
			// Inverse of GroupCodeToFolderTag: tag 100042 gives group code 42.
			return ( short)( folderTag - FOLDERTAG_TEAM_BASE);
		}

		public static int GroupCodeToFolderTag( short teamCode)
		{
			return ( teamCode + FOLDERTAG_TEAM_BASE);
		}
				
		public static bool FolderTagIsLocked( int folderTag)
		{
			return ( folderTag == FOLDER_TAG_LOCKED);
		}
		
		private static int GetStarCount( FastArray<MusicControl.Data> musics)
		{
			return GameControl.ExtractStarCount( musics, ( record) => { return GameControl.GetRecordStarCount( record); });
		}

		private static int GetStarCountByDifficult( FastArray<MusicControl.Data> musics, Difficult difficult)
		{
			return GameControl.ExtractStarCount( musics, ( record) => { return GameControl.GetRecordStarCountByDifficult( record, difficult); });
		}

		private static bool IsContains( int[] arr, int folderTag)
		{
			// Returns false for a null array or a folderTag of -1; otherwise true when any element
			// equals folderTag.
			if( ( arr != null) && ( folderTag != -1))
			{
				for( int i = 0; i < arr.Length; ++i)
				{
					if( arr[ i] == folderTag)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gives -1 for musics that are not listed, such as those inside a closed folder.
		/// </summary>
		public static int MusicCodeToDisplayIndex( short musicCode)
		{
			int displayIndex;
			if( DisplayMusicMap.TryGetValue( musicCode, out displayIndex))
			{
				return displayIndex;
			}
			return -1;
		}

		/// <summary>
		/// Scans rows from start up to start + count, clipped to DisplayList.Count, and returns the
		/// first row that passes, or -1. Here only the header and music bits and the opened and
		/// closed bits are read. A clear type bit skips rows of that type, and a clear open-state
		/// bit skips headers in that state.
		/// </summary>
		public static int SearchIndex( int start, int count, int searchFlags)
		{
			for( int last = Mathf.Min( start + count, DisplayList.Count), i = start; i < last; ++i)
			{
				Slot slot = DisplayList[ i];
				if( ( ( searchFlags & SEARCH_TYP_HEADER) == 0) && ( slot.Type == TYPE.Header)){ continue;}
				if( ( ( searchFlags & SEARCH_TYP_MUSIC) == 0) && ( slot.Type == TYPE.Music)){ continue;}

				// A music slot holds MusicData, not FoldableData, so the opened and closed
				// filters apply to headers alone.
				FoldableData foldableData = slot.Data as FoldableData;

				if( ( foldableData != null) && ( ( searchFlags & SEARCH_OPENED) == 0) && foldableData.IsOpened){ continue;}
				if( ( foldableData != null) && ( ( searchFlags & SEARCH_CLOSED) == 0) && !foldableData.IsOpened){ continue;}
				return i;
			}
			return -1;
		}

		public static int FindFirstOpenedHeaderIndex( int start, int count)
		{
			// With SEARCH_CLOSED and SEARCH_TYP_MUSIC clear, only opened headers match: rows
			// [closed header, opened header, music] searched from 0 give 1.
			return SearchIndex( start, count, ( SEARCH_TYP_HEADER | SEARCH_CAT_ALL | SEARCH_OPENED));
		}

		public static int FindHeaderIndex( int folderTag)
		{
			for( int i = 0; i < DisplayList.Count; ++i)
			{
				Slot slot = DisplayList[ i];
				if( slot.Type == TYPE.Header)
				{
					// Every header built in this class carries FoldableData, so this cast holds
					// for them.
					FoldableData foldableData = ( FoldableData)slot.Data;
					if( foldableData.FolderTag == folderTag)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public static int FindMusicIndex( short musicCode)
		{
			// A linear scan over the rows that does not read DisplayMusicMap.
			for( int i = 0; i < DisplayList.Count; ++i)
			{
				Slot slot = DisplayList[ i];
				if( slot.Type == TYPE.Music)
				{
					MusicData musicData = ( MusicData)slot.Data;
					if( musicData.Music.Code == musicCode)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public static int ToFolderTag( MusicControl.Data musicData)
		{
			// Returns the locked tag whenever the selected music code equals the unlock mission's
			// music for the selected difficulty, whatever musicData is; otherwise returns the team
			// tag of musicData's group.
			return ( GameControl.SelectedMusicCode == GameControl.UnlockMission.GetMusicCode( GameControl.SelectedDifficult)) ? FOLDER_TAG_LOCKED : GroupCodeToFolderTag( musicData.GroupCode);
		}
	}
}
