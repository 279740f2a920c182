/*
 * Sends CardBook requests with the stored user ID and access token. getList reads the card book
 * entries of a target user, and regist submits card IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using com.quaretra.project.client.model.account;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.command {
	public class CardBook : ICommand {
	public static Client.NetworkHandler getList(Action<Client.NetworkHandler, List<CardBookInfo>> callback, long targetUserObjectID) {
			return CardBook.client.request((Client.NetworkHandler handle)=>{
				List<CardBookInfo> cardBookInfoList = null;
				// Parses whenever a result is present, without checking isSucceed.
				if (handle.response.result != null) {
					JObject result = (JObject)(handle.response.result);
					Hashtable response = result.ToObject<Hashtable>();
					JArray list;
					// The list may arrive under CardList or under CardBookList; CardList is used
					// when both exist.
					if (response.ContainsKey("CardList")) {
						list= (JArray)response["CardList"];
					} else {
						list= (JArray)response["CardBookList"];
					}
					cardBookInfoList = list.ToObject<List<CardBookInfo>>();
				}
				
				if (callback != null) {
					callback(handle, cardBookInfoList);
				}
			}, false,
				"CardBook",
				"GetList",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"TargetUserObject", targetUserObjectID}
				}
			);
		}
		
		/// <summary>
		/// The card IDs are sent as one string, so the caller builds their list format.
		/// </summary>
		public static Client.NetworkHandler regist(Action<Client.NetworkHandler> callback, string cardObjectIDList) {
			return CardBook.client.request(handle=>{
				if (callback != null) {
					callback(handle);
				}
			}, false,
				"CardBook", 
				"Regist",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken},
					{"CardObjectIDList", cardObjectIDList}
				}	
			);
		}
	}
}
