/// <summary>
/// Achievement ids, numbered 0 to 2 in the order declared.
/// </summary>
public enum UserAchievementId
{
    first_rescue,
    full_charge,
    well_equipped
}
