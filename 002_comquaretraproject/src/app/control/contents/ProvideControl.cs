using System;
using System.Collections.Generic;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// 서버가 준 보상. 받은 보상(RecentProvide)으로 만든 Data 는 열려 있는 계정에 더해진다:
	/// 재화는 UserControl 에, 카드 팩에서 나온 카드는 인벤토리에. 계정이 열릴 때(UserControl.Open) 열린다.
	/// 보여 줄 보상은 태그별로 모으고(AddRewards), 보여 줄 순서와 글(AddParams)대로 보상 팝업을 잇달아 연다(Open).
	/// </summary>
	public static class ProvideControl
	{
		/// <summary>
		/// 보상 팝업 한 장이 보여 주는 것. All 은 모은 재화 보상을 하나씩 모두, 그리고 카드가 있으면 Card 처럼.
		/// </summary>
		public enum TYPE
		{
			All,
			Card,
			Ticket,
			Unlock,
			Gold,
		}

		public class Param
		{
			public Param(TYPE type, string title, string message, string button, string option = null)
			{
				this.type = type;
				this.title = title;
				this.message = message;
				this.button = button;
			}

			public readonly TYPE type;
			public readonly string title;
			public readonly string message;
			public readonly string button;
		}

		/// <summary>
		/// 한 태그로 모은 보상.
		/// </summary>
		public class Provide
		{
			public Provide(string tag)
			{
				Tag = tag;
				Data = new List<ProvideControl.Data>();
			}

			public string Tag { get; private set; }
			public List<ProvideControl.Data> Data { get; private set; }
			public int BurningTimeBonus { get; set; }
			public int ComebackBonus { get; set; }

			public int FreeRhythmPoint { get { return Sum(Data, ItemCategory.FREE_RHYTHM_POINT); } }
		}

		static readonly Dictionary<string, Provide> Provides = new Dictionary<string, Provide>();
		static readonly List<Param> Params = new List<Param>();

		public class Data
		{
			public Data(RecentProvide raw)
			{
				this.raw = raw;
				// 카드 팩이면 나온 카드들, 그 밖의 보상이면 빈 목록.
				Cards = raw.context.ToObject<List<Card>>();
				// 리그 추월 헤드폰은 결과 화면이 "헤드폰 획득" 팝업을 닫을 때 더한다.
				if (IsOpened && !raw.tag.Contains("leagueGiftHeadPhone"))
					AddToAccount(this);
			}

			readonly RecentProvide raw;
			public string Tag { get { return raw.tag; } }
			public ItemCategory Item { get { return raw.item; } }
			public int Quantity { get { return raw.quantity; } }
			public List<Card> Cards { get; private set; }
		}

		public static bool IsOpened { get; private set; }

		public static void Open()
		{
			Close();
			IsOpened = true;
		}

		public static void Close()
		{
			IsOpened = false;
		}

		/// <summary>
		/// 받은 보상 목록. list 가 null 이면 빈 목록.
		/// </summary>
		public static List<Data> CreateList(List<RecentProvide> list)
		{
			return (null != list) ? list.ConvertAll(raw => new Data(raw)) : new List<Data>();
		}

		public static void Clear()
		{
			Provides.Clear();
			Params.Clear();
		}

		/// <summary>
		/// list 가운데 태그가 tag 인 보상을(tag 가 비었으면 모두) tag 로 모은다.
		/// </summary>
		public static void AddRewards(List<Data> list, string tag = "")
		{
			Provide provide = FindProvide(tag);
			if (null == provide)
			{
				provide = new Provide(tag);
				Provides.Add(tag, provide);
			}
			if (null != list)
			{
				provide.Data.AddRange(string.IsNullOrEmpty(tag) ? list : list.FindAll(data => tag == data.Tag));
			}
		}

		public static Provide FindProvide(string tag)
		{
			Provide provide;
			return Provides.TryGetValue(tag ?? string.Empty, out provide) && 0 < provide.Data.Count ? provide : null;
		}

		public static void AddBurningTimeBonusRhythmPoint(List<Data> list, string tag)
		{
			AddRewards(null, tag);
			Provides[tag].BurningTimeBonus += Sum(list, ItemCategory.FREE_RHYTHM_POINT);
		}

		public static void AddComebackBonusRhythmPoint(List<Data> list, string tag)
		{
			AddRewards(null, tag);
			Provides[tag].ComebackBonus += Sum(list, ItemCategory.FREE_RHYTHM_POINT);
		}

		public static void AddParams(Param param)
		{
			Params.Add(param);
		}

		/// <summary>
		/// tag 로 모은 보상을 AddParams 의 순서대로 보상 팝업에 잇달아 보이고, 마지막 팝업이 닫히면 모은 것을 비우고 callback.
		/// 카드는 받을 때 이미 인벤토리에 들어가, Card 는 받은 카드를 카드 획득 팝업으로 보인다 (카드 팩이면 팩을 여는 데서부터).
		/// </summary>
		public static void Open(Action callback, string tag = "")
		{
			Provide provide;
			Provides.TryGetValue(tag ?? string.Empty, out provide);
			var queue = new Queue<Popup.Params>();
			foreach (var param in Params)
			{
				switch (param.type)
				{
				case TYPE.All:
					if (null != provide)
					{
						foreach (var data in provide.Data)
						{
							RewardPopup.TYPE type;
							if (ToRewardType(data.Item, out type))
								queue.Enqueue(ToPopupParams(param, type, data.Quantity));
						}
					}
					// 카드 팩에서 나온 카드는 Card 처럼 카드 획득 팝업으로
					goto case TYPE.Card;
				case TYPE.Card:
					if (null != provide)
					{
						var cards = new CardGetPopup.Params { icon = param.title, title = param.message, btnOkText = param.button, itemParams = new List<CardLargeView.Params>(), itemSpriteIndex = -1 };
						foreach (var data in provide.Data)
						{
							foreach (var card in data.Cards)
							{
								InventoryControl.CardItem item;
								cards.itemParams.Add(ViewControl.GetLargeCardViewData(InventoryControl.CardMap.TryGetValue(card.objectID, out item) ? item : null));
							}
							// 카드 팩에서 나왔으면 그 팩을 연다
							if (ItemCategory.CARD_PACK_NORMAL == data.Item || ItemCategory.CARD_PACK_PREMIUM == data.Item)
							{
								cards.itemType = ItemCategory.CARD_PACK_NORMAL == data.Item ? CardGetPopup.TYPE.Normal : CardGetPopup.TYPE.Premium;
								cards.itemSpriteIndex = 0;
							}
						}
						if (0 < cards.itemParams.Count)
							queue.Enqueue(cards);
					}
					break;
				case TYPE.Unlock:
					{
						// 해금 미션을 깬 곡 (고른 곡) 이 풀렸다
						var unlock = ToPopupParams(param, RewardPopup.TYPE.Unlock, 0);
						unlock.message = string.Format(LocaleControl.GetString(100503001), GameControl.SelectedMusic.MusicName);
						queue.Enqueue(unlock);
					}
					break;
				case TYPE.Ticket:
					if (null != provide && 0 < Sum(provide.Data, ItemCategory.FREE_HEADPHONE))
						queue.Enqueue(ToPopupParams(param, RewardPopup.TYPE.Headphone, Sum(provide.Data, ItemCategory.FREE_HEADPHONE)));
					break;
				case TYPE.Gold:
					if (null != provide)
					{
						var gold = ToPopupParams(param, RewardPopup.TYPE.ClearRewardRhythmPoint, provide.FreeRhythmPoint);
						gold.isBonus = 0 < provide.BurningTimeBonus || 0 < provide.ComebackBonus;
						gold.burningTime = new RewardPopup.Bonus { isValid = 0 < provide.BurningTimeBonus, bonus = provide.BurningTimeBonus };
						gold.comeback = new RewardPopup.Bonus { isValid = 0 < provide.ComebackBonus, bonus = provide.ComebackBonus };
						queue.Enqueue(gold);
					}
					break;
				}
			}
			Clear();
			OpenNext(queue, callback);
		}

		static void OpenNext(Queue<Popup.Params> queue, Action callback)
		{
			if (0 == queue.Count)
			{
				if (null != callback)
					callback();
				return;
			}
			var next = queue.Dequeue();
			Popup.Open(next is CardGetPopup.Params ? "Custom/Popup_Card_Get" : "Custom/Popup_Reward", next, (pop, btn) => OpenNext(queue, callback));
		}

		static RewardPopup.Params ToPopupParams(Param param, RewardPopup.TYPE type, int value)
		{
			var result = new RewardPopup.Params();
			result.title = param.title;
			result.message = param.message;
			result.btnOkText = param.button;
			result.type = type;
			result.value = value;
			return result;
		}

		static bool ToRewardType(ItemCategory item, out RewardPopup.TYPE type)
		{
			switch (item)
			{
			case ItemCategory.DIAMOND:
			case ItemCategory.FREE_DIAMOND:			type = RewardPopup.TYPE.Diamond; return true;
			case ItemCategory.RHYTHM_POINT:
			case ItemCategory.FREE_RHYTHM_POINT:	type = RewardPopup.TYPE.RhythmPoint; return true;
			case ItemCategory.HEADPHONE:
			case ItemCategory.FREE_HEADPHONE:		type = RewardPopup.TYPE.Headphone; return true;
			default:								type = RewardPopup.TYPE.Diamond; return false;
			}
		}

		static int Sum(List<Data> list, ItemCategory item)
		{
			int sum = 0;
			if (null != list)
			{
				foreach (var data in list)
				{
					if (item == data.Item)
						sum += data.Quantity;
				}
			}
			return sum;
		}

		static void AddToAccount(Data data)
		{
			switch (data.Item)
			{
			case ItemCategory.DIAMOND:					UserControl.PaidDiamond += data.Quantity; break;
			case ItemCategory.FREE_DIAMOND:				UserControl.FreeDiamond += data.Quantity; break;
			case ItemCategory.RHYTHM_POINT:				UserControl.PaidRhythmPoint += data.Quantity; break;
			case ItemCategory.FREE_RHYTHM_POINT:		UserControl.FreeRhythmPoint += data.Quantity; break;
			case ItemCategory.HEADPHONE:				UserControl.PaidHeadphone += data.Quantity; break;
			case ItemCategory.FREE_HEADPHONE:			UserControl.FreeHeadphone += data.Quantity; break;
			case ItemCategory.NICKNAME_CHANGER:			UserControl.NicknameChanger += data.Quantity; break;
			case ItemCategory.CARD_INVENTORY_EXPAND:
				UserControl.CardInvenExpandCount += data.Quantity;
				UserControl.CardInvenMaxCount += data.Quantity;
				break;
			default:									InventoryControl.AddCards(data.Cards); break;
			}
		}
	}
}
