/*
 * Runs one card-enhancement session. It checks rhythm points first, preloads the images of the
 * target and material cards, then opens the enhancement popup and hands it three handlers.
 * OnRequestIntensify snapshots the target card into prevCardItem and sends the server request.
 * OnResultSucceed and OnResultFailed then compare that snapshot with the updated target to decide
 * which card and stat rise to show. Because of this, a try must precede each result event. Open
 * stores its arguments on a shared static instance, and the popup's close button decides which
 * RESULT reaches the callback.
 */
namespace com.quaretra.project.app.scene {
    using com.quaretra.project.app.control;
    using com.quaretra.project.app.control.based;
    using com.quaretra.project.app.control.contents;
    using com.quaretra.project.app.view;
    using com.quaretra.project.app.view.popup;
    using com.quaretra.project.app.view.sub;
    using com.quaretra.project.client;
    using com.quaretra.project.client.command;
    using com.quaretra.project.client.model.asset;
    using com.quaretra.project.client.model.type;
    using com.quaretra.project.client.storage;
    using Ext.Unity3D.Cdn;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 카드 강화를 도와주는 본클래스
    /// </summary>
    public class IntensifyAssist {
		public enum RESULT {
			None,

			/// <summary>
			/// 카드를 강화함
			/// </summary>
			Refresh,


			/// <summary>
			/// 카드가 최대 레벨임
			/// </summary>
			MaxLevel,


			/// <summary>
			/// 가격 불일치
			/// </summary>
			MissMatchPrice,


			/// <summary>
			/// Reported when the price passed to Open exceeds the user's rhythm points, after the
			/// shortage popup closes.
			/// </summary>
			NotEnough
		}

        public delegate void CompleteCallback( RESULT result );

		private CompleteCallback completeCallback;

		// 이전 카드 정보
		private InventoryControl.CardItem prevCardItem;

		// 강화할 카드
		private InventoryControl.CardItem selectedCardItem;

		// 재료가 되는 카드
		private List<InventoryControl.CardItem> materialCardItemList;
		/// <summary>
		/// Passed unchanged to InventoryControl.Intensify with every attempt.
		/// </summary>
		private short priceRate;

		//----------------------------------------------------------------
		// 인스턴스

		private static IntensifyAssist Instance = null;

		//================================================================
		//  Public
		//----------------------------------------------------------------

		public static void Open( InventoryControl.CardItem selectedCardItem, List<InventoryControl.CardItem> materialCardItemList, int price, short priceRate, CompleteCallback callback = null ) {
			if( IntensifyAssist.Instance == null ) {
				IntensifyAssist.Instance = new IntensifyAssist();
			}

			IntensifyAssist.Instance.completeCallback = callback;
			// Cleared here and set only by OnRequestIntensify, so the result handlers rely on a
			// try having happened first.
			IntensifyAssist.Instance.prevCardItem = null;
			IntensifyAssist.Instance.selectedCardItem = selectedCardItem;
			IntensifyAssist.Instance.materialCardItemList = materialCardItemList;
			IntensifyAssist.Instance.priceRate = priceRate;

			// The price is only used for the upfront rhythm-point check; each attempt's prices are
			// looked up again per material.
			IntensifyAssist.Instance.Start( price );
		}

		public static void Close() {
			IntensifyAssist.Instance = null;
		}

		//================================================================
		//  Private
		//----------------------------------------------------------------

		private void Complete( RESULT result ) {
			if( this.completeCallback != null ) {
				this.completeCallback.Invoke( result );
			}
			this.completeCallback = null;
		}

