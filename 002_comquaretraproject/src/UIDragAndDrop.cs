using System;
using UnityEngine;

/// <summary>
/// 드래그할 수 있는 버튼. 위치는 트랙 위의 0..1 값이고, UseX / UseY 가 움직이는 축을 정한다.
/// 드래그의 시작, 이동, 놓기를 각 이벤트로 알린다(NGUI 가 보내는 OnPress 와 OnDrag 에서).
/// </summary>
public class UIDragAndDrop : MonoBehaviour
{
	public bool UseX;
	public bool UseY;

	public Action<UIDragAndDrop> OnEventDragStart;
	public Action<UIDragAndDrop> OnEventDragging;
	public Action<UIDragAndDrop> OnEventDrop;

	public Vector2 NormalizedPos { get; set; }

	/// <summary>
	/// 트랙의 길이(픽셀). 그만큼 드래그하면 NormalizedPos 가 0 에서 1 로 움직인다.
	/// </summary>
	public float Length = 100f;

	// NGUI 가 눌린 오브젝트에 보내는 누름과 드래그.
	public void OnPress(bool isPressed)
	{
		Action<UIDragAndDrop> e = isPressed ? OnEventDragStart : OnEventDrop;
		if (enabled && e != null) e(this);
	}

	public void OnDrag(Vector2 delta)
	{
		if (!enabled) return;
		Vector2 p = NormalizedPos;
		if (UseX) p.x = Mathf.Clamp01(p.x + delta.x / Length);
		if (UseY) p.y = Mathf.Clamp01(p.y + delta.y / Length);
		NormalizedPos = p;
		if (OnEventDragging != null) OnEventDragging(this);
	}

	public bool IsEnabled {
		get { return enabled; }
		set { enabled = value; }
	}
}
