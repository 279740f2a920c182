/*
 * Holds daily and returning-player attendance state in static properties, filled from server
 * replies. Open resets state and marks the control usable; GetAttendanceInfo then fetches server
 * info, and OpenList rebuilds the day map that Find and IsTakeReward read. CheckAttendance and
 * ComebackAttendanceGetAndTake each send a request, turn the returned rewards into a provide list,
 * pass it to SendProvideList, then register it through CardBookControl.RegistWithProvideList
 * before reporting one API_RESULT to the caller. ComebackItem is replaced only after that
 * registration succeeds, and Close clears it along with the day map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ext;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;

namespace com.quaretra.project.app.control.contents
{
	public class AttendanceSystemControl
	{
		#region Constants

		private const String CLASSNAME = "AttendanceSystemControl";
		#endregion

		/// <summary>
		/// One attendance day: its table row, looked up by day number, and whether the server
		/// reports its reward as taken.
		/// </summary>
		public class AttendanceItem
		{
			public AttendanceItem( Int32 day, Boolean isTakeReward )
			{
				this.IsTakeReward = isTakeReward;
				// AttendanceControl.Find takes an Int16, so the day number is narrowed before the
				// lookup.
				this.Data         = AttendanceControl.Find( ( Int16 )day );
			}

			public AttendanceControl.Data Data    { get; private set; }
			public Boolean                IsTakeReward { get; set; }
		}


		/// <summary>
		/// Member values equal calendar month numbers, so GetMonthText can cast a month number
		/// straight to this enum and use the member name as the text.
		/// </summary>
		public enum MONTH_TEXT
		{
			JANUARY = 1,
			FEBRUARY = 2,
			MARCH = 3,
			APRIL = 4,
			MAY = 5,
			JUNE = 6,
			JULY = 7,
			AUGUST = 8,
			SEPTEMBER = 9,
			OCTOBER = 10,
			NOVEMBER = 11,
			DECEMBER = 12,
		}

		/// <summary>
		/// Combines a server ComebackStatus with its table data and the rewards received in the
		/// same request.
		/// </summary>
		public class ComebackAttendanceItem
		{
			private ComebackStatus status;

			public ComebackAttendanceItem( ComebackStatus status, List<ProvideControl.Data> provideList )
			{
				this.status = status;

				Data = ComebackAttendanceControl.Find( this.status.comebackAttendanceID );

				ProvideList = provideList;

				// Flattens the seven flags in order, so RewardList[0] holds isTakeReward1 and
				// RewardList[6] holds isTakeReward7.
				List<Boolean> tmpListBool = new List<Boolean>();
				tmpListBool.Add( this.status.isTakeReward1 );
				tmpListBool.Add( this.status.isTakeReward2 );
				tmpListBool.Add( this.status.isTakeReward3 );
				tmpListBool.Add( this.status.isTakeReward4 );
				tmpListBool.Add( this.status.isTakeReward5 );
				tmpListBool.Add( this.status.isTakeReward6 );
				tmpListBool.Add( this.status.isTakeReward7 );

				RewardList = tmpListBool;
			}

			public ComebackAttendanceControl.Data Data       { get; private set; }
			/// <summary>
			/// Computed from the stored status on every read by converting endAt with MsToDateTime.
			/// </summary>
			public System.DateTime                EndTime    { get { return status.endAt.MsToDateTime(); } }
			public List<ProvideControl.Data>      ProvideList{ get; private set; }
			public List<Boolean>                  RewardList { get; private set; }

			public PackageItem GetPackageItem( int index )
			{
				// Returns null when there is no table data or its item list is null or empty;
				// otherwise the index goes straight to Data.Item.
				if( Data == null || Data.Item == null || Data.Item.Count <= 0 )
					return null;

				return Data.Item[ index ];
			}
		}

		#region Static Properties

		public static Boolean IsOpened { get; private set; }

		/// <summary>
		/// Keyed by day number starting at 1, and null until OpenList runs after Open.
		/// </summary>
		public static Dictionary<Int32, AttendanceItem> Map { get; private set; }
		public static Int16 ConsecutiveCount { get; private set; }
		public static DateTime LastOpenTime { get; set; }
		
		public static ComebackAttendanceItem ComebackItem { get; set; }
		/// <summary>
		/// Close does not reset this value, unlike LastOpenTime.
		/// </summary>
		public static DateTime ComebackLastOpenTime { get; set; }
		#endregion

		#region API - Actions

		public static void Open()
		{
			// Calling Close first means reopening discards any earlier Map and ComebackItem.
			Close();

			IsOpened = true;
		}
		public static void Close()
		{
			// Close leaves ConsecutiveCount and ComebackLastOpenTime untouched.
			if ( IsOpened == false )
				return;
			
			IsOpened = false;

			Map = null;
			LastOpenTime = SystemExtension.DateNone;
			ComebackItem = null;
		}
		

		public static void OpenList( AttendanceInfo info )
		{
			// Server data that arrives while the control is closed is dropped.
			if ( IsOpened == false )
				return;

			ConsecutiveCount = info.consecutiveCount;
			var isTakeReward = info.GetTakeRewardArray();
			// The day count comes from the local AttendanceControl table, not from the server, so
			// the server's flag array must have at least this many entries.
			var count = AttendanceControl.Map.Count;
			Map = new Dictionary<Int32, AttendanceItem>( count );


			// Day numbers are one-based and flags zero-based: with 28 table rows, day 1 reads
			// isTakeReward[0] and day 28 reads isTakeReward[27].
			for ( var i = 0; i < count; i++ )
			{
				var tmpItem = new AttendanceItem( i + 1, isTakeReward[ i ] );
				Map.Add( i + 1, tmpItem );

			}
		}
		/// <summary>
		/// Returns null when closed or when the day has no entry; it expects OpenList to have
		/// filled Map since the last Open.
		/// </summary>
		public static AttendanceItem Find( Int32 day )
		{
			if ( IsOpened == true )
			{
				AttendanceItem tmpItem = null;

				if ( Map.TryGetValue( day, out tmpItem ) == true )
					return tmpItem;
			}
			
			return null;
		}


		public static String GetMonthText( Int32 month )
		{
			if ( month < 1 || month > 12 )
				return String.Empty;

			var eMonthText = ( MONTH_TEXT )month;
			return eMonthText.ToString();
		}
		#endregion
		
		#region API - Properties
		
		/// <summary>
		/// Uses today's day of the month as the Map key, so on the 15th it reports the flag of
		/// Map[15]; it is false when closed or when that day has no entry.
		/// </summary>
		public static Boolean IsTakeReward
		{
			get
			{
				if ( IsOpened == false )
					return false;
				
				var cur       = TimeControl.CurrentTime;
				var today     = cur.Day;
				var tmpItem = Find( today );
				if ( tmpItem != null )
					return tmpItem.IsTakeReward;
				
				return false;
			}
		}
		#endregion

		#region API - Request

		public static void GetAttendanceInfo( System.Action<API_RESULT> callback )
		{
			/* 출석체크 정보 조회 */
			Attendance.getAttendanceInfo( ( Client.NetworkHandler handle, AttendanceInfo info )=>
			{
				// On success the day map is rebuilt before the callback, so the caller sees Ok
				// only once Find returns the new data; any failure is reported as Except.
				if ( handle.isSucceed == true )
				{
					OpenList( info );

					if( null != callback )
						callback( API_RESULT.Ok );
				}
				else
				{
					var error = handle.code;
					
					if( null != callback )
						callback( API_RESULT.Except );
				}
			});
		}
		/// <summary>
		/// The list holds the received rewards on Ok and is null for every other result.
		/// </summary>
		public delegate void CheckAttendanceCallback( API_RESULT result, List<ProvideControl.Data> list );

		/// <summary>
		/// Ok is reported only after the rewards are registered in the card book; the tag is passed
		/// through to that registration.
		/// </summary>
		public static void CheckAttendance( CheckAttendanceCallback callback, String tag = "" )
		{
			/* 출석체크 보상 수령 및 카드북 갱신*/
			Attendance.checkAttendance( ( Client.NetworkHandler handle, List<RecentProvide> list )=>
			{
				if ( handle.isSucceed == true )
				{
					var provideList = ProvideControl.CreateList( list );

					TapjoyContentsControl.SendProvideList( provideList, "normal", "rewardDaily" );

					// 출석체크 보상 카드북에 갱신
					CheckAttendance_Step2( provideList, callback, tag );
				}
				else
				{
					// Turns server error codes into results: -12008 and -6001 give
					// NotEnoughDiamond, -12009 gives AlreadyTakeReward, and any other code gives
					// Except.
					switch ( handle.code )
					{
					case -12008:
					case -6001:		// 다이아 부족
						{
                            if ( callback != null)
                            {
                                callback( API_RESULT.NotEnoughDiamond, null );
                            }
							break;
						}

					case -12009:	// 이미 보상을 수령했습니다.
						{
                            if (callback != null)
                            {
                                callback( API_RESULT.AlreadyTakeReward, null );
                            }
							break;
						}

					default:
						{
                            if (callback != null)
                            {
                                callback( API_RESULT.Except, null );
                            }
							break;
						}
					}
				}
			} );
		}

		private static void CheckAttendance_Step2( List<ProvideControl.Data> provideList, CheckAttendanceCallback callback, String tag = "" )
		{
			CardBookControl.RegistWithProvideList( provideList, ( API_RESULT result )=>
		    {
				// Ok and Invalid both report Ok with the provide list; any other registration
				// result reports Except with a null list.
				switch( result )
				{
				case API_RESULT.Ok:
				case API_RESULT.Invalid:    // Already exists.
		        {
					if ( null != callback )
						callback( API_RESULT.Ok, provideList );
		            break;
		        }
                default:
		        {
					if ( null != callback )
						callback( API_RESULT.Except, null );
		            break;
		        }
				}
		    }, tag );
		}

		#region 복귀자 출석체크

		/// <summary>
		/// Ends early with Unavailable when the client has no comeback attendance, or with
		/// ComebackRewardOver when the cached item has expired; otherwise it asks the server.
		/// </summary>
		public static void ComebackAttendanceGetAndTake( System.Action<API_RESULT> callback )
		{
			if( Client.isComebackAttendance == false )
			{
				if( null != callback )
					callback( API_RESULT.Unavailable );

				return;
			}

			// The expiry check runs only when an item is already cached; with none, the request
			// always goes to the server.
			if( ComebackItem != null )
			{
				var now = TimeControl.CurrentTime;
				// With an EndTime of 18:00, a call at 18:01 ends here without any request.
				if( now > ComebackItem.EndTime )
				{
					if( null != callback )
						callback( API_RESULT.ComebackRewardOver );
					
					return;
				}
			}

			Attendance.comebackAttendanceGetAndTake( ( Client.NetworkHandler handle, ComebackStatus status, List<RecentProvide> list ) =>
	        {
				if ( handle.isSucceed == true )
	            {
					var provideList = ProvideControl.CreateList( list );
					TapjoyContentsControl.SendProvideList( provideList, "normal", "rewardComeback" );
					
					ComebackAttendanceGetAndTake_Step2( status, provideList, callback );
	            }
	            else
	            {
					var error = handle.code;
	
					if( null != callback )
						callback( API_RESULT.Except );
				}
			});
		}

		private static void ComebackAttendanceGetAndTake_Step2( ComebackStatus status, List<ProvideControl.Data> provideList, System.Action<API_RESULT> callback )
		{
			CardBookControl.RegistWithProvideList( provideList, ( API_RESULT result ) =>
			{
				switch( result )
				{
				case API_RESULT.Ok:
				case API_RESULT.Invalid:    // Already exists.
					{
						// A null status clears the cached item rather than keeping the old one; on
						// failure the old item stays as it was.
						ComebackItem = ( status == null ) ? null : new ComebackAttendanceItem( status, provideList );

						if ( null != callback )
							callback( API_RESULT.Ok );
						break;
					}
				default:
					{
						if ( null != callback )
							callback( API_RESULT.Except );
						break;
					}
				}
			}, String.Empty );
		}

		#endregion
		#endregion

	}
}
