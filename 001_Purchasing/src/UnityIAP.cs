/*
 * Wraps the Unity IAP store listener in a state machine that callers poll: open() the component,
 * call Initialize with product ids, then poll IsDone or State before reading prices or purchase
 * data. The store callbacks (OnInitialized, OnInitializeFailed, ProcessPurchase, OnPurchaseFailed)
 * write State, SubState and LastError. ProcessPurchase also validates Google Play receipts and
 * appends them as Transaction entries to the transactions list. The receipt accessors read the
 * first entry in that list. finishPurchase removes that entry, schedules the store confirmation
 * five seconds later, and sets State from the next entry. Validated receipts are returned to the
 * store as Pending, so a purchase is confirmed only through finishPurchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;


public class UnityIAP : MonoBehaviour, IStoreListener
{
	#region class defs
	/// <summary>
	/// Cached by the Instance getter; the search below runs only while this is still null.
	/// </summary>
	static UnityIAP instance = null;
	
	/// <summary>
	/// Returns an existing component if one is in the scene. If several exist, it returns the first
	/// one found without creating another. If none exists, it builds a GameObject named "UnityIAP
	/// (singleton)", adds the component (which runs the private constructor), and marks it
	/// DontDestroyOnLoad so it survives scene loads.
	/// </summary>
	public static UnityIAP Instance
	{
		get{
			if (instance == null) {
				instance = FindObjectOfType(typeof(UnityIAP)) as UnityIAP;
				var ss = FindObjectsOfType(typeof(UnityIAP));
				if (ss.Length > 1){
					Debug.Log( "instance:" + instance );
					return instance;
				}
				if (instance == null) {
					GameObject _obj = new GameObject();
					_obj.name = typeof(UnityIAP).ToString()  + " (singleton)";
					instance = _obj.AddComponent(typeof(UnityIAP)) as UnityIAP;
					DontDestroyOnLoad (_obj);
				}
			}
			Debug.Log( "instance:" + instance );
			return instance;
		}
	}
	/// <summary>
	/// Set only by OnInitialized; IsInitializeEnd and IsAvailable test it, and every price lookup
	/// reads Controller.products.
	/// </summary>
	private IStoreController Controller { get; set; }	
	/// <summary>
	/// Set true by Initialize; ProcessPurchase validates and queues receipts only while this is
	/// true, and otherwise just returns Pending.
	/// </summary>
	private bool IsGooglePlayStoreSelected { get; set; }

	/// <summary>
	/// One validated purchase. The constructor casts the receipt to GooglePlayReceipt and reads
	/// purchaseState and purchaseToken from it. With any other receipt type the cast gives null and
	/// those reads throw, which ProcessPurchase's catch turns into STATE_PURCHASE_EXCEPT.
	/// </summary>
	public class PurchaseData{
	
		private string ItemType;
		private string OrderId;
		private string PackageName;
		private string Sku;
		private long PurchaseTime;
		private int PurchaseState;
		private string DeveloperPayload;
		private string Token;
		private string OriginalJson;
		private Product Product;
		private string Signature;
		private string SkuDetails;

		/// <summary>
		/// jsonPurchaseInfo is the whole store receipt, playload is its Payload field, and
		/// signature and skudetails are the signature and json fields parsed out of that Payload.
		/// </summary>
		public PurchaseData(string itemType, string jsonPurchaseInfo, IPurchaseReceipt productReceipt, string playload, Product product, string transactionID, string signature, string skudetails) {
			ItemType = itemType;
			Debug.Log( "ItemType:" +  ItemType );
			OriginalJson = jsonPurchaseInfo;
			Debug.Log( "OriginalJson:" + OriginalJson );

			GooglePlayReceipt googlePlayReceipt = productReceipt as GooglePlayReceipt;
			OrderId = transactionID;
			Debug.Log( "OrderId:" + OrderId );
			Sku = productReceipt.productID;
			Debug.Log( "Sku:" + Sku );
			// DateTime ticks are 100-nanosecond units counted from year 1, not a Unix timestamp.
			PurchaseTime = productReceipt.purchaseDate.Ticks;
			Debug.Log( "PurchaseTime:" +  PurchaseTime);
			PurchaseState = (int)googlePlayReceipt.purchaseState;
			Debug.Log( "PurchaseState:" + PurchaseState );
			DeveloperPayload = playload;
			Token = googlePlayReceipt.purchaseToken;
			Debug.Log( "Token:" + Token );
			Debug.Log( "DeveloperPayload:" + DeveloperPayload );
			Product = product;
			Signature = signature;                
			SkuDetails = skudetails; 
			
		}

		public string getItemType() {
			return ItemType;
		}

		public string getOrderId() {
			return OrderId;
		}

		public string getPackageName() {
			return PackageName;
		}

		public string getSku() {
			return Sku;
		}

		public long getPurchaseTime() {
			return PurchaseTime;
		}

		public int getPurchaseState() {
			return PurchaseState;
		}

		public string getDeveloperPayload() {
			return DeveloperPayload;
		}

		public string getToken() {
			return Token;
		}

		public string getOriginalJson() {
			return OriginalJson;
		}

		public Product getProduct() {
			return Product;
		}

		public string getSignature() {                
			return Signature; 
		}     

		public string getSkuDetails(){
			return SkuDetails;
		}

		/// <summary>
		/// Lower-case name, so this is an ordinary method and does not override object.ToString; it
		/// gives "PurchaseInfo(type:ITEM_TYPE_INAPP):" followed by the receipt JSON for purchases
		/// built by ProcessPurchase.
		/// </summary>
		public string toString() {			
			return "PurchaseInfo(type:" + ItemType + "):" + OriginalJson;
		}

	}

	/// <summary>
	/// One queued purchase. handle comes from transactionHandlingCounter, and type is the
	/// purchaseType that was in force when ProcessPurchase received the receipt.
	/// </summary>
	public class Transaction {
		public int handle;
		public int type;
		public PurchaseData receipt;
		public string receiptJsonStr;
		public string receiptSku;
		public byte[] receiptDalmeRenBytes;
		public byte[] transactionIdDalmeRenBytes;
		public byte[] payloadDalmeRenBytes;
		public string transactionId;
	
		public Transaction() {
			handle = 0;
			type = TYPE_DEFAULT;
			receipt = null;
			receiptJsonStr = string.Empty;
		}	
	

		/// <summary>
		/// Copies the receipt fields and ASCII-encodes the JSON, order id and payload;
		/// Encoding.ASCII turns each non-ASCII character into '?'. A null string makes GetBytes
		/// throw, and insertTransaction catches that and does not add the entry.
		/// </summary>
		public void open( int h_no, int t_no, PurchaseData p_data) {
			this.handle = h_no;
			Debug.Log( "handle:" + this.handle );
			this.type = t_no;
			Debug.Log( "type:" + this.type );
			this.receipt = p_data;
			this.receiptJsonStr = receipt.getOriginalJson();
			Debug.Log( "receiptJsonStr:" + this.receiptJsonStr );
			this.receiptSku = this.receipt.getSku();
			Debug.Log( "receiptSku:" + this.receiptSku );
		
			this.receiptDalmeRenBytes = Encoding.ASCII.GetBytes(this.receiptJsonStr);
			this.transactionIdDalmeRenBytes = Encoding.ASCII.GetBytes(this.receipt.getOrderId());
			this.payloadDalmeRenBytes = Encoding.ASCII.GetBytes(this.receipt.getDeveloperPayload());
			this.transactionId = this.receipt.getOrderId();
			Debug.Log( "transactionId:" + this.transactionId );
		}

		/// <summary>
		/// Drops this entry's references to the receipt and its text. forceCloseTransaction calls
		/// it before removing the entry; finishTransaction removes entries without calling it.
		/// </summary>
		public void close() {
			this.receipt = null;
			this.receiptJsonStr = null;
			this.receiptSku = null;
			this.receiptDalmeRenBytes = null;
			this.receiptDalmeRenBytes = null;
			this.receiptDalmeRenBytes = null;
		}

		/// <summary>
		/// Reads through receipt, so it throws once close() has cleared receipt.
		/// </summary>
		public string getToken(){
			return receipt.getToken();
		}
	}

	/// <summary>
	/// ISO currency code to display symbol, used by
	/// getPriceSymbolWithoutCurrencyCodeFromCurrencyCode; JPY and CNY both map to ¥.
	/// </summary>
	Dictionary<string, string> Currency = new Dictionary<string, string>() {
			{"JPY", "¥"},
			{"KRW", "₩"},
			{"EUR", "€"},
			{"CNY", "¥"},
			{"USD", "$"}
	};

	/// <summary>
	/// JsonUtility fills fields by name from the top-level receipt JSON; for Google Play, Payload
	/// is itself a JSON string that ProcessPurchase parses again into Payload.
	/// </summary>
	[Serializable]
	public class ReceiptData{
		public string Store;
		public string TransactionID;
		public string Payload;
	}

	[Serializable]
	public class Payload{
		public string json;
		public string signature;
	}


	/// <summary>
	/// Shape of the JSON string that getSkuDetail returns.
	/// </summary>
	[Serializable]
	public class SkuDetail{
		public string productId;
		public string type;
		public string price;
		public string price_amount_micros;
		public string price_currency_code;
		public string title;
		public string description;
	}
	#endregion


	#region flags and states and errors
	
	/* state flags */
	private const int STATE_CLOSED = -1;
	/// <summary>
	/// The hundreds digit gives the phase (1xx product read, 2xx purchase, 3xx incomplete purchase)
	/// and the last digits give the step (01 wait, 02 complete, 03 except). IsDone reports true
	/// only at STATE_NONE.
	/// </summary>
	private const int STATE_NONE = 0;
	private const int STATE_EXCEPT = 1;
	private const int STATE_READ_PRODUCT_WAIT = 101;
	private const int STATE_READ_PRODUCT_COMPLETE = 102;
	private const int STATE_READ_PRODUCT_EXCEPT = 103;
	private const int STATE_PURCHASE_WAIT = 201;
	private const int STATE_PURCHASE_COMPLETE = 202;
	private const int STATE_PURCHASE_EXCEPT = 203;
	private const int STATE_PURCHASE_MARKET_FAILURE = 221;
	private const int STATE_PURCHASE_CANCEL = 222;
	private const int STATE_INCOMPLETE_PURCHASE_WAIT = 301;
	private const int STATE_INCOMPLETE_PURCHASE_COMPLETE = 302;
	private const int STATE_INCOMPLETE_PURCHASE_EXCEPT = 303;
	private const int STATE_INCOMPLETE_PURCHASE_NOTFOUND = 304;
	private const int STATE_INCOMPLETE_PURCHASE_EMPTY = 305;
	
	/// <summary>
	/// Each phase's substate mirrors its state group, with 99 marking that the phase has finished.
	/// </summary>
	private const int SUBSTATE_CLOSED = -1;
	private const int SUBSTATE_NONE = 0;
	private const int SUBSTATE_EXCEPT = 1;
	private const int SUBSTATE_READ_PRODUCT_REQUEST = 101;
	private const int SUBSTATE_READ_PRODUCT_DONE = 199;
	private const int SUBSTATE_PURCHASE_LAUNCH_ACTIVITY = 201;
	private const int SUBSTATE_PURCHASE_MAINFLOW = 202;
	private const int SUBSTATE_PURCHASE_DONE = 299;
	private const int SUBSTATE_INCOMPLETE_PURCHASE_READ = 301;
	private const int SUBSTATE_INCOMPLETE_PURCHASE_DONE = 399;
	
	/* error flags */
	private const int ERROR_NONE = 0;
	/// <summary>
	/// All error codes are zero or negative, so LastError below zero means an error was recorded.
	/// </summary>
	private const int ERROR_CLOSED = -1;
	private const int ERROR_BADLOGIC = -2;
	private const int ERROR_IAP_NOT_AVAILABLE = -101;
	private const int ERROR_PRODUCT_NOT_FOUND = -201;
	private const int ERROR_PRODUCT_NOT_AVAILABLE = -202;
	private const int ERROR_PRODUCT_REQUEST_FAILED = -211;
	private const int ERROR_PRODUCT_APPLICATION_CANCELED = -212;
	private const int ERROR_TRANSACTION_INVALID_HANDLE = -501;
	private const int ERROR_TRANSACTION_BAD_LOGIC = -502;
	private const int ERROR_TRANSACTION_EXCEPT = -503;
	private const int ERROR_TRANSACTION_PRODUCT_REQUEST_FAILED = -511;
	private const int ERROR_INCOMPLETE_PURCHASE_REQUEST_FAILED = -601;
	private const int ERROR_INCOMPLETE_PURCHASE_CONNECTION_ERROR = -602;
	private const int ERROR_INCOMPLETE_PURCHASE_JSON_ERROR = -603;
	private const int ERROR_INCOMPLETE_PURCHASE_FAILED = -604;
	private const int ERROR_VERIFY_PURCHASE_FAILED_BADJSON = -21000;
	private const int ERROR_VERIFY_PURCHASE_FAILED_BADDATA = -21002;
	private const int ERROR_VERIFY_PURCHASE_FAILED_INVALID_RECEIPT = -21003;
	private const int ERROR_VERIFY_PURCHASE_FAILED_INVALID_SHARED_SECRET_KEY = -21004;
	private const int ERROR_VERIFY_PURCHASE_FAILED_INVALID_RECEIVE_SERVER = -21005;
	private const int ERROR_VERIFY_PURCHASE_FAILED_SUBSCRIPTION = -21006;
	private const int ERROR_VERIFY_PURCHASE_FAILED_GOOGLE_IABV3_ALREADY_OWNED = -31001;
	
	private const int ERROR_PACKAGE_CONTEXT_IS_NULL = -30001;
	
	/// <summary>
	/// Stored on each Transaction. nextComplete and onExceptByTransaction use it to choose between
	/// the purchase and incomplete-purchase states.
	/// </summary>
	private const int TYPE_DEFAULT = 0;
	private const int TYPE_INCOMPLETE_PURCHASE = 1;
	
	/// <summary>
	/// Values for the option argument of getPriceAmountAdvanced.
	/// </summary>
	public const int PRICE_AMOUNT_OPTION_NONE = 0;
	public const int PRICE_AMOUNT_OPTION_ROUND = 1;
	public const int PRICE_AMOUNT_OPTION_UPPER = 2;
	
	#endregion


	#region private members
	/// <summary>
	/// Initialize sets TYPE_INCOMPLETE_PURCHASE and Purchase sets TYPE_DEFAULT. Receipts that the
	/// store delivers during initialization are therefore tagged as incomplete purchases.
	/// </summary>
	private int purchaseType = TYPE_DEFAULT;
	/// <summary>
	/// Queue of purchases waiting for the caller. It is created by open(), set to null by close(),
	/// and read from index 0 by every accessor.
	/// </summary>
	private List<Transaction> transactions;
	/// <summary>
	/// Incremented before each insert, so the first handle after open() is 1. A failed insert still
	/// uses up a number.
	/// </summary>
	private int transactionHandlingCounter;
	/// <summary>
	/// Built in Initialize; ProcessPurchase needs it before any receipt arrives.
	/// </summary>
	private CrossPlatformValidator validator;
	#endregion


	#region public properties
	/// <summary>
	/// Becomes true once OnInitialized has stored a controller and stays true after close().
	/// </summary>
	public bool IsInitializeEnd
	{
		get 
		{			
			if( this.Controller == null ){
				return false;
			}
			return true;
		} 
	}
	public bool IsOpened {get; set;}
	public bool IsIAPReady {get; set;}

	private bool IsInitialize {get; set;}

	private bool IsPurchase {get; set;}
	/// <summary>
	/// Before Initialize this only reports IsOpened. After Initialize it also needs OnInitialized
	/// to have run and IsIAPReady to be set, so between Initialize and that callback, and after
	/// close(), the purchase and price methods return their defaults.
	/// </summary>
	public bool IsAvailable{
		get{
			Debug.Log( "IsInitialize:" + IsInitialize + " IsOpened:" + IsOpened );
			if (IsInitialize) {
				Debug.Log( "Controller:" + Controller +  " IsIAPReady:" + IsIAPReady);
				if( Controller != null && IsIAPReady){
					return true;
				}
			} else {
				return IsOpened;
			}
			return false;
		}
	}
	/// <summary>
	/// True only when State is STATE_NONE and, while a purchase flow is marked active, the queue is
	/// empty. For example, after one purchase arrives, State is STATE_PURCHASE_COMPLETE and this
	/// stays false until finishPurchase empties the queue and nextComplete resets State.
	/// </summary>
	public bool IsDone
	{
		get
		{
			Debug.Log( "IsDone State:" + State + " susState:" + SubState);
			if (State == STATE_READ_PRODUCT_WAIT) {
				return false;
			}
			if (State == STATE_PURCHASE_WAIT) {
				return false;
			}
			if (State == STATE_INCOMPLETE_PURCHASE_WAIT) {
				return false;
			}
			if (State != STATE_NONE) {
				return false;
			}
			
			int count = getTransactionCount();
			Debug.Log( "IsDone TransanctionCount:" + count);
			if (IsPurchase) {
				if (count != 0) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Passed to InitiatePurchase as its payload argument and emptied whenever a transaction is
	/// finished or force-closed.
	/// </summary>
	public string StoreAuthToken { get; set; }
	public int State { get; set; }
	public int SubState { get; set; }
	public int LastError { get; set; }
	public bool IsDebug { get; set; }

	/// <summary>
	/// Starts in the closed states; open() must run before the queue exists.
	/// </summary>
	private UnityIAP()
	{
		Debug.Log("UnityIAP-constructor");
		State = STATE_CLOSED;
		SubState = SUBSTATE_CLOSED;
		clearLastError();
		IsDebug = false;
		IsOpened = false;
		transactionHandlingCounter = 0;
		IsIAPReady = false;
		IsInitialize = false;
		Controller = null;
		IsPurchase = false;
	}
	#endregion


	#region public methods
	/// <summary>
	/// A second call while already opened does nothing. The call resets state and the queue.
	/// IsInitialize goes false, so IsAvailable reports IsOpened until Initialize runs again.
	/// </summary>
	public void open()
	{
		if (IsOpened) {
			Debug.Log("open - duplicated");
			return;
		}
		Debug.Log("UnityIAP-opened");
		
		IsOpened = true;
		State = STATE_NONE;
		SubState = SUBSTATE_NONE;
		LastError = ERROR_NONE;
		
		transactions = new List<Transaction>();
		
		Controller = null;
		
		IsPurchase = false;
		IsInitialize = false;
		
		transactionHandlingCounter = 0;
	}
	
	/// <summary>
	/// Drops the queue with any unconfirmed entries and clears IsIAPReady. IsAvailable then returns
	/// false whether or not Initialize has run.
	/// </summary>
	public void close()
	{
		if (!IsOpened) {
			return;
		}
		Debug.Log ("UnityIAP-closed");
		
		IsOpened = false;
		IsIAPReady = false;
		State = STATE_CLOSED;
		SubState = SUBSTATE_CLOSED;
		LastError = ERROR_NONE;
				
		transactions = null;
	}
	#endregion

	/// <summary>
	/// Unity IAP calls this after a successful initialization. State moves to
	/// STATE_READ_PRODUCT_COMPLETE, which finishReadProductInfos expects; SubState keeps
	/// SUBSTATE_READ_PRODUCT_REQUEST.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions){
		Controller = controller;
		IsIAPReady = true;

		Debug.Log("Available items:");
		foreach (var item in controller.products.all)
		{
			if (item.availableToPurchase)
			{
				Debug.Log(string.Join(" - ",new[]
				{                
				                        item.metadata.localizedTitle,
				                        item.metadata.localizedDescription,
				                        item.metadata.isoCurrencyCode,
				                        item.metadata.localizedPrice.ToString(),
				                        item.metadata.localizedPriceString,
				                        item.transactionID,
				                        item.receipt
				}));
			}
		}
		LogProductDefinitions();
		State = STATE_READ_PRODUCT_COMPLETE;
		LastError = ERROR_NONE;
	}
	
	/// <summary>
	/// Called once per purchase, including purchases the store delivers again during
	/// initialization. A receipt that fails validation returns Complete, so the store finishes it
	/// without queueing anything. A valid receipt returns Pending, so ConfirmPendingPurchase in
	/// finishTransaction is what completes it.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
				
		Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
		Debug.Log("Receipt: " + e.purchasedProduct.receipt);
		
		if (IsGooglePlayStoreSelected)
		{
			try
			{
				// Validate can return several receipts for one store receipt; each one becomes its
				// own PurchaseData.
				var result = validator.Validate(e.purchasedProduct.receipt);
				
				var receiptdata = JsonUtility.FromJson<ReceiptData>(e.purchasedProduct.receipt);
				var payload = JsonUtility.FromJson<Payload>(receiptdata.Payload);

				Debug.Log("Receipt is valid. Contents:");
				foreach (IPurchaseReceipt productReceipt in result) {
					Debug.Log(productReceipt.productID);
					Debug.Log(productReceipt.purchaseDate);
					Debug.Log(productReceipt.transactionID);
					
					GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
					if (null != google) {
						Debug.Log(google.purchaseState);
						Debug.Log(google.purchaseToken);
					}


					try {
						PurchaseData purchaseData = new PurchaseData("ITEM_TYPE_INAPP", e.purchasedProduct.receipt, productReceipt, receiptdata.Payload,
						                                             e.purchasedProduct, receiptdata.TransactionID, payload.signature, payload.json);
						// In incomplete mode a receipt is skipped if an entry for its sku is
						// already queued, so two deliveries of the same product during
						// initialization leave one entry. In default mode every receipt is queued.
						int type = purchaseType;
						switch (purchaseType) {
						case TYPE_INCOMPLETE_PURCHASE:
							if (findTransactionByProductId(purchaseData.getSku()) == null) {
								transactionHandlingCounter++;
								insertTransaction(transactionHandlingCounter, type, purchaseData);
							}
							break;
						default:
							transactionHandlingCounter++;
							insertTransaction(transactionHandlingCounter, type, purchaseData);
							break;
						}
						// Set even when insertTransaction caught an exception and queued nothing;
						// that case shows only in LastError.
						State = STATE_PURCHASE_COMPLETE;
						SubState = SUBSTATE_PURCHASE_DONE;
					} catch (Exception) {
						// Only the failing receipt is skipped; the loop goes on with the rest, and
						// a later success sets State back to complete.
						State = STATE_PURCHASE_EXCEPT;
						SubState = SUBSTATE_PURCHASE_DONE;
						LastError = ERROR_TRANSACTION_EXCEPT;
						continue;
					}
				}
			}
			catch (IAPSecurityException)
			{
				Debug.Log("Invalid receipt, not unlocking content");
				return PurchaseProcessingResult.Complete;
			}
		}
		// Also reached when IsGooglePlayStoreSelected is false, in which case nothing is validated
		// or queued.
		return PurchaseProcessingResult.Pending;
	}

	/// <summary>
	/// Call confirmPendingPurchase() after 5 seconds.
	/// </summary>
	/// <returns>The pending purchase 5 seconds later.</returns>
	/// <param name="p">P.</param>
	private IEnumerator ConfirmPendingPurchaseAfterDelay(Product p)
	{
		// WaitForSeconds counts scaled game time. Because this runs as a coroutine on this
		// component, the confirm does not happen if the GameObject is destroyed or deactivated
		// first.
		yield return new WaitForSeconds (5);
		Debug.Log( "Confirming purchase of " + p.definition.id );
		Controller.ConfirmPendingPurchase(p);
	}

	/// <summary>
	/// Maps the failure reason to a purchase state. UserCancelled gives STATE_PURCHASE_CANCEL;
	/// ExistingPurchasePending gives STATE_PURCHASE_EXCEPT with the already-owned error; the other
	/// listed reasons give STATE_PURCHASE_MARKET_FAILURE. A reason not in the switch leaves State
	/// as it was. finishPurchase later clears CANCEL and MARKET_FAILURE through cancelTransaction
	/// and EXCEPT through forceClearPurchase.
	/// </summary>
	public void OnPurchaseFailed(Product item, PurchaseFailureReason r){
		Debug.Log( "Purchase failed: " + item.definition.id );
		Debug.Log(r);
		
		switch (r) {
		case PurchaseFailureReason.PurchasingUnavailable:			
			State = STATE_PURCHASE_MARKET_FAILURE;
			SubState = SUBSTATE_PURCHASE_DONE;
			Debug.Log ("startPurchaseFlow - bad logic:" + r);
			break;
		case PurchaseFailureReason.ExistingPurchasePending:
			State = STATE_PURCHASE_EXCEPT;
			SubState = SUBSTATE_PURCHASE_DONE;
			LastError = ERROR_VERIFY_PURCHASE_FAILED_GOOGLE_IABV3_ALREADY_OWNED;
			Debug.Log ("startPurchaseFlow - market error:" + r);
			break;
		case PurchaseFailureReason.ProductUnavailable:
			State = STATE_PURCHASE_MARKET_FAILURE;
			SubState = SUBSTATE_PURCHASE_DONE;
			Debug.Log ("startPurchaseFlow - bad logic:" + r);
			break;
		case PurchaseFailureReason.SignatureInvalid:
			State = STATE_PURCHASE_MARKET_FAILURE;
			SubState = SUBSTATE_PURCHASE_DONE;
			Debug.Log ("startPurchaseFlow - market error:" + r);
			break;
		case PurchaseFailureReason.UserCancelled:
			State = STATE_PURCHASE_CANCEL;
			SubState = SUBSTATE_PURCHASE_DONE;
			Debug.Log ("startPurchaseFlow - market error:" + r);
			break;
		case PurchaseFailureReason.PaymentDeclined:
			State = STATE_PURCHASE_MARKET_FAILURE;
			SubState = SUBSTATE_PURCHASE_DONE;
			Debug.Log ("startPurchaseFlow - market error:" + r);
			break;
		case PurchaseFailureReason.Unknown:
			State = STATE_PURCHASE_MARKET_FAILURE;
			SubState = SUBSTATE_PURCHASE_DONE;
			Debug.Log ("startPurchaseFlow - unknown error:" + r);
			break;
		}
	}
		
	/// <summary>
	/// Sets LastError for the three listed reasons and then always moves to
	/// STATE_READ_PRODUCT_EXCEPT. IsIAPReady stays false, so IsAvailable remains false after this.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error){
		Debug.Log("Billing failed to initialize!");
		switch (error)
		{
		case InitializationFailureReason.AppNotKnown:
			LastError = ERROR_PACKAGE_CONTEXT_IS_NULL;

			Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
			break;
		case InitializationFailureReason.PurchasingUnavailable:
			LastError = ERROR_BADLOGIC;

			Debug.Log("Billing disabled!");
			break;
		case InitializationFailureReason.NoProductsAvailable:
			LastError = ERROR_PRODUCT_NOT_AVAILABLE;
	
			Debug.Log("No products available for purchase!");
			break;
		}
		State = STATE_READ_PRODUCT_EXCEPT;
		SubState = SUBSTATE_READ_PRODUCT_DONE;

	}
	/// <summary>
	/// Initialize the specified productIds.
	/// Unity IAP no need to req products.
	/// </summary>
	/// <returns>The initialize.</returns>
	/// <param name="productIds">Product identifiers.</param>
	public bool Initialize(string[] productIds)
	{
		// Registers every id as a Consumable and builds the validator. Initialization itself is
		// asynchronous: this returns true at once, and the result arrives through OnInitialized or
		// OnInitializeFailed. Call open() first, because receipts delivered during initialization
		// go through insertTransaction, which drops entries while the component is not opened.
		var module = StandardPurchasingModule.Instance();
		ConfigurationBuilder cb = ConfigurationBuilder.Instance(module);
		
		const string googlePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		cb.Configure<IGooglePlayConfiguration>().SetPublicKey(googlePlayPublicKey);
		
		IsGooglePlayStoreSelected = true;
		
		foreach(string productId in productIds)
		{
			Debug.Log ("productId" + productId);
			cb.AddProduct(productId, ProductType.Consumable);
		}
		
		// The CrossPlatformValidator is given this identifier, and receipts whose package name
		// differs from it fail validation.
		string applicationIdentifier = Application.bundleIdentifier;
		validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(GooglePlayTangle.Data(),
		                                                                       null,
		                                                                       applicationIdentifier);
		
		// Any purchase the store delivers during initialization is tagged TYPE_INCOMPLETE_PURCHASE
		// and de-duplicated by sku in ProcessPurchase.
		purchaseType = TYPE_INCOMPLETE_PURCHASE;
		State = STATE_READ_PRODUCT_WAIT;
		SubState = SUBSTATE_READ_PRODUCT_REQUEST;
		
		IsInitialize = true;
		UnityPurchasing.Initialize(this, cb);

		return true;
	}

	/// <summary>
	/// Acknowledges the end of initialization by returning State to STATE_NONE. It also accepts the
	/// purchase complete and except states, which ProcessPurchase sets when a purchase arrives
	/// during initialization. Queued transactions are kept. Any other state only sets
	/// ERROR_BADLOGIC and leaves State as it is.
	/// </summary>
	public void finishReadProductInfos()
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return;
		}
		if (State == STATE_READ_PRODUCT_COMPLETE || State == STATE_READ_PRODUCT_EXCEPT) {
			clearState();
			clearLastError();
			if( IsDebug ){
				Debug.Log( "ALRERA finishReadProductInfos done");
			}
		}else if(State == STATE_PURCHASE_COMPLETE || State == STATE_PURCHASE_EXCEPT){
			clearState();
			clearLastError();
			if( IsDebug ){
				Debug.Log( "ALRERA finishReadProductInfos done");
			}
		}else{
			Debug.Log ("ALRERA finishReadProductInfos except! state:" + State + ", subState:" + SubState);
			LastError = ERROR_BADLOGIC;
		}
		return;
	
	}
	/// <summary>
	/// Makes no store call. It reports whether initialization left queued purchases: COMPLETE when
	/// there are some, EMPTY when there are none. It also marks a purchase flow active, so IsDone
	/// waits for the queue to empty.
	/// </summary>
	public void startIncompletePurchaseFlow()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return;
		}
		IsPurchase = true;
		if (getTransactionCount() > 0) {
			State = STATE_INCOMPLETE_PURCHASE_COMPLETE;
			SubState = SUBSTATE_INCOMPLETE_PURCHASE_DONE;
		}
		else{
			State = STATE_INCOMPLETE_PURCHASE_EMPTY;
			SubState = SUBSTATE_INCOMPLETE_PURCHASE_DONE;
		}
		return;
		
	}
	
	/// <summary>
	/// Returns the sku of the first queued entry only if that entry was queued during
	/// initialization; otherwise, or with an empty queue, it returns null.
	/// </summary>
	public string getSkuFromIncompletePurchase()
	{
		string sku;
		
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return null;
		}
		
		int count = getTransactionCount();
		if (count <= 0) {
			Debug.Log ("getSkuFromIncompletePurchase - transaction not found");
			return null;
		}
		
		Transaction transaction = getTransaction(0);
		Debug.Log ("handle:" + transaction.handle);
		Debug.Log ("type:" + transaction.type);
		Debug.Log ("receiptJsonStr:" + transaction.receiptJsonStr);
		Debug.Log ("receiptSku:" + transaction.receiptSku);
		Debug.Log ("transactionId:" + transaction.transactionId);
		
		if (transaction.type == TYPE_INCOMPLETE_PURCHASE) {
			sku = transaction.receiptSku;
			return sku;
		} else {
			Debug.Log("getSkuFromIncompletePurchase - not old transaction:" + transaction.type);
			return null;
		}
	}

	/// <summary>
	/// Reads Controller, so it works only after OnInitialized has stored it.
	/// </summary>
	void LogProductDefinitions(){
		var products = Controller.products.all;
		foreach (var product in products)
		{
			Debug.Log(String.Format(
			                        "id: {0}\nstore-specific id: {1}\ntype: {2}\n",
			                        product.definition.id,
			                        product.definition.storeSpecificId,
			                        product.definition.type.ToString()));
		}
	}

	/// <summary>
	/// Returns silently when IsAvailable is false. Otherwise it switches to default mode, so the
	/// resulting receipt is queued without de-duplication. The outcome arrives through
	/// ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	public void Purchase(string productId){
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return;
		}
		purchaseType = TYPE_DEFAULT;
		State = STATE_PURCHASE_WAIT;
		SubState = SUBSTATE_PURCHASE_LAUNCH_ACTIVITY;
		
		IsPurchase = true;
		Controller.InitiatePurchase(productId, StoreAuthToken);
	}

	private string getPriceAmountLocalizedStringPlusComma(Product product)
	{
		string localizedPriceString = product.metadata.localizedPrice.ToString();
		string buff = string.Empty;
		while (true) {
			int tripletLen = localizedPriceString.Length > 3 ? localizedPriceString.Length - 3 : localizedPriceString.Length;
			string triplet = localizedPriceString.Substring (0, tripletLen);
			buff += triplet;
			if (localizedPriceString.Length > 3) {
				localizedPriceString = localizedPriceString.Substring (tripletLen);
			} else {
				break;
			}
			buff += ",";
		}
		return buff;
	}

	/// <summary>
	/// Unknown codes come back unchanged: "JPY" gives "¥", while a code not in the map, such as
	/// "GBP", is returned as "GBP".
	/// </summary>
	public string getPriceSymbolWithoutCurrencyCodeFromCurrencyCode(string code){
		if (Currency.ContainsKey (code)) {
			return Currency [code];
		}
		return code;
	}
	
	/// <summary>
	/// Linear search by product id. It returns empty when the id is not found or when IsAvailable
	/// is false.
	/// </summary>
	public string getPriceSymbol(string productId){
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return string.Empty;
		}
		var products = Controller.products.all;	
		foreach (var product in products) {
			if( product.definition.id == productId ){
				return getPriceSymbolWithoutCurrencyCodeFromCurrencyCode(product.metadata.isoCurrencyCode);
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Does the same lookup and mapping as getPriceSymbol.
	/// </summary>
	public string getPriceSymbolWithoutCurrencyCode(string productId){
		
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return string.Empty;
		}
		var products = Controller.products.all;
		foreach (var product in products) {			
			if( product.definition.id == productId ){
				return getPriceSymbolWithoutCurrencyCodeFromCurrencyCode(product.metadata.isoCurrencyCode);
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Converts the decimal localizedPrice to double. 0.0 is returned both for an unknown id and
	/// when IsAvailable is false, so callers cannot tell that apart from a free product.
	/// </summary>
	public double getPriceAmount(string productId){
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return 0.0d;
		}
		var products = Controller.products.all;
		foreach (var product in products) {
			if( product.definition.id == productId ){
				return (double)product.metadata.localizedPrice;
			}
		}
		return 0.0d;
	}
	
	/// <summary>
	/// Keeps digitCount decimal places by adding a bias and then truncating. Example with
	/// digitCount 2 (divBase 100): 1.234 with ROUND becomes 1.239, which is cut to 123 and gives
	/// 1.23. 1.236 with ROUND becomes 1.241 and gives 1.24. 1.231 with UPPER becomes 1.240 and
	/// gives 1.24. A price of 0 or a digitCount of 0 or less returns the price unchanged.
	/// </summary>
	public double getPriceAmountAdvanced(string productId, int digitCount, int option){
		
		double tmpPriceAmount = getPriceAmount (productId);
		if (tmpPriceAmount != 0.0d) {
			if( 0 >= digitCount){
				return tmpPriceAmount;
			}
			int divBase = (int)System.Math.Pow (10.0d, (double)digitCount);
			
			switch (option) {
			case PRICE_AMOUNT_OPTION_ROUND:
				tmpPriceAmount += 0.5 / divBase;
				break;
			case PRICE_AMOUNT_OPTION_UPPER:
				tmpPriceAmount += 0.9 / divBase;
				break;
			default:
				break;
			}
			
			int tmpInt = (int)(tmpPriceAmount * divBase);
			double tmpDouble = (double)tmpInt;
			return tmpDouble / divBase;
		} else {
			return tmpPriceAmount;
		}
		
	}
	
	/// <summary>
	/// decimal.ToString uses the current culture, so the decimal separator depends on the device
	/// settings.
	/// </summary>
	public string getPriceAmountLocalizedString(string productId){
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return string.Empty;
		}
		var products = Controller.products.all;
		foreach (var product in products) {
			if( product.definition.id == productId ){
				return product.metadata.localizedPrice.ToString();
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Concatenates the ISO code and the store's localized price text with no separator, for
	/// example "USD" and "$0.99" give "USD$0.99".
	/// </summary>
	public string getPriceCurrencyString(string productId){
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return string.Empty;
		}
		Debug.Log ("productId:" + productId);
		var products = Controller.products.all;
		foreach (var product in products) {
			Debug.Log ("product.definition.id:" + product.definition.id);
			if( product.definition.id == productId ){
				Debug.Log ("hit:" + product.metadata.isoCurrencyCode +product.metadata.localizedPriceString);
				return product.metadata.isoCurrencyCode + product.metadata.localizedPriceString;
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Returns both state fields to their idle values. IsDone needs STATE_NONE to report true.
	/// </summary>
	public void clearState(){
		State = STATE_NONE;
		SubState = SUBSTATE_NONE;
	}
	
	public void clearLastError()
	{
		LastError = ERROR_NONE;
	}
	
	/// <summary>
	/// Byte count of the ASCII-encoded receipt of the first entry, which equals the JSON's
	/// character count because ASCII uses one byte per character.
	/// </summary>
	public int getReceiptLength()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return 0;
		}
		
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			int length = transaction.receiptDalmeRenBytes.Length;
			return length;
		}
		Debug.Log ("getReceiptLength - bad logic");
		return 0;
	}
	
	/// <summary>
	/// Returns the entry's own array, not a copy, so changes made by the caller show up in the
	/// queued entry.
	/// </summary>
	public byte[] getReceipt()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return null;
		}
		
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			return transaction.receiptDalmeRenBytes;
		}
		Debug.Log ("getReceipt - bad logic");
		return null;
	}

	/// <summary>
	/// Transaction id of the first queued entry, taken from the receipt's TransactionID field.
	/// </summary>
	public string getTransactionId()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return null;
		}
		
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			return transaction.transactionId;
		}
		Debug.Log ("getTransactionId - bad logic");
		return null;
	}
	
	/// <summary>
	/// ASCII bytes of the same transaction id that getTransactionId returns.
	/// </summary>
	public byte[] getTransactionIdByte()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return null;
		}
		
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			return transaction.transactionIdDalmeRenBytes;
		}
		Debug.Log ("getTransactionId - bad logic");
		return null;
	}
	
	/// <summary>
	/// ASCII bytes of the receipt's Payload field, which for Google Play holds the json and
	/// signature.
	/// </summary>
	public byte[] getPayload()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return null;
		}
		
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			return transaction.payloadDalmeRenBytes;
		}
		Debug.Log ("getPayload - bad logic");
		return null;
	}
	
	/// <summary>
	/// With a queued entry, it finishes the first one, which schedules the store confirmation,
	/// removes the entry and moves State to the next entry, and clears the purchase flag only on
	/// success. With an empty queue, it clears cancel and market-failure states through
	/// cancelTransaction, returning true even when that fails. Except and not-found states are
	/// force-cleared. Any other state returns false.
	/// </summary>
	public bool finishPurchase()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return false;
		}
		
		
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			bool success = finishTransaction (transaction);
			if (success){
				IsPurchase = false;
				return true;
			}else{
				Debug.Log ("finishPurchase - failure!!");
				return false;
			}
		}else{
			if (State == STATE_PURCHASE_MARKET_FAILURE || State == STATE_PURCHASE_CANCEL) {
				bool success = cancelTransaction();
				if (!success) {
					Debug.Log ("finishPurchase - failed cancel!!");
				}
				return true;
			} else if (State == STATE_INCOMPLETE_PURCHASE_EXCEPT
			           || State == STATE_PURCHASE_EXCEPT){
				forceClearPurchase();
				return true;
			}else if (State == STATE_INCOMPLETE_PURCHASE_NOTFOUND){
				forceClearPurchase();
				return true;
			}
		}
		
		Debug.Log ("finishPurchase - bad logic !!! state:" + State + ", lastErr:" + LastError);
		return false;
	}
	
	/// <summary>
	/// Removes the first entry without confirming it with the store, then resets state and token.
	/// nextComplete sets State from any entry that remains.
	/// </summary>
	public void forceClearPurchase()
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return;
		}
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			forceCloseTransaction(transaction);
		}else{
			forceCloseTransaction(null);
		}
	}
	
	/// <summary>
	/// Does not check IsAvailable, so Controller must already be set by OnInitialized.
	/// price_amount_micros appends six zeros to the price text, so a whole price of 120 gives
	/// "120000000".
	/// </summary>
	public string getSkuDetail(string productId){
		var products = Controller.products.all;
		foreach (var product in products) {
			if( product.definition.id == productId ){
				return JsonUtility.ToJson( new SkuDetail()
					{
						productId = product.definition.id,
						type = product.definition.type.ToString(),
						price = product.metadata.localizedPrice.ToString(),
						price_amount_micros = product.metadata.localizedPrice.ToString() + "000000",
						price_currency_code = product.metadata.isoCurrencyCode,
						title = product.metadata.localizedTitle,
						description = product.metadata.localizedDescription
					}
				);
			}
		}
		return string.Empty;			
	}
	
	/// <summary>
	/// Signature field from the first entry's Google Play payload, or empty when nothing is queued.
	/// </summary>
	public string getDataSignature()
	{
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			return transaction.receipt.getSignature();
		}
		return string.Empty;
	}
	
	
	/// <summary>
	/// Full store receipt JSON of the first entry, or empty when nothing is queued.
	/// </summary>
	public string getPurchaseData()
	{
		int count = getTransactionCount();
		if (count > 0){
			Transaction transaction = getTransaction(0);
			return transaction.receiptJsonStr;
		}
		return string.Empty;
	}
	
	#region private methods

	/// <summary>
	/// Returns 0 while the component is not opened.
	/// </summary>
	private int getTransactionCount()
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return 0;
		}
		
		if (transactions != null || transactions.Count > 0) {
			return transactions.Count;
		}
		return 0;
	}
	
	private Transaction getTransaction(int n)
	{		
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return null;
		}
		
		if (transactions != null || n < transactions.Count) {
			return transactions[n];
		}
		return null;
	}

	/// <summary>
	/// Linear scan that returns the first entry with a matching handle.
	/// </summary>
	private Transaction findTransaction(int handle)
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return null;
		}
		
		if (transactions != null || transactions.Count > 0){
			for (int i = 0; i < transactions.Count; ++i) {
				Transaction transaction = transactions[i];
				if (handle == transaction.handle) {
					return transaction;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first entry whose receiptSku matches. ProcessPurchase uses it to skip repeated
	/// skus in incomplete mode.
	/// </summary>
	private Transaction findTransactionByProductId(string productId)
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return null;
		}
		
		if (transactions != null || transactions.Count > 0) {
			for (int i = 0; i < transactions.Count; ++i) {
				Transaction transaction = transactions[i];
				if (productId == transaction.receiptSku) {
					return transaction;
				}
			}
		}
		return null;
	}
	
	
	/// <summary>
	/// Appends only when Transaction.open succeeds. A failure sets ERROR_TRANSACTION_EXCEPT and the
	/// receipt is not queued. While not opened, the receipt is dropped with only a debug log.
	/// </summary>
	private void insertTransaction (int handle, int type, PurchaseData receipt)
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return;
		}
		
		Transaction transaction = new Transaction ();
		try {		
			transaction.open (handle, type, receipt);
			transactions.Add (transaction);
		} catch (Exception) {
			Debug.Log ("insertTransaction - except");
			LastError = ERROR_TRANSACTION_EXCEPT;
		}
		
	}
	
	/// <summary>
	/// Finds the entry by reference, not by handle. It starts the delayed ConfirmPendingPurchase
	/// for the entry's Product, removes the entry at once, empties StoreAuthToken, and lets
	/// nextComplete choose the next state. A null argument goes through onExcept and sets
	/// ERROR_TRANSACTION_BAD_LOGIC.
	/// </summary>
	private bool finishTransaction(Transaction transaction)
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return false;
		}
		if (transaction == null) {
			Debug.Log ("finishTransaction - error:invalid transaction: null");
			onExcept ();
			LastError = ERROR_TRANSACTION_BAD_LOGIC;
			return false;
		}
		
		if (transactions != null || transactions.Count > 0) {
			
			int index = -1;
			for (int i = 0; i < transactions.Count; ++i) {
				Transaction target = transactions[i];
				if (transaction == target) {
					index = i;
					break;
				}
			}
			
			if (index == -1) {
				Debug.Log ("finishTransaction - error:invalid transaction:" + transaction.handle + ", receipt:" + transaction.receipt);
				LastError = ERROR_TRANSACTION_INVALID_HANDLE;
				return false;
			} else {
				try {
					Debug.Log ("finishTransaction - consumeAsync:" + transaction.handle + ", receipt:" + transaction.receipt);

					StartCoroutine(ConfirmPendingPurchaseAfterDelay( transaction.receipt.getProduct() ));

					transactions.RemoveAt(index);
					
					StoreAuthToken = string.Empty;
					nextComplete ();
				} catch (Exception) {
					Debug.Log ("finishTransaction - except.");
					onExceptByTransaction (transaction);
					LastError = ERROR_TRANSACTION_EXCEPT;
					return false;
				}
			}
		} else {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Acts only from STATE_PURCHASE_CANCEL or STATE_PURCHASE_MARKET_FAILURE; any other state sets
	/// ERROR_BADLOGIC and returns false.
	/// </summary>
	private bool cancelTransaction()
	{
		if (!IsAvailable) {
			if (IsDebug){
				Debug.Log("ALRERA not available!!");
			}
			return false;
		}
		if (State == STATE_PURCHASE_CANCEL || State == STATE_PURCHASE_MARKET_FAILURE) {
			clearState ();
			clearLastError();
			return true;
		} else {
			Debug.Log ("cancelTransaction - bad logic. state:" + State);
			LastError = ERROR_BADLOGIC;
			return false;
		}
	}
	
	/// <summary>
	/// An entry is closed and removed only if it is still in the list. State, LastError and
	/// StoreAuthToken are reset even for null or missing entries, before nextComplete runs.
	/// </summary>
	private void forceCloseTransaction(Transaction transaction)
	{
		if (!IsOpened) {
			if (IsDebug){
				Debug.Log("ALRERA not opened!!");
			}
			return;
		}
		if (transaction != null) {
			int index = -1;
			for (int i = 0; i < transactions.Count; ++i) {
				Transaction target = transactions [i];
				if (transaction == target) {
					index = i;
					break;
				}
			}
			
			if (index != -1) {
				transaction.close ();
				transactions.RemoveAt (index);
			}
		}
		clearState ();
		clearLastError();
		StoreAuthToken = string.Empty;
		nextComplete ();
	}
	
	/// <summary>
	/// An empty queue returns to STATE_NONE. Otherwise State is set from the new first entry: for
	/// example, with a default entry followed by an incomplete one, finishing the first leaves
	/// STATE_INCOMPLETE_PURCHASE_COMPLETE.
	/// </summary>
	private void nextComplete()
	{
		if (transactions.Count == 0) {
			clearState ();
			clearLastError();
		} else {
			int type = transactions [0].type;
			if (type == TYPE_DEFAULT) {
				State = STATE_PURCHASE_COMPLETE;
				SubState = SUBSTATE_PURCHASE_DONE;
			} else {
				State = STATE_INCOMPLETE_PURCHASE_COMPLETE;
				SubState = SUBSTATE_INCOMPLETE_PURCHASE_DONE;
			}
		}
	}
	
	/// <summary>
	/// Moves a waiting state to the except state of its own phase. Any other state becomes
	/// STATE_EXCEPT.
	/// </summary>
	private void onExcept()
	{
		int tmpState = State;
		if (State == STATE_READ_PRODUCT_WAIT) {
			State = STATE_READ_PRODUCT_EXCEPT;
			SubState = SUBSTATE_READ_PRODUCT_DONE;
		} else if (State == STATE_PURCHASE_WAIT) {
			State = STATE_PURCHASE_EXCEPT;
			SubState = SUBSTATE_PURCHASE_DONE;
		} else if (State == STATE_INCOMPLETE_PURCHASE_WAIT) {
			State = STATE_INCOMPLETE_PURCHASE_EXCEPT;
			SubState = SUBSTATE_INCOMPLETE_PURCHASE_DONE;
		} else {
			State = STATE_EXCEPT;
			SubState = SUBSTATE_EXCEPT;
		}
		Debug.Log ("onExcept - oldState:" + tmpState + ", newState:" + State + "susState:" + SubState);
	}
	
	/// <summary>
	/// Chooses the except state from the transaction's type rather than from the current State.
	/// </summary>
	private void onExceptByTransaction(Transaction transaction)
	{
		int tmpState = State;
		if (transaction.type == TYPE_DEFAULT) {
			State = STATE_PURCHASE_EXCEPT;
			SubState = SUBSTATE_PURCHASE_DONE;
		} else if (transaction.type == TYPE_INCOMPLETE_PURCHASE) {
			State = STATE_INCOMPLETE_PURCHASE_EXCEPT;
			SubState = SUBSTATE_INCOMPLETE_PURCHASE_DONE;
		} else {
			State = STATE_EXCEPT;
			SubState = SUBSTATE_EXCEPT;
		}
		Debug.Log ("onExceptByTransaction - oldState:" + tmpState + ", newState:" + State + "susState:" + SubState);
	}

	#endregion


}
