/*
 * Wraps each stored card inventory expansion offer in a Data object and indexes the offers by the
 * expansion count they apply to, so callers can look up which offer follows a given number of
 * expansions. Open rebuilds the index from Storage, and building each Data queues its product
 * images for download. Open then sets First to the offer for zero expansions, and Close drops the
 * index. Find returns null until Open has run.
 */
using System;
using System.Collections.Generic;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using com.quaretra.project.app.util;
using UnityEngine;
using Ext.Unity3D.Cdn;
using Locale=com.quaretra.project.app.control.LocaleControl;

namespace com.quaretra.project.app.control.contents
{
	public class CardInvenExpandStoreControl
	{
		public class Data
		{
			/// <summary>
			/// model is assigned before the image path getters run because both getters read it.
			/// Building a Data also queues its large and small images under the language active at
			/// that moment.
			/// </summary>
			public Data( CardInvenExpandStoreData model)
			{
				this.model = model;
				
				AssetControl.AddDownloadPath( ProductImagePath);
				AssetControl.AddDownloadPath( ProductSmallImagePath);
			}

			CardInvenExpandStoreData model;
			
			public short Code{get{ return model.code;}}
			public Term DisplayTerm{get{ return TypeUtility.ToTerm( model, 5, -5);}}
			public int Index{get{ return model.index;}}
			public int Quantity{get{ return model.quantity;}}
			public int BonusQuantity{get{ return model.bonusQuantity;}}
			public ItemCategory PaymentType{get{ return model.paymentCategory;}}
			public int Price{get{ return model.price;}}
			public int CurrentExpandCount{get{ return model.currentExpandCount;}}
			public string EventCode{get{ return model.eventCode;}}
			public string AnalyticsData{get{ return model.analyticsData;}}
			
			WWWFile.DownloadPath productImagePathKo;
			WWWFile.DownloadPath productImagePathEn;
			WWWFile.DownloadPath productImagePathJp;
			/// <summary>
			/// Each path is built once per language bucket and cached: koKR fills the _ko field,
			/// and every other language shares the _jp field. The URL is recomputed on each call
			/// but used only on a cache miss.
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
							productImagePathKo = AssetPathControl.ToImagePath( url, AssetPathControl.PATH_FOLDER_IMAGE_STORE_CARD_INVEN_EXPAND, Code.ToString(), "_ko");
						}
						return productImagePathKo;
					}else
					{
						if( productImagePathJp == null)
						{
							productImagePathJp = AssetPathControl.ToImagePath( url, AssetPathControl.PATH_FOLDER_IMAGE_STORE_CARD_INVEN_EXPAND, Code.ToString(), "_jp");
						}
						return productImagePathJp;
					}
				}
			}
            
			WWWFile.DownloadPath productSmallImagePathKo;
			WWWFile.DownloadPath productSmallImagePathEn;
			WWWFile.DownloadPath productSmallImagePathJp;
			/// <summary>
			/// Same per-language caching as ProductImagePath, with the _ko_s or _jp_s suffix for
			/// the small image.
			/// </summary>
			public WWWFile.DownloadPath ProductSmallImagePath
			{
				get
				{
					string url = AssetPathControl.ConvertImageURL( model.productSmallImage, LocaleControl.LanguageBuiltInType.ToString());
					if( LocaleControl.LanguageBuiltInType == Language.koKR)
					{
						if( productSmallImagePathKo == null)
						{
							productSmallImagePathKo = AssetPathControl.ToImagePath( url, AssetPathControl.PATH_FOLDER_IMAGE_STORE_CARD_INVEN_EXPAND, Code.ToString(), "_ko_s");
						}
						return productSmallImagePathKo;
					}else
					{
						if( productSmallImagePathJp == null)
						{
							productSmallImagePathJp = AssetPathControl.ToImagePath( url, AssetPathControl.PATH_FOLDER_IMAGE_STORE_CARD_INVEN_EXPAND, Code.ToString(), "_jp_s");
						}
						return productSmallImagePathJp;
					}
				}
			}
			
			/// <summary>
			/// True when now falls inside the offer's display term.
			/// </summary>
			public bool IsDisplayed( DateTime now)
			{
				return DisplayTerm.Contains( now);
			}
		}

		
		const string CLASSNAME = "CardInvenExpandStoreControl";
		
		public static bool IsOpened{get; private set;}
		public static Dictionary<int, Data> Map{get; private set;}
		public static int DisplayCount{get; private set;}
		public static Data First{get; private set;}
		
		public static void Open()
		{
			Close();
			IsOpened = true;
			
			// Keyed by CurrentExpandCount rather than by code, so two offers with the same
			// expansion count make Dictionary.Add throw and stop Open partway.
			Map = new Dictionary<int, Data>( Storage<short, CardInvenExpandStoreData>.Count);
			foreach( KeyValuePair<short, CardInvenExpandStoreData> keyValue in Storage<short, CardInvenExpandStoreData>.KeyValues)
			{
				Data data = new Data( keyValue.Value);
				Map.Add( data.CurrentExpandCount, data);
			}


			// DisplayCount is only ever 0 or 1. First stays null when no offer has
			// CurrentExpandCount 0; for example, offers for counts 1 and 2 give DisplayCount 1 and
			// First null.
			if( Map.Count == 0)
			{
				DisplayCount = 0;
			}else
			{
				DisplayCount = 1;
				First = Find( 0);
			}
		}
		
		public static void Close()
		{
			if( IsOpened)
			{
				IsOpened = false;
				Map = null;
				First = null;
			}
		}
		
		public static Data Find( int count)
		{
			Data data;
			// The IsOpened check comes first so a closed control, whose Map is null, returns null
			// instead of throwing.
			if( IsOpened && Map.TryGetValue( count, out data)) return data;
			
			return null;
		}
	}
}
