/// <summary>
/// Declares no members, so its default value is 0.
/// </summary>
public enum UserStatCategory
{
}
