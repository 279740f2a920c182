/*
 * Fills one inventory group entry with its name, small card views, summary labels and two status
 * panels, grade and theme, each of which switches between a filled and an empty state. Refresh is
 * the single entry point. It refreshes the first memberCount card views, then lays out the card
 * buttons and summary labels for the given counts, then updates the grade and theme panels.
 * GetParam hands callers one reused Params instance to fill before Refresh. Card clicks leave
 * through OnCardItem as EVENT.Item.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using System;
using System.Collections.Generic;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	public class InvenGroupItemView : View
	{
		/// <summary>
		/// Carrier for everything Refresh displays. Dispose clears nothing, so a buffer reused
		/// through GetParam still holds the values from the previous group.
		/// </summary>
		public class Params : IDisposable
		{
			public string name;
			public int memberCount;
			public int summaryCount;
			public List<CardSmallView.Params> cardParams;
			public List<string> summary;
			public string gradeHeader;
			public string gradeEmpty;
			public int gradeValue;
			public string gradeText;
			public string themeHeader;
			public string themeEmpty;
			public int themeLevel;
			public WWWFile.DownloadPath themePath;
			public string themeText;

			public void Dispose()
			{
			}
		}

		protected Params paramBuffer;

		[SerializeField]
		private Text groupName;

		[SerializeField]
		private List<Button> cardButtonList;

		[SerializeField]
		private List<CardSmallView> cardList;
		
		[SerializeField]
		private Text[] summary;

		[SerializeField]
		private Text gradeHeader;

		[SerializeField]
		private Text gradeEmpty;

		[SerializeField]
		private SpritesComponent gradeSprites;

		[SerializeField]
		private Image grade;

		[SerializeField]
		private Image gradeBar;

		[SerializeField]
		private Text gradeText;

		[SerializeField]
		private Text themeHeader;

		[SerializeField]
		private Text themeEmpty;

		[SerializeField]
		private Text themeLevel;

		[SerializeField]
		private RawImage theme;

		[SerializeField]
		private Image themeBar;

		[SerializeField]
		private Text themeText;

		[SerializeField]
		private Vector2 cardInterval = new Vector2(85f, -116f);

		[SerializeField]
		private Vector2 summaryInterval = new Vector2(95f, 0f);

		/// <summary>
		/// The first call creates the buffer. Every later call returns that same instance, so two
		/// callers share one object.
		/// </summary>
		public Params GetParam()
		{
			if (paramBuffer == null)
			{
				return paramBuffer = new Params();
			}

			paramBuffer.Dispose();
			return paramBuffer;
		}

		public List<Button> CardButtonList { get { return cardButtonList; } }

		public void Refresh (Params p)
		{
			groupName.text = p.name;

            // cardList and p.cardParams each need at least memberCount entries, or the index goes
            // out of range.
            for (int i = 0; i < p.memberCount; ++i)
            {
				cardList[i].Refresh(p.cardParams[i]);
            }

			AllocateCards(p.memberCount, p.summaryCount);
			AllocateSummary(p.summary);

			// Grade and theme are updated last, after the card and summary layout, and each is
			// independent of the other.
			UpdateGrade(p);
			UpdateTheme(p);
		}

		private void UpdateGrade(Params p)
		{
			gradeHeader.text = p.gradeHeader;
			// All optional parts are hidden first, so only the branch chosen below decides what is
			// visible.
			gradeEmpty.gameObject.SetActive(false);
			grade.gameObject.SetActive(false);
			gradeBar.gameObject.SetActive(false);
			// A gradeValue of -1 means no grade and shows the empty text. Any other value is used
			// as the sprite index in gradeSprites.
			if (p.gradeValue != -1)
			{
				grade.gameObject.SetActive(true);
				grade.sprite = gradeSprites.GetSprite(p.gradeValue);

				gradeBar.gameObject.SetActive(true);
				gradeText.text = p.gradeText;
			}
			else
			{
				gradeEmpty.gameObject.SetActive(true);
				gradeEmpty.text = p.gradeEmpty;
			}
		}

		private void UpdateTheme(Params p)
		{
			themeHeader.text = p.themeHeader;
			themeEmpty.gameObject.SetActive(false);
			theme.gameObject.SetActive(false);
			themeLevel.gameObject.SetActive(false);
			themeBar.gameObject.SetActive(false);
			// A theme level of zero or less shows the empty text. A positive level loads the theme
			// texture from the CDN path, so level 3 shows "Lv 3".
			if (0 < p.themeLevel)
			{
				theme.gameObject.SetActive(true);
				theme.SetCdnTexture(p.themePath);

				themeLevel.gameObject.SetActive(true);
				themeLevel.text = string.Format("Lv {0}", p.themeLevel);

				themeBar.gameObject.SetActive(true);
				themeText.text = p.themeText;
			}
			else
			{
				themeEmpty.gameObject.SetActive(true);
				themeEmpty.text = p.themeEmpty;
			}
		}

		private void AllocateCards(int memberCount, int summaryCount)
		{
			// row is half the member count rounded up, and o is half of row rounded down. With 12
			// members, row is 6 and o is 3; with 7 members, row is 4 and o is 2.
			int row = (memberCount >> 1) + (memberCount % 2);
			int o = (row >> 1);
			float offsetX = cardInterval.x / 2;
			for (int i = 0; i < cardButtonList.Count; ++i)
			{
				float posX = 0f;
				float posY = 0f;
				switch (memberCount)
				{
				// Two rows of 6. With cardInterval (85, -116), offsetX is 42.5, so i=0 gives
				// -255+42.5 = -212.5 and i=5 gives 212.5. i=6 starts the second row at y -116.
				case 12:
					posX = (i%row) * cardInterval.x - cardInterval.x * o + offsetX;
					posY = (i/row) * cardInterval.y;
					break;

				case 11:
					// The first row of 6 is placed as for 12 cards. The second row has 5 cards and
					// is shifted by a full interval: i=6 gives -170 and i=10 gives 170.
					posX = (i%row) * cardInterval.x - cardInterval.x * o + ((i < row) ? offsetX : cardInterval.x);
					posY = (i/row) * cardInterval.y;
					break;

				case 10:
					// Two rows of 5 with o = 2 need no half offset: i=0 gives -170 and i=4 gives
					// 170.
					posX = (i%row) * cardInterval.x - cardInterval.x * o;
					posY = (i/row) * cardInterval.y;
					break;

				case 9:
					// The first row of 5 is placed as for 10 cards. The second row of 4 is shifted
					// by half an interval: i=5 gives -127.5 and i=8 gives 127.5.
					posX = (i%row) * cardInterval.x - cardInterval.x * o + ((i < row) ? 0f : offsetX);
					posY = (i/row) * cardInterval.y;
					break;

				case 8:
					posX = (i%row) * cardInterval.x - cardInterval.x * o + offsetX;
					posY = (i/row) * cardInterval.y;
					break;

				case 7:
					posX = (i%row) * cardInterval.x - cardInterval.x * o + ((i < row) ? offsetX : cardInterval.x);
					posY = (i/row) * cardInterval.y;
					break;

				case 6:
					// From 6 members down, every card sits in a single line at y -50. Here row is
					// 3, so i=0 gives -255+42.5 = -212.5 and i=5 gives 212.5.
					posX = i * cardInterval.x - cardInterval.x * row + offsetX;
					posY = -50f;
					break;

				case 5:
					// row is 3, so i=0 gives -255+85 = -170 and i=4 gives 170.
					posX = i * cardInterval.x - cardInterval.x * row + cardInterval.x;
					posY = -50f;
					break;

				case 4:
					// With summaries present, the two left cards move 16 left and the two right
					// cards move 16 right, widening the middle gap. Without summaries, i=0 gives
					// -127.5 and i=3 gives 127.5.
					if (0 < summaryCount)
					{
						posX = i * cardInterval.x - cardInterval.x * row + offsetX + ((i < row) ? -16 : 16);
					}
					else
					{
						posX = i * cardInterval.x - cardInterval.x * row + offsetX;
					}
					posY = -50f;
					break;

				case 3:
					// With summaries, the spacing grows to 95, so the three cards land at -95, 0
					// and 95. Without summaries they land at -85, 0 and 85.
					if (0 < summaryCount)
					{
						float interval = cardInterval.x + 10;
						posX = i * interval - interval * row + interval;
					}
					else
					{
						posX = i * cardInterval.x - cardInterval.x * row + cardInterval.x;
					}
					posY = -50f;
					break;
				}
				// For any member count not listed above, posX and posY stay 0, so every button is
				// placed at the origin.
				cardButtonList[i].transform.localPosition = new Vector3(posX, posY, 0f);
				// Buttons at index memberCount and above are hidden, whatever their position.
				cardButtonList[i].gameObject.SetActive((i < memberCount) ? true : false);
            }
		}

		private void AllocateSummary(List<string> summary)
		{
			// Every label is hidden first, so labels left over from a longer previous list
			// disappear.
			for (int i = 0; i < this.summary.Length; ++i)
			{
				this.summary[i].gameObject.SetActive(false);
			}

			// The incoming list must not be longer than the serialized label array.
			for (int i = 0; i < summary.Count; ++i)
			{
				float posX = 0f;
				switch (summary.Count)
				{
				// Three entries with summaryInterval.x of 95 land at -95, 0 and 95.
				case 3:
					posX = i * summaryInterval.x - summaryInterval.x;
					break;

				case 2:
					// Two entries use a spacing of 101 and land at -101 and 101. Any other count,
					// such as one entry, leaves the label at x 0.
					float interval = summaryInterval.x + 6;
					posX = i * (interval * 2) - interval;
					break;
				}

				this.summary[i].gameObject.SetActive(true);
				this.summary[i].transform.localPosition = new Vector3(posX, 0f, 0f);
				this.summary[i].text = summary[i];
			}
		}

		public enum EVENT
		{
			Item = 0,
		}
		/// <summary>
		/// InvenGroupView binds this event and re-raises it as its own EVENT.Item.
		/// </summary>
		public void OnCardItem(GameObject go) { this.DoEvent<EVENT>(EVENT.Item, go); }
	}
}
