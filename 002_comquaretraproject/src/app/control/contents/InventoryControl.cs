using System;
using System.Collections.Generic;
using Ext.Collection.AntiGC;
using Ext.Event;
using com.quaretra.project.app.control.based;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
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
				CardItemList = new List<CardItem>();
			}

			public GroupControl.Data Group { get; private set; }

			/// <summary>
			/// 이 그룹의 가진 카드.
			/// </summary>
			public List<CardItem> CardItemList { get; private set; }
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
		/// 지금 보여 주는 그룹(GroupControl.DisplayList)의 순서대로, 카드를 가진 그룹만 모은다.
		/// </summary>
		public static void UpdateDisplayGroupList()
		{
			var groups = new Dictionary<short, GroupItem>();
			if (IsOpened)
			{
				foreach (var cardItem in CardMap.Values)
				{
					GroupItem groupItem;
					if (!groups.TryGetValue(cardItem.Card.GroupCode, out groupItem))
						groups.Add(cardItem.Card.GroupCode, groupItem = new GroupItem(cardItem.Card.Group));
					groupItem.CardItemList.Add(cardItem);
				}
			}

			GroupControl.UpdateDisplayList();
			DisplayGroupList = new FastArray<GroupItem>(groups.Count);
			for (int i = 0; i < GroupControl.DisplayList.Count; ++i)
			{
				GroupItem groupItem;
				if (groups.TryGetValue(GroupControl.DisplayList[i].Code, out groupItem))
					DisplayGroupList.Add(groupItem);
			}
		}
	}
}
