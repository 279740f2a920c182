// Stand-in for EnhancedScroller (EnhancedUI, an asset-store list view that recycles its cell views), with the
// maker's paging additions (pageJumpToOffset, pageCellCenterOffset, pageTime, pageJumpComplete, IsPressed).
// Its delegates and IEnhancedScrollerDelegate are the first commit's (EnhancedUI/EnhancedScroller/EnhancedScroller.cs).
// Nothing is drawn and there is no screen to fill, so every cell is in view: ReloadData asks the delegate for
// all its cells, and the active cell views are the children of the scroller's "Container" object, where a host
// or a test finds and taps them; recycled ones wait under an inactive "Recycled Cells" object.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public class EnhancedScroller : MonoBehaviour
	{
		public enum ScrollDirectionEnum
		{
			Vertical,
			Horizontal
		}

		/// <summary>The stand-in tweens linearly whatever the type; immediate jumps at once.</summary>
		public enum TweenType
		{
			immediate,
			linear
		}

		public ScrollDirectionEnum scrollDirection;
		public RectOffset padding = new RectOffset();

		public float snapJumpToOffset;
		public float snapCellCenterOffset;
		public TweenType snapTweenType;
		public float snapTweenTime;

		public float pageJumpToOffset;
		public float pageCellCenterOffset;
		public float pageTime;

		/// <summary>Called when a swipe of the user settles on a page.</summary>
		public ScrollerSnappedDelegate pageJumpComplete;

		public IEnhancedScrollerDelegate Delegate { get; set; }

		/// <summary>There is no touch screen here, so the list is never held down.</summary>
		public bool IsPressed { get { return false; } }

		readonly List<EnhancedScrollerCellView> activeCellViews = new List<EnhancedScrollerCellView>();
		readonly List<EnhancedScrollerCellView> recycledCellViews = new List<EnhancedScrollerCellView>();
		readonly List<float> cellViewSizes = new List<float>();
		Transform container;
		Transform recycledContainer;
		float scrollPosition;
		Coroutine tween;

		public int NumberOfCells { get { return Delegate != null ? Delegate.GetNumberOfCells(this) : 0; } }

		public int StartDataIndex { get { return activeCellViews.Count > 0 ? activeCellViews[0].dataIndex : 0; } }

		public int EndDataIndex { get { return activeCellViews.Count > 0 ? activeCellViews[activeCellViews.Count - 1].dataIndex : 0; } }

		/// <summary>The length of the list's own rect along its scroll direction.</summary>
		public float ScrollRectSize
		{
			get
			{
				var rt = GetComponent<RectTransform>();
				if (rt == null) return 0f;
				return scrollDirection == ScrollDirectionEnum.Vertical ? rt.rect.height : rt.rect.width;
			}
		}

		/// <summary>How far the list scrolls: its cells and padding less the rect that shows them.</summary>
		float ScrollSize
		{
			get
			{
				float size = scrollDirection == ScrollDirectionEnum.Vertical ? padding.top + padding.bottom : padding.left + padding.right;
				foreach (var s in cellViewSizes) size += s;
				return Mathf.Max(0f, size - ScrollRectSize);
			}
		}

		public float ScrollPosition
		{
			get { return scrollPosition; }
			set { scrollPosition = Mathf.Clamp(value, 0f, ScrollSize); }
		}

		Transform Container
		{
			get
			{
				if (container == null)
				{
					container = new GameObject("Container").transform;
					container.SetParent(transform, false);
					recycledContainer = new GameObject("Recycled Cells").transform;
					recycledContainer.SetParent(transform, false);
					recycledContainer.gameObject.SetActive(false);
				}
				return container;
			}
		}

		/// <summary>Recycles every cell view and asks the delegate again for the cells; the factor (0..1) places the list.</summary>
		public void ReloadData(float scrollPositionFactor = 0f)
		{
			var parent = Container;
			foreach (var cellView in activeCellViews)
			{
				cellView.transform.SetParent(recycledContainer, false);
				recycledCellViews.Add(cellView);
			}
			activeCellViews.Clear();
			cellViewSizes.Clear();
			if (Delegate == null) return;

			int count = Delegate.GetNumberOfCells(this);
			for (int i = 0; i < count; i++)
				cellViewSizes.Add(Delegate.GetCellViewSize(this, i));
			ScrollPosition = scrollPositionFactor * ScrollSize;

			for (int i = 0; i < count; i++)
			{
				var cellView = Delegate.GetCellView(this, i, i);
				cellView.cellIndex = i;
				cellView.dataIndex = i;
				cellView.transform.SetParent(parent, false);
				cellView.gameObject.SetActive(true);
				activeCellViews.Add(cellView);
			}
		}

		/// <summary>A recycled view of the prefab's kind, or a new copy of the prefab.</summary>
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			var cellView = recycledCellViews.Find(c => c.cellIdentifier == cellPrefab.cellIdentifier);
			if (cellView != null)
			{
				recycledCellViews.Remove(cellView);
				return cellView;
			}
			cellView = Instantiate(cellPrefab.gameObject).GetComponent<EnhancedScrollerCellView>();
			cellView.cellIdentifier = cellPrefab.cellIdentifier;
			cellView.transform.SetParent(Container, false);
			return cellView;
		}

		public void RefreshActiveCellViews()
		{
			foreach (var cellView in activeCellViews)
				cellView.RefreshCellView();
		}

		/// <summary>
		/// Scrolls so that the cell starts at scrollerOffset (0..1) of the rect, moved by cellOffset (0..1) of the
		/// cell's size; a tween runs over tweenTime on the frame loop, and jumpComplete is called at its end.
		/// </summary>
		public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
			TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
		{
			float position = scrollDirection == ScrollDirectionEnum.Vertical ? padding.top : padding.left;
			for (int i = 0; i < dataIndex && i < cellViewSizes.Count; i++)
				position += cellViewSizes[i];
			if (dataIndex >= 0 && dataIndex < cellViewSizes.Count)
				position += cellOffset * cellViewSizes[dataIndex];
			position = Mathf.Clamp(position - scrollerOffset * ScrollRectSize, 0f, ScrollSize);

			if (tween != null) StopCoroutine(tween);
			tween = null;
			if (tweenType == TweenType.immediate || tweenTime <= 0f)
			{
				ScrollPosition = position;
				if (jumpComplete != null) jumpComplete();
				return;
			}
			tween = StartCoroutine(Tween(ScrollPosition, position, tweenTime, jumpComplete));
		}

		IEnumerator Tween(float from, float to, float time, Action jumpComplete)
		{
			for (float t = 0f; t < time; t += Time.deltaTime)
			{
				ScrollPosition = from + (to - from) * (t / time);
				yield return null;
			}
			ScrollPosition = to;
			tween = null;
			if (jumpComplete != null) jumpComplete();
		}
	}
}
