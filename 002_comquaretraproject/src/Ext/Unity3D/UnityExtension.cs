using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Ext.Unity3D
{
	public static class UnityExtension
	{
		/// <summary>
		/// 실패한 WWW 의 HTTP 상태 코드 ("404" 등). 응답이 없었으면 빈 문자열.
		/// </summary>
		public static string GetHttpStatus(WWW www)
		{
			string status;
			if (null == www || null == www.responseHeaders || !www.responseHeaders.TryGetValue("STATUS", out status))
				return string.Empty;

			string[] parts = status.Split(' ');
			return 1 < parts.Length ? parts[1] : string.Empty;
		}

		public static void LoadScene(string name, bool isAdditive)
		{
			SceneManager.LoadScene(name, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
		}

		public static void LoadScene(int index, bool isAdditive)
		{
			SceneManager.LoadScene(index, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
		}

		public static void Quit()
		{
			Application.Quit();
		}

		/// <summary>
		/// 쓰이지 않는 에셋을 내리고 GC 를 돌린다.
		/// </summary>
		public static void UnloadUnusedAndGC()
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}

		public static void SetLocalPositionX(this Transform transform, float x)
		{
			var position = transform.localPosition;
			position.x = x;
			transform.localPosition = position;
		}

		public static void SetLocalPositionY(this Transform transform, float y)
		{
			var position = transform.localPosition;
			position.y = y;
			transform.localPosition = position;
		}

		public static void SetLocalPositionXY(this Transform transform, float x, float y)
		{
			var position = transform.localPosition;
			position.x = x;
			position.y = y;
			transform.localPosition = position;
		}

		/// <summary>
		/// 오브젝트를 켠 채로 숨긴다 (크기 0). 코루틴과 애니메이션은 그대로 돈다.
		/// </summary>
		public static void HideTransform(this Transform transform)
		{
			transform.localScale = Vector3.zero;
		}

		public static void ShowTransform(this Transform transform)
		{
			transform.localScale = Vector3.one;
		}

		public static bool IsHideTransform(this Transform transform)
		{
			return Vector3.zero == transform.localScale;
		}

		/// <summary>
		/// 자식 경로("a/b")의 오브젝트. 없으면 null.
		/// </summary>
		public static GameObject FindObject(this Transform transform, string path)
		{
			var child = transform.Find(path);
			return child ? child.gameObject : null;
		}

		public static GameObject FindObject(this GameObject gameObject, string path)
		{
			return gameObject.transform.FindObject(path);
		}

		/// <summary>
		/// 자식 경로의 컴포넌트. 경로가 없으면 자기 자신의 것.
		/// </summary>
		public static T FindComponent<T>(this GameObject gameObject, string path = null) where T : Component
		{
			var target = null == path ? gameObject : gameObject.FindObject(path);
			return target ? target.GetComponent<T>() : null;
		}

		public static void SetAnchoredPositionX(this RectTransform rectTransform, float x)
		{
			var position = rectTransform.anchoredPosition;
			position.x = x;
			rectTransform.anchoredPosition = position;
		}

		public static void SetAnchoredPositionY(this RectTransform rectTransform, float y)
		{
			var position = rectTransform.anchoredPosition;
			position.y = y;
			rectTransform.anchoredPosition = position;
		}

		public static float GetWidth(this RectTransform rectTransform)
		{
			return rectTransform.rect.width;
		}

		public static float GetHeight(this RectTransform rectTransform)
		{
			return rectTransform.rect.height;
		}

		public static void SetWidth(this RectTransform rectTransform, float width)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}

		public static void SetHeight(this RectTransform rectTransform, float height)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}

		/// <summary>
		/// 재생 중이어도 기본 클립을 처음부터 다시 재생한다. isSample 이면 첫 프레임을 바로 적용한다.
		/// </summary>
		public static void ForcePlay(this Animation animation, bool isSample = false)
		{
			animation.Stop();
			animation.Play();
			if (isSample)
				animation.Sample();
		}

		/// <summary>
		/// 재생을 멈춘다. isSample 이면 처음으로 되감아 첫 프레임을 적용한다.
		/// </summary>
		public static void ForceStop(this Animation animation, bool isSample = false)
		{
			if (isSample)
			{
				animation.Rewind();
				animation.Sample();
			}
			animation.Stop();
		}

		/// <summary>
		/// 컴포넌트이면 그 게임 오브젝트를, 아니면 그 자신을 없앤다.
		/// </summary>
		public static void Destroy(this UnityEngine.Object obj)
		{
			var component = obj as Component;
			UnityEngine.Object.Destroy(component ? component.gameObject : obj);
		}

		/// <summary>
		/// 0xRRGGBBAA 를 Color32 로.
		/// </summary>
		public static Color32 ToColor32(this uint rgba)
		{
			return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
		}

		/// <summary>
		/// "RRGGBB" 나 "RRGGBBAA" (앞의 '#' 는 있어도 된다) 를 Color32 로. 알파가 없으면 불투명.
		/// </summary>
		public static Color32 ToColor32(this string hex)
		{
			hex = hex.TrimStart('#');
			return 6 == hex.Length ? (Convert.ToUInt32(hex, 16) << 8 | 0xFF).ToColor32() : Convert.ToUInt32(hex, 16).ToColor32();
		}
	}
}
