/*
 * Wraps the store's server operations as static calls, each sending one request through
 * client.request under the "Store" group with userObjectID, accessToken and operation-specific
 * fields. Each reply is parsed in a lambda before the optional callback is invoked with the
 * handle. Purchases for oneself read a named array of RecentProvide items from the result, while
 * the overloads that send to another user pass a target ID and description and return only the
 * handle. Diamond and popup-store purchases take two steps: a Begin call yields a purchase object
 * ID, which the caller then passes with the store receipt to the matching Check call. The
 * availability check reports each requested code through a separate listener before the callback
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.command
{
    /// <summary>
    /// 상점 관련 API
    /// </summary>
    public class Store : ICommand
    {
        /// <summary>
        /// 추천 상품 구매
        /// </summary>
        public static Client.NetworkHandler buyRecommendItem(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code)
        {
            // Without an explicit step, TutorialStep.NONE is used, so both public overloads share
            // one implementation and every request includes a Step field.
            return buyRecommendItemImpl(callback, code, TutorialStep.NONE);
        }

        public static Client.NetworkHandler buyRecommendItem(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code, TutorialStep step)
        {
            return buyRecommendItemImpl(callback, code, step);
        }


        private static Client.NetworkHandler buyRecommendItemImpl(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code, TutorialStep step)
        {
            // The boolean passed to client.request is set per operation: true here, but false for
            // getBuyCount and the gifting overloads, for example. Keep each value as it is when
            // copying a call. The step is sent as its integer value.
            return client.request(handle =>
            {
                List<RecentProvide> list = null;

                // list stays null on failure or when no result came back. On success
                // "BuyRecommendItemList" must hold an array.
                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["BuyRecommendItemList"];
                    list = array.ToObject<List<RecentProvide>>();
                }

                if (callback != null) callback(handle, list);
            }, true, "Store", "BuyRecommendItem",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "RecommendStoreCode", code },
                    { "Step", (int)step }
                });
        }

        /// <summary>
        /// 추천상품 구매정보 조회
        /// </summary>
        public static Client.NetworkHandler getBuyCount(Action<Client.NetworkHandler, List<RecommendBuyCount>> callback)
        {
            return client.request(handle =>
            {
                List<RecommendBuyCount> list = null;

                // Only success is checked, so a successful reply must include a result with a
                // "RecommendBuyCountList" array. On failure the callback receives null.
                if (handle.isSucceed)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["RecommendBuyCountList"];
                    list = array.ToObject<List<RecommendBuyCount>>();
                }

                if (callback != null) callback(handle, list);
            }, false, "Store", "GetBuyCount",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken }
                });
        }
        /// <summary>
        /// 카드 팩 구입(자신에게 보내는 경우)
        /// </summary>
        public static Client.NetworkHandler buyCardPack(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code)
        {
            // When buying for oneself, the caller's own userObjectID is sent as TargetUserObjectID
            // with an empty Description. The granted items come back in "BuyCardPackResultList".
            return client.request(handle =>
            {
                List<RecentProvide> list = null;

                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["BuyCardPackResultList"];
                    list = array.ToObject<List<RecentProvide>>();
                }

                if (callback != null) callback(handle, list);
            }, true, "Store", "BuyCardPack",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "CardStoreCode", code },
                    { "TargetUserObjectID", userObjectID },
                    { "Description", string.Empty }
                });
        }
        /// <summary>
        /// 카드 팩 구입(타인에게 보내는 경우)
        /// </summary>
        public static Client.NetworkHandler buyCardPack(Action<Client.NetworkHandler> callback, short code, long targetUserObjectID, string description)
        {
            // The gifting overload sends the chosen target and description and does no parsing.
            // The caller learns the outcome only through the handle, and this overload passes
            // false to client.request where the self-purchase passes true.
            return client.request(handle =>
            {
                if (callback != null) callback(handle);
            }, false, "Store", "BuyCardPack",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "CardStoreCode", code },
                    { "TargetUserObjectID", targetUserObjectID },
                    { "Description", description }
                });
        }
        /// <summary>
        /// 헤드폰 구입(자신에게 보내는 경우)
        /// </summary>
        public static Client.NetworkHandler buyHeadphone(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code)
        {
            // Follows the self-purchase pattern of buyCardPack: own ID as target, empty
            // description, and items read from "BuyHeadphoneItemList".
            return client.request(handle =>
            {
                List<RecentProvide> list = null;

                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["BuyHeadphoneItemList"];
                    list = array.ToObject<List<RecentProvide>>();
                }

                if (callback != null) callback(handle, list);
            }, false, "Store", "BuyHeadphone",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "HeadphoneStoreCode", code },
                    { "TargetUserObjectID", userObjectID },
                    { "Description", string.Empty }
                });
        }
        /// <summary>
        /// 헤드폰 구입(타인에게 보내는 경우)
        /// </summary>
        public static Client.NetworkHandler buyHeadphone(Action<Client.NetworkHandler> callback, short code, long targetUserObjectID, string description)
        {
            // Gifting headphones returns only the handle. The description is forwarded exactly as
            // the caller gave it.
            return client.request(handle =>
            {
                if (callback != null) callback(handle);
            }, false, "Store", "BuyHeadphone",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "HeadphoneStoreCode", code },
                    { "TargetUserObjectID", targetUserObjectID },
                    { "Description", description }
                });
        }
        /// <summary>
        /// 포인트 충전(자신에게 보내는 경우)
        /// </summary>
        public static Client.NetworkHandler buyRhythmPoint(Action<Client.NetworkHandler, List<RecentProvide>> callback, short code)
        {
            // Rhythm points for oneself follow the same pattern, reading the granted items from
            // "BuyRhythmPointItemList".
            return client.request(handle =>
            {
                List<RecentProvide> list = null;

                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["BuyRhythmPointItemList"];
                    list = array.ToObject<List<RecentProvide>>();
                }

                if (callback != null) callback(handle, list);
            }, false, "Store", "BuyRhythmPoint",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "RhythmPointStoreCode", code },
                    { "TargetUserObjectID", userObjectID },
                    { "Description", string.Empty }
                });
        }
        /// <summary>
        /// 포인트 충전(타인에게 보내는 경우)
        /// </summary>
        public static Client.NetworkHandler buyRhythmPoint(Action<Client.NetworkHandler> callback, short code, long targetUserObjectID, string description)
        {
            // Gifting rhythm points sends the target and description and returns only the handle.
            return client.request(handle =>
            {
                if (callback != null) callback(handle);
            }, false, "Store", "BuyRhythmPoint",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "RhythmPointStoreCode", code },
                    { "TargetUserObjectID", targetUserObjectID },
                    { "Description", description }
                });
        }
        /// <summary>
        /// 다이아몬드 구입 시작
        /// </summary>
        public static Client.NetworkHandler buyDiamondBegin(Action<Client.NetworkHandler, long?> callback, short code, string clientVersion, Channel channel)
        {
            // First step of a diamond purchase. The server's "PurchaseObjectId" is the value
            // buyDiamondCheck later takes as purchaseObjectID. ClientVersion is sent as given, and
            // the Channel enum is sent as its integer in Device.
            return client.request(handle =>
            {
                long? result = null;

                // result stays null on failure, so a null long? tells the caller there is no
                // purchase object to check.
                if (handle.isSucceed)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable hashtable = token.ToObject<Hashtable>();
                    // The reply key is spelled "PurchaseObjectId" while request keys use "ID". The
                    // unboxing cast to long relies on Json.NET storing JSON integers as Int64; a
                    // missing or non-integer value would make it throw.
                    result = (long)hashtable["PurchaseObjectId"];
                }

                if (callback != null)
                    callback(handle, result);
            }, false, "Store", "BuyDiamondBegin",
                new Hashtable
                {
                    {"UserObjectID", userObjectID },
                    {"AccessToken", accessToken },
                    {"DiamondStoreCode", code },
                    {"ClientVersion", clientVersion },
                    {"Device", (int)channel }
                });
        }
        /// <summary>
        /// 다이아몬드 구입 확인
        /// </summary>
        public static Client.NetworkHandler buyDiamondCheck(Action<Client.NetworkHandler, RecentProvideWithEvents> callback, long purchaseObjectID, string base64EncodedReceipt, Channel channel, string transactionId = "", string payload = "")
        {
            // Second step of the diamond purchase. It sends the ID from buyDiamondBegin and the
            // receipt, which the caller must already have base64-encoded, plus a transaction ID
            // and payload that default to empty strings.
            return client.request(handle =>
            {
                RecentProvideWithEvents recentProvideWithEvents = null;

                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    // The whole result object is deserialized into RecentProvideWithEvents, unlike
                    // buyPopupStoreCheck, which fills only the list.
                    recentProvideWithEvents = token.ToObject<RecentProvideWithEvents>();
                }

                if (callback != null)
                    callback(handle, recentProvideWithEvents);
            }, true, "Store", "BuyDiamondCheck",
                new Hashtable
                {
                    {"UserObjectID", userObjectID },
                    {"AccessToken", accessToken },
                    {"PurchaseObjectID", purchaseObjectID },
                    {"StoreResult", base64EncodedReceipt },
                    {"Device", (int)channel },
                    {"TransactionID", transactionId },
                    {"Payload", payload }
                });
        }
        /// <summary>
        /// 상점 구입 시작
        /// </summary>
        public static Client.NetworkHandler buyPopupStoreBegin(Action<Client.NetworkHandler, long?> callback, short code, string clientVersion, Channel channel)
        {
            // Mirrors buyDiamondBegin but sends the code as BeginnerStoreCode and no client
            // version. The returned ID feeds buyPopupStoreCheck.
            return client.request(handle =>
            {
                long? result = null;

                if (handle.isSucceed)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable hashtable = token.ToObject<Hashtable>();
                    // Uses the same "PurchaseObjectId" key and long unboxing as buyDiamondBegin.
                    result = (long)hashtable["PurchaseObjectId"];
                }

                if (callback != null)
                    callback(handle, result);
            }, true, "Store", "BuyPopupStoreBegin",
                new Hashtable
                {
                    {"UserObjectID", userObjectID },
                    {"AccessToken", accessToken },
                    {"BeginnerStoreCode", code },
                    {"Device", (int)channel }
                });
        }
        /// <summary>
        /// 상점 구입 확인
        /// </summary>
        public static Client.NetworkHandler buyPopupStoreCheck(Action<Client.NetworkHandler, RecentProvideWithEvents> callback, long purchaseObjectID, string base64EncodedReceipt, Channel channel, string transactionId = "", string payload = "")
        {
            return client.request(handle =>
            {
                RecentProvideWithEvents result = null;

                if (handle.isSucceed && handle.response.result != null)
                {
                    // A RecentProvideWithEvents is created only on success, and only its
                    // recentProvidedList is filled, from "BuyPopupStoreItemList". Its other
                    // members stay as the constructor leaves them.
                    result = new RecentProvideWithEvents();
                    JToken token = (JObject)handle.response.result;
                    Hashtable hashtable = token.ToObject<Hashtable>();
                    JArray jsonArray = (JArray)hashtable["BuyPopupStoreItemList"];
                    result.recentProvidedList = jsonArray.ToObject<List<RecentProvide>>();
                }

                if (callback != null)
                    callback(handle, result);
            }, true, "Store", "BuyPopupStoreCheck",
                new Hashtable
                {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "PurchaseObjectID", purchaseObjectID },
                    { "StoreResult", base64EncodedReceipt },
                    { "Device", (int)channel }
                });
        }
        /// <summary>
        /// 상점 판매 여부 확인
        /// </summary>
        public static Client.NetworkHandler isAvailablePopupStore(Action<Client.NetworkHandler> callback, List<short> popupStoreCodeList, Action<int, bool> availableListener)
        {
            // The short codes are serialized to a JSON array string before the request: for
            // example [101, 205] becomes "[101,205]", sent as one string field rather than a
            // nested array.
            string jArray = JsonConvert.SerializeObject(popupStoreCodeList.ToArray());

            return client.request(handle =>
            {
                if (handle.isSucceed)
                {
                    JObject token = (JObject)handle.response.result;
                    Hashtable hashtable = token.ToObject<Hashtable>();
                    // The result list is parsed again from its string form. This works whether the
                    // value arrived as a nested object, whose ToString is JSON, or as a JSON
                    // string, but either way it must be an object keyed by code.
                    JObject popupStoreCodeResultList = JObject.Parse(hashtable["PopupStoreCodeResultList"].ToString());
                    Hashtable map = popupStoreCodeResultList.ToObject<Hashtable>();

                    // Walks the caller's list, not the reply, so the listener fires once per
                    // requested index in order, repeated codes included. For example, codes [101,
                    // 205] with the reply {"101": true, "205": false} give listener(0, true) and
                    // then listener(1, false).
                    for (int index = 0; index < popupStoreCodeList.Count; ++index)
                    {
                        string key = popupStoreCodeList[index].ToString();
                        // Each requested code must appear in the reply, since a missing key
                        // returns null and ToString cannot run on it. JSON booleans become bool,
                        // whose ToString yields True or False, and bool.Parse accepts both.
                        bool available = bool.Parse(map[key].ToString());

                        if (availableListener != null)
                            availableListener(index, available);
                    }
                }
                // The callback runs after the loop, so by then every requested code has been
                // reported to the listener.
                if (callback != null)
                    callback(handle);
            }, true, "Store", "IsAvailablePopupStore",
                new Hashtable
                {
                    {"UserObjectID", userObjectID },
                    {"AccessToken", accessToken },
                    {"PopupStoreCodeList", jArray }
                });
        }
        /// <summary>
        /// 유저 프로필 꾸미기 아이템 인벤 확장
        /// </summary>
        public static Client.NetworkHandler buyInvenExpand(Action<Client.NetworkHandler> callback)
        {
            // Expanding the inventory sends no item code, and only the handle comes back.
            return client.request(handle =>
            {
                if (callback != null)
                    callback(handle);
            }, true, "Store", "BuyInvenExpand",
                new Hashtable
                {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken }
                });
        }
        /// <summary>
        /// 이벤트 팩 정보 요청.
        /// </summary>
        public static Client.NetworkHandler getPurchaseEvent(Action<Client.NetworkHandler, List<PurchaseEventStatus>> callback)
        {
            return client.request(handle =>
            {
                List<PurchaseEventStatus> eventStatusList = null;

                // eventStatusList stays null unless the request succeeded with a result that
                // contains a "PurchaseEventList" array.
                if (handle.isSucceed && handle.response.result != null)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["PurchaseEventList"];
                    eventStatusList = array.ToObject<List<PurchaseEventStatus>>();
                }

                if (callback != null)
                    callback(handle, eventStatusList);
            }, true, "Store", "GetPurchaseEvent",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                });
        }
    }
}
