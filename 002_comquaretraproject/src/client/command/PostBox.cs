/*
 * Wraps the PostBox server operations as static calls that each send one request through
 * client.request with the group "PostBox", an action name and a Hashtable holding userObjectID and
 * accessToken, plus a message ID where one is needed. Each reply arrives in a lambda. Where the
 * operation returns data, the lambda reads handle.response.result as a JSON object, converts it to
 * a Hashtable and deserializes one named array from it. The optional callback is invoked after any
 * parsing, so the caller gets the handle whether or not the request succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.storage;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.command
{
    /// <summary>
    /// 프레젠트 박스 API
    /// </summary>
    public class PostBox : ICommand
    {
        /// <summary>
        /// 첨부 아이템 획득
        /// </summary>
        public static Client.NetworkHandler takeAttachment(Action<Client.NetworkHandler, List<RecentProvide>> callback, long messageObjectID)
        {
            // Returns whatever client.request returns, so the caller holds a handle for this
            // request as well as receiving one in the callback.
            return client.request(handle =>
            {
                List<RecentProvide> list = null;

                // list stays null when the request failed or the server sent no result, so callers
                // must null-check it. On success the result must hold "PostBoxRewardList" as an
                // array, or the cast yields null and ToObject cannot run.
                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["PostBoxRewardList"];
                    list = array.ToObject<List<RecentProvide>>();
                }

                // The callback receives the handle even on failure, which lets the caller inspect
                // isSucceed. A null callback simply drops the parsed list.
                if (callback != null) callback(handle, list);
            }, false, "PostBox", "TakeAttachment",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "MessageObjectID", messageObjectID }
                });
        }
		/// <summary>
		/// 첨부 아이템 전부 획득
		/// </summary>
		public static Client.NetworkHandler takeAttachmentAll(Action<Client.NetworkHandler, List<RecentProvide>> callback)
        {
            return client.request(handle =>
            {
                // Parses the reply the same way as takeAttachment, but the request carries no
                // MessageObjectID.
                List<RecentProvide> list = null;

                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["PostBoxRewardList"];
                    list = array.ToObject<List<RecentProvide>>();
                }

                if (callback != null) callback(handle, list);
            }, false, "PostBox", "TakeAttachmentAll",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken }
                });
        }
        /// <summary>
        /// 메시지 삭제
        /// </summary>
        public static Client.NetworkHandler delete(Action<Client.NetworkHandler> callback, long messageObjectID)
        {
            // Delete returns no payload, so the callback only receives the handle for checking the
            // outcome.
            return client.request(handle =>
            {
                if (callback != null) callback(handle);
            }, false, "PostBox", "Delete",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "MessageObjectID", messageObjectID }
                });
        }
        /// <summary>
        /// 메시지 새로고침
        /// </summary>
        public static Client.NetworkHandler pullNoticeMessage(Action<Client.NetworkHandler> callback)
        {
            // PullNoticeMessage, like Delete, parses nothing and passes the handle straight
            // through.
            return client.request(handle =>
            {
                if (callback != null) callback(handle);
            }, false, "PostBox", "PullNoticeMessage",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken }
                });
        }
        /// <summary>
        /// 메시지 목록 조회
        /// </summary>
        public static Client.NetworkHandler getMessageList(Action<Client.NetworkHandler> callback)
        {
            return client.request(handle =>
            {
                // Only success is checked here, not a non-null result. A successful reply must
                // therefore carry a result with a "MessageList" array, or parsing fails before the
                // callback runs.
                if (handle.isSucceed)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["MessageList"];
                    // The messages go to Storage<long, Message>.Open, keyed by each message's
                    // objectID under the name "Storage". The callback runs after this call and
                    // receives only the handle, never the messages.
                    Storage<long, Message>.Open(array.ToObject<Message[]>(), v => v.objectID, "Storage");
                }

                if (callback != null) callback(handle);
            }, false, "PostBox", "GetMessageList",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken }
                });
        }
    }
}
