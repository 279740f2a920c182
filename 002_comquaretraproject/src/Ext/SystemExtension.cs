using System;
using System.IO;

namespace Ext
{
	public static class SystemExtension
	{
		/// <summary>
		/// 날짜가 없음을 나타내는 값.
		/// </summary>
		public static readonly DateTime DateNone = DateTime.MinValue;

		public static Stream ToStream(this byte[] bytes)
		{
			return new MemoryStream(bytes);
		}
	}
}
