using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ext.Event;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using DownloadPath = Ext.Unity3D.Cdn.WWWFile.DownloadPath;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// 카드북. 카드 종류마다 얻은 가장 높은 등급을 그룹별로 가진다. 내 카드북(MyInfo)에 없는 카드나 더 높은 등급의
	/// 카드를 얻으면 서버에 등록한다. isNewMark (카드북 화면의 새 표시)는 화면과 함께 들어온다.
	/// </summary>
	public static class CardBookControl
	{
		/// <summary>
		/// 카드북의 카드 한 종류. 등록되지 않았으면(IsVaild 가 false) 스텐실로 보인다.
		/// </summary>
		public class CardItem
		{
			public CardItem(GroupItem group, CardControl.Data data)
			{
				this.group = group;
				Data = data;
			}

			GroupItem group;

			public CardControl.Data Data { get; private set; }
			public bool IsVaild { get { return group.Cards.ContainsKey(Data.Code); } }
			public CardGrade Grade { get { return IsVaild ? group.Cards[Data.Code] : CardGrade.NON; } }
			public bool IsRCard { get { return CardGrade.R == Grade; } }

			/// <summary>
			/// 내 카드북에서, 등록한 뒤 아직 보지 않은 카드면 true.
			/// </summary>
			public bool GetNewMark(bool isMe)
			{
				return isMe && group.NewCards.Contains(Data.Code);
			}
		}

		/// <summary>
		/// 그룹의 테마 하나와 그 테마의 카드.
		/// </summary>
		public class ThemeItem
		{
			public ThemeItem(ThemeControl.Data data)
			{
				Data = data;
				CardList = new List<CardItem>();
			}

			public ThemeControl.Data Data { get; private set; }
			public List<CardItem> CardList { get; private set; }

			/// <summary>
			/// 새로 등록한 카드(새 표시)가 있는 테마.
			/// </summary>
			public bool IsUpdated { get { return CardList.Exists(card => card.GetNewMark(true)); } }
		}

		/// <summary>
		/// 그룹 하나의 카드북. 등록된 카드의 등급마다 카드북 점수(CardGradeBonusData.cardBookValue)를 더한 것이 Point,
		/// 그룹의 모든 카드가 어느 등급이면 받을 점수에 닿으면 그 등급이 그룹의 등급이 된다.
		/// </summary>
		public class GroupItem
		{
			public GroupItem(GroupControl.Data data)
			{
				Data = data;
				Cards = new Dictionary<short, CardGrade>();
				NewCards = new HashSet<short>();
				ThemeList = new List<ThemeItem>();
				foreach (var card in CardControl.FindToCardList(data.Code))
				{
					var theme = ThemeList.Find(item => item.Data.Code == card.ThemeCode);
					if (null == theme)
						ThemeList.Add(theme = new ThemeItem(card.Theme));
					theme.CardList.Add(new CardItem(this, card));
				}
				ThemeList.Sort((a, b) => a.Data.Index.CompareTo(b.Data.Index));
			}

			public GroupControl.Data Data { get; private set; }

			/// <summary>
			/// 등록된 카드 종류와 그 가장 높은 등급.
			/// </summary>
			public Dictionary<short, CardGrade> Cards { get; private set; }

			/// <summary>
			/// 등록한 뒤 아직 보지 않은 카드 종류.
			/// </summary>
			public HashSet<short> NewCards { get; private set; }

			public List<ThemeItem> ThemeList { get; private set; }

			/// <summary>
			/// 등급이 오른 것을 아직 알리지 않았으면 true (ViewControl.OpenCardBookGradeupPopup).
			/// </summary>
			public bool IsGradeup { get; set; }

			public bool IsNew { get { return 0 < NewCards.Count; } }
			public bool IsUpdatedTheme { get { return ThemeList.Exists(theme => theme.IsUpdated); } }

			public int Count { get { return Cards.Count; } }
			public int MaxCount { get { return ThemeList.Sum(theme => theme.CardList.Count); } }

			public int Point
			{
				get
				{
					int point = 0;
					foreach (var grade in Cards.Values)
						point += CardBookValue(grade);
					return point;
				}
			}

			CardGrade Grade
			{
				get
				{
					var grade = CardGrade.NON;
					for (var next = CardGrade.C; next <= CardGrade.R; ++next)
					{
						if (0 < MaxCount && MaxCount * CardBookValue(next) <= Point)
							grade = next;
					}
					return grade;
				}
			}

			public CardGrade GradeNext { get { return (CardGrade.NON == Grade) ? CardGrade.C : (CardGrade)Math.Min((int)Grade + 1, (int)CardGrade.R); } }
			public int NextPoint { get { return MaxCount * CardBookValue(GradeNext); } }

			/// <summary>
			/// 지금 등급에서 다음 등급까지 모은 점수의 비율.
			/// </summary>
			public float Gauge
			{
				get
				{
					int from = (CardGrade.NON == Grade) ? 0 : MaxCount * CardBookValue(Grade);
					return (NextPoint <= from) ? 1.0f : Math.Min(1.0f, (float)(Point - from) / (NextPoint - from));
				}
			}

			/// <summary>
			/// 모은 카드 종류의 수. 모든 카드가 R 이면 끝.
			/// </summary>
			public int Level { get { return Count; } }
			public bool IsMaxLevel { get { return 0 < MaxCount && MaxCount * CardBookValue(CardGrade.R) <= Point; } }

			public CardGrade GetGrade(bool isMe = true)
			{
				return Grade;
			}

			public void HideNew()
			{
				NewCards.Clear();
			}

			public void ExtractTexturePath(List<DownloadPath> paths)
			{
				paths.AddPathSafe(Data.EmblemImagePath);
				foreach (var theme in ThemeList)
				{
					paths.AddPathSafe(theme.Data.LargeNameImagePath);
					foreach (var card in theme.CardList)
						paths.AddPathSafe(card.Data.SmallImagePath);
				}
			}
		}

		static int CardBookValue(CardGrade grade)
		{
			var bonus = Storage<short, CardGradeBonusData>.Find((short)grade);
			return (null != bonus) ? bonus.cardBookValue : (int)grade + 1;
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
				foreach (var group in GroupList)
					group.IsGradeup = false;
			}

			public List<GroupItem> GroupList { get; private set; }

			/// <summary>
			/// 다른 플레이어의 카드북이면 그 플레이어, 내 것이면 null.
			/// </summary>
			public Person Person { get; set; }

			public int MaxCount { get { return GroupList.Sum(group => group.MaxCount); } }

			/// <summary>
			/// 카드북 점수가 가장 높은 그룹. 등록된 카드가 없으면 null.
			/// </summary>
			public GroupItem BestCardBook
			{
				get
				{
					GroupItem best = null;
					foreach (var group in GroupList)
					{
						if (0 < group.Count && (null == best || best.Point < group.Point))
							best = group;
					}
					return best;
				}
			}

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

			public void Regist(short cardID, CardGrade grade, bool isNewMark = false)
			{
				if (IsNew(cardID, grade))
				{
					var group = FindGroup(cardID);
					var prev = group.GetGrade();
					group.Cards[cardID] = grade;
					if (isNewMark)
						group.NewCards.Add(cardID);
					if (prev != group.GetGrade())
						group.IsGradeup = true;
				}
			}

			GroupItem FindGroup(short cardID)
			{
				var card = CardControl.Find(cardID);
				return (null != card) ? GroupList.Find(item => item.Data.Code == card.GroupCode) : null;
			}
		}

		public static Info MyInfo { get; private set; }

		/// <summary>
		/// 카드북 화면이 보여 주는 카드북 (내 것이나 다른 플레이어의 것).
		/// </summary>
		public static Info SharedInfo { get; set; }
		public static Info OthersInfo { get; set; }

		/// <summary>
		/// 내 카드북에 아직 보지 않은 카드가 있으면 true. CheckNewMark 가 정한다.
		/// </summary>
		public static bool IsNewMark { get; private set; }

		public static void CheckNewMark()
		{
			IsNewMark = null != MyInfo && MyInfo.GroupList.Exists(group => group.IsNew);
		}

		/// <summary>
		/// 계정을 지웠을 때처럼, 내 카드북을 비운다.
		/// </summary>
		public static void Clear()
		{
			MyInfo = new Info(new List<CardBookInfo>());
			SharedInfo = MyInfo;
			CheckNewMark();
		}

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
			Regist(cards, callback, isNewMark);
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
			Regist(cards, callback, isNewMark);
		}

		/// <summary>
		/// 보상 하나(ProvideControl.Provide 의 Data)에서 나온 카드를 모두 등록한다.
		/// </summary>
		public static void RegistWithProvide(List<ProvideControl.Data> provideList, Action<API_RESULT> callback, string tag = "", bool isNewMark = true)
		{
			RegistWithProvideList(provideList, callback, tag, isNewMark);
		}

		static void Regist(List<Card> cards, Action<API_RESULT> callback, bool isNewMark)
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
						info.Regist(card.cardID, card.grade, isNewMark);
					CheckNewMark();
					BroadcastTunnel<string, bool>.Notify("com.quaretra.cardbook.card.new", true);
				}
				if (null != callback)
					callback(handle.isSucceed ? API_RESULT.Ok : API_RESULT.Except);
			}, JsonConvert.SerializeObject(objectIDs));
		}
	}
}
