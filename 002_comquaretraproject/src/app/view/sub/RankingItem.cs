/*
 * Fills one ranking row from a Params record: highlight colour, laurel or rank number, emblem,
 * face, nickname, score or no-record text, and a small card. GetParam hands out one reusable
 * Params per item and resets it on each call. Callers fill that Params and pass it to Refresh.
 */
namespace com.quaretra.project.app.view.sub
{
	using Ext.String;
	using Ext.Unity3D;
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;

	using UnityEngine;

	public class RankingItem : View
	{
		public enum TYPE
		{
			Me,
			Promote,
			Degrade,
			None,
			Bold,
			League,
			League_Me,
		}

		public class Params : System.IDisposable
		{
			public TYPE type;
			public int rank;
			public WWWFile.DownloadPath emblemPath;
			public WWWFile.DownloadPath profilePath;
			public string nickname;
			public int score;
			public string noRecord;
			public CardSmallView.Params cardParams;
			public void Dispose()
			{
				// Resets to the first TYPE value, not to None.
				this.type = TYPE.Me;
				this.rank = 0;
				this.emblemPath = null;
				this.profilePath = null;
				this.nickname = null;
				this.score = 0;
				this.noRecord = null;
				this.cardParams = null;
			}
		}
		private Params paramBuffer;
		[SerializeField] private UnityEngine.UI.Image selectedBox;
		[SerializeField] private Color32[] selectedBoxColors;
		[SerializeField] private SpritesComponent laurelSprites;
		[SerializeField] private UnityEngine.UI.Image laurel;
		[SerializeField] private UnityEngine.UI.Text count;
		[SerializeField] private Emblem emblem;
		[SerializeField] private Profile profile;
		[SerializeField] private UnityEngine.UI.Text nickname;
		[SerializeField] private UnityEngine.UI.Text score;
		[SerializeField] private UnityEngine.UI.Text noRecord;
		[SerializeField] private CardSmallView card;

		public RankingItem()
		{
		}

		/// <summary>
		/// Every call returns the same instance with its fields cleared, so a Params taken from an
		/// earlier call changes too.
		/// </summary>
		public Params GetParam()
		{
			if(null == this.paramBuffer)
			{
				return this.paramBuffer = new Params();
			}
			this.paramBuffer.Dispose();
			return this.paramBuffer;
		}

		public void Refresh(Params p)
		{
			if(null == p)
			{
				return;
			}

			// selectedBox is optional; when it is absent, the highlight step is skipped.
			if(null != this.selectedBox && this.selectedBox.gameObject)
			{
				if(p.type != TYPE.None)
				{
					this.selectedBox.gameObject.SetActive(true);
					// The enum value is used as the index, so selectedBoxColors needs an entry for
					// every value, None's included (Bold, League and League_Me follow it).
					this.selectedBox.color = this.selectedBoxColors[(int)p.type];
				}
				else
				{
					this.selectedBox.gameObject.SetActive(false);
				}
			}
			// rank is zero-based. Ranks 0 to 2 pick laurel sprites 0 to 2, and rank 3 shows "4".
			if(p.rank < 3)
			{
				this.laurel.gameObject.SetActive(true);
				this.count.gameObject.SetActive(false);
				this.laurel.sprite = this.laurelSprites.GetSprite(p.rank);
			}
			else
			{
				this.laurel.gameObject.SetActive(false);
				this.count.gameObject.SetActive(true);
				this.count.text = (p.rank + 1).ToString();
			}
			this.emblem.UpdateEmblem(p.emblemPath, Emblem.DIRECTION.Center);
			this.profile.UpdateFace(p.profilePath);
			this.nickname.text = p.nickname;
			// The score shows when it is positive or when there is no noRecord text. A score of 0
			// with noRecord text shows that text instead.
			if(0 < p.score || string.IsNullOrEmpty(p.noRecord))
			{
				this.score.gameObject.SetActive(true);
				this.noRecord.gameObject.SetActive(false);
				this.score.text = p.score.ToCommaSeparatedStringI(3);
			}
			else
			{
				this.score.gameObject.SetActive(false);
				this.noRecord.gameObject.SetActive(true);
				this.noRecord.text = p.noRecord;
			}
			// cardParams is passed on unchanged, null included.
			this.card.Refresh(p.cardParams);
		}
	}
}
