/*
 * Switches between the empty message and the info panel on isEmpty, and the R card mark also needs
 * a non-empty panel. The level shows as themeLevel over memberCount, so 3 and 5 give "3/5".
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// テーマボーナスのパネル
	///	・カードが無ければ empty の文言だけを表示する
	///	・レベルはメンバー数に対する揃った数、ボーナスは themeValues のレベル番目の値
	/// </summary>
	public class CardThemeInfoView : View {

		public class Params {
			public bool isEmpty;
			public string empty;
			public int memberCount;
			public int[] themeValues;
			public int themeLevel;
			public bool isRCard;
		}

		[SerializeField]
		private Text empty;
		[SerializeField]
		private GameObject info;
		[SerializeField]
		private Text level;
		[SerializeField]
		private Text value;
		[SerializeField]
		private GameObject rCardMark;

		public void Refresh ( Params p ) {
			this.empty.gameObject.SetActive ( p.isEmpty );
			this.info.SetActive ( ! p.isEmpty );
			this.rCardMark.SetActive ( ! p.isEmpty && p.isRCard );
			if ( p.isEmpty ) {
				this.empty.text = p.empty;
				return;
			}
			this.level.text = string.Format ( "{0}/{1}", p.themeLevel, p.memberCount );
			// A null array or a level outside it shows "+0"; with themeValues {0, 10, 20} and
			// level 2 the bonus reads "+20".
			int bonus = ( p.themeValues != null && 0 <= p.themeLevel && p.themeLevel < p.themeValues.Length ) ? p.themeValues[p.themeLevel] : 0;
			this.value.text = string.Format ( "+{0}", bonus );
		}

	}
}
