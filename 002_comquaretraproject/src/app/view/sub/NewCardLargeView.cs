/*
 * A large card view that, after the base refresh, records its bounds in world space into rect.
 * Every frame it also cycles the background animation through the texture paths in the params.
 * Update advances a timer by unscaled time and steps to the next path each interval. It loads the
 * texture from the CDN only when the wrapped index changes.
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D;
	using Ext.Unity3D.Cdn;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	/// <summary>
	/// 公開済み or 未公開カード すべてが想定されている
	/// </summary>
	public class NewCardLargeView : CardLargeView {
		public new class Params : CardLargeView.Params {

			public override void Dispose ( ) {
				base.Dispose ( );
			}

		} // end of Params

		/// <summary>
		/// Backs the rect property; it is written on every refresh.
		/// </summary>
		[SerializeField]
		public Rect _rect = new Rect();

		public override void Hide ( ) {
			base.Hide ( );
		}
		protected override void OnRefresh ( ) {
			base.OnRefresh ( );

			var bounds = new Rect ();
			// Local size is scaled to world size and centred on the transform: a 200x300 rect at
			// lossyScale 0.5 becomes 100x150 with x = position.x - 50.
			bounds = this.GetComponent<RectTransform> ( ).rect;
			bounds.width *= transform.lossyScale.x;
			bounds.height *= transform.lossyScale.y;
			bounds.x = transform.position.x - bounds.width / 2;
			bounds.y = transform.position.y - bounds.height / 2;
			rect = bounds;
		}

		private void Update() {
			if (isBackgroundAnim == true) {
				var p = (CardLargeView.Params)this.paramBuffer;
				// Unscaled time keeps the animation running when Time.timeScale is 0.
				this.animCurrentTime += Time.unscaledDeltaTime;
				int pathCount = p.backgroundAnimPathList.Count;
				// Each path is shown for an equal share of the total time: 2 seconds over 4 paths
				// gives 0.5 seconds each.
				var intervalTime = p.backgroundAnimTime / pathCount;
				if (intervalTime <= this.animCurrentTime) {
					// The leftover time carries over, so a long frame still advances by only one
					// step.
					this.animCurrentTime -= intervalTime;
					++this.animCurrentIndex;
					var i = animCurrentIndex % pathCount;
					if (i < 0) i += animCurrentIndex;

					// The CDN load is skipped when the wrapped index matches the one already
					// shown.
					if ( this.animPrevIndex != i ) {
						this.backgroundAnim.SetCdnTexture (
							photoPath      : p.backgroundAnimPathList[i],
							defaultTexture : null,
							succeed        : null, 
							completed      : true);
						this.animPrevIndex = i;
					}
				}
			}
		}



		/// <summary>
		/// Reads tier from the params of the last refresh.
		/// </summary>
		public int getTier() {
			var p = this.paramBuffer;
			return p.tier;
		}

		public Rect rect {
			get { return this._rect; }
			protected set { this._rect = value; }
		}



	}
}
