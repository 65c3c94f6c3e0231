/*
 * Keeps per-user integer statistics in a list of definition records, mirrored into PlayerPrefs
 * under keys of the form user:stat:scope. Initialise must run first: it builds the id-to-position
 * index, loads or seeds every stored value, and adds records for enum ids that the list lacks. A
 * definition's Scope decides which tiers it keeps: a round value is kept for every stat, a game
 * value only for game- or total-scoped stats, and a total only for total-scoped stats. Setters
 * write both memory and PlayerPrefs. PropagateStats rolls a finished round into the game tier, or
 * a finished game into the total tier, records highs and lows, and zeroes the lower tier.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class UserStats : MonoBehaviour
{
    /// <summary>
    /// Definition records. Initialise appends runtime-created records to this list, so its length
    /// can grow after startup.
    /// </summary>
    public List<UserStatDefinition> store;
    public bool reset;
    /// <summary>
    /// Maps each stat id to its position in store; it is null until Initialise runs.
    /// </summary>
    private Dictionary<UserStatId, int> _index;

    private bool _isInitialised;
    /// <summary>
    /// Prefix for every per-user key, so different signed-in users keep separate values.
    /// </summary>
    private string _userId;

    public void Initialise()
    {
        // When set, all PlayerPrefs are wiped and every key below is rewritten with its default
        // even if present.
        if (reset) PlayerPrefs.DeleteAll();
        _index = new Dictionary<UserStatId, int>();
        
        // Players who are not signed in all share the "$" prefix.
        if (Social.localUser.authenticated)
            _userId = Social.localUser.id;
        else
            _userId = "$";
        
        for (int i = 0, n = store.Count; i < n; i++)
        {
            // The first record for an id wins; later duplicates are warned about and left out of
            // the index.
            if (_index.ContainsKey(store[i].Id))
            {
                Debug.LogWarningFormat("UserData - duplicate stat id found: {0}", store[i].Id);
                continue;
            }
            // The goto cases fall through downward. A total-scoped stat loads its total, game and
            // round values, a game-scoped stat loads game and round, and a round-scoped stat loads
            // only round.
            switch (store[i].Scope)
            {
                case UserStatScope.total:
                    var totalKey = $"{_userId}:{store[i].Id}:{UserStatScope.total}";
                    if (!PlayerPrefs.HasKey(totalKey) || reset)
                    {
                        PlayerPrefs.SetInt(totalKey, 0);
                    }
                    store[i].Total = PlayerPrefs.GetInt(totalKey, 0);
                    goto case UserStatScope.game;

                case UserStatScope.game:
                    var gameKey = $"{_userId}:{store[i].Id}:{UserStatScope.game}";
                    if (!PlayerPrefs.HasKey(gameKey) || reset)
                    {
                        PlayerPrefs.SetInt(gameKey, 0);
                    }
                    store[i].Game = PlayerPrefs.GetInt(gameKey, 0);
                    goto case UserStatScope.round;

                case UserStatScope.round:
                    var roundKey = $"{_userId}:{store[i].Id}:{UserStatScope.round}";
                    if (!PlayerPrefs.HasKey(roundKey) || reset)
                    {
                        PlayerPrefs.SetInt(roundKey, 0);
                    }
                    store[i].Round = PlayerPrefs.GetInt(roundKey, 0);
                    break;
            }


            // Highs and lows are kept for every scope. Highs default to 0 and lows to
            // int.MaxValue, so the first value propagated always replaces the low; a first round
            // of 4 sets RoundLow to 4.
            var roundHighKey = $"{_userId}:{store[i].Id}:{UserStatScope.round_high}";
            if (!PlayerPrefs.HasKey(roundHighKey) || reset)
            {
                PlayerPrefs.SetInt(roundHighKey, 0);
            }
            store[i].RoundHigh = PlayerPrefs.GetInt(roundHighKey);

            var roundLowKey = $"{_userId}:{store[i].Id}:{UserStatScope.round_low}";
            if (!PlayerPrefs.HasKey(roundLowKey) || reset)
            {
                PlayerPrefs.SetInt(roundLowKey, int.MaxValue);
            }
            store[i].RoundLow = PlayerPrefs.GetInt(roundLowKey);

            var gameHighKey = $"{_userId}:{store[i].Id}:{UserStatScope.game_high}";
            if (!PlayerPrefs.HasKey(gameHighKey) || reset)
            {
                PlayerPrefs.SetInt(gameHighKey, 0);
            }
            store[i].GameHigh = PlayerPrefs.GetInt(gameHighKey);


            var gameLowKey = $"{_userId}:{store[i].Id}:{UserStatScope.game_low}";
            if (!PlayerPrefs.HasKey(gameLowKey) || reset)
            {
                PlayerPrefs.SetInt(gameLowKey, int.MaxValue);
            }
            store[i].GameLow = PlayerPrefs.GetInt(gameLowKey);

            _index.Add(store[i].Id, i);
        }


        // Any enum id with no record in store gets a runtime record with total scope. This means
        // every UserStatId is indexed after Initialise.
        var stats = Enum.GetValues(typeof(UserStatId));
        foreach (UserStatId stat in stats)
            if (!_index.ContainsKey(stat))
            {
                var record = ScriptableObject.CreateInstance<UserStatDefinition>();
                record.Id = stat;
                record.Scope = UserStatScope.total;
                record.name = stat.ToString();
                var totalKey = $"{_userId}:{stat}:{UserStatScope.total}";
                if (!PlayerPrefs.HasKey(totalKey) || reset)
                {
                    PlayerPrefs.SetInt(totalKey, 0);
                }
                record.Total = PlayerPrefs.GetInt(totalKey, 0);
                var gameKey = $"{_userId}:{stat}:{UserStatScope.game}";
                if (!PlayerPrefs.HasKey(gameKey) || reset)
                {
                    PlayerPrefs.SetInt(gameKey, 0);
                }
                record.Game = PlayerPrefs.GetInt(gameKey, 0);
                var roundKey = $"{_userId}:{stat}:{UserStatScope.round}";
                if (!PlayerPrefs.HasKey(roundKey) || reset)
                {
                    PlayerPrefs.SetInt(roundKey, 0);
                }
                record.Round = PlayerPrefs.GetInt(roundKey, 0);

                var roundHighKey = $"{_userId}:{stat}:{UserStatScope.round_high}";
                if (!PlayerPrefs.HasKey(roundHighKey) || reset)
                {
                    PlayerPrefs.SetInt(roundHighKey, 0);
                }
                record.RoundHigh = PlayerPrefs.GetInt(roundHighKey);

                var roundLowKey = $"{_userId}:{stat}:{UserStatScope.round_low}";
                if (!PlayerPrefs.HasKey(roundLowKey) || reset)
                {
                    PlayerPrefs.SetInt(roundLowKey, int.MaxValue);
                }
                record.RoundLow = PlayerPrefs.GetInt(roundLowKey);

                var gameHighKey = $"{_userId}:{stat}:{UserStatScope.game_high}";
                if (!PlayerPrefs.HasKey(gameHighKey) || reset)
                {
                    PlayerPrefs.SetInt(gameHighKey, 0);
                }
                record.GameHigh = PlayerPrefs.GetInt(gameHighKey);

                var gameLowKey = $"{_userId}:{stat}:{UserStatScope.game_low}";
                if (!PlayerPrefs.HasKey(gameLowKey) || reset)
                {
                    PlayerPrefs.SetInt(gameLowKey, int.MaxValue);
                }
                record.GameLow = PlayerPrefs.GetInt(gameLowKey);

                store.Add(record);
                // The new record is last in the list, so its index is Count - 1.
                _index.Add(stat, store.Count - 1);
            }

        _isInitialised = true;
    }

    public bool IsInitialised
    {
        get { return _isInitialised; }
    }

    /// <summary>
    /// Returns null for an id missing from the index, and for a tier the stat does not keep, such
    /// as total on a game-scoped stat. Highs and lows are returned whatever the scope.
    /// </summary>
    public int? GetStat(UserStatId id, UserStatScope scope)
    {
        if (!_index.ContainsKey(id))
        {
            Debug.LogWarningFormat("UserData - stat id not defined in store: {0}", id);
            return null;
        }

        var def = store[_index[id]];

        switch (scope)
        {
            case UserStatScope.round:
                return def.Round;

            case UserStatScope.game:
                if (def.Scope == UserStatScope.game || def.Scope == UserStatScope.total)
                    return def.Game;
                break;

            case UserStatScope.total:
                if (def.Scope == UserStatScope.total)
                    return def.Total;
                break;

            case UserStatScope.round_high:
                return def.RoundHigh;

            case UserStatScope.round_low:
                return def.RoundLow;

            case UserStatScope.game_high:
                return def.GameHigh;

            case UserStatScope.game_low:
                return def.GameLow;

            // Achievement and shop flags are read straight from PlayerPrefs with their own key
            // formats and default to 0 when absent. The shop key has no user prefix, so it is
            // shared by all users.
            case UserStatScope.achievement_completed:
                var achievementKey = $"{_userId}_achievement_{id}:complete";
                return PlayerPrefs.GetInt(achievementKey, 0);


            case UserStatScope.shop_available:
                var shopKey = $"shop_{id}:available";
                return PlayerPrefs.GetInt(shopKey, 0);
        }

        return null;
    }

    /// <summary>
    /// Only the round, game and total tiers can be set; any other scope, or a tier the stat does
    /// not keep, is ignored without a warning.
    /// </summary>
    public void SetStat(UserStatId id, UserStatScope scope, int value)
    {
        if (!_index.ContainsKey(id))
        {
            Debug.LogWarningFormat("UserData - stat id not defined in store: {0}", id);
            return;
        }

        var def = store[_index[id]];

        switch (scope)
        {
            case UserStatScope.round:
                PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", value);
                def.Round = value;
                break;

            case UserStatScope.game:
                if (def.Scope == UserStatScope.game || def.Scope == UserStatScope.total)
                {
                    PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", value);
                    def.Game = value;
                }
                break;

            case UserStatScope.total:
                if (def.Scope == UserStatScope.total)
                {
                    PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", value);
                    def.Total = value;
                }
                break;
        }
    }

    /// <summary>
    /// Has no index check, so it needs Initialise to have run and a known id; otherwise the
    /// dictionary lookup throws. Scope gating is the same as in SetStat.
    /// </summary>
    public void IncrementStat(UserStatId id, UserStatScope scope, int value)
    {

        var def = store[_index[id]];

        switch (scope)
        {
            case UserStatScope.round:
                // PlayerPrefs receives the same sum that is then stored in memory, so the two stay
                // equal.
                PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", def.Round + value);
                def.Round += value;
                break;

            case UserStatScope.game:
                if (def.Scope == UserStatScope.game || def.Scope == UserStatScope.total)
                {
                    PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", def.Game + value);
                    def.Game += value;
                }
                break;

            case UserStatScope.total:
                if (def.Scope == UserStatScope.total)
                {
                    PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", def.Total + value);
                    def.Total += value;
                }
                break;
        }
    }

    /// <summary>
    /// Mirrors IncrementStat with subtraction and has the same preconditions. Nothing stops a value
    /// from going below zero.
    /// </summary>
    public void DecrementStat(UserStatId id, UserStatScope scope, int value)
    {

        var def = store[_index[id]];

        switch (scope)
        {
            case UserStatScope.round:
                PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", def.Round - value);
                def.Round -= value;
                break;

            case UserStatScope.game:
                if (def.Scope == UserStatScope.game || def.Scope == UserStatScope.total)
                {
                    PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", def.Game - value);
                    def.Game -= value;
                }
                break;

            case UserStatScope.total:
                if (def.Scope == UserStatScope.total)
                {
                    PlayerPrefs.SetInt($"{_userId}:{def.Id}:{scope}", def.Total - value);
                    def.Total -= value;
                }
                break;
        }
    }

    /// <summary>
    /// The high and low scopes act the same as their base tier. Stats with round scope are skipped
    /// entirely, so their Round is not reset here.
    /// </summary>
    public void PropagateStats(UserStatScope scope)
    {
        switch (scope)
        {
            case UserStatScope.round:
            case UserStatScope.round_high:
            case UserStatScope.round_low:
                for (var i = 0; i < store.Count; i++)
                {
                    if (store[i].Scope == UserStatScope.game || store[i].Scope == UserStatScope.total)
                    {
                        // Example: Game 10, Round 3, RoundHigh 2 and RoundLow int.MaxValue become
                        // Game 13, RoundHigh 3, RoundLow 3 and Round 0.
                        PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.game}", store[i].Game + store[i].Round);
                        store[i].Game = store[i].Game + store[i].Round;

                        // High and low are compared before Round is zeroed below; reversing that
                        // order would record 0 instead.
                        if (store[i].Round > store[i].RoundHigh)
                        {
                            store[i].RoundHigh = store[i].Round;
                            PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.round_high}", store[i].RoundHigh);
                        }

                        if (store[i].Round < store[i].RoundLow)
                        {
                            store[i].RoundLow = store[i].Round;
                            PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.round_low}", store[i].RoundLow);
                        }

                        PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.round}", 0);
                        store[i].Round = 0;
                    }
                }
                break;

            case UserStatScope.game:
            case UserStatScope.game_high:
            case UserStatScope.game_low:
                for (var i = 0; i < store.Count; i++)
                {
                    // Only total-scoped stats keep a total, so only they roll their game value
                    // into it.
                    if (store[i].Scope == UserStatScope.total)
                    {
                        PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.total}", store[i].Total + store[i].Game);
                        store[i].Total = store[i].Total + store[i].Game;

                        if (store[i].Game > store[i].GameHigh)
                        {
                            store[i].GameHigh = store[i].Game;
                            PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.game_high}", store[i].GameHigh);
                        }

                        if (store[i].Game < store[i].GameLow)
                        {
                            store[i].GameLow = store[i].Game;
                            PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.game_low}", store[i].GameLow);
                        }

                        PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{UserStatScope.game}", 0);
                        store[i].Game = 0;
                    }
                }
                break;

            // There is no tier above total to roll into.
            case UserStatScope.total:
                break;
        }
    }

    /// <summary>
    /// Zeroes one tier for every stat that keeps it, in memory and in PlayerPrefs, and clears round
    /// for all stats. Highs, lows and other scopes are left alone.
    /// </summary>
    public void Clear(UserStatScope scope)
    {
        for (var i = 0; i < store.Count; i++)
        {
            switch (scope)
            {
                case UserStatScope.round:
                    PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{scope}", 0);
                    store[i].Round = 0;
                    break;
                case UserStatScope.game:
                    if (store[i].Scope == UserStatScope.game || store[i].Scope == UserStatScope.total)
                    {
                        PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{scope}", 0);
                        store[i].Game = 0;
                    }

                    break;
                case UserStatScope.total:
                    if (store[i].Scope == UserStatScope.total)
                    {
                        PlayerPrefs.SetInt($"{_userId}:{store[i].Id}:{scope}", 0);
                        store[i].Total = 0;
                    }

                    break;
            }
        }
    }
}
