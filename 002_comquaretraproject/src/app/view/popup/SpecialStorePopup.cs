/*
 * Shows a single special-store item and passes its detail, buy and warning actions to callbacks
 * supplied in Params. OnBuild refreshes the item and binds its Detail event once. A click goes to
 * buyClickedCallback or to warningConfirmCallback depending on retBuffer.isOk, and back always
 * goes to the warning callback.
 */
using UnityEngine;

using Ext.Unity3D;
using Ext.Unity3D.UI;

using Ext = Ext.Unity3D;
using App = com.quaretra.project.app.view.popup;

namespace com.quaretra.project.app.view.popup
{
	public class SpecialStorePopup : Popup
	{
		public class Params : Popup.Params
		{
			public sub.SpecialStoreItem.Param itemParam;

			public System.Action<SpecialStorePopup> detailClickedCallback;
			public System.Action<SpecialStorePopup> buyClickedCallback;
			public System.Action<SpecialStorePopup> warningConfirmCallback;
		}

		[SerializeField]
		sub.SpecialStoreItem item;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params param = paramBuffer as Params;
			item.Refresh(param.itemParam);

			System.Action<int, object> detailEvent = item.FindEvent<sub.SpecialStoreItem.EVENT>(sub.SpecialStoreItem.EVENT.Detail);
			// Binds only when no Detail handler exists, so a rebuild does not stack handlers. The
			// handler reads paramBuffer at click time, so it always uses the current callbacks.
			if(detailEvent == null)
			{
				item.BindEvent<sub.SpecialStoreItem.EVENT>(sub.SpecialStoreItem.EVENT.Detail, (evt, arg) =>
				{
					Params current = paramBuffer as Params;
					if (current != null && current.detailClickedCallback != null) current.detailClickedCallback(this);
				});
			}
		}

		//================================================================================
		//	delegation
		//================================================================================

		protected override bool OnClickOverride(GameObject go)
		{
			Params param = paramBuffer as Params;
			if (retBuffer.isOk)
			{
				if (param.buyClickedCallback != null) param.buyClickedCallback(this);
			}
			else
			{
				if (param.warningConfirmCallback != null) param.warningConfirmCallback(this);
			}

			// Returns false for every click, whichever callback ran.
			return false;
		}

		/// <summary>
		/// Does not call base.OnBack; back only triggers the warning callback.
		/// </summary>
		public override void OnBack()
		{
			Params param = paramBuffer as Params;
			if (param.warningConfirmCallback != null) param.warningConfirmCallback(this);
		}
	}
}
