/*
 * Asset describing one user stat by id, category and scope, with round, game and total values and
 * their highs and lows.
 */
using UnityEngine;

[CreateAssetMenu]
public class UserStatDefinition : ScriptableObject
{
    public UserStatId Id;
    public UserStatCategory Category;
    public UserStatScope Scope;
    public string Description;
    public int Round;
    public int Game;
    public int Total;
    public int RoundHigh;
    public int RoundLow;
    public int GameHigh;
    public int GameLow;
}
