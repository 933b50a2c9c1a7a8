/*
 * Wraps Unity IAP for currency packs and a beginner pack. Init registers every consumable product
 * under matching Google Play and App Store ids, subscribes to server verification events and
 * starts UnityPurchasing. OnInitialized keeps the controller, caches localized prices in SkuPrices
 * and retries any payment left pending. BuyItem starts a store purchase. ProcessPurchase validates
 * the receipt locally, saves Google tokens in PlayerPrefs and reports them to the server, whose
 * success or failure events clear the pending record or schedule a retry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Wallet : MonoBehaviour, UnityEngine.Purchasing.IStoreListener
{
	/// <summary>
	/// Being static, the store connection stays set across Wallet instances, and Init returns early
	/// once both of these fields are set.
	/// </summary>
	private static UnityEngine.Purchasing.IStoreController mStoreController;
	private static UnityEngine.Purchasing.IExtensionProvider mStoreExtensionProvider;
	
	/// <summary>
	/// Product ids and SkuPrices keys are this prefix plus the pack number, e.g. sku_money_1203.
	/// </summary>
	public const string SKU_MONEY_PREFIX = "sku_money_";
	public const string SKU_BEGINNER_PACK = "sku_beginner_pack";
	
	/// <summary>
	/// Store-side ids are this prefix plus the same pack number on both stores, e.g. tlmoney_1203.
	/// </summary>
	private const string GOOGLE_STORE_MONEY_PREFIX = "tlmoney_";
	private const string APPLE_STORE_MONEY_PREFIX = "tlmoney_";

	/// <summary>
	/// PlayerPrefs keys that hold the last Google order id and purchase token until the server
	/// answers, so RetryPendingPayment can resend them in a later session.
	/// </summary>
	public const string PREFS_PENDING_ID = "wallet.pending_id";
	public const string PREFS_PENDING_TOKEN = "wallet.pending_token";

	/// <summary>
	/// Stays null until OnInitialized runs; wallet items leave their price labels untouched while
	/// it is null.
	/// </summary>
	public static Dictionary<string, string> SkuPrices { get; private set; }

	/// <summary>
	/// Counts resends after verification failures; ProcessPurchase resets it to 0 for each new
	/// Google order.
	/// </summary>
	private int mPendingPaymentRetries;
	private bool mProcessingPayment;
	/// <summary>
	/// Setting the value also plays the Processing overlay tween forward to show the overlay or in
	/// reverse to hide it, if the overlay was found.
	/// </summary>
	private bool mProcessing
	{
		get { return mProcessingPayment; }
		set
		{
			mProcessingPayment = value;
			if (mProcessingAlphaTweener != null)
			{
				mProcessingAlphaTweener.enabled = true;
				if (value) mProcessingAlphaTweener.PlayForward(); else mProcessingAlphaTweener.PlayReverse();
			}
		}
	}
	
	private UITweener mProcessingAlphaTweener;

	private bool mLockButtons;
	
	/// <summary>
	/// Purchased products waiting for server verification, keyed by Google purchase token.
	/// </summary>
	private Dictionary<string, UnityEngine.Purchasing.Product> mProductsToConsume = new Dictionary<string, UnityEngine.Purchasing.Product>();

	private bool Initialized
	{
		get { return (mStoreController != null) && (mStoreExtensionProvider != null); }
	}

	// Временный "шрифтово-оформленный" объект, закрывающий собой кнопки и не позволяющий пользователю нажимать их несколько раз
	private void Start()
	{
		// Finds the overlay by object name and keeps its tweener disabled until mProcessing first
		// changes.
		GameObject processing = GameObject.Find("Processing");
		if (processing != null)
		{
			mProcessingAlphaTweener = processing.GetComponent<UITweener>();
			if (mProcessingAlphaTweener != null)
			{
				mProcessingAlphaTweener.enabled = false;
			}
		}
	}
	
	private void OnDestroy()
	{
		if (CyroNor.TunerLife.Global.Server != null)
		{
			// Removes the handlers that Init may have attached.
			CyroNor.TunerLife.Global.Server.PaymentVerificationSucceeded -= OnPaymentVerificationSucceeded;
			CyroNor.TunerLife.Global.Server.PaymentVerificationFailed -= OnPaymentVerificationFailed;
		}
	}
	
	public void Init()
	{
		// Once a controller exists, no new configuration is built; otherwise UnityPurchasing
		// reports back through OnInitialized or OnInitializeFailed.
		if (Initialized) return;

		UnityEngine.Purchasing.ConfigurationBuilder builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());
		
		// Each pass registers four packs: e.g. i=1 gives 101 and 201 for paid users and 1101 and
		// 1201 for first purchases, 24 packs in all.
		for (int i = 1; i <= 6; i++)
		{
			string item_id;

			// EUR
			item_id = (100 + i).ToString();
			
			builder.AddProduct(SKU_MONEY_PREFIX + item_id, UnityEngine.Purchasing.ProductType.Consumable, new UnityEngine.Purchasing.IDs()
				{
					{ GOOGLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.GooglePlay.Name },
					{ APPLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.AppleAppStore.Name }
				}
			);
			
			// RUR
			item_id = (200 + i).ToString();
			
			builder.AddProduct(SKU_MONEY_PREFIX + item_id, UnityEngine.Purchasing.ProductType.Consumable, new UnityEngine.Purchasing.IDs()
				{
					{ GOOGLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.GooglePlay.Name },
					{ APPLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.AppleAppStore.Name }
				}
			);

			// EUR FIRST
			item_id = (1100 + i).ToString();
			
			builder.AddProduct(SKU_MONEY_PREFIX + item_id, UnityEngine.Purchasing.ProductType.Consumable, new UnityEngine.Purchasing.IDs()
				{
					{ GOOGLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.GooglePlay.Name },
					{ APPLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.AppleAppStore.Name }
				}
			);
			
			// RUR FIRST
			item_id = (1200 + i).ToString();

			builder.AddProduct(SKU_MONEY_PREFIX + item_id, UnityEngine.Purchasing.ProductType.Consumable, new UnityEngine.Purchasing.IDs()
				{
					{ GOOGLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.GooglePlay.Name },
					{ APPLE_STORE_MONEY_PREFIX + item_id, UnityEngine.Purchasing.AppleAppStore.Name }
				}
			);
		}

		// Starter pack
		builder.AddProduct(SKU_BEGINNER_PACK, UnityEngine.Purchasing.ProductType.Consumable, new UnityEngine.Purchasing.IDs()
		{
			{ "starter_pack", UnityEngine.Purchasing.GooglePlay.Name },
			{ "starter_pack", UnityEngine.Purchasing.AppleAppStore.Name }
		}
		);
		
		// The verification handlers are attached only if the server is already logged in at this
		// point.
		if (CyroNor.TunerLife.Global.Server != null && CyroNor.TunerLife.Global.Server.LoggedIn)
		{
			CyroNor.TunerLife.Global.Server.PaymentVerificationSucceeded += OnPaymentVerificationSucceeded;
			CyroNor.TunerLife.Global.Server.PaymentVerificationFailed += OnPaymentVerificationFailed;
		}
		else
		{
			Debug.Log(new string[] { "[Wallet] Server not logged in." });
		}
		
		UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)
	{
		Debug.Log(new string[] { "[Wallet] UnityPurchasing Initialized" });
		
		mStoreController = controller;
		mStoreExtensionProvider = extensions;
		
		SkuPrices = new Dictionary<string, string>();
		UnityEngine.Purchasing.Product product;

		// Starter pack
		product = mStoreController.products.WithID(SKU_BEGINNER_PACK);
		// The beginner pack price is skipped when WithID finds no product.
		if (product != null)
		{
			SkuPrices[SKU_BEGINNER_PACK] = product.metadata.localizedPriceString;
		}

		// Money packs
		for (int i = 1; i <= 6; i++)
		{
			// Loads prices for the same 24 SKUs that Init registered, skipping any that the store
			// did not return.
			string sku;

			sku = SKU_MONEY_PREFIX + (100 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null) SkuPrices[sku] = product.metadata.localizedPriceString;

			sku = SKU_MONEY_PREFIX + (200 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null) SkuPrices[sku] = product.metadata.localizedPriceString;
			
			sku = SKU_MONEY_PREFIX + (1100 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null) SkuPrices[sku] = product.metadata.localizedPriceString;
			
			sku = SKU_MONEY_PREFIX + (1200 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null) SkuPrices[sku] = product.metadata.localizedPriceString;
		}
		
		// Now that the store is ready, resends any Google order saved in an earlier session.
		RetryPendingPayment();
	}
	
	public void OnInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason error)
	{
		Debug.Log(new string[] { "[Wallet] UnityPurchasing initialization FAILED: " + error });
	}

	public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs e)
	{
		Debug.Log(new string[] { "[Wallet] Purchase succeeded: " + e.purchasedProduct.definition.id + " ; receipt: " + e.purchasedProduct.receipt });

		bool validReceipt = true;
		
		// The validator checks receipts against the Google Play and Apple tangle data and the
		// app's bundle identifier.
		var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(), UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.bundleIdentifier);
		
		try
		{
			// On Google Play, result will have a single product Id.
			// On Apple stores, Product Id will be null, it can't be resolved from the receipt on Apple platforms.
			// On Apple stores receipts contain multiple products.
			var purchases = validator.Validate(e.purchasedProduct.receipt);
			
			Debug.Log(new string[] { "[Wallet] Receipt is valid" });
			
			// Only Google Play receipts are recorded and sent to the server; other receipt types
			// pass through the loop without being recorded.
			foreach (var purchase in purchases)
			{
				UnityEngine.Purchasing.Security.GooglePlayReceipt googleReceipt = purchase as UnityEngine.Purchasing.Security.GooglePlayReceipt;
				if (googleReceipt != null)
				{
					// Keyed by token so the server's result, which carries the token, can find the
					// product.
					mProductsToConsume[googleReceipt.purchaseToken] = e.purchasedProduct;
					
					// The order is saved before the server is notified, so RetryPendingPayment can
					// resend it if the server is offline or the app stops.
					PlayerPrefs.SetString(PREFS_PENDING_ID, e.purchasedProduct.definition.storeSpecificId);
					PlayerPrefs.SetString(PREFS_PENDING_TOKEN, googleReceipt.purchaseToken);
					
					if (CyroNor.TunerLife.Global.Server != null && CyroNor.TunerLife.Global.Server.LoggedIn)
					{
						// Each new order restarts the retry count.
						mPendingPaymentRetries = 0;
						CyroNor.TunerLife.Global.Server.Payment.NotifyGoogleOrderSucceded(e.purchasedProduct.definition.storeSpecificId, googleReceipt.purchaseToken);
					}
				}
			}
		}
		catch (UnityEngine.Purchasing.Security.IAPSecurityException)
		{
			Debug.Log(new string[] { "[Wallet] Invalid receipt" });
			validReceipt = false;
		}
		
		// A valid receipt marks the user as paid and rebuilds the wallet, so later packs use
		// regular SKUs instead of the first-purchase ones.
		if (validReceipt)
		{
			if (Response.userLogin != null) Response.userLogin.hasPayed = true;
			UIWallet.Reinit();
			
			mProcessing = false;
		}
		else
		{
			//validation fails
			mProcessing = false;
		}

		// Complete is returned for both valid and invalid receipts.
		return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
	}

	
	public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
	{
		Debug.Log(new string[] { string.Format("[Wallet] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, reason) });
		
		// A failed or cancelled store purchase removes the overlay.
		mProcessing = false;
	}

	// Server event handlers
	
	private void OnPaymentVerificationSucceeded(CyroNor.DataEventArgs e)
	{
		Debug.Log(new string[] { "[Wallet] OnPaymentVerificationSucceeded" });
		
		OnPaymentVerificationResult(e.Data);
	}
	
	private void OnPaymentVerificationFailed(CyroNor.DataEventArgs e)
	{
		Debug.Log(new string[] { "[Wallet] OnPaymentVerificationFailed" });

		// Retry if connection fails
		if (mPendingPaymentRetries < 10 && e.Data != null && (string)e.Data["errorCode"] != "purchaseCancelled")
		{
			mPendingPaymentRetries++;
			Invoke("RetryPendingPayment", 4f);
		}
		else
		{
			OnPaymentVerificationResult(e.Data);
		}
	}
	
	/// <summary>
	/// Handles the final outcome of either a success or a failure. It clears the overlay and the
	/// saved pending order, and removes the product whose token the server sent back.
	/// </summary>
	private void OnPaymentVerificationResult(CyroNor.ExpandoObject data)
	{
		mProcessing = false;
		
		PlayerPrefs.DeleteKey(PREFS_PENDING_ID);
		PlayerPrefs.DeleteKey(PREFS_PENDING_TOKEN);

		const string key = "token";
		if (data != null && data.HasMember(key))
		{
			Debug.Log(new string[] { "[Wallet] data has purchase id" });
			
			string id = (string)data[key];
			UnityEngine.Purchasing.Product product;
			mProductsToConsume.TryGetValue(id, out product);
			if (product != null)
			{
				Debug.Log(new string[] { "[Wallet] product found... calling ConfirmPendingPurchase" });
				mProductsToConsume.Remove(id);
			}
			else
			{
				Debug.Log(new string[] { "[Wallet] product NOT found" });
			}
		}
	}
	
	public void RetryPendingPayment()
	{
		// Does nothing when no pending id is stored. It is called after store init, and through
		// Invoke from the failure handler.
		if (PlayerPrefs.HasKey(PREFS_PENDING_ID))
		{
			string productID = PlayerPrefs.GetString(PREFS_PENDING_ID);
			string productToken = PlayerPrefs.GetString(PREFS_PENDING_TOKEN);
			
			CyroNor.TunerLife.Global.Server.Payment.NotifyGoogleOrderSucceded(productID, productToken);
		}
	}
	
	// Buy
	
	public void BuyItem(int index)
	{
		// Maps a pack number to its SKU, e.g. 1203 becomes sku_money_1203.
		BuyItem(SKU_MONEY_PREFIX + index);
	}
	
	public void BuyItem(string sku)
	{
		// Calls are ignored until the store is initialized, and for 3 seconds after each call that
		// gets past these checks, so quick repeated taps start at most one purchase.
		if (!Initialized) return;
		
		if (mLockButtons) return;
		StartCoroutine(TemporarilyLockButtons());

		Debug.Log(new string[] { "[Wallet] BuyItem " + sku + " ... was processing = " + mProcessing });

		UnityEngine.Purchasing.Product product = mStoreController.products.WithID(sku);
		
		// A product that is unknown or unavailable is only logged, and mProcessing keeps its
		// previous value.
		if (product != null && product.availableToPurchase)
		{
			Debug.Log(new string[] { string.Format("[Wallet] Purchasing product asychronously: '{0}'", product.definition.id) });
			
			mProcessing = true;
			mStoreController.InitiatePurchase(product);
		}
		else
		{
			Debug.Log(new string[] { "[Wallet] BuyItem: FAIL. Not purchasing product, either is not found or is not available for purchase" });
		}
	}
	
	private IEnumerator TemporarilyLockButtons()
	{
		mLockButtons = true;
		// WaitForSeconds counts scaled game time.
		yield return new WaitForSeconds(3.0f);
		mLockButtons = false;
	}
}