		private void Start( int price ) {
			// 소지한 리듬 포인트가 모자른 경우
			if( price > UserControl.RhythmPoint ) {
				// The NotEnough result is delivered only after the shortage popup closes.
				ViewControl.OpenRhythmPointShortagePopup( () => {
					this.Complete( RESULT.NotEnough );
				});
				return;
			}


			// 선정한 카드가 없을 경우, 종료
			if( this.selectedCardItem == null ) {
				// With no target card or no materials, Start returns without calling Complete, so
				// the callback never fires.
				return;
			}

			// 재료 카드가 없을 경우, 종료
			if( this.materialCardItemList == null || 0 == this.materialCardItemList.Count ) {
				return;
			}			

			// 프리로드할 이미지 리스트
			List<WWWFile.DownloadPath> paths = new List<WWWFile.DownloadPath>();

			// 선정한 카드의 이미지 경로 추가
			selectedCardItem.ExtractLargeImagePath( paths );

			// 선정된 재료카드
			for( int i=0; i<materialCardItemList.Count; ++i) {
				// The target card needs its large image, while each material card needs only its
				// small image.
				materialCardItemList[i].ExtractSmallImagePath( paths );
			}

			// 이미지 프리로드
			LoadingIndicator.Active();
			// The popup opens only after every listed texture has been preloaded; the loading
			// indicator covers the wait.
			AssetControl.PreloadTexture( paths, () => {
				// 로딩 인디케이터 끄기
				LoadingIndicator.Complete();

				// 선정된 카드가 R카드?
				var isRCard = selectedCardItem.IsRCard;

				// 최대 레벨의 강화 카드 ?
				var isMaxLevel = selectedCardItem.IsMaxLevel;

				// 강화 팝업을 출력한다.
				var p1 = new CardIntensifyPopup.Params();
				// The R-card check wins over the max-level check when choosing the title.
				if( isRCard ) {
					p1.title = LocaleControl.GetString( 120202003 ); // R카드일 경우
				} else if( isMaxLevel ) {
					p1.title = LocaleControl.GetString( 120202002 ); // 최대 레벨일 경우
				} else {
					p1.title = LocaleControl.GetString( 120202001 ); // 일반 강화에서
				}
				p1.icon = LocaleControl.GetString( 120201001 );
				p1.btnOkText = LocaleControl.GetString( 120204001 ); // 강화 시도
				p1.btnCancelText = LocaleControl.GetString( 120204002 ); // 닫기
				p1.btnTryRatingUpText = LocaleControl.GetString( 50504003 ); // 랭크 업 시도
				p1.btnTryUpgradeText = LocaleControl.GetString( 120204005 ); // 업그레이드 시도
				p1.btnTryPowerUpText = LocaleControl.GetString( 120204004 ); // 파워업 시도하기
				p1.btnNextText = LocaleControl.GetString( 120204003 ); // 다음 레벨 업 시도
				p1.soundSucceed = AssetControl.SOUND_POWERUPSUCCESS;
				p1.soundFailed = AssetControl.SOUND_POWERUPFAIL;
				p1.isRCard = isRCard;
				p1.isMaxLevel = isMaxLevel;
				p1.selectedCardParams = ViewControl.GetLargeCardViewData( selectedCardItem, null );
				// Material view data is built lazily, by index, whenever the popup asks for it.
				p1.materialCardParams = (index) => {
					return ViewControl.GetLargeCardViewData( materialCardItemList[index], null );
				};
				p1.onResultSucceed = this.OnResultSucceed;
				p1.onResultFailed = this.OnResultFailed;
				p1.onEventTry = this.OnRequestIntensify;

				var popupName = isRCard ? "Custom/Popup_Card_Intensify_R" : "Custom/Popup_Card_Intensify";
				Popup.Open( popupName, p1, (pop, btn) => {
					// The cast result supplies the isMaxLevel and isMissMatchPrice flags read
					// below.
					var ret = btn as CardIntensifyPopup.Result;
					if( btn.isOk ) {
						// After the grade-up popup, the special-store counter records an upgrade
						// if the card was at max level when the popup opened, and an enhancement
						// otherwise. The final RESULT comes from the popup's own ret.isMaxLevel
						// instead.
						ViewControl.OpenCardBookGradeupPopup(()=> {
							if (isMaxLevel) {
								SpecialStoreControl.Increase(PrintSight.INVENTORY, ActionType.CARD_UPGRADE);
							} else {
								SpecialStoreControl.Increase(PrintSight.INVENTORY, ActionType.CARD_INTENSIFY);
							}
							SpecialStoreAssist.Open(() => {
								if (ret.isMaxLevel) {
									this.Complete(RESULT.MaxLevel);
									return;
								}

								this.Complete(RESULT.Refresh);
							}, false);
						});
						return;
					}
					
					if( ret.isMissMatchPrice ) {
						this.Complete( RESULT.MissMatchPrice );
						return;
					}

					// Closing without confirmation and without a price mismatch reports None.
					this.Complete( RESULT.None );
				});
			});
		}

