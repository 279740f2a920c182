using UnityEngine;

/// <summary>
/// 화면 좌표와 NGUI 로컬 좌표(화면 가운데가 원점, 기준 해상도 단위) 사이의 변환. 기준 해상도 전체가 화면 안에 들도록 맞춘다.
/// </summary>
public static class NGUIPosition
{
	static float referenceWidth = 1136f;
	static float referenceHeight = 640f;

	public static void Setup( float width, float height )
	{
		referenceWidth = width;
		referenceHeight = height;
	}

	/// <summary>
	/// 예: 기준 1136x640, 화면 2272x1280 이면 화면 (1136, 640) 은 (0, 0), (2272, 1280) 은 (568, 320).
	/// </summary>
	public static Vector2 TouchPosToNGUILocalPos( Vector2 screenPos )
	{
		float scale = Mathf.Max( referenceWidth / Screen.width, referenceHeight / Screen.height );
		return new Vector2( ( screenPos.x - Screen.width * 0.5f ) * scale, ( screenPos.y - Screen.height * 0.5f ) * scale );
	}
}
