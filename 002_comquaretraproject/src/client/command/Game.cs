/*
 * Wraps the "Game" server actions (stage start and completion, tutorial steps, stage status,
 * challenge give-up, download logging and ad rewards) as static calls that each build a parameter
 * table and pass it, together with a response lambda, to ICommand.client.request. Each call sends
 * the stored user ID and access token, and each lambda decodes the JSON result only when the
 * handle reports success, then always invokes the caller's callback, passing null or zero on
 * failure. stageStart stores the returned music ID as Client.sessionID, which stageComplete and
 * getRPAfterMovieAds then send, so a stage must be started before those calls.
 */
namespace com.quaretra.project.client.command
{	
	using Client = com.quaretra.project.client.Client;
	using NetworkHandler = Client.NetworkHandler;
	using Challenge = com.quaretra.project.client.model.account.Challenge;
	using RecentProvide = com.quaretra.project.client.model.account.RecentProvide;
	using Record = com.quaretra.project.client.model.account.Record;
	using Storage = com.quaretra.project.client.storage.Storage<short,com.quaretra.project.client.model.account.Record>;
	
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	
	public class Game : ICommand
	{
		
		/// <summary>
		/// Typed view of the StageStart result; Newtonsoft fills these fields from the matching
		/// JSON properties.
		/// </summary>
		private class StageStartResponse
		{
			public long musicID;
			public Challenge challenge;
		}
		
		/// <summary>
		/// Starts a stage for the given music code and difficulty and hands the callback the
		/// server's current challenge, or null when the request fails.
		/// </summary>
		public static NetworkHandler stageStart( Action<NetworkHandler, Challenge> callback,
			                                     short musicCode,
		                                         short difficult )
		{
			return ICommand.client.request( ( handle ) => {
				
				long musicID = 0;
				Challenge infinityChallenge = null;
				
				if ( handle.isSucceed == true ) {
					
					JObject container = handle.response.result as JObject;
					StageStartResponse result = container.ToObject<StageStartResponse>();
					
					musicID = result.musicID;
					infinityChallenge = result.challenge;
					
					// The cast keeps only the low 32 bits of the long, so a musicID of 4294967297
					// would become session 1; the later SessionID parameters use this stored
					// value.
					Client.sessionID = (int)( musicID );
					
				}
				
				// The callback runs on failure too, so callers must check handle.isSucceed before
				// trusting the null challenge.
				if ( callback != null ) {
					callback( handle, infinityChallenge );
				}
				
			}
			, false
		    , "Game"
		    , "StageStart"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
				{ "MusicID", musicCode },
				{ "Difficult", difficult }
			    }
		    );
			
		}
		
