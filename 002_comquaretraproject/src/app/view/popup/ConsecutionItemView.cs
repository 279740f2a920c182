/*
 * Shows one consecutive-attendance bonus: the required day count, an optional CDN icon and
 * quantity, and a check once the streak reaches the day count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// 連続出席ボーナス. 必要な日数と報酬、達成済みならチェック.
	/// </summary>
	public class ConsecutionItemView : View
	{
		/// <summary>
		/// パラメータ
		/// </summary>
		public class Params : IDisposable
		{
			/// <summary>
			/// 必要な連続日数
			/// </summary>
			public short day;
			/// <summary>
			/// アイコンタイプ(ないときは -32768)
			/// </summary>
			public short iconType;
			public WWWFile.DownloadPath iconDownloadPath;
			/// <summary>
			/// 数量(ないときは -32768)
			/// </summary>
			public int iconQuantity;

			public void Dispose()
			{
				day = 0;
				iconType = 0;
				iconDownloadPath = null;
				iconQuantity = 0;
			}
		}

		Params paramBuffer;
		[SerializeField] Text day;
		[SerializeField] RawImage icon;
		[SerializeField] Text quantity;
		[SerializeField] UICache check;

		/// <summary>
		/// 出力情報取得(同じバッファを消して返す)
		/// </summary>
		public Params GetParam()
		{
			// The same Params object is returned on every call and cleared by Dispose after the
			// first, so values from an earlier call do not survive the next one.
			if (paramBuffer == null)
			{
				return paramBuffer = new Params();
			}

			paramBuffer.Dispose();
			return paramBuffer;
		}

		/// <summary>
		/// 更新. 連続日数が必要な日数に届いていればチェック、playEffect ならチェックの演出を再生する.
		/// </summary>
		public void Refresh(Params p, int consecutiveCount, bool playEffect = false)
		{
			if (p == null)
			{
				return;
			}

			day.text = p.day.ToString();

			icon.gameObject.SetActive(p.iconDownloadPath != null);
			if (p.iconDownloadPath != null)
			{
				icon.SetCdnTexture(p.iconDownloadPath, null, null, true, true, null);
			}

			// The quantity is hidden only for the short.MinValue marker (-32768); its text is
			// written either way.
			quantity.gameObject.SetActive(p.iconQuantity != short.MinValue);
			quantity.text = p.iconQuantity.ToCommaSeparatedStringI(3);

			// For example, day 7 is checked at a count of 7 or more but not at 6. A day of 0, as
			// after Dispose, is never checked.
			bool isChecked = (0 < p.day && p.day <= consecutiveCount);
			check.gameObject.SetActive(isChecked);
			if (isChecked && playEffect && check.animation)
			{
				check.animation.Play();
			}
		}
	}
}
