/*
 * Fukidashi is a popup view built from a Resources prefab under "Prefabs/Popup/". It is opened
 * with a Params object and reports a Result through a callback when it closes. Static Open calls
 * Load, which reuses a live instance of the same name waiting in the recycle list, or else
 * instantiates the prefab hidden under PopupRoot. Build then runs at once if Start has already
 * run, or is deferred until Start. Close swaps the two result buffers, calls the callback, and
 * then destroys the object or parks it for 0.1 seconds before destroying it. Static state tracks
 * awake instances, a global Active flag and a screen-lock broadcast.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	public class Fukidashi : View
	{
		/// <summary>
		/// Serves as the key for the PlayerPrefs "terms checked" flag read by Show and written by
		/// Hide; Open always resets it to Lobby_Tutorial_Card_Get, so any other value must be
		/// assigned after Open.
		/// </summary>
		public enum Content_Type
		{
			Lobby_Tutorial_Card_Get,
			Store_Tutorial_Card_Get,
			Lobby_Card_Inventory,
			Card_Inventory_Set_Base_Card,
			Card_Inventory_Set_Material_Card,
			Card_Inventory_Power_Up,
		}

		/// <summary>
		/// In OnBuild, messageList takes priority over message; contentsHeight is applied only when
		/// above zero; foremost picks the parent canvas only when a fresh instance is instantiated;
		/// recycle picks recycle or destroy on Close.
		/// </summary>
		public class Params
		{
			public string message;
			public string[] messageList;

			public bool useBlind;
			public float contentsHeight;

			public bool foremost;

			public object extraData;

			public bool recycle = true;
		}

		/// <summary>
		/// Subclasses extend this and return their own type from AllocResultType; Clear must reset
		/// every added field because the same object is reused across openings.
		/// </summary>
		public class Result
		{
			public bool isOk;
			public bool isUserAction;

			public virtual void Clear()
			{
				isOk = false;
				isUserAction = false;
			}

			public override string ToString()
			{
				// Bools print as True or False, so the output looks like {"isOk": True,
				// "isUserAction": False} and is not strict JSON.
				return string.Format("{{\"isOk\": {0}, \"isUserAction\": {1}}}", isOk, isUserAction);
			}
		}

		public delegate void OnResultCallback(Fukidashi thiz, Result btn);
		public delegate void OnLoadedCallback(Fukidashi thiz);

		private const string basePath = "Prefabs/Popup/";

		public static string CloseSound;
		public static string CancelSound;
		public static string DecideSound;
		public static string SelectSound;

		/// <summary>
		/// retBuffer is filled while the popup is open and retBufferTemp is the spare; Close swaps
		/// them, passes the filled one to the callback, then clears it so it becomes the next
		/// spare.
		/// </summary>
		protected Params paramBuffer;
		protected Result retBuffer;
		private Result retBufferTemp;

		/// <summary>
		/// Key passed to BroadcastTunnel notifications when the screen lock turns on or off.
		/// </summary>
		public const int SCREEN_LOCK = 7771;

		public Params GetParam()
		{
			return paramBuffer;
		}

		public Result GetResult()
		{
			return retBuffer;
		}

		public OnResultCallback ResultCallback { get; protected set; }
		public OnLoadedCallback LoadedCallback { get; protected set; }

		[SerializeField]
		private RectTransform cachedRectTransform;
		/// <summary>
		/// Falls back to GetComponent when the serialized reference is empty and caches the result.
		/// </summary>
		public RectTransform CachedRectTransform
		{
			get
			{
				if (null == cachedRectTransform)
				{
					cachedRectTransform = GetComponent<RectTransform>();
				}
				return cachedRectTransform;
			}
		}

		[SerializeField]
		protected Ext.Unity3D.UI.UICache popupBase;
		
		[SerializeField]
		protected Ext.Unity3D.UI.UICache touchLocked;
		
		[SerializeField]
		protected Ext.Unity3D.UI.UICache blindBase;
		/// <summary>
		/// Reads false and ignores writes when blindBase is not assigned.
		/// </summary>
		public bool Blind
		{
			get
			{
				if (blindBase && blindBase.gameObject)
				{
					return blindBase.gameObject.activeSelf;
				}
				return false;
			}
			set
			{
				if (blindBase && blindBase.gameObject)
				{
					blindBase.gameObject.SetActive(value);
				}
			}
		}

		[SerializeField]
		protected Ext.Unity3D.UI.UICache contentsBase;
		public RectTransform ContentsBaseTransform
		{
			get{ return contentsBase.rectTransform; }
		}

		/// <summary>
		/// Captured in Awake from the prefab layout, before Build can resize the contents.
		/// </summary>
		private float contentsDefaultWidth;
		public float ContentsDefaultWidth
		{
			get{ return contentsDefaultWidth; }
		}
		public float ContentsWidth
		{
			get{ return ContentsBaseTransform.GetWidth(); }
			set{ ContentsBaseTransform.SetWidth( value ); }
		}

		private float contentsDefaultHeight;
		public float ContentsDefaultHeight
		{
			get{ return contentsDefaultHeight; }
		}
		/// <summary>
		/// Build writes this from Params.contentsHeight when that value is positive; otherwise the
		/// current height is kept and is not reset to the default.
		/// </summary>
		public float ContentsHeight
		{
			get{ return ContentsBaseTransform.GetHeight(); }
			set{ ContentsBaseTransform.SetHeight( value ); }
		}
		


		[SerializeField]
		protected Ext.Unity3D.UI.UICache messageBase;
		[SerializeField]
		protected Text[] messageText;
		[SerializeField]
		private Image termsCheck;
		/// <summary>
		/// Guards DoDestroy, which both the recycle timer and DoDestroyAllRecycles can reach for
		/// the same instance.
		/// </summary>
		private bool isDestroy;

		/// <summary>
		/// isStart is set in Start; isPostBuild records that Open ran before Start, so that Start
		/// runs the deferred Build.
		/// </summary>
		private bool isStart;
		private bool isPostBuild;

		public string MessageString
		{
			get
			{
				return GetMessageString(0);
			}
			set
			{
				SetMessageString(0, value);
			}
		}
		public int MessageTextCount
		{
			get{ return (null != messageText ? messageText.Length : 0); }
		}
		/// <summary>
		/// Returns null for a null array, an out-of-range index or a missing slot; GetMessageString
		/// returns an empty string in the same cases.
		/// </summary>
		public Text GetMessageText(int index)
		{
			if (null != messageText)
			{
				if (0 <= index && index < messageText.Length)
				{
					return messageText[index];
				}
			}
			return null;
		}
		public string GetMessageString(int index)
		{
			if (null != messageText)
			{
				if (0 <= index && index < messageText.Length)
				{
					Text text = messageText[index];
					if (text)
					{
						return text.text;
					}
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// A null value becomes empty, and the Text object is shown only when its text is
		/// non-empty, so an empty string both clears and hides a slot.
		/// </summary>
		public void SetMessageString(int index, string value)
		{
			if (null != messageText)
			{
				if (0 <= index && index < messageText.Length)
				{
					Text text = messageText[index];
					if (text)
					{
						text.text = (null != value ? value : string.Empty);
						text.gameObject.SetActive(!string.IsNullOrEmpty(text.text));
					}
				}
			}
		}
		/// <summary>
		/// Only deactivates the slots and leaves their text in place; OnBuild rewrites the slots it
		/// uses afterwards.
		/// </summary>
		public void ClearMessages()
		{
			if (null != messageText)
			{
				for (int i = 0; i < messageText.Length; i++)
				{
					Text text = messageText[i];
					if (text)
					{
						text.gameObject.SetActive(false);
					}
				}
			}
		}
		public bool MessageVisible
		{
			get
			{
				if (messageBase && messageBase.gameObject)
				{
					return messageBase.gameObject.activeSelf;
				}
				return false;
			}
			set
			{
				if (messageBase && messageBase.gameObject)
				{
					messageBase.gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Raised with true in Build and false in Close, but only while Active; the Active setter
		/// also raises it once for each live registered instance.
		/// </summary>
		public static event System.Action<bool> OnPopupShowEvents;

		/// <summary>
		/// name is the lookup key; waitHandle is the pending delayed-destroy timer, which is
		/// stopped when the entry is removed.
		/// </summary>
		private class RecycleInstance
		{
			public string name;
			public Fukidashi pop;
			public Wait.Data waitHandle;
		}
		/// <summary>
		/// Closed instances waiting to be destroyed; several entries may share a name and are
		/// searched oldest first.
		/// </summary>
		private static LinkedList<RecycleInstance> recycles = new LinkedList<RecycleInstance>();

		/// <summary>
		/// When loading fails, the callback still runs once with a null popup and a Result whose
		/// isOk and isUserAction are false, and null is returned.
		/// </summary>
		public static Fukidashi Open(string name, Params p, OnResultCallback resultCallback, OnLoadedCallback loadedCallback = null)
		{
			Fukidashi pop = Load(name, p.foremost);
			if (null != pop)
			{
				pop.Open(p, resultCallback, loadedCallback);
				return pop;
			}
			if (null != resultCallback)
			{
				Result h = new Result();
				h.isOk = false;
				h.isUserAction = false;
				resultCallback(null, h);
			}
			return null;
		}

		/// <summary>
		/// Shared path builder; Load truncates it back to the basePath length before appending, so
		/// each call builds "Prefabs/Popup/" plus the name without keeping earlier text.
		/// </summary>
		private static StringBuilder sbPath = new StringBuilder(basePath, 1024);
		
		private static Fukidashi Load(string popName, bool foremost = false)
		{
			if (!PopupRoot.Instance)
			{
				return null;
			}
			
			// A reclaimed instance is returned as it is, keeping its existing parent and position,
			// so foremost has no effect for it.
			Fukidashi pop = CancelDestroyWithRecycle(popName);
			if (pop)
			{
				return pop;
			}

			
			{
				sbPath.Length = basePath.Length;
				sbPath.Append(popName);
				string prefabName = sbPath.ToString();
				Fukidashi popPrefab = Resources.Load<Fukidashi>(prefabName);
				if (null == popPrefab)
				{
					return null;
				}

				GameObject go = UnityEngine.Object.Instantiate(popPrefab.gameObject);
				if (null == go)
				{
					popPrefab.Destroy();
					return null;
				}
				pop = go.GetComponent<Fukidashi>();
				if (null == pop)
				{
					go.Destroy();
					popPrefab.Destroy();
					return null;
				}

				RectTransform rt = pop.CachedRectTransform;
				RectTransform prefabRt = popPrefab.CachedRectTransform;

				// foremost places the popup under the foremost canvas; otherwise it goes under the
				// root transform.
				Transform parent = (foremost ? PopupRoot.Instance.ForemostCanvasTrans : PopupRoot.Instance.CachedTransform);
				rt.SetParent(parent);
				rt.name = popName;
				// SetParent keeps the world position by default, so the prefab's local position,
				// anchored position and scale are copied back to restore its authored layout.
				rt.localPosition = prefabRt.localPosition;
				rt.anchoredPosition = prefabRt.anchoredPosition;
				rt.localScale = prefabRt.localScale;
				
				rt.HideTransform();
			}

			return pop;
		}

		public void setLocalPosition(Vector3 pos)
		{
			popupBase.transform.localPosition = pos;
		}

		public bool IsOpened { get; private set; }

		public bool isTermCheck { get; private set; }

		public Content_Type ContentType
		{
			get;
			set;
		}

		public void Open(Params p, OnResultCallback resultCallback, OnLoadedCallback loadedCallback = null)
		{
			// 開いている場合は
			if (IsOpened)
			{
				// 閉じてから
				Close();
			}

			IsOpened = true;
			ResultCallback = resultCallback;
			LoadedCallback = loadedCallback;
			// この時点では非表示の状態で構築
			popupBase.gameObject.SetActive(true);
			
			// Assigned after the possible Close, because Close reads paramBuffer.recycle from the
			// previous opening.
			paramBuffer = p;
			isTermCheck = false;
			ContentType = Content_Type.Lobby_Tutorial_Card_Get;

			if (isStart)
			{
				Build();
			}
			else
			{
				isPostBuild = true;
			}
		}

		/// <summary>
		/// Does nothing unless the popup is open; the flags are cleared before the callback runs,
		/// so a Close made from inside the callback returns at once.
		/// </summary>
		public void Close()
		{
			if (!IsOpened)
			{
				return;
			}

			isTermCheck = false;
			IsOpened = false;
			isPostBuild = false;

			popupBase.transform.HideTransform();
			LoadedCallback = null;

			// The callback is detached before it is called, so it cannot fire twice for one
			// opening.
			OnResultCallback resultCallback = ResultCallback;
			ResultCallback = null;
			Result result = retBuffer;
			retBuffer = retBufferTemp;
			retBufferTemp = result;

			if (null != resultCallback)
			{
				resultCallback(this, result);
			}
			OnClose();
			// The Result is cleared right after the callback, so callbacks must copy any values
			// they need rather than keep the reference.
			result.Clear();

			if (Active && Fukidashi.OnPopupShowEvents != null)
			{
				Fukidashi.OnPopupShowEvents(false);
			}

			if (paramBuffer.recycle)
			{
				DoDestroyWithRecycle();
			}
			else
			{
				DoDestroy();
			}
		}

		private void DoDestroy()
		{
			if (isDestroy)
			{
				return;
			}
			paramBuffer = null;
			isDestroy = true;
			gameObject.Destroy();
		}
		private static string GetRecycleName(string name)
		{
			return name;
		}
		/// <summary>
		/// The timer finds its entry by name, so it removes the oldest queued entry with this name,
		/// and only if Load has not reclaimed it already.
		/// </summary>
		private void DoDestroyWithRecycle()
		{
			string recycleName = GetRecycleName(this.name);
			RecycleInstance ri = new RecycleInstance();
			ri.name = recycleName;
			ri.pop = this;
			recycles.AddLast(ri);

			// 0.1秒後にこの Fukidashi を破棄
			ri.waitHandle = Wait.Active(0.1f, false, (p) => {
				LinkedListNode<RecycleInstance> node = FindRecycleNode(recycleName);
				if (null != node)
				{
					RecycleInstance r = node.Value;
					RemoveRecycleNode(node);
					Fukidashi pop = r.pop;
					if (pop)
					{
						pop.DoDestroy();
					}
				}
			});
		}
		/// <summary>
		/// Stops the pending timer first, so a reclaimed instance is not destroyed later by its old
		/// timer.
		/// </summary>
		private static void RemoveRecycleNode(LinkedListNode<RecycleInstance> recycleNode)
		{
			RecycleInstance r = recycleNode.Value;
			if (null != r.waitHandle)
			{
				Wait.Stop(r.waitHandle);
				r.waitHandle = null;
			}
			recycles.Remove(recycleNode);
		}
		private static LinkedListNode<RecycleInstance> FindRecycleNode(string recycleName)
		{
			for (LinkedListNode<RecycleInstance> node = recycles.First; null != node; node = node.Next)
			{
				RecycleInstance ri = node.Value;
				if (ri.name == recycleName)
				{
					return node;
				}
			}
			return null;
		}
		// リサイクルバッファから削除する
		private static Fukidashi CancelDestroyWithRecycle(string popName)
		{
			if (0 < recycles.Count)
			{
				string recycleName = GetRecycleName(popName);

				LinkedListNode<RecycleInstance> node = null;
				do
				{
					node = FindRecycleNode(recycleName);
					if (null != node)
					{
						RecycleInstance r = node.Value;
						RemoveRecycleNode(node);
						if (r.pop)
						{
							return r.pop;
						}
					}
				} while (null != node);
			}
			return null;
		}
		/// <summary>
		/// Drains the whole list from the front, stopping each timer and destroying each popup that
		/// still exists.
		/// </summary>
		private static void DoDestroyAllRecycles()
		{
			LinkedListNode<RecycleInstance> node = null;
			while (null != (node = recycles.First))
			{
				RecycleInstance r = node.Value;
				RemoveRecycleNode(node);
				Fukidashi pop = r.pop;
				if (pop)
				{
					pop.DoDestroy();
				}
			}
		}

		/// <summary>
		/// Marks the result as OK and not a user action, then closes; the call is ignored when the
		/// popup is not open.
		/// </summary>
		public void Ok()
		{
			if (!IsOpened)
			{
				return;
			}
			retBuffer.isOk = true;
			retBuffer.isUserAction = false;
			Close();
		}

		/// <summary>
		/// Drops the callback before closing, so nobody receives the result of an aborted popup.
		/// </summary>
		public void Abort()
		{
			if (!IsOpened)
			{
				return;
			}
			ResultCallback = null;
			Close();
		}

		/// <summary>
		/// Toggles the checkbox; the choice is saved to PlayerPrefs only when Hide runs while it is
		/// set.
		/// </summary>
		public void OnCheck()
		{
			isTermCheck = !isTermCheck;
			termsCheck.gameObject.SetActive( isTermCheck );
		}

		/// <summary>
		/// The key is "fukidahi_" plus the enum name, for example
		/// "fukidahi_Card_Inventory_Power_Up". A missing key reads as "False", and the stored
		/// values come from bool.ToString, so bool.Parse accepts them.
		/// </summary>
		bool getTermChecked(Fukidashi.Content_Type state)
		{
			var termName = string.Format("fukidahi_{0}" , state);
			return bool.Parse(PlayerPrefs.GetString(termName , "False"));
		}

		void setTermChecked(Fukidashi.Content_Type state , bool value)
		{
			var termName = string.Format("fukidahi_{0}" , state);
			PlayerPrefs.SetString(termName , value.ToString());
		}

		public void clearTermCheck()
		{
			isTermCheck = false;
			termsCheck.gameObject.SetActive( isTermCheck );
		}

		/// <summary>
		/// Registers every awake instance, whether it is open or not. Both buffers are allocated
		/// through the virtual AllocResultType so subclasses get their own Result type, and the
		/// default size is read before any Build changes it.
		/// </summary>
		private void Awake()
		{
			Regist(this);
			retBuffer = AllocResultType();
			retBuffer.Clear();
			retBufferTemp = AllocResultType();
			retBufferTemp.Clear();
			contentsDefaultHeight = ContentsHeight;
			contentsDefaultWidth = ContentsWidth;
			OnAwake();
		}
		private void OnDestroy()
		{
			Unregist(this);
		}
		
		/// <summary>
		/// Runs the deferred Build first; because isStart is already true, Build consumes the
		/// loaded callback, so the check below fires it only when no Build ran.
		/// </summary>
		private void Start()
		{
			isStart = true;
			OnStart();
			if (isPostBuild)
			{
				isPostBuild = false;
				Build();
			}
			
			OnLoadedCallback loadedCallback = LoadedCallback;
			LoadedCallback = null;
			if (null != loadedCallback)
			{
				loadedCallback(this);
			}
		}

		/// <summary>
		/// Order matters: hide, raise the show event, fill the content, size it, refresh it, show
		/// it, then call the loaded callback once Start has run.
		/// </summary>
		private void Build()
		{
			Params p = paramBuffer;
			if (!popupBase.transform.IsHideTransform())
			{
				popupBase.transform.HideTransform();
			}
			if (Active && Fukidashi.OnPopupShowEvents != null)
			{
				Fukidashi.OnPopupShowEvents(true);
			}

			OnBuild();
			
			if (0 < p.contentsHeight)
			{
				ContentsHeight = p.contentsHeight;
			}
			
			OnRefresh();
			popupBase.transform.ShowTransform();
			if (isStart)
			{
				OnLoadedCallback loadedCallback = LoadedCallback;
				LoadedCallback = null;
				if (null != loadedCallback)
				{
					loadedCallback(this);
				}
			}
		}

		public void Refresh()
		{
			OnRefresh();
		}


		public static void SetupStatus()
		{
			Purge();
		}
		#region 開いているポップアップ
		/// <summary>
		/// Holds instances from Awake until OnDestroy, not only the ones that are currently open.
		/// </summary>
		private static LinkedList<Fukidashi> opened = new LinkedList<Fukidashi>();
		public static LinkedList<Fukidashi> Opened { get{ return opened; } }
		private static void Regist(Fukidashi pop)
		{
			if (!opened.Contains(pop))
			{
				opened.AddLast(pop);
			}
		}
		private static void Unregist(Fukidashi pop)
		{
			opened.Remove(pop);
		}
		public static int OpenCount
		{
			get{ return opened.Count; }
		}
		#endregion
		#region 表示フラグ
		private static bool Active_ = true;
		public static bool Active
		{
			get{ return Active_; }
			// Acts only on a change: shows or hides PopupRoot, updates the screen lock, raises the
			// show event once per live instance, and prunes entries whose objects have been
			// destroyed.
			set
			{
				if (Active_ != value)
				{
					Active_ = value;
					if (value)
					{
						PopupRoot.Instance.Show();
					}
					else
					{
						PopupRoot.Instance.Hide();
					}
					UpdateScreenLock(value);
					LinkedListNode<Fukidashi> node = opened.First;
					while (null != node)
					{
						Fukidashi pop = node.Value;
						if (pop)
						{
							if (Fukidashi.OnPopupShowEvents != null)
							{
								Fukidashi.OnPopupShowEvents(value);
							}
							node = node.Next;
						}
						else
						{
							LinkedListNode<Fukidashi> remove = node;
							node = node.Next;
							opened.Remove(remove);
						}
					}

				}
			}
		}

		/// <summary>
		/// Returns the most recently registered instance, which may be closed; null when none are
		/// registered.
		/// </summary>
		public static Fukidashi Focused
		{
			get
			{
				LinkedListNode<Fukidashi> node = opened.Last;
				if (null == node)
				{
					return null;
				}
				return node.Value;
			}
		}

		public static bool IsShown
		{
			get{ return Active && 0 < OpenCount; }
		}
		#endregion
		#region すべて閉じる
		/// <summary>
		/// Iterates first and clears the list afterwards; Close does not unregister, so the list is
		/// not changed while it is being walked.
		/// </summary>
		public static void CloseAll(bool isAbort)
		{
			for (LinkedListNode<Fukidashi> node = opened.First; null != node; node = node.Next)
			{
				Fukidashi pop = node.Value;
				if (pop)
				{
					if (isAbort)
					{
						pop.Abort();
					}
					else
					{
						pop.Close();
					}
				}
			}
			opened.Clear();
		}
		/// <summary>
		/// Aborts every popup, destroys all recycle entries, and resets Active directly without
		/// raising per-popup events, then forces the screen lock off.
		/// </summary>
		public static void Purge()
		{
			CloseAll(true);
			DoDestroyAllRecycles();

			Active_ = true;
			PopupRoot.Instance.Show();
			UpdateScreenLock(false);
		}
		#endregion
		#region 操作ロック
		private static bool ScreenLocked = false;
		/// <summary>
		/// Broadcasts only on a change. Locking needs IsShown, and unlocking needs IsShown to be
		/// false. For example, setting Active to false while popups exist makes IsShown false and
		/// sends an unlock.
		/// </summary>
		private static void UpdateScreenLock(bool value)
		{
			if (value == ScreenLocked)
			{
				return;
			}
			if (value)
			{
				if (IsShown)
				{
					ScreenLocked = true;
					Ext.Event.BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, true);
				}
			}
			else
			{
				if (!IsShown)
				{
					ScreenLocked = false;
					Ext.Event.BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, false);
				}
			}
		}
		#endregion
		
		#region View impl
		
		/// <summary>
		/// Stays hidden when the stored terms flag for the current ContentType is already true.
		/// </summary>
		public override void Show()
		{
			bool a = getTermChecked(ContentType);
			
			if(a) return;

			ContentsBaseTransform.ShowTransform();
			popupBase.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Saves the checked state under the current ContentType; an unchecked box never clears a
		/// flag that was saved earlier.
		/// </summary>
		public override void Hide()
		{	
			ContentsBaseTransform.HideTransform();
			
			if(isTermCheck)
				setTermChecked(ContentType , true);
		}
		#endregion
		// ------------------------------------------------------
		// サブクラスへの指示用オーバーライドメソッド
		// ------------------------------------------------------

		protected virtual Result AllocResultType()
		{
			// Subclasses override this to return their own Result subtype.
			return new Result();
		}

		protected virtual void OnAwake()
		{

		}
		protected virtual void OnStart()
		{

		}
		/// <summary>
		/// Each messageList entry fills the slot with the same index; entries beyond the available
		/// slots are ignored, and the message area is shown even if every entry is empty.
		/// </summary>
		protected virtual void OnBuild()
		{
			Params p = paramBuffer;
			ClearMessages();
			if (null != p.messageList && 0 < p.messageList.Length)
			{
				for (int i = 0; i < p.messageList.Length; i++)
				{
					SetMessageString(i, p.messageList[i]);
				}
				MessageVisible = true;
			}
			else
			{
				MessageString = p.message;
				MessageVisible = !string.IsNullOrEmpty(MessageString);
			}
			Blind = p.useBlind;
			// Shows the checkbox mark according to isTermCheck, which Open has just reset to
			// false.
			termsCheck.gameObject.SetActive( isTermCheck );
		}
		protected virtual void OnRefresh()
		{

		}
		protected virtual void OnClose()
		{

		}
		/// <summary>
		/// Subclasses override this to return false and veto a click.
		/// </summary>
		protected virtual bool OnClickOverride(GameObject go)
		{
			return true;
		}
	}
}
