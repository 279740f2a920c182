using UnityEngine;

namespace Ext.Unity3D.UI
{
	/// <summary>
	/// Animation 과 그것이 틀 클립들. SelectedIndex 로 고른 클립이 Animation 의 기본 클립이 되어 Play 로 재생된다.
	/// 없는 번호를 고르면 클립이 없어 재생하자마자 끝난다.
	/// </summary>
	public class AnimationClips : MonoBehaviour
	{
		[SerializeField] Animation ani;
		[SerializeField] AnimationClip[] aniClips = new AnimationClip[0];
		int selectedIndex = -1;

		public Animation Ani
		{
			get { return ani ? ani : (ani = GetComponent<Animation>()); }
		}

		public AnimationClip[] AniClips { get { return aniClips; } }

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				selectedIndex = value;
				var clip = 0 <= value && value < aniClips.Length ? aniClips[value] : null;
				if (clip && null == Ani.GetClip(clip.name))
					Ani.AddClip(clip, clip.name);
				Ani.clip = clip;
			}
		}
	}
}
