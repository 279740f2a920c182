/*
 * Fills one album jacket from a Params in a single Refresh call: the CDN image when a path is
 * given, one font color shared by both titles, and a row of stars whose count comes from starCount
 * and whose sprite comes from difficult.
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.UI;
	using Ext.Unity3D.Cdn;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	/// <summary>
	/// 楽曲のジャケット
	///	・ジャケット画像、背景色、曲名とグループ名 (文字色)、難易度の星、クリアのマーク
	/// </summary>
	public class AlbumItemView : View {

		public class Params {
			public WWWFile.DownloadPath albumPath;
			public Color32 bgColor;
			public Color32 fontColor;
			public string musicName;
			public string groupName;
			public int starCount;
			public int difficult;
			public bool isCleared;
		}

		[SerializeField]
		private RawImage album;
		[SerializeField]
		private Image background;
		[SerializeField]
		private Text musicName;
		[SerializeField]
		private Text groupName;
		[SerializeField]
		private UICache starBase;
		[SerializeField]
		private SpritesComponent starSprites;							// 難易度ごとの星
		[SerializeField]
		private Image[] stars = new Image[0];
		[SerializeField]
		private GameObject clearMark;

		public UICache StarBase {
			get { return this.starBase; }
		}

		/// <summary>
		/// hideStar なら星を出さない (ミッションやチャレンジの表示が重なる)
		/// </summary>
		public void Refresh ( Params p, bool hideStar ) {
			// A null albumPath leaves the texture set earlier in place, so a reused item keeps its
			// previous jacket.
			if ( p.albumPath != null ) {
				this.album.SetCdnTexture ( p.albumPath );
			}
			this.background.color = p.bgColor;
			this.musicName.text = p.musicName;
			this.musicName.color = p.fontColor;
			this.groupName.text = p.groupName;
			this.groupName.color = p.fontColor;

			this.starBase.gameObject.SetActive ( ! hideStar );
			for ( int i = 0; i < this.stars.Length; ++i ) {
				// Stars past starCount are hidden, not removed; with 5 stars and starCount 3,
				// indices 0 to 2 show and 3 and 4 hide, and a starCount above the array length
				// shows them all.
				this.stars[i].gameObject.SetActive ( i < p.starCount );
				// Every star gets the difficulty's sprite, shown or not.
				this.stars[i].sprite = this.starSprites.GetSprite ( p.difficult );
			}
			this.clearMark.SetActive ( p.isCleared );
		}

	}
}
