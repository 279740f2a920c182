/*
 * Wraps the SSIAPCS in-app purchase calls in a static API that reads store prices, runs new
 * purchases and replays unfinished ones, and forwards each receipt to a game server through a
 * delegate the caller supplies. Open must run first, since it creates the SKU set and price map
 * and raises Generation; Close drops them. Each Start method checks that SSIAPCS is available and
 * idle, sets IsRunning, then queues a coroutine that polls SSIAPCS.State once per frame and reacts
 * to each state code. A coroutine stops early when its signal from GenerateSignal reads as
 * canceled; otherwise it clears IsRunning and hands a Result or an error flag to the caller's
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Ext.Async;

namespace com.quaretra.project.app {

	/// <summary>
	/// Socket To Server Purchase.
	///  購入用の通信アシスト.
	/// </summary>
	public static class SSP
	{
		//============================================================
		// Public variable
		//============================================================

		/// <summary>
		/// サーバーからの応答.
		/// </summary>
		public enum Response {
			/// <summary>
			/// SendReceiptToServer uses this value to choose cleanup: NetworkExcept forces
			/// SSIAPCS.ForceClearPurchase, and every other listed value calls FinishPurchase;
			/// SetResponse then turns it into a ResultState.
			/// </summary>
			Success,
			NetworkExcept,
			InvalidPurchaseExcept,
			DuplicateExcept,
			ExceededNumberOfPurchases,
			UnknownProductExcept,
		}

		/// <summary>
		/// サーバーからの応答の受取り用.
		/// </summary>
		public delegate void OnResponseFromGameServerCallback(Response response, int responseCode);

		/// <summary>
		/// 購入完了あるいはキャンセルまたは例外のコール.
		/// </summary>
		public delegate void OnCloseCallback(SSP.Result result);

		/// <summary>
		/// 購入情報の読込コール.
		/// </summary>
		public delegate void OnReadedCallback(bool isExcept);

		/// <summary>
		/// 購入終了状態.
		/// </summary>
		public enum ResultState {
			/// <summary>
			/// OnIncompletePurchaseTask also leaves Success in place when no unfinished purchase
			/// turned up before its wait ran out.
			/// </summary>
			Success,
			Canceled,
			Duplicated,
			NetworkExcept,
			InvalidPurchaseExcept,
			IapSystemExcept,
			ExceededNumberOfPurchases,
		}

		/// <summary>
		/// IAPシステム例外の理由.
		/// </summary>
		public enum IapSystemExceptReason {
			/// <summary>
			/// None marks a result that did not come from an IAP system failure; every other reason
			/// is set together with state IapSystemExcept.
			/// </summary>
			None,
			Unavailable,
			AlreadyProcessed,
			StoreFailed,
			VerifyFailed,
			LogicExcept,
			PurchaseNotFound,
			UnknownState,
			UnknownProduct,
		}

		/// <summary>
		/// 検証が失敗した理由.
		/// </summary>
		public enum VerifyFailedReason {
			/// <summary>
			/// In this code only GoogleIabV3AlreadyOwned is ever assigned, by
			/// SetIapSystemExceptFromErrorCode; every other result keeps None.
			/// </summary>
			None,
			BadJson,
			BadData,
			InvalidReceipt,
			InvalidSharedSecretKey,
			InvalidReceiveServer,
			Subscription,
			GoogleIabV3AlreadyOwned,
		}

		/// <summary>
		/// 結果情報.
		/// </summary>
		public struct Result {
			/// <summary>
			/// True for results from the incomplete-purchase path and false for fresh purchases, as
			/// the constructor calls show.
			/// </summary>
			public bool incompletePurchase;
			/// <summary>
			/// Stays -1 until SetResponse copies in the code the game server returned, so
			/// early-exit results carry -1.
			/// </summary>
			public int gameServerRespondeCode;
			public ResultState state;
			public IapSystemExceptReason iapSystemExceptReason;
			public VerifyFailedReason verifyFailedReason;
			/// <summary>
			/// The caller's own object from the Start method, passed through so the caller can
			/// match the result to its request.
			/// </summary>
			public object extraArgs;
			/// <summary>
			/// These four strings are filled only in OnPurchase after a store success; every other
			/// result keeps the constructor defaults.
			/// </summary>
			public string transactionId;
			public string skuDetail;
			public string purchaseData;
			public string dataSignature;

			/// <summary>
			/// 初期化.
			/// </summary>
			public Result(bool incompletePurchase, int gameServerRespondeCode, ResultState state, IapSystemExceptReason iapSystemExceptReason, VerifyFailedReason verifyFailedReason, object extraArgs, string transactionId = "", string skuDetail = "", string purchaseData = "", string dataSignature = "") {
				this.incompletePurchase       = incompletePurchase;
				this.gameServerRespondeCode   = gameServerRespondeCode;
				this.state                    = state;
				this.iapSystemExceptReason    = iapSystemExceptReason;
				this.verifyFailedReason       = verifyFailedReason;
				this.extraArgs                = extraArgs;
				this.transactionId            = transactionId;
				this.skuDetail                = skuDetail;
				this.purchaseData             = purchaseData;
				this.dataSignature            = dataSignature;
			}

			/// <summary>
			/// IAPシステム例外のエラーコードをセット.
			/// </summary>
			public void SetIapSystemExceptFromErrorCode(int errorCode) {
				// State becomes IapSystemExcept whatever the code is; for example -31001 gives
				// VerifyFailed with GoogleIabV3AlreadyOwned, while any other code, such as -5,
				// falls to LogicExcept.
				this.state = ResultState.IapSystemExcept;
				switch (errorCode) {
					case ERR_VERIFY_FAILED_GOOGLE_IABV3_ALREADY_OWNED_CODE: {
						this.iapSystemExceptReason = IapSystemExceptReason.VerifyFailed;
						this.verifyFailedReason = VerifyFailedReason.GoogleIabV3AlreadyOwned;
						break;
					}
					default: {
						this.iapSystemExceptReason = IapSystemExceptReason.LogicExcept;
						break;
					}
				}
			}

			/// <summary>
			/// レスポンスをセット.
			/// </summary>
			public void SetResponse(Response response, int responseCode) {
				// The code is stored before the switch, so it also appears in the exception
				// message for an unrecognized response.
				this.gameServerRespondeCode = responseCode;
				switch (response) {
					case Response.Success: {
						this.state = ResultState.Success;
						break;
					}
					case Response.DuplicateExcept: {
						this.state = ResultState.Duplicated;
						break;
					}
					case Response.ExceededNumberOfPurchases: {
						this.state = ResultState.ExceededNumberOfPurchases;
						break;
					}
					case Response.NetworkExcept: {
						this.state = ResultState.NetworkExcept;
						break;
					}
					case Response.InvalidPurchaseExcept: {
						this.state = ResultState.InvalidPurchaseExcept;
						break;
					}
					// ResultState has no member for an unknown product, so it is reported as an
					// IAP system failure with reason UnknownProduct.
					case Response.UnknownProductExcept: {
						this.state = ResultState.IapSystemExcept;
						this.iapSystemExceptReason = IapSystemExceptReason.UnknownProduct;
						break;
					}
					default: {
						throw new System.Exception("SSP_UNKNOWN_RESPONSE:" +
							response + ", RESPONSE_CODE:" +
							this.gameServerRespondeCode);
					}
				}
			}

			/// <summary>
			/// 文字列化.
			/// </summary>
			public override string ToString() {
				// The transaction and receipt strings are left out of this text; the doubled
				// braces emit literal braces around the fields.
				return String.Format("{{INCOMP:{0}, RESP:{1}, STATE:{2}, ISE_REASON:{3}, VF_REASON:{4}, EXTRA:{5}}}",
					incompletePurchase, gameServerRespondeCode, state, iapSystemExceptReason, verifyFailedReason, extraArgs);
			}
		}

		/// <summary>
		/// ゲームサーバーへのリクエスト.
		/// </summary>
		public delegate void OnRequestToGameServerCallback(string sku, byte[] receipt, object extraArgs, OnResponseFromGameServerCallback responseCallback, byte[] transactionId, byte[] payload);

		/// <summary>
		/// 取引情報.
		/// </summary>
		public class PriceInfo {
			/// <summary>
			/// Holds one SKU's price as read from SSIAPCS; DoReadProductInfos and OnPurchase build
			/// these from the same getters.
			/// </summary>
			public PriceInfo(string productId, string currencyString, double amount, double amountRoundedDigit2, string localizedAmount, string symbol, string symbolWithoutCurrencyCode) {
				this.Sku = productId;
				this.CurrencyString = currencyString;
				this.Amount = amount;
				this.AmountRoundedDigit2 = amountRoundedDigit2;
				this.LocalizedAmount = localizedAmount;
				this.Symbol = symbol;
				this.SymbolWithoutCurrencyCode = symbolWithoutCurrencyCode;
			}

			/// <summary>
			/// 文字列化.
			/// </summary>
			public override string ToString() {
				// Serializes the public fields as indented JSON, which is useful for logging.
				return JsonConvert.SerializeObject(this, Formatting.Indented);
			}

			public string Sku;
			public string CurrencyString;
			public double Amount;
			public double AmountRoundedDigit2;
			public string LocalizedAmount;
			public string Symbol;
			public string SymbolWithoutCurrencyCode;
		}
		//============================================================
		// Property
		//============================================================

		/// <summary>
		/// Gets a value indicating whether this instance is opened.
		/// </summary>
		/// <value><c>true</c> if this instance is opened; otherwise, <c>false</c>.</value>
		public static bool IsOpened { get { return SSIAPCS.IsOpened; } }

		/// <summary>
		/// Gets a value indicating whether this instance is available.
		/// </summary>
		/// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
		public static bool IsAvailable { get { return SSIAPCS.IsAvailable; } }

		//============================================================
		// IAP共通処理
		//============================================================

		/// <summary>
		/// 通知制御生成.
		/// </summary>
		private static CancellableSignal GenerateSignal()
		{
			// Captures Generation when the signal is made; the predicate reports cancellation once
			// SSP is closed or a later Open has raised Generation. For example, a task made at
			// generation 3 is dropped after Close, or after Open makes it 4.
			int gen = Generation;
			return new CancellableSignal(() => {
				if (!IsOpened) return true;
				if (gen != SSP.Generation) return true;
				return false;
			});
		}

		/// <summary>
		/// Open this instance.
		/// </summary>
		public static void Open() {
			// SSIAPCS is opened first, then fresh collections replace any SKUs and prices from an
			// earlier session.
			SSIAPCS.Open();
			SkuList = new HashSet<string>();
			PriceMap = new Dictionary<string, PriceInfo>();

			// Raising Generation invalidates every signal made before this call, so older
			// coroutines stop at their next check.
			Generation++;
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public static void Close() {
			// With SkuList and PriceMap nulled, PushSku and StartReadProductInfos need a new Open
			// before use; GetPrice checks for null and returns null instead.
			if (SSIAPCS.IsOpened) { SSIAPCS.Close(); }

			SSP.IsRunning = false;
			SkuList = null;
			PriceMap = null;
		}

		/// <summary>
		/// 起動中.
		/// </summary>
		public static bool IsRunning { get; private set; }

		//============================================================
		// 商品情報
		//============================================================

		/// <summary>
		/// 商品情報の読込が完了したか？.
		/// </summary>
		public static bool IsReadedProductInfos { get { return SSIAPCS.IsReadedProductInfos; } }

		/// <summary>
		/// SKUのプッシュ.
		/// </summary>
		/// <param name="sku">Sku.</param>
		public static void PushSku(string sku) {
			// SkuList exists only between Open and Close; a duplicate SKU is ignored, so each SKU
			// is requested once.
			if (SkuList.Contains(sku)) {
				return;
			}
			SkuList.Add(sku);
		}

		/// <summary>
		/// 商品情報を読み込み.
		/// </summary>
		/// <param name="timer">Timer.</param>
		/// <param name="callback">Callback.</param>
		public static void StartReadProductInfos(float timer, OnReadedCallback callback) {
			// Both guards report failure through callback(true) without touching IsRunning, so the
			// caller still gets exactly one answer.
			if (!SSIAPCS.IsAvailable) {
				Debug.LogWarning("SSP_START_READ_PRODUCTINFOS_EXCEPT_IAP_NOT_AVAILABLE.");
				if (callback != null) { callback(true); }
				return;
			}

			// IsDone false means SSIAPCS is still busy with another flow, so a second read is
			// refused.
			if (!SSIAPCS.IsDone) {
				Debug.LogError("SSP_START_READ_PRODUCTINFOS_EXCEPT_LOGIC_ERROR. " +
					"STATE:" + SSIAPCS.State + ", SUBSTATE:" + SSIAPCS.SubState +
					", ERROR:" + SSIAPCS.LastError);
				if (callback != null) { callback(true); }
				return;
			}
				
			SSP.IsRunning = true;

			// The set is copied into an array because ReadProductInfos takes string[]; later
			// PushSku calls do not change this request.
			List<string> skus = new List<string>(SkuList.Count);
			foreach (string sku in SkuList) {
				skus.Add(sku);
			}

			SSIAPCS.ReadProductInfos(skus.ToArray());
			// The coroutine is queued after ReadProductInfos has been issued, and its signal ties
			// it to the current Generation.
			CoroutineTaskManager.AddTask(DoReadProductInfos(GenerateSignal(), timer, callback));
		}

		/// <summary>
		/// 商品情報の読取り処理.
		/// </summary>
		private static IEnumerator DoReadProductInfos(CancellableSignal signal, float timer, OnReadedCallback callback) {
			// realtimeSinceStartup is used so the timeout counts real seconds regardless of
			// Time.timeScale.
			float timeStart = Time.realtimeSinceStartup;
			bool isExcept = false;
			bool isLoop = true;
			// Polls once per frame until SSIAPCS reports done or a canceled state ends the loop
			// early.
			while ((!SSIAPCS.IsDone) && isLoop) {
				int state = SSIAPCS.State;
				switch (state) {
					case STATE_ON_READ_PRODUCT_INFOS_START: {
						// A timer of zero or less disables the timeout; for example timer 5
						// started at 12.0 cancels the read once real time reaches 17.0.
						if (0.0f < timer) {
							float time = Time.realtimeSinceStartup - timeStart;
							if (time >= timer) {
								SSIAPCS.CancelReadProductInfos();
								SSIAPCS.FinishReadProductInfos();
								break;
							}
						}
						break;
					}

					// An error state still finishes the read before IsDone is checked again, and
					// only marks the outcome as failed.
					case STATE_ON_READ_PRODUCT_INFOS_EXCEPT: {
						SSIAPCS.FinishReadProductInfos();

						isExcept = true;
						break;
					}

					// Finished and canceled reads are handled alike, so whatever prices SSIAPCS
					// holds are copied in; only the canceled state forces the loop to stop even if
					// IsDone stays false.
					case STATE_ON_READ_PRODUCT_INFOS_FINISH:
					case STATE_ON_READ_PRODUCT_INFOS_CANCELED: {
						if (state == STATE_ON_READ_PRODUCT_INFOS_CANCELED) {
							isLoop = false;
						}

						SSIAPCS.FinishReadProductInfos();

						// PriceMap is rebuilt from scratch, so SKUs that no longer have a price
						// drop out of it.
						PriceMap.Clear();
						foreach (string sku in SkuList) {
							string currencyString = SSIAPCS.GetPriceCurrencyString(sku);
							// A SKU without a currency string gets no entry, so GetPrice returns
							// null for it.
							if (!string.IsNullOrEmpty(currencyString)) {
								PriceInfo priceInfo = new PriceInfo(sku,
									currencyString,
									SSIAPCS.GetPriceAmount(sku),
									SSIAPCS.GetPriceAmountAdvanced(sku, 2, 1),
									SSIAPCS.GetPriceAmountLocalizedString(sku),
									SSIAPCS.GetPriceSymbol(sku),
									SSIAPCS.GetPriceSymbolWithoutCurrencyCode(sku)
								);
								PriceMap.Add(sku, priceInfo);
							}
							else {
								// 利用権を持っていない商品
								Debug.LogWarning("SSP_PRICE_NOT_FOUND:" + sku);
							}
						}
						break;
					}

					// An unrecognized state code resets SSIAPCS state and error and reports
					// failure.
					default : {
						Debug.LogError("SSP_LOGIC_ERROR_STATE#1: " + state +
							", SUBSTATE:" + SSIAPCS.SubState +
							", ERROR:" + SSIAPCS.LastError);
						SSIAPCS.ClearState();
						SSIAPCS.ClearLastError();
						isExcept = true;
						break;
					}
				}

				// Yielding gives SSIAPCS a frame to advance; the check after each yield drops the
				// task without any callback if SSP was closed or reopened.
				yield return 0;
				if (CancellableSignal.IsCanceled(signal)) yield break;
			}

			// One more frame passes after the loop before the callback runs.
			yield return 0;
			if (CancellableSignal.IsCanceled(signal)) yield break;

			// isExcept is true for error or unknown states; a finished, canceled or timed-out read
			// reports false.
			SSP.IsRunning = false;
			if (callback != null) { callback(isExcept); }
		}

		/// <summary>
		/// 商品情報を取得.
		/// </summary>
		/// <returns>The price.</returns>
		/// <param name="sku">Sku.</param>
		public static PriceInfo GetPrice(string sku) {
			// TryGetValue leaves ret null for an unknown SKU, so a missing SKU and a closed SSP
			// both yield null.
			PriceInfo ret;
			if (PriceMap != null) {
				PriceMap.TryGetValue(sku, out ret);
				return ret;
			}
			return null;
		}

		//============================================================
		// 購入
		//============================================================

		/// <summary>
		/// 購入中の購入情報を開始.
		/// </summary>
		public static void StartIncompletePurchase(object extraArgs, OnRequestToGameServerCallback requestCallback, OnCloseCallback closeCallback, float waitTime, bool setSignal) {
			// Early failures here mark the result as incomplete-purchase with response code -1,
			// the same shape the coroutine produces.
			if (!SSIAPCS.IsAvailable) {
				Debug.LogError("SSP_START_INCOMPLETE_PURCHASE_EXCEPT_IAP_NOT_AVAILABLE.");
				if (closeCallback != null) { closeCallback(new Result(true, /* dummy */ -1, ResultState.IapSystemExcept, IapSystemExceptReason.Unavailable, VerifyFailedReason.None, extraArgs)); }
				return;
			}

			// AlreadyProcessed is reported when another flow is still in progress.
			if (!SSIAPCS.IsDone) {
				Debug.LogError("SSP_START_INCOMPLETE_PURCHASE_EXCEPT_LOGIC_ERROR. " +
					"STATE:" + SSIAPCS.State + ", SUBSTATE:" + SSIAPCS.SubState +
					", ERROR:" + SSIAPCS.LastError);
				if (closeCallback != null) { closeCallback(new Result(true, /* dummy */ -1, ResultState.IapSystemExcept, IapSystemExceptReason.AlreadyProcessed, VerifyFailedReason.None, extraArgs)); }
				return;
			}

			SSP.IsRunning = true;

			// With setSignal false no flow is started here, and the task only picks up a flow that
			// begins some other way before the wait expires.
			if (setSignal) {
				SSIAPCS.StartIncompletePurchaseFlow();
			}

			// The deadline is Time.time plus waitTime in scaled game time; for example waitTime 3
			// at Time.time 10 gives 13.
			CoroutineTaskManager.AddTask(OnIncompletePurchaseTask(GenerateSignal(), extraArgs, requestCallback, closeCallback, Time.time + waitTime));
		}

		/// <summary>
		/// 購入中の購入情報を処理.
		/// </summary>
		private static IEnumerator OnIncompletePurchaseTask(CancellableSignal signal, object extraArgs, OnRequestToGameServerCallback requestCallback, OnCloseCallback closeCallback, float timer) {
			// Starts as Success, so if no flow is seen before the deadline the caller receives
			// Success with incompletePurchase true.
			Result ret = new Result(true, /* dummy */ -1, ResultState.Success, IapSystemExceptReason.None, VerifyFailedReason.None, extraArgs);
			// The outer loop waits frame by frame for SSIAPCS to become busy; once it has been
			// busy and is done again, isStart ends the wait early.
			while (Time.time < timer) {
				bool isStart = false;
				if (!SSIAPCS.IsDone) {
					isStart = true;
					while (!SSIAPCS.IsDone) {
						int state = SSIAPCS.State;
						switch (state) {
							// 購入中の購入情報を開始
							case STATE_ON_INCOMPLETE_PURCHASE_START: {
								// 起動待ち
								break;
							}

							// 購入中の購入情報が指定時間アイテムが無ければ終了
							case STATE_ON_INCOMPLETE_PURCHASE_NONE: {
								// 購入情報をクリアしてループを抜ける.
								SSIAPCS.ClearState();
								// The error is cleared along with the state and ret is left
								// unchanged, so the caller still receives Success.
								SSIAPCS.ClearLastError();
								break;
							}

							// 購入中の購入情報の例外
							case STATE_ON_INCOMPLETE_PURCHASE_EXCEPT: {
								// The error code is read before FinishPurchase runs, then mapped
								// into ret by SetIapSystemExceptFromErrorCode.
								int errCode = SSIAPCS.LastError;
								SSIAPCS.FinishPurchase();

								ret.SetIapSystemExceptFromErrorCode(errCode);
								break;
							}

							// 購入中の購入情報の完了
							case STATE_ON_INCOMPLETE_PURCHASE_DONE: {
								// The SKU comes from the pending purchase, not from the caller.
								string sku = SSIAPCS.SkuFromIncompletePurchase;

								// ゲームサーバーへの送信を開始
								// ⇒ 送信完了後に購入情報をクリアする
								IEnumerator sending = SendReceiptToServer(signal, sku, extraArgs, requestCallback);
								// The sub-coroutine is pumped by hand and its yields forwarded so
								// it runs on this task's schedule; its result comes back through
								// the static keep fields because an iterator cannot return a
								// value.
								while (sending.MoveNext()) {
									yield return sending.Current;
									if (CancellableSignal.IsCanceled(signal)) yield break;
								}
								// If the signal turned canceled inside SendReceiptToServer, that
								// iterator just ends, so this check stops the outer task as well.
								if (CancellableSignal.IsCanceled(signal)) yield break;

								Response response = SSP.keepServerResponse;
								int responseCode = SSP.keepServerResponseCode;
								// The keep fields are reset to Success and -1 right after reading,
								// so a later flow never reads this response.
								SSP.keepServerResponse = SSP.Response.Success;
								SSP.keepServerResponseCode = -1;

								ret.SetResponse(response, responseCode);
								break;
							}

							// 購入中の購入情報がない
							case STATE_ON_INCOMPLETE_PURCHASE_NOT_FOUND: {
								// NOT_FOUND finishes the purchase and reports PurchaseNotFound.
								SSIAPCS.FinishPurchase();

								ret.state = ResultState.IapSystemExcept;
								ret.iapSystemExceptReason = IapSystemExceptReason.PurchaseNotFound;
								break;
							}

							default: {
								Debug.LogError("SSP_LOGIC_ERROR_STATE#2: " + state +
									", SUBSTATE:" + SSIAPCS.SubState +
									", " + SSIAPCS.LastError);
								SSIAPCS.ClearState();
								SSIAPCS.ClearLastError();
								ret.state = ResultState.IapSystemExcept;
								ret.iapSystemExceptReason = IapSystemExceptReason.UnknownState;
								break;
							}
						}

						yield return 0;
						if (CancellableSignal.IsCanceled(signal)) yield break;
					}
				}

				// 1フレーム待つ
				yield return 0;
				if (CancellableSignal.IsCanceled(signal)) yield break;

				// isStart is set only once a busy period was handled, so at most one
				// incomplete-purchase flow is processed per call.
				if (isStart) break;
			}

			// IsRunning is cleared and the callback called only on normal completion; a canceled
			// task returns without either.
			SSP.IsRunning = false;
			if (closeCallback != null) { closeCallback(ret); }
		}

		/// <summary>
		/// 購入.
		/// </summary>
		public static void StartPurchase(string sku, string storeAuthToken, object extraArgs, OnRequestToGameServerCallback requestCallback, OnCloseCallback closeCallback) {
			// Fresh purchases report incompletePurchase false even on early failure.
			if (!SSIAPCS.IsAvailable) {
				Debug.LogError("SSP_START_PURCHASE_EXCEPT_IAP_NOT_AVAILABLE.");
				if (closeCallback != null) { closeCallback(new Result(false, /* dummy */ -1, ResultState.IapSystemExcept, IapSystemExceptReason.Unavailable, VerifyFailedReason.None, extraArgs)); }
				return;
			}

			if (!SSIAPCS.IsDone) {
				Debug.LogError("SSP_START_PURCHASE_EXCEPT_LOGIC_ERROR. " +
					"STATE:" + SSIAPCS.State + ", SUBSTATE:" + SSIAPCS.SubState +
					", ERROR:" + SSIAPCS.LastError);
				if (closeCallback != null) { closeCallback(new Result(false, /* dummy */ -1, ResultState.IapSystemExcept, IapSystemExceptReason.AlreadyProcessed, VerifyFailedReason.None, extraArgs)); }
				return;
			}

			SSP.IsRunning = true;
			// The token is set on SSIAPCS before StartPurchaseFlow so the flow starts with it in
			// place.
			SSIAPCS.StoreAuthToken = storeAuthToken;
			SSIAPCS.StartPurchaseFlow(sku);

			CoroutineTaskManager.AddTask(OnPurchase(GenerateSignal(), sku, storeAuthToken, extraArgs, requestCallback, closeCallback));
		}

		/// <summary>
		/// 購入処理.
		/// </summary>
		private static IEnumerator OnPurchase(CancellableSignal signal, string sku, string storeAuthToken, object extraArgs, OnRequestToGameServerCallback requestCallback, OnCloseCallback closeCallback) {
			// Defaults to Canceled, so a flow that ends without any handled outcome state reports
			// a cancel.
			Result ret = new Result(false, /* dummy */ -1, ResultState.Canceled, IapSystemExceptReason.None, VerifyFailedReason.None, extraArgs);

			while (!SSIAPCS.IsDone) {
				int state = SSIAPCS.State;
				switch (state) {
					// 購入開始
					case STATE_ON_PURCHASE_START: {
						// 起動待ち
						break;
					}

					// ストアで失敗(設定の問題)
					case STATE_ON_PURCHASE_STORE_FAILED: {
						// Each terminal store state finishes the purchase in SSIAPCS before its
						// outcome is recorded in ret.
						SSIAPCS.FinishPurchase();

						ret.state = ResultState.IapSystemExcept;
						ret.iapSystemExceptReason = IapSystemExceptReason.StoreFailed;
						break;
					}

					// キャンセル
					case STATE_ON_PURCHASE_CANCELED: {
						SSIAPCS.FinishPurchase();

						ret.state = ResultState.Canceled;
						break;
					}

					// 購入に失敗
					case STATE_ON_PURCHASE_FAILED: {
						int errCode = SSIAPCS.LastError;
						SSIAPCS.FinishPurchase();

						ret.SetIapSystemExceptFromErrorCode(errCode);
						break;
					}

					// 購入に成功
					case STATE_ON_PURCHASE_SUCCESS: {
						// Transaction details are captured before SendReceiptToServer calls
						// FinishPurchase or ForceClearPurchase.
						string transactionId = SSIAPCS.TransactionId;
						string skuDetail = SSIAPCS.GetSkuDetail(sku);
						string purchaseData = SSIAPCS.PurchaseData;
						string dataSignature = SSIAPCS.DataSignature;

						// ゲームサーバーへの送信を開始
						// ⇒ 送信完了後に購入情報をクリアする
						IEnumerator sending = SendReceiptToServer(signal, sku, extraArgs, requestCallback);
						// Pumped by hand as in the incomplete path; the check after the loop
						// catches a cancel that ended the inner iterator.
						while (sending.MoveNext()) {
							yield return sending.Current;
							if (CancellableSignal.IsCanceled(signal)) yield break;
						}
						if (CancellableSignal.IsCanceled(signal)) yield break;
						
						// Read and reset at once so the shared fields hold no stale answer for the
						// next flow.
						Response response = SSP.keepServerResponse;
						int responseCode = SSP.keepServerResponseCode;
						SSP.keepServerResponse = SSP.Response.Success;
						SSP.keepServerResponseCode = -1;

						ret.transactionId = transactionId;
						ret.skuDetail = skuDetail;
						ret.purchaseData = purchaseData;
						ret.dataSignature = dataSignature;
						// SetResponse sets the state from the server's verdict, while the
						// transaction strings stay with the result.
						ret.SetResponse(response, responseCode);
						break;
					}

					default: {
						Debug.LogError("SSP_LOGIC_ERROR_STATE#3: " + state +
							", SUBSTATE:" + SSIAPCS.SubState +
							", ERROR:" + SSIAPCS.LastError);
						SSIAPCS.ClearState();
						SSIAPCS.ClearLastError();
						ret.state = ResultState.IapSystemExcept;
						ret.iapSystemExceptReason = IapSystemExceptReason.UnknownState;
						break;
					}
				}

				yield return 0;
				if (CancellableSignal.IsCanceled(signal)) yield break;
			}

			// 商品情報の更新
			string currencyString = SSIAPCS.GetPriceCurrencyString(sku);
			// After any outcome, cancel included, the SKU's price is refreshed in PriceMap when
			// SSIAPCS has a currency string for it.
			if (!string.IsNullOrEmpty(currencyString)) {
				PriceInfo priceInfo = new PriceInfo(sku,
					currencyString,
					SSIAPCS.GetPriceAmount(sku),
					SSIAPCS.GetPriceAmountAdvanced(sku, 2, 1),
					SSIAPCS.GetPriceAmountLocalizedString(sku),
					SSIAPCS.GetPriceSymbol(sku),
					SSIAPCS.GetPriceSymbolWithoutCurrencyCode(sku)
				);
				PriceInfo oldPrice;
				// An existing entry is replaced; a SKU not yet present is added.
				if (PriceMap.TryGetValue(sku, out oldPrice)) {
					PriceMap[sku] = priceInfo;
				} else {
					PriceMap.Add(sku, priceInfo);
				}
			}

			// As in the other tasks, a canceled coroutine never reaches this point.
			SSP.IsRunning = false;
			if (closeCallback != null) { closeCallback(ret); }
		}

		/// <summary>
		/// ゲームサーバーに受取りを送信.
		/// </summary>
		private static IEnumerator SendReceiptToServer(CancellableSignal signal, string sku, object extraArgs, OnRequestToGameServerCallback requestCallback) {
			// Receipt, transaction id and payload are read from SSIAPCS before the request so the
			// delegate gets the current purchase's bytes.
			byte[] receipt = SSIAPCS.Receipt;
			byte[] transactionId = SSIAPCS.TransactionIdByte;
			byte[] payload = SSIAPCS.Payload;

			// The lambda below sets isWait false and stores the server's answer; responseCode
			// stays -1 until it runs.
			bool isWait = true;
			Response response = Response.Success;
			int responseCode = -1;

			// If the delegate answers synchronously, isWait is already false and the wait loop is
			// skipped.
			if (requestCallback != null) {
				requestCallback(sku, receipt, extraArgs,
					(setResponse, setResponseCode) => {
						isWait = false;
						response = setResponse;
						responseCode = setResponseCode;
					}, transactionId, payload);
			}

			// ゲームサーバーの返答を待つ.
			while (isWait) {
				yield return 0;
				if (CancellableSignal.IsCanceled(signal)) yield break;
			}

			// A network failure force-clears the purchase, while every server verdict finishes it.
			switch (response) {
				case Response.NetworkExcept: {
					SSIAPCS.ForceClearPurchase();
					break;
				}
				case Response.Success:
				case Response.InvalidPurchaseExcept:
				case Response.DuplicateExcept:
				case Response.ExceededNumberOfPurchases:
				case Response.UnknownProductExcept: {
					SSIAPCS.FinishPurchase();
					break;
				}
			}

			// These fields are read and reset by OnPurchase and OnIncompletePurchaseTask once this
			// iterator ends; nothing is stored if the signal canceled during the wait.
			SSP.keepServerResponse = response;
			SSP.keepServerResponseCode = responseCode;
		}

		//============================================================
		// 定数
		//============================================================

		/// <summary>
		/// 商品情報の読込の状態.
		/// </summary>
		private const int STATE_ON_READ_PRODUCT_INFOS_START    = 101;
		private const int STATE_ON_READ_PRODUCT_INFOS_FINISH   = 102;
		private const int STATE_ON_READ_PRODUCT_INFOS_EXCEPT   = 103;
		private const int STATE_ON_READ_PRODUCT_INFOS_CANCELED = 202;

		/// <summary>
		/// 購入の状態.
		/// </summary>
		private const int STATE_ON_PURCHASE_START        = 201;
		/// <summary>
		/// Purchase codes checked against SSIAPCS.State by OnPurchase.
		/// </summary>
		private const int STATE_ON_PURCHASE_SUCCESS      = 202;
		private const int STATE_ON_PURCHASE_FAILED       = 203;
		private const int STATE_ON_PURCHASE_STORE_FAILED = 221;
		private const int STATE_ON_PURCHASE_CANCELED     = 222;

		/// <summary>
		/// 購入中の購入情報の状態.
		/// </summary>
		private const int STATE_ON_INCOMPLETE_PURCHASE_START     = 301;
		/// <summary>
		/// Incomplete-purchase codes checked against SSIAPCS.State by OnIncompletePurchaseTask.
		/// </summary>
		private const int STATE_ON_INCOMPLETE_PURCHASE_DONE      = 302;
		private const int STATE_ON_INCOMPLETE_PURCHASE_EXCEPT    = 303;
		private const int STATE_ON_INCOMPLETE_PURCHASE_NOT_FOUND = 304;
		private const int STATE_ON_INCOMPLETE_PURCHASE_NONE      = 305;

		/// <summary>
		/// 検証失敗(既に所有済み)のエラーコード.
		/// </summary>
		private const int ERR_VERIFY_FAILED_GOOGLE_IABV3_ALREADY_OWNED_CODE = -31001;

		//============================================================
		// 変数
		//============================================================

		/// <summary>
		/// 世代.
		/// </summary>
		private static int Generation = 0;

		/// <summary>
		/// SKUs queued by PushSku and null outside an Open and Close session; enumerated both for
		/// the product-info request and for rebuilding PriceMap.
		/// </summary>
		private static HashSet<string> SkuList;

		/// <summary>
		/// PriceMap.
		/// </summary>
		private static Dictionary<string, PriceInfo> PriceMap;

		/// <summary>
		/// ゲームサーバーからの応答.
		/// </summary>
		private static Response keepServerResponse;

		/// <summary>
		/// ゲームサーバーからのレスポンスコード.
		/// </summary>
		private static int keepServerResponseCode;
	}
}
