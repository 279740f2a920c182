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
using UnityEngine;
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
				Score = raw.score;
				Energy = raw.energy;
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

			/// <summary>
			/// 강화 연출(IntensifyAssist)이 한 단계씩 올려 보이느라 바꿔 쓴다.
			/// </summary>
			public short Level { get; set; }
			public short Score { get; set; }
			public short Energy { get; set; }

			/// <summary>
			/// 강화 화면에서 재료로 고른 카드.
			/// </summary>
			public bool IsMaterial { get; set; }

			/// <summary>
			/// 받은 뒤 인벤토리에서 아직 보지 않은 카드(HideNewMark 까지).
			/// </summary>
			public bool IsNew { get { return newCards.Contains(ObjectID); } }

			public bool IsMaxLevel { get { return (IsRCard ? MaxRCardLevel : MaxCardLevel) <= Level; } }

			/// <summary>
			/// 다 강화한 카드는 반사광을 입힌다.
			/// </summary>
			public bool IsReflection { get { return IsMaxLevel; } }

			/// <summary>
			/// 등급 보너스 표(CardGradeBonusData)의 이 등급의 능력치.
			/// </summary>
			public int CardGradeBonusValue { get { return GradeBonusAbility(Grade); } }

			/// <summary>
			/// 장착한 카드가 그룹의 테마 세트에 들어 있으면 그 테마 레벨, 아니면 0.
			/// </summary>
			public int ThemeLevel
			{
				get
				{
					var group = IsEquip ? FindToGroupItem(Card.GroupCode) : null;
					return (null != group && group.ThemeCode == Card.ThemeCode) ? group.ThemeLevel : 0;
				}
			}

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
				Score = raw.score;
				Energy = raw.energy;
			}

			public void ExtractLargeImagePath(List<DownloadPath> paths)
			{
				paths.AddPathSafe(Card.LargeImagePath);
			}

			public void ExtractSmallImagePath(List<DownloadPath> paths)
			{
				paths.AddPathSafe(Card.SmallImagePath);
			}
		}

		/// <summary>
		/// 카드를 가진 그룹. 멤버(GroupControl.Data.ArtistList)마다 장착한 카드를 가진다.
		/// </summary>
		public class GroupItem
		{
			public GroupItem(GroupControl.Data group, int displayIndex)
			{
				Group = group;
				DisplayIndex = displayIndex;
			}

			public GroupControl.Data Group { get; private set; }

			/// <summary>
			/// DisplayGroupList 에서의 자리.
			/// </summary>
			public int DisplayIndex { get; private set; }

			/// <summary>
			/// 멤버 순서대로 장착한 카드. 장착하지 않은 멤버는 null.
			/// </summary>
			public CardItem[] CardItemList
			{
				get
				{
					var list = new CardItem[Group.ArtistList.Count];
					for (int i = 0; i < list.Length; ++i)
						list[i] = (null != Group.ArtistList[i]) ? GetEquippedCard(Group.ArtistList[i].Code) : null;
					return list;
				}
			}

			/// <summary>
			/// 모든 멤버가 카드를 장착했으면 그 가운데 가장 낮은 등급, 아니면 -1 (등급 보너스 없음).
			/// </summary>
			public int GradeCode
			{
				get
				{
					var grade = CardGrade.NON;
					foreach (var card in CardItemList)
					{
						if (null == card)
							return (int)CardGrade.EMPTY;
						if (card.Grade < grade)
							grade = card.Grade;
					}
					return (CardGrade.NON == grade) ? (int)CardGrade.EMPTY : (int)grade;
				}
			}

			public int GradeBonusValue { get { return (0 <= GradeCode) ? GradeBonusAbility((CardGrade)GradeCode) : 0; } }

			/// <summary>
			/// 장착한 카드 가운데 가장 많이 겹친 테마. 두 장 이상 겹친 테마가 없으면 -1.
			/// </summary>
			public short ThemeCode
			{
				get
				{
					short theme;
					return (0 < CountTheme(out theme)) ? theme : (short)-1;
				}
			}

			/// <summary>
			/// 같은 테마로 장착한 카드가 두 장이면 1, 세 장이면 2, 네 장 이상이면 3.
			/// </summary>
			public int ThemeLevel
			{
				get
				{
					short theme;
					return CountTheme(out theme);
				}
			}

			int CountTheme(out short theme)
			{
				var counts = new Dictionary<short, int>();
				theme = -1;
				int best = 0;
				foreach (var card in CardItemList)
				{
					if (null == card)
						continue;
					int count;
					counts.TryGetValue(card.Card.ThemeCode, out count);
					counts[card.Card.ThemeCode] = ++count;
					if (best < count)
					{
						best = count;
						theme = card.Card.ThemeCode;
					}
				}
				return Math.Min(3, Math.Max(0, best - 1));
			}

			public void ExtractPath(List<DownloadPath> paths)
			{
				paths.AddPathSafe(Group.EmblemImagePath);
				foreach (var card in CardItemList)
				{
					if (null != card)
						card.ExtractSmallImagePath(paths);
				}
			}
		}

		static HashSet<long> newCards = new HashSet<long>();

		static int GradeBonusAbility(CardGrade grade)
		{
			var bonus = Storage<short, CardGradeBonusData>.Find((short)grade);
			return (null != bonus) ? bonus.abilityValue : 0;
		}

		static short selectedGroupCode = -1;

		/// <summary>
		/// 인벤토리 화면에서 고른 그룹. DisplayGroupList 에 없으면 첫 그룹.
		/// </summary>
		public static short SelectedGroupCode
		{
			get { return selectedGroupCode; }
			set { selectedGroupCode = value; }
		}

		public static int SelectedGroupIndex
		{
			get
			{
				var group = FindToGroupItem(selectedGroupCode);
				return (null != group) ? group.DisplayIndex : 0;
			}
			set
			{
				if (null != DisplayGroupList && 0 <= value && value < DisplayGroupList.Count)
					selectedGroupCode = DisplayGroupList[value].Group.Code;
			}
		}

		public static GroupItem FindToGroupItem(short groupCode)
		{
			if (null == DisplayGroupList)
				UpdateDisplayGroupList();
			for (int i = 0; i < DisplayGroupList.Count; ++i)
			{
				if (DisplayGroupList[i].Group.Code == groupCode)
					return DisplayGroupList[i];
			}
			return null;
		}

		/// <summary>
		/// 그 아티스트에 장착한 카드. 없으면 null.
		/// </summary>
		public static CardItem GetEquippedCard(short artistCode)
		{
			if (IsOpened)
			{
				foreach (var card in CardMap.Values)
				{
					if (card.IsEquip && card.Card.ArtistCode == artistCode)
						return card;
				}
			}
			return null;
		}

		public static void HideNewMark()
		{
			newCards.Clear();
		}

		public static int CompareWithNewest(CardItem a, CardItem b)
		{
			return b.ObjectID.CompareTo(a.ObjectID);
		}

		public static int CompareWithHighGrade(CardItem a, CardItem b)
		{
			int result = b.Grade.CompareTo(a.Grade);
			if (0 == result)
				result = b.Level.CompareTo(a.Level);
			return (0 != result) ? result : CompareWithNewest(a, b);
		}

		public static int CompareWithLowGrade(CardItem a, CardItem b)
		{
			int result = a.Grade.CompareTo(b.Grade);
			if (0 == result)
				result = a.Level.CompareTo(b.Level);
			return (0 != result) ? result : CompareWithNewest(a, b);
		}

		public static int MaxMaterial { get { return ConfigControl.GetSafe(5, GameConfig.MAX_MATERIAL_CARD); } }
		public static int MaxRCardLevel { get { return ConfigControl.GetSafe(10, GameConfig.MAX_R_CARD_LEVEL); } }
		public static int MaxCardScore { get { return ConfigControl.GetSafe(1000, GameConfig.MAX_CARD_SCORE_VALUE); } }
		public static int MaxCardEnergy { get { return ConfigControl.GetSafe(1000, GameConfig.MAX_CARD_ENERGY_VALUE); } }

		/// <summary>
		/// 강화 성공 확률의 구간 경계(%). 화면이 확률을 말로 나눈다.
		/// </summary>
		public static double Intensify_Percent_1 { get { return ConfigControl.GetSafe(25.0, GameConfig.INTENSIFY_PERCENT_1); } }
		public static double Intensify_Percent_2 { get { return ConfigControl.GetSafe(50.0, GameConfig.INTENSIFY_PERCENT_2); } }
		public static double Intensify_Percent_3 { get { return ConfigControl.GetSafe(75.0, GameConfig.INTENSIFY_PERCENT_3); } }
		public static double Intensify_Percent_4 { get { return ConfigControl.GetSafe(100.0, GameConfig.INTENSIFY_PERCENT_4); } }

		/// <summary>
		/// 테마 레벨(0..3)마다의 테마 보너스.
		/// </summary>
		public static int[] ThemeAbilityValues
		{
			get
			{
				return new int[] {
					0,
					ConfigControl.GetSafe(0, GameConfig.THEME_ABILITY_VALUE_FIRST),
					ConfigControl.GetSafe(0, GameConfig.THEME_ABILITY_VALUE_SECOND),
					ConfigControl.GetSafe(0, GameConfig.THEME_ABILITY_VALUE_THIRD),
				};
			}
		}

		/// <summary>
		/// R 카드 점수는 MIN_R_CARD_SCORE_VALUE 부터 MAX_R_CARD_TIER_RANGE 마다 한 티어.
		/// </summary>
		public static float MaxRCardTierRange { get { return ConfigControl.GetSafe(100.0f, GameConfig.MAX_R_CARD_TIER_RANGE); } }
		static int MinRCardScore { get { return ConfigControl.GetSafe(MaxCardScore, GameConfig.MIN_R_CARD_SCORE_VALUE); } }

		/// <summary>
		/// R 카드 점수의 R 구간 안의 값 (최소 점수에서 얼마나 올랐나).
		/// </summary>
		public static int ScoreRCard(float score)
		{
			return Math.Max(0, (int)score - MinRCardScore);
		}

		/// <summary>
		/// 그 값의 지금 티어 안의 몫. 예) 범위 100 에 230 이면 30.
		/// </summary>
		public static float ModRCardTierValue(int value)
		{
			return value % MaxRCardTierRange;
		}

		static readonly Color[] tierColors = {
			new Color(1f, 1f, 1f, 1f),
			new Color(0.4f, 0.9f, 0.4f, 1f),
			new Color(0.3f, 0.6f, 1f, 1f),
			new Color(0.7f, 0.4f, 1f, 1f),
			new Color(1f, 0.6f, 0.2f, 1f),
		};

		/// <summary>
		/// R 카드 점수의 티어 색. 마지막 색 위로는 마지막 색.
		/// </summary>
		public static Color ScoreRCardTier(float score)
		{
			int tier = (int)(ScoreRCard(score) / MaxRCardTierRange);
			return tierColors[Math.Min(tier, tierColors.Length - 1)];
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
				newCards.Add(card.objectID);
			}
			if (null != DisplayGroupList)
				UpdateDisplayGroupList();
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
		/// 리듬 포인트가 줄며, 카드는 서버가 돌려준 레벨과 점수가 된다. 최고 레벨 카드는 같은 카드 하나로 업그레이드하고, 오른 등급은
		/// 카드북에 등록한다.
		/// </summary>
		public static void Intensify(CardItem cardItem, List<CardItem> materials, List<int> prices, short priceRate, Action<API_RESULT, CardIntensifyResult[]> callback)
		{
			Action<Client.NetworkHandler, CardIntensify> done = (handle, intensify) => {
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
					CardBookControl.RegistWithCardItemMap(new Dictionary<long, CardItem> { { cardItem.ObjectID, cardItem } }, null, true);
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.count", (object[])null);
				}
				if (null != callback)
					callback(ToResult(handle), handle.isSucceed ? intensify.result : null);
			};
			if (cardItem.IsMaxLevel)
				CardInventory.upgrade(done, cardItem.ObjectID, priceRate, materials[0].ObjectID);
			else
				CardInventory.intensify(done, cardItem.ObjectID, priceRate, materials.ConvertAll(material => material.ObjectID).ToArray());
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
			if (null != DisplayGroupList)
				UpdateDisplayGroupList();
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
					DisplayGroupList.Add(new GroupItem(GroupControl.DisplayList[i], DisplayGroupList.Count));
			}
		}
	}
}
