/*
 * Shows one score record row: a profile face, a nickname, and either the score or a no-record
 * text, all tinted with the world-record colour or the personal colour. ShowLoading and
 * HideLoading toggle a spinner image, which Update rotates each frame while it is active. Awake
 * registers the profile view under "profile" through AddView and starts with the spinner hidden.
 */
using UnityEngine;
using UnityEngine.UI;

using Ext.String;
using Ext.Unity3D.Cdn;


namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// 楽曲選択レコードビュー
	/// </summary>
	public class SelectMusicRecordView : View
	{
		#region UnityEngine.Inspector

		[SerializeField]
		private Profile profile = default;

		[SerializeField]
		private Text nickname = default;

		[SerializeField]
		private Text score = default;
		[SerializeField]
		private Text noRecord = default;
		[SerializeField]
		private Image loading = default;
		[SerializeField]
		private float rotateSpeed = 10.0f;

		[SerializeField]
		private Color32 worldRecordColor = default;
		[SerializeField]
		private Color32 myRecordColor = default;

		#endregion // UnityEngine.Inspector

		#region Initialize

		private void Awake()
		{
			this.AddView("profile", this.profile);
			if (this.loading != null)
			{
				this.loading.gameObject.SetActive( false );
			}
		}

		#endregion // Initialize


		#region MonoBehaviour

		/// <summary>
		/// The spinner's current angle in degrees, kept between 0 and 360.
		/// </summary>
		private float rotate;

		private void Update()
		{
			if (this.loading != null
				&& this.loading.gameObject.activeSelf)
			{
				// The angle moves by rotateSpeed per frame, not per second, so the spin rate
				// follows the frame rate. With a speed of 10 the angle goes 0, 350, 340 after
				// wrapping.
				this.rotate -= this.rotateSpeed;
				if ( this.rotate < 0.0f )
				{
					this.rotate += 360f;
				}

				Quaternion imageRot = Quaternion.identity;
				imageRot.eulerAngles = new Vector3(0, 0, this.rotate);
				this.loading.transform.localRotation = imageRot;
			}
		}

		/// <summary>
		/// ローディング開始.
		/// </summary>
		public void ShowLoading()
		{
			this.loading.gameObject.SetActive(true);

			Quaternion imageRot = Quaternion.identity;
			imageRot.eulerAngles = new Vector3(0, 0, 0);
			this.loading.transform.localRotation = imageRot;

			// The angle restarts at 0 so that the next Update continues from the reset image
			// rotation.
			this.rotate = 0;
		}
		/// <summary>
		/// ローディング終了.
		/// </summary>
		public void HideLoading()
		{
			this.loading.gameObject.SetActive(false);
		}

		#endregion // UnityEngine.MonoBehaviour

		#region Refresh

		public void Refresh(Params p)
		{
			var color = p.isWorldRecord ? this.worldRecordColor : this.myRecordColor;

			this.profile.UpdateFace(p.profilePath);
			this.profile.UpdateTierColor(color);

			this.nickname.text = p.nickname;
			this.nickname.color = color;

			// The score is shown when it is positive or when no no-record text is given. Only a
			// score of zero or below combined with a non-empty noRecord shows that text instead.
			if (p.score > 0 || string.IsNullOrEmpty(p.noRecord))
			{
				this.score.gameObject.SetActive(true);
				this.noRecord.gameObject.SetActive(false);

				this.score.text = p.score.ToCommaSeparatedStringI(3);
				this.score.color = color;
			}
			else
			{
				this.score.gameObject.SetActive(false);
				this.noRecord.gameObject.SetActive(true);

				this.noRecord.text = p.noRecord;
				this.noRecord.color = color;
			}
		}

		/// <summary>
		/// 楽曲選択レコードビューパラメータ
		/// </summary>
		public class Params
		{
			/// <summary>
			/// 世界記録
			/// </summary>
			public bool isWorldRecord;
			/// <summary>
			/// ローディング
			/// </summary>
			public bool isLoading;
			/// <summary>
			/// プロフィールパス
			/// </summary>
			public WWWFile.DownloadPath profilePath;
			/// <summary>
			/// ニックネーム
			/// </summary>
			public string nickname;
			/// <summary>
			/// スコア
			/// </summary>
			public int score;
			public string noRecord;
		}

		#endregion // Refresh
	}
}
