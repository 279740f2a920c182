/*
 * Shows a record panel: a header, one row per serialized Slot with album art, name and score, and
 * a total score. Callers take the shared Params from GetParam, fill it and pass it to Refresh,
 * which copies it into the UI. Height and SetPositionY let a parent stack this panel at a chosen Y
 * offset.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	public class InfoRecordView : View
	{
		/// <summary>
		/// One Params instance that every GetParam call reuses.
		/// </summary>
		private Params paramBuffer;
		[SerializeField] private Text header;
		[SerializeField] private List<Slot> slots;
		[SerializeField] private Texture2D albumTexture;
		[SerializeField] private Text totalScoreHeader;
		[SerializeField] private Text totalScore;
		[SerializeField] private float height = 588;
		[SerializeField] private Color32 noRecordColor = new Color32((byte)130, (byte)130, (byte)130, (byte)255);
		[SerializeField] private Color32 recordColor = (Color32)Color.white;

		#region refresh

		[Serializable]
		private class Slot
		{
			public RawImage album;
			public Text name;
			public Text score;
		}

		public class Record
		{
			public WWWFile.DownloadPath albumPath;
			public string name;
			public int score;
		}

		public class Params : IDisposable
		{
			public string header;

			public List<Record> slotParams;

			public string totalScoreHeader;
			public int totalScore;

			public Params()
			{
				slotParams = new List<Record>();
			}

			#region IDisposable implementation

			/// <summary>
			/// Resets the fields for reuse. The list is cleared, not replaced, so slotParams stays
			/// non-null after construction.
			/// </summary>
			public void Dispose()
			{
				header = null;
				slotParams.Clear();
				totalScoreHeader = null;
				totalScore = 0;
			}

			#endregion
		}


		/// <summary>
		/// Returns the same buffer each time, cleared first. A Params obtained earlier is wiped by
		/// the next call, so fill it and pass it to Refresh before calling again.
		/// </summary>
		public Params GetParam()
		{
			if (paramBuffer == null)
			{
				paramBuffer = new Params();
			}
			else
			{
				paramBuffer.Dispose();
			}

			return paramBuffer;
		}

		#endregion

		#region acess

		public float Height { get { return height; } }
		public int SlotCount { get { return slots.Count; } }

		#endregion

		public void Refresh(Params p)
		{
			if (p == null) return;

			header.text = p.header;
			totalScoreHeader.text = p.totalScoreHeader;
			totalScore.text = StringExtension.ToCommaSeparatedStringI(p.totalScore);

			// Records are matched to slots by position, so p.slotParams needs at least slots.Count
			// entries. A null slot is skipped but still uses up its index.
			for (int i = 0; i < slots.Count; ++i)
			{
				Slot view = slots[i];
				if (view == null) continue;

				Record record = p.slotParams[i];

				// A non-null albumPath marks a real record: the album loads from that CDN path,
				// the name uses recordColor and the score is formatted. Otherwise the row shows
				// albumTexture at native size, a greyed name and "-" as the score.
				if (record.albumPath != null)
				{
					WWWManaged.SetCdnTexture(view.album, 
						record.albumPath, albumTexture, null, false, true);
					view.name.color = recordColor;
					view.name.text = record.name;
					view.score.text = StringExtension.ToCommaSeparatedStringI(record.score);
				}
				else
				{
					view.album.texture = albumTexture;
					view.album.SetNativeSize();
					view.name.text = record.name;
					view.name.color = noRecordColor;
					view.score.text = "-";
				}
			}
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}
	}
}