		/// <summary>
		/// Reports play results for the session opened by stageStart and returns the reward list
		/// plus the quantity of the league headphone gift, which stays 0 when no such reward is
		/// present.
		/// </summary>
		public static NetworkHandler stageComplete( Action<NetworkHandler, List<RecentProvide>, int> callback,
			                                        int score,
			                                        short miss,
			                                        short good,
			                                        short perfect,
			                                        short sPerfect,
			                                        short combo,
			                                        long leaderCardObjectID,
			                                        bool missionVerify )
		{
			return ICommand.client.request( ( handle ) => {
				
				List<RecentProvide> stageCompleteRewardList = null;
				int leaderGift = 0;
				
				// Unlike stageStart, this also skips decoding when the result is absent, leaving a
				// null list and a gift of 0.
				if ( handle.isSucceed == true && handle.response.result != null ) {
					
					JObject container = handle.response.result as JObject;
					Hashtable result = container.ToObject<Hashtable>();
					
					// Nested arrays in the Hashtable come back as JArray tokens, so they are cast
					// and converted again into typed objects.
					JArray stageCompleteRewardListContainer = (JArray)result[ "StageCompleteRewardList" ];
					stageCompleteRewardList = stageCompleteRewardListContainer.ToObject<List<RecentProvide>>();
					if ( stageCompleteRewardList != null ) {
						// Null entries are skipped, and only the first entry whose tag contains
						// the gift name is counted, because the loop stops there.
						for ( int i = 0; i < stageCompleteRewardList.Count; ++i ) {
							RecentProvide recentProvide = stageCompleteRewardList[ i ];
							if ( recentProvide == null ) {
								continue;
							}
							if ( recentProvide.tag.Contains( "leagueGiftHeadPhone" ) == true ) {
								leaderGift = recentProvide.quantity;
								break;
							}
						}
					}

				}
				
				if ( callback != null ) {
					callback(
						handle,
						stageCompleteRewardList,
						leaderGift
					);
				}
				
			}
			, true
		    , "Game"
		    , "StageComplete"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
				{ "SessionID", Client.sessionID },
				{ "Score", score },
				{ "Miss", miss },
				{ "Good", good },
				{ "Perfect", perfect },
				{ "SPerfect", sPerfect },
				{ "Combo", combo },
				{ "LeaderCardObjectID", leaderCardObjectID },
				{ "MissionVerify", missionVerify }
			    }
		    );
		}
		
		/// <summary>
		/// Marks a tutorial step done and returns whatever the server lists under
		/// TutorialCompleteList, or null on failure or an empty result.
		/// </summary>
		public static NetworkHandler tutorialStepComplete( Action<NetworkHandler, List<RecentProvide>> callback,
			                                               short step )
		{
			return ICommand.client.request( ( handle ) => {
				
				List<RecentProvide> resultList = null;
				if ( handle.isSucceed == true && handle.response.result != null ) {
					
					JObject container = handle.response.result as JObject;
					Hashtable result = container.ToObject<Hashtable>();
					
					JArray resultContainer = (JArray)result[ "TutorialCompleteList" ];
					resultList = resultContainer.ToObject<List<RecentProvide>>();
				}
				
				if ( callback != null ) {
					callback( handle, resultList );
				}
				
			}
			, false
		    , "Game"
		    , "TutorialStepComplete"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
				{ "Step", step }
			    }
		    );
		}
		
		/// <summary>
		/// Typed view of the GetStageStatus result: per-music records plus the active challenge.
		/// </summary>
		private class StageStatusResponse
		{
			public Record[] musicList;
			public Challenge challenge;
		}
		
		/// <summary>
		/// Fetches stage status, stores every music record in Storage as a side effect, and gives
		/// the callback only the challenge.
		/// </summary>
		public static NetworkHandler getStageStatus( Action<NetworkHandler, Challenge> callback )
		{
			return ICommand.client.request( ( handle ) => {
				
				Challenge infinityChallenge = null;
				Record[] musicRecords = null;
				
				if ( handle.isSucceed == true ) {
					
					JObject container = handle.response.result as JObject;
					StageStatusResponse result = container.ToObject<StageStatusResponse>();
					
					musicRecords = result.musicList;
					// A challenge whose musicID is 0 or less is treated as no active challenge, so
					// the callback gets null.
					if ( result.challenge.musicID > 0 ) {
						infinityChallenge = result.challenge;
					}
					
					// Each record is keyed by its musicID, which matches the short key type of
					// this Storage.
					Storage.Open( musicRecords, ( v ) => { return v.musicID; }, "Storage" );
				}
				
				if ( callback != null ) {
					callback( handle, infinityChallenge );
				}
				
			}
			, false
		    , "Game"
		    , "GetStageStatus"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
			    }
		    );
			
		}
		
		
		/// <summary>
		/// Abandons the current challenge; the callback receives only the raw handle.
		/// </summary>
		public static NetworkHandler giveUpChallenge( Action<NetworkHandler> callback )
		{
			return ICommand.client.request( ( handle ) => {
				
				if ( callback != null ) {
					callback( handle );
				}
				
			}
			, false
		    , "Game"
		    , "GiveUpChallenge"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
			    }
		    );
			
		}
		
		/// <summary>
		/// Logs a music download for the given ID; no result is decoded.
		/// </summary>
		public static NetworkHandler createMusicDownloadLog( Action<NetworkHandler> callback,
		    												 int musicId )
		{
			return ICommand.client.request( ( handle ) => {
				
				if ( callback != null ) {
					callback( handle );
				}
				
			}
			, false
		    , "Game"
		    , "CreateMusicDownloadLog"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
				{ "MusicID", musicId }
			    }
		    );
		}
		
		/// <summary>
		/// Asks for rewards granted after watching a video ad for the current session, read from
		/// GetRpRewardList; null on failure or an empty result.
		/// </summary>
		public static NetworkHandler getRPAfterMovieAds( Action<NetworkHandler, List<RecentProvide>> callback )
		{
			return ICommand.client.request( ( handle ) => {
				List<RecentProvide> resultList = null;
				if ( handle.isSucceed == true && handle.response.result != null ) {
					
					JObject container = handle.response.result as JObject;
					Hashtable result = container.ToObject<Hashtable>();
					
					JArray resultContainer = (JArray)result[ "GetRpRewardList" ];
					resultList = resultContainer.ToObject<List<RecentProvide>>();
				}
				
				if ( callback != null ) {
					callback( handle, resultList );
				}
				
			}
			, false
		    , "Game"
		    , "GetRPAfterMovieAds"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID },
				{ "AccessToken", Client.accessToken },
				{ "SessionID", Client.sessionID }
			    }
		    );
		}

		
		
	}
}
