/*
 * Base store entry that loads an item image from a download path and shows a price. Subclasses
 * extend it through OnRefresh and their own Param types.
 */
namespace com.quaretra.project.app.view.sub
{
	using System;
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class StoreItem : View
	{	
		public class Param : IDisposable
		{
			public WWWFile.DownloadPath itemPath;
			public string price;
			
			public virtual void Dispose()
			{
				itemPath = null;
				price = null;
			}
		}
		
		protected StoreItem.Param paramBuffer;
		
		[SerializeField]
		protected RawImage rawImageBox;
		[SerializeField]
		private RectTransform rectTransBox;
		[SerializeField]
		protected Text textPrice;
		
		/// <summary>
		/// The first call creates a Param. Later calls clear the same instance and return it, so
		/// one buffer is shared per item.
		/// </summary>
		public virtual StoreItem.Param GetParam()
		{
			if(paramBuffer == null)
			{
				return paramBuffer = new StoreItem.Param();
			}
			else 
			{
				paramBuffer.Dispose();
				return paramBuffer;
			}
		}
		
		public RectTransform RectTransBox { get { return rectTransBox; } }
		
		/// <summary>
		/// p is stored before OnRefresh runs because subclasses read their settings by casting
		/// paramBuffer. The image and price are applied first, then the subclass hook runs.
		/// </summary>
		public void Refresh(StoreItem.Param p)
		{
			paramBuffer = p;
			WWWManaged.SetCdnTexture(rawImageBox, p.itemPath, null, null, true, true, null);
			textPrice.text = p.price;
			
			OnRefresh();
		}
		
		protected virtual void OnRefresh()
		{
		}
	}
}
