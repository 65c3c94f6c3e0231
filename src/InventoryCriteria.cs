/*
 * Counts how many checks have found an item's stock level meeting a comparison against Value1, or
 * lying between Value1 and Value2. It reports completion once that count reaches RepeatCount.
 * Initialise must be called first: it stores the parent key and loads the saved count from
 * PlayerPrefs under "criteria_{parent}_{id}", the same key UpdatePref writes back to.
 */
using UnityEngine;

[System.Serializable]
public class InventoryCriteria : BaseCriteria {
    public int CurrentCount;
    public string CriteriaId;
    public ItemId ItemId;
    public UserStatEquality Equality;
    public int Value1;
    public int Value2;

    [Range(1,int.MaxValue)]
    public int RepeatCount;

    private UserStats _stats;
    private UserInventory _inventory;

    private string _parentId;

    public bool Completed { get {
            return (CurrentCount >= RepeatCount);
        }
    }

    public override string Id { get { return CriteriaId; } set { CriteriaId = value; } }
    public override UserStats Stats { get { return _stats; } set { _stats = value; } }
    public override UserInventory Inventory { get { return _inventory; } set { _inventory = value; } }

    public string ParentId { get { return _parentId; } set { _parentId = value; } }

    /// <summary>
    /// Every matching call adds one, so the count measures matching checks, not distinct events.
    /// With RepeatCount 3, three checks that see the stock above Value1 complete it.
    /// </summary>
    public override bool Check() {

        // A RepeatCount of 0 resets the count on every call, and Completed then holds as soon as a
        // stock level exists.
        if (RepeatCount == 0) CurrentCount = 0;

        int? stat = _inventory.GetStockLevel(ItemId);

        // An item with no stock level never matches, so it never completes.
        if (!stat.HasValue) return false;

        switch (Equality) {
            case UserStatEquality.LessThan:
                if (stat.HasValue && stat.Value < Value1) {
                    CurrentCount++;
                }
                break;
            case UserStatEquality.EqualTo:
                if (stat.Value == Value1 && stat.HasValue) {
                    CurrentCount++;
                }
                break;
            case UserStatEquality.MoreThan:

                if (stat.HasValue && stat.Value > Value1) {
                    CurrentCount++;
                }
                break;
            case UserStatEquality.Between:
                // Between excludes both bounds: with 2 and 5, only 3 and 4 count.
                if (stat.HasValue && stat.Value > Value1) {
                    if (stat.HasValue && stat.Value < Value2) {
                        CurrentCount++;
                    }
                }
                break;
        }

        if (Completed) {

            return true;
        }

        return false;
    }

    public override void UpdatePref()
    {
        var id = string.Format("criteria_{0}_{1}", _parentId, Id);
        PlayerPrefs.SetInt(id, CurrentCount);
    }
        

    public override void Initialise(string parentId)
    {
        _parentId = parentId;
        var id = string.Format("criteria_{0}_{1}", _parentId, Id);
        CurrentCount = PlayerPrefs.GetInt(id, 0);
    }
}
