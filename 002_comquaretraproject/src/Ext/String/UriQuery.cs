using System;
using System.Collections.Generic;

namespace Ext.String
{
	/// <summary>
	/// URI 의 쿼리 부분을 다룬다. CDN 파일의 쿼리는 그 파일의 버전으로 쓰인다.
	/// Parse 는 텍스트를 '?' 앞(headText)과 쿼리의 키/값(keyValues, 쓰인 순서대로, 값은 쓰인 그대로)으로 나눈다.
	/// </summary>
	public class UriQuery
	{
		public string headText;
		public Dictionary<string, string> keyValues;

		/// <summary>
		/// isUri 이면 text 는 URI 이고 '?' 뒤가 쿼리다. 아니면 text 전체가 쿼리이고 headText 는 빈 문자열이다.
		/// </summary>
		public static UriQuery Parse(string text, bool isUri = false)
		{
			int index = !isUri ? -1 : text.IndexOf('?');
			return new UriQuery
			{
				headText = !isUri ? string.Empty : 0 > index ? text : text.Substring(0, index),
				keyValues = ExtractKeyValues(!isUri ? text : 0 > index ? null : text.Substring(index + 1), true),
			};
		}

		/// <summary>
		/// '?' 뒤의 텍스트. 쿼리가 없으면 null. 예: "http://cdn/a.png?v=3" 은 "v=3".
		/// </summary>
		public static string ExtractQueryText(string uri)
		{
			int index = null == uri ? -1 : uri.IndexOf('?');
			return 0 > index ? null : uri.Substring(index + 1);
		}

		/// <summary>
		/// "a=1&amp;b=2" (앞의 '?' 는 있어도 된다) 를 키/값으로. '=' 가 없는 항목은 값이 빈 문자열이다. 값은 %-디코드한다.
		/// </summary>
		public static Dictionary<string, string> ExtractKeyValues(string query)
		{
			return ExtractKeyValues(query, false);
		}

		static Dictionary<string, string> ExtractKeyValues(string query, bool isRaw)
		{
			var keyValues = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(query))
				return keyValues;

			foreach (string item in query.TrimStart('?').Split('&'))
			{
				if (0 == item.Length)
					continue;

				int index = item.IndexOf('=');
				string key = 0 > index ? item : item.Substring(0, index);
				string value = 0 > index ? string.Empty : item.Substring(index + 1);
				keyValues[key] = isRaw ? value : Uri.UnescapeDataString(value.Replace('+', ' '));
			}
			return keyValues;
		}
	}
}
