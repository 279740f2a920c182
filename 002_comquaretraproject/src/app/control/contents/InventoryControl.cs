using System;
using System.Collections.Generic;
using Ext.Collection.AntiGC;
using Ext.Event;
using com.quaretra.project.app.control.based;
using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using DownloadPath = Ext.Unity3D.Cdn.WWWFile.DownloadPath;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// 플레이어의 카드 인벤토리. 서버에서 받은 카드 목록(Storage&lt;long, Card&gt;)을 열어 카드 아이템(CardMap)으로 가지고,
	/// 카드를 가진 그룹을 모아 보여 준다(DisplayGroupList).
	/// </summary>
	public static class InventoryControl
	{
		public class CardItem
		{
			/// <summary>
			/// 내가 가진 카드.
			/// </summary>
			public CardItem(Card raw) : this(CardControl.Find(raw.cardID), raw.grade, raw.level)
			{
				Raw = raw;
			}

			/// <summary>
			/// 다른 플레이어의 대표 카드처럼, 카드 종류와 등급과 레벨만 아는 카드.
			/// </summary>
			public CardItem(CardControl.Data card, CardGrade grade, short level)
			{
				Card = card;
				Grade = grade;
				Level = level;
			}

			/// <summary>
			/// 서버의 카드. 내가 가진 카드가 아니면 null.
			/// </summary>
			public Card Raw { get; private set; }
			public CardControl.Data Card { get; private set; }
			public CardGrade Grade { get; private set; }
			public short Level { get; private set; }

			public long ObjectID { get { return null != Raw ? Raw.objectID : 0L; } }
			public bool IsRCard { get { return CardGrade.R == Grade; } }
			public bool IsEquip { get { return null != Raw && Raw.isEquip; } }

			/// <summary>
			/// 팔면 받는 리듬 포인트. 등급의 판매 표(CardSellData)에서.
			/// </summary>
			public int SellPrice { get { return Storage<short, CardSellData>.Find((short)Grade).price; } }

			/// <summary>
			/// 강화 표(CardIntensifyControl)의 등급·레벨 코드.
			/// </summary>
			public short IntensifyCode { get { return CardIntensifyControl.GetCode(Grade, Level); } }

			/// <summary>
			/// 서버가 돌려준 카드로 바꾼다(강화한 뒤).
			/// </summary>
			public void Refresh(Card raw)
			{
				Raw = raw;
				Grade = raw.grade;
				Level = raw.level;
			}

			public void ExtractSmallImagePath(List<DownloadPath> paths)
			{
				paths.AddPathSafe(Card.SmallImagePath);
			}
		}

		public class GroupItem
		{
			public GroupItem(GroupControl.Data group)
			{
				Group = group;
			}

			public GroupControl.Data Group { get; private set; }
		}

		public static bool IsOpened { get; private set; }

		/// <summary>
		/// 가진 카드. 키는 카드의 ObjectID.
		/// </summary>
		public static Dictionary<long, CardItem> CardMap { get; private set; }

		/// <summary>
		/// 보여 주는 그룹 가운데 카드를 가진 그룹. UpdateDisplayGroupList 가 만든다.
		/// </summary>
		public static FastArray<GroupItem> DisplayGroupList { get; private set; }

		public static int MaxCardLevel { get { return ConfigControl.GetSafe(5, GameConfig.MAX_CARD_LEVEL); } }

		/// <summary>
		/// 서버에서 카드 목록을 받아 카드 저장소를 채운다. 열기(Open)는 부른 쪽이 한다.
		/// </summary>
		public static void GetCardList(Action<API_RESULT> callback)
		{
			CardInventory.getCardList((handle) => {
				if (null != callback)
					callback(handle.isSucceed ? API_RESULT.Ok : API_RESULT.Except);
			});
		}

		/// <summary>
		/// 카드 저장소의 카드로 인벤토리를 연다.
		/// </summary>
		public static void Open()
		{
			Close();
			IsOpened = true;

			CardMap = new Dictionary<long, CardItem>(Storage<long, Card>.Count);
			foreach (var card in Storage<long, Card>.Values)
				CardMap.Add(card.objectID, new CardItem(card));
		}

		public static void Close()
		{
			if (IsOpened)
			{
				IsOpened = false;
				CardMap = null;
				DisplayGroupList = null;
			}
		}

		/// <summary>
		/// 새로 받은 카드를 카드 저장소와 (열려 있으면) 인벤토리에 더하고 알린다.
		/// </summary>
		public static void AddCards(List<Card> cards)
		{
			if (0 == cards.Count)
				return;

			foreach (var card in cards)
			{
				Storage<long, Card>.Add(card.objectID, card);
				if (IsOpened)
					CardMap[card.objectID] = new CardItem(card);
			}
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.get", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.count", (object[])null);
		}

		/// <summary>
		/// 카드를 장착한다. 서버처럼 그 아티스트의 다른 카드는 내려놓는다. isEnterImmediately 는 화면의 일이다.
		/// </summary>
		public static void Equip(bool isEnterImmediately, CardItem cardItem, Action<API_RESULT> callback)
		{
			CardInventory.equip((handle) => {
				if (handle.isSucceed)
				{
					foreach (var other in CardMap.Values)
					{
						if (other.IsEquip && other.Card.ArtistCode == cardItem.Card.ArtistCode)
							other.Raw.isEquip = false;
					}
					cardItem.Raw.isEquip = true;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.equip", (object[])null);
				}
				if (null != callback)
					callback(ToResult(handle));
			}, cardItem.ObjectID);
		}

		public static void Unequip(CardItem cardItem, Action<API_RESULT> callback)
		{
			CardInventory.unequip((handle) => {
				if (handle.isSucceed)
				{
					cardItem.Raw.isEquip = false;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.unequip", (object[])null);
				}
				if (null != callback)
					callback(ToResult(handle));
			}, cardItem.ObjectID);
		}

		/// <summary>
		/// 카드를 팔고 판매 가격만큼 리듬 포인트를 받는다.
		/// </summary>
		public static void Sell(CardItem cardItem, Action<API_RESULT> callback)
		{
			CardInventory.sell((handle) => {
				if (handle.isSucceed)
				{
					RemoveCard(cardItem.ObjectID);
					UserControl.PaidRhythmPoint += cardItem.SellPrice;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.sell", (object[])null);
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.count", (object[])null);
				}
				if (null != callback)
					callback(ToResult(handle));
			}, cardItem.ObjectID);
		}

		/// <summary>
		/// 재료 카드로 카드를 강화한다. 서버가 시도한(ABORT 가 아닌) 재료는 없어지고, 그 가격(prices, 할인율 priceRate 로 나눈 값)만큼
		/// 리듬 포인트가 줄며, 카드는 서버가 돌려준 레벨과 점수가 된다.
		/// </summary>
		public static void Intensify(CardItem cardItem, List<CardItem> materials, List<int> prices, short priceRate, Action<API_RESULT, CardIntensifyResult[]> callback)
		{
			CardInventory.intensify((handle, intensify) => {
				if (handle.isSucceed)
				{
					for (int i = 0; i < intensify.result.Length; ++i)
					{
						if (CardIntensifyResult.ABORT == intensify.result[i])
							continue;
						RemoveCard(materials[i].ObjectID);
						if (i < prices.Count)
							UserControl.DecreaseRhythmPoint(prices[i] / priceRate);
					}
					Storage<long, Card>.Add(intensify.card.objectID, intensify.card);
					cardItem.Refresh(intensify.card);
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.count", (object[])null);
				}
				if (null != callback)
					callback(ToResult(handle), handle.isSucceed ? intensify.result : null);
			}, cardItem.ObjectID, priceRate, materials.ConvertAll(material => material.ObjectID).ToArray());
		}

		/// <summary>
		/// 지금 걸린 강화 할인율(IntensifyTimeData 의 rate). 없으면 1.
		/// </summary>
		public static short GetIntensifyPriceRate()
		{
			var now = TimeControl.CurrentTime;
			for (int i = 0; i < IntensifyTimeDataControl.DisplayList.Count; ++i)
			{
				if (IntensifyTimeDataControl.DisplayList[i].DisplayTerm.Contains(now))
					return IntensifyTimeDataControl.DisplayList[i].Asset.rate;
			}
			return 1;
		}

		static void RemoveCard(long objectID)
		{
			Storage<long, Card>.Remove(objectID);
			CardMap.Remove(objectID);
		}

		/// <summary>
		/// 서버의 카드 오류 코드를 부른 쪽이 가려 보는 결과로.
		/// </summary>
		static API_RESULT ToResult(Client.NetworkHandler handle)
		{
			if (handle.isSucceed)
				return API_RESULT.Ok;
			switch (handle.code)
			{
			case -7001:	return API_RESULT.NullCardItem;
			case -7003:	return API_RESULT.EquipSlotExcess;
			case -7004:	return API_RESULT.MissMatchPrice;
			case -6004:	return API_RESULT.NotEnoughGold;
			default:	return API_RESULT.Except;
			}
		}

		/// <summary>
		/// 지금 보여 주는 그룹(GroupControl.DisplayList)의 순서대로, 카드를 가진 그룹만 모은다.
		/// </summary>
		public static void UpdateDisplayGroupList()
		{
			var groups = new HashSet<short>();
			if (IsOpened)
			{
				foreach (var cardItem in CardMap.Values)
					groups.Add(cardItem.Card.GroupCode);
			}

			GroupControl.UpdateDisplayList();
			DisplayGroupList = new FastArray<GroupItem>(groups.Count);
			for (int i = 0; i < GroupControl.DisplayList.Count; ++i)
			{
				if (groups.Contains(GroupControl.DisplayList[i].Code))
					DisplayGroupList.Add(new GroupItem(GroupControl.DisplayList[i]));
			}
		}
	}
}
