/*
 * Extends CardView by laying CDN images over the card after the base refresh, reading the paths
 * from paramBuffer cast to CardLargeView.Params. Each overlay goes through SetOverlay, which shows
 * the image only for a non-null path and reports whether it did. Hide clears every overlay and the
 * animation flag, while the animation time and index fields are reset on each refresh and left for
 * subclasses to advance.
 */
namespace com.quaretra.project.app.view.sub {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.Cdn;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	/// <summary>
	/// 大きいカードの view
	///	・エンブレム、テーマ名、アーティスト名、背景を cdn の画像で重ねる
	///	・背景アニメーションの画像があれば最初の一枚を出し、isBackgroundAnim を立てる (切り替えは派生クラス)
	/// </summary>
	public class CardLargeView : CardView {

		public new class Params : CardView.Params {

			public WWWFile.DownloadPath emblemPath;
			public WWWFile.DownloadPath themePath;
			public WWWFile.DownloadPath artistPath;
			public WWWFile.DownloadPath backgroundPath;
			public List<WWWFile.DownloadPath> backgroundAnimPathList;
			public double backgroundAnimTime;
			public Vector2 emblemPosition;

			/// <summary>
			/// Clears every overlay field after the base ones, so a reused Params carries no paths
			/// into its next use.
			/// </summary>
			public override void Dispose ( ) {
				base.Dispose ( );
				this.emblemPath = null;
				this.themePath = null;
				this.artistPath = null;
				this.backgroundPath = null;
				this.backgroundAnimPathList = null;
				this.backgroundAnimTime = 0;
				this.emblemPosition = Vector2.zero;
			}

		}

		[SerializeField]
		protected RawImage emblem;										// エンブレム
		[SerializeField]
		protected RawImage theme;										// テーマ名
		[SerializeField]
		protected RawImage artist;										// アーティスト名
		[SerializeField]
		protected RawImage background;									// 背景
		[SerializeField]
		protected RawImage backgroundAnim;								// 背景アニメーション

		/// <summary>
		/// True only when the first animation frame was set in OnRefresh; the three fields below
		/// start at zero on each full refresh.
		/// </summary>
		protected bool isBackgroundAnim;
		protected double animCurrentTime;
		protected int animCurrentIndex;
		protected int animPrevIndex;

		/// <summary>
		/// CardView.Params だけが渡された場合は、重ねる画像を出さない
		/// </summary>
		protected override void OnRefresh ( ) {
			base.OnRefresh ( );
			var p = this.paramBuffer as CardLargeView.Params;
			// A missing photoPath skips the overlays too, and this early return leaves overlays
			// from an earlier refresh as they were.
			if ( p == null || p.photoPath == null ) {
				return;
			}
			if ( SetOverlay ( this.emblem, p.emblemPath ) ) {
				// The position is applied only when the emblem image exists and a path was given.
				this.emblem.rectTransform.localPosition = p.emblemPosition;
			}
			SetOverlay ( this.theme, p.themePath );
			SetOverlay ( this.artist, p.artistPath );
			SetOverlay ( this.background, p.backgroundPath );

			this.animCurrentTime = 0;
			this.animCurrentIndex = 0;
			this.animPrevIndex = 0;
			// A null or empty list passes null, which hides backgroundAnim and leaves
			// isBackgroundAnim false.
			this.isBackgroundAnim = SetOverlay ( this.backgroundAnim, 
			                                     ( p.backgroundAnimPathList != null && 0 < p.backgroundAnimPathList.Count ) ? p.backgroundAnimPathList[0] : null );
		}

		public override void Hide ( ) {
			base.Hide ( );
			this.isBackgroundAnim = false;
			SetOverlay ( this.emblem, null );
			SetOverlay ( this.theme, null );
			SetOverlay ( this.artist, null );
			SetOverlay ( this.background, null );
			SetOverlay ( this.backgroundAnim, null );
		}

		/// <summary>
		/// path が null なら隠す
		/// </summary>
		private static bool SetOverlay ( RawImage image, WWWFile.DownloadPath path ) {
			// Unity's bool test on the component: a missing serialized image is skipped and counts
			// as not shown.
			if ( ! image ) {
				return false;
			}
			image.gameObject.SetActive ( path != null );
			if ( path != null ) {
				image.SetCdnTexture ( path );
			}
			return path != null;
		}

	}
}
