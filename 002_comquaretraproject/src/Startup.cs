/*
 * Boots the game once: the first instance persists across scenes, opens SystemControl and starts
 * the Entry scene, then forwards each frame's update, pause and resume, and quit to SystemControl.
 */
using UnityEngine;
using com.quaretra.project.app.control;

/// <summary>
/// 起動クラス. ゲームの最初のシーンに置かれ、シーンをまたいで一つだけ残る.
/// システムを開いて Entry シーンから始め、毎フレームの更新とアプリの中断・再開・終了をシステムに伝える.
/// </summary>
public class Startup : MonoBehaviour
{
	/// <summary>
	/// 起動中のインスタンス.
	/// </summary>
	public static Startup Instance { get; private set; }

	/// <summary>
	/// UI カメラ.
	/// </summary>
	public Camera MainUICamera;

	void Awake()
	{
		// 再起動で最初のシーンが読み直されたとき、前のインスタンスが残っていれば新しい方は捨てる.
		if (Instance)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		SystemControl.Open();
		SystemControl.Start(SceneControl.SCENE_TYPE.Entry);
	}

	void Update()
	{
		SystemControl.Update();
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			SystemControl.AppSuspend();
		}
		else
		{
			SystemControl.AppResume();
		}
	}

	void OnApplicationQuit()
	{
		SystemControl.Close();
	}

	void OnDestroy()
	{
		// Only the live instance clears Instance, so a duplicate destroyed in Awake does not wipe
		// the surviving instance's reference.
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
