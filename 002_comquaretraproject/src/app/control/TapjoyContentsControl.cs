using System.Collections.Generic;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 게임의 재화와 카드를 Tapjoy 이벤트로 보고한다.
	/// </summary>
	public static class TapjoyContentsControl
	{
		public static void SendDiamond(string name, int quantity)
		{
			TapjoyControl.TrackEvent("01_economy", name, null, null, "quantity", quantity);
		}

		public static void SendRhythmPoint(string name, int quantity)
		{
			TapjoyControl.TrackEvent("01_economy", name, null, null, "quantity", quantity);
		}

		public static void SendHeadphone(string name, int quantity)
		{
			TapjoyControl.TrackEvent("01_economy", name, null, null, "quantity", quantity);
		}

		/// <summary>
		/// 카드 인벤토리의 남은 칸 수.
		/// </summary>
		public static void SendExpasionInventory(int remaining)
		{
			TapjoyControl.TrackEvent("05_card", "expansionInventory", null, null, "quantity", remaining);
		}

		public static void SendHaveCard(string name, int count)
		{
			TapjoyControl.TrackEvent("05_card", name, null, null, "quantity", count);
		}

		/// <summary>
		/// 가진 카드 수를 등급(레어리티)별로.
		/// </summary>
		public static void SendHaveCard_R()
		{
			var counts = new Dictionary<string, int>();
			foreach (var item in InventoryControl.CardMap.Values)
				Count(counts, item.Grade.ToString());
			Send("haveCard_R", counts);
		}

		/// <summary>
		/// 가진 카드 수를 테마(음상·BPM)별로.
		/// </summary>
		public static void SendHaveCard_S()
		{
			var counts = new Dictionary<string, int>();
			foreach (var item in InventoryControl.CardMap.Values)
				Count(counts, item.Card.Theme.AnalyticsData);
			Send("haveCard_S", counts);
		}

		/// <summary>
		/// 카드북에 등록된 카드 종류 수를 그룹별로.
		/// </summary>
		public static void SendCardBook(CardBookControl.Info info)
		{
			foreach (var group in info.GroupList)
				TapjoyControl.TrackEvent("06_cardbook", "haveCardBook", group.Data.AnalyticsData, null, "quantity", group.Cards.Count);
		}

		/// <summary>
		/// 받은 보상을 항목마다. kind 는 보상의 종류(예: normal), source 는 받은 곳(예: message).
		/// </summary>
		public static void SendProvideList(List<ProvideControl.Data> provideList, string kind, string source)
		{
			foreach (var data in provideList)
				TapjoyControl.TrackEvent("01_economy", "get" + data.Item, kind, null, source, data.Quantity);
		}

		static void Count(Dictionary<string, int> counts, string key)
		{
			int count;
			counts.TryGetValue(key, out count);
			counts[key] = count + 1;
		}

		static void Send(string name, Dictionary<string, int> counts)
		{
			foreach (var pair in counts)
				TapjoyControl.TrackEvent("05_card", name, pair.Key, null, "quantity", pair.Value);
		}
	}
}
