/*
 * Asset data for one item type: id, text, consumable flag and sprite.
 */
using UnityEngine;

public class Item : ScriptableObject {
	
	public ItemId Id;
	public string Name;
	public string Description;
	public bool IsConsumable;
	public Sprite Image;

	public Item() {
	}

}
