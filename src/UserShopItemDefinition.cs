/*
 * Decides whether a shop item is unlocked and stocks the player's inventory with its goods once it
 * is. Initialise must run first: it sets the stats and inventory that CheckAll and UpdatePrefs
 * use, loads the saved unlock flag and passes both references to every criterion. CheckAll works
 * out whether the item is unlocked, and UpdatePrefs saves that result under the same key that
 * Initialise reads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UserShopItemDefinition : ScriptableObject
{
    private UserStats _stats;
    private UserInventory _inventory;
    public List<UserShopTransaction> Transactions;
    public List<BaseCriteria> Criteria;
    public string Id;
    public string Name;
    public int Order;
    [TextArea(3, 10)]
    public string Description;
    public int Price;
    public bool IsAvailable;
    public UserShopItemCategory Category;
    public Sprite DefaultImage;
    public Sprite AvailableImage;
    public bool IsIAP;
    public string IAP_Id;
    public string IAP_Price;
    public bool NonConsumable;
    public bool DynamicLock;
    [TextArea(3, 10)]
    public string LockDescription;

    public void Initialise(UserStats stats, UserInventory inventory)
    {
        this._stats = stats;
        this._inventory = inventory;
        if (IsIAP)
        {
            this.IsAvailable = true;
            return;
        }
        var str = string.Format("shop_{0}:available", this.Id);
        var num = PlayerPrefs.GetInt(str, 0);
        // The saved flag is applied only when criteria exist. With no criteria, IsAvailable keeps
        // its serialized value, and DynamicLock instead relocks the item every session.
        if (this.Criteria.Count > 0)
        {
            if (this.DynamicLock == false)
            {
                this.IsAvailable = (num != 0);
            }
            else
            {
                this.IsAvailable = false;
            }
        }
        for (var index = 0; index < this.Criteria.Count; ++index)
        {
            this.Criteria[index].Stats = this._stats;
            this.Criteria[index].Inventory = this._inventory;
            this.Criteria[index].Initialise(Id.ToString());
        }
        if (IsAvailable)
        {
            foreach (UserShopTransaction userShopTransaction in this.Transactions)
            {
                inventory.SetStockLevel(userShopTransaction.Id, 1);
            }
        }
    }

    public bool CheckAll()
    {
        // Once unlocked, the item stays unlocked; this method never sets it back to false.
        if (this.IsAvailable)
            return true;
        var flag = true;
        foreach (var criterion in this.Criteria)
        {
            // Every criterion must pass. An empty list leaves the flag true.
            flag &= criterion.Check();
        }
        if (!this.IsIAP)
        {
            // A non-IAP item also unlocks when every good is already stocked. An empty
            // Transactions list counts as all stocked.
            flag |= this.Transactions.All(f => this._inventory.GetStockLevel(f.Id) > 0);
        }
        this.IsAvailable = flag;
        return flag;
    }

    public void UpdatePrefs()
    {
        if (this.IsIAP)
            return;
        var str = string.Format("shop_{0}:available", this.Id);
        // Stored as 1 or 0 so Initialise reads it back with GetInt.
        PlayerPrefs.SetInt(str, this.IsAvailable ? 1 : 0);
        for (var index = 0; index < this.Criteria.Count; ++index)
        {
            this.Criteria[index].UpdatePref();
        }
        if (IsAvailable)
        {
            foreach (UserShopTransaction userShopTransaction in this.Transactions)
            {
                _inventory.SetStockLevel(userShopTransaction.Id, 1);
            }
        }
    }
}
