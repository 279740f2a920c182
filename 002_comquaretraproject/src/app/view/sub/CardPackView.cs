/*
 * Shows the pack sprite picked by packIndex from packSprites and toggles the reflection glow;
 * Image hands the pack image to callers.
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.UI;

	/// <summary>
	/// カードパックの画像 (番号で選ぶ) と反射の輝き
	/// </summary>
	public class CardPackView : View {

		[SerializeField]
		private SpritesComponent packSprites;
		[SerializeField]
		private Image image;
		[SerializeField]
		private GameObject reflection;

		public Image Image {
			get { return this.image; }
		}

		public void Refresh ( int packIndex, bool useReflection ) {
			this.image.sprite = this.packSprites.GetSprite ( packIndex );
			this.reflection.SetActive ( useReflection );
		}

	}
}
