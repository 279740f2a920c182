using System.IO;

namespace Ext
{
	public static class SystemExtension
	{
		public static Stream ToStream(this byte[] bytes)
		{
			return new MemoryStream(bytes);
		}
	}
}
