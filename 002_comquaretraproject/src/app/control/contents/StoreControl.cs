/*
 * Runs store purchases for the client: real-money in-app purchases go through SSP and a two-call
 * server exchange, while in-game items are bought with Diamond or RhythmPoint through Store calls
 * that deduct the local balance only after the server accepts. For a real-money purchase,
 * IAP_StartPurchase asks the server for a purchase object ID through a BeginFunc and hands it to
 * SSP.StartPurchase. The receipt SSP returns goes to a CheckFunc, the provided items are
 * registered with CardBookControl, and IAP_Close reports the outcome. The static keepProvideList
 * and keepEventList collect items and events across SSP callbacks until IAP_Close hands copies to
 * the caller and empties them. Open and Close bracket a session: Open creates CountMap and bumps
 * Generation so pending product reads are dropped, and Close discards CountMap and the SKU-to-API
 * table filled by PutApiInfo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using com.quaretra.project.Const;
using com.quaretra.project.client;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.command;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control;
using Ext.Async;

namespace com.quaretra.project.app.control.contents
{
	public class StoreControl
	{
		/// <summary>
		/// Outcome of StartReadProductInfos: Ok when SSP's read callback reported no exception,
		/// Except otherwise.
		/// </summary>
		public enum READ_PRODUCT_INFOS_RESULT
		{
			Ok,
			Except,
		}
		/// <summary>
		/// Server call that starts a real-money purchase for a product code; IAP_CallBegin accepts
		/// the returned purchase object ID only when the handle succeeded and the ID is 0 or
		/// greater.
		/// </summary>
		public delegate Client.NetworkHandler BeginFunc(Action<Client.NetworkHandler, long?> callback, short code, string clientVersion, Channel channel);
		/// <summary>
		/// Server call that verifies a store receipt for a purchase object ID; IAP_CallCheck
		/// supplies the receipt Base64-encoded and the transaction ID and payload as ASCII strings.
		/// </summary>
		public delegate Client.NetworkHandler CheckFunc(Action<Client.NetworkHandler, RecentProvideWithEvents> callback, long purchaseObjectID, string base64EncodedReceipt, Channel channel, string transactionId, string payload);
		/// <summary>
		/// Final result handed to OnPurchaseResultCallback. Ok is 0 and each failure has its own
		/// negative value; IAP_ParseResultValue maps SSP result states onto these, while the begin
		/// step and the SKU lookup pick ExceededNumberOfPurchases, Except or
		/// ApiNotImplementedExcept directly.
		/// </summary>
		public enum IAP_RESULT
		{
			Ok = 0,									
			Cancel = -21001,						
			AlreadyReceived = -21000,				
			NetworkExcept = -20999,					
			InvalidPurchaseExcept = -20998,			
			IapUnavailableExcept = -20997,			
			IapStoreFailedExcept = -20996,			
			IapAppleExcept_BadJson = -20995,		
			IapAppleExcept_BadData = -20994,		
			IapAppleExcept_InvalidReceipt = -20993,	
			IapAppleExcept_InvalidSharedSecretKey = -20992,
			IapAppleExcept_InvalidReceiveServer = -20991,
			IapAppleExcept_Subscription = -20990,	
			IapGoogleExcept_GoogleIabV3AlreadyOwned = -20989,
			NotImplementedExcept = -20988,
			ApiNotImplementedExcept = -20987,
			ExceededNumberOfPurchases = -20986,
			Except = -20985,						
		}
		/// <summary>
		/// Selects which balance BuyPreCheck compares against and BuyCallBack deducts from.
		/// </summary>
		private enum CASH_TYPE
		{
			Diamond,
			RhythmPoint,
		}
		
		/// <summary>
		/// Receives the final purchase outcome. The response code is the game server's code carried
		/// in SSP's result, or -1 when the begin step failed. provideList and events are fresh
		/// copies made by IAP_Close, so the caller may keep them.
		/// </summary>
		public delegate void OnPurchaseResultCallback(IAP_RESULT result, int responseCode, List<ProvideControl.Data> provideList, short[] events, string transactionId, string skuDetail, string purchaseData, string dataSignature);
		/// <summary>
		/// Per-SKU product code and pair of server calls stored by PutApiInfo, so
		/// UpdateIncompleteTransaction can replay begin and check for a transaction that SSP
		/// identifies only by its SKU.
		/// </summary>
		struct StoreApiInfo
		{
			public short code;
			public BeginFunc beginFunc;
			public CheckFunc checkFunc;
		};
		private const string CLASSNAME = "StoreControl";
		public static bool IsOpened { get; private set; }
		/// <summary>
		/// Calls Close first so reopening resets state. Incrementing Generation makes any
		/// product-read task started in the previous session see itself as canceled.
		/// </summary>
		public static void Open()
		{
			Close();

			IsOpened = true;
			CountMap = new Dictionary<short, long>();
			++Generation;
		}
		/// <summary>
		/// Does nothing when not open. Because apiInfo is cleared here, SKUs must be registered
		/// again through PutApiInfo before UpdateIncompleteTransaction can match them.
		/// </summary>
		public static void Close()
		{
			if (IsOpened) {
				IsOpened = false;
				CountMap = null;

				ClearApiInfo();
			}
		}
		/// <summary>
		/// Buy counts per product code, refilled by GetBuyCount. It is null while closed, and
		/// GetBuyCount then skips filling it.
		/// </summary>
		public static Dictionary<short, long> CountMap { get; private set; }
		/// <summary>
		/// Returns 0 both when the store is closed and when the code has no entry, so a caller
		/// cannot tell a missing count from zero purchases.
		/// </summary>
		public static long FindCount(short code)
		{
			long count;

			if (IsOpened && CountMap.TryGetValue(code, out count)) {
				return count;
			}

			return 0;
		}
		public static int ReadProductTimeout = 20;
		/// <summary>
		/// Session counter read by each product-read task's cancel signal; Open increments it,
		/// which cancels every task started earlier.
		/// </summary>
		private static int Generation = 0;
		/// <summary>
		/// Items granted by the check step, held between SSP's receipt callback and its final
		/// result callback. Both lists are shared by every purchase flow, and each flow clears them
		/// when it starts.
		/// </summary>
		private static List<ProvideControl.Data> keepProvideList = new List<ProvideControl.Data>();
		private static List<short> keepEventList = new List<short>();
		public static bool IapEnabled
		{
			get {
				return SSP.IsAvailable;
			}
		}
		/// <summary>
		/// Captures the current Generation so the task stops without calling back once Open has run
		/// again. Example: gen is 3 and Open bumps Generation to 4, so the signal reports canceled
		/// and callback is never invoked.
		/// </summary>
		public static void StartReadProductInfos(float timeout, Action<READ_PRODUCT_INFOS_RESULT> callback)
		{
			var gen = Generation;

			CoroutineTaskManager.AddTask(OnStartReadProductInfosTask(
				new CancellableSignal(() => (gen != Generation)),
				timeout,
				callback
				));
		}
		/// <summary>
		/// Queues every SKU from the diamond and special stores with SSP, starts the read, and then
		/// polls once per frame until SSP's callback clears isWait.
		/// </summary>
		private static System.Collections.IEnumerator OnStartReadProductInfosTask(CancellableSignal signal,
																				  float timeout,
																				  Action<READ_PRODUCT_INFOS_RESULT> callback)
		{
			bool isWait = true;
			bool isSucceed = false;

			foreach (var data in DiamondStoreControl.Map.Values) {
				SSP.PushSku(data.Sku);
			}
			foreach (var data in SpecialStoreControl.Map.Values) {
				SSP.PushSku(data.Sku);
			}

			SSP.StartReadProductInfos(timeout, (isExcept) => {
				isWait = false;
				isSucceed = !isExcept;
			});

			// Waits one frame before the first cancel check. If the SSP callback already fired
			// synchronously, the polling loop below is skipped.
			yield return 0;

			if (CancellableSignal.IsCanceled(signal)) {
				yield break;
			}

			// Every poll re-checks cancellation, so a canceled task returns without invoking
			// callback even if SSP finishes later.
			while (isWait) {
				yield return 0;

				if (CancellableSignal.IsCanceled(signal)) {
					yield break;
				}
			}

			if (callback != null) {
				callback((isSucceed)?(READ_PRODUCT_INFOS_RESULT.Ok):(READ_PRODUCT_INFOS_RESULT.Except));
			}
		}
		/// <summary>
		/// Builds the display text for a product price. With SSP price info it uses the store's
		/// symbol and amount. Without it, it falls back to a localized symbol and the given price.
		/// </summary>
		public static void GetLocalizedPriceString(string sku, double price,
												   out string symbolText, out string priceText)
		{
			var priceInfo = SSP.GetPrice(sku);

			if (priceInfo != null) {
				symbolText = priceInfo.Symbol;

				// Only won-denominated prices get VAT.RATE added to the store amount. Example:
				// amount 1000 with a rate of 0.1 gives 1100. Other currencies use the store's
				// localized amount as it is.
				if (priceInfo.Symbol.Contains('₩')) {
					var amount = priceInfo.Amount + (priceInfo.Amount * VAT.RATE);
					priceText = System.String.Format("{0:#,##0}", amount);
				} else {
					priceText = priceInfo.LocalizedAmount;
				}

				// The price text is read back as a number and written without grouping or trailing
				// zero decimals, so "1,100" shows as "1100", "120.00" as "120", and "0.99" keeps its
				// cents.
				var valueOfPrice = double.Parse(priceText);
				priceText = valueOfPrice.ToString("0.##");
			} else {
				symbolText = LocaleControl.GetString(STRING.GAMESTORE001);
				// The fallback text is not parsed back, so grouping stays: a price of 1500 shows
				// as "1,500".
				priceText = System.String.Format("{0:#,##0}", price);
			}
		}
		
		/// <summary>
		/// Final step of every purchase path. It copies the gathered items and events and empties
		/// the shared lists before invoking the callback, so a purchase started from inside the
		/// callback begins with empty lists.
		/// </summary>
		private static void IAP_Close(IAP_RESULT ret,
		                              int responseCode,
		                              string transactionId,
		                              string skuDetail,
		                              string purchaseData,
		                              string dataSignature,
		                              OnPurchaseResultCallback resultCallback)
		{
			var provideList = new List<ProvideControl.Data>(keepProvideList);
			keepProvideList.Clear();

			var events = keepEventList.ToArray();
			keepEventList.Clear();

			if (resultCallback != null) {
				resultCallback(ret, responseCode, provideList, events, transactionId, skuDetail, purchaseData, dataSignature);
			}
		}
		
		/// <summary>
		/// Clears the shared lists, then asks the server for a purchase object ID. With an ID, SSP
		/// runs the store payment: its receipt callback forwards to IAP_CallCheck and answers SSP
		/// through responseCallback, and its final result callback maps the state and closes.
		/// Without an ID, no payment starts and the flow closes with -1 as the response code.
		/// </summary>
		private static void IAP_StartPurchase(BeginFunc beginFunc,
		                                      CheckFunc checkFunc,
		                                      short code,
		                                      string sku,
		                                      OnPurchaseResultCallback resultCallback)
		{
			keepProvideList.Clear();
			keepEventList.Clear();
			
			IAP_CallBegin(beginFunc, code, (purchaseObjectId, errorCode) => {
				if (purchaseObjectId != null) {
					// payment call
					SSP.StartPurchase(sku, purchaseObjectId.ToString(),
					                  null,
					                  (sku_,
					                   receipt,
					                   extraArgs,
					                   responseCallback,
					                   transactionId,
					                   payload) => {
						// Gathered items are appended rather than replaced. The raw server code is
						// translated into an SSP.Response, and SSP gets both the translated value
						// and the code.
						IAP_CallCheck(checkFunc, purchaseObjectId.Value, receipt, (responseCode, provideList, events) => {
							if (provideList != null && 0 < provideList.Count) {
								keepProvideList.AddRange(provideList);
							}
							if (events != null && 0 < events.Length) {
								keepEventList.AddRange(events);
							}

							var responseValue = IAP_ParseCheckCode(responseCode);
							responseCallback(responseValue, responseCode);
						}, transactionId, payload);
					},
					(result) => {
					    // SSP's final result carries the game server code and the transaction
					    // details that are passed on to the caller.
					    var returnValue = IAP_ParseResultValue(result);
						IAP_Close(returnValue, result.gameServerRespondeCode, result.transactionId, result.skuDetail,
					                result.purchaseData, result.dataSignature, resultCallback);
					});
				} else {
					// Code -6011 from the begin call is reported as ExceededNumberOfPurchases; any
					// other code closes with Except.
					switch (errorCode) {
					case -6011:
						IAP_Close(IAP_RESULT.ExceededNumberOfPurchases, -1, string.Empty, string.Empty, string.Empty, string.Empty, resultCallback);
						break;
					default:
						IAP_Close(IAP_RESULT.Except, -1, string.Empty, string.Empty, string.Empty, string.Empty, resultCallback);
						break;
					}
				}
			});
		}
		
		/// <summary>
		/// Passes the ID on only when the call succeeded and the ID is not negative; otherwise it
		/// passes null with the handle code, so callers branch on null and then inspect the code.
		/// </summary>
		private static void IAP_CallBegin(BeginFunc beginFunc, short code, Action<long?, int> nextStep)
		{
			beginFunc((handle, purchaseObjectId) => {
				if (handle.isSucceed && -1 < purchaseObjectId.Value) {
					nextStep(purchaseObjectId, handle.code);
				} else {
					nextStep(null, handle.code);
				}
			}, code, VersionControl.VersionString, VersionControl.TargetDevice);
		}
		/// <summary>
		/// Encodes the receipt as Base64 and decodes the transaction ID and payload as ASCII, using
		/// empty strings when either is null. On success, the provided items are registered in the
		/// card book before nextStep receives them. If the call or the registration fails, nextStep
		/// gets null lists together with the handle code.
		/// </summary>
		private static void IAP_CallCheck(CheckFunc checkFunc, long purchaseObjectId, byte[] receipt, Action<int, List<ProvideControl.Data>, short[]> nextStep, byte[] transactionId, byte[] payload)
		{
			string base64Str = Convert.ToBase64String(receipt);
			string transactionIdStr = string.Empty;
			if (transactionId != null) {
				transactionIdStr = System.Text.Encoding.ASCII.GetString(transactionId);
			}
			string payloadStr = string.Empty;
			if (payload != null) {
				payloadStr = System.Text.Encoding.ASCII.GetString(payload);
			}

			var call = checkFunc((handle, recentProvideWithEvents) => {
				if (handle.isSucceed) {
					var provideList = ProvideControl.CreateList(recentProvideWithEvents.recentProvidedList);
					IAP_CallCheck_Step2(provideList, (result) => {
						switch (result) {
						case API_RESULT.Ok:
							nextStep(handle.code, provideList, recentProvideWithEvents.effectedEvent);
							break;
						default:
							nextStep(handle.code, null, null);
							break;
						}
					});
				} else {
					nextStep(handle.code, null, null);
				}
			}, purchaseObjectId, base64Str, VersionControl.TargetDevice, transactionIdStr, payloadStr);
			call.setTimer(60.0f, -1.0f);
		}
		/// <summary>
		/// A card book result of Invalid counts as Ok, so only other failures turn the check into
		/// Except. A null callback is skipped.
		/// </summary>
		private static void IAP_CallCheck_Step2(List<ProvideControl.Data> provideList, Action<API_RESULT> callback)
		{
			CardBookControl.RegistWithProvideList(provideList, (result) => {
				switch (result) {
				case API_RESULT.Ok:
				case API_RESULT.Invalid:
					if (callback != null) {
						callback(API_RESULT.Ok);
					}
					break;
				default:
					if (callback != null) {
						callback(API_RESULT.Except);
					}
					break;
				}
			});
		}
		/// <summary>
		/// Maps a server response code to what SSP is told. Any code of 0 or more is Success; -6009
		/// is DuplicateExcept, -6011 is ExceededNumberOfPurchases, and the listed group is
		/// InvalidPurchaseExcept. Any other negative code is NetworkExcept unless forceFinish is
		/// set, which turns it into InvalidPurchaseExcept. Example: -6100 gives NetworkExcept, or
		/// InvalidPurchaseExcept with forceFinish.
		/// </summary>
		private static SSP.Response IAP_ParseCheckCode(int responseCode, bool forceFinish = false)
		{
			if (0 <= responseCode) {
				return SSP.Response.Success;
			}

			switch (responseCode) {
			case -6009:
				return SSP.Response.DuplicateExcept;
			case -6011:
				return SSP.Response.ExceededNumberOfPurchases;
			case -6030:
			case -6027:
			case -6026:
			case -6025:
			case -6024:
			case -6023:
			case -6019:
				return SSP.Response.InvalidPurchaseExcept;
			default:
				if (forceFinish) {
					return SSP.Response.InvalidPurchaseExcept;
				}

				return SSP.Response.NetworkExcept;
			}
		}
		/// <summary>
		/// Translates SSP's final state into IAP_RESULT. For system exceptions it descends into the
		/// exception reason, and for verify failures into the verify reason. An unmatched case at
		/// any level gives Except.
		/// </summary>
		private static IAP_RESULT IAP_ParseResultValue(SSP.Result result)
		{
			switch (result.state) {
			case SSP.ResultState.Success:
				return IAP_RESULT.Ok;
			case SSP.ResultState.Canceled:
				return IAP_RESULT.Cancel;
			case SSP.ResultState.Duplicated:
				return IAP_RESULT.AlreadyReceived;
			case SSP.ResultState.ExceededNumberOfPurchases:
				return IAP_RESULT.ExceededNumberOfPurchases;
			case SSP.ResultState.NetworkExcept:
				return IAP_RESULT.NetworkExcept;
			case SSP.ResultState.InvalidPurchaseExcept:
				return IAP_RESULT.InvalidPurchaseExcept;
			case SSP.ResultState.IapSystemExcept:
				switch (result.iapSystemExceptReason) {
				case SSP.IapSystemExceptReason.Unavailable:
					return IAP_RESULT.IapUnavailableExcept;
				case SSP.IapSystemExceptReason.StoreFailed:
					return IAP_RESULT.IapStoreFailedExcept;
				case SSP.IapSystemExceptReason.VerifyFailed:
					switch (result.verifyFailedReason) {
					case SSP.VerifyFailedReason.BadJson:
						return IAP_RESULT.IapAppleExcept_BadJson;
					case SSP.VerifyFailedReason.BadData:
						return IAP_RESULT.IapAppleExcept_BadData;
					case SSP.VerifyFailedReason.InvalidReceipt:
						return IAP_RESULT.IapAppleExcept_InvalidReceipt;
					case SSP.VerifyFailedReason.InvalidSharedSecretKey:
						return IAP_RESULT.IapAppleExcept_InvalidSharedSecretKey;
					case SSP.VerifyFailedReason.InvalidReceiveServer:
						return IAP_RESULT.IapAppleExcept_InvalidReceiveServer;
					case SSP.VerifyFailedReason.Subscription:
						return IAP_RESULT.IapAppleExcept_Subscription;
					case SSP.VerifyFailedReason.GoogleIabV3AlreadyOwned:
						return IAP_RESULT.IapGoogleExcept_GoogleIabV3AlreadyOwned;
					default:
						return IAP_RESULT.Except;
					}
				}
				// Reached for system-exception reasons other than the three handled above.
				return IAP_RESULT.Except;
			default:
				return IAP_RESULT.Except;
			}
		}
		/// <summary>
		/// Maps each SKU to its code and begin/check pair. Keys must be unique, because PutApiInfo
		/// uses Add, which throws on a SKU that is already present.
		/// </summary>
		private static Dictionary<string, StoreApiInfo> apiInfo = new Dictionary<string, StoreApiInfo>();
		public static void PutApiInfo(string sku, short code, BeginFunc beginFunc, CheckFunc checkFunc)
		{
			apiInfo.Add(sku, new StoreApiInfo () {
				code = code,
				beginFunc = beginFunc,
				checkFunc = checkFunc
			});
		}
		public static void ClearApiInfo()
		{
			apiInfo.Clear();
		}

		/// <summary>
		/// Resumes transactions that SSP still holds. For each one, the SKU selects the registered
		/// calls, a new purchase object ID is obtained, and the receipt is checked as in a normal
		/// purchase. An unregistered SKU closes at once with ApiNotImplementedExcept and code 0.
		/// forceFinish reports unrecognized negative codes as InvalidPurchaseExcept instead of
		/// NetworkExcept.
		/// </summary>
		public static void UpdateIncompleteTransaction(OnPurchaseResultCallback resultCallback, bool forceFinish = false)
		{
			keepProvideList.Clear();
			keepEventList.Clear();
			
			SSP.StartIncompletePurchase(null,
			                            (sku_,
			                             receipt,
			                             extraArgs,
			                             responseCallback,
			                             transactionId,
			                             payload) => {
				StoreApiInfo storeApiInfo;
				if (!apiInfo.TryGetValue(sku_, out storeApiInfo)) {
					IAP_Close(IAP_RESULT.ApiNotImplementedExcept, 0, string.Empty, string.Empty, string.Empty, string.Empty, resultCallback);
					return;
				}
				
				IAP_CallBegin(storeApiInfo.beginFunc, storeApiInfo.code, (purchaseObjectId, errorCode) => {
					if (purchaseObjectId != null) {
						IAP_CallCheck(storeApiInfo.checkFunc, purchaseObjectId.Value, receipt, (responseCode, provideList, events) => {
							if (provideList != null && 0 < provideList.Count) {
								keepProvideList.AddRange(provideList);
							}
							if (events != null && 0 < events.Length) {
								keepEventList.AddRange(events);
							}
							
							var responseValue = IAP_ParseCheckCode(responseCode, forceFinish);
							responseCallback(responseValue, responseCode);
						}, transactionId, payload);
					} else {
						// Unlike a new purchase, a -6011 here is answered to SSP rather than
						// closed directly, so the final result comes through SSP's result
						// callback.
						switch (errorCode) {
						case -6011:
							var responseValue = IAP_ParseCheckCode(errorCode, forceFinish);
							responseCallback(responseValue, errorCode);
							break;
						default:
							IAP_Close(IAP_RESULT.Except, -1, string.Empty, string.Empty, string.Empty, string.Empty, resultCallback);
							break;
						}
					}
				});
			},
			(result) => {
			    var returnValue = IAP_ParseResultValue(result);
				
				Debug.Log("123456789");
				// Only the mapped result and the server code are forwarded here; the transaction
				// details go out as empty strings.
				IAP_Close(returnValue, result.gameServerRespondeCode, string.Empty, string.Empty, string.Empty, string.Empty, resultCallback);
			}, 10.0f, true);
		}
		#region PURCHASE
		/// <summary>
		/// Real-money purchase of a diamond product through the diamond begin and check server
		/// calls.
		/// </summary>
		public static void BuyDiamond(DiamondStoreControl.Data data, OnPurchaseResultCallback callback)
		{
			IAP_StartPurchase(Store.buyDiamondBegin,
			                  Store.buyDiamondCheck,
			                  data.Code,
			                  data.Sku,
			                  callback);
		}
		
		/// <summary>
		/// Same real-money flow for special-store products, using the popup store server calls.
		/// </summary>
		public static void BuySpecial(SpecialStoreControl.Data data, OnPurchaseResultCallback callback)
		{
			IAP_StartPurchase(Store.buyPopupStoreBegin,
			             	  Store.buyPopupStoreCheck,
			                  data.Code,
			                  data.Sku,
			                  callback);
		}
		
		private delegate Client.NetworkHandler buyFunc(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code);
		private delegate Client.NetworkHandler buyFuncAddTutorialStep(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code, TutorialStep step);
		
		/// <summary>
		/// Returns true when the local balance is below price, after reporting the shortage with a
		/// client-side code; the server is then not called. Example: Diamond 50 and price 80 report
		/// CashShortageExcept with -32201.
		/// </summary>
		private static bool BuyPreCheck(int price, CASH_TYPE cashType, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			switch (cashType) {
			case CASH_TYPE.Diamond:
				if (UserControl.Diamond < price) {
					if (callback != null) {
						callback(API_RESULT.CashShortageExcept, -32201, null);
					}
					return true;
				}
				break;
			case CASH_TYPE.RhythmPoint:
				if (UserControl.RhythmPoint < price) {
					if (callback != null) {
						callback(API_RESULT.GoldShortageExcept, -32202, null);
					}
					return true;
				}
				break;
			default:
				break;
			}
			return false;
		}
		/// <summary>
		/// On success, deducts price from the chosen local balance and then registers the provided
		/// items. On failure, maps known server codes to API_RESULT and passes the code along with
		/// a null list.
		/// </summary>
		private static void BuyCallBack(Client.NetworkHandler handle, List<RecentProvide> list, int price, CASH_TYPE cashType, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			if (handle.isSucceed) {
				switch (cashType) {
				case CASH_TYPE.Diamond:
					UserControl.DecreaseDiamond(price);
					break;
				case CASH_TYPE.RhythmPoint:
					UserControl.DecreaseRhythmPoint(price);
					break;
				}
				var provideList = ProvideControl.CreateList(list);
				Buy_Step2(handle.code, provideList, callback);
			} else {
				switch (handle.code) {
				case -6001:
					// 다이아가 부족 합니다. 다이아 삽시다
					if (callback != null) {
						callback(API_RESULT.CashShortageExcept, handle.code, null);
					}
					break;
				case -6004:
					if (callback != null) {
						callback(API_RESULT.GoldShortageExcept, handle.code, null);
					}
					break;
				case -6007:
					if (callback != null) {
						callback(API_RESULT.ItemUpdateExcept, handle.code, null);
					}
					break;
				case -6018:
					if (callback != null) {
						callback(API_RESULT.NotEnoughBuyCountExcept, handle.code, null);
					}
					break;
				default:
					if (callback != null) {
						callback(API_RESULT.Except, handle.code, null);
					}
					break;
				}
			}
		}
		/// <summary>
		/// Overload for server calls that take no tutorial step; the timer defaults to 60.
		/// </summary>
		private static void Buy(buyFunc func, short code, int price, CASH_TYPE cashType, Action<API_RESULT, int, List<ProvideControl.Data>> callback, float timer = 60)
		{
			if (BuyPreCheck(price, cashType, callback)) {
				return;
			}

			func((handle, list) => {
				BuyCallBack(handle, list, price, cashType, callback);
			}, code).setTimer(timer);
		}
		
		/// <summary>
		/// Same as the other overload, but also forwards the tutorial step to the server call.
		/// </summary>
		private static void Buy(buyFuncAddTutorialStep func, short code, int price, CASH_TYPE cashType, Action<API_RESULT, int, List<ProvideControl.Data>> callback, TutorialStep step, float timer = 60)
		{
			if (BuyPreCheck(price, cashType, callback)) {
				return;
			}
			
			func((handle, list) => {
				BuyCallBack(handle, list, price, cashType, callback);
			}, code, step).setTimer(timer);
		}

		/// <summary>
		/// Items reach the caller only after the card book registration returns Ok or Invalid;
		/// otherwise the callback gets Except and no list. The local balance has already been
		/// deducted in either case.
		/// </summary>
		private static void Buy_Step2(int handleCode, List<ProvideControl.Data> provideList, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			CardBookControl.RegistWithProvideList(provideList, (result) => {
				switch (result) {
				case API_RESULT.Ok:
				case API_RESULT.Invalid:
					if (callback != null) {
						callback(API_RESULT.Ok, handleCode, provideList);
					}
					break;
				default:
					if (callback != null) {
						callback(API_RESULT.Except, handleCode, null);
					}
					break;
				}
			});
		}
		
		public static void BuyRhythmPoint(RhythmPointStoreControl.Data data, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			// Rhythm points are bought with diamonds, so the Diamond balance is checked and
			// reduced.
			Buy(Store.buyRhythmPoint, data.Code, data.Price, CASH_TYPE.Diamond, callback);
		}

		public static void BuyHeadphone(HeadphoneStoreControl.Data data, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			Buy(Store.buyHeadphone, data.Code, data.Price, CASH_TYPE.Diamond, callback);
		}

		public static void BuyRecommend(RecommendStoreControl.Data data, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			//use during tutorial
			if (TutorialControl.Step < TutorialStep.TUTORIAL_CARD_GET)
			{
				// Recommended items priced in rhythm points or diamonds are both checked and
				// deducted as Diamond; every other payment type uses RhythmPoint. Before
				// TUTORIAL_CARD_GET, the call also sends that step to the server.
				Buy(Store.buyRecommendItem, data.Code, data.Price, data.PaymentType == ItemCategory.RHYTHM_POINT || data.PaymentType == ItemCategory.DIAMOND ? CASH_TYPE.Diamond : CASH_TYPE.RhythmPoint, callback, TutorialStep.TUTORIAL_CARD_GET);
			}
			else
			{
				Buy(Store.buyRecommendItem, data.Code, data.Price, data.PaymentType == ItemCategory.RHYTHM_POINT || data.PaymentType == ItemCategory.DIAMOND ? CASH_TYPE.Diamond : CASH_TYPE.RhythmPoint, callback);
			}
		}

		public static void BuyCardPack(CardStoreControl.Data data, Action<API_RESULT, int, List<ProvideControl.Data>> callback)
		{
			// Only premium packs cost diamonds; every other pack type is paid with rhythm points.
			Buy(Store.buyCardPack, data.Code, data.Price, data.PaymentType == ItemCategory.CARD_PACK_PREMIUM ? CASH_TYPE.Diamond : CASH_TYPE.RhythmPoint, callback);
		}
		private delegate Client.NetworkHandler sendFunc(Action<Client.NetworkHandler> callback, short code, long targetUserObjectID, string description);
		/// <summary>
		/// Gift sending. It checks the diamond balance locally, and on server success deducts price
		/// from Diamond. Unlike Buy, no item list is returned and only an API_RESULT is reported,
		/// with the same mapping of failure codes.
		/// </summary>
		private static void Send(sendFunc func, short code, int price, long targetUserObjectID, string description, Action<API_RESULT> callback, float timer = 60)
		{
			// # 다이아 없음
			if (UserControl.Diamond < price) {
				// 다이아가 부족 합니다. 다이아 삽시다
				if (callback != null) {
					callback(API_RESULT.CashShortageExcept);
				}
				return;
			}
			func((handle) => {
				if (handle.isSucceed) {
					UserControl.DecreaseDiamond(price);

					if (callback != null) {
						callback(API_RESULT.Ok);
					}
				} else {
					switch (handle.code) {
					case -6001:
						// 다이아가 부족 합니다. 다이아 삽시다
						if (callback != null) {
							callback(API_RESULT.CashShortageExcept);
						}
						break;
					case -6004:
						if (callback != null) {
							callback(API_RESULT.GoldShortageExcept);
						}
						break;
					case -6007:
						if (callback != null) {
							callback(API_RESULT.ItemUpdateExcept);
						}
						break;
					case -6018:
						if (callback != null) {
							callback(API_RESULT.NotEnoughBuyCountExcept);
						}
						break;
					default:
						if (callback != null) {
							callback(API_RESULT.Except);
						}
						break;
					}
				}
			}, code,targetUserObjectID, description).setTimer(timer);
		}

		public static void SendGiftCardPack(short code, int price, long targetUserObjectID, string description, Action<API_RESULT> callback)
		{
			// Store.buyCardPack is bound here through the signature that takes a target user and a
			// description, as sendFunc requires.
			Send(Store.buyCardPack,code, price, targetUserObjectID, description, callback); 
		}

		public static void SendGiftHeadPhone(short code, int price, long targetUserObjectID, string description, Action<API_RESULT> callback)
		{
			Send(Store.buyHeadphone,code, price, targetUserObjectID, description, callback);
		}
		
		public static void SendGiftRhythmPoint(short code, int price, long targetUserObjectID, string description, Action<API_RESULT> callback)
		{
			Send(Store.buyRhythmPoint,code, price, targetUserObjectID, description, callback);
		}
		
		#endregion
		#region EXPAND

		/// <summary>
		/// Only the CARD_INVENTORY_EXPAND payment type deducts diamonds and grows the inventory by
		/// quantity plus bonus. Example: Quantity 10 and BonusQuantity 5 raise both the expand
		/// count and the max count by 15. Any other type reports Ok without local changes, and
		/// every failure code gives Except.
		/// </summary>
		public static void BuyCardInvenExpand(CardInvenExpandStoreControl.Data data, Action<API_RESULT> callback)
		{
			Store.buyInvenExpand((handle) => {
				if (handle.isSucceed) {
					switch (data.PaymentType) {
					case ItemCategory.CARD_INVENTORY_EXPAND:
						UserControl.DecreaseDiamond(data.Price);
						var expandCount = data.Quantity + data.BonusQuantity;
						UserControl.CardInvenExpandCount += expandCount;
						UserControl.CardInvenMaxCount += expandCount;
						break;
					}
					
					if (callback != null) {
						callback(API_RESULT.Ok);
					}
				} else {

					var code = handle.code;
					switch (code) {
					default:
						if (callback != null) {
							callback(API_RESULT.Except);
						}
						break;
					}
				}
			}).setTimer(60);
		}
		#endregion

		/// <summary>
		/// Copies each server purchase count onto the matching event data; codes with no event data
		/// are skipped, and Ok is still reported.
		/// </summary>
		public static void GetPurchaseEvent(Action<API_RESULT> callback)
		{
			Store.getPurchaseEvent((handle, list) => {
				if (handle.isSucceed) {
					foreach (var puchaseStatus in list) {
						var edata = CashPurchaseEventDataControl.GetData(puchaseStatus.code);
						if (edata != null) {
							edata.PaymentCount = puchaseStatus.count;
						}
					}
					
					if (callback != null) {
						callback(API_RESULT.Ok);
					}
				} else {
					
					var code = handle.code;
					switch (code) {
					default:
						if (callback != null) {
							callback(API_RESULT.Except);
						}
						break;
					}
				}
			});
		}

		/// <summary>
		/// Replaces CountMap's contents with the server list while the store is open. When it is
		/// closed, the list is ignored and Ok is still reported. A code repeated in the list would
		/// make Add throw.
		/// </summary>
		public static void GetBuyCount(Action<API_RESULT> callback)
		{
			Store.getBuyCount((handle, list) => {
				if (handle.isSucceed) {
					

					if (CountMap != null) {
						CountMap.Clear();

						foreach (var recommendBuyCount in list) {
							CountMap.Add(recommendBuyCount.code, recommendBuyCount.buyCount);
						}
					}
					
					if (callback != null) {
						callback(API_RESULT.Ok);
					}
				} else {
					
					var code = handle.code;
					switch (code) {
					default:
						if (callback != null) {
							callback(API_RESULT.Except);
						}
						break;
					}
				}
			});
		}

		/// <summary>
		/// A null or empty list fails at once without a server call. Otherwise every product code
		/// is sent. forEach_callback, given an index and a flag, only ever sets IsAvailable to
		/// false and never back to true.
		/// </summary>
		public static void IsAvailablePopupStore(List<SpecialStoreControl.Data> dataList, Action<API_RESULT> callback)
		{
			if (dataList == null || dataList.Count <= 0) {
				if (callback != null) {
					callback(API_RESULT.Except);
				}
				return;
			}

			List<short> codeList = new List<short>();

			for (int i=0; i<dataList.Count; i++) {
				codeList.Add(dataList[i].Code);
			}
			
			
			Action<int, bool> forEach_callback = (index, isAvailable) => {
				if (!isAvailable) {
					dataList[index].IsAvailable = false;
				}
			};
			
			Store.isAvailablePopupStore((handle) => {
				if (handle.isSucceed) {
					if (callback != null) {
						callback(API_RESULT.Ok);
					}
				} else {
					
					var code = handle.code;
					switch (code) {
					default:
						if (callback != null) {
							callback(API_RESULT.Except);
						}
						break;
					}
				}
			}, codeList, forEach_callback);
		}

		
	}
}
