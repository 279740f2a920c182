/*
 * Shows one card book group's status from a Param: the grade picks the sprite, the R flag swaps
 * the gauge for the R mark, max level swaps the level text for the MAX image, and the effect needs
 * both useEffect and a grade.
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.UI;

	/// <summary>
	/// 図鑑グループの状態バー
	///	・等級の画像、ゲージ、レベル (最大なら MAX の画像)
	///	・R 等級はゲージの代わりに R のマーク
	/// </summary>
	public class CardBookStatusView : View {

		public class Param {
			public int grade;
			public float gauge;
			public bool isRGrade;
			public int level;
			public bool isMaxLevel;
			public bool useEffect;
		}

		[SerializeField]
		private SpritesComponent gradeSprites;
		[SerializeField]
		private Image grade;
		[SerializeField]
		private Image gauge;
		[SerializeField]
		private GameObject rGrade;
		[SerializeField]
		private Text level;
		[SerializeField]
		private GameObject maxLevel;
		[SerializeField]
		private GameObject effect;

		/// <summary>
		/// 等級が無い (負か NON) ときは等級の画像を出さない
		/// </summary>
		public void Refresh ( Param p ) {
			// The upper bound is CardGrade.NON cast to int, so only grades below it index
			// gradeSprites; -1 or NON itself hide the image and, with it, the effect.
			bool hasGrade = 0 <= p.grade && p.grade < ( int ) client.model.type.CardGrade.NON;
			this.grade.gameObject.SetActive ( hasGrade );
			if ( hasGrade ) {
				this.grade.sprite = this.gradeSprites.GetSprite ( p.grade );
			}
			this.gauge.gameObject.SetActive ( ! p.isRGrade );
			// The fill and the level text are written even while hidden, so they are right as soon
			// as the flag flips.
			this.gauge.fillAmount = p.gauge;
			this.rGrade.SetActive ( p.isRGrade );
			this.level.gameObject.SetActive ( ! p.isMaxLevel );
			this.level.text = p.level.ToString ( );
			this.maxLevel.SetActive ( p.isMaxLevel );
			this.effect.SetActive ( p.useEffect && hasGrade );
		}

	}
}
