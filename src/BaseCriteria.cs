/*
 * Contract for an achievement criterion: it loads progress under a parent key, checks itself
 * against stats or inventory, and saves that progress back.
 */
using UnityEngine;

public abstract class BaseCriteria : ScriptableObject {
    public abstract string Id { get; set; }
    public abstract UserStats Stats { get; set; }
    public abstract UserInventory Inventory { get; set; }

    public abstract void Initialise(string parentId);

    public abstract bool Check();

    public abstract void UpdatePref();
}
