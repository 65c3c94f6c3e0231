/*
 * Shared base for the tile-matching gadgets. A click on a tile selects it, and a second tile with
 * the same Id but a different PartIndex switches the stage into its Match sub-state and adds
 * charge. At exactly 30 charge the gadget can be equipped; from then on charge drains over
 * unscaled time, and reaching zero unequips it. HandleCharge is expected to run every frame and
 * redraws the charge pips, bolt flash, equip color and powerup overlay only while _updateChargeUI
 * is set, which the other methods raise instead of drawing. Subclasses supply Setup, which
 * SetEquip calls each time the gadget becomes equipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseGadget : MonoBehaviour, IGadget
{
    #region Members/Properties
    // Protected
    protected bool _isEquipped;
    /// <summary>
    /// Charge in units from 0 to 30. PostMatchUpdate clamps it and HandleCharge floors it at zero.
    /// CanEquip tests for exactly 30, which the clamp can produce.
    /// </summary>
    protected float _charge;
    /// <summary>
    /// Dirty flag that HandleCharge consumes and clears at the end of its redraw.
    /// </summary>
    protected bool _updateChargeUI;
    protected Transform _equipChargeParent;
    protected RainbowCharge _rainbowCharge;
    protected List<Image> _boltImages;

    /// <summary>
    /// Grows by 4 per second from 0 and wraps to 0 after passing 3. It drives the bolt scale (1 up
    /// to 4) and alpha (1 down to 0), and any nonzero value means a flash is still running.
    /// </summary>
    protected float _flashRate; // Equip full charge flash
    protected float _screenOverlayFade;

    protected Image _equipColor;
    /// <summary>
    /// Direction of the equip color pulse: true moves toward blue, false toward black.
    /// </summary>
    protected bool _equipColorPulse;
    protected float _equipColorBlend;

    protected StageManager _stage;
    protected UserStats _stats;

    /// <summary>
    /// Bit flags tested with &amp; against AddonType.Smasher, ChargeDuration and ChargeSpeed.
    /// </summary>
    protected AddonType _addonFlags;

    // Public
    [HideInInspector]
    public ItemId id;
    [HideInInspector]
    public float initialCharge;
    [HideInInspector]
    public int chargeLevel;
    [HideInInspector]
    public int rangeLevel;
    [HideInInspector]
    public int matchLevel;

    public DoubleAudioSource sfxSource;
    public AudioClip mismatchSfx;
    public AudioClip matchSfx;

    public Animator PowerupIndicator { get; set; }
    public PowerupOverlay PowerupOverlay { get; set; }
    /// <summary>
    /// Looks only at the direct children of the assigned object, matched by exact name. A child
    /// that isn't found leaves its field unset, and HandleCharge dereferences the pips, rainbow and
    /// equip color fields without checks. This must be assigned before HandleCharge first runs.
    /// </summary>
    public GameObject EquipParent
    {
        set
        {
            foreach (Transform t in value.transform)
            {
                if (t.name == "EquipCharge")
                {
                    _equipChargeParent = t.transform;
                }
                if (t.name == "ChargeActive")
                {
                    _rainbowCharge = t.GetComponentInChildren<RainbowCharge>();
                }
                if (t.name == "BoltParent")
                {
                    // Each child of BoltParent is taken to be one bolt image. HandleCharge uses
                    // the first one's parent to show or hide the whole group.
                    _boltImages = new List<Image>();
                    foreach (Transform child in t)
                    {
                        _boltImages.Add(child.GetComponent<Image>());
                    }
                }
                if (t.name == "EquipColor")
                {
                    _equipColor = t.GetComponent<Image>();
                }
            }
        }
    }

    /// <summary>
    /// Exact float equality works only because the clamp in PostMatchUpdate pins a full charge to
    /// 30. Once equipped, the drain drops the value below 30 on the next frame.
    /// </summary>
    public virtual bool CanEquip { get { return _charge == 30; } }
    public virtual bool IsEquipped { get { return _isEquipped; }  }
    public float Charge { get { return _charge; } }
    int IGadget.ChargeLevel { get { return chargeLevel; } }
    int IGadget.RangeLevel { get { return rangeLevel; } }
    int IGadget.MatchLevel { get { return matchLevel; } }

    float IGadget.initialCharge { get { return initialCharge; } set { initialCharge = value; } }
    AddonType IGadget.AddonFlags { get { return _addonFlags; } set { _addonFlags = value; } }

    DoubleAudioSource IGadget.SfxSource { get { return sfxSource; } set { sfxSource = value; } }

    protected BaseGadget() { }
    #endregion

    #region Lifecycle
    /// <summary>
    /// Expects scene objects named StageManager and UserData that carry those components.
    /// GameObject.Find returns null when no object has the name.
    /// </summary>
    private void Awake()
    {
        _stage = GameObject.Find("StageManager").GetComponent<StageManager>();
        _stats = GameObject.Find("UserData").GetComponent<UserStats>();
    }

    public abstract void Setup();
    #endregion

    #region Public Methods
    /// <summary>
    /// Base click handling. A shielded tile takes damage instead of being selected. A new tile is
    /// appended to the stage selection, while clicking a tile that is already selected clears the
    /// whole selection. When two tiles are held they are checked as a pair, for example Id 5 part 0
    /// with Id 5 part 1 is a match, but Id 5 part 0 with Id 5 part 0 is not.
    /// </summary>
    public virtual void HandleInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mousePos2D = Input.mousePosition;
            Vector3 mousePos3D = Camera.main.ScreenToWorldPoint(mousePos2D);

            Vector2 ray2D = new Vector2(mousePos3D.x, mousePos3D.y);
            // A zero-direction 2D raycast returns the collider lying under the clicked world
            // point.
            RaycastHit2D hit = Physics2D.Raycast(ray2D, Vector2.zero);

            if (hit)
            {
                SwapTile tile = hit.transform.gameObject.GetComponent<SwapTile>();
                if (tile != null)
                {
                    if (tile.IsShieldSet())
                    {
                        // Smasher deals 3 shield damage, but only while equipped. Otherwise damage
                        // is 1.
                        int damage = (( (_addonFlags & AddonType.Smasher) != 0 && IsEquipped) ? 3 : 1);
                        tile.AddShieldDamage(damage);
                    }
                    else
                    {
                        if (!_stage.SelectedTiles.Contains(tile))
                        {
                            _stage.SelectedTiles.Add(tile);

                            // Tested after the add, so only the first tile of a pair gets the
                            // selected look.
                            if (_stage.SelectedTiles.Count < 2)
                            {
                                tile.DisableSelector = false;
                                tile.IsSelected = true;
                            }
                        }
                        else
                        {
                            foreach (SwapTile t in _stage.SelectedTiles)
                            {
                                t.IsSelected = false;
                            }

                            _stage.SelectedTiles.Clear();
                        }

                        // This can only be exactly 2, because every earlier path either adds one
                        // tile to a list of at most one or clears it.
                        if (_stage.SelectedTiles.Count > 1)
                        {
                            if (_stage.SelectedTiles[0].Id == _stage.SelectedTiles[1].Id &&
                                _stage.SelectedTiles[0].PartIndex != _stage.SelectedTiles[1].PartIndex)
                            {
                                // The matched pair is left in SelectedTiles so the stage's Match
                                // sub-state can work on it.
                                _stage.SwitchSubState((int)StageSubState.Match);
                                PostMatchUpdate();
                            }
                            else
                            {
                                foreach (SwapTile t in _stage.SelectedTiles)
                                {
                                    t.IsSelected = false;
                                }

                                _stage.SelectedTiles.Clear();

                                PostMatchFailedUpdate();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-frame charge logic, split into three stages. While equipped, charge drains. While full
    /// but not equipped, the equip color pulses. Whenever a redraw is flagged, the UI is updated
    /// for the current state.
    /// </summary>
    public virtual void HandleCharge()
    {
        // Truncated to an int, so the comparison below is true whenever charge has a fractional
        // part. In practice this redraws nearly every draining frame.
        int oldCharge = (int)_charge;

        if (_isEquipped)
        {
            float drainRate = (_addonFlags & AddonType.ChargeDuration) != 0 ? 0.8f : 1f;
            // Drain per second is 1, or 0.8 with the ChargeDuration addon, then +0.2 at charge
            // level 1, +0 at level 2 and -0.2 at any other level. For example, level 3 with the
            // addon gives 0.6, so a full 30 lasts 50 seconds, while level 1 without it gives 1.2
            // and lasts 25 seconds.
            drainRate += (chargeLevel == 1 ? 0.2f : chargeLevel == 2 ? 0f : -0.2f);
            // Unscaled time keeps the drain running even when Time.timeScale is 0.
            _charge -= Time.unscaledDeltaTime * drainRate;

            if (_charge != oldCharge)
            {
                _updateChargeUI = true;
            }
            // On empty, charge is floored at 0, the selection is dropped and the gadget unequips.
            // The redraw flag has already been set above.
            if (_charge <= 0)
            {
                _charge = 0;

                DeselectAll();

                _isEquipped = false;
            }
        }
        else if (CanEquip && !IsEquipped)
        {
            // The blend moves 3 per second, overshoots 0 or 1 by at most one frame, and then turns
            // around. Color.Lerp clamps its t, so the overshoot never shows.
            _equipColorBlend += _equipColorPulse ? (Time.deltaTime * 3) : -(Time.deltaTime * 3);
            _equipColor.color = Color.Lerp(Color.black, Color.blue, _equipColorBlend);

            if (_equipColorBlend > 1)
            {
                _equipColorPulse = false;
            }
            if (_equipColorBlend < 0)
            {
                _equipColorPulse = true;
            }
        }

        // Because && binds tighter than ||, this keeps redrawing while a bolt flash is running
        // (when bolts exist) or while the overlay still has any alpha. That lets fades and flashes
        // finish without another trigger.
        if (_boltImages != null && _flashRate != 0 || PowerupOverlay.Overlay.color.a > 0)
        {
            _updateChargeUI = true;
        }

        if (_updateChargeUI)
        {
            if (_isEquipped)
            {
                // Equipped: green equip color and the overlay shown.
                _equipColor.color = new Color(0, 0.6f, 0.0f);

                PowerupOverlay.gameObject.SetActive(true);

                if (PowerupOverlay.Overlay.color.a < 1)
                {
                    PowerupOverlay.Overlay.color = new Color(PowerupOverlay.Overlay.color.r, PowerupOverlay.Overlay.color.g, PowerupOverlay.Overlay.color.b, PowerupOverlay.Overlay.color.a + (Time.deltaTime * 3));
                    // The overlay fades in at 3 per second and slides with its alpha via y = 0.315
                    // - a*0.5. For example, alpha 0.5 puts it at y 0.065.
                    PowerupOverlay.Overlay.transform.position = new Vector3(PowerupOverlay.Overlay.transform.position.x, 0.315f - (PowerupOverlay.Overlay.color.a * 0.5f), 0f);
                }

                // The rainbow fill is the fraction of a full charge: 15 charge gives 0.5.
                float fillValue = (_charge / 30);

                _equipChargeParent.gameObject.SetActive(false);
                _rainbowCharge.chargeOffset = fillValue;

                // The flash keeps looping for as long as the gadget stays equipped.
                _flashRate += Time.deltaTime * 4f;

                if (_flashRate > 3)
                {
                    _flashRate = 0f;
                }

                if (_boltImages != null)
                {
                    _boltImages[0].transform.parent.gameObject.SetActive(true);
                    foreach (Image boltImage in _boltImages)
                    {
                        boltImage.transform.localScale = new Vector3(1f + _flashRate, 1f + _flashRate, 1f);
                        boltImage.color = new Color(1f, 1f, 0f, 1f - (_flashRate / 3f));
                    }
                }
            }
            else
            {
                // Not equipped: black equip color, empty rainbow and the pips shown again.
                _equipColor.color = Color.black;

                _rainbowCharge.chargeOffset = 0;

                _equipChargeParent.gameObject.SetActive(true);

                // With no flash running the bolt group is hidden at once. Otherwise the current
                // flash plays to its end and then hides the group.
                if (_boltImages != null && _flashRate == 0)
                {  
                    _boltImages[0].transform.parent.gameObject.SetActive(false);
                }
                else if (_boltImages != null)
                {
                    _flashRate += Time.deltaTime * 4f;
                    if (_flashRate > 3)
                    {
                        _flashRate = 0f;
                        _boltImages[0].transform.parent.gameObject.SetActive(false);
                    }

                    foreach (Image boltImage in _boltImages)
                    {
                        boltImage.transform.localScale = new Vector3(1f + _flashRate, 1f + _flashRate, 1f);
                        boltImage.color = new Color(1f, 1f, 0f, 1f - (_flashRate / 3f));
                    }
                }

                if (PowerupOverlay.Overlay.color.a > 0)
                {
                    // The overlay fades out at 3 per second along the same slide, and is
                    // deactivated once its alpha reaches 0.
                    PowerupOverlay.Overlay.color = new Color(PowerupOverlay.Overlay.color.r, PowerupOverlay.Overlay.color.g, PowerupOverlay.Overlay.color.b, PowerupOverlay.Overlay.color.a - (Time.deltaTime * 3));
                    PowerupOverlay.Overlay.transform.position = new Vector3(PowerupOverlay.Overlay.transform.position.x, 0.315f - (PowerupOverlay.Overlay.color.a * 0.5f), 0f);
                }
                else
                {
                    PowerupOverlay.Overlay.gameObject.SetActive(false);
                }

                // Set equip charge indicators
                for (int i = 0; i < _equipChargeParent.childCount; i++)
                {
                    // Pip i lights when i is below the charge. For example, 2.4 charge lights pips
                    // 0, 1 and 2.
                    if (i < _charge)
                    {
                        _equipChargeParent.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        _equipChargeParent.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            _updateChargeUI = false;
        }
    }

    /// <summary>
    /// Equipping happens only from not-equipped at full charge. The selection is cleared before
    /// Setup so the subclass starts from nothing. Unequipping only acts while equipped. Either way
    /// a redraw is requested.
    /// </summary>
    public virtual void SetEquip(bool value)
    {
        if (value)
        {
            if (!_isEquipped && CanEquip)
            {
                _isEquipped = true;

                DeselectAll();

                Setup();
            }
        }
        else
        {
            if (IsEquipped)
            {
                _isEquipped = false;
                DeselectAll();
            }
        }

        UpdateUI();
    }

    /// <summary>
    /// Besides the selected look, this also clears IsEffect on each tile, then empties the shared
    /// stage list.
    /// </summary>
    public void DeselectAll()
    {
        foreach (SwapTile t in _stage.SelectedTiles)
        {
            t.IsSelected = false;
            t.IsEffect = false;
        }

        _stage.SelectedTiles.Clear();
    }

    /// <summary>
    /// Charge is gained only while not equipped: 1 per match, or 1.2 with ChargeSpeed, then -0.2 at
    /// charge level 1, +0 at level 2 and +0.2 at any other level. For example, level 3 with
    /// ChargeSpeed gains 1.4, reaching 30 after 22 matches, while level 1 without it gains 0.8 and
    /// needs 38.
    /// </summary>
    public void PostMatchUpdate()
    {
        if (sfxSource)
        {
            sfxSource.CrossFade(matchSfx, 1f, 0.1f);
        }
        if (!IsEquipped)
        {
            float previousCharge = _charge;
            if ((_addonFlags & AddonType.ChargeSpeed) != 0)
            {
                _charge += 1.2f;
            }
            else
            {
                _charge += 1;
            }
            _charge += (chargeLevel == 1 ? -0.2f : chargeLevel == 2 ? 0f : 0.2f);
            _charge = Mathf.Clamp(_charge, 0, 30);
            // The indicator trigger and the stat fire only on the match that first reaches 30, not
            // on later matches that stay clamped at 30.
            if (_charge == 30 && previousCharge != 30)
            {
                PowerupIndicator.SetTrigger("indicator");
                _stats.IncrementStat(UserStatId.full_charge_reached, UserStatScope.round, 1);
            }
            _updateChargeUI = true;
        }
    }

    public void PostMatchFailedUpdate()
    {
        if (sfxSource)
        {
            sfxSource.CrossFade(mismatchSfx, 1f, 0.1f);
        }
    }

    public void PostRoundUpdate()
    {

    }

    public void UpdateUI()
    {
        _updateChargeUI = true;
    }
    #endregion

    private void Update()
    {
        // -1 marks no pending count-up. The coroutine gets the value before it is reset here.
        if (initialCharge != -1f)
        {
            StartCoroutine(ChargeIncrement(initialCharge));
            initialCharge = -1;
        }
    }

    /// <summary>
    /// Raises charge one unit at a time, at most once per frame and no faster than every 0.04
    /// seconds. A target of 10 from 0 therefore takes at least 0.4 seconds. The loop stops at the
    /// first value not below the target, so 10.5 ends at 11. Pips are set directly here because the
    /// loop doesn't raise _updateChargeUI until it finishes.
    /// </summary>
    private IEnumerator ChargeIncrement(float initialCharge)
    {
        float rate = 0.04f;
        float currentRate = 0f;
        while (_charge < initialCharge)
        {
            currentRate += Time.deltaTime;
            if (currentRate >= rate)
            {
                _charge += 1;
                // Set equip charge indicators
                for (int i = 0; i < _equipChargeParent.childCount; i++)
                {
                    if (i < _charge)
                    {
                        _equipChargeParent.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        _equipChargeParent.GetChild(i).gameObject.SetActive(false);
                    }
                }
                currentRate = 0f;
            }
            yield return null;
        }
        _updateChargeUI = true;
    }

    /// <summary>
    /// Explicit interface member that exposes the component's GameObject through IGadget.
    /// </summary>
    GameObject IGadget.gameObject { get { return gameObject; } }
}
