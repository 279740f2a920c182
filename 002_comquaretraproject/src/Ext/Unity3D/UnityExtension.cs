using UnityEngine;

namespace Ext.Unity3D
{
	public static class UnityExtension
	{
		/// <summary>
		/// 실패한 WWW 의 HTTP 상태 코드 ("404" 등). 응답이 없었으면 빈 문자열.
		/// </summary>
		public static string GetHttpStatus(WWW www)
		{
			string status;
			if (null == www || null == www.responseHeaders || !www.responseHeaders.TryGetValue("STATUS", out status))
				return string.Empty;

			string[] parts = status.Split(' ');
			return 1 < parts.Length ? parts[1] : string.Empty;
		}
	}
}
