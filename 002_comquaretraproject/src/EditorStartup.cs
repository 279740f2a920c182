using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// エディターだけで起動するクラス.
/// </summary>
public class EditorStartup : MonoBehaviour {

	/// <summary>
	/// GUIの描画.
	/// </summary>
	void OnGUI() {

		// スタートボタンを押したらGameシーンに移動する.
		if (GUILayout.Button("Start")) {
			SceneManager.LoadScene("Game");
		}

		// セーブデータを削除.
		if (GUILayout.Button("Clear PlayerPrefs")) {
			// Deletes every saved key for this app, so the next Start behaves like a first launch.
			PlayerPrefs.DeleteAll();
		}
	}
}
