/*
 * Builds the list of update notices to show from the stored UpdateNoticeData entries. Open wraps
 * every stored entry in a Data keyed by code, and each Data queues its image for download.
 * UpdateDisplayList then keeps the notices for the current built-in language, sorts them by Index,
 * and drops those outside their display term or past their show limit. ShowCount is kept in user
 * prefs and checked against each notice's ShowLimit. Close drops both collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ext.Collection.AntiGC;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.util;
using com.quaretra.project.client.storage;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control.contents
{
	public class UpdateNoticeControl
	{
		#region Constants

		private const string CLASSNAME = "UpdateNoticeControl";
		#endregion

		#region Static Properties

		public static Int32 RefreshTime = 300;

		/// <summary>
		/// A single count kept in user prefs under one key for all notices, and 0 when never set.
		/// </summary>
		public static Int32 ShowCount
		{
			get { return UserControl.Prefs.GetInt( "update_notice_show_count", 0 ); }
			set { UserControl.Prefs.SetInt( "update_notice_show_count", value ); }
		}
		public static Boolean IsOpened { get; private set; }

		public static Dictionary<Int16, Data> Map { get; private set; }
		public static FastArray<Data> DisplayList { get; private set; }
		#endregion

		#region API - Actions

		public static void Open()
		{
			Close();

			IsOpened = true;

			Map = new Dictionary<Int16, Data>( Storage<Int16, UpdateNoticeData>.Count );

			var iter = Storage<Int16, UpdateNoticeData>.First;
			while ( iter != null )
			{
				var kvpUpdateNotice = iter.Value;
				// The node is advanced before its value is used, so the loop ends when the last
				// node's Next is null.
				iter = iter.Next;

				var model = kvpUpdateNotice.Value;
				var ctrl = new Data( model );
				Map.Add( kvpUpdateNotice.Key, ctrl );
			}

			// The display list is built right away, so it is ready as soon as Open returns.
			UpdateDisplayList();
		}
		public static void Close()
		{
			if ( IsOpened == false )
				return;

			IsOpened = false;

			Map = null;
			DisplayList = null;
		}

		public static Data Find( Int16 code )
		{
			Data notice;
			if ( IsOpened == true && Map.TryGetValue( code, out notice ) == true )
				return notice;

			return null;
		}


		/// <summary>
		/// Does nothing while closed; it can be called again to recompute the list as time passes
		/// or ShowCount changes.
		/// </summary>
		public static void UpdateDisplayList()
		{
			if ( IsOpened == false )
				return;

			// 보일 수 있는 리스트만 추출 및 순서 배치.
			var tmpList = new List<Data>();
			var iter    = Map.GetEnumerator();
			while ( iter.MoveNext() == true )
			{
				// An entry that throws is logged and skipped, so one bad notice does not stop the
				// rest.
				try
				{
					var notice = iter.Current.Value;
					if ( notice.TargetLanguage != LocaleControl.LanguageBuiltInType )
						continue;
					tmpList.Add( notice );
				}
				catch ( Exception e )
				{
					Debug.LogWarning( e );
				}
			}
			// Sorts by Index in ascending order: indexes 3, 1, 2 become 1, 2, 3. Equal indexes
			// compare as 0, and List.Sort is not stable, so their order is not fixed.
			tmpList.Sort( ( Data l, Data r ) => { return l.Index < r.Index ? -1:l.Index > r.Index ? 1:0; } );
			var now      = TimeControl.CurrentTime;
			// Capacity is the count before the time and limit filters, so it can be larger than
			// what ends up in the list.
			DisplayList = new FastArray<Data>( tmpList.Count );
			for ( Int32 index = 0; index < tmpList.Count; ++index )
			{
				try
				{
					var notice = tmpList[ index ];

					// 기간이 상기 안에 있는 것만 선별합니다.
					if ( notice.IsDisplayed( now ) == false )
						continue;

					// 노출 횟수가 모두 소진된 것 삭제.
					if ( notice.IsActivated( ShowCount ) == false )
						continue;

					DisplayList.Add( notice );
				}
				catch ( Exception e )
				{
					Debug.LogWarning( e );
					Debug.LogWarning( "IDX:" + index );
				}
			}
		}
		#endregion

		#region API - Properties

		/// <summary>
		/// True when any notice in the display list is still under its limit for the current
		/// ShowCount; it does not check the display term again.
		/// </summary>
		public static Boolean IsValid
		{
			get
			{
				if ( IsOpened == false )
					return false;

				for ( var i = 0; i < DisplayList.Count; i++ )
				{
					var tmpItem = DisplayList[ i ];
					if ( tmpItem.IsActivated( ShowCount ) == true )
						return true;
				}
				return false;
			}
		}
		#endregion

		#region Classes

		public class Data
		{
			private UpdateNoticeData model;

			public Data( UpdateNoticeData model )
			{
				this.model = model;

				// The image path is built from the model's image, the update notice folder and the
				// code, then queued for download while Open runs.
				ImagePath = AssetPathControl.ToImagePath( this.model.image, AssetPathControl.PATH_FOLDER_IMAGE_UPDATE_NOTICE, this.Code.ToString() );

				AssetControl.AddDownloadPath( ImagePath );
			}

			public Int16 Code { get { return this.model.code; } }
			public Int16 Index { get { return this.model.index; } }
			public Language TargetLanguage { get { return this.model.targetLanguage; } }
			public Int16? ShowLimit { get { return this.model.showLimit; } }
			public String Subject { get { return this.model.subject; } }
			public String Description { get { return this.model.description; } }
			/// <summary>
			/// A new Term is built from the model on every read.
			/// </summary>
			public Term DisplayTerm { get { return this.model.ToTerm( 5, -5 ); } }

			public WWWFile.DownloadPath ImagePath { get; set; }


			public Boolean IsDisplayed( DateTime now )
			{
				return DisplayTerm.Contains( now );
			}
			/// <summary>
			/// With ShowLimit 3, counts 0 to 2 return true and 3 returns false; a null, zero or
			/// negative limit means no limit.
			/// </summary>
			public Boolean IsActivated( Int32 count )
			{
				if ( ShowLimit != null && 0 < ShowLimit.Value )
					return ( count < ShowLimit.Value );

				// 최대 노출 횟수 제한 없음.
				return true;
			}
		}
		#endregion
	}
}
