/*
 * Shows the optional replacement sprite, then raises the given user stat by amount in its scope
 * and displays that amount.
 */
using UnityEngine;

public class BonusStat : BonusTile
{
    public UserStatId id;
    public UserStatScope scope;
    public int amount;
    public Sprite sprite;

    protected override void UpdateBonus()
    {
        if (sprite)
        {
            _renderer.sprite = sprite;
        }

        if (Stats)
        {
            Stats.IncrementStat(id, scope, amount);
            _textMesh.text = string.Empty + amount;
        }
    }

}
