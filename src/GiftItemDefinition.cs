/*
 * Asset describing a gift: an item and quantity, bonus credit, image and format.
 */
using UnityEngine;

public class GiftItemDefinition : ScriptableObject {

	public Sprite giftImage;

	public ItemId giftItem;

	public int quantity;

	public int giftCredit;

	public string format;

}
