/*
 * Asset that links an item id to the addon type it equips.
 */
using UnityEngine;


public class ItemAddonEquipLink : ScriptableObject {

    public ItemId itemId;

    public AddonType addonType;


}
