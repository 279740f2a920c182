/*
 * Runs the startup intro with two flags. play marks the intro as running, and done blocks any
 * restart, so the intro plays and DoneFenmevan is raised at most once per instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.main
{
	/// <summary>
	/// 起動のシーン
	/// ・Play を立てるとイントロのアニメーションを流し、終わると Play が下りる
	/// ・イントロが終わると (流れ切っても、Play を下ろされても) 一度だけ DoneFenmevan を知らせる
	/// </summary>
	public class EntryView : SceneView
	{
		public enum EVENT
		{
			DoneFenmevan,
		}

		[SerializeField] private Image background;
		[SerializeField] private Animation intro;

		private bool play;
		private bool done;

		public Image Background { get { return background; } }

		public bool Play
		{
			get { return play; }
			set
			{
				if (value && !play && !done)
				{
					play = true;
					intro.Play();
				}
				else if (!value && play)
				{
					play = false;
					done = true;
					intro.Stop();
					DoEvent(EVENT.DoneFenmevan);
				}
			}
		}

		private void Update()
		{
			if (play && !intro.isPlaying)
			{
				// This goes through the setter, so a finished animation takes the same stop path
				// and raises the event.
				Play = false;
			}
		}
	}
}
