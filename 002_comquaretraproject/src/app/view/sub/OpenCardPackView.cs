/*
 * Runs a card-pack opening as a small state machine. Open stores the completion callback, shows
 * the pack sprite for the serialized TYPE and enters Loop with the touch prompt hidden; activeBtn
 * must then enable touching. OnTouch plays the open sound, disables the button and runs a white
 * fade out and in before switching to Open. Update watches the open animation, and when it stops
 * the view enters Complete and calls nextCallback once.
 */
namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	using Ext.Unity3D;
	using Ext.Unity3D.UI;
	public class OpenCardPackView : View
	{
		public enum STATE
		{
			Loop,
			Open,
			Complete,
		}
		private enum TYPE
		{
			Normal,
			Premium,
		}

		private const int ANIM_LOOP = 0;
		private const int ANIM_OPEN = 1;
		[SerializeField] private TYPE type;
		private STATE state;
		public STATE State { get { return this.state; } }
		[SerializeField] private ButtonCache button;
		[SerializeField] private AnimationClips anim;
		[SerializeField] private UnityEngine.UI.Image packCutting;
		[SerializeField] private CardPackView pack;
		[SerializeField] private UnityEngine.UI.Text touch;
		private System.Action nextCallback;
		private string openSound;
		private bool touchEnableFlg;

		public OpenCardPackView()
		{
			
		}

		public void activeBtn()
		{
			this.touchEnableFlg = true;
			this.touch.gameObject.SetActive(true);
		}

		public void Open(System.Action nextCallback, int packSpriteIndex, string touchText, string openSound)
		{
			this.nextCallback = nextCallback;
			this.gameObject.SetActive(true);
			if(this.button.Interactable == false)
			{
				this.button.Interactable = true;
			}
			// Touches are ignored until activeBtn runs.
			this.touchEnableFlg = false;
			// Normal packs refresh pack with false and copy its sprite into packCutting. Premium
			// passes true and leaves packCutting as it was.
			switch(this.type)
			{
				case TYPE.Normal:
					this.pack.Refresh(packSpriteIndex, false);
					this.packCutting.sprite = this.pack.Image.sprite;
					break;
				case TYPE.Premium:
					this.pack.Refresh(packSpriteIndex, true);
					break;
			}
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
					// The callback is copied, run, then cleared, so it fires at most once per
					// Open. Close clears it first, so a closed view never calls it.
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
			// Complete is reached only from Open, once the open animation has stopped playing.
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
