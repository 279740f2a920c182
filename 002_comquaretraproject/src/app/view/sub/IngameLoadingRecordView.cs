/*
 * Fills a loading-screen record card (header, emblem, profile face, nickname, score or a no-record
 * message, and a small card view). Everything is tinted by whether the record is the world record
 * or the player's own. It implements IWaitable, so a caller can poll IsDone before moving on.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	public class IngameLoadingRecordView : View, IWaitable
	{
		#region refresh

		[SerializeField] private Text header;
		[SerializeField] private Emblem emblem;
		[SerializeField] private Profile profile;
		[SerializeField] private Text nickname;
		[SerializeField] private Text score;
		[SerializeField] private Text noRecord;
		[SerializeField] private CardSmallView card;

		[SerializeField] private Color32 worldRecordHeaderColor;
		[SerializeField] private Color32 myRecordHeaderColor;

		[SerializeField] private Color32 worldRecordColor;
		[SerializeField] private Color32 myRecordColor;

		public class Params
		{
			public bool isWorldRecord;

			public string header;

			public WWWFile.DownloadPath emblemPath;
			public WWWFile.DownloadPath profilePath;
			public string nickname;
			public int score;
			public string noRecord;
			public CardSmallView.Params cardParams;
		}

		private void Awake()
		{
			// Registers the profile and the card sub-views under the "rank" key.
			AddView("rank", profile);
			AddView("rank", card);
		}

		/// <summary>
		/// p must be non-null; there is no guard here.
		/// </summary>
		public void Refresh(Params p)
		{
			// isWorldRecord picks both tints: the header gets the header color, while nickname,
			// profile tier and score or message get the other.
			Color32 hColor = p.isWorldRecord ? worldRecordHeaderColor : myRecordHeaderColor;
			Color32 color = p.isWorldRecord ? worldRecordColor: myRecordColor;

			header.text = p.header;
			header.color = hColor;

			profile.UpdateFace(p.profilePath);
			profile.UpdateTierColor(color);

			nickname.text = p.nickname;
			nickname.color = color;

			// The score shows when it is positive or when no noRecord text is given. Score 0 with
			// a non-empty noRecord shows the message; score 0 with an empty noRecord shows the
			// formatted 0.
			if (0 < p.score || string.IsNullOrEmpty(p.noRecord))
			{
				score.gameObject.SetActive(true);
				noRecord.gameObject.SetActive(false);
				score.text = StringExtension.ToCommaSeparatedStringI(p.score);
				score.color = color;
			}
			else
			{
				score.gameObject.SetActive(false);
				noRecord.gameObject.SetActive(true);
				noRecord.text = p.noRecord;
				noRecord.color = color;
			}

			emblem.UpdateEmblem(p.emblemPath, Emblem.DIRECTION.Center);
			card.Refresh(p.cardParams);
		}

		#endregion

		#region IWaitable implementation

		public bool IsDone 
		{
			get
			{
				// Not done only while the view and its GameObject exist, the GameObject itself is
				// active, and the emblem exists but is disabled. A destroyed or inactive view
				// counts as done.
				if (this && gameObject && gameObject.activeSelf && emblem && (!emblem.enabled))
				{
					return false;
				}

				return true;
			}
		}

		#endregion
	}
}
