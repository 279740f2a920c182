using UnityEngine;

/// <summary>
/// 코드로 누름을 판정하는 NGUI 버튼의 영역. 놓인 자리(로컬 위치)를 가운데로 하는 size 크기의 사각형이다.
/// </summary>
public class UIButtonCode : MonoBehaviour
{
	[SerializeField]
	private Vector2 size;

	public Rect rect
	{
		get
		{
			Vector3 center = transform.localPosition;
			return new Rect( center.x - size.x * 0.5f, center.y - size.y * 0.5f, size.x, size.y );
		}
	}
}
