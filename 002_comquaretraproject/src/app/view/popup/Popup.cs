/*
 * Loads, opens and closes dialogs built from prefabs under Prefabs/Popup/ and parented to
 * PopupRoot. The static Open first takes back a recently closed instance of the same name from the
 * recycles list, and otherwise instantiates the prefab. The instance's Open stores the params and
 * callbacks, then builds at once, or from Start if Unity has not started the instance yet. Build
 * runs the OnBuild and OnRefresh hooks before showing the dialog. Close hides it, swaps the result
 * buffers, calls the result callback and then OnClose, and queues the instance for destruction
 * after 0.1 s. A static opened list tracks open dialogs for Focused, OpenCount and the screen-lock
 * broadcast.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// Dialog loaded from a prefab under Resources by name, with icon, title, message texts and OK,
	/// cancel and close buttons. A closed dialog is kept briefly so a reopen by the same name can
	/// reuse it. The result callback answers the buttons.
	/// </summary>
	public class Popup : View
	{
		/// <summary>
		/// Settings for one opening; subclasses extend it and cast paramBuffer back to their own
		/// type.
		/// </summary>
		public class Params
		{
			public string icon;
			public string title;
			public string message;
			/// <summary>
			/// When non-empty it fills the message texts by index and message is ignored; entries
			/// beyond the number of message texts are dropped.
			/// </summary>
			public string[] messageList;

			public string btnOkText;
			public string btnCancelText;
			/// <summary>
			/// OK then shows with an empty text, even when btnOkText is empty.
			/// </summary>
			public bool btnOkIsImage;
			public bool useBtnX;

			public Texture imageTexture;
			public bool imageTextureNativeSize;

			public bool useBlind;

			/// <summary>
			/// The back key does nothing while this is set.
			/// </summary>
			public bool backBtnLock;
			/// <summary>
			/// The back key chooses OK instead of cancel.
			/// </summary>
			public bool backBtnIsOk;
		}

		/// <summary>
		/// What the dialog answered; a subclass can supply a richer type through AllocResultType,
		/// and Clear resets it between openings.
		/// </summary>
		public class Result
		{
			public bool isOk;
			/// <summary>
			/// True when a button click or the back key closed the dialog; false after Ok(), a
			/// direct Close() or a failed load.
			/// </summary>
			public bool isUserAction;

			public virtual void Clear()
			{
				isOk = false;
				isUserAction = false;
			}

			public override string ToString()
			{
				// Bools format as True/False, so a result prints as {"isOk": True, "isUserAction":
				// False}.
				return string.Format("{{\"isOk\": {0}, \"isUserAction\": {1}}}", isOk, isUserAction);
			}
		}

		public delegate void OnResultCallback(Popup pop, Result btn);
		public delegate void OnLoadedCallback(Popup pop);

		/// <summary>
		/// Joined with the popup name to form the Resources path, so Open("MessageListPopup") loads
		/// "Prefabs/Popup/MessageListPopup".
		/// </summary>
		private const string basePath = "Prefabs/Popup/";

		/// <summary>
		/// OnClick plays DecideSound for OK, CloseSound for the close button and CancelSound for
		/// any other object.
		/// </summary>
		public static string CloseSound;
		public static string CancelSound;
		public static string DecideSound;
		public static string SelectSound;

		/// <summary>
		/// Params of the current opening; set by Open and set to null when the instance is
		/// destroyed.
		/// </summary>
		protected Params paramBuffer;
		/// <summary>
		/// Buffer the buttons write into while open; retBufferTemp is the spare that Close swaps
		/// in.
		/// </summary>
		protected Result retBuffer;
		private Result retBufferTemp;

		/// <summary>
		/// Key under which the screen-lock state is broadcast.
		/// </summary>
		private const int SCREEN_LOCK = 7771;

		public Params GetParam()
		{
			return paramBuffer;
		}

		public Result GetResult()
		{
			return retBuffer;
		}

		private OnResultCallback ResultCallback;
		private OnLoadedCallback LoadedCallback;

		private RectTransform cachedRectTransform;
		private RectTransform CachedRectTransform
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
		private Ext.Unity3D.UI.UICache popupBase;

		[SerializeField]
		private Ext.Unity3D.UI.UICache blindBase;
		/// <summary>
		/// Reads false and ignores writes when the prefab has no blind.
		/// </summary>
		private bool Blind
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
		private Ext.Unity3D.UI.UICache contentsBase;
		private RectTransform ContentsBaseTransform
		{
			get{ return contentsBase.rectTransform; }
		}

		/// <summary>
		/// Captured in Awake from the prefab's layout, before any build has changed the contents
		/// height.
		/// </summary>
		private float contentsDefaultHeight;
		public float ContentsDefaultHeight
		{
			get{ return contentsDefaultHeight; }
		}
		public float ContentsHeight
		{
			get{ return ContentsBaseTransform.GetHeight(); }
			set{ ContentsBaseTransform.SetHeight( value ); }
		}

		[SerializeField]
		protected ScrollRect scroller;
		[SerializeField]
		protected Ext.Unity3D.UI.UICache scrollArea;

		#region アイコン・タイトル
		[SerializeField]
		protected Ext.Unity3D.UI.UICache iconBase;
		[SerializeField]
		protected Image icon;
		[SerializeField]
		private SpritesComponent iconSprites;

		/// <summary>
		/// The icon is the sprite of that name; an empty name hides the icon.
		/// </summary>
		public string IconName
		{
			set
			{
				bool visible = !string.IsNullOrEmpty(value);
				if (visible && iconSprites && icon)
				{
					icon.sprite = iconSprites.GetSprite(value);
				}
				if (iconBase)
				{
					iconBase.gameObject.SetActive(visible);
				}
			}
		}

		[SerializeField]
		protected Text title;
		public string TitleString
		{
			get{ return (title ? title.text : string.Empty); }
			set
			{
				if (title)
				{
					title.text = (null != value ? value : string.Empty);
				}
			}
		}

		[SerializeField]
		private RawImage image;
		#endregion

		#region メッセージ
		[SerializeField]
		protected Ext.Unity3D.UI.UICache messageBase;
		[SerializeField]
		protected Text[] messageText;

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
		/// Out-of-range indexes and missing texts read as empty instead of throwing.
		/// </summary>
		private string GetMessageString(int index)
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
		private void SetMessageString(int index, string value)
		{
			if (null != messageText)
			{
				if (0 <= index && index < messageText.Length)
				{
					Text text = messageText[index];
					if (text)
					{
						text.text = (null != value ? value : string.Empty);
						// A slot shows only when it holds text, so unused slots stay hidden.
						text.gameObject.SetActive(!string.IsNullOrEmpty(text.text));
					}
				}
			}
		}
		/// <summary>
		/// Hides every slot without clearing its text; the next SetMessageString shows each slot it
		/// fills.
		/// </summary>
		private void ClearMessages()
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
		#endregion

		#region ボタン
		[SerializeField]
		protected ButtonCache btnOk;
		[SerializeField]
		protected ButtonCache btnCancel;
		[SerializeField]
		private ButtonCache btnX;

		public bool BtnOkVisible
		{
			get{ return btnOk && btnOk.gameObject.activeSelf; }
			set
			{
				if (btnOk)
				{
					btnOk.gameObject.SetActive(value);
				}
			}
		}
		public bool BtnCancelVisible
		{
			get{ return btnCancel && btnCancel.gameObject.activeSelf; }
			set
			{
				if (btnCancel)
				{
					btnCancel.gameObject.SetActive(value);
				}
			}
		}
		public bool BtnOkEnable
		{
			get{ return btnOk && btnOk.Interactable; }
			set
			{
				if (btnOk)
				{
					btnOk.Interactable = value;
				}
			}
		}
		public string BtnOkString
		{
			set
			{
				if (btnOk)
				{
					btnOk.Text = (null != value ? value : string.Empty);
					// a text given shows the button (a popup that changes its OK text by step, as the gift popup does)
					if (!string.IsNullOrEmpty(value)) btnOk.gameObject.SetActive(true);
				}
			}
		}
		public string BtnCancelString
		{
			set
			{
				if (btnCancel)
				{
					btnCancel.Text = (null != value ? value : string.Empty);
				}
			}
		}

		/// <summary>
		/// The buttons' click (the prefab wires OK, cancel and close to it, and a subclass its
		/// own buttons) answers the dialog: OK gives isOk, and every click is a user action. A
		/// subclass's OnClickOverride returning false keeps the dialog open.
		/// </summary>
		public void OnClick(GameObject go)
		{
			if (!IsOpened)
			{
				return;
			}
			// Only the OK button counts as OK; any other object, null included, answers cancel.
			bool isOk = (btnOk && go == btnOk.gameObject);
			// For example, a click on btnX plays CloseSound and leaves isOk false.
			SoundFx.Play(isOk ? DecideSound : ((btnX && go == btnX.gameObject) ? CloseSound : CancelSound));
			retBuffer.isOk = isOk;
			retBuffer.isUserAction = true;
			// The dialog closes and the result callback runs only when the override accepts;
			// otherwise the values just written stay in the buffer until the next click.
			if (OnClickOverride(go))
			{
				Close();
			}
		}

		#endregion

		/// <summary>
		/// Raised with true when a popup builds and false when it closes, both only while popups
		/// are Active, and once per open popup when Active changes.
		/// </summary>
		public static event System.Action<bool> OnPopupShowEvents;

		/// <summary>
		/// A closed popup waiting for its delayed destroy, together with the timer that will
		/// destroy it.
		/// </summary>
		private class RecycleInstance
		{
			public string name;
			public Popup pop;
			public Wait.Data waitHandle;
		}
		/// <summary>
		/// Closed popups awaiting destruction, oldest first; Load searches it by name before
		/// loading a prefab.
		/// </summary>
		private static LinkedList<RecycleInstance> recycles = new LinkedList<RecycleInstance>();

		/// <summary>
		/// Returns null when there is no PopupRoot or the prefab is missing or has no Popup. The
		/// callback still runs once in that case, with a null popup and a result that is neither OK
		/// nor a user action.
		/// </summary>
		public static Popup Open(string name, Params param, OnResultCallback callback = null, OnLoadedCallback loadedCallback = null)
		{
			Popup pop = Load(name);
			if (null != pop)
			{
				pop.Open(param, callback, loadedCallback);
				return pop;
			}
			if (null != callback)
			{
				Result h = new Result();
				h.isOk = false;
				h.isUserAction = false;
				callback(null, h);
			}
			return null;
		}

		/// <summary>
		/// Shared builder holding the basePath prefix; Load truncates it back to that prefix before
		/// appending each name.
		/// </summary>
		private static StringBuilder sbPath = new StringBuilder(basePath, 1024);

		private static Popup Load(string popName)
		{
			if (!PopupRoot.Instance)
			{
				return null;
			}

			// A recycled instance is reused as it is, keeping its parent and layout.
			Popup pop = CancelDestroyWithRecycle(popName);
			if (pop)
			{
				return pop;
			}

			{
				sbPath.Length = basePath.Length;
				sbPath.Append(popName);
				string prefabName = sbPath.ToString();
				Popup popPrefab = Resources.Load<Popup>(prefabName);
				if (null == popPrefab)
				{
					return null;
				}

				GameObject go = UnityEngine.Object.Instantiate(popPrefab.gameObject);
				if (null == go)
				{
					return null;
				}
				pop = go.GetComponent<Popup>();
				if (null == pop)
				{
					go.Destroy();
					return null;
				}

				// SetParent with its default keeps the world position, so the copy's local
				// position, anchored position and scale are then reset from the prefab.
				RectTransform rt = pop.CachedRectTransform;
				RectTransform prefabRt = popPrefab.CachedRectTransform;

				rt.SetParent(PopupRoot.Instance.CachedTransform);
				// The name given here is the key DoDestroyWithRecycle stores, so a later Load by
				// the same name can take the instance back.
				rt.name = popName;
				rt.localPosition = prefabRt.localPosition;
				rt.anchoredPosition = prefabRt.anchoredPosition;
				rt.localScale = prefabRt.localScale;
			}

			return pop;
		}

		public bool IsOpened { get; private set; }

		private bool isDestroy;
		private bool isStart;
		private bool isPostBuild;

		private void Open(Params p, OnResultCallback resultCallback, OnLoadedCallback loadedCallback)
		{
			// Reopening an open instance closes it first, so its earlier result callback runs
			// before the new params take over.
			if (IsOpened)
			{
				Close();
			}

			IsOpened = true;
			ResultCallback = resultCallback;
			LoadedCallback = loadedCallback;
			popupBase.gameObject.SetActive(true);
			// 構築するまでは非表示
			popupBase.transform.HideTransform();
			// Registering makes this the Focused popup and counts it for the screen lock that
			// Build takes.
			Regist(this);

			paramBuffer = p;

			// Before Start has run, the build is deferred to Start.
			if (isStart)
			{
				Build();
			}
			else
			{
				// Start picks this flag up and runs the build there.
				isPostBuild = true;
			}
		}

		public void Close()
		{
			if (!IsOpened)
			{
				return;
			}

			// IsOpened is cleared first, so clicks, Ok, Abort and a nested Close made during the
			// callback return at once.
			IsOpened = false;
			isPostBuild = false;

			popupBase.transform.HideTransform();
			// A popup closed before its build never calls its loaded callback.
			LoadedCallback = null;
			Unregist(this);

			OnResultCallback resultCallback = ResultCallback;
			ResultCallback = null;
			// The two result buffers are swapped so a reopen inside the callback writes into a
			// fresh (cleared) buffer while this one stays as it is for the callback, which may read
			// it later (after another popup).
			Result result = retBuffer;
			retBuffer = retBufferTemp;
			retBuffer.Clear();
			retBufferTemp = result;

			if (null != resultCallback)
			{
				// The callback runs before OnClose, with the instance already marked closed.
				resultCallback(this, result);
			}
			OnClose();

			if (Active && Popup.OnPopupShowEvents != null)
			{
				Popup.OnPopupShowEvents(false);
			}
			// The lock is released only when no popup is left showing; see UpdateScreenLock.
			UpdateScreenLock(false);

			// A Load by the same name within 0.1 s takes this instance back instead of letting it
			// be destroyed.
			DoDestroyWithRecycle();
		}

		private void DoDestroy()
		{
			if (isDestroy)
			{
				return;
			}
			paramBuffer = null;
			// The flag guards against a second Destroy, since the recycle timer can reach this
			// more than once.
			isDestroy = true;
			gameObject.Destroy();
		}
		private void DoDestroyWithRecycle()
		{
			string recycleName = this.name;
			RecycleInstance ri = new RecycleInstance();
			ri.name = recycleName;
			ri.pop = this;
			recycles.AddLast(ri);

			// 0.1秒後にこの Popup を破棄
			ri.waitHandle = Wait.Active(0.1f, false, (p) => {
				// The node is gone if a Load took the instance back, and then nothing is
				// destroyed.
				LinkedListNode<RecycleInstance> node = recycles.Find(ri);
				if (null != node)
				{
					RemoveRecycleNode(node);
					Popup pop = ri.pop;
					if (pop)
					{
						pop.DoDestroy();
					}
				}
			});
		}
		/// <summary>
		/// Stops the timer as well, so a popup taken back from the list is not destroyed later.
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
		// リサイクルバッファから取り出す
		private static Popup CancelDestroyWithRecycle(string popName)
		{
			// Searches from the head for the first entry with this name. An entry whose popup
			// Unity has already destroyed is removed and the search restarts from the head, until
			// a live popup is found or no entry of that name is left.
			for (LinkedListNode<RecycleInstance> node = recycles.First; null != node; node = recycles.First)
			{
				while (null != node && node.Value.name != popName)
				{
					node = node.Next;
				}
				if (null == node)
				{
					break;
				}
				RecycleInstance r = node.Value;
				RemoveRecycleNode(node);
				if (r.pop)
				{
					return r.pop;
				}
			}
			return null;
		}

		/// <summary>
		/// Closes as OK, with isUserAction false, for code that answers the dialog itself.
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
		/// Closes without calling the result callback; the result buffers are still swapped and
		/// cleared.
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
		/// The back key answers the dialog as its cancel button would, or as OK with backBtnIsOk;
		/// it does nothing while backBtnLock is set.
		/// </summary>
		public virtual void OnBack()
		{
			if (!IsOpened || paramBuffer.backBtnLock)
			{
				return;
			}
			// OK is used whenever the button exists, even when it is hidden.
			if (paramBuffer.backBtnIsOk && btnOk)
			{
				OnClick(btnOk.gameObject);
			}
			else if (btnCancel && btnCancel.gameObject.activeSelf)
			{
				OnClick(btnCancel.gameObject);
			}
			else
			{
				// With neither button, OnClick gets btnX or null, and both answer cancel.
				OnClick(btnX ? btnX.gameObject : null);
			}
		}

		private void Awake()
		{
			// Both buffers come from the subclass's AllocResultType and exist before OnAwake runs.
			retBuffer = AllocResultType();
			retBuffer.Clear();
			retBufferTemp = AllocResultType();
			retBufferTemp.Clear();
			contentsDefaultHeight = ContentsHeight;
			OnAwake();
		}
		private void OnDestroy()
		{
			// Also unregisters an instance destroyed while still open, so Focused and OpenCount
			// drop it.
			Unregist(this);
		}

		private void Start()
		{
			// isStart is set before Build, so a deferred Build calls the loaded callback itself
			// and the check below then finds the callback already taken.
			isStart = true;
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

		private void Build()
		{
			// Moves popupBase last among its siblings so it is drawn above them.
			popupBase.transform.SetAsLastSibling();
			if (Active && Popup.OnPopupShowEvents != null)
			{
				Popup.OnPopupShowEvents(true);
			}
			UpdateScreenLock(true);

			OnBuild();
			OnRefresh();
			// The dialog becomes visible only after OnBuild and OnRefresh have filled it.
			popupBase.transform.ShowTransform();
			if (isStart)
			{
				// The callback is taken and cleared before the call, so it runs at most once per
				// opening.
				OnLoadedCallback loadedCallback = LoadedCallback;
				LoadedCallback = null;
				if (null != loadedCallback)
				{
					loadedCallback(this);
				}
			}
		}

		/// <summary>
		/// Reruns only OnRefresh, updating a shown dialog without rebuilding it.
		/// </summary>
		public void Refresh()
		{
			OnRefresh();
		}

		#region 開いているポップアップ
		/// <summary>
		/// Open popups in opening order; the last one is Focused.
		/// </summary>
		private static LinkedList<Popup> opened = new LinkedList<Popup>();
		private static void Regist(Popup pop)
		{
			// The Contains check keeps an instance from appearing in the list twice.
			if (!opened.Contains(pop))
			{
				opened.AddLast(pop);
			}
		}
		private static void Unregist(Popup pop)
		{
			opened.Remove(pop);
		}
		public static int OpenCount
		{
			get{ return opened.Count; }
		}
		/// <summary>
		/// 맨 나중에 열린(맨 위의) 팝업. 없으면 null.
		/// </summary>
		public static Popup Focused
		{
			get{ return null != opened.Last ? opened.Last.Value : null; }
		}
		#endregion
		#region 表示フラグ
		private static bool Active_ = true;
		/// <summary>
		/// Showing or hiding PopupRoot shows or hides every popup at once, without closing any of
		/// them.
		/// </summary>
		public static new bool Active
		{
			get{ return Active_; }
			// Turning popups back on re-locks the screen only if some popup is open.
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
					// Fires once for each open popup still alive, so three open popups give three
					// calls with the same value.
					for (LinkedListNode<Popup> node = opened.First; null != node; node = node.Next)
					{
						if (node.Value && Popup.OnPopupShowEvents != null)
						{
							Popup.OnPopupShowEvents(value);
						}
					}
				}
			}
		}

		private static bool IsShownAny
		{
			get{ return Active && 0 < OpenCount; }
		}
		#endregion
		#region 操作ロック
		private static bool ScreenLocked = false;
		/// <summary>
		/// Broadcasts only on a change. Locking needs some popup shown while Active, and unlocking
		/// needs none. For example, closing one of two open popups keeps the lock, because
		/// IsShownAny is still true.
		/// </summary>
		private static void UpdateScreenLock(bool value)
		{
			if (value == ScreenLocked)
			{
				return;
			}
			if (value)
			{
				if (IsShownAny)
				{
					ScreenLocked = true;
					Ext.Event.BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, true);
				}
			}
			else
			{
				if (!IsShownAny)
				{
					ScreenLocked = false;
					Ext.Event.BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, false);
				}
			}
		}
		#endregion

		#region View impl

		/// <summary>
		/// Show and Hide touch only popupBase and leave IsOpened and the opened list as they are.
		/// </summary>
		public override void Show()
		{
			popupBase.transform.ShowTransform();
		}

		public override void Hide()
		{
			popupBase.transform.HideTransform();
		}
		#endregion
		// ------------------------------------------------------
		// サブクラスへの指示用オーバーライドメソッド
		// ------------------------------------------------------

		protected virtual Result AllocResultType()
		{
			return new Result();
		}

		/// <summary>
		/// Called at the end of Awake, after the buffers and the default contents height are set.
		/// </summary>
		protected virtual void OnAwake()
		{

		}
		/// <summary>
		/// Fills the icon, title, messages, buttons and image from the params. A button shows only
		/// when it has a text (OK also when it is the image).
		/// </summary>
		protected virtual void OnBuild()
		{
			Params p = paramBuffer;
			IconName = p.icon;
			TitleString = p.title;

			// Every slot is hidden first, so texts from an earlier opening of a recycled instance
			// do not remain.
			ClearMessages();
			if (null != p.messageList && 0 < p.messageList.Length)
			{
				for (int i = 0; i < p.messageList.Length; i++)
				{
					SetMessageString(i, p.messageList[i]);
				}
				// With messageList, the message area shows even if every entry is empty.
				MessageVisible = true;
			}
			else
			{
				MessageString = p.message;
				MessageVisible = !string.IsNullOrEmpty(MessageString);
			}

			BtnOkString = (p.btnOkIsImage ? string.Empty : p.btnOkText);
			// BtnOkString already shows OK for a non-empty text, so this line sets the final
			// state; for example, btnOkIsImage with no text still shows the button.
			BtnOkVisible = p.btnOkIsImage || !string.IsNullOrEmpty(p.btnOkText);
			// Re-enabled on every build, since a recycled instance may have been left disabled.
			BtnOkEnable = true;
			BtnCancelString = p.btnCancelText;
			BtnCancelVisible = !string.IsNullOrEmpty(p.btnCancelText);
			if (btnX)
			{
				btnX.gameObject.SetActive(p.useBtnX);
			}

			if (image)
			{
				image.texture = p.imageTexture;
				image.gameObject.SetActive(null != p.imageTexture);
				if (null != p.imageTexture && p.imageTextureNativeSize)
				{
					image.SetNativeSize();
				}
			}

			Blind = p.useBlind;
		}
		/// <summary>
		/// Called after OnBuild on each build, and again by Refresh.
		/// </summary>
		protected virtual void OnRefresh()
		{

		}
		/// <summary>
		/// Called after the result callback, with the instance already closed.
		/// </summary>
		protected virtual void OnClose()
		{

		}
		/// <summary>
		/// Return false to keep the dialog open after a click; the result buffer has already been
		/// written by then.
		/// </summary>
		protected virtual bool OnClickOverride(GameObject go)
		{
			return true;
		}
	}
}
