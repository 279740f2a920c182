/*
 * Runs a single card reveal as a small state machine. Open shows the view in the Loop state with
 * the touch prompt hidden, and activeBtn must then enable touching. OnTouch plays the sound, runs
 * a white fade and switches to Open, which plays the open animation. Update moves to Complete when
 * that animation stops, which fires nextCallback once.
 */
namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	using Ext.Unity3D;
	using Ext.Unity3D.UI;
	public class OpenCardOneView : View
	{
		public enum STATE
		{
			Loop,
			Open,
			Complete,
		}
		private const int ANIM_LOOP = 0;
		private const int ANIM_OPEN = 1;
		private STATE state;
		public STATE State { get { return this.state; } }
		[SerializeField] private ButtonCache button;
		[SerializeField] private AnimationClips anim;
		[SerializeField] private UnityEngine.UI.Text touch;
		private System.Action nextCallback;
		private string openSound;
		private bool touchEnableFlg;

		public OpenCardOneView()
		{
			
		}

		public void activeBtn()
		{
			this.touchEnableFlg = true;
			this.touch.gameObject.SetActive(true);
		}

		public void Open(System.Action nextCallback, string touchText, string openSound)
		{
			this.gameObject.SetActive(true);
			if(this.button.Interactable == false)
			{
				this.button.Interactable = true;
			}
			// Touches are refused until activeBtn is called, even though the button is
			// interactable.
			this.touchEnableFlg = false;
			this.nextCallback = nextCallback;
			this.touch.text = touchText;
			this.touch.gameObject.SetActive(false);
			this.openSound = openSound;
			this.SetState(STATE.Loop);
		}

		public void Close()
		{
			this.nextCallback = null;
			this.gameObject.SetActive(false);
		}

		private void SetState(STATE state)
		{
			this.state = state;
			switch(this.state)
			{
				case STATE.Loop:
					this.anim.SelectedIndex = ANIM_LOOP;
					this.anim.Ani.ForcePlay(true);
					this.button.Interactable = true;
					break;
				case STATE.Open:
					this.anim.SelectedIndex = ANIM_OPEN;
					this.anim.Ani.ForcePlay(true);
					this.button.Interactable = false;
					break;
				case STATE.Complete:
					// The callback is cleared after it runs, so it fires once per Open. Close also
					// clears it, so a closed view never reports completion.
					var callback = this.nextCallback;
					if(null != callback)
					{
						callback();
					}
					this.nextCallback = null;
					break;
			}
		}

		private void Update()
		{
			if(this.state == STATE.Open && this.anim.Ani.isPlaying == false)
			{
				this.SetState(STATE.Complete);
			}
		}

		public void OnTouch()
		{
			if(this.touchEnableFlg == false)
			{
				return;
			}
			SoundFx.Play(this.openSound);
			// Blocks the button during the white fade (0.1 s out, then 0.1 s in) that comes before
			// the open animation.
			this.button.Interactable = false;
			Fade.Out(Color.white, 0.1f, delegate()
			{
				Fade.In(Color.white, 0.1f, delegate()
				{
					this.SetState(STATE.Open);
				}, 0f);
			}, 0f);
		}
	}
}
