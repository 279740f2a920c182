/*
 * Fills the top panel of the info popup. A caller takes the buffer from GetParam, fills it and
 * passes it to Refresh. Refresh sets the face and nickname, shows the edit button by its flag, and
 * shows the league block only when asked, picking the trophy sprite by index. Awake binds the edit
 * button to raise EVENT.Edit through DoEvent, and SetPositionY with Height let a parent stack the
 * panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// Info popup panel with the face, nickname, an edit button and the league trophy and class.
	/// </summary>
	public class InfoBasicView : View
	{
		#region refresh

		/// <summary>
		/// The one Params instance GetParam hands out. Because it is reused, a reference kept from
		/// an earlier call is reset by the next GetParam.
		/// </summary>
		private Params paramBuffer;

		[SerializeField] private Profile profile;
		[SerializeField] private Text nickname;
		[SerializeField] private ButtonCache btnEdit;
		[SerializeField] private UICache leagueBase;
		[SerializeField] private SpritesComponent trophySprites;
		[SerializeField] private Image trophy;
		[SerializeField] private Text className;

		public class Params : IDisposable
		{
			public WWWFile.DownloadPath profilePath;
			public string nickname;

			public bool isEditVisible;
			public bool isLeagueVisible;

			public int trophyIndex;
			public string className;

			#region IDisposable implementation

			public void Dispose()
			{
				profilePath = null;
				nickname = null;
				isEditVisible = false;
				isLeagueVisible = false;
				trophyIndex = 0;
				className = null;
			}

			#endregion
		}

		/// <summary>
		/// Returns one shared buffer, cleared on each call.
		/// </summary>
		public Params GetParam()
		{
			// The first call allocates. Later calls clear the same object with Dispose, so any
			// field the caller leaves unset reads as null, false or 0.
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

		[SerializeField] private float height = 200;
		public float Height { get { return height; } }

		#endregion

		#region event

		public enum EVENT
		{
			Edit,
		}

		private void Awake()
		{
			if (btnEdit.Button)
			{
				btnEdit.Button.onClick.AddListener(() => DoEvent<EVENT>(EVENT.Edit));
			}
		}

		#endregion

		public void Refresh(Params p)
		{
			if (p == null) return;

			profile.UpdateFace(p.profilePath);
			nickname.text = p.nickname;
			btnEdit.gameObject.SetActive(p.isEditVisible);

			leagueBase.gameObject.SetActive(p.isLeagueVisible);
			// The trophy and class name are written only while the league block is visible. When
			// it is hidden, the hidden objects keep their previous sprite and text.
			if (p.isLeagueVisible)
			{
				trophy.sprite = trophySprites.GetSprite(p.trophyIndex);
				className.text = p.className;
			}
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}
	}
}
