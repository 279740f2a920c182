
/*
 * Bundles a score with its artist data and card item; OrderIndex reads ArtistData.Index, so
 * ArtistData must be non-null when it is read.
 */
namespace com.quaretra.project.app.control.contents.model
{
	/// <summary>Card score.</summary>
	public class CardScore {

		public CardScore(int score, ArtistControl.Data ad, InventoryControl.CardItem ci) {
			Score = score;
			ArtistData = ad;
			CardItem = ci;
		}

		public int Score { get; set; }
		public ArtistControl.Data ArtistData { get; set; }
		public InventoryControl.CardItem CardItem { get; set; }
		public int OrderIndex{ get { return ArtistData.Index; } }
	}
}
