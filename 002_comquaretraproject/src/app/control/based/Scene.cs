/*
 * Provides the base for a screen controller driven by a main view and a scene view. Open stores
 * the views, routes their back, layout, suspend and resume events to virtual hooks, then calls
 * OnOpen and Layout in that order. Update calls OnUpdate, then runs two delegate lists: state
 * tasks, which are dropped on every state change, and multiple tasks, which last until Close.
 * Close handlers registered for the current state run once, whenever SetState, SetStateOpenScene
 * or Close ends that state. Close also clears the views, which makes IsOpened false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.quaretra.project.app.view;

namespace com.quaretra.project.app.control.based
{
	////////////////////////////////////////////////////////////////////////////////////////////////////
	public abstract class Scene
	{
		#region Fields

		////////////////////////////////////////////////////////////////////////////////////////////////////
		private int state = 0;

		////////////////////////////////////////////////////////////////////////////////////////////////////
		private Dictionary<string, string> Capabilities_ = new Dictionary<string, string>();

		#endregion

		#region Properties

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public com.quaretra.project.app.view.MainView MainViewComponent { get; private set; }

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public com.quaretra.project.app.view.SceneView SceneViewComponent { get; private set; }

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public bool IsOpened { get { return null != MainViewComponent || null != SceneViewComponent; } }

		#endregion

		#region Functions

		////////////////////////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////////////////
		public void Open(MainView mainView, SceneView sceneView)
		{
			////////////////////////////////////////////////////////////////////////////////////////////
			// 공용 UI 처리.
			MainViewComponent = mainView;

			// The check relies on the view type's conversion to bool, so a missing view simply
			// gets no event wiring and the scene opens without it.
			if (true == MainViewComponent)
			{
				MainViewComponent.AddEvent(SCENE_MAIN_VIEW_EVENT.Back, (evt, go) => Back());
				MainViewComponent.AddEvent(SCENE_MAIN_VIEW_EVENT.AppSuspend, (evt, go) => AppSuspend());
				MainViewComponent.AddEvent(SCENE_MAIN_VIEW_EVENT.AppResume, (evt, go) => AppResume());
			}

			////////////////////////////////////////////////////////////////////////////////////////////
			SceneViewComponent = sceneView;

			if (true == SceneViewComponent)
			{
				SceneViewComponent.BindEvent<SYSTEM_EVENT>(SYSTEM_EVENT.Layout, (evt, go) => Layout());
				SceneViewComponent.BindEvent<SYSTEM_EVENT>(SYSTEM_EVENT.Back, (evt, go) => Back());
				SceneViewComponent.BindEvent<SYSTEM_EVENT>(SYSTEM_EVENT.AppSuspend, (evt, go) => AppSuspend());
				SceneViewComponent.BindEvent<SYSTEM_EVENT>(SYSTEM_EVENT.AppResume, (evt, go) => AppResume());
			}

			// OnOpen runs after both views are stored and wired, and Layout runs after it, so a
			// subclass can build its content before the first layout pass.
			OnOpen();

			Layout();
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void Close()
		{
			// The handler list is copied and the fields are nulled before it runs, so a handler
			// that calls Close or SetState again does not run the same handlers twice.
			var closeFunctor = stateCloseFunctor;

			stateCloseFunctor = null;
			this.stateFunctor = null;
			// Only Close clears the multiple-task list; SetState and SetStateOpenScene leave it
			// running.
			multipleTasks = null;

			if (null != closeFunctor) { closeFunctor(); }

			OnClose();

			// The views are released after OnClose, so subclasses can still reach them during
			// their own cleanup.
			MainViewComponent = null;
			SceneViewComponent = null;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public int State { get { return state; } }

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void Update()
		{
			// The order each frame is OnUpdate first, then the current state's tasks, then the
			// multiple tasks.
			OnUpdate();

			if (null != this.stateFunctor) { this.stateFunctor(); }
			if (null != this.multipleTasks) { this.multipleTasks(); }
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void SetState<T>(T state)
		{
			// Any value type is accepted and only its hash is kept; for an int that is the number
			// itself, so SetState(3) makes State read 3.
			this.state = state.GetHashCode();

			// Tasks and close handlers of the old state are cleared whether or not the new value
			// equals the old one.
			var closeFunctor = stateCloseFunctor;

			stateCloseFunctor = null;
			this.stateFunctor = null;

			if (null != closeFunctor) { closeFunctor(); }
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void AddStateTask(Action task)
		{
			// Delegates combine in order, and removing one that was never added leaves the list
			// unchanged.
			this.stateFunctor += task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void RemoveStateTask(Action task)
		{
			this.stateFunctor -= task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void ResetStateTask(Action task)
		{
			// Replaces every current state task with the given one; passing null empties the list,
			// as ClearStateTask does.
			this.stateFunctor = task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void ClearStateTask()
		{
			this.stateFunctor = null;
		}

		private event Action stateFunctor;

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void AddStateCloseEvent(Action task)
		{
			// Handlers added here belong to the current state and run once when that state ends.
			this.stateCloseFunctor += task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void RemoveStateCloseEvent(Action task)
		{
			this.stateCloseFunctor -= task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void ResetStateCloseEvent(Action task)
		{
			this.stateCloseFunctor = task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void ClearStateCloseEvent()
		{
			this.stateCloseFunctor = null;
		}

		/// <summary>
		/// Kept apart from stateFunctor so that these handlers run only at a state change or at
		/// Close, never on each Update.
		/// </summary>
		private event Action stateCloseFunctor;

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void SetStateOpenScene(SceneControl.SCENE_TYPE sceneType, SceneControl.OnOpenComplete callback = null, SceneControl.OnOpenChanging changing = null)
		{
			// State reads -1 from here until a later SetState call; this path clears and runs
			// close handlers like SetState but leaves the multiple tasks running.
			this.state = -1;

			var closeFunctor = stateCloseFunctor;

			stateCloseFunctor = null;
			this.stateFunctor = null;

			if (null != closeFunctor) { closeFunctor(); }

			// The scene switch is requested only after the current state's close handlers have
			// finished.
			SceneControl.OpenScene(sceneType, callback, changing);
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void AddMultipleTask(Action task)
		{
			// Multiple tasks keep running across state changes, so one added here runs every
			// Update until it is removed or Close is called.
			this.multipleTasks += task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected void RemoveMultipleTask(Action task)
		{
			this.multipleTasks -= task;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		private event Action multipleTasks;

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void Layout()
		{
			OnLayout();
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void Back()
		{
			OnBack();
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////////////////////////////////
		public void AppSuspend()
		{
			OnAppSuspend();
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		public void AppResume()
		{
			OnAppResume();
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected virtual void OnOpen() { }
		protected virtual void OnClose() { }
		protected virtual void OnLayout() { }
		protected virtual void OnUpdate() { }
		////////////////////////////////////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected virtual void OnBack() { }

		////////////////////////////////////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////////////////////////////////////
		protected virtual void OnAppSuspend() { }
		protected virtual void OnAppResume() { }
		#endregion

		/// <summary>
		/// The dictionary is created once per scene and handed out as a live reference; callers
		/// change it in place, and Close does not clear it.
		/// </summary>
		public Dictionary<string, string> Capabilities
		{
			get
			{
				return this.Capabilities_;
			}
		}
	}
}
