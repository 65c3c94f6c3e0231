/// <summary>
/// Stat scopes: round, game and total, their highs and lows, and two more.
/// </summary>
public enum UserStatScope
{
    round,
    game,
    total,
    round_high,
    round_low,
    game_high,
    game_low,
    achievement_completed,
    shop_available
}
