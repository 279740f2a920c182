/*
 * Shows one day of the comeback reward list. Callers fill the buffer from GetParam and pass it, or
 * null, to Refresh, and a null hides the whole row. The mask picks which of the today and checked
 * overlays shows and whether the button can be pressed, and a press is raised as EVENT.Receipt
 * with the pressed object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;
using Ext.String;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// 復帰ユーザーの報酬
	/// 一日当たり
	/// </summary>
	public class ComebackItemView : View
	{
		/// <summary>
		/// 値なし (short.MinValue)
		/// </summary>
		private const int NO_VALUE = short.MinValue;

		/// <summary>
		/// パラメータ
		/// </summary>
		public class Params : IDisposable
		{
			public string day;
			public string name;
			public short iconType;
			public WWWFile.DownloadPath iconPath;
			public int iconQuantity;
			public MASK mask;

			public void Dispose()
			{
				day = null;
				name = null;
				iconType = 0;
				iconPath = null;
				iconQuantity = 0;
				mask = MASK.None;
			}
		}

		/// <summary>
		/// マスク
		/// </summary>
		public enum MASK
		{
			None,
			Today,
			/// <summary>
			/// チェック済み
			/// </summary>
			Check,
		}

		Params paramBuffer;
		[SerializeField] ButtonCache button;
		[SerializeField] Text day;
		[SerializeField] Text itemName;
		[SerializeField] RawImage icon;
		[SerializeField] Text quantity;
		[SerializeField] UICache today;
		[SerializeField] UICache check;

		/// <summary>
		/// 出力情報取得 (いつも同じバッファを消して返す)
		/// </summary>
		public Params GetParam()
		{
			// Every call hands back the same object cleared by Dispose, so a caller still holding
			// an earlier result sees it emptied.
			if (paramBuffer == null)
			{
				return paramBuffer = new Params();
			}

			paramBuffer.Dispose();
			return paramBuffer;
		}

		/// <summary>
		/// 更新
		/// パラメータが無ければ (その日の報酬が無い) 隠す
		/// </summary>
		public void Refresh(Params p)
		{
			gameObject.SetActive(p != null);
			if (p == null)
			{
				return;
			}

			day.text = p.day;
			itemName.text = p.name;

			icon.gameObject.SetActive(p.iconPath != null);
			if (p.iconPath != null)
			{
				icon.SetCdnTexture(p.iconPath);
			}
			// Only NO_VALUE hides the count; a cleared buffer has 0, which still shows.
			quantity.gameObject.SetActive(p.iconQuantity != NO_VALUE);
			// The text is written even when the count is hidden.
			quantity.text = p.iconQuantity.ToCommaSeparatedStringI(3);

			// None shows neither overlay, and each mask value turns on at most one.
			today.gameObject.SetActive(p.mask == MASK.Today);
			check.gameObject.SetActive(p.mask == MASK.Check);

			// 今日の報酬だけ受け取れる
			button.Interactable = (p.mask == MASK.Today);
		}

		/// <summary>
		/// クリック
		/// </summary>
		/// <param name="go">タッチしたオブジェクト</param>
		public void OnClick(GameObject go)
		{
			DoEvent(EVENT.Receipt, go);
		}

		// イベント
		public enum EVENT
		{
			// 取得
			Receipt,
		}
	}
}
