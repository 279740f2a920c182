using UnityEngine;

namespace Ext.Unity3D.UI
{
	/// <summary>
	/// 자주 쓰는 컴포넌트(RectTransform, Animation)를 처음 찾을 때 잡아 두는 UI 오브젝트.
	/// Animation 은 지정해 둔 것(cachedAnimation)이 없으면 자기 것을 쓴다.
	/// </summary>
	public class UICache : MonoBehaviour
	{
		[SerializeField] Animation cachedAnimation;
		RectTransform cachedRectTransform;

		public RectTransform rectTransform
		{
			get { return cachedRectTransform ? cachedRectTransform : (cachedRectTransform = GetComponent<RectTransform>()); }
		}

		public Animation animation
		{
			get { return cachedAnimation ? cachedAnimation : (cachedAnimation = GetComponent<Animation>()); }
		}

		/// <summary>
		/// clip 을 Animation 의 기본 클립으로 바꾼다. Animation 에 없는 클립이면 먼저 더한다.
		/// </summary>
		public void ChangeAnimByClip(AnimationClip clip)
		{
			var ani = animation;
			if (null == ani.GetClip(clip.name))
				ani.AddClip(clip, clip.name);
			ani.clip = clip;
		}
	}
}
