/*
 * Wraps two Platform commands: reading the server timestamp and checking for an asset bundle.
 * checkAssetBundle falls back to Client.assetVersion when no version is given. It writes the
 * returned version back only when the callback accepts the bundle, so the stored version moves
 * only on acceptance.
 */
using System.Collections;
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using com.quaretra.project.client.model.asset;

namespace com.quaretra.project.client.command
{
    public class Platform : ICommand
    {
        #region //!タイムスタンプを取得する.
        /// <summary>
        /// タイムスタンプを取得する.
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler getTimestamp(Action<Client.NetworkHandler, long> callback, bool isIgnoreAsset = false)
        {
            return client.request(
                (handle) => {
                    long timestamp = 0;
                    if (handle.isSucceed)
                    {
                        JObject dictionary = (JObject)handle.response.result;
                        Hashtable result = dictionary.ToObject<Hashtable>();
                        // The unboxing cast needs TimeStamp to arrive as an integral JSON number.
                        // On failure the callback receives 0 instead.
                        timestamp = (long)result["TimeStamp"];
                    }

                    if(callback != null) callback(handle, timestamp);
                }, isIgnoreAsset, "Platform", "GetTimestamp", new Hashtable());
        }
        #endregion


        #region //!アセットをチェックする.
        /// <summary>
        /// アセットをチェックする.
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="clientAssetBundleVersion">クライアント側アセットのバージョン</param>
        public delegate bool OnInstallAsset(Client.NetworkHandler handle, AssetContext bundle);
        public static Client.NetworkHandler checkAssetBundle(OnInstallAsset callback, int clientAssetBundleVersion = -1)
        {
            // -1 means "use the stored version", so version -1 itself can never be requested
            // explicitly.
            if(clientAssetBundleVersion == -1) clientAssetBundleVersion = Client.assetVersion;
            return client.request(
                (handle) => {
                    AssetContext bundle = null;
                    if(handle.isSucceed && handle.response.result != null) {
                        JObject dictionary = (JObject)handle.response.result;
                        bundle = dictionary.ToObject<AssetContext>();
                    }
                    // The callback's return value decides whether the stored version advances.
                    // Returning false, or receiving a null bundle, leaves Client.assetVersion
                    // unchanged.
                    if(callback != null && callback(handle, bundle)) {
                        if(bundle != null) Client.assetVersion = bundle.version;
                    }
                }, true,
                "Platform", "CheckAssetBundle", new Hashtable() {
                {"ClientAssetBundleVersion", clientAssetBundleVersion},
            });
        }
        #endregion
    }
}
