/*
 * Fills each serialized item view with parameters from itemListener, chosen by its slot index.
 * Items that have no Receipt handler yet get one that passes the event argument to
 * onClickedItemHandler and then closes the popup.
 */
using com.quaretra.project.app.view.sub;
using Ext.Unity3D;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.quaretra.project.app.view.popup {
	public class ComebackAttendancePopup : Popup {
		public class Params : Popup.Params {
			public Func<ComebackItemView, int, ComebackItemView.Params> itemListener;
			public Action<object> onClickedItemHandler;
		}

		[SerializeField] private List<ComebackItemView> itemList;

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;

			for (int i = 0; i < itemList.Count; ++i) {
				ComebackItemView item = itemList[i];
				if (item != null) {
					item.Refresh(param.itemListener(item, i));

					var onClickedItemHandler = item.FindEvent<ComebackItemView.EVENT>(ComebackItemView.EVENT.Receipt);
					// This check keeps a later build from adding a second Receipt handler to the
					// same item.
					if (onClickedItemHandler == null) {
						item.BindEvent(ComebackItemView.EVENT.Receipt, (evt, arg) => {
							param.onClickedItemHandler(arg);

							Close();
						});
					}
				}
			}
		}
	}
}
