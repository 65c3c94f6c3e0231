/*
 * Fills one shop row from its UserShopItemDefinition. Start finds the row's child widgets by name,
 * and Update redraws the row once each time it is flagged, then stops until RefreshUI flags it
 * again. Equip and addon rows hide their purchase button, and equip rows show three bar ratings
 * instead. Other rows wire the button to the ShopPanel purchase dialog unless the unlock they sell
 * is already active. A row with no item becomes the Restore Purchases entry, wired to the shop's
 * restore call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopUIBinding : MonoBehaviour
{
    public UserShopItemDefinition ShopItem;
  
    UserInventory _inventory;
    Image _itemImage;
    TextMeshProUGUI _itemName;
    TextMeshProUGUI _itemDescription;
    TextMeshProUGUI _itemPrice;
    Button _purchaseButton;
    GameObject _gizmoStats;
    GameObject _lockGo;

    /// <summary>
    /// Starts true so the first Update fills the row; RefreshUI sets it again, for example after a
    /// purchase.
    /// </summary>
    bool _isUpdate = true;

    // Start is called before the first frame update
    void Start()
    {
        _inventory = FindObjectOfType<UserInventory>();

        // Children are matched by exact GameObject name, so the prefab's child names must match
        // these strings for the fields to be filled.
        foreach (Transform child in transform)
        {
            if (child.gameObject.name == "Image")
            {
                _itemImage = child.gameObject.GetComponent<Image>();
            }
            else if (child.gameObject.name == "ItemName")
            {
                _itemName = child.gameObject.GetComponent<TextMeshProUGUI>();
            }
            if (child.gameObject.name == "DescriptionPanel")
            {
                // The description text sits inside a panel, so it is looked up among that child's
                // descendants.
                _itemDescription = child.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            }
            if (child.gameObject.name == "PurchaseButton")
            {
                if (ShopItem != null)
                {
                    if (ShopItem.IsIAP)
                    {
                        _purchaseButton = child.gameObject.GetComponentInChildren<Button>();
                        _itemPrice = child.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                    }
                    else
                    {
                        _purchaseButton = child.gameObject.GetComponentInChildren<Button>();
                        _itemPrice = child.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                    }
                }
                else
                {
                    _purchaseButton = child.gameObject.GetComponentInChildren<Button>();
                    _itemPrice = child.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                }
            }
            if (child.gameObject.name == "GizmoStats")
			{
                _gizmoStats = child.gameObject;
			}
            if (child.gameObject.name == "Lock")
            {
                _lockGo = child.gameObject;
            }
        }       
    }

    void Update()
    {
        if (_isUpdate)
        {
            if (ShopItem != null)
            {
                // Each sprite is tested for being assigned; if the matching sprite is missing, the
                // image keeps its current sprite.
                if (ShopItem.DefaultImage && !ShopItem.IsAvailable)
                {
                    _itemImage.sprite = ShopItem.DefaultImage;
                }
                else if (ShopItem.AvailableImage && ShopItem.IsAvailable)
                {
                    _itemImage.sprite = ShopItem.AvailableImage;
                }

                _itemName.text = ShopItem.Name;
                _itemDescription.text = ShopItem.Description;

                if (ShopItem.IsIAP)
                {
                    // IAP rows show the store price; other rows show an Info label.
                    _itemPrice.text = string.Format("<color=yellow><size=10>{0}", ShopItem.IAP_Price);
                }
                else
                {
                    _itemPrice.text = string.Format("<color=#00FFFF>Info");
                }

                ShopPanel shop = FindObjectOfType<ShopPanel>();
                // Listeners are removed before any are added, so repeated refreshes do not stack
                // duplicate ShowPurchaseDialog handlers on the button.
                _purchaseButton.onClick.RemoveAllListeners();

                // Equip and addon rows are for display only here and never get a purchase
                // listener.
                if (ShopItem.Category == UserShopItemCategory.equip ||
                    ShopItem.Category == UserShopItemCategory.addon)
				{
                    _purchaseButton.gameObject.SetActive(false);

                    if (ShopItem.Category == UserShopItemCategory.equip)
					{
                        // The ratings come from the first transaction's item id, so an equip item
                        // needs at least one transaction; ids not listed keep the default rating
                        // of 1.
                        UserShopTransaction transaction = ShopItem.Transactions[0];
                        
                        int range = 1;
                        int match = 1;
                        int charge = 1;

						switch (transaction.Id)
						{
                            case ItemId.equip_scanner:
                                range = 3;
                                match = 1;
                                charge = 3;
                                break;
                            case ItemId.equip_area:
                                range = 2;
                                match = 3;
                                charge = 1;
                                break;
                            case ItemId.equip_magnet:
                                range = 2;
                                match = 2;
                                charge = 2;
                                break;
                            case ItemId.equip_cross:
                                range = 2;
                                match = 3;
                                charge = 1;
                                break;
                            case ItemId.equip_quantum:
                                range = 3;
                                match = 2;
                                charge = 1;
                                break;
                        }

						_purchaseButton.gameObject.SetActive(false);

                        foreach (Transform stat in _gizmoStats.transform)
						{
                            if (stat.name == "Range")
							{
                                // Each rating of 1, 2 or 3 becomes a colour and a bar string: 1 is
                                // red -, 2 is yellow --, 3 is green ---. For example,
                                // equip_scanner shows Range green ---, Match red - and Charge
                                // green ---.
                                stat.GetComponent<TextMeshProUGUI>().text = string.Format("<size=6>Range  <color={0}><size=14><voffset=-5>{1}</voffset>", range == 1 ? "red" : range == 2 ? "yellow" : "green", range == 1 ? "-" : range == 2 ? "--" : "---");
							}
                            if (stat.name == "Match")
                            {
                                stat.GetComponent<TextMeshProUGUI>().text = string.Format("<size=6>Match  <color={0}><size=14><voffset=-5>{1}</voffset>", match == 1 ? "red" : match == 2 ? "yellow" : "green", match == 1 ? "-" : match == 2 ? "--" : "---");
                            }
                            if (stat.name == "Charge")
                            {
                                stat.GetComponent<TextMeshProUGUI>().text = string.Format("<size=6>Charge <color={0}><size=14><voffset=-5>{1}</voffset>", charge == 1 ? "red" : charge == 2 ? "yellow" : "green", charge == 1 ? "-" : charge == 2 ? "--" : "---");
                            }
                        }

                        _gizmoStats.SetActive(true);
                    }
                }
                else
                {
                    bool unlimitedTimeTransaction = false;
                    bool unlimitedChargerTransaction = false;
                    bool unlockGizmos = false;
                    bool unlockAddons = false;

                    // The flags are ORed over every transaction. The two product-id checks do not
                    // depend on the transaction, but they are made only when the item has at least
                    // one transaction.
                    foreach (UserShopTransaction transaction in ShopItem.Transactions)
                    {
                        unlimitedTimeTransaction |= transaction.Id == ItemId.unlimited_time_period;
                        unlimitedChargerTransaction |= transaction.Id == ItemId.start_charge;
                        unlockGizmos |= ShopItem.Id == "iap_product_unlock_gizmos";
                        unlockAddons |= ShopItem.Id == "iap_product_unlock_addons";
                    }

                    // An unlock already recorded in CommonData marks the button label Active in
                    // yellow and adds no listener, so the button does nothing.
                    if (unlimitedTimeTransaction && CommonData.UnlimitedTimeUnlock)
                    {
                        TextMeshProUGUI itemPrice = _purchaseButton.GetComponentInChildren<TextMeshProUGUI>();
                        itemPrice.text = "<size=8>Active";
                        itemPrice.color = Color.yellow;
                    }

                    if (unlimitedChargerTransaction && CommonData.UnlimitedChargeUnlock)
                    {
                        TextMeshProUGUI itemPrice = _purchaseButton.GetComponentInChildren<TextMeshProUGUI>();
                        itemPrice.text = "<size=8>Active";
                        itemPrice.color = Color.yellow;
                    }

                    if (unlockGizmos && CommonData.UnlockGizmos)
                    {
                        TextMeshProUGUI itemPrice = _purchaseButton.GetComponentInChildren<TextMeshProUGUI>();
                        itemPrice.text = "<size=8>Active";
                        itemPrice.color = Color.yellow;
                    }

                    if (unlockAddons && CommonData.UnlockAddons)
                    {
                        TextMeshProUGUI itemPrice = _purchaseButton.GetComponentInChildren<TextMeshProUGUI>();
                        itemPrice.text = "<size=8>Active";
                        itemPrice.color = Color.yellow;
                    }

                    // Only an item whose unlock is not yet active gets the purchase dialog; an
                    // item that matches none of the four kinds gets no listener at all.
                    if (unlimitedTimeTransaction && !CommonData.UnlimitedTimeUnlock)
                    {
                        _purchaseButton.onClick.AddListener(shop.ShowPurchaseDialog);
                    }

                    if (unlimitedChargerTransaction && !CommonData.UnlimitedChargeUnlock)
                    {
                        _purchaseButton.onClick.AddListener(shop.ShowPurchaseDialog);
                    }

                    if (unlockGizmos && !CommonData.UnlockGizmos)
                    {
                        _purchaseButton.onClick.AddListener(shop.ShowPurchaseDialog);
                    }

                    if (unlockAddons && !CommonData.UnlockAddons)
                    {
                        _purchaseButton.onClick.AddListener(shop.ShowPurchaseDialog);
                    }
                }                

                // The lock overlay is shown while the item is unavailable; passing true lets
                // GetComponentInChildren reach its text even when the overlay is inactive.
                _lockGo.SetActive(!ShopItem.IsAvailable);
                _lockGo.GetComponentInChildren<TextMeshProUGUI>(true).text = ShopItem.LockDescription;

                // Clearing the flag here makes the row redraw only once per RefreshUI.
                _isUpdate = false;
            }
            else
            {
                // A row with no item is the Restore Purchases entry.
                _itemName.text = "Restore Purchases";
                _itemDescription.text = "Restores all previously purchased IAP items.";
                _itemPrice.text = string.Format("<color=yellow><size=8>Restore");

                UserShop userShop = FindObjectOfType<UserShop>();

                // If no UserShop exists yet, the flag stays set and the lookup is retried every
                // frame until one is found.
                if (userShop)
                {
                    _purchaseButton.onClick.AddListener(userShop.RestoreTransactions);
                    _isUpdate = false;
                }
            }
        }
    }

    /// <summary>
    /// Called by ShopUIHeader.RefreshShopItems; the redraw happens on this row's next Update.
    /// </summary>
    public void RefreshUI()
	{
        _isUpdate = true;
    }
}
