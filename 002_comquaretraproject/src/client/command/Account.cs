/*
 * Sends Account requests through the shared client. Each static method builds a Hashtable of named
 * parameters and passes it with the class and method names. It also supplies a lambda that, on
 * success, converts handle.response.result with Newtonsoft.Json and then calls the caller's
 * callback. Callbacks run on failure too, with null results. login stores Client.userObjectID and
 * Client.accessToken, and changeAuthentication may replace the token. Most other methods send both
 * values, so they depend on a successful login first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.command {
	public class Account : ICommand {
		/// <summary>
		/// Sends an empty parameter table; on success the whole result becomes an Authentication,
		/// otherwise the callback gets null.
		/// </summary>
		public static Client.NetworkHandler createAuthentication(Action<Client.NetworkHandler, Authentication> callback) {
			return Account.client.request((Client.NetworkHandler handle)=>{
				Authentication object_1 = null;
				if (handle.isSucceed) {
					JObject result_1 = (JObject)(handle.response.result);
					object_1 = result_1.ToObject<Authentication>();
				}
				
				if (callback != null) {
					callback(handle, object_1);
				}
			}, false,
				"Account",
				"CreateAuthentication",
				new Hashtable()
			);
		}

		/// <summary>
		/// The callback gets only the handle, and any result is read from it by the caller; the
		/// channel is sent as its short value under DeviceValue.
		/// </summary>
		public static Client.NetworkHandler createAccount(Action<Client.NetworkHandler> callback, AuthProvider authProvider, string authProviderUserID, string authProviderAccessToken, string nickname, short languageCode, Channel channel, bool isIgnoreAssetUpdate = true) {
			return Account.client.request((Client.NetworkHandler handle)=>{
                if (callback != null)
                {
					callback(handle);
				}
			}, false,
				"Account",
				"CreateAccount",
				new Hashtable {
					{"AuthProviderValue", authProvider},
					{"UserID", authProviderUserID},
					{"AccessToken", authProviderAccessToken},
					{"Nickname", nickname},
					{"LanguageCode", languageCode},
					{"DeviceValue", (short)channel}
				}
			);
		}

		public static Client.NetworkHandler login(Action<Client.NetworkHandler, Player, long?> callback, AuthProvider authProvider, string authProviderUserID, string authProviderAccessToken, Channel channel, bool immediately, bool isUpdateAccessToken = false, bool isIgnoreAssetUpdate = false) {
			// request and requestFront both match RequestFunc, so the flag picks the sender
			// without duplicating the call below.
			RequestFunc rf = null;
			if (isUpdateAccessToken) {
				rf = Account.client.requestFront;
			} else {
				rf = Account.client.request;
			}
			return rf((Client.NetworkHandler handle)=>{
					Player player = null;
					long? authObjectId = null;
					if (handle.isSucceed) {
						JObject result = (JObject)(handle.response.result);
						// The result is parsed twice: once into LoginResponse for the player and
						// auth ID, and once as a Hashtable to look for an optional AccessToken.
						LoginResponse res = result.ToObject<LoginResponse>();
						player = res.player;
						// The nickname arrives beside the user object rather than inside it, so it
						// is copied onto the player.
						player.nickname = res.nickname;
						authObjectId = res.authObjectID;

						// Later commands read Client.userObjectID and Client.accessToken from
						// here, so they rely on this login having succeeded.
						Client.userObjectID = player.objectID;
						
                        Hashtable hash = result.ToObject<Hashtable>();
                        // If the response carries no AccessToken, the previously stored token is
                        // kept.
                        if(hash.ContainsKey("AccessToken"))
                        {
                            Client.accessToken = hash["AccessToken"].ToString();
                        }
					}
					
					// On failure the callback still runs, with a null player and a null auth ID.
					if (callback != null) {
						callback(handle, player, authObjectId);
					}
				}, 
				isIgnoreAssetUpdate,
				"Account",
				"Login",
				new Hashtable {
					{"AuthProviderValue", authProvider},
					{"UserID", authProviderUserID},
					{"AccessToken", authProviderAccessToken},
					{"Device", (short)channel},
					{"Immediately", immediately}
				}
			);
		}

		/// <summary>
		/// Sends the session token as AccessToken and the provider token as AuthAccessToken, so the
		/// two are not confused.
		/// </summary>
		public static Client.NetworkHandler leave(Action<Client.NetworkHandler> callback, AuthProvider authProvider, string authProviderUserID, string currentAuthProviderAccessToken) {
			return Account.client.request((Client.NetworkHandler handle)=>{
				if (callback != null) {
					callback(handle);
				}
			}, false,
				"Account",
				"Leave",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"AuthProviderValue", authProvider},
					{"AuthUserID", authProviderUserID},
					{"AuthAccessToken", currentAuthProviderAccessToken}
				}
			);
		}

		/// <summary>
		/// Only sends the current user ID and token; no new token is stored here, so anything
		/// returned is left for the callback to read from the handle.
		/// </summary>
		public static Client.NetworkHandler refreshAccessToken(Action<Client.NetworkHandler> callback) {
			return Account.client.request((Client.NetworkHandler handle)=>{
					if (callback != null) {
						callback(handle);
					}
				}, false,
				"Account",
				"RefreshAccessToken",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken}
				}
			);
		}

		/// <summary>
		/// Deserialization target for the login result; the JSON key user fills player, and the
		/// other fields match by name.
		/// </summary>
		private class LoginResponse {
			public string nickname;
			public long authObjectID;

			[JsonProperty("user")]
			public Player player;
		}
		
		public static Client.NetworkHandler changeAuthentication(Action<Client.NetworkHandler, List<RecentProvide>> callback, long authObjectId, string curAuthAccessToken, AuthProvider authProvider, string newAuthUserID, string newAuthAccessToken, Channel newChannel) {
			return Account.client.request(handle=>{
				List<RecentProvide> authenticationRewardList = null;
				if (handle.isSucceed) {
					JObject result = (JObject)(handle.response.result);
					Hashtable hash = result.ToObject<Hashtable>();
					// The Hashtable indexer yields null for a missing key, so an absent reward
					// list leaves authenticationRewardList null instead of failing.
					JArray authenticationRewardListStr = (JArray)hash["AuthenticationRewardList"];
					// 새로운 Authentication에 대한 보상이 생길 경우 받아옴
					if (authenticationRewardListStr != null) {
						authenticationRewardList = authenticationRewardListStr.ToObject<List<RecentProvide>>();
					}
					
                    // 계정 전환 시 AccessToken 값 변경됨
                    if (hash.ContainsKey("AccessToken"))
                    {
                        Client.accessToken = hash["AccessToken"].ToString();
                    }
				}
				
				if (callback != null) {
					callback(handle, authenticationRewardList);
				}
			}, false,
				"Account",
				"ChangeAuthentication",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"AuthObjectID", authObjectId},
					{"CurrentAuthProviderAccessToken", curAuthAccessToken},
					
					{"NewAuthProviderValue", authProvider},
					{"NewAuthProviderUserID", newAuthUserID},
					{"NewAuthProviderAccessToken", newAuthAccessToken},
					{"NewDevice", newChannel}
				}
			);
		}
		
		public static Client.NetworkHandler changeLanguage(Action<Client.NetworkHandler> callback, short language) {
			return Account.client.request(handle => {
				if(callback != null) {
					callback(handle);
				}
			}, false,
				"Account",
				"ChangeLanguage",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"NewLanguageValue", language}
				}	
			);
		}
		
		public static Client.NetworkHandler changeProfileImage(Action<Client.NetworkHandler> callback, short artistCode) {
			return Account.client.request(handle => {
				if(callback != null) {
					callback(handle);
				}
			}, false,
				"Account",
				"ChangeProfileImage",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"NewArtistCode", artistCode}
				}	
			);
		}

		/// <summary>
		/// Sends the nickname under the same NewNickname key that changeNickname uses.
		/// </summary>
		public static Client.NetworkHandler isValidNickname(Action<Client.NetworkHandler> callback, string nickname) {
			return Account.client.request(handle => {
				if(callback != null) {
					callback(handle);
				}
			}, false,
				"Account",
				"IsValidNickname",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"NewNickname", nickname}
				}	
			);
		}

		public static Client.NetworkHandler changeNickname(Action<Client.NetworkHandler> callback, string nickname) {
			return Account.client.request(handle => {
				if(callback != null) {
					callback(handle);
				}
			}, false,
				"Account",
				"ChangeNickname",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"NewNickname", nickname}
				}	
			);
		}
		
		/// <summary>
		/// Passes the raw handle to the callback; unlike getUserDataWithNickname, it does not turn
		/// the result into a User.
		/// </summary>
		public static Client.NetworkHandler getUserData(Action<Client.NetworkHandler> callback, long searchUserObjectID) {
			return Account.client.request(handle => {
				if(callback != null) {
					callback(handle);
				}
			}, false,
				"Account",
				"GetUserData",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"SearchUserObjectID", searchUserObjectID}
				}	
			);
		}
		
		public static Client.NetworkHandler getUserDataWithNickname(Action<Client.NetworkHandler, User> callback, string nickname) {
			return Account.client.request(handle => {
				User user = null;
				if (handle.isSucceed) {
					JObject result = (JObject)(handle.response.result);
					Hashtable response = result.ToObject<Hashtable>();
					// On success, the user is read from the User entry of the result.
					JObject userStr = (JObject)response["User"];
					user = userStr.ToObject<User>();
				}
				
				if (callback != null) {
					callback(handle, user);
				}
			}, false,
				"Account",
				"GetUserDataWithNickname",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"SearchNickname", nickname}
				}	
			);
		}

		/// <summary>
		/// The shared signature of request and requestFront, which lets login hold either one in a
		/// single variable.
		/// </summary>
		private delegate Client.NetworkHandler RequestFunc(Action<Client.NetworkHandler> callback, bool ignoreAsset, string clazz, string method, Hashtable paramz);
	}
}
