namespace System
{
	public static class TimeExtension
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 유닉스 시간(밀리초)을 UTC DateTime 으로.
		/// </summary>
		public static DateTime MsToDateTime(this long ms)
		{
			return Epoch.AddMilliseconds(ms);
		}

		/// <summary>
		/// DateTime 을 유닉스 시간(밀리초)으로. Kind 가 Local 이면 UTC 로 바꾼 뒤에 잰다.
		/// </summary>
		public static long DateTimeToUnixTimeMs(this DateTime time)
		{
			return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
		}
	}
}
