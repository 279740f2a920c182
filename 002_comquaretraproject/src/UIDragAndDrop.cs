using System;
using UnityEngine;

/// <summary>
/// 드래그할 수 있는 버튼. 위치는 트랙 위의 0..1 값이고, UseX / UseY 가 움직이는 축을 정한다.
/// 드래그의 시작, 이동, 놓기를 각 이벤트로 알린다.
/// </summary>
public class UIDragAndDrop : MonoBehaviour
{
	public bool UseX;
	public bool UseY;

	public Action<UIDragAndDrop> OnEventDragStart;
	public Action<UIDragAndDrop> OnEventDragging;
	public Action<UIDragAndDrop> OnEventDrop;

	public Vector2 NormalizedPos { get; set; }

	public bool IsEnabled {
		get { return enabled; }
		set { enabled = value; }
	}
}
