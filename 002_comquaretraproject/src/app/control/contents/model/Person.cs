/*
 * Wraps an IUser for display, giving -1 or an empty string when no data is set, and builds a
 * CardItem from the user's leader card via CardControl.Find. ExtractPath collects the profile,
 * emblem and card images to download.
 */
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.account.based;
using static Ext.Unity3D.Cdn.WWWFile;
using System.Collections.Generic;

namespace com.quaretra.project.app.control.contents.model
{
    /// <summary>Person.</summary>
	public class Person {
		public Person() {
		}
		public Person(IUser data) {
			SetData(data);
		}

		public IUser Data { get; set; }

		public long ObjectID { get { 
				return (Data != null) ? Data.objectID : -1;
			} 
		}

		public string Name{ get {
				return (Data != null) ? Data.nickname : string.Empty;
			} 
		}

		public short ProfileArtistCode {
			get {
				return (Data != null && Data.profileImage.HasValue) ? Data.profileImage.Value : (short)-1;
			}
		}

		public InventoryControl.CardItem CardItem { get; private set; }

		public short EmblemGroupCode {
			get {
				return (CardItem != null) ? CardItem.Card.GroupCode : (short)-1;
			}
		}

		/// <summary>
		/// data must be non-null, since leaderCard is read straight away; CardItem is assigned only
		/// when the leader card's ID resolves to card data.
		/// </summary>
		public void SetData(IUser data) {
			Data = data;
			if(Data.leaderCard != null){
				var cardData = CardControl.Find(Data.leaderCard.cardID);
				if (cardData != null) {
					CardItem = new InventoryControl.CardItem(cardData, Data.leaderCard.grade, Data.leaderCard.level);
				}
			}
		}

		public void ExtractPath(List<DownloadPath> paths) {
			paths.AddPathSafe(ViewControl.ToProfilePath(ProfileArtistCode));
			paths.AddPathSafe(ViewControl.ToEmblemPath(EmblemGroupCode));
			if (CardItem != null) {
				CardItem.ExtractSmallImagePath(paths);
			}
		}
	}
}
