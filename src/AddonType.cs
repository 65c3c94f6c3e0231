/// <summary>
/// Addon bits, each a distinct power of two so they combine as flags.
/// </summary>
[System.Flags]
public enum AddonType
{
    SlowTime = 1,
    RandomClear = 2,
    Smasher = 4,
    ChargeDuration = 8,
    ChargeSpeed = 16,
    Jammer = 32
}
