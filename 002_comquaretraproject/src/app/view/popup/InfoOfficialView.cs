using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// Info popup panel with the group of the leader card (emblem and name) and the leader card with
	/// its artist and theme.
	/// </summary>
	public class InfoOfficialView : View
	{
		#region refresh

		private Params paramBuffer;

		[SerializeField] private Text groupHeader;
		[SerializeField] private Emblem emblem;
		[SerializeField] private Text groupName;
		[SerializeField] private Text leaderCardHeader;
		[SerializeField] private CardSmallView card;
		[SerializeField] private Text artistName;
		[SerializeField] private Text themeName;

		public class Params : IDisposable
		{
			public string groupHeader;
			public string groupName;
			public WWWFile.DownloadPath emblemPath;

			public string leaderCardHeader;
			public CardSmallView.Params cardParams;
			public string artistName;
			public string themeName;

			#region IDisposable implementation

			public void Dispose()
			{
				groupHeader = null;
				groupName = null;
				emblemPath = null;
				leaderCardHeader = null;
				cardParams = null;
				artistName = null;
				themeName = null;
			}

			#endregion
		}

		/// <summary>
		/// Returns one shared buffer, cleared on each call.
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

		[SerializeField] private float height = 240;
		public float Height { get { return height; } }

		#endregion

		/// <summary>
		/// Without card params (no ranking given) the card is hidden.
		/// </summary>
		public void Refresh(Params p)
		{
			if (p == null) return;

			groupHeader.text = p.groupHeader;
			leaderCardHeader.text = p.leaderCardHeader;
			groupName.text = p.groupName;
			artistName.text = p.artistName;
			themeName.text = p.themeName;
			emblem.UpdateEmblem(p.emblemPath, Emblem.DIRECTION.Center);

			card.gameObject.SetActive(p.cardParams != null);
			if (p.cardParams != null)
			{
				card.Refresh(p.cardParams);
			}
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}
	}
}
