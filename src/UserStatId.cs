/// <summary>
/// Tracked stats, fourteen ids numbered 0 to 13, including per-gadget use counts.
/// </summary>
public enum UserStatId
{
    games_played,
    games_quit,
    rounds_played,
    time_played,
    people_saved,
    people_lost,
    close_call,
    gem_smash,
    full_charge_reached,
    equip_scanner_used,
    equip_shotgun_used,
    equip_pinpoint_used,
    equip_magnet_used,
    equip_quantum_used
}
