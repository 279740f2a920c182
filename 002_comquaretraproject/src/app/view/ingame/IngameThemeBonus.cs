using UnityEngine;

namespace com.quaretra.project.app.view.ingame
{
	/// <summary>
	/// The theme bonus shown before the first start of a play: Open shows the bonus, Play runs the
	/// intro, and the popup closes itself when the intro animation has ended. It is shown once;
	/// after the intro has played, IsFirst is false.
	/// </summary>
	public class IngameThemeBonus : MonoBehaviour
	{
		public TextMesh BonusText;
		public Animation IntroAnimation;

		private bool isPlaying = false;

		public bool IsFirst { get; private set; } = true;

		public bool IsOpened
		{
			get { return gameObject.activeSelf; }
		}

		public void Open(int raveBonus)
		{
			BonusText.text = raveBonus.ToString();
			isPlaying = false;
			gameObject.SetActive(true);
		}

		public void Play()
		{
			IsFirst = false;
			isPlaying = true;
			IntroAnimation.Play();
		}

		public void Close()
		{
			isPlaying = false;
			gameObject.SetActive(false);
		}

		void Update()
		{
			if (isPlaying && !IntroAnimation.isPlaying)
			{
				Close();
			}
		}
	}
}
