/*
 * Sends administrative commands to the server for master data, maintenance mode, test records and
 * user support. Every method uses the same client.request overload, with an empty command
 * category, a flat Hashtable of arguments and Manage_API_Time_Out. The raw NetworkHandler is
 * handed back without parsing the result. Unlike LeagueWeekly, these calls add no user ID or
 * access token to their arguments. getMasterData takes a master version and a master name, the
 * same kinds of value that getMasterVersion and getAllMasterNames deal in.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;


///
/// Manage
///
namespace com.quaretra.project.client.command
{
    /// <summary>
    /// The class holds no state. Its single constant is shared by every request, so all
    /// administrative calls use the same time limit.
    /// </summary>
    public class Manage : ICommand
    {
        #region //! define
        //! API呼び出しの最大待機時間
        private const float Manage_API_Time_Out = 600.0f;
        #endregion


        // ========================================================
        #region //!マスターデータ変換
        /// <summary>
        /// マスターデータ変換
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler convertMasterDataFromExcel(Action<Client.NetworkHandler> callback)
        {
            // No arguments are sent. An empty Hashtable is still passed because the overload takes
            // one, and the category is string.Empty rather than a group name like "KPI".
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "ConvertMasterDataFromExcel", new Hashtable() {
            }, Manage_API_Time_Out);
        }
        #endregion

        #region //!マスターデータ登録
        /// <summary>
        /// マスターデータ登録
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler importMasterData(Action<Client.NetworkHandler> callback)
        {
            // No arguments are sent, so nothing about what gets imported is chosen on the client
            // side.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "ImportMasterData", new Hashtable() {
            }, Manage_API_Time_Out);
        }
		#endregion

        #region //!マスターバージョン変更
        /// <summary>
        /// マスターバージョン変更
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="changeVersion">変更後のバージョン</param>
        public static Client.NetworkHandler changeMasterVersion(Action<Client.NetworkHandler> callback, int changeVersion)
        {
            // The new version is boxed as an int under MasterVersion. The two read calls below
            // cast their version to long before boxing it under the same key.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "ChangeMasterVersion", new Hashtable() {
                {"MasterVersion", changeVersion},
            }, Manage_API_Time_Out);
        }
		#endregion

        #region //!マスターバージョン取得
        /// <summary>
        /// マスターバージョン取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler getMasterVersion(Action<Client.NetworkHandler> callback)
        {
            // Takes no arguments. The version arrives in the handle's response, and the callback
            // reads it from there.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "GetMasterVersion", new Hashtable() {
            }, Manage_API_Time_Out);
        }
        #endregion

        #region //!全マスター名前取得
        /// <summary>
        /// 全マスター名前取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetMasterVersion">対象のマスター</param>
        public static Client.NetworkHandler getAllMasterNames(Action<Client.NetworkHandler> callback, int targetMasterVersion)
        {
            // The cast widens the int before it is boxed, so the Hashtable holds a long rather
            // than an int under MasterVersion.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "GetAllMasterNames", new Hashtable() {
                {"MasterVersion", (long)targetMasterVersion},
            }, Manage_API_Time_Out);
        }
        #endregion

        #region //!マスターデータ取得
        /// <summary>
        /// マスターデータ取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetMasterVersion">対象のマスター</param>
        /// <param name="targetMasterName">対象のデータ</param>
        /// <param name="offset">取得開始件数</param>
        /// <param name="count">取得する件数</param>
        public static Client.NetworkHandler getMasterData(Action<Client.NetworkHandler> callback, int targetMasterVersion, string targetMasterName, int offset, int count)
        {
            // Paged read: offset is the starting record and count is the page size. Reading 50 at
            // a time, for example, means calls with offset 0, 50, 100 and so on. Neither value is
            // checked here, so negative numbers are sent as given.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "GetMasterData", new Hashtable() {
                {"MasterVersion", (long)targetMasterVersion},
                {"MasterName", targetMasterName},
                {"Offset", offset},
                {"Count", count},
            }, Manage_API_Time_Out);
        }
        #endregion

        #region //! シャードマップ登録
        /// <summary>
        /// シャードマップ登録
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler registerInitialShardMap(Action<Client.NetworkHandler> callback)
        {
            // Sends the RegisterInitialShardMap command with no arguments.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "RegisterInitialShardMap", new Hashtable() {
            }, Manage_API_Time_Out);
        }
        #endregion

        #region //!ダミーワールドレコードを作成
        /// <summary>
        /// ダミーワールドレコードを作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="musicId">楽曲ID</param>
        public static Client.NetworkHandler createDummyWorldRecord(Action<Client.NetworkHandler> callback, int musicId)
        {
            // Only the music ID is sent. Each call targets one piece of music.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "CreateDummyWorldRecord", new Hashtable() {
                {"MusicID", musicId},
            }, Manage_API_Time_Out);
        }
        #endregion

        #region アイテム添付メッセージ
        /// <summary>
        /// アイテム添付メッセージを送る
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="nickname">送信先ニックネーム</param>
        /// <param name="subject">件名</param>
        /// <param name="description">説明</param>
        /// <param name="addItemId">贈るアイテムID</param>
        /// <param name="addItemQuantity">アイテムの数量</param>
        public static Client.NetworkHandler addItemMessage(Action<Client.NetworkHandler> callback, string nickname, string subject, string description,int addItemId,int addItemQuantity)
        {
            // Sends one item ID and one quantity per call, so attaching several item kinds takes
            // several calls. The recipient is identified by nickname. The key order inside the
            // Hashtable has no effect on the request.
            return client.request(
                (handle) =>
                {
                    if (callback != null) callback(handle);
                }, null, false,
                string.Empty, "AddItemMessage", new Hashtable() {
                   {"Nickname", nickname },
                   {"AddItemId",addItemId },
                   {"AddItemQuantity",addItemQuantity },
                    {"Subject",subject },
                    {"Description",description },
                }, Manage_API_Time_Out);
        }
        #endregion

        #region //!全ミッションの取得
        /// <summary>
        /// 全ミッションの取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="nickname">ニックネーム</param>
        public static Client.NetworkHandler createAllMissionRecord(Action<Client.NetworkHandler> callback, string nickname)
        {
            // The target account is identified by nickname, not by user ID.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                string.Empty, "CreateAllMissionRecord", new Hashtable() {
                {"Nickname", nickname},
            }, Manage_API_Time_Out);
        }
        #endregion


        #region 作業メンテナンスの状態取得
        /// <summary>
        /// 作業メンテナンスの状態取得
        /// </summary>
        public static Client.NetworkHandler getMaintenanceState(Action<Client.NetworkHandler> callback)
        {
            // Reads the current maintenance state and sends no arguments.
            return client.request(
                (handle) =>
                   {

                       if (callback != null) callback(handle);
                   }, null, false, string.Empty, "GetMaintenanceState", new Hashtable() {
                }, Manage_API_Time_Out);
        }
        #endregion

        #region 作業メンテナンスを状態変更
        /// <summary>
        /// 作業メンテナンスを状態変更
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="setMaintenance">セットするメンテナンス</param>
        public static Client.NetworkHandler setMaintenanceState(Action<Client.NetworkHandler> callback, bool setMaintenance)
        {
            // The bool is sent as 1 or 0 rather than as true or false; for example,
            // setMaintenanceState(cb, true) sends SetMaintenanceState = 1.
            return client.request(
                (handle) =>
                {


                    if (callback != null) callback(handle);
                }, null, false, string.Empty, "SetMaintenanceState", new Hashtable()
                {
                    {"SetMaintenanceState",setMaintenance ? 1 : 0}
                }, Manage_API_Time_Out);
        }
        #endregion

        #region //!半強制を適応かのIPアドレスを追加
        /// <summary>
        /// 半強制を適応かのIPアドレスを追加
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="ipAddress">IPアドレス</param>
        public static Client.NetworkHandler setMaintenanceIgnoreIPAddress(Action<Client.NetworkHandler> callback, string ipAddress)
        {
            // Sends the AddMaintenanceIgnoreIPAddress command, so each call adds one address. The
            // string goes out as given, with no format check.
            return client.request(
                (handle) => {
                    if (callback != null) callback(handle);
                }, null, false,
                string.Empty, "AddMaintenanceIgnoreIPAddress", new Hashtable() {
                {"IPAddress", ipAddress},
            }, Manage_API_Time_Out);

        }
        #endregion

        #region//!ユーザー検索
        /// <summary>
        /// ユーザー検索
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="userId">ユーザーId</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="emailAddress">アドレス</param>
        public static Client.NetworkHandler searchUser(Action<Client.NetworkHandler> callback, string userId,string userName,string emailAddress)
        {
            // All three search terms are always sent, even when null or empty. The ID travels as a
            // string under UserIdStr, while createUserInfoExcel sends a long under UserId.
            return client.request(
                (handle) => {
                    if (callback != null) callback(handle);
                }, null, false,
                string.Empty, "SearchUser", new Hashtable() {
                {"UserIdStr", userId},
                {"UserName", userName},
                {"EmailAddress", emailAddress},
            }, Manage_API_Time_Out);
        }
        #endregion

        #region//!ユーザー情報のエクセル作成
        /// <summary>
        /// ユーザー情報のエクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="userId">ユーザーId</param>
        public static Client.NetworkHandler createUserInfoExcel(Action<Client.NetworkHandler> callback,long userId)
        {
            // Takes the numeric user ID and boxes it as a long under UserId.
            return client.request(
                (handle) => {
                    if (callback != null) callback(handle);
                }, null, false,
                string.Empty, "CreateUserInfoExcel", new Hashtable() {
                {"UserId",userId},
            }, Manage_API_Time_Out);
        }
        #endregion

        #region//! 消息認証のパスワードを再発行
        /// <summary>
        /// 消息認証のパスワードを再発行する
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="emailAddress">アドレス</param>
        /// <param name="nickname">ニックネーム</param>
        /// <param name="resetPassword">リセットパスワード</param>
        public static Client.NetworkHandler resetPassword(Action<Client.NetworkHandler> callback, string emailAddress,string nickname,string resetPassword)
        {
            // Sends the email address, nickname and new password together in a single request.
            return client.request(
                (handle) => {
                    if (callback != null) callback(handle);
                }, null, false,
                string.Empty, "ResetPassword", new Hashtable() {
                {"EmailAddress",emailAddress},
                {"Nickname",nickname},
                {"ResetPassword",resetPassword},

            }, Manage_API_Time_Out);
        }
        #endregion
    }
}
