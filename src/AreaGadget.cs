/*
 * Drives an area-select gadget on a tile grid. While the gadget is equipped, each frame pulses a
 * highlight cursor, and a left click picks the tile under the mouse and adds it and its in-grid
 * neighbours to the stage's shared SelectedTiles list. The first click only marks an area. The
 * second click keeps only tiles that pair up by Id with a different PartIndex. If any pair is
 * found, the gadget plays a stamp effect between the two clicked tiles, moves the stage into its
 * match sub-state and records a stat; otherwise it reports a failed match. When not equipped,
 * input falls through to the base gadget.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AreaGadget
    : BaseGadget
{

    public Sprite selectorSprite;
    /// <summary>
    /// The same SpriteRenderer object as PowerupOverlay.CursorTemplate, not a copy, so Setup's
    /// sprite and scale changes also apply to the clones MatchEffect makes from that template.
    /// </summary>
    private SpriteRenderer _cursor;
    /// <summary>
    /// Alpha change per unscaled second; its sign flips to make the cursor pulse.
    /// </summary>
    private float _cursorFadeRate;
    /// <summary>
    /// World position of the tile hit by the first click, kept until the second click as one end of
    /// the match effect.
    /// </summary>
    private Vector2 _initialSelectionPosition;

    public override void Setup()
    {
        // Cursor starts red at 1.5 scale with an 8 per second pulse rate, and stays hidden until a
        // tile is clicked.
        _cursor = PowerupOverlay.CursorTemplate;
        _cursor.sprite = selectorSprite;
        _cursor.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        _cursorFadeRate = 8f;
        _cursor.color = Color.red;
        ResetCursor();
    }

    public override void HandleInput()
    {
        if (_isEquipped)
        {
            // Unscaled time keeps the pulse running even when the time scale is changed.
            _cursor.color = new Color(_cursor.color.r, _cursor.color.g, _cursor.color.b, _cursor.color.a + (_cursorFadeRate* Time.unscaledDeltaTime));
            // The rate reverses once alpha passes 0.6 or reaches 0. Color.red starts at alpha 1,
            // so the first frame flips the rate to -8 and the cursor fades down before pulsing
            // between 0 and about 0.6.
            if (_cursor.color.a > 0.6f || _cursor.color.a <= 0f)
            {
                _cursorFadeRate *= -1;
            }

            if (Input.GetMouseButtonDown(0))
            {
                var pos = Input.mousePosition;
                var pointInWorld = Camera.main.ScreenToWorldPoint(pos);
                var mousePos2D = new Vector2(pointInWorld.x, pointInWorld.y);
                // A zero direction and zero distance make this a point test that returns the
                // collider under the mouse, if there is one.
                var hit = Physics2D.Raycast(mousePos2D, Vector2.zero, 0);
                if (hit)
                {
                    var swapTile = hit.transform.gameObject.GetComponent<SwapTile>();
                    if (swapTile != null)
                    {
                        // Each click restarts the pulse at alpha 0.5 with a positive rate, so the
                        // highlight brightens toward 0.6 first.
                        _cursorFadeRate = 5f;
                        _cursor.color = new Color(_cursor.color.r, _cursor.color.g, _cursor.color.b, 0.5f);
                        SetCursorPosition(swapTile.transform.position.x, swapTile.transform.position.y);

                        // An empty list means this click starts a new selection. After a second
                        // click the list is always replaced, so the click after that counts as a
                        // first click again.
                        var firstTile = _stage.SelectedTiles.Count == 0;
                        if (firstTile)
                        {
                            _initialSelectionPosition = swapTile.transform.position;
                        }
                        // Covers the 3x3 block centred on the clicked tile. At a grid corner such
                        // as (0,0), the bounds check leaves only (0,0), (1,0), (0,1) and (1,1).
                        for (int i = swapTile.GridX - 1; i < (swapTile.GridX + 2); i++)
                            for (int j = swapTile.GridY - 1; j < (swapTile.GridY + 2); j++)
                            {
                                if (i > -1 &&
                                    i < _stage.columns &&
                                    j > -1 &&
                                    j < _stage.rows &&
                                    _stage.Tiles[i, j] != null)
                                {

                                    // A shielded tile takes shield damage instead of being
                                    // selected: 3 with the Smasher addon while equipped, otherwise
                                    // 1.
                                    if (_stage.Tiles[i, j].IsShieldSet())
                                    {
                                        var shieldSmashAmount = ((_addonFlags & AddonType.Smasher) != 0 && IsEquipped) ? 3 : 1;
                                        _stage.Tiles[i, j].AddShieldDamage(shieldSmashAmount);
                                    }

                                    else if (!_stage.SelectedTiles.Contains(_stage.Tiles[i, j]))
                                    {
                                        // The Contains check stops overlapping areas from adding a
                                        // tile twice. Only first-click tiles are flagged
                                        // IsSelected.
                                        _stage.SelectedTiles.Add(_stage.Tiles[i, j]);
                                        if (firstTile)
                                        {
                                            _stage.Tiles[i, j].IsSelected = true;
                                        }
                                    }
                                }
                            }

                        if (!firstTile)
                        {
                            var selectedTiles = new List<SwapTile>();
                            for (int i = 0, n1 = _stage.SelectedTiles.Count; i < n1; i++)
                            {
                                for (int j = 0, n2 = _stage.SelectedTiles.Count; j < n2; j++)
                                {
                                    if (i == j)
                                        continue;

                                    // Each ordered pair is tested, and a tile is kept only if
                                    // another tile with the same Id has a different PartIndex. For
                                    // [A(Id 7, part 0), B(Id 3), C(Id 7, part 1)], the pass i=0,
                                    // j=2 keeps A and C.
                                    if (_stage.SelectedTiles[i] && _stage.SelectedTiles[j]
                                        && (_stage.SelectedTiles[i].Id == _stage.SelectedTiles[j].Id)
                                        && (_stage.SelectedTiles[i].PartIndex != _stage.SelectedTiles[j].PartIndex))
                                    {
                                        selectedTiles.Add(_stage.SelectedTiles[i]);
                                        selectedTiles.Add(_stage.SelectedTiles[j]);
                                        // Nulling both slots stops either tile pairing again. It
                                        // also makes the later deselect pass skip them, so matched
                                        // tiles keep their IsSelected state.
                                        _stage.SelectedTiles[i] = null;
                                        _stage.SelectedTiles[j] = null;
                                    }
                                }
                            }

                            // Slots still set here found no partner, so their highlight is
                            // cleared.
                            for (int i = 0, n = _stage.SelectedTiles.Count; i < n; i++)
                            {
                                if (_stage.SelectedTiles[i] != null)
                                {
                                    _stage.SelectedTiles[i].IsSelected = false;
                                }
                            }
                            ResetCursor();
                            // The shared list now holds only the matched pairs, and is empty when
                            // nothing paired.
                            _stage.SelectedTiles = selectedTiles;
                            // More than one entry means at least one pair was found.
                            if (_stage.SelectedTiles.Count > 1)
                            {

                                // The effect runs from the first clicked tile to the second
                                // clicked tile.
                                StartCoroutine(MatchEffect(_initialSelectionPosition, swapTile.transform.position));
                                _stage.SwitchSubState((int)StageSubState.Match);


                        PostMatchUpdate();

                                _stats.IncrementStat(UserStatId.equip_shotgun_used, UserStatScope.round, 1);
                            }
                            else
                            {
                                // On failure the stage's list was already replaced with an empty
                                // one.
                                PostMatchFailedUpdate();
                            }
                        }
                    }
                }
            }
        }
        else
        {
            base.HandleInput();
        }
    }

    private void SetCursorPosition(float x, float y)
    {
        _cursor.gameObject.transform.position = new Vector3(x, y, 0f);
        _cursor.gameObject.SetActive(true);
    }

    private void ResetCursor()
    {
        _cursor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clones the overlay cursor at both clicked tiles and animates them on unscaled time. Each
    /// frame the clones fade by 2.5 alpha per second and grow by 0.25 scale per second, so from
    /// alpha 1 they last about 0.4 s and grow about 0.1 from their starting scale.
    /// </summary>
    private IEnumerator MatchEffect(Vector2 posA, Vector2 posB)
    {
        var stampA = Instantiate(PowerupOverlay.CursorTemplate, posA, Quaternion.identity, PowerupOverlay.transform);
        var stampB = Instantiate(PowerupOverlay.CursorTemplate, posB, Quaternion.identity, PowerupOverlay.transform);
        stampA.gameObject.SetActive(true);
        stampB.gameObject.SetActive(true);
        stampA.color = Color.red;
        stampB.color = Color.red;
        var rate = 2.5f;

        // Stamps are destroyed when the gadget's GameObject is not active.
        if (!gameObject.activeSelf)
        {
            Destroy(stampA.gameObject);
            Destroy(stampB.gameObject);
        }
        yield return null;
        while (stampA.color.a > 0f)
        {
            var scaleRate = Time.unscaledDeltaTime * (rate/10f);
            stampA.color = new Color(1f, 0f, 0f, stampA.color.a - (Time.unscaledDeltaTime * rate));
            stampB.color = new Color(1f, 0f, 0f, stampB.color.a - (Time.unscaledDeltaTime * rate));
            stampA.transform.localScale += new Vector3(scaleRate, scaleRate, 1f);
            stampB.transform.localScale += new Vector3(scaleRate, scaleRate, 1f);

            if (!gameObject.activeSelf)
            {
                Destroy(stampA.gameObject);
                Destroy(stampB.gameObject);
            }

            yield return null;
        }
        // Removes both stamps once stampA has fully faded.
        Destroy(stampA.gameObject);
        Destroy(stampB.gameObject);
        yield return null;
    }
}
