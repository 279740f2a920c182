using UnityEngine;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 씬의 화면. 팝업이 떠 있는 동안에는 씬의 캔버스를 꺼서 그리지 않는다.
	/// </summary>
	public class SceneView : View
	{
		public void ShowCanvases()
		{
			SetCanvasesEnabled(true);
		}

		public void HideCanvases()
		{
			SetCanvasesEnabled(false);
		}

		private void SetCanvasesEnabled(bool value)
		{
			Canvas[] canvases = GetComponentsInChildren<Canvas>(true);
			for (int i = 0; i < canvases.Length; i++)
			{
				canvases[i].enabled = value;
			}
		}
	}
}
