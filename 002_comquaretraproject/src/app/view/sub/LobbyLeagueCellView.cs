/*
 * Recyclable scroller cell holding one RankingItem. The first SetItem clones the item template
 * under this cell, keeps the clone, stores the handler, fills the clone and wires the cell button
 * to the callback. Later calls only refresh. RefreshCellView asks the handler for Params for the
 * cell's dataIndex.
 */
using System;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class LobbyLeagueCellView : EnhancedScrollerCellView
	{
		public delegate RankingItem.Params OnEventListener(RankingItem view, int dataIndex);

		[SerializeField]
		private ButtonCache button;

		[SerializeField]
		private RankingItem item;

		[SerializeField]
		private bool isInstantiate;

		private OnEventListener onEventListener;

		public RankingItem Item { get { return item; } }

		void Awake ()
		{
			// Resets the serialized flag so that each new instance clones its own item.
			isInstantiate = false;
		}

		public override void RefreshCellView()
		{
			if (onEventListener != null)
			{
				item.Refresh(onEventListener(item, dataIndex));
			}
		}

		public void SetItem(OnEventListener handler, Action<GameObject> callback = null)
		{
			if (item == null)
			{
				return;
			}

			// After the first setup, the handler and callback passed here are ignored, and those
			// from the first call stay in use.
			if (isInstantiate)
			{
				RefreshCellView();
				return;
			}

			// The template object is copied, and the item field is pointed at the copy below.
			GameObject go = UnityEngine.Object.Instantiate<GameObject>(item.gameObject);
			if (go == null)
			{
				return;
			}

			go.name = item.name;
			go.transform.SetParent(transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;

			RankingItem casted_item = go.GetComponent<RankingItem>();
			if (casted_item == null)
			{
				return;
			}

			item = casted_item;
			onEventListener = handler;
			isInstantiate = true;

			RefreshCellView();
			// Clearing the listeners first leaves exactly one click handler on the button.
			button.Button.onClick.RemoveAllListeners();
			button.Button.onClick.AddListener(delegate(){
				if (callback != null)
				{
					callback(gameObject);
				}
			});
		}
	}
}
