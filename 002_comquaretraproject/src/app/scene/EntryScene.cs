/*
 * Runs a timed start-up sequence through the Ready, Play, Wait and Complete states and finally
 * opens the Title scene. Each state registers a task through AddStateTask that checks its exit
 * condition. Ready waits a short delay, Play lets the view play until it stops or a timeout
 * passes, and Wait starts the title background video and holds until emblems and networking are
 * both finished. Emblem building begins when the view raises DoneFenmevan.
 */
using UnityEngine;
using Ext.Async;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control;
using com.quaretra.project.app.view.main;
using com.quaretra.project.app.util;
using com.quaretra.project.app.view;
using SceneType = com.quaretra.project.app.control.SceneControl.SCENE_TYPE;
using MovieType = com.quaretra.project.app.control.ViewControl.MOVIE_TYPE;

namespace com.quaretra.project.app.scene
{
	public class EntryScene : Scene
	{
		public enum STATE : int
		{
			None = 0,
			Ready,
			Play,
			Wait,
			Complete,
		}

		private EntryView sceneView;
		private float readyWaitDelay = 0.3f;
		private float timeOutDelay = 7.0f;
		private float readyStart;
		private float timeOutStart;

		protected override void OnOpen ()
		{
			//		INIT
			SleepTimeoutWrapper.SetNeverSleep ();
			SceneControl.IsEnableBackButton = false;

			sceneView = ((EntryView)SceneViewComponent);
			// The signal's predicate is !IsOpened, so it becomes true once this scene is no longer
			// open.
			sceneView.BindEvent (EntryView.EVENT.DoneFenmevan, (evt, go) => {
				EmblemInfo.BuildEmblemsRuntime (new CancellableSignal (() => !IsOpened, null, 1));
			});

			SetStateReady ();
		}

		protected override void OnClose ()
		{
			sceneView = null;
			SceneControl.IsUpdateGC = true;
		}

		void SetStateReady ()
		{
			SetState ((int)STATE.Ready);
			// The delay is reset on each entry. With readyStart at 10.0, the task moves to Play
			// once Time.time reaches 10.3.
			readyWaitDelay = 0.3f;
			readyStart = Time.time;

			AddStateTask (() => {
				float deltaTime = Time.time - readyStart;
				if (deltaTime >= readyWaitDelay)
				{
					SetStatePlay ();
				}
			});
		}

		void SetStatePlay ()
		{
			SetState ((int)STATE.Play);
			timeOutDelay = 7.0f;
			timeOutStart = Time.time;
			sceneView.Play = true;

			AddStateTask (() => {
				float deltaTime = Time.time - timeOutStart;
				// Play ends on whichever comes first: the 7-second timeout, or the view clearing
				// Play itself.
				if (deltaTime >= timeOutDelay || sceneView.Play == false)
				{
					SetStateWait ();
				}
			});
		}

		void SetStateWait ()
		{
			SetState ((int)STATE.Wait);

			MovieType type = ViewControl.GetMovieType (SceneType.Title);
			BackgroundVideo.Open ((int)type);
			sceneView.Background.enabled = false;
			sceneView.Play = false;

			AddStateTask (() => {
				if (IsAllCompleted == true)
				{
					SetStateComplete ();
				}
			});
		}

		void SetStateComplete ()
		{
			SetState ((int)STATE.Complete);
			SetStateOpenScene (SceneType.Title);
		}

		bool IsAllCompleted {
			get {
				// Both must be true. Until then, Wait keeps the scene in place with the background
				// video running.
				return EmblemInfo.IsLoaded && NetworkControl.IsDone;
			}
		}
	}
}
