/*
 * Shows a card's score and energy as text and fill bars, with the signed change beside each.
 * Refresh sets the final state at once and stops any running gauge animation. RefreshAnimGauge
 * does the same, then rewinds the score text, bar and color to the previous values and starts a
 * coroutine that moves them on through the caller's functions, so where the animation ends is
 * whatever those functions give at progress 1.
 */
namespace com.quaretra.project.app.view.sub {
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.String;

	/// <summary>
	/// カードのスコアとエネルギーのゲージ
	///	・R カードのスコアはティアの中の割合 (scoreAmount) とティアの色 (scoreColor) で、それ以外は最大値に対する割合で表示する
	///	・増減値は 0 でなければ +/- 付きで表示する
	/// </summary>
	public class CardStatInfoView : View {

		public class Params {
			public bool isRCard;
			public int score;
			public int energy;
			public int maxCardScore;
			public int maxCardEnergy;
			public float scoreAmount;
			public Color scoreColor;
		}

		/// <summary>
		/// R カードのスコアゲージを、前の値から今の値へ動かすためのパラメータ
		/// </summary>
		public class ParamsAnimGauge {
			public int deltaScore;
			public float barValuePrev;
			public Color scoreColorPrev;
			public float timeDelay;
			public float timeLength;
			public Func<float, float> ScoreFunc;					// 進み (0..1) --> スコア
			public Func<float, float> barValueFunc;					// スコア --> ゲージ
			public Func<float, Color> scoreColorFunc;				// スコア --> ゲージの色
		}

		[SerializeField]
		private Text score;
		[SerializeField]
		private Image scoreBar;
		[SerializeField]
		private Text scoreRise;
		[SerializeField]
		private Text energy;
		[SerializeField]
		private Image energyBar;
		[SerializeField]
		private Text energyRise;

		/// <summary>
		/// The running gauge coroutine, kept so a later Refresh can stop it before overwriting the
		/// display.
		/// </summary>
		private Coroutine animGauge;

		public void Refresh ( Params p, int deltaScore, int deltaEnergy ) {
			// Stopping first keeps an old animation from writing over the new values on its next
			// frame.
			StopAnimGauge ( );
			this.score.text = p.score.ToCommaSeparatedStringI ( );
			this.energy.text = p.energy.ToCommaSeparatedStringI ( );
			if ( p.isRCard ) {
				this.scoreBar.fillAmount = p.scoreAmount;
				this.scoreBar.color = p.scoreColor;
			} else {
				this.scoreBar.fillAmount = Ratio ( p.score, p.maxCardScore );
			}
			this.energyBar.fillAmount = Ratio ( p.energy, p.maxCardEnergy );
			RefreshRise ( p, deltaScore, deltaEnergy );
		}

		/// <summary>
		/// p is not read here; only the two deltas matter.
		/// </summary>
		public void RefreshRise ( Params p, int deltaScore, int deltaEnergy ) {
			SetRise ( this.scoreRise, deltaScore );
			SetRise ( this.energyRise, deltaEnergy );
		}

		/// <summary>
		/// timeDelay 秒待ってから timeLength 秒かけて、スコア、ゲージ、色を前の値から動かす
		/// </summary>
		public void RefreshAnimGauge ( Params p, ParamsAnimGauge anim ) {
			Refresh ( p, 0, 0 );
			// Starts from the score before the gain; score 1,200 with deltaScore 200 starts the
			// text at 1,000.
			this.score.text = ( p.score - anim.deltaScore ).ToCommaSeparatedStringI ( );
			this.scoreBar.fillAmount = anim.barValuePrev;
			this.scoreBar.color = anim.scoreColorPrev;
			this.animGauge = StartCoroutine ( AnimGauge ( anim ) );
		}

		private IEnumerator AnimGauge ( ParamsAnimGauge anim ) {
			// A delay of zero or less starts moving on the first frame.
			if ( 0 < anim.timeDelay ) {
				yield return new WaitForSeconds ( anim.timeDelay );
			}
			float time = 0f;
			float progress = 0f;
			while ( progress < 1f ) {
				time += Time.deltaTime;
				// A timeLength of zero or less jumps straight to progress 1, so the loop runs once
				// and shows the end values.
				progress = ( 0 < anim.timeLength ) ? Mathf.Clamp01 ( time / anim.timeLength ) : 1f;
				float s = anim.ScoreFunc ( progress );
				// The score is truncated toward zero for display.
				this.score.text = ( ( int ) s ).ToCommaSeparatedStringI ( );
				this.scoreBar.fillAmount = anim.barValueFunc ( s );
				this.scoreBar.color = anim.scoreColorFunc ( s );
				yield return null;
			}
			// Cleared here only on a natural finish; StopAnimGauge clears it when stopped early.
			this.animGauge = null;
		}

		private void StopAnimGauge ( ) {
			if ( this.animGauge != null ) {
				StopCoroutine ( this.animGauge );
				this.animGauge = null;
			}
		}

		private static float Ratio ( int value, int max ) {
			// A max of zero or less gives an empty bar without dividing by zero; values above max
			// fill it and negative ones empty it.
			return ( 0 < max ) ? Mathf.Clamp01 ( ( float ) value / max ) : 0f;
		}

		private static void SetRise ( Text text, int delta ) {
			text.gameObject.SetActive ( delta != 0 );
			// Only positive deltas get an added plus; zero never shows, since the text is hidden
			// just above.
			text.text = ( 0 < delta ) ? "+" + delta.ToCommaSeparatedStringI ( ) : delta.ToCommaSeparatedStringI ( );
		}

	}
}
