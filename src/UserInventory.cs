/*
 * Keeps the player's item counts and currency in memory and writes every change to PlayerPrefs.
 * Initialise must run first. It builds the stock table from every ItemId value and reads each
 * count from an item_<name> key. CommonData uses the same key format when it seeds the scanner on
 * first run. Each write method updates the table and calls PlayerPrefs.Save straight away.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UserInventory : MonoBehaviour {

	private bool _isInitialised = false;
	private Dictionary<ItemId, int> _stock;
    public int currency;

    public bool IsInitialised {
		get {
			return _isInitialised;
		}
	}

	public void Initialise() {
		_stock = new Dictionary<ItemId, int>();

        // On first run the currency key is absent, so a starting balance of 10000 is written and
        // saved; later runs read the stored balance.
        if (!PlayerPrefs.HasKey("inventory_currency"))
        {
            PlayerPrefs.SetInt("inventory_currency", 10000);
            PlayerPrefs.Save();
        }
        currency = PlayerPrefs.GetInt("inventory_currency", 10000);

        // Enum.GetValues returns one entry per named member, so two names sharing a value give the
        // same id twice; the second one is skipped with a warning. A key that was never written
        // reads as 0.
        Array ids = Enum.GetValues(typeof(ItemId));
		foreach(ItemId id in ids) {
			if(!_stock.ContainsKey(id)){
				string key = string.Format("item_{0}", id);
				int amount = PlayerPrefs.GetInt(key);
				_stock.Add(id, amount);
			} else {
				Debug.LogWarningFormat("UserInventory: duplicate found - \"{0}\"", id);
			}
		}

		_isInitialised = true;
	}

	/// <summary>
	/// Returns 0 both before Initialise and for ids not in the table, so callers see these the same
	/// as an empty stock.
	/// </summary>
	public int GetStockLevel(ItemId id) {
		if(!_isInitialised) {
			Debug.LogWarning("UserInventory: not initialised");
			return 0;
		}

		if(_stock.ContainsKey(id)) {
			return _stock[id];
		}

		return 0;
	}

	/// <summary>
	/// Ids not in the table are ignored without a message; known ids are overwritten and persisted
	/// at once.
	/// </summary>
	public void SetStockLevel(ItemId id, int quantity) {
		if(!_isInitialised) {
			Debug.LogWarning("UserInventory: not initialised");
		}

		if(_stock.ContainsKey(id)) {
			_stock[id] = quantity;	

			string key = string.Format("item_{0}", id);
			PlayerPrefs.SetInt(key, _stock[id]);
			PlayerPrefs.Save();
		}
	}

	public void IncreaseStockLevel(ItemId id, int quantity) {
		if(!_isInitialised) {
			Debug.LogWarning("UserInventory: not initialised");
		}

		if(_stock.ContainsKey(id)) {
			_stock[id] = _stock[id] + quantity;	

			string key = string.Format("item_{0}", id);
			PlayerPrefs.SetInt(key, _stock[id]);
            PlayerPrefs.Save();
        }
	}

	/// <summary>
	/// Subtracts with no lower bound, so a stock of 2 decreased by 5 is stored as -3.
	/// </summary>
	public void DecreaseStockLevel(ItemId id, int quantity) {
		if(!_isInitialised) {
			Debug.LogWarning("UserInventory: not initialised");
		}

		if(_stock.ContainsKey(id)) {
			_stock[id] = _stock[id] - quantity;	

			string key = string.Format("item_{0}", id);
			PlayerPrefs.SetInt(key, _stock[id]);
            PlayerPrefs.Save();
        }
	}

    public void IncreaseFunds(int amount)
    {
        currency += amount;
        PlayerPrefs.SetInt("inventory_currency", currency);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// There is no balance check here; UserShop compares currency with the price before calling
    /// this.
    /// </summary>
    public void DeductFunds(int amount)
    {
        currency -= amount;
        PlayerPrefs.SetInt("inventory_currency", currency);
        PlayerPrefs.Save();
    }

}
