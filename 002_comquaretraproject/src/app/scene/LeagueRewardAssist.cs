/*
 * Runs the league reward sequence as a chain of asynchronous callbacks, each step opening the next
 * from its completion handler. Start checks the reward timing, requests the reward and branches on
 * the result. On success, the ranking popup leads to the result popup (only when the class
 * changed), then to the reward receipt, and the chain ends by refreshing the rank. The single
 * completion callback stored on the shared instance is fired by Complete when the chain stops,
 * whichever branch it took.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;
using Ext.Collection.AntiGC;
using static Ext.Unity3D.Cdn.WWWFile;
using System;
using System.Collections.Generic;

namespace com.quaretra.project.app.scene
{
	public class LeagueRewardAssist
	{
		public delegate void CompleteCallback();
		private CompleteCallback completeCallback = null;

        /// <summary>
        /// Open creates this lazily and reuses it. A second Open while a flow is still running
        /// replaces the stored callback, so only the latest caller is notified. Close only drops
        /// this reference, and callbacks already queued keep their own reference to the instance,
        /// so a started flow still runs to its end.
        /// </summary>
        private static LeagueRewardAssist Instance = null;
		public static void Open(CompleteCallback callback = null)
		{
			if (LeagueRewardAssist.Instance == null)
				LeagueRewardAssist.Instance = new LeagueRewardAssist();

			LeagueRewardAssist.Instance.Start(callback);
		}

		public static void Close()
		{
			LeagueRewardAssist.Instance = null;
		}

		/// <summary>
		/// Clears the callback after calling it, so a later stray Complete does nothing and the
		/// caller is notified at most once per Start.
		/// </summary>
		private void Complete()
		{
			if (this.completeCallback != null)
				this.completeCallback();
			
			this.completeCallback = null;			
		}

		private void Start(CompleteCallback callback)
		{
			this.completeCallback = callback;			
			
			DateTime now = TimeControl.CurrentTime;
			// When the time check fails, no request is made and the caller is notified right away.
			if ( LeagueControl.IsReward( now ) == true )
			{
				LoadingIndicator.Active();
				LeagueControl.GetReward( (API_RESULT result, LeagueControl.Reward reward) => 
				{
					LoadingIndicator.Complete();
					// Results not listed here finish the flow at once.
					switch ( result )
					{
					case API_RESULT.Ok: OpenRankingPopup( reward ); break;
					case API_RESULT.NotRewardTiming:
						OpenNotReardTimingPopup( () =>
						{
							this.RequestLeagueGetRank();
						} );
						break;
					case API_RESULT.RewardPeriodOver:
						this.RequestLeagueGetRank();
						break;
					case API_RESULT.HaveReward:
						OpenHaveRewardPopup( () =>
						{
							this.RequestLeagueGetRank();
						} );
						break;
					default: Complete(); break;
					}
					
				} );			
				
			}
			else
			{
				Complete();
			}
		}

		private void OpenRankingPopup( LeagueControl.Reward reward )
		{
			FastArray< LeagueControl.RewardRanking > rankingList = reward.RankingList;
			
			int count = rankingList.Count;
			List< DownloadPath > downloadPaths = new List<DownloadPath>();
			// Gathers every texture the ranking rows need into one list, so they load in a single
			// preload before the popup is built. Null rows are skipped here and again when the
			// rows are made.
			for ( int i=0; i<count; ++i )
			{
				LeagueControl.RewardRanking ranking = rankingList[ i ];
				if ( ranking != null )
					ranking.ExtractPath(downloadPaths);
			}								
			
			LoadingIndicator.Active();
			AssetControl.PreloadTexture(downloadPaths, () =>
			{
				LoadingIndicator.Complete();
				LeagueRankingPopup.Params popParams = new LeagueRankingPopup.Params();
				popParams.icon = LocaleControl.GetString( 37101001 );
				popParams.title = LocaleControl.GetString( 37102001 );
				popParams.btnOkText = LocaleControl.GetString( 37104001 );
				popParams.useBtnX = true;
				
				popParams.trophyIndex = (int)LeagueControl.LeagueClass;
				popParams.className = LeagueControl.ClassName;
				popParams.myRank = LeagueControl.MyRanking.Rank;
				popParams.promote = LeagueControl.Promote;
				popParams.degrade = LeagueControl.Degrade;				
				popParams.itemParams = new List< RankingItem.Params >();
				
				for ( int i=0; i<count; ++i )
				{
					LeagueControl.RewardRanking ranking = rankingList[ i ];
					
					if ( ranking != null )
					{						
						RankingItem.Params rankingItemParams = new RankingItem.Params();
						// Row type is chosen in the order Me, Promote, Degrade, plain, so the
						// player's own row keeps the Me look even inside a promote or degrade
						// zone. With count 10, Promote 3 and Degrade 3, indices 0 to 2 are promote
						// rows, 7 to 9 (10 - 3 <= i) are degrade rows and 3 to 6 are plain.
						if ( ranking.IsMe == true )
						{
							rankingItemParams = ViewControl.GetRankingItemViewData( ranking, RankingItem.TYPE.Me );				
						}
						else if ( i < LeagueControl.Promote )
						{							
							rankingItemParams = ViewControl.GetRankingItemViewData( ranking, RankingItem.TYPE.Promote );				
						}
						else if ( count - LeagueControl.Degrade <= i  )
						{
							rankingItemParams = ViewControl.GetRankingItemViewData( ranking, RankingItem.TYPE.Degrade );				
						}
						else
						{
							rankingItemParams = ViewControl.GetRankingItemViewData( ranking );
						}
					
						popParams.itemParams.Add( rankingItemParams );
					}
				}
				
				// Any button, including the close button enabled by useBtnX, moves on to the
				// result popup.
				Popup.Open( "Custom/Popup_League_Ranking", popParams, ( pop, btn ) =>
				{		
					OpenResultPopup( reward );
				} );
			});
		}
		
		private void OpenResultPopup( LeagueControl.Reward reward )
		{
			DownloadPath profilePath = ViewControl.ToProfilePath( reward.MyRanking.ProfileArtistCode );
			List< DownloadPath > downloadPaths = new List<DownloadPath>();
			downloadPaths.Add( profilePath );				
			
			LoadingIndicator.Active();
			AssetControl.PreloadTexture(downloadPaths, () =>
			{
				LoadingIndicator.Complete();

				// The result popup is shown only when the class changed, and promotion means a
				// rise in the class value: LeagueClass 2 and UpdateClass 3 give isPromote true. An
				// unchanged class goes straight to the receipt.
				if ( reward.LeagueClass != reward.UpdateClass )
				{
					LeagueResultPopup.Params popParams = new LeagueResultPopup.Params();
					popParams.icon = LocaleControl.GetString( 100301001 );
					popParams.title = LocaleControl.GetString( 30112001 );
					popParams.btnOkText = LocaleControl.GetString( 100304001 );
					popParams.profilePath = profilePath;
					popParams.nickname = reward.MyRanking.Name;
					// The shown rank is the stored rank plus one, so a stored 0 appears as 1.
					popParams.rank = reward.MyRanking.Rank + 1;
					popParams.isPromote = reward.LeagueClass < reward.UpdateClass;

					// A class missing from storage leaves its trophy index and name unset on the
					// params rather than stopping the popup.
					LeagueWeeklyInfoData beforeClassInfoData = Storage<short, LeagueWeeklyInfoData>.Find( (short)reward.LeagueClass );
					if ( beforeClassInfoData != null  )
					{
						popParams.leagueTrophyIndex = (int)reward.LeagueClass;
						popParams.leagueClassName = LocaleControl.GetString( beforeClassInfoData.className );
					}

					LeagueWeeklyInfoData updateClassInfoData = Storage<short, LeagueWeeklyInfoData>.Find( (short)reward.UpdateClass );
					if ( updateClassInfoData != null )
					{
						popParams.updateTrophyIndex = (int)reward.UpdateClass;
						popParams.updateClassName = LocaleControl.GetString( updateClassInfoData.className );						
					}
					
					Popup.Open( "Custom/Popup_League_Result", popParams, (btn, p)=>
					{
						OpenRewardReceiptPopup( reward );				
					} );
				}
				else
				{
					OpenRewardReceiptPopup( reward );
				}
			});
		}
				
		private void OpenRewardReceiptPopup( LeagueControl.Reward reward )
		{
			// The provide queue is cleared first, so rewards from an earlier use do not appear in
			// this receipt.
			ProvideControl.Clear();			
			ProvideControl.AddRewards( reward.ProvideList );
			
			string title = LocaleControl.GetString( 121201001 );
			string desc = LocaleControl.GetString( 121202001 );
			string buttonText = LocaleControl.GetString( 121204001 );
			ProvideControl.AddParams( new ProvideControl.Param( ProvideControl.TYPE.All, title, desc, buttonText ) );
			ProvideControl.Open( () =>
			{		
				this.RequestLeagueGetRank();
			} );
		}
		
		private void RequestLeagueGetRank()
		{
			// Clears the cached leader card on the local user before asking for the rank again.
			UserControl.Me.leaderCard = null;
			
			LoadingIndicator.Active();
			LeagueControl.GetRank( ( result ) =>
			{
				LoadingIndicator.Complete();
				switch ( result )
				{
				// Ok and any other result finish the flow.
				case API_RESULT.Ok:
				default: Complete(); break;
				}
			} );								
		}
		
		private void OpenNotReardTimingPopup( System.Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 121211001 );
			popParams.title = LocaleControl.GetString( 121212001 );
			popParams.message = LocaleControl.GetString( 121213001 );
			popParams.btnOkText = LocaleControl.GetString( 121214001 );
			Popup.Open( "System/Popup_Notice_1Btn", popParams, (pop, btn) =>
			{ 				
				if ( callback != null )
					callback();
			} );
		}
		
		private void OpenHaveRewardPopup( System.Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 121231001 );
			popParams.title = LocaleControl.GetString( 121232001 );
			popParams.message = LocaleControl.GetString( 121233001 );
			popParams.btnOkText = LocaleControl.GetString( 121234001 );
			Popup.Open( "System/Popup_Notice_1Btn", popParams, ( pop, btn ) =>
			{
				if ( callback != null )
					callback();
			} );
		}			
	}
}
