/// <summary>
/// Comparison kinds: less than, equal to, more than, or between.
/// </summary>
public enum UserStatEquality
{
    LessThan,
    EqualTo,
    MoreThan,
    Between
}
