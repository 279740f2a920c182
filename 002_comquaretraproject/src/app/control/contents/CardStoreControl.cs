/*
 * Holds the card store's products, each wrapping a stored CardStoreData and keyed by product code,
 * and derives the list shown in the store. Open rebuilds the map by walking Storage's linked
 * entries and creates each Data, which queues its product image for download. It then calls
 * UpdateDisplayList, which sorts by Index and keeps only products whose display term contains the
 * current time. Find and UpdateDisplayList return nothing until Open has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using com.quaretra.project.app.util;
using Ext.Unity3D.Cdn;
using Ext.Collection.AntiGC;
using Locale=com.quaretra.project.app.control.LocaleControl;

namespace com.quaretra.project.app.control.contents
{
	public class CardStoreControl
	{
    	public class Data
    	{
    		public Data( CardStoreData model)
    		{
    			this.model = model;
    			
    			// model must be set first because ProductImagePath reads it. The path is cached
    			// under the language active at construction.
    			AssetControl.AddDownloadPath( ProductImagePath);
    		}

    		CardStoreData model;
    		
    		public short Code{get{ return model.code;}}
    		public Term DisplayTerm{get{ return TypeUtility.ToTerm( model, 5, -5);}}
    		public int Index{get{ return model.index;}}
    		public int Quantity{get{ return model.quantity;}}
    		public int BonusQuantity{get{ return model.bonusQuantity;}}
    		public ItemCategory PaymentType{get{ return model.paymentCategory;}}
    		public int Price{get{ return model.price;}}
    		public string EventCode{get{ return model.eventCode;}}
    		public string AnalyticsData{get{ return model.analyticsData;}}

    		WWWFile.DownloadPath productImagePathKo;
    		WWWFile.DownloadPath productImagePathEn;
    		WWWFile.DownloadPath productImagePathJp;
    		/// <summary>
    		/// Built once per language bucket: koKR fills the _ko field, and every other language
    		/// shares the _jp field.
    		/// </summary>
    		public WWWFile.DownloadPath ProductImagePath
    		{
    			get
    			{
					string url = AssetPathControl.ConvertImageURL( model.productImage, LocaleControl.LanguageBuiltInType.ToString());
    				if( LocaleControl.LanguageBuiltInType == Language.koKR)
    				{
    					if( productImagePathKo == null)
    					{
    						productImagePathKo = AssetPathControl.ToImagePath( url, AssetPathControl.PATH_FOLDER_IMAGE_STORE_CARD, Code.ToString(), "_ko");
    					}
    					return productImagePathKo;
    				}else
    				{
    					if( productImagePathJp == null)
    					{
    						productImagePathJp = AssetPathControl.ToImagePath( url, AssetPathControl.PATH_FOLDER_IMAGE_STORE_CARD, Code.ToString(), "_jp");
    					}
    					return productImagePathJp;
    				}
    			}
    		}
    		
    		public bool IsDisplayed( DateTime now)
    		{
    			return DisplayTerm.Contains( now);
    		}
    	}

		
		const string CLASSNAME = "CardStoreControl";
		
		public static bool IsOpened{get; private set;}
		public static Dictionary<short, Data> Map{get; private set;}
		public static FastArray<Data> DisplayList{get; private set;}
		
		public static void Open()
		{
			Close();
			IsOpened = true;
			
			Map = new Dictionary<short, Data>( Storage<short, CardStoreData>.Count);
			var node = Storage<short, CardStoreData>.First;
			while( node != null)
			{
				var keyValue = node.Value;
				node = node.Next;
				
				Data data = new Data( keyValue.Value);
				Map.Add( keyValue.Key, data);
			}
			
			UpdateDisplayList();
		}
		
		public static void Close()
		{
			if( IsOpened)
			{
				IsOpened = false;
				Map = null;
				DisplayList = null;
			}
		}
		
		public static Data Find( short code)
		{
			Data data;
			if( IsOpened && Map.TryGetValue( code, out data)) return data;
			
			return null;
		}
		
		/// <summary>
		/// Visibility is judged only against the clock at the moment of the call, so call this
		/// again as time passes. Example: Indexes 3, 1, 2 sort to 1, 2, 3, and if product 2's term
		/// has ended, DisplayList holds 1 and 3.
		/// </summary>
		public static void UpdateDisplayList()
		{
			if( IsOpened)
			{
				List<Data> rawList = new List<Data>();
				var enumerator = Map.GetEnumerator();
				while( enumerator.MoveNext())
				{
					try
					{
						Data data = enumerator.Current.Value;
						rawList.Add( data);
					}catch( Exception e)
					{
						Debug.LogWarning( e);
					}
				}
				// Sorts by ascending Index. List.Sort is not stable, so products with equal Index
				// may come out in any order.
				rawList.Sort( (l,r) => { return (l.Index < r.Index) ? -1 : ((l.Index > r.Index) ? 1 : 0); } );
				
				DateTime now = TimeControl.CurrentTime;
				// Capacity equals the candidate count, so the filtered adds never exceed it.
				DisplayList = new FastArray<Data>( rawList.Count);
				for( int i = 0; i < rawList.Count; ++i)
				{
					// A product that throws while its term is checked is logged with its position
					// and skipped, so one bad entry does not empty the store.
					try
					{
						Data data = rawList[i];
						if( data.IsDisplayed( now))
						{
							DisplayList.Add( data);
						}
					}catch( Exception e)
					{
						Debug.LogWarning( e);
						Debug.LogWarning( "IDX:" + i);
					}
				}
			}
		}
	}
}
