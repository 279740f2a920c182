using System;
using SysDiag = System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;
using Ext.String;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// カレンダー
    /// 一週間当たり
    /// </summary>
    public class CalendarItemView : View
    {
        /// <summary>
        /// パラメータ
        /// </summary>
        public class Params : IDisposable
        {
            /// <summary>
            /// 報酬かどうか
            /// </summary>
            public bool isReward;
            /// <summary>
            /// 状態
            /// </summary>
            public STATE state;
            /// <summary>
            /// マスク
            /// </summary>
            public MASK mask;
            /// <summary>
            /// 日付
            /// </summary>
            public int day;
            /// <summary>
            /// 報酬表示のスケール
            /// </summary>
            public Vector3 scale;
            /// <summary>
            /// アイコンタイプ
            /// </summary>
            public short iconType;
            /// <summary>
            /// アイコンスプライト情報
            /// </summary>
            public WWWFile.DownloadPath iconDownloadPath;
            /// <summary>
            /// アイコンの数量
            /// </summary>
            public int iconQuantity;

			/// <summary>
			/// 初期化
			/// </summary>
			public Params()
			{
			}

			/// <summary>
			/// 廃棄
			/// </summary>
			public void Dispose()
			{
				// Resets everything except isReward, which keeps its earlier value when the buffer
				// is reused.
				state = STATE.Disable;
				mask = MASK.None;
				day = 0;
				scale = new Vector3();
				iconType = 0;
				iconDownloadPath = null;
				iconQuantity = 0;
			}
		}

		/// <summary>
		/// 状態
		/// </summary>
		public enum STATE
		{
			/// <summary>
			/// 通常
			/// </summary>
			Disable,
			/// <summary>
			/// 有効
			/// </summary>
			Enable,
			/// <summary>
			/// 報酬受け取り可能
			/// </summary>
			Reward,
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
			/// <summary>
			/// チェック済み変更
			/// </summary>
			Changed,
		}

		/// <summary>
		/// アイコンタイプ
		/// </summary>
		private enum ICON_TYPE
		{
			Normal,
			Card,
			CardPack,
			GiftBox,
			Birthday,
		}

		const int ANIM_CHECK = 0;
		const int ANIM_CHANGE = 1;

#pragma warning disable 649
#pragma warning restore 649
		Params paramBuffer;
		[SerializeField] ButtonCache button;
		[SerializeField] AnimationClips anim;
		[SerializeField] Text day;
		[SerializeField] UICache reward;
		[SerializeField] RawImage rewardImage;
		[SerializeField] Text rewardText;
		[SerializeField] Image badge;
		[SerializeField] Text badgeText;
		[SerializeField] UICache check;
		[SerializeField] Vector3 defaultRewardScale = new Vector3(0.75f, 0.75f, 1.0f);
		[SerializeField] Vector3 birthDayRewardScale = new Vector3(1.65f, 1.65f, 1.0f);

		/// <summary>
		/// 出力情報取得
		/// </summary>
		/// <returns>出力情報</returns>
		public Params GetParam()
		{
			// Always hands back the same buffer object, wiped each time. Anyone still holding an
			// earlier result sees it reset.
			if (paramBuffer == null)
			{
				return paramBuffer = new Params();
			}

			paramBuffer.Dispose();
			return paramBuffer;
		}

        /// <summary>
        /// Gets the button.
        /// </summary>
        /// <value>The button.</value>
        public ButtonCache Button
		{
			get {
				return button;
			}
		}

		/// <summary>
		/// Gets the animation clips.
		/// </summary>
		/// <value>The animation clips.</value>
		public AnimationClips Anim {
			get {
				return anim;
			}
		}

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			reward.gameObject.SetActive(false);
			check.gameObject.SetActive(false);
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// <param name="p">パラメータ</param>
		public void Refresh(Params p, int index = -1)
		{
			if (p == null)
			{
				return;
			}

			switch (p.state)
			{
			case STATE.Disable:
				// The rest of the refresh still runs on the hidden object, so the reward and mask
				// are already correct if it is shown again.
				this.gameObject.SetActive(false);
				break;

			case STATE.Enable:
				this.gameObject.SetActive(true);
				day.gameObject.SetActive(true);
				day.text = p.day.ToString ();
				break;

			case STATE.Reward:
				this.gameObject.SetActive(true);
				day.gameObject.SetActive(false);
				break;
			}

			RefreshReward(p);
			RefreshMask(p.mask);
			RefreshButton(p, index);
		}

		/// <summary>
		/// 報酬
		/// </summary>
		/// <param name="p">P.</param>
		private void RefreshReward(Params p)
		{
			// アイコンがない
			if (p.iconDownloadPath == null)
			{
				reward.gameObject.SetActive(false);
				rewardText.gameObject.SetActive(false);
				badge.gameObject.SetActive(false);
				return;
			}

			// 再表示
			reward.gameObject.SetActive(true);
			reward.transform.localScale = p.scale;

			// スプライト
			rewardImage.SetCdnTexture(p.iconDownloadPath, null, null, true, true, null);
            // Resets the scale first, so a previous Birthday enlargement does not carry over to a
            // reused item.
            rewardImage.transform.localScale = defaultRewardScale;
			// 一部報酬タイプを非表示
			rewardText.gameObject.SetActive(false);
			badge.gameObject.SetActive(false);

			// 報酬タイプによる表示の設定
			switch ((ICON_TYPE)p.iconType)
			{
                case ICON_TYPE.Normal:
				rewardText.gameObject.SetActive(true);
				// Formats the quantity with comma grouping; 3 is the argument passed to the
				// library call.
				rewardText.text = p.iconQuantity.ToCommaSeparatedStringI(3);
				break;

                // カード
                case ICON_TYPE.Card:
				badge.gameObject.SetActive(true);
				badgeText.text = p.iconQuantity.ToCommaSeparatedStringI(3);
				break;

                // カードパック
                case ICON_TYPE.CardPack:
				// ギフトボックス
				case ICON_TYPE.GiftBox:
                    break;
                case ICON_TYPE.Birthday:
                    rewardImage.transform.localScale = birthDayRewardScale;
                    break;

                default:
				break;
			}
		}

		/// <summary>
		/// 新規/チェック済み
		/// </summary>
		/// <param name="mask">マスク</param>
		private void RefreshMask(MASK mask)
		{
			// Turned off first so that Today and None leave no check shown from an earlier
			// refresh.
			check.gameObject.SetActive(false);

			switch (mask)
			{
			case MASK.Check:
				check.gameObject.SetActive(true);
				break;

			case MASK.Changed:
				// Changed shows the check through the change animation rather than setting it
				// straight away.
				PlayChangeEffect();
				break;
			}
		}

		/// <summary>
		/// ボタン
		/// </summary>
		/// <param name="p">パラメータ</param>
		private void RefreshButton(Params p, int index = -1)
		{
			button.Interactable = false;

			switch ((ICON_TYPE)p.iconType)
			{
            // 通常、カード、カードパック
            case ICON_TYPE.Normal:
			case ICON_TYPE.Card:
			case ICON_TYPE.CardPack:
				if (p.mask == MASK.Today)
				{
					button.Interactable = true;
				}
				break;

                // ギフトボックス、誕生日
                case ICON_TYPE.GiftBox:
                case ICON_TYPE.Birthday:
				// Gift box and birthday items can only be clicked when Refresh is called with no
				// index, which is the default of -1.
				if (index < 0) {
					button.Interactable = true;
				}
				break;
			}

			// チェック済み、新規はクリックさせない
			if (p.mask == MASK.Check || p.mask == MASK.Changed)
			{
				button.Interactable = false;
			}
		}

		/// <summary>
		/// チェック済み演出
		/// </summary>
		public void PlayCheckEffect()
		{
			// アニメ
			check.gameObject.SetActive(true);
			anim.SelectedIndex = ANIM_CHECK;
			anim.Ani.ForcePlay();
		}

		/// <summary>
		/// 新規、チェック済み演出
		/// </summary>
		private void PlayChangeEffect()
		{
			// アニメ
			check.gameObject.SetActive(true);
			anim.SelectedIndex = ANIM_CHANGE;
			anim.Ani.ForcePlay();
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
