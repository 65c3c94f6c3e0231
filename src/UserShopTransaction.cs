/*
 * One good a shop item grants, with its quantity and currency flag.
 */
using UnityEngine;

public class UserShopTransaction : ScriptableObject
{
    public ItemId Id;
    public int Quantity;
    public bool IsCurrency;
}
