// Stand-in for Soft Alpha UI Mask (RandomchaosLtd.SAUIM, an asset-store shader component) that fades a UI
// image toward the edges of a mask area by an alpha texture. Nothing is drawn: it keeps the area and the mask.
using UnityEngine;

namespace RandomchaosLtd.SAUIM
{
	public class SoftMaskScript : MonoBehaviour
	{
		public RectTransform MaskArea;

		public Texture2D AlphaMask;
	}
}
