/*
 * Builds and drives the shop menu. Initialise clears the scroll content and creates a collapsible
 * header for each item category (equip, addon, extras) that has items, with one row per sale item.
 * It then fills the saved-people counter and the three equipment dropdowns. Row buttons call
 * ShowPurchaseDialog, which opens either the confirm panel or the insufficient-funds panel, and
 * ConfirmPurchase buys through the shop and refreshes the affected rows. Equipment choices are
 * kept in PlayerPrefs and mapped to item ids through lists rebuilt alongside the dropdown options.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : MenuPanel
{
    public UserShop shop;
    public UserInventory inventory;
    public UserStats stats;
    public ItemDefinitions itemDefinitions;

    public ShopUIBinding shopItemTemplate;
    public ShopUIHeader shopItemHeaderTemplate;
    public TextMeshProUGUI savedText;
    public GameObject shopContent;
    public ShopUIPurchase confirmPanel;
    public GameObject insufficientFundsPanel;
    public LedBoard ledBoard;

    public TMP_Dropdown equipDropdown;
    public TMP_Dropdown cons1Dropdown;
    public TMP_Dropdown cons2Dropdown;
    public TextMeshProUGUI equipCharge;

    /// <summary>
    /// Each list runs parallel to one dropdown's option list: the option at index i stands for the
    /// item id at index i, so the lists must be rebuilt whenever the options are.
    /// </summary>
    List<ItemId> _equipPrimaryValues;
    List<ItemId> _equipCons1Values;
    List<ItemId> _equipCons2Values;

    /// <summary>
    /// Speed passed to every FadePanel call for the confirm and insufficient-funds panels.
    /// </summary>
    float _subPanelFadeSpeed = 6f;

    /// <summary>
    /// Each header is assigned only when its category has at least one sale item in Initialise;
    /// otherwise it keeps whatever value it had before.
    /// </summary>
    ShopUIHeader _shopEquipHeader;
    ShopUIHeader _shopAddonHeader;
    ShopUIHeader _shopExtraHeader;

    /// <summary>
    /// Cached in Start so that Update can switch the content layout off every frame without
    /// repeated lookups.
    /// </summary>
    VerticalLayoutGroup _verticalGroup;
    ContentSizeFitter _contentFitter;

    /// <summary>
    /// Clears any rows left in the content when the panel is enabled; Destroy is deferred to the
    /// end of the frame, so the children still exist while this loop runs.
    /// </summary>
    public void OnEnable()
    {
        int childCount = shopContent.transform.childCount;

        for (int index = childCount - 1; index >= 0; index--)
        {
            Destroy(shopContent.transform.GetChild(index).gameObject);
        }
    }

    public void OnDisable()
    {
        int childCount = shopContent.transform.childCount;

        for (int index = childCount - 1; index >= 0; index--)
        {
            Destroy(shopContent.transform.GetChild(index).gameObject);
        }

        // Switches the layout components back on so that a later layout pass can place the rows
        // built on the next open; Update turns them off again while the panel is active.
        shopContent.GetComponent<ContentSizeFitter>().enabled = true;
        shopContent.GetComponent<VerticalLayoutGroup>().enabled = true;
    }

    public override void Initialise()
    {
        shop.ValidateStoreItems();

        int childCount = shopContent.transform.childCount;

        for (int index = childCount - 1; index >= 0; index--)
        {
            Destroy(shopContent.transform.GetChild(index).gameObject);
        }
       
        ToggleGroup toggleGroup = GetComponent<ToggleGroup>();

        // Each category is filtered from SaleItems and sorted by Order; the queries are lazy, so
        // Count() and the foreach below each evaluate them again.
        IEnumerable<UserShopItemDefinition> equipDefinitions = shop.SaleItems.Where(e => e.Category == UserShopItemCategory.equip).OrderBy(f => f.Order);
        IEnumerable<UserShopItemDefinition> addonDefinitions = shop.SaleItems.Where(e => e.Category == UserShopItemCategory.addon).OrderBy(f => f.Order);
        IEnumerable<UserShopItemDefinition> extraDefinitions = shop.SaleItems.Where(e => e.Category == UserShopItemCategory.extras).OrderBy(f => f.Order);

        if (equipDefinitions.Count() > 0)
        {
            // The header is instantiated before its rows so that it sits above them in the
            // content's child order; rows are registered with it so its toggle can show or hide
            // them together.
            _shopEquipHeader = Instantiate(shopItemHeaderTemplate, shopContent.transform);
            _shopEquipHeader.SetHeaderText("Gizmos");

            foreach (UserShopItemDefinition shopItem in equipDefinitions)
            {
                ShopUIBinding uiBinding = Instantiate(shopItemTemplate, shopContent.transform);
                uiBinding.ShopItem = shopItem;

                _shopEquipHeader.AddShopItemToHeader(uiBinding);
            }

            // Flags every row in the section to redraw on its next Update.
            _shopEquipHeader.RefreshShopItems();
        }

        if (addonDefinitions.Count() > 0)
        {
            _shopAddonHeader = Instantiate(shopItemHeaderTemplate, shopContent.transform);
            _shopAddonHeader.SetHeaderText("Addons");

            foreach (UserShopItemDefinition shopItem in addonDefinitions)
            {
                ShopUIBinding uiBinding = Instantiate(shopItemTemplate, shopContent.transform);
                uiBinding.ShopItem = shopItem;

                _shopAddonHeader.AddShopItemToHeader(uiBinding);
            }

            _shopAddonHeader.RefreshShopItems();
        }

        if (extraDefinitions.Count() > 0)
        {
            _shopExtraHeader = Instantiate(shopItemHeaderTemplate, shopContent.transform);
            _shopExtraHeader.SetHeaderText("Extras");

            foreach (UserShopItemDefinition shopItem in extraDefinitions)
            {
                ShopUIBinding uiBinding = Instantiate(shopItemTemplate, shopContent.transform);
                uiBinding.ShopItem = shopItem;

                _shopExtraHeader.AddShopItemToHeader(uiBinding);
            }

            _shopExtraHeader.RefreshShopItems();
        }

        if (savedText)
        {
            // The custom format pads to six digits, so 42 people saved shows as 000042.
            savedText.text = string.Format("{0:000000}", stats.GetStat(UserStatId.people_saved, UserStatScope.total));
        }

        ledBoard.SetText("Watch any of the screens below for bonus items!");

        UpdateEquipmentUI();

        // Forces a canvas and layout update now rather than at the end of the frame; this only
        // moves the new rows while the ContentSizeFitter and VerticalLayoutGroup are enabled, and
        // Update turns both off.
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Called by a row's purchase button. The clicked button is the EventSystem's current
    /// selection, and the row that owns it is found by walking up to its ShopUIBinding. The shop
    /// decides whether the item can be bought: if so, the confirm panel is set up for it and faded
    /// in, otherwise the insufficient-funds panel is. FadePanel takes false when showing a panel
    /// and true when hiding one, as in every call in this class.
    /// </summary>
    public void ShowPurchaseDialog()
    {
        ShopUIBinding shopItemBinding = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponentInParent<ShopUIBinding>();

        if (shop.CanPurchaseItem(shopItemBinding.ShopItem.Id))
        {
            confirmPanel.purchaseItem = shopItemBinding.ShopItem;
            confirmPanel.SetupPurchaseUI();

            StartCoroutine(FadePanel(false, _subPanelFadeSpeed, confirmPanel.gameObject));
        }
        else
        {
            StartCoroutine(FadePanel(false, _subPanelFadeSpeed, insufficientFundsPanel.gameObject));
        }
    }

    /// <summary>
    /// Clears the pending item and fades out both sub-panels, since either one may be the open one.
    /// </summary>
    public void CancelPurchase()
    {
        confirmPanel.purchaseItem = null;

        StartCoroutine(FadePanel(true, _subPanelFadeSpeed, confirmPanel.gameObject));
        StartCoroutine(FadePanel(true, _subPanelFadeSpeed, insufficientFundsPanel.gameObject));
    }

    /// <summary>
    /// Checks again that the item can be bought, then purchases it. On success it updates the
    /// counter, the equipment dropdowns and the rows of the category bought; an extras purchase
    /// refreshes the rows of every header. The confirm panel fades out whether or not the purchase
    /// went through.
    /// </summary>
    public void ConfirmPurchase()
    {
        // Relies on ShowPurchaseDialog having set purchaseItem; after CancelPurchase it is null.
        UserShopItemDefinition shopItem = confirmPanel.purchaseItem;

        if (shop.CanPurchaseItem(shopItem.Id))
        {
            if (shop.PurchaseItem(shopItem.Id))
            {
                UpdateSavedUI();
                UpdateEquipmentUI();

                switch (shopItem.Category)
                {
                    case UserShopItemCategory.equip:
                        _shopEquipHeader.RefreshShopItems();
                        break;
                    case UserShopItemCategory.addon:
                        _shopAddonHeader.RefreshShopItems();
                        break;
                    case UserShopItemCategory.extras:
                        _shopEquipHeader.RefreshShopItems();
                        _shopAddonHeader.RefreshShopItems();
                        _shopExtraHeader.RefreshShopItems();
                        break;
                }
            }
        }

        StartCoroutine(FadePanel(true, _subPanelFadeSpeed, confirmPanel.gameObject));
    }

    /// <summary>
    /// Only closes the insufficient-funds panel; nothing else happens here.
    /// </summary>
    public void RedirectToIAP()
    {
        StartCoroutine(FadePanel(true, _subPanelFadeSpeed, insufficientFundsPanel.gameObject));
    }

    /// <summary>
    /// The dropdown index maps to an item id through the list built in UpdateEquipmentUI. The id is
    /// stored as an int, and PlayerPrefs.Save writes it out at once. Unlike the consumable
    /// handlers, this does not rebuild the dropdowns, because the primary choice filters none of
    /// them.
    /// </summary>
    public void OnEquipPrimaryChanged(int index)
    {
        ItemId primaryItem = _equipPrimaryValues[index];
        PlayerPrefs.SetInt("equip_primary", (int)primaryItem);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rebuilds the dropdowns after saving because the consumable chosen here is removed from the
    /// second slot's options, so the same addon cannot be picked for both slots.
    /// </summary>
    public void OnConsumable1Changed(int index)
    {
        ItemId cons1Item = _equipCons1Values[index];
        PlayerPrefs.SetInt("equip_cons1", (int)cons1Item);
        PlayerPrefs.Save();
        UpdateEquipmentUI();
    }

    public void OnConsumable2Changed(int index)
    {
        ItemId cons2Item = _equipCons2Values[index];
        PlayerPrefs.SetInt("equip_cons2", (int)cons2Item);
        PlayerPrefs.Save();
        UpdateEquipmentUI();
    }

    public void UpdateSavedUI()
    {
        savedText.text = string.Format("{0:000000}", stats.GetStat(UserStatId.people_saved, UserStatScope.total));
    }

    public void UpdateShopItemUI()
    {
        _shopEquipHeader.RefreshShopItems();
        _shopAddonHeader.RefreshShopItems();
        _shopExtraHeader.RefreshShopItems();
    }

    /// <summary>
    /// Rebuilds all three dropdowns from the ItemId enum and the inventory, refilling the id lists
    /// in step with the options. The saved choices are read first and used both to preselect each
    /// dropdown and to keep each consumable slot from offering the other slot's item. Each item
    /// option shows only the item image, with empty text.
    /// </summary>
    public void UpdateEquipmentUI()
    {
        _equipPrimaryValues = new List<ItemId>();
        _equipCons1Values = new List<ItemId>();
        _equipCons2Values = new List<ItemId>();

        // GetInt returns 0 for a key that was never saved, so on a first run 0 is cast to ItemId.
        ItemId primaryItem = (ItemId)PlayerPrefs.GetInt("equip_primary");
        ItemId cons1Item = (ItemId)PlayerPrefs.GetInt("equip_cons1");
        ItemId cons2Item = (ItemId)PlayerPrefs.GetInt("equip_cons2");

        if (equipDropdown != null)
        {
            equipDropdown.ClearOptions();

            var names = System.Enum.GetNames(typeof(ItemId));
            var values = (int[])System.Enum.GetValues(typeof(ItemId));
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            int value = 0;

            for (int index = 0; index < names.Length; index++)
            {
                // Primary gizmos are the enum names starting with equip, plus empty. An entry
                // needs an item definition and is offered when in stock, and equip_scanner is
                // offered even at zero stock.
                if (names[index].StartsWith("equip") || names[index] == "empty")
                {
                    Item item = itemDefinitions.GetItemDefinition((ItemId)values[index]);

                    if (item != null)
                    {
                        int stockLevel = inventory.GetStockLevel(item.Id);

                        if (stockLevel > 0 || names[index] == "equip_scanner")
                        {
                            options.Add(new TMP_Dropdown.OptionData(string.Empty, item.Image));

                            _equipPrimaryValues.Add(item.Id);

                            if (item.Id == primaryItem)
                            {
                                // Remembers the position of the saved choice; if that choice is no
                                // longer offered, the dropdown falls back to option 0.
                                value = options.Count - 1;
                            }
                        }
                    }
                }
            }

            equipDropdown.AddOptions(options);
            equipDropdown.value = value;
        }

        if (cons1Dropdown != null)
        {
            cons1Dropdown.ClearOptions();

            var names = System.Enum.GetNames(typeof(ItemId));
            var values = (int[])System.Enum.GetValues(typeof(ItemId));
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            // Index 0 is None and maps to ItemId.empty, so the id list stays aligned with the
            // options.
            options.Add(new TMP_Dropdown.OptionData("None"));
            _equipCons1Values.Add(ItemId.empty);
            int value = 0;

            for (int index = 0; index < names.Length; index++)
            {
                if (names[index].StartsWith("addon"))
                {
                    Item item = itemDefinitions.GetItemDefinition((ItemId)values[index]);

                    // Skips the addon saved in the second slot. For example, with addon A saved in
                    // slot 2 and addons A and B in stock, this dropdown offers None and B.
                    if (item != null && item.Id != cons2Item)
                    {
                        int stockLevel = inventory.GetStockLevel(item.Id);

                        if (stockLevel > 0)
                        {
                            options.Add(new TMP_Dropdown.OptionData(string.Empty, item.Image));
                            _equipCons1Values.Add(item.Id);

                            if (item.Id == cons1Item)
                            {
                                value = options.Count - 1;
                            }
                        }
                    }
                }
            }

            if (options.Count > 0)
            {
                cons1Dropdown.enabled = true;
                cons1Dropdown.AddOptions(options);
                cons1Dropdown.value = value;
            }  
            else
            {
                cons1Dropdown.enabled = false;
            }
        }

        if (cons2Dropdown != null)
        {
            cons2Dropdown.ClearOptions();

            var names = System.Enum.GetNames(typeof(ItemId));
            var values = (int[])System.Enum.GetValues(typeof(ItemId));
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            options.Add(new TMP_Dropdown.OptionData("None"));
            _equipCons2Values.Add(ItemId.empty);
            int value = 0;

            for (int index = 0; index < names.Length; index++)
            {
                if (names[index].StartsWith("addon"))
                {
                    Item item = itemDefinitions.GetItemDefinition((ItemId)values[index]);

                    // Mirrors the first slot: the addon saved in slot 1 is left out here.
                    if (item != null && item.Id != cons1Item)
                    {
                        int stockLevel = inventory.GetStockLevel(item.Id);

                        if (stockLevel > 0)
                        {
                            options.Add(new TMP_Dropdown.OptionData(string.Empty, item.Image));
                            _equipCons2Values.Add(item.Id);

                            if (item.Id == cons2Item)
                            {
                                value = options.Count - 1;
                            }
                        }
                    }
                }
            }

            if (options.Count > 0)
            {
                cons2Dropdown.enabled = true;
                cons2Dropdown.AddOptions(options);
                cons2Dropdown.value = value;
            }
            else
            {
                cons2Dropdown.enabled = false;
            }
        }

        // The stock of start_charge is shown as a percentage, so a stock of 40 reads 40% in
        // yellow.
        int charges = inventory.GetStockLevel(ItemId.start_charge);
        equipCharge.text = string.Format("<color=yellow>{0}%", charges);
    }

    /// <summary>
    /// Caches the layout components and enables them for the first layout pass.
    /// </summary>
    void Start()
    {
        _verticalGroup = shopContent.GetComponent<VerticalLayoutGroup>();
        _contentFitter = shopContent.GetComponent<ContentSizeFitter>();

        shopContent.GetComponent<ContentSizeFitter>().enabled = true;
        shopContent.GetComponent<VerticalLayoutGroup>().enabled = true;
    }

    /// <summary>
    /// Turns the content layout off every frame, so rows keep the positions from the last pass
    /// instead of being laid out again on later canvas updates.
    /// </summary>
    void Update()
    {
        _contentFitter.enabled = false;
        _verticalGroup.enabled = false;
    }
}
