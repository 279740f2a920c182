/*
 * Makes sure the selected music is fully downloaded before play, and reports the outcome through
 * one callback. Open reuses a single static instance and calls Start. Start finishes at once if
 * everything is installed, asks the user to retry when offline, and otherwise downloads either
 * behind a loading indicator or inside a gauge popup. The download's progress callback writes
 * downloadProgress, which the gauge popup polls to draw its bar and percentage. A failed download
 * opens a retry popup, and a retry there always restarts the gauge-popup flow.
 */
namespace com.quaretra.project.app.scene {
    using com.quaretra.project.app.control;
    using com.quaretra.project.app.control.based;
    using com.quaretra.project.app.control.contents;
    using com.quaretra.project.app.view;
    using com.quaretra.project.app.view.popup;
    using com.quaretra.project.app.view.sub;
    using com.quaretra.project.client;
    using Ext.Async;
    using Ext.Unity3D.Cdn;
    using System;
    using UnityEngine;

    /// <summary>
    /// 뮤직 설치를 도와주는 클래스
    /// </summary>
    public class InstallMusicAssist {	
        /// <summary>
        /// Receives true when the music is already installed or the user confirms the finished
        /// download, and false when the user cancels the gauge popup or declines a retry.
        /// </summary>
        public delegate void CompleteCallback(bool isOk);

		/// <summary>
		/// Complete clears this after invoking it, so later Complete calls in the same run do
		/// nothing until Start stores a new callback.
		/// </summary>
		private CompleteCallback completeCallback;

		// 다운로드 진행상태
		private float downloadProgress;

		//----------------------------------------------------------------
		// 인스턴스

		private static InstallMusicAssist Instance = null;

		//================================================================
		//  Public
		//----------------------------------------------------------------

		public static void Open( CompleteCallback callback = null, bool withPopup = true ) {
			// The instance is shared, so a second Open replaces the callback stored by an earlier
			// run.
			if( InstallMusicAssist.Instance == null ) {
				InstallMusicAssist.Instance = new InstallMusicAssist();
			}
			InstallMusicAssist.Instance.Start( callback, withPopup );
		}

		public static void Close() {
			// The next Open builds a fresh instance.
			InstallMusicAssist.Instance = null;
		}

		//================================================================
		//  Private
		//----------------------------------------------------------------

		private void Complete( bool isOk ) {
			if( this.completeCallback != null ) {
				this.completeCallback.Invoke( isOk );
			}
			this.completeCallback = null;
		}

		private void Start( CompleteCallback callback, bool withPopup ) {
			this.completeCallback = callback;

			// 선정한 뮤직 데이터 추출
			var music = GameControl.SelectedMusic;

			// 설치되었는지 체크한다.
			if( music.IsInstalledAll ) {
				// Already installed: the callback runs synchronously, before Open returns.
				Complete( true );
				return;
			}

			// 네트워크 연결 상태 체크
			if( UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable ) {
				// Only an OK press retries, by re-entering Start with the same arguments so every
				// check runs again; any other button ends the run without calling Complete.
				ViewControl.OpenNetworkNotConnectedPopup( ( pop, btn ) => {
					if( btn.isOk ) {
						Start( callback, withPopup );
					}
				});
				return;
			}

			// 다운로드
			if( withPopup ) {
				this.OpenInstallMusicPopup( music );
				return;
			}
			this.InstallMusicWithoutPopup( music );
		}
		
		private void InstallMusicWithoutPopup( MusicControl.Data md ) {
			LoadingIndicator.Active();

			Action<Client.NetworkHandler> callback = null;

			// Intermediate progress only updates downloadProgress; only the isDone call acts.
			var signal = AssetControl.DownloadMusic( md, ( progress, isDone, isFailed ) => {
                this.downloadProgress = progress;
				
				// 다운로드 완료되었는지 체크
				if( isDone ) {
					// 다운로드 실패?
					if( isFailed ) {
						// Even though this path started without a popup, a retry from the failure
						// popup continues with the gauge popup.
						LoadingIndicator.Complete();
						this.OpenInstallFailedPopup( md );
						return;
					}

					// 서버에 다운로드 하여 정보를 업데이트
					client.command.Game.createMusicDownloadLog( callback, md.Code );

					LoadingIndicator.Complete();
					this.Complete( true );
					return;
				}
			});
		}

