/*
 * UpdateEmblem pins the image to the top-left corner or the center by setting anchors and pivot to
 * the same point with a zero offset, then loads the CDN texture. enabled stays false from the
 * start of a load until its callback runs.
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.Cdn;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	/// <summary>
	/// cdn のエンブレム画像
	///	・読み込み中は enabled が false になる (読み込みを待つ view は enabled を見る)
	///	・画像は DIRECTION の位置に寄せて、画像の大きさで表示する
	/// </summary>
	public class Emblem : View {

		public enum DIRECTION {
			LeftTop,
			Center,
		}

		[SerializeField]
		private RawImage image;

		public void UpdateEmblem ( WWWFile.DownloadPath path, DIRECTION direction ) {
			Vector2 anchor = ( direction == DIRECTION.LeftTop ) ? new Vector2 ( 0f, 1f ) : new Vector2 ( 0.5f, 0.5f );
			var rt = this.image.rectTransform;
			rt.anchorMin = anchor;
			rt.anchorMax = anchor;
			rt.pivot = anchor;
			rt.anchoredPosition = Vector2.zero;

			this.image.gameObject.SetActive ( path != null );
			if ( path == null ) {
				this.enabled = true;
				return;
			}
			this.enabled = false;
			// The callback sets enabled back to true whether or not the load succeeded.
			this.image.SetCdnTexture ( photoPath : path,
			                           succeed   : ( bool succeed ) => { this.enabled = true; } );
		}

	}
}
