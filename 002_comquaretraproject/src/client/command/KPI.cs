/*
 * Sends KPI aggregation and reporting requests to the server under the "KPI" command group, one
 * static wrapper per operation. Six metric families are covered: IID/IUU, DAU, purchaser UU, daily
 * sales, monthly sales and music info. Each family has a Sum call, a Get call and a CreateExcel
 * call. Every method calls client.request in the same way, passing a null-safe callback wrapper,
 * the command name, a Hashtable of target period fields and KPI_API_Time_Out. Nothing is parsed
 * here: the caller receives the raw NetworkHandler both as the return value and through the
 * callback, and reads the result from it.
 */
using System.Collections;
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;


///
/// KPI
///
namespace com.quaretra.project.client.command
{
    /// <summary>
    /// Stateless set of static request builders. The only shared value is the timeout constant,
    /// which every method passes as the final argument, so all KPI calls use the same limit
    /// whichever metric they touch.
    /// </summary>
    public class KPI : ICommand
    {
        #region //! define
        //! API Time out
        private const float KPI_API_Time_Out = 600.0f;
        #endregion


        // ========================================================
        #region //!ユーザアクセス数IID/IUU集計
        /// <summary>
        /// ユーザアクセス数IID/IUU集計
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        /// <param name="targetDay">対象日</param>
        public static Client.NetworkHandler sumIUU(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth, int targetDay)
        {
            // The Sum methods send year, month and day, while their Get and CreateExcel partners
            // send only year and month. A Sum call therefore targets a single day, and the reads
            // and exports target a whole month. None of the values is range-checked here; a month
            // of 13 or a day of 0 reaches the server unchanged.
            return client.request(
                (handle) => {
                    // The wrapper only forwards the handle. A null callback is allowed, and the
                    // reply is then simply not handed to anyone.
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "SumIUU", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
                {"TargetDay", targetDay},
            }, KPI_API_Time_Out);
        }
		#endregion

        #region //!IID/IUU取得
        /// <summary>
        /// IID/IUU取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler getIUU(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Reads back IID/IUU figures for one month. The keys match those of sumIUU without
            // TargetDay, so the whole family uses the same field names on the wire.
            return client.request(
                (handle) => {
                    // This is the same pass-through wrapper as everywhere else in this class.
                    // Whether the request succeeded has to be checked by the callback through the
                    // handle.
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "GetIUU", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion

        #region //!IID/IUUエクセル作成
        /// <summary>
        /// IID/IUUエクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler createIUUExcel(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Requests an Excel export of the month's IID/IUU data. Only the period is sent, and
            // whatever the reply contains is left to the callback to interpret.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "CreateIUUExcel", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion


        // ========================================================
        #region //!ユーザアクセス数DAU集計
        /// <summary>
        /// ユーザアクセス数DAU集計
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        /// <param name="targetDay">対象日</param>
        public static Client.NetworkHandler sumDAU(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth, int targetDay)
        {
            // Uses the same three-field period as sumIUU but sends the SumDAU command. The command
            // string is the only difference between the Sum methods, so a new metric follows this
            // same shape under a new name.
            return client.request(
                (handle) => {
                    // If the callback is null, the call still goes out and the returned handler
                    // remains the caller's only way to see the outcome.
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "SumDAU", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
                {"TargetDay", targetDay},
            }, KPI_API_Time_Out);
        }
		#endregion

        #region //!DAU取得
        /// <summary>
        /// DAU取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler getDAU(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Month-scoped read of DAU data. It shares the TargetYear and TargetMonth keys with
            // sumDAU and createDAUExcel.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "GetDAU", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion

        #region //!DAUエクセル作成
        /// <summary>
        /// DAUエクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler createDAUExcel(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // DAU Excel export for one month. Only the command name separates it from
            // createIUUExcel and the other export methods.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "CreateDAUExcel", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion


        // ========================================================
        #region //!課金者UU集計
        /// <summary>
        /// 課金者UU集計
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        /// <param name="targetDay">対象日</param>
        public static Client.NetworkHandler sumPurchaseUU(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth, int targetDay)
        {
            // Purchaser UU aggregation for a single day. Like every call in this class, it passes
            // KPI_API_Time_Out to the longer request overload rather than using the overload
            // without a timeout argument.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "SumPurchaseUU", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
                {"TargetDay", targetDay},
            }, KPI_API_Time_Out);
        }
		#endregion

