/*
 * Sets up Unity IAP with four consumable gummy products and forwards purchase requests to the
 * store. Start or CheckInitialised calls InitializePurchasing, which registers the products and
 * hands this object to UnityPurchasing as the listener. The store later calls OnInitialized, which
 * stores the controller and extension provider in static fields that every purchase and restore
 * call checks first. BuyGummy maps an amount to a product id, BuyProductID starts the store
 * purchase, and ProcessPurchase logs the outcome and reports each purchase as complete.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener {

	public static string tenGummy = "gummies_a";
	public static string fiftyGummy = "gummies_b";

	public static string oneHundredGummy = "gummies_c";

	public static string fiveHundredGummy = "gummies_d";

	private static string kProductNameAppleSubscription =  "com.unity3d.subscription.new";
	private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original"; 
	
	/// <summary>
	/// Static, so the controller outlives this component, and a new instance finds it set and skips
	/// reinitialising.
	/// </summary>
	private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider; 

    public static IAPManager Instance;
    private void Awake()
    {
        // Keeps the first instance; later ones remove only this component, not their GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

	void Start()
	{
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	/// <summary>
	/// Public entry to the same lazy initialisation Start performs; once the controller exists,
	/// calls do nothing.
	/// </summary>
	public void CheckInitialised()
	{
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

    public void InitializePurchasing() 
    {
        // Both fields are set only by OnInitialized, so a failed or still pending initialisation
        // leaves this false.
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(tenGummy, ProductType.Consumable);
        builder.AddProduct(fiftyGummy, ProductType.Consumable);
        builder.AddProduct(oneHundredGummy, ProductType.Consumable);
        builder.AddProduct(fiveHundredGummy, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Only 10, 50, 100 and 500 map to products; any other amount does nothing and logs nothing.
    /// </summary>
    public void BuyGummy(int amount)
    {
        switch (amount)
        {
            case 10:
                BuyProductID(tenGummy);
                break;
            case 50:
                BuyProductID(fiftyGummy);
                break;
            case 100:
                BuyProductID(oneHundredGummy);
                break;
            case 500:
                BuyProductID(fiveHundredGummy);
                break;
        }
    }




    private void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            // WithID returns null for an id not registered in InitializePurchasing, which falls
            // through to the failure log below.
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // Asynchronous: the result arrives later through ProcessPurchase or
                // OnPurchaseFailed.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restore runs only on iPhone and macOS players, through the Apple extension; every other
        // platform just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback receives only a success flag; restored purchases themselves arrive
            // through ProcessPurchase.
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Compares the id ordinally against the four product ids and logs the match. Every product,
    /// recognised or not, returns Complete, which tells Unity IAP the purchase is finished and need
    /// not be delivered again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (String.Equals(args.purchasedProduct.definition.id, tenGummy, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }

        else if (String.Equals(args.purchasedProduct.definition.id, fiftyGummy, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        else if (String.Equals(args.purchasedProduct.definition.id, oneHundredGummy, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        else if (String.Equals(args.purchasedProduct.definition.id, fiveHundredGummy, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        else 
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        
        // Logs the store-specific id rather than the product id used elsewhere.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }
}
