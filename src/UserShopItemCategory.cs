/// <summary>
/// Shop item categories: equip, addon and extras, numbered 0 to 2.
/// </summary>
public enum UserShopItemCategory
{
    equip,
    addon,
    extras
}
