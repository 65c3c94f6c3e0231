/*
 * Builds an ItemId lookup from the items array in Start; GetItemDefinition returns null for
 * unknown ids.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemDefinitions : MonoBehaviour {

	public Item[] items;
	private Dictionary<ItemId, Item> _lookup;

	void Start () {
		_lookup = new Dictionary<ItemId, Item>();
	
		for(int i=0; i<items.Length; i++) {
			// The first item with a given Id is kept, and later duplicates are ignored.
			if(!_lookup.ContainsKey(items[i].Id)) {
				_lookup.Add(items[i].Id, items[i]);
			}
		}
	}

	public Item GetItemDefinition(ItemId id) {
		if(_lookup.ContainsKey(id)) {
			return _lookup[id];
		}

		return null;
	}
}
