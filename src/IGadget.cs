/*
 * The interface the stage uses for a gadget: its levels, starting charge, addon flags, and the
 * audio, overlay and indicator objects it shares, plus calls for input, charge, equipping, UI and
 * round end.
 */
using UnityEngine;

public interface IGadget
{
    GameObject gameObject { get; }
    int ChargeLevel { get; }
    int RangeLevel { get; }
    int MatchLevel { get; }
    float initialCharge { get; set; }
    AddonType AddonFlags { get; set; }
    DoubleAudioSource SfxSource { get; set; }
    GameObject EquipParent { set; }
    Animator PowerupIndicator { get; set; }
    PowerupOverlay PowerupOverlay { get; set; }
    bool IsEquipped { get; }
    bool CanEquip { get; }

    void HandleInput();
    void HandleCharge();
    void SetEquip(bool value);
    void UpdateUI();
    void PostRoundUpdate();
}
