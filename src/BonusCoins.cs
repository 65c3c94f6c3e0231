/*
 * Adds Coins to the inventory and shows the amount on the popup text.
 */
using UnityEngine;

public class BonusCoins : BonusTile
{
    public int Coins;

    protected override void UpdateBonus()
    {
        if (Inventory)
        {
            Inventory.IncreaseFunds(Coins);
            _textMesh.text = string.Empty + Coins;
        }
    }
}
