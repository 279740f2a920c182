using UnityEngine;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 팝업을 올려 두는 캔버스. 첫 씬에 하나 있고 씬이 바뀌어도 남는다. 맨 앞에 떠야 하는 팝업은 ForemostCanvasTrans 아래에 둔다.
	/// </summary>
	public class PopupRoot : MonoBehaviour
	{
		public static PopupRoot Instance { get; private set; }

		[SerializeField]
		private Transform foremostCanvas;
		public Transform ForemostCanvasTrans
		{
			get { return foremostCanvas; }
		}

		private Transform cachedTransform;
		public Transform CachedTransform
		{
			get
			{
				if (null == cachedTransform)
				{
					cachedTransform = transform;
				}
				return cachedTransform;
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		private void Awake()
		{
			// 再起動で最初のシーンが読み直されたときは、前のものを捨てて新しい方を使う.
			if (Instance && Instance != this)
			{
				Destroy(Instance.gameObject);
			}
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
