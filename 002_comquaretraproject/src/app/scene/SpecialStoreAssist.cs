/*
 * Shows special-store offer popups one after another and calls the caller's callback when the run
 * ends or there is nothing to offer. One static instance holds that callback. Open replaces the
 * callback, and Close clears the instance, which makes the running coroutine stop without calling
 * back. Start checks availability with the store first. A coroutine then opens a popup for each
 * available entry and waits frame by frame until that popup closes. Each popup preloads its
 * product image and wires detail, buy and warning buttons to nested popups; a purchase result
 * either closes the offer or shows it again.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using Ext.Unity3D.Cdn;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Ext.Async;

namespace com.quaretra.project.app.scene
{
	public class SpecialStoreAssist
	{
		public delegate void CompleteCallback();

		/// <summary>
		/// Close sets this to null, and every cancel signal created here tests that, so all waiting
		/// loops end at their next frame.
		/// </summary>
		private static SpecialStoreAssist Instance = null;

		private CompleteCallback completeCallback = null;

		/// <summary>
		/// An existing instance is reused, so a second Open overwrites any callback still pending;
		/// isTest skips the data list and availability check and shows the entry returned by
		/// Find(0).
		/// </summary>
		public static void Open(CompleteCallback callback = null, bool isTest = false)
		{
			if (Instance == null)
			{
				Instance = new SpecialStoreAssist();
			}

			Instance.completeCallback = callback;

			if (isTest == true)
			{
				Instance.TestStart();
			}
			else
			{
				Instance.Start();
			}
		}

		public static void Close()
		{
			Instance = null;
		}

		private void Complete()
		{
			// Clearing after the call keeps a later Complete on the same instance from firing the
			// callback again until Open sets a new one.
			this.completeCallback?.Invoke(); this.completeCallback = null;
		}

		private void Start()
		{
			List<SpecialStoreControl.Data> dataList = SpecialStoreControl.GetDataList();

			// A null or empty list completes at once, without asking the store.
			if (dataList == null || dataList.Count <= 0)
			{
				this.Complete();

				return;
			}

			StoreControl.IsAvailablePopupStore(dataList, (API_RESULT result) =>
			{
				// Any result other than Ok ends the flow without an offer, and the caller goes on.
				if (result != API_RESULT.Ok) { this.Complete(); return; }

				// The signal reads the static Instance rather than this object, so it reports
				// canceled once Close runs even while this instance still executes.
				CoroutineTaskManager.AddTask(this.OnTask(new CancellableSignal(() =>
				{
					return (Instance == null);
				}), dataList));
			});
		}

		private IEnumerator OnTask(CancellableSignal signal, List<SpecialStoreControl.Data> dataList)
		{
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();

			foreach (var data in dataList)
			{
				// Entries run strictly in order; with three entries where the second is
				// unavailable, the first popup must close before the third opens, and the second
				// is skipped without waiting.
				bool isWait = true;

				if (data.IsAvailable == true)
				{
					this.OpenSpecialStorePopup(data, delegate ()
					{
						isWait = false;

						// Runs when the offer popup closes, whether or not anything was bought.
						data.DayCount++;
						data.ActionCount = 0;
					});
				}
				else
				{
					isWait = false;
				}

				while (isWait == true)
				{
					yield return wfef;

					// A canceled run leaves with yield break, so Complete and the caller's
					// callback are never reached.
					if (CancellableSignal.IsCanceled(signal) == true)
					{
						yield break;
					}
				}
			}

			this.Complete();
		}

		private void TestStart()
		{
			CoroutineTaskManager.AddTask(this.OnTestTask(new CancellableSignal(() =>
			{
				return (Instance == null);
			})));
		}

		private IEnumerator OnTestTask(CancellableSignal signal)
		{
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();
			bool isWait = true;

			SpecialStoreControl.Data data = SpecialStoreControl.Find(0);

			this.OpenSpecialStorePopup(data, delegate ()
			{
				isWait = false;

				data.DayCount++;
				data.ActionCount = 0;
			});

			while (isWait == true)
			{
				yield return wfef;

				if (CancellableSignal.IsCanceled(signal) == true)
				{
					yield break;
				}
			}

			this.Complete();
		}

		private void OpenSpecialStorePopup(SpecialStoreControl.Data data, Action callback)
		{
			// The preload takes a list, so the single product image is wrapped in one.
			List<WWWFile.DownloadPath> dpList = new List<WWWFile.DownloadPath>(); dpList.Add(data.ProductImagePath);

			// The indicator stays up during the preload and is cleared first thing in its
			// completion callback.
			LoadingIndicator.Active();

			AssetControl.PreloadTexture(dpList,
			delegate ()
			{
				LoadingIndicator.Complete();

				SpecialStorePopup.Params param = new SpecialStorePopup.Params();

				param.icon = LocaleControl.GetString(127211001);
				param.title = data.Subject;
				param.message = data.Description;
				param.btnOkText = LocaleControl.GetString(127214001);
				param.itemParam = new SpecialStoreItem.Param();
				param.itemParam.imagePath = data.ProductImagePath;
				// The price symbol and amount are written straight into the item parameters
				// through the out arguments.
				StoreControl.GetLocalizedPriceString(data.Sku, data.Price, out param.itemParam.priceSymbol, out param.itemParam.price);

				param.detailClickedCallback = delegate (SpecialStorePopup pop)
				{
					SoundFx.Play(AssetControl.SOUND_SELECT);
					pop.Hide();
					// The offer popup is hidden while the detail popup is open and shown again
					// when the detail popup closes.
					ViewControl.OpenStoreDetailPopup(data.DetailDescription, delegate () { pop.Show(); });
				};

				param.buyClickedCallback = delegate (SpecialStorePopup storePopup)
				{
					storePopup.Hide();

					// The third delegate sets up the buy popup's price and detail button; the
					// fourth handles its button result.
					ViewControl.OpenStoreBuyPopup(StoreBuyPopup.TYPE.Special, data.ProductImagePath, false,
					delegate (StoreBuyPopup.Params extraParam)
					{
						StoreControl.GetLocalizedPriceString(data.Sku, data.Price, out extraParam.priceSymbol, out extraParam.price);
						extraParam.detailClickedCallback = delegate (StoreBuyPopup pop)
						{
							SoundFx.Play(AssetControl.SOUND_SELECT);
							pop.Hide();
							ViewControl.OpenStoreDetailPopup(data.DetailDescription, delegate () { pop.Show(); });
						};
					},
					delegate (Popup pop, Popup.Result btn)
					{
						if (btn.isOk == true)
						{
							LoadingIndicator.Active();

							StoreControl.BuySpecial(data, delegate (StoreControl.IAP_RESULT result, int responseCode, List<ProvideControl.Data> provideList, short[] events, string transactionId, string skuDetail, string purchaseData, string dataSignature)
							{
								LoadingIndicator.Complete();

								if (result == StoreControl.IAP_RESULT.Ok)
								{
									TapjoyContentsControl.SendProvideList(provideList, "event", data.AnalyticsData);
									string buyName = string.Format("{0}_buy", data.AnalyticsData);
									TapjoyControl.TrackEvent("01_economy", "10_popupStore", null, null, buyName, 1L, null, 0L, null, 0L);
									TapjoyControl.TrackPurchaseInGooglePlayStore(skuDetail, purchaseData, dataSignature, null);
									// Only a successful purchase sends the provide list and
									// tracking events and marks the entry unavailable.
									data.IsAvailable = false;
								}

								// This runs for every result; only Ok closes the store
								// popup, and any other result shows it again.
								this.DoBuyIAPResult(storePopup, result, responseCode, provideList, false);
							});
						}
						else
						{
							// Cancelling the buy popup returns to the offer.
							storePopup.Show();
						}
					});
				};

				param.warningConfirmCallback = delegate (SpecialStorePopup storePopup)
				{
					this.OpenWarningPopup(storePopup);
				};

				string openName = string.Format("{0}_open", data.AnalyticsData);
				TapjoyControl.TrackEvent("01_economy", "10_popupStore", "event", null, openName, 1L, null, 0L, null, 0L);

				Popup.Open("Custom/Popup_Store_Special", param,
				delegate (Popup pop, Popup.Result btn)
				{
					// Every close of the offer popup lands here, and in the coroutine this
					// callback ends the wait.
					callback?.Invoke();
				}, null);
			});
		}

		private void OpenWarningPopup(SpecialStorePopup storePopup)
		{
			Popup.Params param = new Popup.Params();

			param.icon = LocaleControl.GetString(127221001);
			param.title = LocaleControl.GetString(127222001);
			param.messageList = new string[]
			{
				LocaleControl.GetString(127223001),
				LocaleControl.GetString(127223002)
			};
			param.btnOkText = LocaleControl.GetString(127224001);
			param.btnCancelText = LocaleControl.GetString(127224002);

			// The store popup is hidden under the warning and always shown again afterwards; Ok
			// then closes it.
			storePopup.Hide();

			Popup.Open("Custom/Popup_Store_Special_Warning", param,
			delegate (Popup pop, Popup.Result btn)
			{
				storePopup.Show();
				if (btn.isOk == true) { storePopup.Close(); }
			}, null);
		}

		/// <summary>
		/// Plays the purchase-done popup, then the result popup. On success, a player who is not a
		/// regular member goes through sign-up before the offer popup is shown and closed, and a
		/// regular member's popup is closed right away. Any other result only shows the offer popup
		/// again.
		/// </summary>
		private void DoBuyIAPResult(Popup popup, StoreControl.IAP_RESULT result, int responseCode, List<ProvideControl.Data> provideList, bool isCard = false)
		{
			ViewControl.PlayPurchaseDonePopup(provideList, delegate ()
			{
				ViewControl.OpenInAppPurchaseResultPopup(result, responseCode, delegate (bool isOk)
				{
					if (result == StoreControl.IAP_RESULT.Ok)
					{
						if (LoginControl.IsRegularMember == false)
						{
							popup.Hide();

							SignUpAssist.Open(delegate (bool isSignUp)
							{
								popup.Show();
								popup.Close();
							});
						}
						else
						{
							popup.Show();
							popup.Close();
						}
					}
					else
					{
						popup.Show();
					}
				});
			}, isCard);
		}
	}
}
