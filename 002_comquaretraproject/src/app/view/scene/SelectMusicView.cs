/*
 * Drives the music-select screen's UI and forwards user input as events. Show and Hide toggle
 * every section together. RefreshSort and RefreshDifficult then set which sort base and which
 * difficulty entry are active. Button and toggle handlers raise EVENT values through DoEvent,
 * while Back is raised as SYSTEM_EVENT.Back. Difficulty toggle changes are ignored until
 * RefreshDifficult has run once, so toggles that fire while the list is being set up raise
 * nothing.
 */
namespace com.quaretra.project.app.view.scene
{
	using System;
	using System.Collections.Generic;
	using Ext.Unity3D.UI;
	using UnityEngine;
	using UnityEngine.UI;
	using com.quaretra.project.app.view.sub;
	using com.quaretra.project.app.util;
	using com.quaretra.project.app.control.based;
	using com.quaretra.project.app.control;

	public class SelectMusicView : SceneView
	{
		public enum EVENT
		{
			Record,
			Info,
			Start,
			Sort,
			Difficult,
		}
		
		[SerializeField]
		private Animation anim;
		[SerializeField]
		private UICache recordBase;
		[SerializeField]
		private SelectMusicRecordView worldRecordView;
		[SerializeField]
		private SelectMusicRecordView myRecordView;
		[SerializeField]
		private SelectMusicInfoView infoView;
		[SerializeField]
		private ButtonCache btnStart;
		[SerializeField]
		private SelectMusicSlotView slotView;
		[SerializeField]
		private UICache shadow;
		[SerializeField]
		private GameObject onBase;
		[SerializeField]
		private GameObject offBase;
		[SerializeField]
		private ButtonCache btnBack;
		[SerializeField]
		private List<SelectMusicDifficultView> difficultView;
		[SerializeField]
		private UICache touchLock;

		/// <summary>
		/// Stays false until the first RefreshDifficult call. OnValueChanged checks it, so toggle
		/// changes before then raise no Difficult event.
		/// </summary>
		private bool isInit = false;
		
		public Animation Anim { get { return anim; } }
		public SelectMusicRecordView WorldRecordView { get { return worldRecordView; } }
		public SelectMusicRecordView MyRecordView { get { return myRecordView; } }
		public SelectMusicInfoView InfoView { get { return infoView; } }
		public ButtonCache BtnStart { get { return btnStart; } }
		public SelectMusicSlotView SlotView { get { return slotView; } }
		public List<SelectMusicDifficultView> DifficultView { get { return difficultView; } }
		/// <summary>
		/// Reads the touch-lock object's own active flag, so it reflects ShowTouchLock and
		/// HideTouchLock calls.
		/// </summary>
		public bool IsTouchLockActive { get { return touchLock.gameObject.activeSelf; } }

		public override void Hide()
		{
			base.Hide ();

			recordBase.gameObject.SetActive (false);
			infoView.gameObject.SetActive (false);
			btnStart.gameObject.SetActive (false);
			slotView.Hide ();
			shadow.gameObject.SetActive (false);
			onBase.SetActive (false);
			offBase.SetActive (false);
			btnBack.gameObject.SetActive (false);
			for(int index=0;index<difficultView.Count;++index)
			{
				difficultView[index].gameObject.SetActive (false);
			}
		}

		public override void Show()
		{
			base.Show ();
			
			recordBase.gameObject.SetActive (true);
			infoView.gameObject.SetActive (true);
			btnStart.gameObject.SetActive (true);
			slotView.Show ();
			shadow.gameObject.SetActive (true);
			// Show turns on both onBase and offBase; RefreshSort is what leaves only one of them
			// active.
			onBase.SetActive (true);
			offBase.SetActive (true);
			btnBack.gameObject.SetActive (true);
			for(int index=0;index<difficultView.Count;++index)
			{
				difficultView[index].gameObject.SetActive (true);
			}
		}

		/// <summary>
		/// With isSort true only onBase is active; with false only offBase is.
		/// </summary>
		public void RefreshSort(bool isSort)
		{
			onBase.SetActive (isSort);
			offBase.SetActive (!isSort);
		}

		/// <summary>
		/// Passes true to the entry whose position equals index and false to every other entry. An
		/// index outside 0..Count-1 refreshes all entries as unselected. Null entries are skipped.
		/// </summary>
		public void RefreshDifficult(int index)
		{
			for(int i=0;i<difficultView.Count;++i)
			{
				if(difficultView[i] != null)
					difficultView[i].Refresh(i == index);
			}
			this.isInit = true;
		}

		/// <summary>
		/// Turns on this screen's lock overlay and also sets TopView.TouchLockEnable; HideTouchLock
		/// clears both.
		/// </summary>
		public void ShowTouchLock()
		{
			touchLock.gameObject.SetActive (true);
			TopView.TouchLockEnable = true;
		}

		public void HideTouchLock()
		{
			touchLock.gameObject.SetActive (false);
			TopView.TouchLockEnable = false;
		}

		public void OnRecord()
		{
			DoEvent<EVENT>(EVENT.Record, null);
		}

		public void OnInfo()
		{
			DoEvent<EVENT>(EVENT.Info, null);
		}

		public void OnStart()
		{
			DoEvent<EVENT>(EVENT.Start, null);
		}

		public void OnSort(bool isOn)
		{
			// The toggle's new state is passed as the event payload.
			DoEvent<EVENT>(EVENT.Sort, isOn);
		}

		/// <summary>
		/// Only a toggle turning on raises Difficult, so switching between entries yields a single
		/// event. The payload is the toggle's GameObject, not an index.
		/// </summary>
		public void OnValueChanged(Toggle go)
		{
			if(go.isOn && this.isInit)
				DoEvent<EVENT>(EVENT.Difficult, go.gameObject);
		}

		public void OnBack(GameObject go)
		{
			DoEvent<SYSTEM_EVENT>(SYSTEM_EVENT.Back, go);
		}
	}
}
