/*
 * Drives a sort selector. When closed, it shows the current sort's label. When open, it shows the
 * icon and the options panel with the chosen option highlighted. Init sets the option labels and
 * closes the selector. OnSort only raises Open or Close, and the listener is expected to call Open
 * or Close with the current type. Picking an option closes the panel with that type before raising
 * its event. Refresh sets only the switch icon.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class InvenSortView : View
	{
		public enum EVENT
		{
			Open = 0,
			Close = 1,
			LowGrade = 2,
			HighGrade = 3,
			Newest = 4,
			Switch = 5,
		}
		/// <summary>
		/// These values are what Init, Open and Close take as int. They differ from the EVENT
		/// numbers, where LowGrade is 2, so the two are not interchangeable.
		/// </summary>
		public enum TYPE
		{
			LowGrade = 0,
			HighGrade = 1,
			Newest = 2
		}

		private const int SPRITE_SWITCH_ON = 0;
		private const int SPRITE_SWITCH_OFF = 1;

		[SerializeField]
		private Image sortIcon;

		[SerializeField]
		private Text sortText;

		[SerializeField]
		private GameObject opened;

		[SerializeField]
		private Image lowGradeBox;

		[SerializeField]
		private Color32 lowGradeColor = new Color32(255, 255, 255, 255);

		[SerializeField]
		private Text lowGradeText;

		[SerializeField]
		private Image highGradeBox;

		[SerializeField]
		private Color32 highGradeColor = new Color32(240, 240, 240, 255);

		[SerializeField]
		private Text highGradeText;

		[SerializeField]
		private Image newestBox;

		[SerializeField]
		private Color32 newestColor = new Color32(225, 225, 225, 255);

		[SerializeField]
		private Text newestText;

		[SerializeField]
		private Color32 selectedColor = new Color32(232, 6, 128, 255);

		[SerializeField]
		private SpritesComponent switchSprites;

		[SerializeField]
		private Image switchIcon;

		[SerializeField]
		private Text switchText;

		private bool isOpened = false;

		public void Init(int type, string lowGradeText, string highGradeText, string newestText, string switchText)
		{
			this.lowGradeText.text = lowGradeText;
			this.newestText.text = newestText;
			this.highGradeText.text = highGradeText;
			this.switchText.text = switchText;
			// Close copies sortText from the option labels, so the labels are set before it runs.
			Close(type);
		}

		public void Open(bool isSwitch, int type)
		{
			isOpened = true;

			sortIcon.gameObject.SetActive(true);
			sortText.gameObject.SetActive(false);

			opened.SetActive(isOpened);

			// Every option is reset to its own color with black text before the selected option is
			// highlighted.
			newestBox.color = newestColor;
			newestText.color = Color.black;
			highGradeBox.color = highGradeColor;
			highGradeText.color = Color.black;
			lowGradeBox.color = lowGradeColor;
			lowGradeText.color = Color.black;

			// A type outside 0 to 2 matches no case: no option is highlighted and sortText keeps
			// its previous text.
			switch ((TYPE)type)
			{
			case TYPE.LowGrade:
				sortText.text = lowGradeText.text;
				lowGradeBox.color = selectedColor;
				lowGradeText.color = Color.white;
				break;

			case TYPE.HighGrade:
				sortText.text = highGradeText.text;
				highGradeBox.color = selectedColor;
				highGradeText.color = Color.white;
				break;

			case TYPE.Newest:
				sortText.text = newestText.text;
				newestBox.color = selectedColor;
				newestText.color = Color.white;
				break;
			}

			Refresh(isSwitch);
		}

		public void Refresh(bool isSwitch)
		{
			// true selects sprite 0 (on), and false selects sprite 1 (off).
			switchIcon.sprite = switchSprites.GetSprite((isSwitch) ? SPRITE_SWITCH_ON : SPRITE_SWITCH_OFF);
		}

		public void Close(int type)
		{
			isOpened = false;

			sortIcon.gameObject.SetActive(false);
			sortText.gameObject.SetActive(true);

			opened.SetActive(isOpened);

			switch ((TYPE)type)
			{
			case TYPE.LowGrade:
				sortText.text = lowGradeText.text;
				break;

			case TYPE.HighGrade:
				sortText.text = highGradeText.text;
				break;

			case TYPE.Newest:
				sortText.text = newestText.text;
				break;
			}
		}

		public void OnSort(GameObject go)
		{
			// isOpened is not changed here. It changes only when a listener calls Open or Close.
			if (isOpened)
			{
				this.DoEvent<EVENT>(EVENT.Close, go);
			}
			else
			{
				this.DoEvent<EVENT>(EVENT.Open, go);
			}
		}

		public void OnLowGrade(GameObject go)
		{
			// The panel is closed and the label updated before listeners run.
			Close((int)TYPE.LowGrade);
			this.DoEvent<EVENT>(EVENT.LowGrade, go);
		}

		public void OnHighGrade(GameObject go)
		{
			Close((int)TYPE.HighGrade);
			this.DoEvent<EVENT>(EVENT.HighGrade, go);
		}

		public void OnNewest(GameObject go)
		{
			Close((int)TYPE.Newest);
			this.DoEvent<EVENT>(EVENT.Newest, go);
		}

		public void OnSwitch(GameObject go) { this.DoEvent<EVENT>(EVENT.Switch, go); }
	}
}