        #region //!課金者UU取得
        /// <summary>
        /// 課金者UU取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler getPurchaseUU(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Reads the purchaser UU figures for the given year and month.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "GetPurchaseUU", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion

        #region //!課金者UUエクセル作成
        /// <summary>
        /// 課金者UUエクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler createPurchaseUUExcel(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Excel export of purchaser UU data for one month. As with the other exports, the
            // caller has to read the outcome from the handle.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "CreatePurchaseUUExcel", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion


        // ========================================================
        #region //!日別売上集計
        /// <summary>
        /// 日別売上集計
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        /// <param name="targetDay">対象日</param>
        public static Client.NetworkHandler sumDailySales(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth, int targetDay)
        {
            // Daily sales aggregation takes a specific day, like the other Sum calls.
            // getDailySales and createDailySalesExcel below then address the data by year and
            // month only.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "SumDailySales", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
                {"TargetDay", targetDay},
            }, KPI_API_Time_Out);
        }
		#endregion

        #region //!日別売上取得
        /// <summary>
        /// 日別売上取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler getDailySales(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Month-scoped read of the daily sales figures. The response is passed on untouched
            // for the callback to interpret.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "GetDailySales", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion

        #region //!日別売上エクセル作成
        /// <summary>
        /// 日別売上エクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler createDailySalesExcel(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Excel export of daily sales for one month, built exactly like the other CreateExcel
            // requests.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "CreateDailySalesExcel", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion


        // ========================================================
        #region //!月別売上集計
        /// <summary>
        /// 月別売上集計
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler sumMonthlySales(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Monthly sales break the pattern by one level. The Sum call takes only year and
            // month, and the Get and CreateExcel calls take only the year.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "SumMonthlySales", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
		#endregion

        #region //!月別売上取得
        /// <summary>
        /// 月別売上取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        public static Client.NetworkHandler getMonthlySales(Action<Client.NetworkHandler> callback, int targetYear)
        {
            // Year-only request: the Hashtable holds the single TargetYear key, and no month is
            // sent.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "GetMonthlySales", new Hashtable() {
                {"TargetYear", targetYear},
            }, KPI_API_Time_Out);
        }
        #endregion

        #region //!月別売上エクセル作成
        /// <summary>
        /// 月別売上エクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        public static Client.NetworkHandler createMonthlySalesExcel(Action<Client.NetworkHandler> callback, int targetYear)
        {
            // Excel export keyed only by year, matching the scope of getMonthlySales.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "CreateMonthlySalesExcel", new Hashtable() {
                {"TargetYear", targetYear},
            }, KPI_API_Time_Out);
        }
        #endregion


        // ========================================================
        #region //!楽曲情報集計
        /// <summary>
        /// 楽曲情報集計
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        /// <param name="targetDay">対象日</param>
        public static Client.NetworkHandler sumMusicInfo(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth, int targetDay)
        {
            // Music info aggregation for one day, following the three-field Sum pattern again.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "SumMusicInfo", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
                {"TargetDay", targetDay},
            }, KPI_API_Time_Out);
        }
		#endregion

        #region //!楽曲情報取得
        /// <summary>
        /// 楽曲情報取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler getMusicInfo(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Reads the music info for a year and month under the GetMusicInfo command.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "GetMusicInfo", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion

        #region //!楽曲情報エクセル作成
        /// <summary>
        /// 楽曲情報エクセル作成
        /// </summary>
        /// <param name="callback">コールバック</param>
        /// <param name="targetYear">対象年</param>
        /// <param name="targetMonth">対象月</param>
        public static Client.NetworkHandler createMusicInfoExcel(Action<Client.NetworkHandler> callback, int targetYear, int targetMonth)
        {
            // Music info Excel export for a year and month, sent with the same wrapper and timeout
            // as every other method here.
            return client.request(
                (handle) => {
                    if(callback != null) callback(handle);
                }, null, false,
                "KPI", "CreateMusicInfoExcel", new Hashtable() {
                {"TargetYear", targetYear},
                {"TargetMonth", targetMonth},
            }, KPI_API_Time_Out);
        }
        #endregion
    }
}
