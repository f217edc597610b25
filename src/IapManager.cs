/*
 * Sets up Unity IAP for three non-consumable products, buys or restores them, and grants each one
 * only after PFManager reports its receipt as valid. Initialize creates the single instance and
 * starts UnityPurchasing. OnInitialized keeps the controller, fills prices and copies theme prices
 * into the themes. A purchase or restore sets isProcessing, which blocks new requests until
 * OnPurchaseFailed, the restore callback or ValidatePurchaseHandler clears it. ProcessPurchase
 * reads the store receipt and sends it to Google Play or App Store validation. The validation
 * callback then grants the ad removal or a theme through AppController and saves the app.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Newtonsoft.Json;
using datas;

/// <summary>
/// In-app purchases: removing the ads and the themes that can be bought with money.
/// A completed purchase is validated through PlayFab before it is granted.
/// </summary>
public class IapManager : IStoreListener
{
    public const string REMOVE_AD_ID = "remove_ads";
    public const string LIGHT_THEME_ID = "light_theme";
    public const string XMAS_THEME_ID = "xmas_theme";

    /// <summary>
    /// Replaced by a new instance on every Initialize call.
    /// </summary>
    public static IapManager instance;

    //True while a purchase or a restore is in progress; AppController shows the purchasing popup meanwhile.
    public static bool isProcessing;

    //Localized price strings by product id, filled when the store is initialized.
    public static Dictionary<string, string> prices = new Dictionary<string, string>()
    {
        { REMOVE_AD_ID, string.Empty },
        { LIGHT_THEME_ID, string.Empty },
        { XMAS_THEME_ID, string.Empty }
    };

    //Themes sold for money, by product id.
    private static readonly Dictionary<string, ThemeType> themeProducts = new Dictionary<string, ThemeType>()
    {
        { LIGHT_THEME_ID, ThemeType.LIGHT },
        { XMAS_THEME_ID, ThemeType.XMAS }
    };

    public UnityEvent initializedEvent = new UnityEvent();

    private AppController appController;
    private AppData appData;

    private IStoreController storeController;
    private IExtensionProvider storeExtensionProvider;

    //Restored purchases are unlocked but not switched to.
    private bool isRestoring;

    // ================================
    // Init

    public static void Initialize(AppController appController, AppData appData)
    {
        // Reset here so a flag left set by an earlier instance cannot block purchases on the new
        // one.
        isProcessing = false;

        instance = new IapManager();
        instance.appController = appController;
        instance.appData = appData;
        instance.InitializePurchasing();
    }

    private void InitializePurchasing()
    {
        // A new instance has no controller yet, so this only stops a second init of the same
        // instance.
        if (IsInitialized())
        {
            return;
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(REMOVE_AD_ID, ProductType.NonConsumable);
        builder.AddProduct(LIGHT_THEME_ID, ProductType.NonConsumable);
        builder.AddProduct(XMAS_THEME_ID, ProductType.NonConsumable);

        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP initialized.");

        storeController = controller;
        storeExtensionProvider = extensions;

        // The ids are copied to a list first so the loop can write prices while walking them.
        List<string> ids = new List<string>(prices.Keys);
        foreach (string id in ids)
        {
            Product product = storeController.products.WithID(id);
            // A product that is missing or not on sale keeps its empty price string.
            if (product != null && product.availableToPurchase)
            {
                prices[id] = product.metadata.localizedPriceString;
            }
        }

        //Theme views show the money cost of their theme.
        foreach (KeyValuePair<string, ThemeType> pair in themeProducts)
        {
            Theme theme = appController.GetThemeFrom(references.References.instance.themes, pair.Value);
            // An empty price leaves the theme's moneyCost as it was.
            if (theme != null && !string.IsNullOrEmpty(prices[pair.Key]))
            {
                theme.moneyCost = prices[pair.Key];
            }
        }

        initializedEvent.Invoke();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogWarning("IAP initialization failed: " + error);
    }

    // ================================
    // Buying

    public void BuyProductID(string productId)
    {
        // Only one purchase or restore runs at a time; a second request is dropped with a warning,
        // not queued.
        if (isProcessing)
        {
            Debug.LogWarning("A purchase is already in progress.");
            return;
        }

        if (!IsInitialized())
        {
            Debug.LogWarning("BuyProductID failed, IAP is not initialized: " + productId);
            return;
        }

        Product product = storeController.products.WithID(productId);
        if (product == null || !product.availableToPurchase)
        {
            Debug.LogWarning("BuyProductID failed, product is not available: " + productId);
            return;
        }

        Debug.Log("Purchasing product: " + productId);

        // GrantProduct reads isRestoring to decide whether a bought theme is also switched to.
        isRestoring = false;
        isProcessing = true;
        storeController.InitiatePurchase(product);
    }

    public void RestorePurchases()
    {
        if (isProcessing)
        {
            Debug.LogWarning("A purchase is already in progress.");
            return;
        }

        if (!IsInitialized())
        {
            Debug.LogWarning("RestorePurchases failed, IAP is not initialized.");
            return;
        }

        Debug.Log("Restoring purchases.");

        isRestoring = true;
        isProcessing = true;
        // Only the end of the restore reaches RestoreTransactionsHandler; the restored products
        // arrive through ProcessPurchase while isRestoring is still true.
        storeExtensionProvider.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(RestoreTransactionsHandler);
    }

    private void RestoreTransactionsHandler(bool result)
    {
        Debug.Log("Restore purchases finished: " + result);
        isProcessing = false;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        Debug.Log("Processing purchase: " + product.definition.id + " " + product.transactionID);

        // Set again here because ProcessPurchase can run without BuyProductID, as for restored
        // purchases.
        isProcessing = true;

        UnityIapReceipt receipt = null;
        try
        {
            // An unreadable receipt leaves receipt null and takes the failure path below.
            receipt = JsonConvert.DeserializeObject<UnityIapReceipt>(product.receipt);
        }
        catch (JsonException ex)
        {
            Debug.LogWarning("Receipt could not be read: " + ex.Message);
        }

        if (receipt == null || receipt.Payload == null)
        {
            ValidatePurchaseHandler(product, false, "no receipt");
            // Complete is returned even on failure, so the store treats the transaction as
            // finished and the product stays ungranted.
            return PurchaseProcessingResult.Complete;
        }

        string currencyCode = product.metadata.isoCurrencyCode;
        // A localized price of 4.99 gives 499; fractions of a cent round to the nearest whole,
        // with halves going to the even value.
        decimal priceInCents = Math.Round(product.metadata.localizedPrice * 100);

        if (receipt.Store == "GooglePlay")
        {
            UnityIapGooglePlayPayload payload = null;
            try
            {
                payload = JsonConvert.DeserializeObject<UnityIapGooglePlayPayload>(receipt.Payload);
            }
            catch (JsonException ex)
            {
                Debug.LogWarning("Receipt payload could not be read: " + ex.Message);
            }

            if (payload == null)
            {
                ValidatePurchaseHandler(product, false, "no payload");
                return PurchaseProcessingResult.Complete;
            }

            // The Google payload holds the purchase json and its signature, which are passed to
            // validation separately.
            PFManager.ValidateAndroidReceipt(product, payload.json, payload.signature, currencyCode, (uint)priceInCents, ValidatePurchaseHandler);
        }
        else if (receipt.Store == "AppleAppStore")
        {
            PFManager.ValidateIosReceipt(product, receipt.Payload, currencyCode, (int)priceInCents, ValidatePurchaseHandler);
        }
        else
        {
            // A receipt from any other store is refused without validation, so nothing is granted.
            ValidatePurchaseHandler(product, false, "unknown store: " + receipt.Store);
        }

        // The validation result comes back through ValidatePurchaseHandler, which clears
        // isProcessing, whether the callback runs before or after this return.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // The product may be null here; the log then shows "-" as its id.
        string id = product != null ? product.definition.id : "-";
        Debug.LogWarning("Purchase failed: " + id + " " + failureReason);

        isProcessing = false;
    }

    // ================================
    // Validation

    private void ValidatePurchaseHandler(Product product, bool result, string message)
    {
        if (result)
        {
            Debug.Log("Purchase validated: " + product.definition.id + " (" + message + ")");
            GrantProduct(product.definition.id);
        }
        else
        {
            Debug.LogWarning("Purchase validation failed: " + product.definition.id + " (" + message + ")");
        }

        // Cleared on success and on failure alike, which ends the purchase that BuyProductID or
        // ProcessPurchase began.
        isProcessing = false;
    }

    private void GrantProduct(string productId)
    {
        ThemeType themeType;

        if (productId == REMOVE_AD_ID)
        {
            appController.ProcessAdRemovalBought();
            // The banner is hidden at once, but only if it was shown through AdManager.ShowBanner.
            AdManager.HideBanner();
        }
        else if (themeProducts.TryGetValue(productId, out themeType))
        {
            appController.UnlockTheme(themeType, false);
            // A newly bought theme becomes the current one unless it already is; restored themes
            // are only unlocked.
            if (!isRestoring && appData.themeType != themeType)
            {
                appController.ChooseTheme(themeType);
            }
        }
        else
        {
            Debug.LogWarning("Unknown product: " + productId);
            return;
        }

        // Saved only when something was granted; an unknown id returns before this.
        appController.SaveApp();
    }
}
