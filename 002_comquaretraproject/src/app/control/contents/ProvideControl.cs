using System.Collections.Generic;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// 서버가 준 보상. 받은 보상(RecentProvide)으로 만든 Data 는 열려 있는 계정에 더해진다:
	/// 재화는 UserControl 에, 카드 팩에서 나온 카드는 인벤토리에. 계정이 열릴 때(UserControl.Open) 열린다.
	/// </summary>
	public static class ProvideControl
	{
		public class Data
		{
			public Data(RecentProvide raw)
			{
				this.raw = raw;
				// 카드 팩이면 나온 카드들, 그 밖의 보상이면 빈 목록.
				Cards = raw.context.ToObject<List<Card>>();
				if (IsOpened)
					Provide(this);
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

		static void Provide(Data data)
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
