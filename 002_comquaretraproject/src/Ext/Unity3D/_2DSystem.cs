using UnityEngine;

namespace Ext.Unity3D
{
	public static class _2DSystem
	{
		/// <summary>
		/// 화면의 해상도를 바꾼다. 0 인 쪽은 지금의 크기를 그대로 쓴다.
		/// </summary>
		public static void Resize(int width, int height)
		{
			Screen.SetResolution(0 < width ? width : Screen.width, 0 < height ? height : Screen.height, true);
		}
	}
}
