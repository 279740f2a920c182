/*
 * Wraps the server's card inventory actions as static calls. Each method builds a Hashtable
 * holding the current Client.userObjectID and Client.accessToken plus its own arguments, and
 * passes it to client.request with "CardInventory" and an action name. It returns the
 * NetworkHandler that request gives back. The lambda it passes runs with that handler once the
 * request finishes; upgrade, intensify and getCardList first turn a successful result into model
 * objects and then call the caller's callback. Card ID arrays go to the server as JSON strings.
 */
using Newtonsoft.Json;
using System;

namespace com.quaretra.project.client.command
{
    using NetworkHandler = Client.NetworkHandler;

    public class CardInventory : ICommand
    {
        /// <summary>
        /// The callback gets the handler whether the request succeeded or failed, so it must check
        /// handle.isSucceed itself; a null callback is skipped.
        /// </summary>
        public static NetworkHandler equip(Action<NetworkHandler> callback, long cardObjectID)
        {
            return client.request((handle) =>
            {
                if (callback != null)
                {
                    callback(handle);
                }
            }
            , false, "CardInventory", "Equip"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
                , { "CardObjectID", cardObjectID}
            });
        }

        public static NetworkHandler multiEquip(Action<NetworkHandler> callback, long[] cardObjectID)
        {
            // The ID array is sent as one JSON string under the same CardObjectID key that equip
            // uses for a single ID, so {3, 7} goes out as "[3,7]".
            string cardObjectIDs = JsonConvert.SerializeObject(cardObjectID);

            return client.request((handle) =>
            {
                if (callback != null)
                {
                    callback(handle);
                }
            }
            , false, "CardInventory", "MultiEquip"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
                , { "CardObjectID", cardObjectIDs}
            });
        }

        public static NetworkHandler unequip(Action<NetworkHandler> callback, long cardObjectID)
        {
            return client.request((handle) =>
            {
                if (callback != null)
                {
                    callback(handle);
                }
            }
            , false, "CardInventory", "Unequip"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
                , { "CardObjectID", cardObjectID}
            });
        }

        /// <summary>
        /// priceRate goes to the server under the DiscountRate key, and requestCardObjectID and
        /// targetCardObjectID are sent as separate keys.
        /// </summary>
        public static NetworkHandler upgrade(Action<NetworkHandler, com.quaretra.project.client.model.account.CardIntensify> callback, long requestCardObjectID, short priceRate, long targetCardObjectID)
        {
            return client.request((handle) =>
            {
                // This stays null unless the request succeeded, so the callback receives null with
                // a failed handler.
                model.account.CardIntensify cardIntensify = null;
                if (handle.isSucceed)
                {
                    // The cast assumes the result is a JSON object and throws if it is any other
                    // JSON type.
                    var resultJObj = (Newtonsoft.Json.Linq.JObject)handle.response.result;
                    cardIntensify = resultJObj.ToObject<model.account.CardIntensify>();
                }

                if (callback != null)
                {
                    callback(handle, cardIntensify);
                }
            }
            , false, "CardInventory", "Upgrade"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
                , { "RequestCardObjectID", requestCardObjectID}
                , { "TargetCardObjectID", targetCardObjectID}
                , { "DiscountRate", priceRate}
            });
        }

        /// <summary>
        /// This overload sends TutorialStep.NONE as the step, and the other overload lets the
        /// caller pass a step.
        /// </summary>
        public static NetworkHandler intensify(Action<NetworkHandler, com.quaretra.project.client.model.account.CardIntensify> callback, long intensifyCardObjectID, short priceRate, params long[] materialCardObjectID)
        {
            return intensifyImpl(callback, intensifyCardObjectID, priceRate, model.type.TutorialStep.NONE, materialCardObjectID);
        }
        public static NetworkHandler intensify(Action<NetworkHandler, com.quaretra.project.client.model.account.CardIntensify> callback, long intensifyCardObjectID, short priceRate, model.type.TutorialStep step, params long[] materialCardObjectID)
        {
            return intensifyImpl(callback, intensifyCardObjectID, priceRate, step, materialCardObjectID);
        }
        /// <summary>
        /// The material IDs are sent as one JSON list; a call with no materials sends "[]".
        /// </summary>
        static NetworkHandler intensifyImpl(Action<NetworkHandler, com.quaretra.project.client.model.account.CardIntensify> callback, long intensifyCardObjectID, short priceRate, model.type.TutorialStep step, params long[] materialCardObjectID)
        {
            string list = JsonConvert.SerializeObject(materialCardObjectID);

            // Success handling matches upgrade, but the request uses the Intensify action, a
            // TargetCardObjectIDList key and an extra Step value sent as the enum's int.
            return client.request((handle) =>
            {
                model.account.CardIntensify cardIntensify = null;
                if (handle.isSucceed)
                {
                    var resultJObj = (Newtonsoft.Json.Linq.JObject)handle.response.result;
                    cardIntensify = resultJObj.ToObject<model.account.CardIntensify>();
                }

                if (callback != null)
                {
                    callback(handle, cardIntensify);
                }
            }
            , false, "CardInventory", "Intensify"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
                , { "RequestCardObjectID", intensifyCardObjectID}
                , { "TargetCardObjectIDList", list}
                , { "DiscountRate", priceRate}
                , { "Step", ((int)step) }
            });
        }

        /// <summary>
        /// It sends only the card ID with the user credentials, and the callback gets just the
        /// handler, with no parsed result.
        /// </summary>
        public static NetworkHandler sell(Action<NetworkHandler> callback, long cardObjectID)
        {
            return client.request((handle) =>
            {
                if (callback != null)
                {
                    callback(handle);
                }
            }
            , false, "CardInventory", "Sell"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
                , { "CardObjectID", cardObjectID}
            });
        }

        public static NetworkHandler getCardList(Action<NetworkHandler> callback)
        {
            return ICommand.client.request((handle) =>
            {
                if (handle.isSucceed)
                {
                    var resultJObj = (Newtonsoft.Json.Linq.JObject)handle.response.result;
                    // The result is turned into a Hashtable so the CardList entry can be looked up
                    // by key.
                    var table = resultJObj.ToObject<System.Collections.Hashtable>();

                    // The cast assumes CardList is a JSON array; a missing key gives null and
                    // fails at ToObject below.
                    var cardAry = (Newtonsoft.Json.Linq.JArray)table["CardList"];

                    // The cards are given to the storage keyed by each card's objectID, under the
                    // name "Storage".
                    storage.Storage<Int64, model.account.Card>.Open(
                        cardAry.ToObject<model.account.Card[]>(),
                        v => v.objectID,
                        "Storage");
                }

                // The callback runs after the storage call, so on success it can read the newly
                // loaded cards.
                if (callback != null)
                {
                    callback(handle);
                }
            }
            , false, "CardInventory", "GetCardList"
            , new System.Collections.Hashtable() {
                { "UserObjectID",  Client.userObjectID}
                , { "AccessToken", Client.accessToken}
            });
        }
    }
}
