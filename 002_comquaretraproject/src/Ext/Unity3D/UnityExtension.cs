using System;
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

		/// <summary>
		/// 0xRRGGBBAA 를 Color32 로.
		/// </summary>
		public static Color32 ToColor32(this uint rgba)
		{
			return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
		}

		/// <summary>
		/// "RRGGBB" 나 "RRGGBBAA" (앞의 '#' 는 있어도 된다) 를 Color32 로. 알파가 없으면 불투명.
		/// </summary>
		public static Color32 ToColor32(this string hex)
		{
			hex = hex.TrimStart('#');
			return 6 == hex.Length ? (Convert.ToUInt32(hex, 16) << 8 | 0xFF).ToColor32() : Convert.ToUInt32(hex, 16).ToColor32();
		}
	}
}