		/// <summary>
		/// Shows one step of the level rise at a time, measured against the prevCardItem snapshot,
		/// and updates the snapshot as it goes.
		/// </summary>
		private void OnResultSucceed( CardIntensifyPopup popup, bool isRCard ) {
			InventoryControl.CardItem cardItem = null;

			// 상승내역 계산
			int deltaScore = 0;
			int deltaEnergy = 0;

			var scorePrev = this.prevCardItem.Score;
			var energyPrev = this.prevCardItem.Energy;

			// 강화가 성공한 경우, 이전 카드의 레벨을 수정시키기
			var levelPrev = (int)this.prevCardItem.Level;
			var levelNext = (int)levelPrev + 1;
			// When one request raised the level by more than one, the snapshot advances by a
			// single level per call. For example, a snapshot at 3 and a target at 6 shows level 4,
			// then 5, and then the target card itself, which also becomes the snapshot.
			if( ( levelPrev + 1 ) < ( int )this.selectedCardItem.Level ) {
				// 스텟 수정
				this.prevCardItem.Level = ( short )levelNext;

				// 게임레벨 설정
				int gameLevelMax = 0;
				// Counts the grades from C to R inclusive; this count is the number of level rows
				// each grade takes in the balance table.
				for( var cardGrade = CardGrade.C; cardGrade <= CardGrade.R; ++cardGrade ) { 
					gameLevelMax ++;
				}

				// With a grade value g, a counted grade total G and a new level L, the row code is
				// g*G + L - 1.
				var balanceCode = ( short )(( short )this.prevCardItem.Grade * gameLevelMax + ( this.prevCardItem.Level - 1 ));
				var balanceData = Storage<short, CardBalanceData>.Find( balanceCode );

				// Stats take the integer midpoint of the row's range, e.g. a minimum of 101 and a
				// maximum of 110 give 105.
				this.prevCardItem.Score = ( short )(( ( balanceData.minScore + balanceData.maxScore ) / 2));
				this.prevCardItem.Energy = ( short )(( ( balanceData.minEnergy + balanceData.maxEnergy ) / 2));
				cardItem = this.prevCardItem;

				// 강화 상승 값 반영
				deltaScore = this.prevCardItem.Score - scorePrev;
				deltaEnergy = this.prevCardItem.Energy - energyPrev;
			} else {
				cardItem = this.selectedCardItem;

				// 강화 상승 값 반영
				deltaScore = this.selectedCardItem.Score - scorePrev;
				deltaEnergy = this.selectedCardItem.Energy - energyPrev;

				prevCardItem = cardItem;
			}

			// 스텟 설정
			var statInfoParams = ViewControl.GetCardStatInfoViewData( cardItem );
			if( isRCard ) {
				var paramsAnimGauge = new CardStatInfoView.ParamsAnimGauge();
				paramsAnimGauge.deltaScore = deltaScore;

				// The old score is rebuilt from the delta so the gauge can animate from it to the
				// new score.
				var scorePrev_ = cardItem.Score - deltaScore;
				var statValueTierPrev = InventoryControl.ScoreRCard( scorePrev_ );
				var barValuePrev = InventoryControl.ModRCardTierValue( statValueTierPrev );
				// The tier value is divided by MaxRCardTierRange, giving the bar a fraction of its
				// full length.
				paramsAnimGauge.barValuePrev = barValuePrev / InventoryControl.MaxRCardTierRange;
				paramsAnimGauge.scoreColorPrev = InventoryControl.ScoreRCardTier( scorePrev_ );

				paramsAnimGauge.timeDelay = 1;
				paramsAnimGauge.timeLength = 1f;
				// Linear interpolation over progress, e.g. halfway between 100 and 200 gives 150;
				// Mathf.Lerp clamps progress to 0..1.
				paramsAnimGauge.ScoreFunc = ( progress ) => {
					return Mathf.Lerp( (float)scorePrev_, (float)cardItem.Score, progress );
				};
				paramsAnimGauge.barValueFunc= ( score ) => {
					var statValueTier = InventoryControl.ScoreRCard( score );
					var barValue = InventoryControl.ModRCardTierValue( statValueTier );

					return barValue / InventoryControl.MaxRCardTierRange;
				};
				paramsAnimGauge.scoreColorFunc = (score) => {
					return InventoryControl.ScoreRCardTier( (int)score );
				};

				popup.Stat.RefreshAnimGauge( statInfoParams, paramsAnimGauge );
				popup.Stat.RefreshRise( statInfoParams, deltaScore, deltaEnergy );
			} else {
				// Non-R cards skip the gauge animation and show the plain stats plus the rise
				// values.
				popup.Stat.Refresh( statInfoParams, 0, 0 );
				popup.Stat.RefreshRise( statInfoParams, deltaScore, deltaEnergy );
			}
			
			// 카드뷰 재설정
			popup.NewCard.Refresh( ViewControl.GetLargeCardViewData( cardItem ) );
		}
		
