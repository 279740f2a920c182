/*
 * Lets the user pick one item from a grid built from a template. OnBuild clones the template
 * itemCount times into rows of itemRowCount and lets the caller fill each clone. It then stretches
 * the background, item area and buttons to fit the extra rows and the optional restore section.
 * Item toggles report through OnValueChanged, which turns the clone's name back into an index for
 * SelectedIndex, and that setter raises the deselect and select callbacks. OnClose destroys the
 * clones and clears the selection.
 */
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.UI.Input;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup {
	public class ChangeProfilePopup : Popup {
		public class Params : Popup.Params {
			public bool isCancellable;

			public int itemCount;
			public int selectedIndex;
			public bool useRestore;

			public Action<ChangeProfilePopup, int, GameObject> createItemCallback;
			public Action<ChangeProfilePopup, GameObject> createRestoreCallback;
			public Action<ChangeProfilePopup, int, GameObject> selectCallback;
			public Action<ChangeProfilePopup, int, GameObject> deselectCallback;
			public Action<ChangeProfilePopup, GameObject> restoreCallback;
		}

		[SerializeField] private Image background;
		[SerializeField] private UICache restore;
		[SerializeField] private UICache itemBase;
		[SerializeField] private GameObject itemType;
		/// <summary>
		/// Items per row. It must be above zero, because the height calculation divides by it.
		/// </summary>
		[SerializeField] private int itemRowCount = 4;
		[SerializeField] private Vector2 itemInterval;
		[SerializeField] private float contentsPaddingHeight = 50;
		[SerializeField] private float defaultRestoreHeight = 211;

		[SerializeField] private GameObject[] items;

		/// <summary>
		/// -1 means nothing is selected.
		/// </summary>
		private int selectedIndex = -1;

		/// <summary>
		/// Layout values for a single row with the restore section shown; OnBuild adjusts from
		/// these.
		/// </summary>
		[SerializeField] private float defaultContentsHeight;
		[SerializeField] private float defaultItemBasePosY;
		[SerializeField] private float defaultBtnPosY;

		/// <summary>
		/// Set only after the build has switched on the preselected toggle, so that change doesn't
		/// reach SelectedIndex or its callbacks.
		/// </summary>
		private bool isInit;

		public UICache Restore {
			get { return restore; }
		}

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;

			items = new GameObject[param.itemCount];
			if (itemType != null) {
				itemType.SetActive(false);

				// With 4 per row and an interval of (100, 120), item 5 lands at itemX 1, itemY 1,
				// which is position (100, -120).
				int itemX = 0, itemY = 0;
				Vector2 position = Vector2.zero;
				for (int i = 0; i < param.itemCount; i++) {
					position.x = itemInterval.x * itemX;
					position.y = -(itemInterval.y * itemY);

					var item = Instantiate(itemType);
					if (item != null) {
						// The name is the index that OnValueChanged parses back.
						item.name = i.ToString();
						item.transform.SetParent(itemBase.transform);
						item.transform.localScale = Vector3.one;
						item.transform.localPosition = position;
						item.SetActive(true);
					}

					items[i] = item;

					if (param.createItemCallback != null) {
						param.createItemCallback(this, i, item);
					}

					itemX++;
					if (0 < itemRowCount && itemRowCount <= itemX) {
						itemX = 0;
						itemY++;
					}
				}
			}

			if (0 <= param.selectedIndex && param.selectedIndex < items.Length) {
				var toggle = items[param.selectedIndex].FindComponent<Toggle>();
				if (toggle != null) {
					toggle.isOn = true;
				}
			}

			isInit = true;

			float contentsHeight = defaultContentsHeight;
			float itemBasePosY = defaultItemBasePosY;
			float btnPosY = defaultBtnPosY;

			if (param.useRestore) {
				if (restore != null) {
					restore.gameObject.SetActive(true);

					if (param.createRestoreCallback != null) {
						param.createRestoreCallback(this, restore.gameObject);
					}
				}
			} else {
				// Without restore, the contents shrink by defaultRestoreHeight, and the item area
				// and buttons move up by the same amount.
				restore.gameObject.SetActive(false);

				contentsHeight -= defaultRestoreHeight;
				itemBasePosY += defaultRestoreHeight;
				btnPosY += defaultRestoreHeight;
			}

			// Integer division counts the extra rows: 9 items at 4 per row give (8/4)=2 rows,
			// times itemInterval.y, while 1 to 4 items give 0.
			float gap = ((param.itemCount - 1) / itemRowCount) * itemInterval.y;
			contentsHeight += gap;

			ContentsHeight = contentsHeight;

			background.rectTransform.SetHeight(contentsHeight - contentsPaddingHeight);

			itemBase.transform.SetLocalPositionY(itemBasePosY);

			// The buttons move down by the height the extra rows add.
			btnOk.transform.SetLocalPositionY(btnPosY - gap);
			btnCancel.transform.SetLocalPositionY(btnPosY - gap);

			if (param.isCancellable) {
				btnOk.transform.SetLocalPositionX(132);
				BtnCancelVisible = true;
			} else {
				btnOk.transform.SetLocalPositionX(0);
				BtnCancelVisible = false;
			}

			// OK starts disabled only when no item is preselected.
			BtnOkEnable = param.selectedIndex != -1;

			selectedIndex = param.selectedIndex;
		}

		protected override void OnClose() {
			base.OnClose();

			if (items != null) {
				for (int i = 0; i < items.Length; i++) {
					var item = items[i];
					if (item != null) {
						Destroy(item);
					}
				}
				items = null;
			}

			selectedIndex = -1;
		}

		/// <summary>
		/// Setting the current value does nothing. Otherwise the old item gets deselectCallback,
		/// and the new value is clamped: -3 becomes -1, and 10 with 6 items becomes 5.
		/// selectCallback gets a null item when the result is -1.
		/// </summary>
		public int SelectedIndex {
			get { return selectedIndex; }
			set {
				if (selectedIndex == value) {
					return;
				}

				Params param = (Params) paramBuffer;

				if (selectedIndex != -1) {
					if (param != null) {
						if (param.deselectCallback != null) {
							param.deselectCallback(this, selectedIndex, items[selectedIndex]);
						}
					}
				}

				selectedIndex = value < 0 ? -1 : (items.Length <= value ? items.Length - 1 : value);

				if (param != null) {
					if (param.selectCallback != null) {
						param.selectCallback(this, selectedIndex, selectedIndex != -1 ? items[selectedIndex] : null);
					}
				}
			}
		}

		public void OnRestore(GameObject go) {
			Params param = (Params) paramBuffer;

			if (param != null) {
				if (param.restoreCallback != null) {
					param.restoreCallback(this, go);
				}
			}
		}

		/// <summary>
		/// Only toggles switching on change the selection; switching off is ignored, and the
		/// deselect comes from the setter when another item turns on.
		/// </summary>
		public void OnValueChanged(Toggle go) {
			if (go.isOn && isInit) {
				SelectedIndex = int.Parse(go.name);
			}
		}
	}
}
