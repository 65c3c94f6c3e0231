/*
 * Each time the object is enabled, writes the start charge stock as a percentage, clamped to
 * 0–100.
 */
using UnityEngine;
using TMPro;

public class TitleDisplayCharge : MonoBehaviour
{
    public UserInventory inventory;
    public TextMeshProUGUI chargeText;

    void Start()
    {
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        // Because this runs in OnEnable, the value refreshes whenever the panel is shown again; a
        // stock of 150 displays as 100%.
        chargeText.text = string.Format("<size=7>Start Charge\n\n<size=10><color=yellow>{0}%",
            Mathf.Clamp(inventory.GetStockLevel(ItemId.start_charge), 0, 100)
        );
    }
}
