using System;
using UnityEngine;
using com.quaretra.project.app;
using Ext.Unity3D;
using com.quaretra.project.app.control;

namespace com.quaretra.project.app {
	/// <summary>
	/// アプリ再起動用.
	/// </summary>
	public class Restart : MonoBehaviour {

		/// <summary>
		/// 再起動中か？.
		/// </summary>
		public static bool IsRestarting { get; private set; }

		/// <summary>
		/// 何回起動を繰り返したか？.
		/// </summary>
		public static int Generation { get; private set; }

		//============================================================
		// Method
		//============================================================

		//------------------------------------------------------------
		// 開始前

		/// <summary>
		/// オープン.
		/// </summary>
		public static void Open()
		{
			// A second call during a restart is ignored. Only Complete clears the flag, after
			// frame 30.
			if (IsRestarting) return;

			// 再起動中
			IsRestarting = true;

			UnityExtension.LoadScene("Restart", false);
		}

		//------------------------------------------------------------
		// 開始後

		/// <summary>
		/// 完了.
		/// </summary>
		private static void Complete()
		{
			IsRestarting = false;
			// Counts finished restarts. It rises only once the restart object has destroyed
			// itself.
			Generation++;
		}

		//============================================================
		// Operation instance method.
		//============================================================

		/// <summary>
		/// Awake.
		/// </summary>
		void Awake()
		{
			// Survives the scene load that Open triggers, so Update can keep counting frames
			// through the teardown.
			DontDestroyOnLoad(gameObject);

			// アプリが起動しているかどうか
			if (Startup.Instance != null)
			{
				MainObj = Startup.Instance.gameObject;
			}
		}

		/// <summary>
		/// Start.
		/// </summary>
		void Start()
		{
			// システムコントローラーを閉じる
			SystemControl.Close();

			// 本体を破棄する
			if (MainObj != null)
			{
				Destroy(MainObj);
			}
		}

		/// <summary>
		/// Update.
		/// </summary>
		void Update()
		{
			// The steps run at frames 10, 20 and 30, counted from this object's first Update
			// rather than from Open.
			FrameCount++;

			// 10フレーム後
			if (FrameCount == 10)
			{
				// シーンを消して再取得できるようにする
				UnityExtension.LoadScene(0, false);

				// 参照が無くなったアセットを破棄
				Resources.UnloadUnusedAssets();
				// Unload and collect repeat at frames 10, 20 and 30, so objects freed by each
				// earlier step are also released.
				System.GC.Collect();
			}
			// 20フレーム後
			else if (FrameCount == 20)
			{
				// 参照が無くなったアセットを破棄
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
			}
			// 30フレーム後
			else if (FrameCount == 30)
			{
				// 自身を破棄する
				Destroy(gameObject);

				// 参照が無くなったアセットを破棄
				Resources.UnloadUnusedAssets();
				System.GC.Collect();

				// 再起動完了
				Complete();
			}
		}

		/// <summary>
		/// 経過フレーム.
		/// </summary>
		private int FrameCount = 0;

		/// <summary>
		/// メイン.
		/// </summary>
		private GameObject MainObj = null;
	}
}
