/// <summary>
/// Item ids: invalid is 0, empty is 1, extras are 2 to 3, and equips and addons count up from 4.
/// </summary>
public enum ItemId
{
    invalid = 0,
    empty = 1,
    start_charge = 2,
    unlimited_time_period = 3,
    equip_scanner = 4,
    equip_area,
    equip_cross,
    equip_magnet,
    equip_quantum,
    equip_time_snatch,
    equip_smasher,
    addon_slow_time,
    addon_random_clear,
    addon_smasher,
    addon_charge_duration,
    addon_charge_speed,
    addon_jammer
}
