namespace Ext.String
{
	/// <summary>
	/// URI 의 쿼리 부분을 다룬다. CDN 파일의 쿼리는 그 파일의 버전으로 쓰인다.
	/// </summary>
	public static class UriQuery
	{
		/// <summary>
		/// '?' 뒤의 텍스트. 쿼리가 없으면 null. 예: "http://cdn/a.png?v=3" 은 "v=3".
		/// </summary>
		public static string ExtractQueryText(string uri)
		{
			int index = null == uri ? -1 : uri.IndexOf('?');
			return 0 > index ? null : uri.Substring(index + 1);
		}
	}
}
