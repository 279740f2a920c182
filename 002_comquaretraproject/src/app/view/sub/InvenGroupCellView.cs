/*
 * Scroller cell that clones its InvenGroupItemView template on first use. It refreshes the clone
 * with Params the listener returns for the cell's dataIndex. It has no button; the callback
 * receives the new item view once.
 */
using UnityEngine;
using System;
using EnhancedUI.EnhancedScroller;

namespace com.quaretra.project.app.view.sub
{
	public class InvenGroupCellView : EnhancedScrollerCellView
	{
		[SerializeField] private InvenGroupItemView item;
		[SerializeField] private bool isInstantiate;

		public delegate InvenGroupItemView.Params OnEventListener(InvenGroupItemView view, int dataIndex);

		private OnEventListener onEventListener;

		public InvenGroupItemView Item { get { return item; } }

		private void Awake()
		{
			isInstantiate = false;
		}

		/// <summary>
		/// Without a listener nothing is refreshed.
		/// </summary>
		public override void RefreshCellView()
		{
			if (onEventListener != null)
			{
				item.Refresh(onEventListener.Invoke(item, dataIndex));
			}
		}

		public void SetItem(OnEventListener handler, Action<InvenGroupItemView> callback = null)
		{
			if (item == null)
			{
				return;
			}

			// Later calls only refresh, so the handler from the first successful call stays in
			// use.
			if (isInstantiate)
			{
				RefreshCellView();
				return;
			}

			// instantiate
			GameObject itemObj = GameObject.Instantiate(item.gameObject) as GameObject;
			// On a failed clone or component lookup, isInstantiate stays false and the next call
			// retries.
			if (itemObj == null)
			{
				return;
			}

			itemObj.name = item.name;
			itemObj.transform.SetParent(transform);
			itemObj.transform.localScale = Vector3.one;
			itemObj.transform.localPosition = Vector3.zero;

			InvenGroupItemView view = itemObj.GetComponent<InvenGroupItemView>();
			if (view == null)
			{
				return;
			}

			item = view;
			onEventListener = handler;
			isInstantiate = true;

			RefreshCellView();

			// Runs only on the first successful setup, after the initial refresh, and receives the
			// clone.
			if (callback != null)
			{
				callback(item);
			}
		}
	}
}
