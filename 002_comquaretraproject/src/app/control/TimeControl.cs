using System;
using UnityEngine;
using SEQ;
using com.quaretra.project.client;
using com.quaretra.project.client.command;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// Game clock anchored to a server UTC timestamp. It moves forward with the native monotonic
	/// clock, so device clock changes do not affect it.
	/// </summary>
	public static class TimeControl
	{
		private const string CLASSNAME = "TimeControl";
		
		public static long NativeMonotonicTimeMs { get { return (long)seq.seq_platform_time_ms(); } }

		/**/
		public static bool IsOpened { get; private set; }
		public static void Open( Action< Client.NetworkHandler > callback )
		{
			Close( );
			IsOpened = true;
			
			// Open always refreshes, and IsSynced stays false until the server replies.
			Refresh( callback, true ); // 서버에서 UTC 기준 시간을 얻을 수 없으면 즉시 에러 핸들러 콜백을 부를 수 있게, 반드시 네트워크 테스팅을 요청한다. 
		}
		
		public static void Close( )
		{
			if ( IsOpened )
			{
				IsOpened = false;
				
				// Close only clears the sync flag. The last anchor values are kept but can no
				// longer be read through the guarded getters.
				IsSynced = false;
			}
		}
		
		/**/
		public static long ServerRealTimeMs { get; private set; }
		public static System.DateTime ServerRealTime { get; private set; }
		
		public static long BaseCpuTimeMs { get; private set; }
		public static System.DateTime BaseCpuTime { get; private set; }
		
		public static TimeSpan SystemTimeTerm { get; private set; }

		public static bool IsSynced { get; private set; } 
		
		/**/
		static ulong Frame = 0;
		/// <summary>
		/// The frame counter lets UpdateCurrentTimes compute the Current* values at most once per
		/// frame.
		/// </summary>
		public static void Update( )
		{
			++Frame;
		}		

		static ulong CurrentLocalTimePerFrame_ = 0;
		static long CurrentLocalTimeMs_ = 0;
		static long CurrentTimeMs_ = 0;
		static System.DateTime CurrentTime_ = DateTime.MinValue;
		static private void UpdateCurrentTimes( )
		{
			if ( CurrentLocalTimePerFrame_ != Frame )
			{
				CurrentLocalTimePerFrame_ = Frame;
				
				// Time elapsed since sync is the current monotonic time minus the base. For
				// example, base 5000 and now 65000 give 60000 ms, which is added to the server
				// timestamp.
				CurrentLocalTimeMs_ = NativeMonotonicTimeMs - BaseCpuTimeMs;
				CurrentTimeMs_ = ServerRealTimeMs + CurrentLocalTimeMs_;
				CurrentTime_ = System.TimeExtension.MsToDateTime( CurrentTimeMs_ );
			}
		}

		// 서버에서 지정한 UTC 시간을 현재 타임 포인트로 환산하여 반환. 리부팅, 휴식 등 시스템 시계에 문제가 발생하면 시스템 시간에 다시 동기화됨.
		public static long CurrentLocalTimeMs
		{
			get
			{
				if ( IsSynced == false )
					return -1;

				UpdateCurrentTimes( ); // 1프레임 마다 갱신할 수 있게...

				return CurrentLocalTimeMs_;
			}
		}
		public static long CurrentTimeMs
		{
			get
			{
				if ( IsSynced == false )
					return -1;
				
				UpdateCurrentTimes( ); // 1프레임 마다 갱신할 수 있게...

				return CurrentTimeMs_;
			}
		}
		public static System.DateTime CurrentTime
		{
			get
			{
				if ( IsSynced == false )
					return DateTime.MinValue;
				
				UpdateCurrentTimes( ); // 1프레임 마다 갱신할 수 있게...
				
				return CurrentTime_;
			}
		}
		
		/// <summary>
		/// Whole days since DateTime.MinValue, taken from ticks.
		/// </summary>
		public static long CurrentDay // Unity.DateTime 으로 연산하니까 제대로 나오지 않음.
		{
			get
			{
				// When unsynced, the getters return -1, MinValue, 0 or Sunday. Callers have to
				// tell these values apart from real results.
				if ( IsSynced == false )
					return 0;
				
				TimeSpan as_timespan = new TimeSpan( CurrentTime.Ticks );
				return (long)as_timespan.TotalDays;
			}
		}
		
		public static int CurrentDayOfMonth // 해당 월의 몇 번째 날짜
		{
			get
			{
				if ( IsSynced == false )
					return 0;
					
				return CurrentTime.Day;
			}
		}
		
		public static DayOfWeek CurrentDayOfWeek
		{
			get
			{
				if ( IsSynced == false )
					return DayOfWeek.Sunday;
					
				return CurrentTime.DayOfWeek;
			}
		}
		
		// 디바이스의 시간이 설정 변경되더라도 영향이 없는 시간
		public static long RealLocalTimeMs
		{
			get
			{
				if ( IsSynced == false )
					return -1;
				// Unlike the Current* values, this is recomputed on every read and not cached per
				// frame.
				return NativeMonotonicTimeMs - BaseCpuTimeMs;
			}
		}
		public static long RealTimeMs
		{
			get
			{
				if ( IsSynced == false )
					return -1;
				return ServerRealTimeMs + RealLocalTimeMs;
			}
		}
		public static System.DateTime RealTime // timezone이 필요하면 RealTime을 반환 받아 직접 타임존으로 설정하면 됨.
		{
			get
			{
				if ( IsSynced == false )
					return DateTime.MinValue;
				return System.TimeExtension.MsToDateTime( RealTimeMs );
			}
		}
		
		public static long RealDay
		{
			get
			{
				if ( IsSynced == false )
					return 0;
					
				TimeSpan as_timespan = new TimeSpan( RealTime.Ticks );
				return (long)as_timespan.TotalDays;
			}
		}
		
		public static int RealDayOfMonth
		{
			get
			{
				if ( IsSynced == false )
					return 0;
					
				return RealTime.Day;
			}
		}
		
		public static DayOfWeek RealDayOfWeek
		{
			get
			{
				if ( IsSynced == false )
					return DayOfWeek.Sunday;
					
				return RealTime.DayOfWeek;
			}
		}
		
		// 디바이스의 시스템 시간을 적용한 시간. 플레이 타임이 적용되지 않은 시간.
		public static System.DateTime RealTimeBySystem
		{
			get
			{
				if ( IsSynced == false )
					return DateTime.MinValue;
				// SystemTimeTerm is server time minus device UTC at sync. It follows the device
				// clock, so changing device time shifts this value.
				return System.DateTime.UtcNow.Add( SystemTimeTerm );
			}
		}
		
		/**/
		public static int RefreshGeneration { get; private set; }
		public static void Refresh( Action< Client.NetworkHandler > callback, bool isNetworkTest = false )
		{
			// Each call bumps the generation, so only the newest request's reply is applied and an
			// older reply is dropped, callback included.
			int generation = ++RefreshGeneration;
			// Synced state is cleared at once, so readers get the unsynced values until the reply
			// arrives.
			IsSynced = false;
			
			Platform.getTimestamp( (Client.NetworkHandler handle, long timestamp) =>
			{
				if ( generation == RefreshGeneration ) // 연속적인 axk 전송이 이뤄질 때 과거의 axk에 의한 핸들러는 무시되어야 한다. 
				{
					if ( handle.isSucceed )
					{
						ServerRealTimeMs = timestamp;
						ServerRealTime = System.TimeExtension.MsToDateTime( ServerRealTimeMs );
						// The monotonic base is sampled when the reply is handled, not when the
						// request was sent, so network latency is not counted in the offset.
						BaseCpuTimeMs = NativeMonotonicTimeMs;
						BaseCpuTime = System.TimeExtension.MsToDateTime( BaseCpuTimeMs );
						SystemTimeTerm = ServerRealTime - System.DateTime.UtcNow;
						IsSynced = true;
					}
					
					// The callback runs on failure as well, but only for the current generation.
					if ( callback != null )
					{
						callback( handle );
					}
				}
			}, isNetworkTest )
			.setTimer( 15f, -1f )
			.setExternalOption(isNetworkTest ? 1 : 0);
		}
	}
}
