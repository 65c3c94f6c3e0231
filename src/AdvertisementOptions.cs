/// <summary>
/// Ad flags: confirm, result, or both combined (3).
/// </summary>
[System.Flags]
public enum AdvertisementOptions
{
    ShowConfirm = 1,
    ShowResult = 2
}
