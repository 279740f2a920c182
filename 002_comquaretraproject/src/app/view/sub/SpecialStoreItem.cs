/*
 * Store entry for special offers that is separate from StoreItem. It has its own reusable Param
 * holding an image path, price and price symbol.
 */
namespace com.quaretra.project.app.view.sub
{
	using System;
	using Ext.Unity3D.Cdn;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class SpecialStoreItem : View
	{	
		public enum EVENT
		{
			Detail,
		}
		
		public class Param : IDisposable
		{
			public WWWFile.DownloadPath imagePath;
			public string price;
			public string priceSymbol;
			
			public void Dispose()
			{
				imagePath = null;
				price = null;
				priceSymbol = null;
			}
		}
		
		[SerializeField]
		private RawImage image;
		[SerializeField]
		private Text price;
		[SerializeField]
		private Text priceSymbol;
		
		protected SpecialStoreItem.Param paramBuffer;
		
		/// <summary>
		/// Creates one Param on first use. Later calls clear that same instance and return it
		/// again, so a Param obtained earlier is wiped and reused.
		/// </summary>
		public SpecialStoreItem.Param GetParam()
		{
			if(paramBuffer == null)
			{
				return paramBuffer = new SpecialStoreItem.Param();
			}
			else 
			{
				paramBuffer.Dispose();
				return paramBuffer;
			}
		}
		
		/// <summary>
		/// Unlike StoreItem.Refresh, this does not store p in paramBuffer. The price symbol is
		/// written only when that text field is assigned.
		/// </summary>
		public void Refresh(SpecialStoreItem.Param p)
		{
			WWWManaged.SetCdnTexture(image, p.imagePath, null, null, true, true, null);
			price.text = p.price;
			if(priceSymbol != null)
				priceSymbol.text = p.priceSymbol;
		}
		
		public void OnClick(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Detail, go);
		}
	}
}
