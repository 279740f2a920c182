using UnityEngine;
using UnityEngine.UI;

namespace Ext.Unity3D.UI
{
	public static class UIExtension
	{
		public struct CenterPositionAB
		{
			public float posA;
			public float posB;
		}

		/// <summary>
		/// a 와 b 를 padding 을 두고 나란히 놓아, 둘을 한 덩어리로 가운데(x=0)에 맞춘 a, b 의 로컬 x 위치.
		/// 각자의 피벗을 따른다.
		/// </summary>
		public static CenterPositionAB CalculateCenterLeftRight(RectTransform a, RectTransform b, float padding)
		{
			float widthA = a.rect.width;
			float widthB = b.rect.width;
			float half = (widthA + padding + widthB) * 0.5f;
			return new CenterPositionAB
			{
				posA = -half + widthA * a.pivot.x,
				posB = half - widthB * (1f - b.pivot.x),
			};
		}

		public static void SetAlpha(this Graphic graphic, float alpha)
		{
			var color = graphic.color;
			color.a = alpha;
			graphic.color = color;
		}

		/// <summary>
		/// 스프라이트의 원래 크기로 맞춘다.
		/// </summary>
		public static void MakePixelPerfect(this Image image)
		{
			image.SetNativeSize();
		}
	}
}
