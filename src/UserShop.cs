/*
 * Runs the in-game shop. It sells items for in-game currency and real-money products through Unity
 * Purchasing, and grants their contents to UserInventory and CommonData. Initialise indexes
 * SaleItems by Id, prepares the stats and inventory the items depend on, and registers the IAP
 * products with a store configured for Google Play. Currency purchases finish inside PurchaseItem.
 * Store purchases only start there and are granted later in the ProcessPurchase callback. The
 * store references are static, so they outlive this component, and every grant is followed by
 * CheckAll and UpdatePrefs on each sale item.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using TMPro;

public class UserShop : MonoBehaviour, IStoreListener {

	public bool IsInitialised { get; set; }
    public UserStats stats;
    public UserInventory userInventory;
    public List<UserShopItemDefinition> SaleItems;
    public GameObject LoadingPanel;
    public LedBoard ledBoard;

    /// <summary>
    /// Maps each sale item's Id to its definition; it is filled by Initialise, so CanPurchaseItem
    /// and PurchaseItem need Initialise to have run.
    /// </summary>
    private Dictionary<string, UserShopItemDefinition> _index;
    private ShopPanel _shopPanel;
    /// <summary>
    /// Static, so the connection made by UnityPurchasing.Initialize is kept when this component is
    /// recreated; it stays null until OnInitialized runs.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    /// <summary>
    /// Obtained in OnInitialized and used only by the restore coroutine.
    /// </summary>
    private static IAppleExtensions m_appleExtensions;

    public void Initialise() {
        _index = new Dictionary<string, UserShopItemDefinition>();
        List<KeyValuePair<string, bool>> products = new List<KeyValuePair<string, bool>>();

        if (!_shopPanel)
        {
            _shopPanel = FindObjectOfType<ShopPanel>();
        }

        // Stats and inventory are initialised first because each sale item is initialised against
        // them and CheckAll reads them.
        if (!stats.IsInitialised)
        {
            stats.Initialise();
        }

        if (!userInventory.IsInitialised)
        {
            userInventory.Initialise();
        }

        // Every item is initialised, but only the first item with a given Id enters the index. IAP
        // items also add their store id and whether the store should treat them as non-consumable.
        for (int i = 0; i < SaleItems.Count; i++)
        {
            SaleItems[i].Initialise(stats, userInventory);

            if (SaleItems[i].IsIAP)
            {
                products.Add(new KeyValuePair<string, bool>(SaleItems[i].IAP_Id, SaleItems[i].NonConsumable));
            }

            if (!_index.ContainsKey(SaleItems[i].Id))
            {
                _index.Add(SaleItems[i].Id, SaleItems[i]);
            }
        }

        // Runs after the loop so that every item is initialised before any item is checked.
        foreach (UserShopItemDefinition item in SaleItems)
        {
            item.CheckAll();
            item.UpdatePrefs();
        }

        if (m_StoreController == null)
        {
            if (IsInitialized())
            {
                IsInitialised = true;
            }
            else
            {
                // Products are registered as NonConsumable when the item's flag is set and as
                // Consumable otherwise; the outcome arrives later in OnInitialized or
                // OnInitializeFailed.
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(AppStore.GooglePlay));
                foreach (KeyValuePair<string, bool> product in products)
                {
                    builder.AddProduct(product.Key, product.Value ? ProductType.NonConsumable : ProductType.Consumable);
                }

                UnityPurchasing.Initialize(this, builder);
                // This is set as soon as the request is made, so it means initialisation was
                // requested, not that the store is ready; CanPurchaseItem checks the store
                // references separately.
                IsInitialised = true;
            }
        }
    }

    /// <summary>
    /// Re-evaluates every sale item and stores its state, the same pass that runs after each
    /// purchase.
    /// </summary>
    public void ValidateStoreItems ()
    {
        foreach (UserShopItemDefinition item in SaleItems)
        {
            item.CheckAll();
            item.UpdatePrefs();
        }
    }

    /// <summary>
    /// Unknown ids are never purchasable. IAP items need a ready store and a product marked
    /// availableToPurchase. Other items need currency of at least the price, so a balance of 500
    /// buys a 500 item but not a 501 item.
    /// </summary>
    public bool CanPurchaseItem(string id) {
        if(!_index.ContainsKey(id)) {
            return false;
        }

        UserShopItemDefinition item = _index[id];

        if (item.IsIAP)
        {
            if (IsInitialized())
            {
                Product prod = m_StoreController.products.WithID(item.IAP_Id);
                if (prod != null && prod.availableToPurchase)
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            return userInventory.currency >= item.Price;
        }
    }

	/// <summary>
	/// Returns true once the purchase is accepted. For IAP items that only means the store purchase
	/// was started, and the contents are granted later in ProcessPurchase.
	/// </summary>
	public bool PurchaseItem(string id) {
        if (!CanPurchaseItem(id))
        {
            return false;
        }

        UserShopItemDefinition item = _index[id];
        // The true argument includes inactive children, because the loading panel is hidden until
        // a purchase starts.
        var LoadingText = LoadingPanel.GetComponentInChildren<TextMeshProUGUI>(true);

        if (item.IsIAP)
        {
            Product prod = m_StoreController.products.WithID(item.IAP_Id);
            if (prod != null && prod.availableToPurchase)
            {
                Debug.Log(string.Format("IAP purchase initiated"));
                LoadingText.text = "IAP purchase initiated";
                LoadingPanel.SetActive(true);
                m_StoreController.InitiatePurchase(prod);
            }
            else
            {
                // ... report the product look-up failure situation  
                LoadingText.text = "Not purchasing product, either is not found or is not available for purchase";
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            // Transactions are applied in order. An unlimited_time_period quantity is used as
            // minutes of unlimited play, and every other id adds its quantity to the stock.
            foreach (UserShopTransaction transaction in item.Transactions)
            {
                if(transaction.Id == ItemId.unlimited_time_period)
                {
                    SetupUnlimitedTime(transaction.Quantity);
                }
                else
                {
                    userInventory.IncreaseStockLevel(transaction.Id, transaction.Quantity);
                }
            }

            // Funds are deducted after the contents are granted. All items are then rechecked
            // because stock and balance have both changed.
            userInventory.DeductFunds(item.Price);

            foreach (UserShopItemDefinition shopItem in SaleItems)
            {
                shopItem.CheckAll();
                shopItem.UpdatePrefs();
            }            
        }

        return true;
    }

    /// <summary>
    /// An invalid item id skips the item grant, and a credit of zero or less is not added, so a
    /// gift can carry either part alone. Always returns true, and unlike PurchaseItem it does not
    /// recheck the sale items.
    /// </summary>
    public bool GiftItem(GiftItemDefinition gift)
    {
        if(gift.giftItem != ItemId.invalid)
        {
            if (gift.giftItem == ItemId.unlimited_time_period)
            {
                SetupUnlimitedTime(gift.quantity);
            }
            else
            {
                userInventory.IncreaseStockLevel(gift.giftItem, gift.quantity);
            }
        }

        if(gift.giftCredit > 0)
        {
            userInventory.IncreaseFunds(gift.giftCredit);
        }

        return true;
    }

    /// <summary>
    /// Hides the loading panel and leaves the failure reason in its text.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        LoadingPanel.SetActive(false);
        LoadingPanel.GetComponentInChildren<TextMeshProUGUI>(true).text = "IAP Initialization Failed" + error;
    }

    /// <summary>
    /// Unity Purchasing calls this when a store purchase succeeds. Scene references that are unset
    /// are looked up again first, because this callback does not run as part of PurchaseItem.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (!stats)
        {
            stats = FindObjectOfType<UserStats>();
        }
        if (!userInventory)
        {
            userInventory = FindObjectOfType<UserInventory>();
        }

        if (!_shopPanel)
        {
            _shopPanel = FindObjectOfType<ShopPanel>();
        }

        if(!LoadingPanel)
        {
            LoadingPanel = GameObject.FindGameObjectWithTag("loadingPanel");
        }

        var LoadingText = LoadingPanel.GetComponentInChildren<TextMeshProUGUI>(true);
        LoadingText.text = "Process Purchase Start";

        // Matches the purchased store product to the IAP sale item with the same IAP_Id.
        // SingleOrDefault gives null when nothing matches and throws if two IAP items share that
        // id.
        UserShopItemDefinition item = SaleItems.SingleOrDefault(f => { bool isIAP = true; return f.IAP_Id == e.purchasedProduct.definition.id && f.IsIAP == isIAP; });

        // With no matching item nothing is granted, yet the method still returns Complete below.
        if (item != null)
        {
            foreach (UserShopTransaction transaction in item.Transactions)
            {
                //Do Unlimited Time IAP purchases
                if(transaction.Quantity == -1)
                {
                    // A quantity of -1 marks a permanent unlock. Unlimited time sets its
                    // CommonData flag, and start_charge sets its flag and fills the stock to 100;
                    // no quantity is added for these.
                    if(transaction.Id == ItemId.unlimited_time_period)
                    {
                        CommonData.UnlimitedTimeUnlock = true;
                    }

                    if(transaction.Id == ItemId.start_charge)
                    {
                        CommonData.UnlimitedChargeUnlock = true;
                        userInventory.SetStockLevel(ItemId.start_charge, 100);
                    }
                    continue;
                }

                // Ordinary transactions add their quantity. The gizmo and add-on unlocks depend on
                // the sale item's Id, so they are set while handling any of that item's
                // transactions that is not a -1 unlock.
                userInventory.IncreaseStockLevel(transaction.Id, transaction.Quantity);
                if (item.Id == "iap_product_unlock_gizmos")
                {
                    CommonData.UnlockGizmos = true;
                }
                if (item.Id == "iap_product_unlock_addons")
                {
                    CommonData.UnlockAddons = true;
                }
            }

            foreach (UserShopItemDefinition shopItem in SaleItems)
            {
                shopItem.CheckAll();
                shopItem.UpdatePrefs();
            }

            Debug.Log("IAP transaction complete!");
            LoadingText.text = "IAP transaction complete!";           
        }

        // Refreshes the shop UI and hides the loading panel; any exception here is discarded, so
        // the purchase is still reported as Complete.
        try
        {
            if (!_shopPanel)
            {
                _shopPanel = FindObjectOfType<ShopPanel>();
            }
            if (_shopPanel)
            {
                LoadingText.text = "Updating Loading Panel";
                _shopPanel.UpdateSavedUI();
                _shopPanel.UpdateEquipmentUI();
                _shopPanel.UpdateShopItemUI();
            }
            LoadingText.text = "UI Updated";
            LoadingPanel.SetActive(false);
        }
        catch (Exception)
        {
        }

        LoadingText.text = "Purchase Complete!";
        if (!ledBoard) ledBoard = FindObjectOfType<LedBoard>();
        if (ledBoard)
        {
            ledBoard.SetText("Thank you for your purchase/s! :)");
        }

        // Complete tells Unity Purchasing the purchase has been delivered, so it is not passed to
        // this callback again.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Hides the loading panel and shows a message on the LED board. Each listed failure reason
    /// appends its own clause, while Unknown and unlisted reasons leave the generic message.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.LogFormat("purchase failed: {0}", p.ToString());
        if (!LoadingPanel) LoadingPanel = GameObject.FindGameObjectWithTag("loadingPanel");
        if (!ledBoard) ledBoard = FindObjectOfType<LedBoard>();

        LoadingPanel.SetActive(false);

        string reason = "Unable to complete purchase";

        switch (p)
        {
            case PurchaseFailureReason.PurchasingUnavailable:
                reason += " - Purchasing is currently unavailable";
                break;
            case PurchaseFailureReason.ExistingPurchasePending:
                reason += " - There is already a purchase in progress";
                break;
            case PurchaseFailureReason.ProductUnavailable:
                reason += " - This product is currently unavailable";
                break;
            case PurchaseFailureReason.SignatureInvalid:
                reason += " - The purchase signature is invalid";
                break;
            case PurchaseFailureReason.UserCancelled:
                reason += " - The purchase has been cancelled";
                break;
            case PurchaseFailureReason.PaymentDeclined:
                reason += " - The payment has been declined";
                break;
            case PurchaseFailureReason.DuplicateTransaction:
                reason += " - This transaction has already been made";
                break;
            case PurchaseFailureReason.Unknown:
            default:
                break;
        }

        if (ledBoard)
        {
            ledBoard.SetText(reason);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");
        //// Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        //// Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
        // Apple extensions are taken from the provider here so that RestoreTransactionsInternal
        // can use them later.
        m_appleExtensions = extensions.GetExtension<IAppleExtensions>();

        // IAP items whose store id the store recognises are marked available and take the store's
        // localized price string; items it does not recognise are left as they were.
        foreach (UserShopItemDefinition item in SaleItems)
        {
            if (item.IsIAP)
            {
                var prod = m_StoreController.products.WithID(item.IAP_Id);
                if (prod != null)
                {
                    Debug.LogFormat("{0}:{1}:{2}", prod.metadata.localizedTitle, prod.metadata.localizedDescription, prod.metadata.localizedPriceString);
                    item.IsAvailable = true;
                    item.IAP_Price = prod.metadata.localizedPriceString;
                }
            }
        }

        // Rechecked after availability and prices are set.
        foreach (UserShopItemDefinition item in SaleItems)
        {
            item.CheckAll();
            item.UpdatePrefs();
        }
    }

    /// <summary>
    /// Restores the iOS IAP transactions, if restore was not successful then please check the Apple ID you have connected to on the device
    /// </summary>
    public void RestoreTransactions()
    {
        StartCoroutine(RestoreTransactionsInternal());
    }

    /// <summary>
    /// Does nothing unless the store has initialised. The first yield lets the loading panel render
    /// before the restore call. The callback's result only changes the text on success, and the
    /// shop UI is refreshed and the panel hidden either way.
    /// </summary>
    IEnumerator RestoreTransactionsInternal()
    {
        if (m_StoreExtensionProvider != null)
        {
            if (LoadingPanel)
            {
                LoadingPanel.SetActive(true);
                LoadingPanel.GetComponentInChildren<TextMeshProUGUI>().text = "Restoring IAP's...";
            }

            yield return null;
            m_appleExtensions.RestoreTransactions((result) =>
            {
                if (!LoadingPanel)
                {
                    // If the panel reference is unset when the callback runs, it is looked up by
                    // its hierarchy path.
                    LoadingPanel = GameObject.Find("UI/ShopPanel/LoadingPanel");
                }

                if (LoadingPanel)
                {
                    if (result)
                    {
                        LoadingPanel.GetComponentInChildren<TextMeshProUGUI>().text = "Restoration Complete";
                    }

                    if (!_shopPanel)
                    {
                        _shopPanel = FindObjectOfType<ShopPanel>();
                    }
                    if (_shopPanel)
                    {
                        _shopPanel.UpdateSavedUI();
                        _shopPanel.UpdateEquipmentUI();
                        _shopPanel.UpdateShopItemUI();
                    }
                    LoadingPanel.SetActive(false);
                }
            });
        }
        yield return null;
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// CommonData only moves the end time later. With 60 minutes already left, a 30 minute grant
    /// changes nothing, while a 90 minute grant sets the end to 90 minutes from now.
    /// </summary>
    private void SetupUnlimitedTime(int minutes)
    {
        CommonData.SetUnlimitedTime(minutes);
    }
}
