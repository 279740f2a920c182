using UnityEngine;

namespace com.quaretra.project.ngui
{
	/// <summary>
	/// An NGUI object (a popup, a message) that is shown and hidden with the animation on it.
	/// Rebuild takes the object and its Animation once; later calls only show and hide.
	/// </summary>
	public class UICache : MonoBehaviour
	{
		GameObject cachedGameObject;
		Animation cachedAnimation;

		/// <summary>
		/// Takes go (and its Animation, if it has one) as the object shown, and sets it active or
		/// not.
		/// </summary>
		public void Rebuild(GameObject go, bool isActive)
		{
			cachedGameObject = go;
			cachedAnimation = go.GetComponent<Animation>();
			go.SetActive(isActive);
		}

		/// <summary>
		/// Shows or hides the object. With isPlay its animation plays from the start when shown
		/// and stops when hidden; an object without an animation is simply shown or hidden.
		/// </summary>
		public void AnimationPlayAndShow(bool isShow, bool isPlay)
		{
			GameObject go = cachedGameObject ? cachedGameObject : gameObject;
			if (isShow)
			{
				go.SetActive(true);
				if (isPlay && cachedAnimation)
				{
					cachedAnimation.Play();
				}
			}
			else
			{
				if (isPlay && cachedAnimation)
				{
					cachedAnimation.Stop();
				}
				go.SetActive(false);
			}
		}
	}
}