        /// <summary>
        /// 뮤직 설치를 도와줄 팝업을 표시
        /// </summary>
        /// <param name="md"></param>
        private void OpenInstallMusicPopup( MusicControl.Data md ) {
            // Reset so the gauge does not start from the previous run's value.
            this.downloadProgress = 0;

            var p = new GaugePopup.Params();
            p.icon = LocaleControl.GetString( 120701001 );
            p.title = LocaleControl.GetString( 120702001 );
            // The "P" format with invariant culture multiplies by 100 and keeps two decimals, e.g.
            // 0.5 shows as 50.00 with a percent sign.
            p.message = 0.ToString( "P", System.Globalization.CultureInfo.InvariantCulture );
            p.btnOkText = LocaleControl.GetString( 120804001 );
            p.btnCancelText = LocaleControl.GetString( 120704001 );
            // The popup polls this delegate: it refreshes the percentage text and uses the
            // returned value as the gauge fill.
            p.progressCallback = (pop) => {
                pop.MessageString = this.downloadProgress.ToString("P", System.Globalization.CultureInfo.InvariantCulture);
                return this.downloadProgress;
            };
            p.delayTime = 0;
            p.displayTerm = ViewControl.LoadingTipTerm;
            p.tip = (() => { return ViewControl.GetLoadingTip(); });
            Action<Client.NetworkHandler> callback = null;
            // Runs when the server answers the download log and releases the back-button lock set
            // after a successful download.
            callback = (handle) => {
                p.backBtnLock = false;
            };

            // The signal is kept so a cancel press in the popup can stop the download.
            var signal = AssetControl.DownloadMusic( md, (progress, isDone, isFailed) => {
                this.downloadProgress = progress;

                // 다운로드 완료되었는지 체크
                if ( isDone ) {
                    // 실패?
                    if( isFailed ) {
                        this.OpenInstallFailedPopup( md );
                        return;
                    }

                    // On success the texts switch to the finished state, and the message is fixed
                    // to one hundred percent with no decimals ("P0").
                    p.icon = LocaleControl.GetString( 120801001 );
                    p.title = LocaleControl.GetString( 120802001 );
                    p.message = 1.0f.ToString( "P0", System.Globalization.CultureInfo.InvariantCulture );


                    // The back button stays locked until the download-log request reports back.
                    p.backBtnLock = true;
                    // 서버에 다운로드 하여 정보를 업데이트
                    client.command.Game.createMusicDownloadLog( callback, md.Code );
                }
            });

            // OK waits briefly behind the loading indicator, then completes with true; any other
            // button cancels the download signal and completes with false.
            Popup.Open( "System/Popup_Gauge", p, (pop, btn) => {
                if(btn.isOk) {
                    LoadingIndicator.Active();

                    Wait.Active( 1, true, data => {
                        LoadingIndicator.Complete();
                        this.Complete( true );
                    });
                    return;
                }
                CancellableSignal.Cancel( signal );
                this.Complete( false );
            });
        }

        /// <summary>
        /// 다운로드 실패한 팝업을 알림
        /// </summary>
        /// <param name="md"></param>
		private void OpenInstallFailedPopup( MusicControl.Data md ) {
			var p = new Popup.Params();
            p.icon = LocaleControl.GetString( 120901001 );
			p.title = LocaleControl.GetString( 120902001 );
			p.message = LocaleControl.GetString( 120903001 );
			p.btnOkText = LocaleControl.GetString( 120904001 );
			p.btnCancelText = LocaleControl.GetString(120904002);

			// Retrying waits briefly behind the loading indicator, then reopens the gauge popup,
			// which starts a new download.
			Popup.Open( "Popup_Gauge_Failed", p, (pop, btn) => {
				// 다시 시도하는 경우
				if( btn.isOk ) {
					LoadingIndicator.Active();
					Wait.Active ( 1, true, data => {
						LoadingIndicator.Complete();

						this.OpenInstallMusicPopup( md );
					});
					return;
				}
				
				// Declining the retry ends the run with false.
				this.Complete( false );
			});
		}
	}


}
