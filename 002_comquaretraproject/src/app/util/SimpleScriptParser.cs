using System.Collections.Generic;

namespace com.quaretra.project.app.util
{
	/// <summary>
	/// "키워드=값;키워드=값" 형식의 짧은 스크립트를 읽는다. 값에는 ';' 가 올 수 없고 ',' 는 올 수 있다(예: "ScoreMinMax=500000,1000000").
	/// 앞뒤 공백은 지우고, 빈 항목은 건너뛰며, '=' 가 없는 항목은 값이 빈 문자열이다.
	/// </summary>
	public static class SimpleScriptParser
	{
		public class Data
		{
			public string keyword;
			public string value;
		}

		public static List<Data> Parse(string script)
		{
			var result = new List<Data>();
			if (string.IsNullOrEmpty(script))
				return result;

			foreach (var item in script.Split(';'))
			{
				var text = item.Trim();
				if (0 == text.Length)
					continue;

				int equal = text.IndexOf('=');
				result.Add(new Data {
					keyword = (0 > equal) ? text : text.Substring(0, equal).Trim(),
					value = (0 > equal) ? string.Empty : text.Substring(equal + 1).Trim(),
				});
			}
			return result;
		}
	}
}
