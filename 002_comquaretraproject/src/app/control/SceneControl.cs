using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using com.quaretra.project.app.control.based;
using Scene = com.quaretra.project.app.control.based.Scene;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 씬 관리. 씬 종류마다 같은 이름의 엔진 씬(그 씬의 뷰)을 읽고, 씬 클래스(app.scene.〈종류〉Scene)를 만들어
	/// 그 뷰로 연다. 새 씬을 열기 전에 앞의 씬을 닫는다. 씬을 열기 전에는 Entry(시작 씬)이다.
	/// </summary>
	public static class SceneControl
	{
		public enum SCENE_TYPE
		{
			Entry,
			Title,
			Lobby,
			SelectMusic,
			IngameLoading,
			Ingame,
			Result,
			Inventory,
			CardBook,
			Help,
		}

		public delegate void OnOpenComplete();
		public delegate void OnOpenChanging();

		public static bool IsOpened { get; private set; }
		public static SCENE_TYPE SceneId { get; private set; }
		public static SCENE_TYPE PrevSceneId { get; private set; }
		public static Scene SceneInstance { get; private set; }

		/// <summary>
		/// 씬을 열 때마다 늘어난다. 응답을 기다리는 동안 씬이 바뀌었는지 이것으로 안다.
		/// </summary>
		public static int Generation { get; private set; }

		/// <summary>
		/// 닫힌 씬이 세우면 다음 씬을 열 때 쓰지 않는 애셋을 내리고 GC 를 돌린다.
		/// </summary>
		public static bool IsUpdateGC { get; set; }

		public static bool IsEnableBackButton { get; set; }

		/// <summary>
		/// 씬이 바뀔 때마다 불린다.
		/// </summary>
		public static OnOpenChanging ChangingListener { get; set; }

		public static void Open()
		{
			Close();
			IsOpened = true;
			IsEnableBackButton = true;
		}

		public static void Close()
		{
			if (IsOpened)
			{
				IsOpened = false;
				// 열고 있던 씬 전환은 세대가 바뀌어 멈춘다.
				Generation++;
				CloseScene();
				ChangingListener = null;
			}
		}

		public static void Update()
		{
			if (null != SceneInstance)
			{
				SceneInstance.Update();
			}
		}

		/// <summary>
		/// 백 키. 팝업이 떠 있으면 맨 위의 팝업이, 없으면 씬이 받는다.
		/// </summary>
		public static void Back()
		{
			if (!IsEnableBackButton)
			{
				return;
			}
			Popup focused = Popup.Focused;
			if (null != focused)
			{
				focused.OnBack();
			}
			else if (null != SceneInstance)
			{
				SceneInstance.Back();
			}
		}

		public static void AppSuspend()
		{
			if (null != SceneInstance)
			{
				SceneInstance.AppSuspend();
			}
		}

		public static void AppResume()
		{
			if (null != SceneInstance)
			{
				SceneInstance.AppResume();
			}
		}

		/// <summary>
		/// 팝업이 떠 있는 동안 씬의 화면을 감춘다.
		/// </summary>
		public static void HideScene()
		{
			ViewControl.HideSceneLayout();
		}

		public static void ShowScene()
		{
			ViewControl.ShowSceneLayout();
		}

		/// <summary>
		/// 앞의 씬을 닫고 sceneType 의 씬을 읽어 연다. onChanging 은 새 씬이 읽힌 뒤 열리기 전에,
		/// onComplete 는 열린 뒤에 불린다.
		/// </summary>
		public static void OpenScene(SCENE_TYPE sceneType, OnOpenComplete onComplete = null, OnOpenChanging onChanging = null)
		{
			CoroutineTaskManager.AddTask(Change(++Generation, sceneType, onComplete, onChanging));
		}

		static IEnumerator Change(int generation, SCENE_TYPE sceneType, OnOpenComplete onComplete, OnOpenChanging onChanging)
		{
			if (null != ChangingListener)
			{
				ChangingListener();
			}
			CloseScene();
			PrevSceneId = SceneId;
			SceneId = sceneType;
			SceneManager.LoadScene(sceneType.ToString());

			// 엔진은 다음 프레임에 씬을 읽는다.
			yield return null;
			if (generation != Generation)
			{
				yield break;
			}

			if (IsUpdateGC)
			{
				IsUpdateGC = false;
				Resources.UnloadUnusedAssets();
				GC.Collect();
			}
			if (null != onChanging)
			{
				onChanging();
			}

			Scene scene = (Scene)Activator.CreateInstance(Type.GetType("com.quaretra.project.app.scene." + sceneType + "Scene"));
			SceneInstance = scene;
			ViewControl.UpdateScene(sceneType);
			scene.Open((MainView)UnityEngine.Object.FindObjectOfType(typeof(MainView)), (SceneView)UnityEngine.Object.FindObjectOfType(typeof(SceneView)));

			if (null != onComplete)
			{
				onComplete();
			}
		}

		static void CloseScene()
		{
			Scene scene = SceneInstance;
			SceneInstance = null;
			if (null != scene)
			{
				scene.Close();
			}
		}
	}
}
