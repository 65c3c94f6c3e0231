/*
 * Shows the pending item's default image in the confirm dialog, and does nothing while no item is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopUIPurchase : MonoBehaviour
{
    public UserShopItemDefinition purchaseItem;

    public void SetupPurchaseUI()
    {
        if (!purchaseItem)
            return;

        Image shopItemImage = transform.Find("Panel/Frame/ItemImage").GetComponent<Image>();
        shopItemImage.sprite = purchaseItem.DefaultImage;
    }
}
