/*
 * Drives one card's reveal through a chain of animation clips selected by index on AnimationClips.
 * The group view calls StartAppear, StartAppear2 and StartAppear4 in that order. StartAppear2 and
 * StartAppear4 apply the same test that IsAppearEnd and IsLevitationEnd expose, so they do nothing
 * if called too early. Update moves on to the steps that follow by itself whenever the current
 * clip stops playing. The card's tier decides which open and ending clips play, and higher tiers
 * keep replaying their ending clip after the sequence completes.
 */
using SysDiag = System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 「AppearCardUnitView」設定
    /// １．このクラスを、「AppearCardGroupView」の「Unit Cards」Sizeで指定した数分作成する。
    /// ２．「Card_Anim_Num」の数分「AppearCardGroupView」の「Unit Cards」Element Xを作成し、下記のように設定する。
    /// 【必要列挙】
    ///  「AppearCardUnitView」の「card」         ：カード描画オブジェクト
    ///  「AppearCardUnitView」の「anim」         ：アニメクリップ登録オブジェクト
    ///  「AppearCardUnitView」の「anim」「Clips」：登録数は「Card_Anim_Num」で指定した数
    ///  「Clips」別
    ///  　0.アニメーションを開始させる元となる位置のアニメ   
    ///  　1.カードが浮遊しているアニメ
	///  　2.カードが最高點(浮遊位置)から、エントリーの下部を超えた位置までのアニメ
	///  　3.エントリーの下部を超えた位置から、カードの配置位置までのアニメ
    ///  　4.「3」に光る演出を重ねたアニメ
    ///  　5⁻7.カードが光るエフェクトが出るアニメ
    /// </summary>
    public class AppearCardUnitView : View
    {
        private enum STATE
        {
            Ready,
            Appear,
            Appear_2,
            Appear_3,
            Appear_4,
            Appear_5,
            Stopped,
            Loop,
		}
		private const int Card_Anim_Num = 5;

        STATE state;

		[SerializeField] private NewCardLargeView card;
		[SerializeField] private AnimationClips anim;

        public bool IsAppearComplete { get { return state == STATE.Stopped || state == STATE.Loop; } }
        public bool IsAppearEnd { get { return state == STATE.Appear && anim.Ani.isPlaying == false; } }
		public bool IsLevitationEnd { get { return state == STATE.Appear_3 || (state == STATE.Appear_2 && anim.Ani.isPlaying == false); } }

		/// <summary>
		/// Offset added to 3 to pick the open clip: tier 5 or -1 gives clip 3, any other tier of 3
		/// or more gives clip 4, and everything else gives clip 3.
		/// </summary>
		private int openAnimTopId
		{
			get
			{
				if ((card.getTier () == 5 || card.getTier () == -1))
				{
					return 0;
				}
				else if ((card.getTier () >= 3))
				{
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Offset added to 5 to pick the ending clip: tier 5 or -1 gives clip 5, other tiers of 3
		/// or more give clip 7, tier 2 gives clip 6, and lower tiers give clip 5. Only offset 2
		/// (clip 7) is replayed later.
		/// </summary>
		private int openEndAnimTopId
		{
			get
			{
				if ((card.getTier () == 5 || card.getTier () == -1))
				{
					return 0;
				}
				else if ((card.getTier () >= 3))
				{
					return 2;
				}
				else if ((card.getTier () >= 2))
				{
					return 1;
				}
				return 0;
			}
		}
		public void Refresh(CardLargeView.Params p)
		{
			card.Refresh(p);
		}

		/// <summary>
		/// アニメーションの準備
		/// </summary>
		public void ReadyToAppear()
        {
            // The card stays hidden until StartAppear activates it; the reflection is hidden here
            // and shown again when opening starts.
            state = STATE.Ready;

            gameObject.SetActive(false);
            card.HideReflection();
        }

		public void StartAppear()
		{
			state = STATE.Appear;

            gameObject.SetActive(true);

            // AnimationClipsを使う場合の代表的な再生方法
            // ◆1.AnimationClipsのUnity標準AnimationコンポーネントにSelectedIndexで
            // 　 指定したIndex番目のAnimationClipを再生します。
			anim.SelectedIndex = 0;

			// ◆2.そして再生をかける
			anim.Ani.ForcePlay();
		}

		public void StartAppear2()
		{
			if (state == STATE.Appear && anim.Ani.isPlaying == false)
			{
				anim.SelectedIndex = 1;

				anim.Ani.ForcePlay();

				state = STATE.Appear_2;
			}
		}

		public void StartAppear4()
		{
			if (state == STATE.Appear_3 || (state == STATE.Appear_2 && anim.Ani.isPlaying == false))
			{
				anim.SelectedIndex = openAnimTopId + 3;
                card.ShowReflection();
				anim.Ani.ForcePlay();

				state = STATE.Appear_4;
			}
		}

		/// <summary>
		/// Only changes the label; Update treats Stopped and Loop the same.
		/// </summary>
		public void StartLoop()
		{
			state = STATE.Loop;
        }
		/// <summary>
		/// Example for tier 4: when clip 1 ends, clip 2 plays; when clip 4 ends, clip 7 plays; when
		/// that ends, clip 7 plays again and the state becomes Stopped. From then on, clip 7
		/// restarts whenever it stops.
		/// </summary>
		private void Update()
        {
            if (state == STATE.Appear_2)
            {
                if (anim.Ani.isPlaying == false)
                {
					anim.SelectedIndex = 2;
					anim.Ani.ForcePlay();

                    state = STATE.Appear_3;
                }
            }
            else if (state == STATE.Appear_4)
            {
				if (anim.Ani.isPlaying == false)
                {
					card.ShowReflection();
					anim.SelectedIndex = openEndAnimTopId + 5;
					anim.Ani.ForcePlay();
                    state = STATE.Appear_5;

                }
            }
            else if (state == STATE.Appear_5)
            {
				if (anim.Ani.isPlaying == false)
                {
					if (openEndAnimTopId >= 2)
                    {
						anim.SelectedIndex = openEndAnimTopId + 5;
						anim.Ani.ForcePlay();
                    }
                    state = STATE.Stopped;
                }
            }
			else if (state == STATE.Stopped || state == STATE.Loop)
            {
				if (anim.Ani.isPlaying == false && openEndAnimTopId >= 2)
				{
					anim.SelectedIndex = openEndAnimTopId + 5;
					anim.Ani.ForcePlay();
	            }
            }
		}

		public Rect rect { get { return card.rect; } }

		public void playNormalSE(){
			SoundFx.Play (com.quaretra.project.app.control.AssetControl.SOUND_NORMALCARD);
		}
		public void playRareSE(){
			SoundFx.Play (com.quaretra.project.app.control.AssetControl.SOUND_RARECARD);
		}
    }
}
