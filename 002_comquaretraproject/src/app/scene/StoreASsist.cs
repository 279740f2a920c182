/*
 * Drives the in-game store popup. On open, a single shared instance preloads the product images
 * from the five store display lists and the inventory-expansion map, then opens the popup and
 * hands it callbacks. The popup calls those callbacks to build each tab's rows, refresh countdowns
 * and offer-wall state, and dispatch taps. Each tap handler follows the same path: preload the
 * confirm image, hide the store, open a buy popup, and on OK run the matching StoreControl
 * purchase. It then sends tracking and reports through DoBuyResult or DoBuyIAPResult, which show
 * result popups and bring the store back. Two static offer-wall flags are set while diamond rows
 * are built, are read by diamondUpdate, and are cleared by Open.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.scene {
	/// <summary>
	/// Keeps no list copies of its own. Every handler reads the static store controls at the moment
	/// it runs, so a tap uses the list as it is then, not as it was when the tab was built.
	/// </summary>
	public class StoreAssist {
		/// <summary>
		/// Compared with a diamond row's AnalyticsData. Only an offer-wall code row carrying this
		/// value is listed in the diamond tab, and tapping it opens the offer wall.
		/// </summary>
		private const string Analytics_Data_Tapjoy_Offer_Wall_Code = "shop_ad";
		/// <summary>
		/// The three codes that IsCodeOfferWall treats as offer-wall slots. Rows with these codes
		/// are priced "Free" and never go through the store purchase.
		/// </summary>
		private const int Code_Data_Tapjoy_Offer_Wall_Reservation_UNITY_ID = 0;
		private const int Code_Data_Tapjoy_Offer_Wall_Reservation_IOS_ID = 6;
		private const int Code_Data_Tapjoy_Offer_Wall_Reservation_ANDROID_ID = 12;
		public delegate void CompleteCallback(bool isOk, string nickname);
		/// <summary>
		/// Created lazily by Open and dropped by Close. The popup's delegates capture the instance,
		/// so a popup that is already open keeps calling into it after Close.
		/// </summary>
		private static StoreAssist Instance = null;

		private StoreAssist.CompleteCallback completeCallback;

		/// <summary>
		/// Set by GetDiamondParams when it meets the offer-wall row; while false, diamondUpdate
		/// does nothing.
		/// </summary>
		private static bool isTapjoyOfferWall;
		/// <summary>
		/// True while the offer-wall placement request has not succeeded, meaning the row was left
		/// out and the diamond tab needs one more reload once it is ready.
		/// </summary>
		private static bool reMakeTapjoyOfferWallFlg;

		/// <summary>
		/// Reuses an existing instance. Both flags are cleared after Start has been called and are
		/// set again the next time GetDiamondParams runs.
		/// </summary>
		public static void Open (StorePopup.TYPE type, System.Action callback = null) {
			if (StoreAssist.Instance == null) {
				StoreAssist.Instance = new StoreAssist ();
			}
			StoreAssist.Instance.Start (type, callback);
			isTapjoyOfferWall = false;
			reMakeTapjoyOfferWallFlg = false;
		}

		/// <summary>
		/// Only drops the shared reference; popups already open are untouched, and the next Open
		/// creates a fresh instance.
		/// </summary>
		public static void Close () {
			Instance = null;
		}

		/// <summary>
		/// Collects every image the tabs will show, so the popup opens with its textures loaded.
		/// Null rows are skipped in every list. The collected paths then go to OpenStorePopup.
		/// </summary>
		private void Start (StorePopup.TYPE type, System.Action callback) {
			System.DateTime now = TimeControl.CurrentTime;
			// レコメンドパスをプリロード
			System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> list = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
			for (int i = 0; i < RecommendStoreControl.DisplayList.Count; i++) {
				RecommendStoreControl.Data data = RecommendStoreControl.DisplayList [i];
				if (data != null) {
					AssetControl.AddPathSafe (list, data.ProductImagePath);
				}
			}
			// ダイヤモンドパスをプリロード
			for (int i = 0; i < DiamondStoreControl.DisplayList.Count; i++) {
				DiamondStoreControl.Data data = DiamondStoreControl.DisplayList [i];
				if (data != null) {
					// For a diamond row inside an event, only the first event valid at now
					// contributes its image, and a null event image adds nothing. Outside an
					// event, the row's own image is added.
					bool isEvent = data.IsEvent (now);
					if (isEvent) {
						CashPurchaseEventDataControl.Data[] events = data.Events;
						if (events != null) {
							for (int j = 0; j < events.Length; j++) {
								CashPurchaseEventDataControl.Data cashEvent = events [j];
								if (cashEvent.IsValid (now)) {
									if (cashEvent.ProductImagePath != null) {
										AssetControl.AddPathSafe (list, cashEvent.ProductImagePath);
									}
									break;
								}
							}
						}
					} else {
						AssetControl.AddPathSafe (list, data.ProductImagePath);
					}
				}
			}
			// リズムポイントパスをプリロード
			for (int i = 0; i < RhythmPointStoreControl.DisplayList.Count; i++) {
				RhythmPointStoreControl.Data data = RhythmPointStoreControl.DisplayList [i];
				if (data != null) {
					AssetControl.AddPathSafe (list, data.ProductImagePath);
				}
			}
			// ヘッドフォンパスをプリロード
			for (int i = 0; i < HeadphoneStoreControl.DisplayList.Count; i++) {
				HeadphoneStoreControl.Data data = HeadphoneStoreControl.DisplayList [i];
				if (data != null) {
					AssetControl.AddPathSafe (list, data.ProductImagePath);
				}
			}
			// カードパックパスをプリロード
			for (int i = 0; i < CardStoreControl.DisplayList.Count; i++) {
				CardStoreControl.Data data = CardStoreControl.DisplayList [i];
				if (data != null) {
					AssetControl.AddPathSafe (list, data.ProductImagePath);
				}
			}
			// 最後に拡張パスをプリロード
			foreach (CardInvenExpandStoreControl.Data data in CardInvenExpandStoreControl.Map.Values) {
				if (data != null) {
					AssetControl.AddPathSafe (list, data.ProductImagePath);
				}
			}
			// ストアパネルを生成
			this.OpenStorePopup (list, type, callback);
		}

		/// <summary>
		/// Shows the loading indicator until PreloadTexture calls back, then builds the popup
		/// parameters. The popup receives functions rather than data: it calls the Get*Params
		/// methods to fill tabs and Update/diamondUpdate to refresh, so the lists are read when
		/// displayed.
		/// </summary>
		private void OpenStorePopup (System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths, StorePopup.TYPE type, System.Action callback) {
			// ロード中
			LoadingIndicator.Active ();
			// 画像テクスチャをプリロードする
			AssetControl.PreloadTexture (paths, () => {
				// ローディングを非アクティブ
				LoadingIndicator.Complete ();

				StorePopup.Params extraParams = new StorePopup.Params ();
				extraParams.icon = LocaleControl.GetString (60101001);
				extraParams.title = LocaleControl.GetString (60102001);	// ショップ
				extraParams.message = LocaleControl.GetString (62503014);

				// 現在のタイプ
				extraParams.type = type;
				// メニュー
				extraParams.menuTitleArray = new string[] {
					LocaleControl.GetString(62503009), // おすすめ
					LocaleControl.GetString(62503001), // ダイヤモンド
					LocaleControl.GetString(62503002), // リズムポイント
					LocaleControl.GetString(62503003), // ヘッドホン
					LocaleControl.GetString(62503004), // カードパック
					LocaleControl.GetString(62503005)  // ふくろ拡張
				};
				// 更新関数を渡す
				extraParams.updateCallback = this.Update;
				// ダイヤモンド更新関数を渡す
				extraParams.diamondUpdateCallback = this.diamondUpdate;
				// レコメンドの受け渡し
				extraParams.recommendParamsFunc = this.GetRecommendParams;
				// ダイヤの受け渡し
				extraParams.diamondParamsFunc = this.GetDiamondParams;
				// リズムポイントの受け渡し
				extraParams.rhythmPointParamsFunc = this.GetRhythmPointParams;
				// ヘッドホンの受け渡し
				extraParams.headphoneParamsFunc = this.GetHeadphoneParams;
				// カードパックの受け渡し
				extraParams.cardPackParamsFunc = this.GetCardPackParams;
				// ふくろ拡張の受け渡し
				extraParams.invenExpandParamsFunc = this.GetInvenExpandParam;
				// レコメンド詳細押下時イベント
				extraParams.recommendDetailClickedCallback = this.OnRecommendDetail;
				// ショップのアイテムクリック時イベント
				extraParams.itemClickedCallback = (storePopup, index, itemType) => {
					// Routes a tap to the handler for the tab it came from. The index is used
					// directly as a position in that tab's display list; the inventory-expansion
					// handler ignores it and picks its tier from the user's expansion count.
					switch (itemType) {
					case StorePopup.TYPE.Recommend:
						this.OnBuyRecommend (storePopup, index);
						break;
					case StorePopup.TYPE.Diamond:
						this.OnBuyDiamond (storePopup, index);
						break;
					case StorePopup.TYPE.RhythmPoint:
						this.OnBuyRhythmPoint (storePopup, index);
						break;
					case StorePopup.TYPE.Headphone:
						this.OnBuyHeadphone (storePopup, index);
						break;
					case StorePopup.TYPE.CardPack:
						this.OnBuyCardPack (storePopup, index);
						break;
					case StorePopup.TYPE.InvenExpand:
						this.OnBuyInvenExpand (storePopup, index);
						break;
					}
				};

				// OpenStorePopup
				Popup.Open ("Custom/Popup_Store", extraParams, (pop, btn) => {
					// コールバック関数の実行
					if (callback != null) {
						// Runs the caller's optional action once the store popup reports closing.
						callback ();
					}
				});
			});
		}

		/// <summary>
		/// Refreshes the recommend countdown labels. When RecommendStoreControl reports the list
		/// needs updating, the list is rebuilt and the popup reloads instead. Otherwise store item
		/// i is paired with DisplayList[i], and items past the list's end are left alone.
		/// </summary>
		private void Update (StorePopup storePopup, System.Collections.Generic.List<StoreItem> storeItems) {
			// レコメンドの残り時間
			if (RecommendStoreControl.IsUpdateDisplayList ()) {
				RecommendStoreControl.UpdateDisplayList ();
				storePopup.SetCurrentItems ();
			} else {
				System.DateTime now = TimeControl.CurrentTime;
				for (int i = 0; i < storeItems.Count; i++) {
					var recommend = storeItems[i] as RecommendStoreItem;
					if (i < RecommendStoreControl.DisplayList.Count) {
						RecommendStoreControl.Data data = RecommendStoreControl.DisplayList [i];
						if (data != null) {
							System.TimeSpan timeSpan = data.DisplayTerm.EndAt - now;
							// 日-時間-或いは時間-分-或いは分-秒で表記  残り1日xx:xx
							string timeRemaining = string.Empty;
							// Picks the coarsest unit that is at least 1. For example, 1 day 3 h
							// 20 min formats the day/hour string with 1 and 3; 2 h 5 min gives
							// hours/minutes 2 and 5; 45 min 10 s gives minutes/seconds 45 and 10.
							// A past end time also falls to the last branch.
							if (1 <= timeSpan.TotalDays) {
								timeRemaining = string.Format (LocaleControl.GetString (62503015), timeSpan.Days, timeSpan.Hours);
							} else if (1 <= timeSpan.TotalHours) {
								timeRemaining = string.Format (LocaleControl.GetString (62503016), timeSpan.Hours, timeSpan.Minutes);
							} else {
								timeRemaining = string.Format (LocaleControl.GetString (62503017), timeSpan.Minutes, timeSpan.Seconds);
							}
							recommend.RefreshRemainingTime (timeRemaining);
							// レコメンドの表示切り替え
							if (timeSpan.TotalSeconds <= 0) {
								RecommendStoreControl.UpdateDisplayList ();
								storePopup.SetCurrentItems ();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only after GetDiamondParams has seen the offer-wall row. While the placement is not
		/// ready, the current items reload on every call. Once it is ready, a reload happens only
		/// while reMakeTapjoyOfferWallFlg is still set, and GetDiamondParams clears that flag when
		/// it sees the placement ready.
		/// </summary>
		private void diamondUpdate (StorePopup storePopup) {	

			// タップジョイオファーウォールの受注イベント待ち
			if (StoreAssist.isTapjoyOfferWall) {
				if (!TapjoyControl.IsPlacementRequestSuccessed ("OfferWallPlacement")) {
					storePopup.SetCurrentItems ();
				} else {
					if (StoreAssist.reMakeTapjoyOfferWallFlg) {
						storePopup.SetCurrentItems ();
					}
				}
			}
		}

		/// <summary>
		/// Ignores an index past the list, a null row, or a row without a description. The store is
		/// hidden while the detail popup is up and shown again when it closes.
		/// </summary>
		private void OnRecommendDetail (StorePopup storePopup, int index) {
			if (RecommendStoreControl.DisplayList.Count <= index) {return;}
			RecommendStoreControl.Data data = RecommendStoreControl.DisplayList [index];
			if (data == null || string.IsNullOrEmpty (data.Description)) {return;}
			// 決定(SE)
			SoundFx.Play (AssetControl.SOUND_SELECT);
			storePopup.Hide ();
			ViewControl.OpenStoreDetailPopup (data.Description, () => {
				storePopup.Show ();
			});
		}

		/// <summary>
		/// Preloads the small image, hides the store and opens the confirm popup. On OK it buys
		/// through StoreControl; on cancel it shows the store again. Success and failure both
		/// rebuild the recommend list and reload the popup before DoBuyResult reports.
		/// </summary>
		private void OnBuyRecommend  (StorePopup storePopup, int index) {
			if (RecommendStoreControl.DisplayList.Count <= index) {return;}
			RecommendStoreControl.Data data = RecommendStoreControl.DisplayList [index];
			if (data == null) {return;}
			// 決定(SE)
			SoundFx.Play (AssetControl.SOUND_SELECT);
			// ウインドウを閉じる
			System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
			AssetControl.AddPathSafe (paths, data.ProductSmallImagePath);
			AssetControl.PreloadTexture (paths, () => {
				storePopup.Hide ();
				// ショップの確認画面を開く
				ViewControl.OpenStoreBuyPopup (StoreBuyPopup.TYPE.Recommend, data.ProductSmallImagePath, false, (extraParams) => {
					extraParams.isGift = false;
					extraParams.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
					// The detail button hides the confirm popup under the description popup and
					// restores it on close.
					extraParams.detailClickedCallback = (pop) => {
						// 決定(SE)
						SoundFx.Play (AssetControl.SOUND_SELECT);
						pop.Hide ();
						ViewControl.OpenStoreDetailPopup (data.Description, () => {
							pop.Show ();
						});
					};
				}, (pop, btn) => {
					// OK
					if (btn.isOk == true) {
						// ロード中を開く
						LoadingIndicator.Active ();
						StoreControl.BuyRecommend (data, (result, responseCode, provideList) => {
							// ローディングを非表示
							LoadingIndicator.Complete ();
							// 購入成功
							if (result == API_RESULT.Ok) {
								// 購入回数カウントアップ
								if (StoreControl.CountMap.ContainsKey (data.Code) == true) {
									StoreControl.CountMap [data.Code]++;
								} else {
									StoreControl.CountMap.Add (data.Code, 0);
									StoreControl.CountMap [data.Code]++;
								}
								// Tapjoy Send
								TapjoyContentsControl.SendProvideList (provideList, "event", data.AnalyticsData);
								// PaymentType 1 or 2 is tracked as diamond use; any other value is
								// tracked as rhythm point use.
								if ((int)data.PaymentType == 1 || (int)data.PaymentType == 2) {
									// Diamond
									TapjoyControl.TrackEvent (
										"01_economy",
										"05_useDiamond",
										"event",
										null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
									);
								} else {
									// RhythmPoint
									TapjoyControl.TrackEvent (
										"01_economy",
										"02_useRhythmPoint",
										"event",
										null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
									);
								}
								// AdjustSDK
								AdjustControl.TrackEvent ("ADJUST_EVENT_TOKEN_RECOMMEND");
								// レコメンド表示切り替え
								RecommendStoreControl.UpdateDisplayList ();
								// The reload comes before DoBuyResult, so the store is already
								// refreshed when the result popup hands control back to it.
								storePopup.SetCurrentItems ();
								// 購入成功処理
								this.DoBuyResult (storePopup, API_RESULT.Ok, provideList);
								// 購入失敗
							} else {
								// レコメンド表示切り替え
								RecommendStoreControl.UpdateDisplayList ();
								storePopup.SetCurrentItems ();
								// 各リトライ処理結果
								this.DoBuyResult (storePopup, result, provideList);
							}
						});
						// キャンセル
					} else {
						storePopup.Show ();
					}
				}
				);
			});
		}

		/// <summary>
		/// Offer-wall rows skip the purchase: the row with the offer-wall analytics value opens the
		/// offer wall, and any other offer-wall code row does nothing. Other rows go through
		/// StoreControl.BuyDiamond, and the result goes to DoBuyIAPResult along with the response
		/// code.
		/// </summary>
		private void OnBuyDiamond  (StorePopup storePopup, int index) {
			if (DiamondStoreControl.DisplayList.Count <= index) {return;}
			DiamondStoreControl.Data data = DiamondStoreControl.DisplayList [index];
			if (data == null) {return;}
			if (IsCodeOfferWall (data.Code)) {
				if (data.AnalyticsData == StoreAssist.Analytics_Data_Tapjoy_Offer_Wall_Code) {
					this.OpenOfferWall ();
				}
			
			} else {
			
				System.DateTime now = TimeControl.CurrentTime;
				// 決定(SE)
				SoundFx.Play (AssetControl.SOUND_SELECT);
				// ウインドウを閉じる
				System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
				AssetControl.AddPathSafe (paths, data.ProductImagePath);
				AssetControl.PreloadTexture (paths, () => {
					// 商品のイメージ
					Ext.Unity3D.Cdn.WWWFile.DownloadPath imagePath = data.ProductImagePath;
					// isEvent is taken once, with the time of the tap, and reused after the
					// purchase for the tracking label.
					bool isEvent = data.IsEvent (now);
					if (isEvent && data.Events != null) {
						for (int i = 0; i < data.Events.Length; i++) {
							CashPurchaseEventDataControl.Data cashEvent = data.Events [i];
							if (cashEvent.IsValid (now)) {
								// Only the first event valid at now is considered. If its image
								// path's string form is empty, the row's own image is kept.
								if (!string.IsNullOrEmpty (cashEvent.ProductImagePath.ToString ())) {
									imagePath = cashEvent.ProductImagePath;
								}
								break;
							}
						}
					}
					storePopup.Hide ();
					// ショップの確認画面を開く
					ViewControl.OpenStoreBuyPopup (StoreBuyPopup.TYPE.Diamond, imagePath, true, (extraParams) => {
						extraParams.isGift = false;
						// 価格の指定
						StoreControl.GetLocalizedPriceString (data.Sku, data.Price, out extraParams.priceSymbol, out extraParams.price);
					}, (pop, btn) => {
						// OK
						if (btn.isOk == true) {
							// ロード中を開く
							LoadingIndicator.Active ();
							// 取引開始
							StoreControl.BuyDiamond (data, (result, responseCode, provideList, events, transactionId, skuDetail, purchaseData, dataSignature) => {
								// ローディングを非表示
								LoadingIndicator.Complete ();
								// Success
								if (result == StoreControl.IAP_RESULT.Ok) {
									// 購入処理
									data.OnPurchase (events);

									// The tracking label is "event" when an event was running at
									// tap time and "normal" otherwise.
									string ev = isEvent ? "event" : "normal";
									// Tapjoy Send
									TapjoyContentsControl.SendProvideList (provideList, ev, data.AnalyticsData);

									UnityEngine.Debug.Log ("TapjoyControl.TrackPurchaseInGooglePlayStore:skuDetail" + skuDetail);
									TapjoyControl.TrackPurchaseInGooglePlayStore (skuDetail, purchaseData, dataSignature, null);

									// AdjustSDK
									AdjustControl.TrackDiamondEvent (data.CurrencyCode, data.Price);

								}
								// ダイヤ表示切り替え
								storePopup.SetCurrentItems ();
								// 購入成功処理
								this.DoBuyIAPResult (storePopup, result, responseCode, provideList);
							});
						} else {
							// ダイヤ表示切り替え
							storePopup.Show ();
							storePopup.SetCurrentItems ();
						}
					}
					);
				});
			}
		}

		/// <summary>
		/// Same confirm-and-buy flow as the other handlers, plus a gift button that opens
		/// StoreSendAssist for this product. The send flow's callback closes the assist and the
		/// send popup, and on a currency shortage switches the store to the diamond tab.
		/// </summary>
		private void OnBuyRhythmPoint  (StorePopup storePopup, int index) {
			if (RhythmPointStoreControl.DisplayList.Count <= index) {return;}
			RhythmPointStoreControl.Data data = RhythmPointStoreControl.DisplayList [index];
			if (data == null) {return;}
			// 決定(SE)
			SoundFx.Play (AssetControl.SOUND_SELECT);
			// ウインドウを閉じる
			System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
			AssetControl.AddPathSafe (paths, data.ProductImagePath);
			AssetControl.PreloadTexture (paths, () => {
				storePopup.Hide ();
				// ショップの確認画面を開く
				ViewControl.OpenStoreBuyPopup (StoreBuyPopup.TYPE.RhythmPoint, data.ProductImagePath, true, (extraParams) => {
					extraParams.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
					extraParams.isGift = true;
					extraParams.giftClickedCallback = (pop) => {
						// 決定(SE)
						SoundFx.Play (AssetControl.SOUND_SELECT);
						pop.Hide ();
						StoreSendAssist.Open (
							StoreSendPopup.TYPE.RhythmPoint,
							data.ProductImagePath,
							data.Code, data.Price, data.Index, data.Quantity, data.EventCode, data.AnalyticsData,
							(isShortage) => {
								// Assistを破棄
								StoreSendAssist.Close ();
								// 転送画面を閉じる
								pop.Close ();
								// 不足していたら表示をダイヤの画面に切り替える
								if (isShortage) {
									storePopup.SetState (StorePopup.TYPE.Diamond);
								}
							}
						);
					};
				}, (pop, btn) => {
					// OK
					if (btn.isOk == true) {
						// ロード中を開く
						LoadingIndicator.Active ();
						// 取引開始
						StoreControl.BuyRhythmPoint (data, (result, responseCode, provideList) => {
							// ローディングを非表示
							LoadingIndicator.Complete ();
							// 購入成功
							if (result == API_RESULT.Ok) {
								// EventCode "1" labels tracking "event"; "0" and any other value
								// stay "normal". This purchase is then tracked under the
								// diamond-use event.
								string ev = "normal";
								switch (data.EventCode) {
								case "0":
									ev = "normal";
									break;
								case "1":
									ev = "event";
									break;
								}
								// Tapjoy Send
								TapjoyContentsControl.SendProvideList (provideList, ev, data.AnalyticsData);
								// Diamond
								TapjoyControl.TrackEvent (
									"01_economy",
									"05_useDiamond",
									ev,
									null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
								);
								// AdjustSDK
								AdjustControl.TrackEvent ("ADJUST_EVENT_TOKEN_RHYTHM_POINT");
							}
							// 購入成功処理
							this.DoBuyResult (storePopup, result, provideList);
						});
					} else {
						storePopup.Show ();
					}
				}
				);
			});
		}

		/// <summary>
		/// Follows OnBuyRhythmPoint step for step. Only the product list, buy call, send type and
		/// tracking token differ.
		/// </summary>
		private void OnBuyHeadphone  (StorePopup storePopup, int index) {
			if (HeadphoneStoreControl.DisplayList.Count <= index) {return;}
			HeadphoneStoreControl.Data data = HeadphoneStoreControl.DisplayList [index];
			if (data == null) {return;}
			// 決定(SE)
			SoundFx.Play (AssetControl.SOUND_SELECT);
			// ウインドウを閉じる
			System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
			AssetControl.AddPathSafe (paths, data.ProductImagePath);
			AssetControl.PreloadTexture (paths, () => {
				storePopup.Hide ();
				// ショップの確認画面を開く
				ViewControl.OpenStoreBuyPopup (StoreBuyPopup.TYPE.Headphone, data.ProductImagePath, true, (extraParams) => {
					extraParams.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
					extraParams.isGift = true;
					extraParams.giftClickedCallback = (pop) => {
						// 決定(SE)
						SoundFx.Play (AssetControl.SOUND_SELECT);
						pop.Hide ();
						StoreSendAssist.Open (
							StoreSendPopup.TYPE.Headphone,
							data.ProductImagePath,
							data.Code, data.Price, data.Index, data.Quantity, data.EventCode, data.AnalyticsData,
							(isShortage) => {
								// Assistを破棄
								StoreSendAssist.Close ();
								// 転送画面を閉じる
								pop.Close ();
								// 不足していたら表示をダイヤの画面に切り替える
								if (isShortage) {
									storePopup.SetState (StorePopup.TYPE.Diamond);
								}
							}
						);
					};
				}, (pop, btn) => {
					// OK
					if (btn.isOk == true) {
						// ロード中を開く
						LoadingIndicator.Active ();
						// 取引開始
						StoreControl.BuyHeadphone (data, (result, responseCode, provideList) => {
							// ローディングを非表示
							LoadingIndicator.Complete ();
							// 購入成功
							if (result == API_RESULT.Ok) {
								string ev = "normal";
								switch (data.EventCode) {
								case "0":
									ev = "normal";
									break;
								case "1":
									ev = "event";
									break;
								}
								// Tapjoy Send
								TapjoyContentsControl.SendProvideList (provideList, ev, data.AnalyticsData);
								// Diamond
								TapjoyControl.TrackEvent (
									"01_economy",
									"05_useDiamond",
									ev,
									null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
								);
								// AdjustSDK
								AdjustControl.TrackEvent("ADJUST_EVENT_TOKEN_HEADPHONE");
							}
							// 購入成功処理
							this.DoBuyResult (storePopup, result, provideList);
						});
					} else {
						storePopup.Show ();
					}
				}
				);
			});						
		}

		/// <summary>
		/// Like the rhythm point flow, plus a card-capacity check before buying. It also passes
		/// true to DoBuyResult, which forwards it to the done presentation.
		/// </summary>
		private void OnBuyCardPack  (StorePopup storePopup, int index) {
			if (CardStoreControl.DisplayList.Count <= index) {return;}
			CardStoreControl.Data data = CardStoreControl.DisplayList [index];
			if (data == null) {return;}
			// 決定(SE)
			SoundFx.Play (AssetControl.SOUND_SELECT);
			// ウインドウを閉じる
			System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
			AssetControl.AddPathSafe (paths, data.ProductImagePath);
			AssetControl.PreloadTexture (paths, () => {
				storePopup.Hide ();
				// ショップの確認画面を開く
				ViewControl.OpenStoreBuyPopup (StoreBuyPopup.TYPE.CardPack, data.ProductImagePath, true, (extraParams) => {
					extraParams.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
					// Only premium packs enable the gift button, and only normal packs set
					// isNormal.
					extraParams.isGift = (data.PaymentType == ItemCategory.CARD_PACK_PREMIUM) ? true : false;
					extraParams.giftClickedCallback = (pop) => {
						// 決定(SE)
						SoundFx.Play (AssetControl.SOUND_SELECT);
						pop.Hide ();
						StoreSendAssist.Open (
							StoreSendPopup.TYPE.CardPack,
							data.ProductImagePath,
							data.Code, data.Price, data.Index, data.Quantity, data.EventCode, data.AnalyticsData,
							(isShortage) => {
								// Assistを破棄
								StoreSendAssist.Close ();
								// 転送画面を閉じる
								pop.Close ();
								// 不足していたら表示をダイヤの画面に切り替える
								if (isShortage) {
									storePopup.SetState (StorePopup.TYPE.Diamond);
								}
							}
						);
					};
					extraParams.isNormal = (data.PaymentType == ItemCategory.CARD_PACK_NORMAL) ? true : false;
					extraParams.isReflection = true;
					extraParams.packIndex = data.Index;
				}, (pop, btn) => {
					// OK
					if (btn.isOk == true) {
						// 購入時にインベントリが空いているかの判定
						int assumeGetAfter = data.Quantity + data.BonusQuantity;
						if (UserControl.CardInvenMaxCount < InventoryControl.CardMap.Count + assumeGetAfter) {
							ViewControl.OpenBuyFailedByInvenFullPopup (() => {
								storePopup.Show ();
								storePopup.SetState (StorePopup.TYPE.InvenExpand);
							});
							// 以降処理なし
							return;
						}
						// ロード中を開く
						LoadingIndicator.Active ();
						// 取引開始
						StoreControl.BuyCardPack (data, (result, responseCode, provideList) => {
							// ローディングを非表示
							LoadingIndicator.Complete ();
							// 購入成功
							if (result == API_RESULT.Ok) {
								string ev = "normal";
								switch (data.EventCode) {
								case "0":
									ev = "normal";
									break;
								case "1":
									ev = "event";
									break;
								}
								// Premium packs are tracked as diamond use; every other pack type
								// is tracked as rhythm point use.
								if (data.PaymentType == ItemCategory.CARD_PACK_PREMIUM) {
									// Diamond
									TapjoyControl.TrackEvent (
										"01_economy",
										"05_useDiamond",
										ev,
										null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
									);
								} else {
									// RhythmPoint
									TapjoyControl.TrackEvent (
										"01_economy",
										"02_useRhythmPoint",
										ev,
										null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
									);
								}
								// AdjustSDK
								AdjustControl.TrackEvent("ADJUST_EVENT_TOKEN_CARD_PACK");

							}
							// 購入成功処理
							this.DoBuyResult (storePopup, result, provideList, true);
						});
					} else {
						storePopup.Show ();
					}
				}
				);
			});
		}

		/// <summary>
		/// Picks the next expansion tier from the user's expansion count. When that count equals
		/// maximum minus initial capacity, the first tier is used for its image and the price shows
		/// the MAX label. The buy is refused before any server call if it would pass the maximum,
		/// or if a diamond-paid tier costs more than the diamonds held.
		/// </summary>
		private void OnBuyInvenExpand (StorePopup storePopup, int index) {

			CardInvenExpandStoreControl.Data data;
			bool isPriceMax = false;
			if (UserControl.CardInvenExpandCount == UserControl.MaxCardInvenExpandCount - UserControl.InitMaxCardInvenCount) {
				isPriceMax = true;
				data = CardInvenExpandStoreControl.First;
			} else {
				data = CardInvenExpandStoreControl.Find (UserControl.CardInvenExpandCount);
			}
			// No tier for the current count means the tap is ignored.
			if (data == null) {return;}
			// 決定(SE)
			SoundFx.Play (AssetControl.SOUND_SELECT);
			// ウインドウを閉じる
			System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new System.Collections.Generic.List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> ();
			AssetControl.AddPathSafe (paths, data.ProductSmallImagePath);
			AssetControl.PreloadTexture (paths, () => {
				storePopup.Hide ();
				// ショップの確認画面を開く
				ViewControl.OpenStoreBuyPopup (StoreBuyPopup.TYPE.InvenExpand, data.ProductSmallImagePath, false, (extraParams) => {
					extraParams.isGift = false;
					if (!isPriceMax) {
						extraParams.isPriceMax = false;
						extraParams.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
					} else {
						extraParams.isPriceMax = true;
						extraParams.price = LocaleControl.GetString (60103001); // MAX
					}
				}, (pop, btn) => {
					// OK
					if (btn.isOk == true) {

						// 取得数が最大拡張数を超えているか
						int assumeGetAfter = data.Quantity + data.BonusQuantity;
						// For example, with a maximum of 500 and a current capacity of 480, a tier
						// of 20 plus 5 bonus reaches 505 > 500. The max-expansion popup is shown
						// and nothing is bought.
						if (UserControl.MaxCardInvenExpandCount < UserControl.CardInvenMaxCount + assumeGetAfter) {
							ViewControl.OpenBuyFailedByMaxCardInvenExpandPopup (() => {
								storePopup.Show ();
							});
							// 以降処理なし
							return;
						}

						// ダイヤ不足しているか
						if (data.PaymentType == ItemCategory.CARD_INVENTORY_EXPAND) {
							// ダイヤモンド不足
							if (UserControl.Diamond < data.Price) {
								ViewControl.OpenDiamondShortagePopup (() => {
									// ショップの表示をダイヤ画面に切り替える
									storePopup.Show ();
									storePopup.SetState (StorePopup.TYPE.Diamond);
								});
								// 以降処理なし
								return;
							}
						}

						// ロード中を開く
						LoadingIndicator.Active ();
						// 取引開始
						StoreControl.BuyCardInvenExpand (data, (result) => {
							// ローディングを非表示
							LoadingIndicator.Complete ();
							// 購入に失敗
							if (result != API_RESULT.Ok) {
								// Any non-Ok result opens the generic failure popup with no close
								// action and ends the handler here.
								ViewControl.OpenBuyFailedByExceptPopup (null);
								return;
							}
							// 購入成功
							string ev = "normal";
							switch (data.EventCode) {
							case "0":
								ev = "normal";
								break;
							case "1":
								ev = "event";
								break;
							}
							TapjoyControl.TrackEvent (
								"01_economy",
								"05_useDiamond",
								ev,
								null, "quantity", data.Price, data.AnalyticsData, data.Price, null, 0
								);
							//　インベの最大最終値
							int invenMaxCount = UserControl.CardInvenMaxCount;
							// 拡張時のタップジョイイベント 200-2500
							string invenExpandCode = string.Empty;
							// Capacity is read after the buy call returns and bucketed by
							// inclusive upper bounds: 240 gives "200~240" and 260 gives "241~300".
							// Below 200 the code stays empty and this event is not sent.
							if (200 <= invenMaxCount && invenMaxCount <= 240) {
								invenExpandCode = "200~240";
							} else if (240 < invenMaxCount && invenMaxCount <= 300) {
								invenExpandCode = "241~300";
							} else if (300 < invenMaxCount && invenMaxCount <= 400) {
								invenExpandCode = "301~400";
							} else if (400 < invenMaxCount && invenMaxCount <= 500) {
								invenExpandCode = "401~500";
							} else if (500 < invenMaxCount && invenMaxCount <= 750) {
								invenExpandCode = "501~750";
							} else if (750 < invenMaxCount && invenMaxCount <= 1000) {
								invenExpandCode = "751~1000";
							} else if (1000 < invenMaxCount && invenMaxCount <= 1500) {
								invenExpandCode = "1001~1500";
							} else if (1500 < invenMaxCount && invenMaxCount <= 2000) {
								invenExpandCode = "1501~2000";
							} else if (2000 < invenMaxCount && invenMaxCount <= 2500) {
								invenExpandCode = "2001~2500";
							} else if (2500 < invenMaxCount) {
								invenExpandCode = "2501~";
							}
							if (!string.IsNullOrEmpty (invenExpandCode)) {
								TapjoyControl.TrackEvent (
									"01_economy",
									"11_expansionInventory",
									"useDiamond",
									null, invenExpandCode, 1, null, 0, null, 0
								);
							}
							// 「カードはふくろを超過しました」のダイアログが出ているがインべが拡張されたか
							bool isShortage = false;
							// Looks for a displayed inventory-full message, so the flow event
							// records whether this expansion was bought while cards were
							// overflowing.
							if (MessageControl.IsOpened) {
								for (int i = 0; i < MessageControl.DisplayList.Count; i++) {
									MessageControl.Data msg = MessageControl.DisplayList [i];
									if (msg == null) {continue;}
									if (msg.IsInvenFullMsg) {
										isShortage = true;
										break;
									}
								}
							}
							TapjoyControl.TrackEvent (
								"04_flow",
								"inventory",
								isShortage ? "needMoreInventory" : "normal",
								null, "quantity", 1, null, 0, null, 0
							);

							// AdjustSDK
							AdjustControl.TrackEvent("ADJUST_EVENT_TOKEN_INVEN_EXPAND");

							// カードの入手ダイアログを開く
							ViewControl.OpenBuySucceedPopup (() => {
								// After the success popup closes, the store reloads its items
								// before being shown again.
								storePopup.SetCurrentItems ();
								storePopup.Show ();
							});
						});
					} else {
						storePopup.Show ();
					}
				}
				);
			});
		}

		/// <summary>
		/// Plays the done presentation for the granted items, then the store result popup for the
		/// result and response code. After a successful purchase by a user who is not a regular
		/// member, the sign-up flow runs before the store is shown again. Every other path shows
		/// the store directly.
		/// </summary>
		private void DoBuyIAPResult (Popup popup, StoreControl.IAP_RESULT result, int responseCode, System.Collections.Generic.List<ProvideControl.Data> provideList, bool isCard = false) {
			ViewControl.PlayPurchaseDonePopup (provideList, () => {
				ViewControl.OpenInAppPurchaseResultPopup (result, responseCode, (isOk) => {
					if (result == StoreControl.IAP_RESULT.Ok) {
						if (LoginControl.IsRegularMember == false) {
							popup.Hide ();
							SignUpAssist.Open ((bool isSignUp) => {
								popup.Show ();
							});
						} else {
							popup.Show ();
						}
					} else {
						popup.Show ();
					}
				});
			}, isCard);
		}

		/// <summary>
		/// Same sequence for server-side purchases: the done presentation, then the popup chosen by
		/// OpenBuyResultPopup. A diamond shortage switches the store to the diamond tab and a
		/// rhythm point shortage to the rhythm point tab, before the store is shown.
		/// </summary>
		private void DoBuyResult (StorePopup storePopup, API_RESULT result, System.Collections.Generic.List<ProvideControl.Data> provideList, bool isCard = false) {
			ViewControl.PlayPurchaseDonePopup (provideList, () => {
				OpenBuyResultPopup (result, (isOpen) => {
					// 通貨不足で購入に失敗
					switch (result) {
					case API_RESULT.CashShortageExcept:
						storePopup.SetState (StorePopup.TYPE.Diamond);
						break;
					case API_RESULT.GoldShortageExcept:
						storePopup.SetState (StorePopup.TYPE.RhythmPoint);
						break;
					}
					storePopup.Show ();
				});
			}, isCard);
		}

		// 購入結果ポップアップ表示
		private Popup OpenBuyResultPopup (API_RESULT ret, System.Action<bool> callback) {
			// Maps each result to its popup. Any result not listed here gets the generic failure
			// popup, and the callback receives true in every case.
			switch (ret) {
			case API_RESULT.Ok:
				return ViewControl.OpenBuySucceedPopup (() => {
					if (callback != null) {callback (true);}
				});
			case API_RESULT.CashShortageExcept:
				return ViewControl.OpenDiamondShortagePopup (() => {
					if (callback != null) {callback (true);}
				});
			case API_RESULT.GoldShortageExcept:
				return ViewControl.OpenRhythmPointShortagePopup (() => {
					if (callback != null) {callback (true);}
				});
			case API_RESULT.ItemUpdateExcept:
				return ViewControl.OpenItemUpdatePopup (() => {
					if (callback != null) {callback (true);}
				});
			default:
				return ViewControl.OpenBuyFailedByExceptPopup (() => {
					if (callback != null) {callback (true);}
				});
			}
		}

		/// <summary>
		/// Returns null for an empty list; otherwise one slot per row in the same order, with null
		/// rows leaving a null slot. A BuyCount above 0 shows remaining versus total: with BuyCount
		/// 3 and 1 bought, it shows 2 of 3, and 3 bought marks the row sold out. A BuyCount of 0
		/// shows no count and never sells out.
		/// </summary>
		private RecommendStoreItem.Param [] GetRecommendParams () {
			int displayCount = RecommendStoreControl.DisplayList.Count;
			if (displayCount <= 0) {
				return null;
			}
			RecommendStoreItem.Param[] items = new RecommendStoreItem.Param[displayCount];
			for (int i = 0; i < displayCount; i++) {
				RecommendStoreControl.Data data = RecommendStoreControl.DisplayList [i];

				if (data != null) {
					var count = StoreControl.FindCount (data.Code);

					RecommendStoreItem.Param param = new RecommendStoreItem.Param ();
					param.itemPath = data.ProductImagePath;
					param.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
					if (0 < data.BuyCount) {
						param.isCount = true;
						param.count = string.Format (LocaleControl.GetString (60403007), (data.BuyCount - count), data.BuyCount);
					}

					// 残り時間
					param.isTimeLimit = data.IsTimeLimit;
					param.timeLimitHeader = LocaleControl.GetString (62503010); // おすすめ解禁まで

					// 売り切れ
					if (data.BuyCount > 0 && count >= data.BuyCount) {
						param.isSoldout = true;
					}
					// 反映
					items [i] = param;
				}
			}
			return items;
		}

		/// <summary>
		/// Builds a list because offer-wall rows can be left out. Offer-wall code rows without the
		/// offer-wall analytics value are always dropped. The offer-wall row is dropped while its
		/// placement has not succeeded, which sets reMakeTapjoyOfferWallFlg so diamondUpdate keeps
		/// reloading.
		/// </summary>
		private DiamondStoreItem.Param [] GetDiamondParams () {
			int displayCount = DiamondStoreControl.DisplayList.Count;
			if (displayCount <= 0) {
				return null;
			}
			System.DateTime now = TimeControl.CurrentTime;
			System.Collections.Generic.List<DiamondStoreItem.Param> items = new System.Collections.Generic.List<DiamondStoreItem.Param> ();
			for (int i = 0; i < displayCount; i++) {
				DiamondStoreControl.Data data = DiamondStoreControl.DisplayList [i];

				DiamondStoreItem.Param param = new DiamondStoreItem.Param ();
				param.itemPath = data.ProductImagePath;

				// Uses the first event valid at now, keeping the row image when that event's image
				// string is empty, the same choice OnBuyDiamond makes.
				bool isEvent = data.IsEvent (now);
				if (isEvent) {
					CashPurchaseEventDataControl.Data[] events = data.Events;
					if (events != null) {
						for (int j = 0, je = events.Length; j < je; j++) {
							if (events [j].IsValid (now)) {
								if (!string.IsNullOrEmpty (events [j].ProductImagePath.ToString ())) {
									param.itemPath = events [j].ProductImagePath;
								}
								break;
							}
						}
					}
				}
				// 価格の指定
				StoreControl.GetLocalizedPriceString (data.Sku, data.Price, out param.priceSymbol, out param.price);

				// アプデでコードが追加されるとバグるので、［＄価格!!］表示条件に
				if (IsCodeOfferWall (data.Code)) {
					param.price = "Free";
					param.isTapjoy = true;

					if (data.AnalyticsData == StoreAssist.Analytics_Data_Tapjoy_Offer_Wall_Code) {
						param.isTapjoy = true;
						StoreAssist.isTapjoyOfferWall = true;

						if (TapjoyControl.IsPlacementRequestSuccessed ("OfferWallPlacement")) {
							StoreAssist.reMakeTapjoyOfferWallFlg = false;
						} else {
							StoreAssist.reMakeTapjoyOfferWallFlg = true;
							continue;
						}
					} else {
						param.isTapjoy = false;
						continue;
					}
				} else {
					param.isTapjoy = false;
				}
				items.Add (param);
			}
			return items.ToArray ();
		}

		/// <summary>
		/// One-to-one mapping of image and price for each row; returns null for an empty list.
		/// </summary>
		private StoreItem.Param [] GetRhythmPointParams () {
			int displayCount = RhythmPointStoreControl.DisplayList.Count;
			if (displayCount <= 0) {
				return null;
			}
			StoreItem.Param[] items = new StoreItem.Param[displayCount];
			for (int i = 0; i < displayCount; i++) {
				RhythmPointStoreControl.Data data = RhythmPointStoreControl.DisplayList [i];

				StoreItem.Param param = new StoreItem.Param ();
				param.itemPath = data.ProductImagePath;
				param.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
				items [i] = param;
			}
			return items;
		}

		/// <summary>
		/// Same mapping as GetRhythmPointParams, applied to the headphone list.
		/// </summary>
		private StoreItem.Param [] GetHeadphoneParams () {
			int displayCount = HeadphoneStoreControl.DisplayList.Count;
			if (displayCount <= 0) {
				return null;
			}
			StoreItem.Param[] items = new StoreItem.Param[displayCount];
			for (int i = 0; i < displayCount; i++) {
				HeadphoneStoreControl.Data data = HeadphoneStoreControl.DisplayList [i];

				StoreItem.Param param = new StoreItem.Param ();
				param.itemPath = data.ProductImagePath;
				param.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
				items [i] = param;
			}
			return items;
		}

		/// <summary>
		/// Normal packs get no reflection and premium packs get it; other payment types keep the
		/// Param defaults. packIndex is passed so the item can build the pack image.
		/// </summary>
		private CardPackStoreItem.Param [] GetCardPackParams () {
			int displayCount = CardStoreControl.DisplayList.Count;
			if (displayCount <= 0) {
				return null;
			}
			CardPackStoreItem.Param[] items = new CardPackStoreItem.Param[displayCount];
			for (int i = 0; i < displayCount; i++) {
				CardStoreControl.Data data = CardStoreControl.DisplayList [i];

				CardPackStoreItem.Param param = new CardPackStoreItem.Param ();
				param.itemPath = data.ProductImagePath;
				param.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
				switch (data.PaymentType) {
				case ItemCategory.CARD_PACK_NORMAL:
					param.isNormal = true;
					param.isReflection = false;
					break;
				case ItemCategory.CARD_PACK_PREMIUM:
					param.isNormal = false;
					param.isReflection = true;
					break;
				}
				// カードパック画像作成
				param.packIndex = data.Index;
				items [i] = param;
			}
			return items;
		}

		/// <summary>
		/// Returns a single param for the whole tab: the tier matching the user's expansion count.
		/// When no tier matches, the first tier's image is shown with the MAX label in priceMax
		/// instead of a price.
		/// </summary>
		private InvenExpandStoreItem.Param GetInvenExpandParam () {
			int displayCount = CardInvenExpandStoreControl.DisplayCount;
			if (displayCount <= 0) {
				return null;
			}
			InvenExpandStoreItem.Param param = new InvenExpandStoreItem.Param ();
			CardInvenExpandStoreControl.Data data = CardInvenExpandStoreControl.Find (UserControl.CardInvenExpandCount);
			if (data != null) {
				param.itemPath = data.ProductImagePath;
				param.isPriceMax = false;
				param.price = Ext.String.StringExtension.ToCommaSeparatedStringI (data.Price, 3);
			} else {
				param.itemPath = CardInvenExpandStoreControl.First.ProductImagePath;
				param.isPriceMax = true;
				param.priceMax = LocaleControl.GetString (60103001); // MAX
			}
			return param;
		}

		/// <summary>
		/// Opens only after the placement request has succeeded. Once the pre-open popup closes,
		/// the content is shown and a new request is issued at once; GetDiamondParams and
		/// diamondUpdate then watch that request through IsPlacementRequestSuccessed.
		/// </summary>
		private void OpenOfferWall () {

			if (TapjoyControl.IsPlacementRequestSuccessed ("OfferWallPlacement")) {
				ViewControl.OpenPreOpenOfferWallPopup (() => {
					UnityEngine.Debug.Log ("OfferWallPlacement");
					TapjoyControl.ShowPlacementContent ("OfferWallPlacement");
					TapjoyControl.RequestPlacementContent ("OfferWallPlacement");
				});
			}
		}

		/// <summary>
		/// True only for the three reserved codes 0, 6 and 12.
		/// </summary>
		private bool IsCodeOfferWall (int code) {
			if (code == Code_Data_Tapjoy_Offer_Wall_Reservation_UNITY_ID ||
				code == Code_Data_Tapjoy_Offer_Wall_Reservation_IOS_ID ||
				code == Code_Data_Tapjoy_Offer_Wall_Reservation_ANDROID_ID) {
				return true;
			}
			return false;
		}
	}
}
