/*
 * Shows the cards a player has just received. An opening animation plays first, either a single
 * card or a normal or premium pack, and then the shuffled cards are revealed in groups of 10, 5 or
 * 1, chosen by how many are left. OnBuild shuffles the list, picks the opening view and starts
 * preOpen, which enables that view's button after a short delay. Taps, the back key and group
 * clicks all go through OnNext, which acts on state. currentIndex is the cursor into itemParams
 * shared by every group layout, and isNext records whether cards remain after a group; once none
 * remain, Ok ends the popup.
 */
using System.Collections;
using System.Collections.Generic;
using com.quaretra.project.app.view.sub;
using Ext.Unity3D.UI;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup {
	public class CardGetPopup : Popup {

		public class Params : Popup.Params {
			public string btnEquipText;
			public string btnNextText;
			public string touchText;
			public string openNormalSound;
			public string openPremiumSound;
			public string receiveWindSound;
			public string cardReceiveSound;
			public string equipSound;
			/// <summary>
			/// Cards to reveal; OnBuild shuffles this list object in place, so whoever passed it
			/// sees the new order.
			/// </summary>
			public List<CardLargeView.Params> itemParams;
			/// <summary>
			/// When this is -1, a Normal or Premium itemType still falls back to the single-card
			/// opening.
			/// </summary>
			public int itemSpriteIndex;
			public CardGetPopup.TYPE itemType;
			/// <summary>
			/// When true, the result is marked as equipped during OnBuild, before the player does
			/// anything.
			/// </summary>
			public bool autoEquip;
		}

		public class Result : Popup.Result {
			public bool isEquip;
		}

		/// <summary>
		/// Back means an opening view is on screen; each CardNX value means the group of that size
		/// is showing.
		/// </summary>
		public enum STATE {
			Back,
			Card1X,
			Card5X,
			Card10X
		}

		public enum TYPE {
			One,
			Normal,
			Premium
		}

		private const float Delay_Time = 0.5f;

		private STATE state;
		private TYPE type;

		[SerializeField] private OpenCardOneView openCardOne;
		[SerializeField] private OpenCardPackView openCardPackNormal;
		[SerializeField] private OpenCardPackView openCardPackPremium;
		[SerializeField] private AppearCardGroupView appearCardGroupX1;
		[SerializeField] private AppearCardGroupView appearCardGroupX5;
		[SerializeField] private AppearCardGroupView appearCardGroupX10;

		/// <summary>
		/// Index in itemParams of the next card not yet revealed; group Refresh calls take it by
		/// ref.
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// True when cards remain after the group now showing; it is set by each
		/// AppearCardXNLayout.
		/// </summary>
		private bool isNext;

		protected STATE State {
			get { return state; }
			set { state = value; }
		}

		protected AppearCardGroupView AppearCardGroupX1 {
			get { return appearCardGroupX1; }
		}

		protected AppearCardGroupView AppearCardGroupX5 {
			get { return appearCardGroupX5; }
		}

		protected AppearCardGroupView AppearCardGroupX10 {
			get { return appearCardGroupX10; }
		}

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;
			if (param.autoEquip) {
				OnEquip();
			}

			currentIndex = 0;
			isNext = false;
			HideAll();

			// Shuffles the reveal order with a random swap pass, so the order varies from run
			// to run.
			for (int i = param.itemParams.Count - 1; i > 0; i--) {
				// Random.Range with int arguments excludes its upper bound, so j falls in 0..i.
				// With 3 cards, i=2 swaps with slot 0, 1 or 2, then i=1 swaps with slot 0 or 1.
				int j = Random.Range(0, i + 1);
				var tmp = param.itemParams[i];
				param.itemParams[i] = param.itemParams[j];
				param.itemParams[j] = tmp;
			}

			// For example, Premium with itemSpriteIndex 3 opens the premium pack, Premium with -1
			// opens the single card, and One always opens the single card.
			switch (param.itemType) {
			case TYPE.Normal: {
				    if (param.itemSpriteIndex != -1) {
					    type = TYPE.Normal;
					    OpenNormalLayout();
				    } else {
					    type = TYPE.One;
					    OpenOneLayout();
				    }
				}
				break;
			case TYPE.Premium: {
				    if (param.itemSpriteIndex != -1) {
					    type = TYPE.Premium;
					    OpenPremiumLayout();
				    } else {
					    type = TYPE.One;
					    OpenOneLayout();
				    }
				}
				break;
			default: {
				    type = TYPE.One;
				    OpenOneLayout();
				}
				break;
			}

			// This starts after the opening layout is open, so the delayed button enable acts on a
			// view that is already showing.
			StartCoroutine(preOpen());
		}

		private IEnumerator preOpen() {
			yield return new WaitForSeconds(Delay_Time);

			Params param = (Params) paramBuffer;

			// A copy of the cursor is passed so currentIndex does not move. The 10-card group is
			// only primed here, and AppearCardX10Layout refreshes it again from the real cursor.
			int count = param.itemParams.Count - currentIndex;
			if (10 <= count) {
				int index = currentIndex;
				appearCardGroupX10.Refresh(param.itemParams, ref index);
				appearCardGroupX10.PreOpen();
			}

			switch (type) {
			case TYPE.One:
				openCardOne.activeBtn();
				break;
			case TYPE.Normal:
				openCardPackNormal.activeBtn();
				break;
			case TYPE.Premium:
				openCardPackPremium.activeBtn();
				break;
			}
		}

		protected override Popup.Result AllocResultType() {
			return new Result();
		}

		/// <summary>
		/// The back key steps the sequence forward like a tap instead of closing the popup.
		/// </summary>
		public override void OnBack() {
			OnNext();
		}

		/// <summary>
		/// The three opening views are closed unconditionally, while each group view is closed only
		/// when assigned.
		/// </summary>
		private void HideAll() {
			openCardOne.Close();
			openCardPackNormal.Close();
			openCardPackPremium.Close();

			if (appearCardGroupX1 != null) {
				appearCardGroupX1.Close();
			}

			if (appearCardGroupX5 != null) {
				appearCardGroupX5.Close();
			}

			if (appearCardGroupX10 != null) {
				appearCardGroupX10.Close();
			}
		}

		/// <summary>
		/// Each opening layout passes OnNext as the view's callback, so a touch there flows into
		/// the same state dispatch.
		/// </summary>
		private void OpenOneLayout() {
			state = STATE.Back;

			Params param = (Params) paramBuffer;
			openCardOne.Open(OnNext, param.touchText, param.openNormalSound);
		}

		private void OpenNormalLayout() {
			state = STATE.Back;

			Params param = (Params) paramBuffer;
			openCardPackNormal.Open(OnNext, param.itemSpriteIndex, param.touchText, param.openNormalSound);
		}

		private void OpenPremiumLayout() {
			state = STATE.Back;

			Params param = (Params) paramBuffer;
			openCardPackPremium.Open(OnNext, param.itemSpriteIndex, param.touchText, param.openPremiumSound);
		}

		private void AppearCardX1Layout() {
			state = STATE.Card1X;

			Params param = (Params) paramBuffer;

			appearCardGroupX1.Refresh(param.itemParams, ref currentIndex);
			// For example, with 7 cards and the cursor at 5 after Refresh, 5 < 7 gives true and
			// the group is opened with its next button.
			isNext = currentIndex < param.itemParams.Count;

			appearCardGroupX1.Open(isNext, param.autoEquip, param.btnEquipText, param.btnOkText, param.btnNextText, param.receiveWindSound, param.cardReceiveSound);
		}

		private void AppearCardX5Layout() {
			state = STATE.Card5X;

			Params param = (Params) paramBuffer;

			appearCardGroupX5.Refresh(param.itemParams, ref currentIndex);
			isNext = currentIndex < param.itemParams.Count;

			appearCardGroupX5.Open(isNext, param.autoEquip, param.btnEquipText, param.btnOkText, param.btnNextText, param.receiveWindSound, param.cardReceiveSound);
		}

		private void AppearCardX10Layout() {
			state = STATE.Card10X;

			Params param = (Params) paramBuffer;

			appearCardGroupX10.Refresh(param.itemParams, ref currentIndex);
			isNext = currentIndex < param.itemParams.Count;

			appearCardGroupX10.Open(isNext, param.autoEquip, param.btnEquipText, param.btnOkText, param.btnNextText, param.receiveWindSound, param.cardReceiveSound);
		}

		public void OnAppearClick(GameObject go) {
			SoundFx.Play(Popup.SelectSound);

			OnNext();
		}

		/// <summary>
		/// The equip button of the group now showing is disabled so it can't be pressed twice; in
		/// Back state no button changes but the result is still flagged.
		/// </summary>
		public void OnAppearEquip(GameObject go) {
			Params param = (Params) paramBuffer;

			SoundFx.Play(param.equipSound);

			switch (state) {
			case STATE.Card1X:
				appearCardGroupX1.BtnEquipEnable = false;
				break;
			case STATE.Card5X:
				appearCardGroupX5.BtnEquipEnable = false;
				break;
			case STATE.Card10X:
				appearCardGroupX10.BtnEquipEnable = false;
				break;
			}

			OnEquip();
		}

		/// <summary>
		/// This only sets the flag; the popup's result carries it back when the popup ends.
		/// </summary>
		private void OnEquip() {
			Result ret = (Result) retBuffer;
			ret.isEquip = true;
		}

		private void OnNext() {
			switch (state) {
			case STATE.Back: {
				    NextBack();
				}
				break;
			case STATE.Card1X: {
				    NextCard1X();
				}
				break;
			case STATE.Card5X: {
				    NextCard5X();
				}
				break;
			case STATE.Card10X: {
				    NextCard10X();
				}
				break;
			}
		}

		/// <summary>
		/// While the opening view is in its Loop state, the touch is handed to that view and
		/// nothing else happens. Otherwise the view is closed and the first group is chosen: 12
		/// remaining gives the 10-card group, 7 gives 5 and 3 gives 1.
		/// </summary>
		private void NextBack() {
			Params param = (Params) paramBuffer;

			switch (type) {
			case TYPE.One: {
				    if (openCardOne.State == OpenCardOneView.STATE.Loop) {
					    openCardOne.OnTouch();
					    return;
				    } else {
					    openCardOne.Close();
				    }
				}
				break;
			case TYPE.Normal: {
				    if (openCardPackNormal.State == OpenCardPackView.STATE.Loop) {
					    openCardPackNormal.OnTouch();
					    return;
				    } else {
					    openCardPackNormal.Close();
				    }
				}
				break;
			case TYPE.Premium: {
				    if (openCardPackPremium.State == OpenCardPackView.STATE.Loop) {
					    openCardPackPremium.OnTouch();
					    return;
				    } else {
					    openCardPackPremium.Close();
				    }
				}
				break;
			}

			HideAll();

			int count = param.itemParams.Count - currentIndex;
			if (10 <= count) {
				AppearCardX10Layout();
			} else if (5 <= count) {
				AppearCardX5Layout();
			} else {
				AppearCardX1Layout();
			}
		}

		/// <summary>
		/// Taps are ignored until the group reports IsDone, so a reveal in progress can't be
		/// skipped past.
		/// </summary>
		private void NextCard1X() {
			if (appearCardGroupX1.IsDone) {
				if (isNext) {
					SoundFx.Play(Popup.SelectSound);

					HideAll();
					AppearCardX1Layout();
				} else {
					NextEnd();
				}
			}
		}

		/// <summary>
		/// From a 5-card group the next group is 5 again or drops to 1; it never goes up to 10.
		/// </summary>
		private void NextCard5X() {
			Params param = (Params) paramBuffer;

			if (appearCardGroupX5.IsDone) {
				if (isNext) {
					SoundFx.Play(Popup.SelectSound);

					HideAll();

					int count = param.itemParams.Count - currentIndex;
					if (5 <= count) {
						AppearCardX5Layout();
					} else {
						AppearCardX1Layout();
					}
				} else {
					NextEnd();
				}
			}
		}

		/// <summary>
		/// With 7 cards left after a 10-card group, the 5-card group comes next; with 2 left, the
		/// single one does.
		/// </summary>
		private void NextCard10X() {
			Params param = (Params) paramBuffer;

			if (appearCardGroupX10.IsDone) {
				if (isNext) {
					SoundFx.Play(Popup.SelectSound);

					HideAll();

					int count = param.itemParams.Count - currentIndex;
					if (10 <= count) {
						AppearCardX10Layout();
					} else if (5 <= count) {
						AppearCardX5Layout();
					} else {
						AppearCardX1Layout();
					}
				} else {
					NextEnd();
				}
			}
		}

		private void NextEnd() {
			Ok();
		}

		/// <summary>
		/// In Back state this only plays the sound, since OnOpen acts only on the group states.
		/// </summary>
		public void OnClickOpen(GameObject go) {
			SoundFx.Play(Popup.SelectSound);

			OnOpen();
		}

		private void OnOpen() {
			switch (State) {
			case STATE.Card1X:
				AppearCardGroupX1.touchOpenBtn();
				break;
			case STATE.Card5X:
				AppearCardGroupX5.touchOpenBtn();
				break;
			case STATE.Card10X:
				AppearCardGroupX10.touchOpenBtn();
				break;
			}
		}
	}
}
