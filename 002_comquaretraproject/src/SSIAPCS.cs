/// <summary>
/// SSP 가 부르는 인앱 결제 창구. 모든 멤버는 UnityIAP.Instance 로 넘긴다.
/// </summary>
public static class SSIAPCS
{
	// UnityIAP 의 상품 정보 읽기 상태.
	const int STATE_READ_PRODUCT_WAIT = 101;
	/// <summary>
	/// These must equal UnityIAP's own state numbers, because CancelReadProductInfos compares
	/// IAP.State with them and writes them back directly.
	/// </summary>
	const int STATE_READ_PRODUCT_EXCEPT = 103;
	const int SUBSTATE_READ_PRODUCT_DONE = 199;

	/// <summary>
	/// Looked up on every access, so each member reaches whatever UnityIAP.Instance is at that
	/// moment; nothing is cached here.
	/// </summary>
	static UnityIAP IAP { get { return UnityIAP.Instance; } }

	public static bool IsOpened { get { return IAP.IsOpened; } }
	public static bool IsAvailable { get { return IAP.IsAvailable; } }
	public static bool IsDone { get { return IAP.IsDone; } }

	/// <summary>
	/// 이번에 열린 뒤 스토어가 상품 정보를 넘겨주었는가 (OnInitialized 에서 켜지고 close 에서 꺼진다).
	/// </summary>
	public static bool IsReadedProductInfos { get { return IAP.IsIAPReady; } }

	/// <summary>
	/// State, SubState and LastError are read live on each access; ClearState and ClearLastError
	/// reset them through UnityIAP.
	/// </summary>
	public static int State { get { return IAP.State; } }
	public static int SubState { get { return IAP.SubState; } }
	public static int LastError { get { return IAP.LastError; } }

	public static string StoreAuthToken {
		get { return IAP.StoreAuthToken; }
		set { IAP.StoreAuthToken = value; }
	}

	public static void Open() { IAP.open(); }
	public static void Close() { IAP.close(); }

	/// <summary>
	/// Returns whatever UnityIAP.Initialize returns; whether the store answered is read afterwards
	/// through IsReadedProductInfos and State.
	/// </summary>
	public static bool ReadProductInfos(string[] productIds) { return IAP.Initialize(productIds); }

	/// <summary>
	/// UnityIAP 에는 취소가 없다. 아직 스토어를 기다리는 읽기는 실패한 읽기로 끝내고,
	/// FinishReadProductInfos 가 그 상태를 지운다.
	/// </summary>
	public static void CancelReadProductInfos() {
		// Only a read still waiting is changed; a read that already finished or failed keeps its
		// state, so a late call does nothing.
		if (IAP.State == STATE_READ_PRODUCT_WAIT) {
			IAP.State = STATE_READ_PRODUCT_EXCEPT;
			// Marks the sub-state done as well, so the failed read looks finished rather than
			// still in progress.
			IAP.SubState = SUBSTATE_READ_PRODUCT_DONE;
		}
	}

	public static void FinishReadProductInfos() { IAP.finishReadProductInfos(); }
	public static void ClearState() { IAP.clearState(); }
	public static void ClearLastError() { IAP.clearLastError(); }

	public static void StartIncompletePurchaseFlow() { IAP.startIncompletePurchaseFlow(); }
	public static void StartPurchaseFlow(string sku) { IAP.Purchase(sku); }
	public static string SkuFromIncompletePurchase { get { return IAP.getSkuFromIncompletePurchase(); } }
	public static bool FinishPurchase() { return IAP.finishPurchase(); }
	public static void ForceClearPurchase() { IAP.forceClearPurchase(); }

	public static string GetPriceCurrencyString(string sku) { return IAP.getPriceCurrencyString(sku); }
	public static double GetPriceAmount(string sku) { return IAP.getPriceAmount(sku); }
	/// <summary>
	/// digitCount and option are passed through untouched; their meaning lies in
	/// UnityIAP.getPriceAmountAdvanced.
	/// </summary>
	public static double GetPriceAmountAdvanced(string sku, int digitCount, int option) { return IAP.getPriceAmountAdvanced(sku, digitCount, option); }
	public static string GetPriceAmountLocalizedString(string sku) { return IAP.getPriceAmountLocalizedString(sku); }
	public static string GetPriceSymbol(string sku) { return IAP.getPriceSymbol(sku); }
	public static string GetPriceSymbolWithoutCurrencyCode(string sku) { return IAP.getPriceSymbolWithoutCurrencyCode(sku); }
	public static string GetSkuDetail(string sku) { return IAP.getSkuDetail(sku); }

	/// <summary>
	/// Receipt, TransactionIdByte and Payload hand back UnityIAP's byte arrays as they are
	/// returned, with nothing added here.
	/// </summary>
	public static byte[] Receipt { get { return IAP.getReceipt(); } }
	public static string TransactionId { get { return IAP.getTransactionId(); } }
	public static byte[] TransactionIdByte { get { return IAP.getTransactionIdByte(); } }
	public static byte[] Payload { get { return IAP.getPayload(); } }
	public static string PurchaseData { get { return IAP.getPurchaseData(); } }
	public static string DataSignature { get { return IAP.getDataSignature(); } }
}