		/// <summary>
		/// If the snapshot's level is below the target's, earlier materials raised the level before
		/// a later one failed. In that case the snapshot card is shown with its effect hidden;
		/// otherwise the target card is shown.
		/// </summary>
		private void OnResultFailed( CardIntensifyPopup popup ) {
			// 강화가 실패했으니, 이전 카드를 보여주도록 한다.
			if( this.prevCardItem.Level < this.selectedCardItem.Level ) {

				// 스텟 수정
				popup.Stat.Refresh( ViewControl.GetCardStatInfoViewData( this.prevCardItem ), 0, 0 );

				// 카드 수정
				popup.NewCard.Refresh( ViewControl.GetLargeCardViewData( this.prevCardItem ) );
				popup.NewCard.EffectVisible = false;
				return;
			}
			
			// 스텟 수정
			popup.Stat.Refresh( ViewControl.GetCardStatInfoViewData( this.selectedCardItem ), 0, 0 );

			// 카드 수정
			popup.NewCard.Refresh( ViewControl.GetLargeCardViewData( this.selectedCardItem ) );
		}

		/// <summary>
		/// Looks up one price per material from the pair of intensify codes. Null materials and
		/// pairs with no table entry are skipped, so the price list can be shorter than the
		/// material list.
		/// </summary>
		private void OnRequestIntensify( CardIntensifyPopup popup ) {
			List<int> prices = new List<int>();
			for( int i=0; i<this.materialCardItemList.Count; ++i ) {
				var materialCardItem = this.materialCardItemList[i];
				if( materialCardItem != null ) {
					var data = CardIntensifyControl.Find( selectedCardItem.IntensifyCode, materialCardItem.IntensifyCode );
					if (data != null) {
						prices.Add(data.Price);
					}
				}
			}

			// 현재 카드를 저장시킨다.
			this.prevCardItem = new InventoryControl.CardItem( selectedCardItem.Raw );

			// 카드 강화를 시도함
			InventoryControl.Intensify( this.selectedCardItem, this.materialCardItemList, prices, this.priceRate, (result, cardIntensifyResult) => {
				LoadingIndicator.Complete();
				switch ( result ) {
					case API_RESULT.Ok: // 완료
						// 재료가 되는 카드들의 성공여부를 참조한다.
						var prices_ = new List<bool>();
						// SUCCESS maps to true and FAILED to false; any other value adds no entry,
						// so the list can be shorter than the result array.
						for( int i=0; i<cardIntensifyResult.Length; ++i ) {
							var r = cardIntensifyResult[i];
							switch( r ) {
								case CardIntensifyResult.SUCCESS: prices_.Add( true ); break;
								case CardIntensifyResult.FAILED: prices_.Add( false ); break;
							}
						}

						// M카드인지 체크해서 M카드일 경우 팝업에 통보하여 다른 연출을 한다.
						popup.IntensifyResult( this.selectedCardItem.IsMaxLevel, prices_ );
						break;
					case API_RESULT.NotEnoughGold: // 리듬포인트 부족
						// The enhancement popup is hidden while the shortage popup shows, and
						// closed once that popup is dismissed.
						popup.Hide();
						ViewControl.OpenRhythmPointShortagePopup(()=> {
							popup.Close();
						});
						break;
					case API_RESULT.MissMatchPrice: // 가격 불일치
						// After the notice is dismissed, the hidden popup is told about the price
						// mismatch.
						popup.Hide();
						OpenMissMatchPricePopup( () => {
							popup.MissMatchPrice();
						});
						break;
					default:
						// Any other API result goes to the shared exception handler, and the popup
						// is left as it is.
						ApiExceptControl.Except( result, null );
						break;
				}
			});
		}

		/// <summary>
		/// 가격 불일치 팝업을 오픈합니다.
		/// </summary>
		private void OpenMissMatchPricePopup( System.Action callback ) {
			var p = new Popup.Params();
			p.icon = LocaleControl.GetString( 52011001 );
			p.title = LocaleControl.GetString( 52012001 );
			p.message = LocaleControl.GetString( 52013001 );
			p.btnOkText = LocaleControl.GetString( 52014001 );

			// The callback runs for any button and may be null.
			Popup.Open( "System/Popup_Notice_1Btn", p, (pop, btn) => {
				if( callback != null ) {
					callback();
				}
			});
		}
    }
}
