using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using com.quaretra.project.app.control.based;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// 카드북. 카드 종류마다 얻은 가장 높은 등급을 그룹별로 가진다. 내 카드북(MyInfo)에 없는 카드나 더 높은 등급의
	/// 카드를 얻으면 서버에 등록한다. isNewMark (카드북 화면의 새 표시)는 화면과 함께 들어온다.
	/// </summary>
	public static class CardBookControl
	{
		public class GroupItem
		{
			public GroupItem(GroupControl.Data data)
			{
				Data = data;
				Cards = new Dictionary<short, CardGrade>();
			}

			public GroupControl.Data Data { get; private set; }

			/// <summary>
			/// 등록된 카드 종류와 그 가장 높은 등급.
			/// </summary>
			public Dictionary<short, CardGrade> Cards { get; private set; }
		}

		public class Info
		{
			public Info(List<CardBookInfo> list)
			{
				GroupList = new List<GroupItem>();
				foreach (var group in GroupControl.Map.Values)
					GroupList.Add(new GroupItem(group));
				foreach (var entry in list)
					Regist(entry.cardID, entry.grade);
			}

			public List<GroupItem> GroupList { get; private set; }

			/// <summary>
			/// 등록된 카드 종류의 수.
			/// </summary>
			public int Count
			{
				get
				{
					int count = 0;
					foreach (var group in GroupList)
						count += group.Cards.Count;
					return count;
				}
			}

			/// <summary>
			/// 처음 얻은 카드이거나 등록된 것보다 높은 등급이면 true. 카드 데이터에 없는 카드는 false.
			/// </summary>
			public bool IsNew(short cardID, CardGrade grade)
			{
				var group = FindGroup(cardID);
				CardGrade registered;
				return null != group && !(group.Cards.TryGetValue(cardID, out registered) && grade <= registered);
			}

			public void Regist(short cardID, CardGrade grade)
			{
				if (IsNew(cardID, grade))
					FindGroup(cardID).Cards[cardID] = grade;
			}

			GroupItem FindGroup(short cardID)
			{
				var card = CardControl.Find(cardID);
				return (null != card) ? GroupList.Find(item => item.Data.Code == card.GroupCode) : null;
			}
		}

		public static Info MyInfo { get; private set; }

		/// <summary>
		/// 카드북 목록을 받는다. 내 것(isMine)이면 MyInfo 가 된다.
		/// </summary>
		public static void GetList(bool isMine, long userObjectID, Action<API_RESULT, Info> callback)
		{
			CardBook.getList((handle, list) => {
				if (handle.isSucceed)
				{
					var info = new Info(list);
					if (isMine)
						MyInfo = info;
					if (null != callback)
						callback(API_RESULT.Ok, info);
				}
				else if (null != callback)
				{
					callback(API_RESULT.Except, null);
				}
			}, userObjectID);
		}

		/// <summary>
		/// 인벤토리의 카드 가운데 카드북에 없는 것을 등록한다. 등록할 것이 없으면 Invalid.
		/// </summary>
		public static void RegistWithCardItemMap(Dictionary<long, InventoryControl.CardItem> cardItemMap, Action<API_RESULT> callback, bool isNewMark)
		{
			var cards = new List<Card>();
			foreach (var item in cardItemMap.Values)
				cards.Add(item.Raw);
			Regist(cards, callback);
		}

		/// <summary>
		/// 받은 보상(tag 가 비어 있으면 전부, 아니면 그 tag 의 것)에서 나온 카드를 등록한다. 등록할 것이 없으면 Invalid.
		/// </summary>
		public static void RegistWithProvideList(List<ProvideControl.Data> provideList, Action<API_RESULT> callback, string tag = "", bool isNewMark = true)
		{
			var cards = new List<Card>();
			foreach (var data in provideList)
			{
				if (string.IsNullOrEmpty(tag) || tag == data.Tag)
					cards.AddRange(data.Cards);
			}
			Regist(cards, callback);
		}

		static void Regist(List<Card> cards, Action<API_RESULT> callback)
		{
			var info = MyInfo ?? (MyInfo = new Info(new List<CardBookInfo>()));
			var registered = cards.FindAll(card => info.IsNew(card.cardID, card.grade));
			var objectIDs = registered.ConvertAll(card => card.objectID);

			if (0 == objectIDs.Count)
			{
				if (null != callback)
					callback(API_RESULT.Invalid);
				return;
			}

			CardBook.regist((handle) => {
				if (handle.isSucceed)
				{
					foreach (var card in registered)
						info.Regist(card.cardID, card.grade);
				}
				if (null != callback)
					callback(handle.isSucceed ? API_RESULT.Ok : API_RESULT.Except);
			}, JsonConvert.SerializeObject(objectIDs));
		}
	}
}
