using UnityEngine;

/// <summary>
/// 렌더링 해상도. 품질이 음수(높음)이면 기기 화면 그대로(ScreenEx.Real), 그 밖(낮음)에는 화면 비율을 지킨 채
/// 레이아웃 높이(640)까지 낮춘다. 기기 화면이 더 작으면 낮추지 않는다.
/// </summary>
public static class ScreenReducer
{
	private const float LAYOUT_HEIGHT = 640f;

	public static void ResetResolution(int quality)
	{
		float scale = (0 > quality || ScreenEx.Real.y <= LAYOUT_HEIGHT) ? 1f : LAYOUT_HEIGHT / ScreenEx.Real.y;
		Screen.SetResolution(Mathf.RoundToInt(ScreenEx.Real.x * scale), Mathf.RoundToInt(ScreenEx.Real.y * scale), true);
	}
}
