/*
 * Shows a group of newly acquired cards and reveals them in stages. The cards fly in one by one,
 * wait for the open button, then levitate and open one by one, and finally loop while the OK
 * button and, in some cases, the equip button appear. Refresh sends card parameters either to
 * existing unit views or into a buffer. PreOpen or Open then prepare the units, and if no unit
 * exists yet, a coroutine builds them from a prefab over several frames. Update stays idle while
 * IsCreateCard is set; otherwise it steps through the per-card AppearCardUnitView state machine
 * using the counters and timers that Open resets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{

	/// <summary>
	/// カード獲得画面
	/// </summary>
	public class AppearCardGroupView : View
	{
		[SerializeField]
		private ButtonCache btnEquip;
		[SerializeField]
		private ButtonCache btnOk;
		[SerializeField]
		private ButtonCache btnOpen;
		[SerializeField]
		private List<AppearCardUnitView> unitCards;
		[SerializeField]
		private float btnOkPosX;
		[SerializeField]
		private float appearTimeInterval;
		string receiveWindSound;
		string cardReceiveSound;

		int appearCurrentIndex;
		int appearCompleteIndex;
		float appearCheckTime;

		[SerializeField]
		private float OpenTimeInterval;
		int openCurrentIndex;
		float openCheckTime;

		[SerializeField]
		private float LevitationTimeInterval;
		int levitationCurrentIndex;
		float levitationCheckTime;

		[SerializeField]
		private List<VectorXYZ> CardPos;
		[SerializeField]
		private VectorXYZ CardScale;

		private List<CardLargeView.Params> itemParams = new List<CardLargeView.Params>();

		bool autoEquip;
		bool isNext;

		public enum STATE
		{
			TouchNone,
			TouchBegan,
			TouchEnd,
		}
		/// <summary>
		/// The Levitation step tests TouchState &gt;= TouchBegan, so the enum order matters:
		/// TouchEnd also lets levitation run, and only TouchNone holds it back.
		/// </summary>
		public STATE TouchState { get; set; }

		/// <summary>
		/// アニメーションの処理内容
		/// </summary>
		private enum STEP
		{
			Appear,
			Levitation,
			Open,
			Loop,
		}
		STEP animationStep;
		/// <summary>
		/// With an empty unitCards list this is true at once, so Update does nothing.
		/// </summary>
		public bool IsDone { get { return unitCards.Count == appearCompleteIndex; } }

		public bool IsCreateCard { get; set; }

		/// <summary>
		/// Uses one itemParams entry per slot and advances the caller's index by unitCards.Count in
		/// total. Existing units are refreshed directly. For empty slots the entry is appended to
		/// the buffer, which createUnitCard reads by slot number.
		/// </summary>
		public void Refresh(List<CardLargeView.Params> itemParams, ref int index)
		{
			for (int i = 0; i < unitCards.Count; i++)
			{
				if (unitCards[i] != null)
				{
					unitCards[i].Refresh(itemParams[index++]);
				}
				else
				{
					this.itemParams.Add(itemParams[index++]);
				}
			}
		}

		/// <summary>
		/// 開く前の準備
		/// </summary>
		public void PreOpen()
		{
			this.gameObject.SetActive(true);
			btnEquip.gameObject.SetActive(false);
			btnOk.gameObject.SetActive(false);
			btnOpen.gameObject.SetActive(false);

			// Stays true only if every slot is empty; a single existing unit is enough to skip
			// creation.
			IsCreateCard = true;

			// カードにアニメ情報をインスタンス群に設定
			for (int i = 0; i < unitCards.Count; i++)
			{
				AppearCardUnitView unitCard = unitCards[i];
				if (unitCard != null)
				{
					unitCard.ReadyToAppear();
					IsCreateCard = false;
				}
			}

			if (IsCreateCard)
			{
				// カードの生成は時間かかるのでコルーチンで
				StartCoroutine(createUnitCard(false));
			}
		}

		/// <summary>
		/// 開く処理
		/// </summary>
		/// <param name="isNext">true:次へが表示できるかどうか false:装備するが表示できるかどうか</param>
		public void Open(bool isNext, bool autoEquip, string equipText, string okText, string nextText,
						string receiveWindSound, string cardReceiveSound)
		{
			this.gameObject.SetActive(true);
			IsCreateCard = true;

			// カードにアニメ情報をインスタンス群に設定
			for (int i = 0; i < unitCards.Count; i++)
			{
				AppearCardUnitView unitCard = unitCards[i];
				if (unitCard != null)
				{
					unitCard.ReadyToAppear();
					IsCreateCard = false;
				}
			}

			btnEquip.Interactable = false;
			btnOk.Interactable = false;
			btnOpen.Interactable = false;
			btnEquip.gameObject.SetActive(false);
			btnOk.gameObject.SetActive(false);
			btnOpen.gameObject.SetActive(true);

			this.isNext = isNext;
			this.autoEquip = autoEquip;
			// With isNext or autoEquip, the equip button stays hidden at the end, so OK sits alone
			// at local x 0. Otherwise OK moves to btnOkPosX to leave room beside the equip button.
			if (isNext) {
				btnOk.Text = nextText;
				Ext.Unity3D.UnityExtension.SetLocalPositionX(btnOk.transform, 0f);
			} else {
				btnOk.Text = okText;
				btnEquip.Text = equipText;
				if (autoEquip) {
					Ext.Unity3D.UnityExtension.SetLocalPositionX(btnOk.transform, 0f);
				} else {
					Ext.Unity3D.UnityExtension.SetLocalPositionX(btnOk.transform, btnOkPosX);
				}

			}

			// アニメーションに向けての初期化
			this.receiveWindSound = receiveWindSound;
			this.cardReceiveSound = cardReceiveSound;

			// Each interval is measured from the last time a card started. If creation is still
			// running, the first interval may already have passed when Update resumes.
			appearCurrentIndex = 0;
			appearCompleteIndex = 0;
			appearCheckTime = Time.time;
			animationStep = STEP.Appear;

			openCurrentIndex = 0;
			openCheckTime = Time.time;

			levitationCurrentIndex = 0;
			levitationCheckTime = Time.time;

			TouchState = STATE.TouchNone;
			if (!IsCreateCard)
			{	// 生成済みのカードがあるとき、風切り音を鳴らす
				SoundFx.Play(this.receiveWindSound);
			}

			if (IsCreateCard)
			{
				// カードの生成は時間かかるのでコルーチンで
				StartCoroutine(createUnitCard(true));
			}
		}

		/// <summary>
		/// カード作成
		/// </summary>
		/// <param name="flg">if set to <c>true</c> [flg].</param>
		private IEnumerator createUnitCard(bool flg)
		{
			// Each slot gets a new instance placed under this object at CardPos[i] with the shared
			// CardScale, so CardPos needs at least as many entries as unitCards. Yielding after
			// odd indices builds two cards per frame: five slots land as 0–1, 2–3 and 4 on three
			// successive frames. Clearing IsCreateCard at the end is what lets Update begin.
			GameObject prefab = (GameObject)Resources.Load("Prefabs/Card/0");
			for (int i = 0; i < unitCards.Count; i++)
			{
				Vector3 pos = new Vector3(CardPos[i].x, CardPos[i].y, CardPos[i].z);
				Vector3 scale = new Vector3(CardScale.x, CardScale.y, CardScale.z);
				unitCards[i] = (Instantiate(prefab) as GameObject).GetComponent<AppearCardUnitView>();
				Transform parent = this.gameObject.transform;
				unitCards[i].transform.parent = parent;
				unitCards[i].transform.localScale = scale;
				unitCards[i].transform.localPosition = pos;
				unitCards[i].Refresh(itemParams[i]);
				unitCards[i].ReadyToAppear();
				if (i % 2 == 1)
				{	// 二体に一回
					yield return null;
				}
			}
			IsCreateCard = false;

			if (flg)
			{
				SoundFx.Play(this.receiveWindSound);
			}
			else
			{
				// 非表示にする
			    this.gameObject.SetActive(false);
			}
		}

		public void Close()
		{
			// 非表示に
			this.gameObject.SetActive(false);
		}

		// 「開く」ボタンを押すとここに来ます。
		public void touchOpenBtn() {
			TouchState = STATE.TouchBegan;
			btnOpen.Interactable = false;
		}

		/// <summary>
		/// 制御部(カードを段階ごとに出現させます)
		/// </summary>
		void Update()
		{
			if (IsCreateCard)
			{
				return;
			}

			if (IsDone == false) {
				switch (animationStep) {
				case STEP.Appear:
					// The index advances on every tick, even for empty slots. Example: with an
					// interval of 0.25 and three cards, the cards start about 0.25, 0.5 and 0.75 s
					// after Open. On the following frame the open button is enabled and the step
					// moves to Levitation.
					if (appearCurrentIndex < unitCards.Count) {
						float delta = Time.time - appearCheckTime;
						if (delta >= appearTimeInterval) {
							appearCheckTime = Time.time;
							AppearCardUnitView unitCard = unitCards[appearCurrentIndex++];
							if (unitCard != null) {
								SoundFx.Play(cardReceiveSound);
								unitCard.StartAppear ();
							}
						}
					} else {
						btnOpen.Interactable = true;
						animationStep = STEP.Levitation;
					}
					break;
				case STEP.Levitation:
					// A card is lifted only once its fly-in clip has finished (IsAppearEnd). Until
					// then the index stays put, and the next check comes a full interval later.
					if (levitationCurrentIndex < unitCards.Count) {
						// 「開く」ボタンを押してなかったら動作しない
						if (TouchState >= STATE.TouchBegan) {
							float delta = Time.time - levitationCheckTime;
							if (delta >= LevitationTimeInterval) {
								levitationCheckTime = Time.time;
								AppearCardUnitView unitCard = unitCards [levitationCurrentIndex];
								if (unitCard != null && unitCard.IsAppearEnd) {
									unitCard.StartAppear2 ();
									levitationCurrentIndex++;
								}
							}
						}
					} else {
						animationStep = STEP.Open;
					}
					break;
				case STEP.Open:
					// Opening likewise waits for IsLevitationEnd on the current card, so cards
					// open strictly in order, at least OpenTimeInterval apart.
					if (openCurrentIndex < unitCards.Count) {
						float delta = Time.time - openCheckTime;
						if (delta >= OpenTimeInterval) {
							openCheckTime = Time.time;
							AppearCardUnitView unitCard = unitCards [openCurrentIndex];
							if (unitCard != null && unitCard.IsLevitationEnd) {
								unitCard.StartAppear4 ();
								openCurrentIndex++;
							}
						}
					} else {
						animationStep = STEP.Loop;
					}
					break;
				case STEP.Loop:
					// Completion is recounted from zero every frame. Once all units report
					// IsAppearComplete, they switch to loop and the buttons are shown and enabled.
					// IsDone then keeps Update from repeating this block.
					appearCompleteIndex = 0;
					for (int i = 0; i < unitCards.Count; i++) {
						AppearCardUnitView unitCard = unitCards [i];
						if (unitCard != null && unitCard.IsAppearComplete) {
							appearCompleteIndex++;
						}
					}
					if (IsDone) {
						for (int i = 0; i < unitCards.Count; i++) {
							AppearCardUnitView unitCard = unitCards [i];
							if (unitCard != null) {
								unitCard.StartLoop ();
							}
						}
						btnOpen.gameObject.SetActive(false);
						btnOk.gameObject.SetActive(true);
						if (isNext) {
							btnEquip.gameObject.SetActive(false);
						} else {
							if (autoEquip) {
								btnEquip.gameObject.SetActive(false);
							} else {
								btnEquip.gameObject.SetActive(true);
							}

						}
						btnEquip.Interactable = true;
						btnOk.Interactable = true;
					}
					break;
				}
			}

		}

		/// <summary>
		/// Both accessors use Unity's object check on the button and its Button component; if
		/// either is missing, reads return false and writes are ignored.
		/// </summary>
		public bool BtnEquipEnable
		{
			get{
				if(btnEquip && btnEquip.Button){
					return btnEquip.Interactable ;
				}

				return false ;
			}

			set{
				if(btnEquip && btnEquip.Button){
					btnEquip.Interactable = value;
				}		
			}
		}


		/// <summary>
		/// Inspector-editable triple, converted to a Vector3 when a card is created.
		/// </summary>
		[Serializable]
		public struct VectorXYZ
		{
			public float x;
			public float y;
			public float z;
		}

	}
}
