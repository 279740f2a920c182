/*
 * GaugePopup is a Popup that fills a gauge from a progress function supplied by the caller, then
 * switches to a completed state. OnBuild hides the message and the OK button, shows cancel, and
 * queues a coroutine that polls the callback at the end of each frame. The coroutine stops if the
 * popup closes. When the gauge is full, Complete flags the Result and shows the icon, title and
 * message from Params, swapping cancel for OK.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	public class GaugePopup : Popup
	{
		public class Params : Popup.Params
		{
			public ProgressCallback progressCallback;
			public float delayTime;
			public float displayTerm;
			public TipView.OnMessageCallback tip;
		}

		public class Result : Popup.Result
		{
			public bool isComplete;

			public override void Clear()
			{
				base.Clear();
				isComplete = false;
			}
		}

		public delegate float ProgressCallback(GaugePopup pop);


		[SerializeField]
		private Ext.Unity3D.UI.UICache gaugeBase;
		
		[SerializeField]
		private Image gauge;

		[SerializeField]
		private TipView tip;

		
		public bool GaugeVisible
		{
			get
			{
				if (gaugeBase && gaugeBase.gameObject)
				{
					return gaugeBase.gameObject.activeSelf;
				}
				return false;
			}
			set
			{
				if (gaugeBase && gaugeBase.gameObject)
				{
					gaugeBase.gameObject.SetActive(value);
				}
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();


			Params p = paramBuffer as Params;

			MessageVisible = false;
			BtnCancelVisible = true;
			BtnOkVisible = false;

			iconBase.gameObject.SetActive(false);

			if (null != p.progressCallback)
			{
				GaugeVisible = true;
				gauge.fillAmount = 0;

				CoroutineTaskManager.AddTask(OnProgress(p.progressCallback));
			}
			else
			{
				GaugeVisible = false;
			}

			tip.Setup(p.delayTime,p.displayTerm,p.tip);
		}

		System.Collections.IEnumerator OnProgress(ProgressCallback callback)
		{
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();
			do
			{
				yield return wfef;

				if (!IsOpened)
				{
					yield break;
				}
				
				// The value is clamped to the range 0 to 1, so any return at or above 1 ends the
				// loop; for example, 1.3 fills the gauge and triggers Complete.
				gauge.fillAmount = Mathf.Clamp01(callback(this));
			}
			while (gauge.fillAmount < 1);

			Complete();
			yield break;
		}

		protected override Popup.Result AllocResultType()
		{
			return new Result();
		}

		void Complete()
		{
			Params p = paramBuffer as Params;

			((Result)retBuffer).isComplete = true;
			IconName = p.icon;
			TitleString = p.title;
			MessageString = p.message;
			MessageVisible = true;
			
			BtnCancelVisible = false;
			BtnOkVisible = true;
		}
	}
}
