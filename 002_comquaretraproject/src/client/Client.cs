/*
 * Queues API requests as handler objects and runs them one at a time from a single coroutine. Each
 * request's JSON payload is encoded into a form field and sent with version and option headers,
 * and the handler waits for completion or a timeout. Callers enqueue through request, requestFront
 * or requestRetry on the singleton, and each enqueue starts the polling coroutine unless it is
 * already running. Every finished handler dispatches in the same way: server invoke entries go to
 * listeners registered by name, success goes to the request callback, and any failure goes to
 * every registered exception handler. Handlers finalized while still holding a WWW park it in a
 * shared list that updateDispose disposes later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Ext.Unity3D;
using Newtonsoft.Json;
using com.quaretra.project.client.model.protocol;


namespace com.quaretra.project.client {

	public sealed class Client {

		/// <summary>
		/// startRequest appends "/" and then clazz and method joined with no separator, so clazz
		/// "User" with method "Login" is sent to endpoint + "/UserLogin".
		/// </summary>
		public static string endpoint = "http://localhost:51892/api";  // 担当の方 で変わる。

		/// <summary>
		/// api バージョン (Connectorのバージョン
		/// </summary>
		public static int apiVersion = 8;

		/// <summary>
		/// NetworkHandler.code returns these for the transport-level failure statuses, which have
		/// no server response code to report.
		/// </summary>
		public const short ERROR_TIMEOUT = -32002;
		public const short ERROR_HTTP = -32003;
		public const short ERROR_TIMEOUT_AND_DISPOSE = -32004;

		/// <summary>
		/// メンテナンス中のエラーコード
		/// </summary>
		public const int Error_Maintenance = -99999;

		//Basic認証用の情報
		public const string Basic_Auth_Id = "YOUR_BASIC_AUTH_ID";
		/// <summary>
		/// Joined with Basic_Auth_Id as "id:pass", UTF-8 encoded and Base64 encoded into an
		/// Authorization header, and only while IsManage is true.
		/// </summary>
		public const string Basic_Auth_Pass = "YOUR_BASIC_AUTH_PASS";

		//////////////////////////////////////////////////////////////////////////

		// シングルトンインスタンス
		private static volatile Client uniqueInstance;

		// 排他ロック用オブジェクト
		private static object syncRoot = new object();

		// プロパティ
		public bool isWork { get; private set; }
		/// <summary>
		/// transactionPoll reads this only before taking the next handler, so a handler already
		/// being driven keeps running; the per-handler timer pause is separate and set through
		/// NetworkHandler.setSuspended.
		/// </summary>
		public bool isPaused { get; private set; }

		// アセットバージョン
		public static int assetVersion {
			get {
				// Persisted in PlayerPrefs with 0 when never written; it is read for the
				// Asset-Version header each time a request starts, so a new value applies to every
				// request sent afterwards.
				return PlayerPrefs.GetInt("assetVersion", 0);
			}
			set {
				PlayerPrefs.SetInt("assetVersion", value);
			}
		}

		// ハンドラキュー
		private LinkedList<NetworkHandler> handlerQueue = new LinkedList<NetworkHandler>();

		/// <summary>
		/// Private so the only instance is the one created by the instance property.
		/// </summary>
		private Client() {}

		// マスターデータ authフレッグ
		public static bool IsManage = false;

		// フレッグをONにするメソット
		public static void setManageFlag()
		{
			// Nothing in this class clears the flag, so every request started after this call
			// carries the Basic Authorization header.
			IsManage = true;
		}

		/// <summary>
		/// userObject ID
		/// </summary>
		public static long? userObjectID;

		/// <summary>
		/// accessToken
		/// </summary>
		public static string accessToken;

		/// <summary>
		/// 現在のセッションID
		/// ログイン時に設定してください
		/// </summary>
		public static int sessionID = 0;

		/// <summary>
		/// 新着メッセージがあるかどうか
		/// </summary>
		public static bool isNewMessage = false;

		/// <summary>
		/// 復帰アテンダンスがあるかどうかのフラグ
		/// </summary>
		public static bool isComebackAttendance = false;

		/// <summary>
		/// 所持ダイヤ情報
		/// </summary>
		public static int diamondPaid = 0;
		public static int diamondFree = 0;

		// シングルトンパターンの実装
		public static Client instance { get {
				// Double-checked locking: the outer check skips the lock once the instance exists,
				// the inner check stops two threads that both passed the outer check from each
				// creating one, and volatile makes the published reference visible to other
				// threads.
				if (uniqueInstance == null) {
					lock (syncRoot) {
						if (uniqueInstance == null) {
							uniqueInstance = new Client ();
						}
					}
				}

				return uniqueInstance;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// 通信マネージャ (static)
		//////////////////////////////////////////////////////////////////////////

		// レスポンスの Invokeイベント コールバックセット
		private static ClientObserver<string, object[]> invokeListener = new ClientObserver<string, object[]> ();

		public static void registInvokeListener (string invokeName, Action<object[]> listener)
		{
			invokeListener.regist (invokeName, listener);
		}

		public static void unregistInvokeListener (string invokeName, Action<object[]> listener)
		{
			invokeListener.unregist (invokeName, listener);
		}

		public static void unregistInvokeListenerAllByName (string invokeName)
		{
			invokeListener.unregistAllByKey (invokeName);
		}

		public static void unregistInvokeListenerAll ()
		{
			invokeListener.unregistAll ();
		}

		/// <summary>
		/// NetworkHandler.dispatch calls this for every invoke entry in a response, before the
		/// success callback or the exception handlers run.
		/// </summary>
		public static void notifyInvoke (string invokeName, params object[] paramz)
		{
			invokeListener.notify (invokeName, paramz);
		}

		// 例外ハンドラ
		private static ClientObserverSimple<NetworkHandler> exceptionHandler = new ClientObserverSimple<NetworkHandler> ();

		/// <summary>
		/// Handlers registered here receive every NetworkHandler that ends with any status other
		/// than Succeed, including timeouts and HTTP errors; lastErrorCode is set just before they
		/// are called.
		/// </summary>
		public static void registExceptionHandler (Action<NetworkHandler> listener)
		{
			exceptionHandler.regist (listener);
		}

		public static void unregistExceptionHandler (Action<NetworkHandler> listener)
		{
			exceptionHandler.unregist (listener);
		}

		public static void unregistExceptionHandlerAll ()
		{
			exceptionHandler.unregistAll ();
		}

		private static void notifyException (NetworkHandler handle)
		{
			exceptionHandler.notifyAll (handle);
		}

		//////////////////////////////////////////////////////////////////////////
		// 通信マネージャ
		//////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// リクエストを実行する
		/// </summary>
		/// <param name="callback">リクエストのコールバック</param>
		/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
		/// <param name="clazz">API名</param>
		/// <param name="method">メソッド名</param>
		/// <param name="paramz">送信リクエストパラメータのハッシュ</param>
		public NetworkHandler request(Action<NetworkHandler> callback, bool ignoreAsset,  string clazz, string method, Hashtable paramz) {
			// Passing null for clazzVersion means startRequest sends no Class-Version header.
			return request(callback, null, ignoreAsset, clazz, method, paramz);
		}

		/// <summary>
		/// リクエストを実行する
		/// </summary>
		/// <param name="callback">リクエストのコールバック</param>
		/// <param name="clazzVersion">マスターデータのバージョン </param>
		/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
		/// <param name="clazz">API名</param>
		/// <param name="method">メソッド名</param>
		/// <param name="paramz">送信リクエストパラメータのハッシュ</param>
		public NetworkHandler request(Action<NetworkHandler> callback, string clazzVersion, bool ignoreAsset,  string clazz, string method, Hashtable paramz) {

			// Built with the default timers: 20 seconds to wait and a 60-second dispose limit,
			// which is timeOut times 3.
			var handler = new NetworkHandler(callback, clazzVersion, ignoreAsset, clazz, method, paramz);

			handlerQueue.AddLast(handler);

			// タスク開始
			startTask();

			return handler;
		}

		/// <summary>
		/// リクエストを実行する
		/// </summary>
		/// <param name="callback">リクエストのコールバック</param>
		/// <param name="clazzVersion">マスターデータのバージョン </param>
		/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
		/// <param name="clazz">API名</param>
		/// <param name="method">メソッド名</param>
		/// <param name="paramz">送信リクエストパラメータのハッシュ</param>
		/// <param name="timeOut">リクエスト終了もしくはタイムアウトを待つ時間</param>
		public NetworkHandler request(Action<NetworkHandler> callback, string clazzVersion, bool ignoreAsset,  string clazz, string method, Hashtable paramz, float timeOut) {

			// The given timeOut becomes the wait limit and the dispose limit is three times it, so
			// 5 gives 5 and 15 seconds.
			var handler = new NetworkHandler(callback, clazzVersion, ignoreAsset, clazz, method, paramz, timeOut);

			handlerQueue.AddLast(handler);

			// タスク開始
			startTask();

			return handler;
		}


		/// <summary>
		/// リクエストを即時実行する
		/// （キューの先頭に詰める
		/// </summary>
		/// <param name="callback">リクエストのコールバック</param>
		/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
		/// <param name="clazz">API名</param>
		/// <param name="method">メソッド名</param>
		/// <param name="paramz">送信リクエストパラメータのハッシュ</param>
		public NetworkHandler requestFront(Action<NetworkHandler> callback, bool ignoreAsset,  string clazz, string method, Hashtable paramz) {
			return requestFront (callback, null, ignoreAsset, clazz, method, paramz);
		}

		/// <summary>
		/// リクエストを即時実行する
		/// （キューの先頭に詰める
		/// </summary>
		/// <param name="callback">リクエストのコールバック</param>
		/// <param name="clazzVersion">マスターデータのバージョン </param>
		/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
		/// <param name="clazz">API名</param>
		/// <param name="method">メソッド名</param>
		/// <param name="paramz">送信リクエストパラメータのハッシュ</param>
		public NetworkHandler requestFront(Action<NetworkHandler> callback, string clazzVersion, bool ignoreAsset, string clazz, string method, Hashtable paramz) {

			var handler = new NetworkHandler(callback, clazzVersion, ignoreAsset, clazz, method, paramz);

			// Goes ahead of every waiting handler but does not interrupt the one being driven,
			// because transactionPoll removes that one from the queue before running it.
			handlerQueue.AddFirst(handler);

			// タスク開始
			startTask();

			return handler;
		}

		/// <summary>
		/// リクエスト情報でリトライを作成する
		/// </summary>
		/// <returns>新しくできたハンドラ</returns>
		public NetworkHandler requestRetry(NetworkHandler handleOld) {
			NetworkHandler handle = null;

			// isRetry is true when the old handler still has a WWW that is done or is within its
			// dispose limit; the same handler is then requeued and transactionPoll resumes waiting
			// on that WWW instead of sending again.
			if (handleOld.isRetry) {
				handle = handleOld;
			} else {
				// The new handler copies the request fields but gets the default timers, not the
				// old handler's; cancelling the old one drops its WWW so nothing resumes it.
				handle = new NetworkHandler(handleOld.request.callback, handleOld.request.clazzVersion, handleOld.request.ignoreAsset, handleOld.request.clazz, handleOld.request.method, handleOld.request.paramz);
				handleOld.cancel (); // 止める
			}

			// Retries go to the front so they run before any other queued request.
			handlerQueue.AddFirst(handle);

			// タスク開始
			startTask();

			return handle;
		}

		/// <summary>
		/// リクエストの【偽装】を実行する.
		/// "実際には通信せずに" 通信結果を返します。
		/// </summary>
		/// <param name="callback">リクエストのコールバック</param>
		/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
		/// <param name="clazz">API名</param>
		/// <param name="method">メソッド名</param>
		public NetworkHandler requestFake(Action<NetworkHandler> callback, bool ignoreAsset, string clazz, string method, Hashtable paramz) {

			// No network and no queue: setResponse and dispatch run before this method returns.
			var handler = new NetworkHandler (callback, null, ignoreAsset, clazz, method, paramz);

			Response res = new Response ();
			// setResponse counts any code other than 0 and Error_Maintenance as FailedAPI, so with
			// 1000 dispatch reaches the exception handlers and not the callback.
			res.code = 1000;
			res.result = null;
			res.invoke = null;

			handler.doFake (res);

			return handler;
		}

		/// <summary>
		/// タスクを開始する
		/// </summary>
		private void startTask() {
			// The isWork guard keeps a single poll coroutine alive; it is set before the task is
			// added, so a request made while the coroutine is starting does not add a second one.
			if (!isWork) {
				isWork = true;

				// 並列タスクなんか知るか ということで ハンドラを使わないCoroutineTaskManagerで管理することにした。
				CoroutineTaskManager.AddTask(transactionPoll());
			}
		}

		/// <summary>
		/// 停止して後始末
		/// </summary>
		public void stopAll() {
			// タスク停止
			isWork = false;

			// キューに溜まっているリクエストを全キャンセル
			foreach (var handle in handlerQueue) {
				if (handle != null) {
					// cancel marks each queued handler Canceled and drops its WWW; the handler
					// being driven has already left the queue, so it is not cancelled here and the
					// loop ends only after it finishes.
					handle.cancel ();
				}
			}

			// キューをクリアする
			handlerQueue.Clear ();
		}

		/// <summary>
		/// 一時停止
		/// </summary>
		/// <param name="paused">true:停止  false:実行</param>
		public void pause(bool paused) {
			// Only holds back the start of the next queued handler.
			this.isPaused = paused;
		}

		/// <summary>
		/// リクエストキュー処理ポーリング
		/// </summary>
		private IEnumerator transactionPoll() {

			// A single WaitForEndOfFrame is reused for every paused frame instead of allocating
			// one per yield.
			var wfef = new WaitForEndOfFrame ();

			// Re-checked after every handler; an empty queue or a cleared isWork ends the
			// coroutine, and the isWork reset after the loop lets the next enqueue start a fresh
			// one.
			while (0 < handlerQueue.Count && isWork) {

				// ポーズ中は実行待機
				if (isPaused) {
					yield return wfef;
					continue;
				}

				NetworkHandler handle = handlerQueue.First.Value;

				// Removed before it runs, so handlers added with AddFirst during its run are
				// placed ahead of the remaining ones.
				handlerQueue.RemoveFirst ();

				if ( handle.isCanceled ) {
					// キャンセルされていたら何もせず次
				} else {

					IEnumerator e = null;
					// A handler that still holds a WWW was requeued by requestRetry and only needs
					// waiting; a handler without one is sent fresh.
					if (null != handle.www) {

						// リトライモード
						e = handle.wait (this);
					} else {

						// 通常モード
						e = handle.startRequest (this);
					}

					// コルーチン待機
					while ( e.MoveNext() ) {
						// The inner enumerator is stepped by hand and its yields are passed
						// through, so the next handler cannot start until this one has finished.
						yield return e.Current;
					}
				}
			}

			isWork = false;
		}


		//////////////////////////////////////////////////////////////////////////
		// ハンドラ
		//////////////////////////////////////////////////////////////////////////

		public class NetworkHandler {
			/// <summary>
			/// The constructor uses this as the default wait limit and sets the dispose limit to
			/// three times the wait limit.
			/// </summary>
			public const float timeoutDefaultSec = 20f;
			public const float disposeDefaultSec = 60f;

			public enum STATUS {
				None,
				Succeed,
				FailedAPI,
				FailedHttp,
				FailedTimeout,
				FailedTimeoutAndDispose,
				Canceled, // 途中棄権フレッグ。 onCompleteが成功しても "Canceled" ならレスポンスをdispatchしてはいけない。(alreadyCanceled)
			}

			/// <summary>
			/// 完了を待たない切断が行われた時の通信結果 www オブジェクト
			/// をメモリプールに入れておいて、GC起動によるファイナライザで回収する
			/// </summary>
			private static LinkedList<WWW> disposeList = new LinkedList<WWW> ();

			/// <summary>
			/// While false, updateDispose returns at once and parked WWW objects stay in the list.
			/// </summary>
			public static bool updateDisposeEnabled = true;
			/// <summary>
			/// Set under the lock by the finalizer; updateDispose reads it without the lock as a
			/// cheap early exit.
			/// </summary>
			private static bool isDisposed = false; // Disposeリストに何か入っているか

			// 最後にあった例外コード
			public static int lastErrorCode { get; private set; }

			// 最後に通信されたハンドラ (pause状態変更時に利用)
			public static NetworkHandler lastCall { get; private set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="callback">コールバック</param>
			/// <param name="clazzVersion">マスターデータのバージョン</param>
			/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
			/// <param name="clazz">API名</param><param name="method">メソッド名</param><param name="paramz">送信リクエストパラメータのハッシュ</param>
			public NetworkHandler (Action<NetworkHandler>callback, string clazzVersion, bool ignoreAsset, string clazz, string method, Hashtable paramz, float timeOut = timeoutDefaultSec) {
				// The original arguments are kept in Request so requestRetry can build an
				// identical handler from them.
				request = new Request (callback, clazzVersion, ignoreAsset, clazz, method, paramz);

				// initialize
				status = STATUS.None;

				// タイマー設定
				setTimer (timeOut, timeOut * 3f);
			}

			// 切断したインスタンスをdisposeするまで一時的に避難させる場所
			~NetworkHandler() {
				// WWW情報を退避する
				if (null != www) {
					// Finalizers run on the garbage collector's thread, so the list is locked; the
					// WWW is parked here for updateDispose to dispose.
					lock (disposeList) {

						// リストに格納
						disposeList.AddLast (www);

						// 処理があるフレッグを立てる
						isDisposed = true;
					}
				}
			}

			/// <summary>
			/// 切断したインスタンスをdisposeする
			/// 主にUpdateのフレームレートが低いときに利用するとよさげ
			/// </summary>
			public static void updateDispose() {
				// 何も処理が無ければ終わり
				if (!isDisposed) {
					return;
				}

				// 有効でなければ終わり
				if (!updateDisposeEnabled) {
					return;
				}

				// リストがあるなら dispose していく
				lock (disposeList) {
					// Each node's Next is taken before the node is removed, so removal does not
					// break the walk; the flag is cleared only when the list had entries.
					var node = disposeList.First;

					if (null != node) {
						while (null != node) {

							var www = node.Value;

							if (null != www) {
								www.Dispose ();
							}

							var tmp = node;

							// 次を取得してから現在のノードを削除する
							node = node.Next;

							disposeList.Remove(tmp);
						}

						// 次回の処理まで何もしないフレッグ
						isDisposed = false;
					}
				}
			}

			/// <summary>
			/// リクエストを実行する (一度しか呼んじゃだめ。コールチンを使い回せない）
			/// </summary>
			/// <param name="client"></param>
			/// <returns></returns>
			public IEnumerator startRequest(Client client) {

				// Set before the cancel check so that setSuspended always targets the handler
				// started most recently.
				lastCall = this;

				// キャンセルされていた場合は何もしない
				if (isCanceled) {
					yield break;
				}

				// リクエスト情報
				Request req = request;

				// 応答時にクライアントで利用する乱数文字列
				var iv = client.randomString(16);
				var ivBytes = client.v (iv);
				// The cipher context is set up lazily, on the first request that finds it missing.
				if (VELRANEX.Cipher.VELRANEXCipher.Context == null) {
					VELRANEX.Cipher.VELRANEXCipher.initialize ();
				}

				// リクエスト情報をJSONに変換する
				var packet = new com.quaretra.project.client.model.protocol.Request ();

				packet.clazz = req.clazz;
				packet.method = req.method;
				packet.paramz = req.paramz;

				Hashtable param = new Hashtable ();
				// The body JSON has the shape {"AppVersion":"0.1.0","Data":paramz}; clazz and
				// method are not in it and travel only in the URL.
				param.Add ("AppVersion", "0.1.0");	// バージョン情報 ゆくゆくバージョンチェックのために追加
				param.Add ("Data", packet.paramz);	// ペイロードを個別に暗号化するために新たにツリーを追加
				var json = JsonConvert.SerializeObject (param);
				Debug.Log("データ部 : "+json);

				// 接続先URL
				var url = endpoint + "/" + packet.clazz + packet.method;

				// パラメータ
				var form = new WWWForm ();

				// The whole JSON string is encoded by VELRANEXCipher.encode and sent as the single
				// form field "param".
				form.AddField ("param", VELRANEX.Cipher.VELRANEXCipher.encode (json));


				// ヘッダ
				Dictionary<string, string> headers = new Dictionary<string, string> ();

				headers.Add ("Content-Type", "application/x-www-form-urlencoded"); // JSONマンセーするならここ変えてね
				headers.Add ("X-SuperStar-AES-IV", iv);
				headers.Add ("X-SuperStar-API-Version", apiVersion.ToString());

				headers.Add ("X-SuperStar-Asset-Version", Convert.ToString(assetVersion));
				// Boolean.ToString gives "True" or "False", so ToLower makes the header value
				// "true" or "false".
				headers.Add ("X-SuperStar-Asset-Ignore", Convert.ToString(req.ignoreAsset).ToLower());

				if (req.clazzVersion != null) {
					headers.Add ("X-SuperStar-Class-Version", req.clazzVersion);
				}

				if (Client.IsManage) {
					headers.Add ("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Basic_Auth_Id + ":" + Basic_Auth_Pass)));

				}

				// Assigning www marks the handler as sent; transactionPoll, isRetry and dispose
				// all branch on whether this field is null.
				www = new WWW(url, form.data, headers);

				// 計測開始
				requestStartTimeSec = Time.realtimeSinceStartup;

				// タイムアウト判定のためのコールチン
				var e = wait(client);

				// After each yield the handler checks for cancellation and stops, so a cancelled
				// handler never runs onComplete or dispatch after this point.
				while (e.MoveNext()) {
					yield return e.Current;

					// キャンセルが要求された場合広報も打たないように（前の処理で既にputted状態だったらダメ）
					if (isCanceled) {
						yield break;
					}
				}
			}

			/// <summary>
			/// リクエストを実行
			/// タイムアウト判定のためのコールチン
			/// </summary>
			public IEnumerator wait(Client client) {

				// タイムアウト判定のためのカウンターリセット
				pausedTimeSec = 0;
				// The wait window restarts on every call, so a resumed retry gets a new full
				// timeout, while requestStartTimeSec keeps the original send time for the dispose
				// check.
				waitStartTimeSec = Time.realtimeSinceStartup;

				// 待機時間を過ぎてなくてDoneしてないならループ継続して待つよ
				while (true) {

					float requestRealDelta = getRequestRealDeltaTimeSec ();
					// Completion needs both a finished WWW and more time since sending than
					// testLatencyTimeSec, which is 0 unless set; with setTestLatency(2), a reply
					// that arrives after 0.5 s is held until 2 s. The check comes before the first
					// yield, so a retried WWW that is already done completes at once.
					if ( testLatencyTimeSec < requestRealDelta && www.isDone ) {
						onComplete (client.keepV, requestRealDelta);
						yield break;
					}

					yield return 0;

					//途中でキャンセルされていた場合はタイムアウトの判定を行わない
					if (isCanceled) {
						yield break;
					}

					// While setSuspended has paused this handler, the timeout is not checked;
					// paused spans are subtracted in getWaitDeltaTimeSec.
					if (!isPaused) {

						float deltaTime = getWaitDeltaTimeSec();

						// A waitTimeSec of 0 turns the timeout off and the loop waits until the
						// WWW is done; with 20, a counted delta of 20.1 calls onTimeout.
						if (0 != waitTimeSec && waitTimeSec < deltaTime) {
							onTimeout (deltaTime);
							yield break;
						}
					}
				}
			}

			/// <summary>
			/// 再試行のハンドラか？
			/// </summary>
			[JsonIgnoreAttribute]
			public bool isRetry {
				get {
					// With the default 20/60 timers, an unfinished WWW 30 s after sending can be
					// retried but one at 70 s cannot; a handler that was never sent returns false,
					// so requestRetry builds a new one.
					if ( null != www ) {

						// TimeoutされたWwwって
						if (www.isDone) {

							// retryOK
							return true;
						} else {

							// disposeする必要あるかチェック
							float delta = getRequestRealDeltaTimeSec ();

							if (delta < disposeTimeSec) {

								// retryOK
								return true;
							} else {

								// dispose状態なのでretryNG
								return false;
							}
						}
					} else {

						//　あら未通信の Handleですね
						return false;
					}
				}
			}

			/// <summary>
			/// 使用時にDispose
			/// </summary>
			private void dispose() {

				// 通信完了済みで完了時にDisposeしてこなかった場合はここでする!
				if (null != www) {

					// 状態がFailedTimeoutでここにくることはない
					if (www.isDone) {

						// すでに通信済みで放置していた WWW を dispose する!
						www.Dispose ();
					}

					// 完了か未完了か かかわらず、使用済みの参照を削除(結果受け取ったら使用済み）
					// 次の使用の時に、検疫済みのWWWを使用してしまうと、回線が死ぬ。
					www = null;
				}
			}

			/// <summary>
			/// [プロパティ] レスポンス code
			/// </summary>
			public int code { get {
					// API results report the server's code and transport failures report the
					// constants; None and Canceled give 0. A maintenance reply is stored as
					// FailedHttp, so it reports ERROR_HTTP and not Error_Maintenance.
					switch (status) {
						case STATUS.Succeed:
						case STATUS.FailedAPI:
							return response.code;
						case STATUS.FailedHttp:
							return ERROR_HTTP;
						case STATUS.FailedTimeout:
							return ERROR_TIMEOUT;
						case STATUS.FailedTimeoutAndDispose:
							return ERROR_TIMEOUT_AND_DISPOSE;
						default :
							return 0;
					}
				}
			}

			/// <summary>
			/// [プロパティ] 通信ステータス
			/// </summary>
			public STATUS status { get; private set; }

			/// <summary>
			/// WWW
			/// </summary>
			[JsonIgnoreAttribute]
			public WWW www;

			/// <summary>
			/// [プロパティ] 通信結果
			/// </summary>
			public Response response { get; private set; }

			/// <summary>
			/// [プロパティ]
			/// </summary>
			public string httpError { get; private set; }
			public string httpErrorStatus { get; private set; }

			/// <summary>
			/// [プロパティ] 通信要求
			/// </summary>
			public Request request { get; private set; }

			/// <summary>
			/// [プロパティ] 通信結果が出たか
			/// </summary>
			public bool isDone { get {
					// True for Canceled as well, so isFailed is also true for a cancelled handler.
					return STATUS.None != status;
				} }

			/// <summary>
			/// [プロパティ] 通信に成功したか
			/// </summary>
			public bool isSucceed { get {
					return STATUS.Succeed == status;
				} }

			/// <summary>
			/// [プロパティ] 通信に失敗したか
			/// </summary>
			public bool isFailed { get {
					return isDone && STATUS.Succeed != status;
				} }

			/// <summary>
			/// [プロパティ] そもそも中断処理がオン？
			/// </summary>
			public bool isCanceled { get {
					return STATUS.Canceled == status;
				} }

			/// <summary>
			/// [プロパティ] 通信リザルト完了状態
			/// </summary>
			public bool isDoneWWW { get {
					// Also true once dispose has set www to null after a result was read.
					return (null == www) ? true : www.isDone;
				} }

			/// <summary>
			/// [プロパティ] 通信要求した時間
			/// </summary>
			public float requestStartTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ] 通信に失敗しても強制的にdisposeするタイミング
			/// </summary>
			public float disposeTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ] 通信レスポンスの「到達」したまでの時間
			/// </summary>
			public float latencyTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ] 通信解析する 最小経過時間
			/// </summary>
			public float testLatencyTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ] タイムアウト開始した時間
			/// </summary>
			public float waitStartTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ] タイムアウトまでの時間
			/// </summary>
			public float waitTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ]
			/// </summary>
			public bool isPaused { get; private set; }

			/// <summary>
			/// [プロパティ]
			/// </summary>
			public float startPauseTimeSec { get; private set; }

			/// <summary>
			/// [プロパティ]
			/// </summary>
			public float pausedTimeSec { get; private set; }

			/// <summary>
			/// リクエストからの経過時間を取得する
			/// </summary>
			/// <returns>リクエストからの経過時間</returns>
			private float getRequestRealDeltaTimeSec() {
				// realtimeSinceStartup ignores Time.timeScale, and this measure includes time
				// spent paused, unlike getWaitDeltaTimeSec.
				return Time.realtimeSinceStartup - requestStartTimeSec;
			}

			/// <summary>
			/// タイムアウト判定開始からの経過時間を取得する
			/// </summary>
			/// <returns>タイムアウト判定コールチン開始からの経過時間</returns>
			private float getWaitDeltaTimeSec() {
				// For example, a wait started at 100 s, read at 130 s, with 12 s paused so far,
				// counts 18 s.
				return Time.realtimeSinceStartup - waitStartTimeSec - pausedTimeSec;
			}

			/// <summary>
			/// 外部から設定するオプションフラグ ユーザーデータで使う
			/// </summary>
			/// <returns>The external option flag.</returns>
			[JsonIgnoreAttribute]
			public int externalOptionFlag { get; private set; }

			public void cancel() {
				// Overwrites any earlier status, and dropping www means a later requestRetry
				// builds a new handler instead of resuming.
				status = STATUS.Canceled;

				// これ以上、 Coroutineの制御を進めないよ・・・・
				// 中断要求をして、
				// このdisposeは、通信が処理できなくて開始できていない httpをキャンセルするとき用

				dispose ();
			}

			public NetworkHandler setTimer(float waitSec, float disposeSec = -1) {

				/// リクエストの完了、エラーまでの待機時間の制限が「外に飛び出す」のを抑制するように入れました
				// 時間が 0 未満なら初期値
				if (0 > waitSec) {
					// A negative wait becomes 20 s; 0 is kept and turns the timeout off.
					waitSec = timeoutDefaultSec;
				}

				// dispose時間が 0 未満 もしくは wait より短い場合は wait の値が代入される
				if (0 > disposeSec) {
					// The dispose limit is never below the wait limit: setTimer(30, 10) gives 30
					// and 30, and a constructor timeOut of -1 gives a wait of 20 and a dispose
					// limit of -3 raised to 20.
					disposeSec = waitSec;
				} else if (waitSec > disposeSec) {
					disposeSec = waitSec;
				}

				waitTimeSec = waitSec;
				disposeTimeSec = disposeSec;

				// リターン
				return this;
			}

			/// <summary>
			/// 通信結果を解析するまでの最小経過時間を設定する
			/// </summary>
			/// <param name="testLatencyTimeSec"></param>
			/// <returns></returns>
			public NetworkHandler setTestLatency(float testLatencyTimeSec) {
				// No range check; the value is compared only in wait.
				this.testLatencyTimeSec = testLatencyTimeSec;
				return this;
			}

			/// <summary>
			/// 外部のオプションを使用するためのフラグ設定
			/// </summary>
			/// <param name="externalOptionFlag">External option flag.</param>
			public NetworkHandler setExternalOption(int externalOptionFlag) {

				// 引き渡された ユーザーから定義したオプションフラグを使って”ユーザーが”処理を分岐させてください。
				// この値を通信クラスが参照して何かする訳じゃないです。 
				this.externalOptionFlag = externalOptionFlag;

				// リターン
				return this;
			}

			/// <summary>
			/// Sets the suspened.
			/// </summary>
			/// <param name="isSuspened">If set to <c>true</c> is suspened.</param>
			public static void setSuspended(bool isSuspened)
			{
				// Acts only on lastCall, the handler started most recently, and does nothing if
				// there is none or it already has a status.
				if ( null == lastCall ) {
					return;
				}

				if (lastCall.isDone) {
					return;
				}

				if (isSuspened)
				{
					lastCall.pauseTimer ();
				}
				else
				{
					lastCall.resumeTimer ();
				}

			}

			void pauseTimer()
			{
				// Early returns make repeated pause or resume calls harmless and keep
				// startPauseTimeSec from being reset.
				if (isPaused) {
					// 既にpause中だったら何もしない
					return;
				}

				isPaused = true;
				startPauseTimeSec = Time.realtimeSinceStartup;
			}

			void resumeTimer()
			{
				if (!isPaused) {
					// 既にpause中でなかったら何もしない
					return;
				}

				isPaused = false;
				// The paused span is added only on resume, so getWaitDeltaTimeSec excludes it from
				// then on.
				pausedTimeSec += (Time.realtimeSinceStartup - startPauseTimeSec);
			}

			/// <summary>
			/// タイムアウト時の処理
			/// </summary>
			/// <param name="deltaTime">経過時間</param>
			private void onTimeout(float deltaTime) {

				latencyTimeSec = deltaTime;

				try
				{
					// Compares time since sending, including pauses, with the dispose limit: under
					// the 20/60 defaults a first timeout at about 20 s is FailedTimeout, while a
					// resumed retry passing 60 s since sending is FailedTimeoutAndDispose. www is
					// kept so requestRetry can still check it.
					if (disposeTimeSec < getRequestRealDeltaTimeSec())
					{
						// 通信は続いているが、タイムアウトした
						status = STATUS.FailedTimeoutAndDispose;
					}
					else
					{
						// タイムアウト
						status = STATUS.FailedTimeout;
					}
				}
				catch (Exception ex)
				{
					Debug.LogError(ex);
				}

				// Dispatch runs even if the status assignment threw and was logged.
				dispatch();
			}

			/// <summary>
			/// サーバからのレスポンスを取得する
			/// { レスポンスのデシリアライズ処理 }
			/// </summary>
			/// <param name="deltaTime">応答時間</param>
			public void onComplete(byte[] ivBytes, float deltaTime) {

				latencyTimeSec = deltaTime;

				try {
					// A null or empty error means the body is read; otherwise the error text and
					// the status parsed by GetHttpStatus are stored and the status becomes
					// FailedHttp.
					if (string.IsNullOrEmpty(www.error)) {
						string text = null;
						// レスポンス (JSON)
						try {
							text = Encoding.UTF8.GetString(www.bytes);
						} catch (Exception e) {
							Debug.LogWarning(e);
						}

						// json が返ってきている場合
						if ( null != text ) {
							// If deserialization throws, the outer catch logs it and the status
							// stays None, so dispatch sends the handler to the exception handlers
							// with code 0.
							setResponse (JsonConvert.DeserializeObject<Response>(text));

						} else {
							// 失敗であることを明示する
							Response res = new Response ();

							// -2003 marks a body that could not be decoded as UTF-8; setResponse
							// turns it into FailedAPI.
							res.code = -2003;
							res.result = null;
							res.invoke = null;

							setResponse(res);
						}
					} else {
						httpError = www.error;

						httpErrorStatus = UnityExtension.GetHttpStatus( www );

						status = STATUS.FailedHttp;
					}

				} catch (Exception e) {
					Debug.LogError(e);

				} finally {
					// Runs on every path, so the finished WWW is disposed and the reference
					// dropped before listeners see the handler.
					dispose();
				}

				dispatch();
			}

			/// <summary>
			/// 通信レスポンスから処理する
			/// </summary>
			/// <param name="response"></param>
			private void setResponse(Response response) {

				this.response = response;

				// Only code 0 is success; Error_Maintenance is counted as an HTTP failure and
				// every other code is FailedAPI.
				if (this.response.code == 0)
				{
					status = STATUS.Succeed;
				} else if( this.response.code == Error_Maintenance) 
				{
					// メンテナンス
					status = STATUS.FailedHttp;
				}
				else
				{
					//メッセージの表示 レスポンスチェック側で行う
					status = STATUS.FailedAPI;
				}

			}

			/// <summary>
			/// 結果を発射する
			/// </summary>
			private void dispatch() {

				// レスポンス解析
				if( null != response && null != response.invoke
					) {

					// Invoke entries are sent in response order and run whether the request
					// succeeded or failed.
					foreach( var invoke in response.invoke
						) {
						notifyInvoke (invoke.method, invoke.paramz);
					}
				}

				// 成功したら
				if (isSucceed) {

					// "コールバックが呼ばれるのは、「成功したか、例外に振ったか」"のどっちかでないといけない
					if( null != request.callback ) {
						// The callback runs only on success; failures reach only the exception
						// handlers, never the callback.
						request.callback (this);
					}
					return;
				} else {
					// 失敗したらハンドラに通知
					lastErrorCode = code;
					notifyException(this);
				}
			}

			public override string ToString() {
				// JsonIgnore keeps www, isRetry and externalOptionFlag out of the output, and the
				// nested request is written without its callback.
				return JsonConvert.SerializeObject(this, Formatting.Indented).ToString();
			}


			/// <summary>
			/// ダミーリスポンスを渡してハンドラを呼び出す
			/// </summary>
			/// <param name="response"></param>
			public void doFake(Response response)
			{
				// Skips the network and the timers, so only the status mapping and dispatch apply.
				setResponse (response);
				dispatch ();
			}

			/// <summary>
			/// リクエストの情報
			/// </summary>
			public class Request {
				/// <summary>
				/// コールバック
				/// </summary>
				[JsonIgnoreAttribute]
				public Action<NetworkHandler> callback;

				/// <summary>
				/// マスターデータのバージョン
				/// </summary>
				public string clazzVersion;

				/// <summary>
				/// アセットバンドルバージョン比較スキップフラグ
				/// </summary>
				public bool ignoreAsset;

				/// <summary>
				/// クラス名
				/// </summary>
				public string clazz;

				/// <summary>
				/// メソッド名
				/// </summary>
				public string method;

				/// <summary>
				/// リクエストのパラメータ
				/// </summary>
				public Hashtable paramz;

				/// <summary>
				/// コンストラクタ
				/// </summary>
				/// <param name="callback">コールバック</param>
				/// <param name="clazzVersion">マスターデータのバージョン</param>
				/// <param name="ignoreAsset">アセットバンドルバージョン比較をしない場合はtrueを渡す</param>
				/// <param name="clazz">クラス名</param>
				/// <param name="method">メソッド名</param>
				/// <param name="paramz">リクエストパラメータ</param>
				public Request(Action<NetworkHandler>callback, string clazzVersion, bool ignoreAsset, string clazz, string method, Hashtable paramz) {
					this.callback = callback;
					this.clazzVersion = clazzVersion;
					this.ignoreAsset = ignoreAsset;
					this.clazz = clazz;
					this.method = method;
					// The same Hashtable object is kept, so later edits to it by the caller appear
					// in any retry built from this request.
					this.paramz = paramz;
				}

				public override string ToString() {

					return JsonConvert.SerializeObject(this, Formatting.Indented).ToString();
				}
			}
		}


		//////////////////////////////////////////////////////////////////////////
		// リクエスト部品
		//////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// ランダム文字の生成
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		public string randomString(int size) {

			StringBuilder builder = new StringBuilder();

			using (var rng = new RNGCryptoServiceProvider()) {
				byte[] buffer = new byte[4];

				for (int i = 0; i < size; ++i) {
					rng.GetBytes(buffer);
					// Each letter comes from four random bytes read as a uint and reduced mod 26,
					// so a value of 30 gives 30 % 26 = 4, which is 'E'.
					char ch = (char)('A' + (BitConverter.ToUInt32(buffer, 0) % 26));
					builder.Append(ch);
				}
			}

			return builder.ToString();
		}

		public byte[] v(string randStr) {
			// Besides returning the bytes, this stores them in keepV on the singleton; each
			// request start overwrites keepV, and wait reads it when onComplete is called.
			keepV = Encoding.UTF8.GetBytes(randStr);

			return keepV;
		}

		//内部で使うパブリック変数たち

		/// <summary>
		/// ランダム文字を保存してる.
		/// </summary>
		public byte[] keepV;
	}
}
