/*
 * Scroller cell that clones its CardSmallView template on first use. It refreshes the clone with
 * Params that a listener returns for the cell's dataIndex. Clicks on the cell button pass the
 * cell's GameObject to the callback given to SetItem.
 */
using UnityEngine;
using System;
using EnhancedUI.EnhancedScroller;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardCellView : EnhancedScrollerCellView
	{
		[SerializeField] private ButtonCache button;

		[SerializeField] private CardSmallView item;
		/// <summary>
		/// Awake resets this, so no serialized value carries into play. It becomes true once the
		/// clone has replaced item.
		/// </summary>
		[SerializeField] private bool isInstantiate;

		public delegate CardSmallView.Params OnEventListener(CardSmallView view, int dataIndex);

		private OnEventListener onEventListener;

		[SerializeField] private Vector3 itemScale = new Vector3(0.8f, 0.8f, 1f);

		public CardSmallView Item { get { return item; } }

		private void Awake()
		{
			isInstantiate = false;
		}

		/// <summary>
		/// Asks the listener for this dataIndex's Params and shows them with RefreshWithMark.
		/// Without a listener nothing changes.
		/// </summary>
		public override void RefreshCellView()
		{
			if (onEventListener != null)
			{
				item.RefreshWithMark(onEventListener.Invoke(item, dataIndex));
			}
		}

		public void SetItem(OnEventListener handler, Action<GameObject> callback = null)
		{
			if (item == null)
			{
				return;
			}

			// After the first successful setup, calls only refresh. The handler and callback from
			// that first call stay in use.
			if (isInstantiate)
			{
				RefreshCellView();
				return;
			}

			// instantiate
			GameObject itemObj = GameObject.Instantiate(item.gameObject) as GameObject;
			// If cloning or the component lookup fails, isInstantiate stays false and the next
			// call tries again.
			if (itemObj == null)
			{
				return;
			}

			itemObj.name = item.name;
			itemObj.transform.SetParent(transform);
			itemObj.transform.localScale = itemScale;
			itemObj.transform.localPosition = Vector3.zero;

			CardSmallView view = itemObj.GetComponent<CardSmallView>();
			if (view == null)
			{
				return;
			}

			item = view;
			isInstantiate = true;

			onEventListener = handler;

			RefreshCellView();

			// Existing listeners are cleared first, so one click runs the callback once.
			button.Button.onClick.RemoveAllListeners();
			button.Button.onClick.AddListener(() =>
			{
				if (callback != null)
				{
					callback(this.gameObject);
				}
			});
		}
	}
}
