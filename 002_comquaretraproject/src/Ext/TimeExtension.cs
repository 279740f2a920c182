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
	}
}
