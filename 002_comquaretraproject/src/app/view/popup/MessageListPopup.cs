using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;
using EnhancedUI.EnhancedScroller;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// Post box: one MessageItem row per message in the scroller, or the empty text; a row's detail,
	/// receipt and delete buttons and the receive-all button go to the handlers with this popup.
	/// </summary>
	public class MessageListPopup : Popup, IEnhancedScrollerDelegate
	{
		public class Params : Popup.Params
		{
			public string emptyText;
			public string noticeText;
			public string receiptText;
			/// <summary>
			/// Whether anything can be received; the receive-all button is enabled only then.
			/// </summary>
			public bool isReceipt;
			public MessageItem.Params[] itemParamsArray;

			public Action<MessageListPopup> onClickedAllReceiptHandler;
			public Action<long, MessageListPopup> onClickedItemReceiptHandler;
			public Action<long, MessageListPopup> onClickedItemDeleteHandler;
			public Action<long, MessageListPopup> onClickedItemDetailHandler;
		}

		[SerializeField] private EnhancedScroller messageScroller;
		[SerializeField] private MessageItem cellViewPrefab;
		[SerializeField] private float cellSize = 150;
		[SerializeField] private Text emptyText;
		[SerializeField] private Text noticeText;
		[SerializeField] private ButtonCache btnAllReceipt;

		protected override void OnAwake()
		{
			if (btnAllReceipt.Button)
			{
				btnAllReceipt.Button.onClick.AddListener(() =>
				{
					Params p = (Params)paramBuffer;
					if (IsOpened && null != p.onClickedAllReceiptHandler)
					{
						p.onClickedAllReceiptHandler(this);
					}
				});
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			messageScroller.Delegate = this;
			SetData((Params)paramBuffer);
		}

		/// <summary>
		/// Shows a new list (the popup's own texts and handlers are kept from the new params too).
		/// </summary>
		public void SetData(Params p)
		{
			paramBuffer = p;

			int count = (null != p.itemParamsArray ? p.itemParamsArray.Length : 0);
			for (int i = 0; i < count; i++)
			{
				MessageItem.Params item = p.itemParamsArray[i];
				item.isOdd = (i % 2 == 1);
				item.clickedCallback = OnClickedItem;
			}

			emptyText.text = p.emptyText;
			emptyText.gameObject.SetActive(count == 0);
			noticeText.text = p.noticeText;
			btnAllReceipt.Text = p.receiptText;
			btnAllReceipt.Interactable = p.isReceipt;

			messageScroller.ReloadData(0f);
		}

		private void OnClickedItem(long objectId, MessageItem.BUTTON_TYPE type)
		{
			Params p = (Params)paramBuffer;
			Action<long, MessageListPopup> handler = null;
			switch (type)
			{
				case MessageItem.BUTTON_TYPE.Detail: handler = p.onClickedItemDetailHandler; break;
				case MessageItem.BUTTON_TYPE.Receipt: handler = p.onClickedItemReceiptHandler; break;
				case MessageItem.BUTTON_TYPE.Delete: handler = p.onClickedItemDeleteHandler; break;
			}
			if (IsOpened && null != handler)
			{
				handler(objectId, this);
			}
		}

		#region IEnhancedScrollerDelegate

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			Params p = (Params)paramBuffer;
			return (null != p && null != p.itemParamsArray ? p.itemParamsArray.Length : 0);
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			return cellSize;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			MessageItem item = (MessageItem)scroller.GetCellView(cellViewPrefab);
			item.name = dataIndex.ToString();
			item.SetData(((Params)paramBuffer).itemParamsArray[dataIndex]);
			return item;
		}

		#endregion
	}
}
