/*
 * A gadget that, once equipped, makes each click select the clicked tile's whole row and column.
 * Shielded tiles in those lines take damage instead of being selected. The first click marks its
 * lines and shows a blue cross cursor. The second click adds its lines too, keeps only tiles that
 * pair up by the same Id with a different PartIndex, and enters the Match sub-state if any pair
 * exists. When not equipped, input falls through to the base single-tile selection. Setup creates
 * the two cursor sprites once from the overlay's template and restyles them on every equip, and
 * MatchEffect plays a fading cross at both click points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrossGadget : BaseGadget
{
    public Sprite selectorSprite;

    /// <summary>
    /// Ensures the cursor sprites are instantiated only on the first Setup, so they are reused
    /// across later equips.
    /// </summary>
    private bool _initialised;

    /// <summary>
    /// Signed alpha change per second for the cursor pulse. HandleInput flips its sign at the alpha
    /// bounds.
    /// </summary>
    private float _cursorFadeRate;
    private Vector2 _initialSelectionPosition;

    private SpriteRenderer _hCursor, _vCursor;

    /// <summary>
    /// Runs from SetEquip after the selection is cleared. It restyles both cursors as tiled blue
    /// bars, one horizontal and one vertical, then hides them until a tile is clicked.
    /// </summary>
    public override void Setup()
    {
        if (!_initialised)
        {
            _hCursor = Instantiate(PowerupOverlay.CursorTemplate, PowerupOverlay.transform);
            _vCursor = Instantiate(PowerupOverlay.CursorTemplate, PowerupOverlay.transform);

            _initialised = true;
        }

        _cursorFadeRate = 8f;

        _hCursor.sprite = selectorSprite;
        _hCursor.drawMode = SpriteDrawMode.Tiled;
        _hCursor.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        _hCursor.color = Color.blue;
        _hCursor.size = new Vector2(16.16f, 1.27f);

        _vCursor.sprite = selectorSprite;
        _vCursor.drawMode = SpriteDrawMode.Tiled;
        _vCursor.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        _vCursor.color = Color.blue;
        _vCursor.size = new Vector2(1.27f, 16.16f);

        ResetCursor();
    }

    public override void HandleInput()
    {
        if (_isEquipped)
        {
            // The cursors pulse on unscaled time. The rate flips once alpha goes above 0.6 or
            // reaches 0, keeping the pulse roughly within that band.
            _hCursor.color = new Color(_hCursor.color.r, _hCursor.color.g, _hCursor.color.b, _hCursor.color.a + (_cursorFadeRate * Time.unscaledDeltaTime));
            _vCursor.color = new Color(_vCursor.color.r, _vCursor.color.g, _vCursor.color.b, _vCursor.color.a + (_cursorFadeRate * Time.unscaledDeltaTime));

            if (_hCursor.color.a > 0.6f || _hCursor.color.a <= 0)
            {
                _cursorFadeRate *= -1;
            }

            if (Input.GetMouseButtonDown(0))
            {
                Vector3 mousePos2D = Input.mousePosition;
                Vector3 mousePos3D = Camera.main.ScreenToWorldPoint(mousePos2D);

                Vector2 ray2D = new Vector2(mousePos3D.x, mousePos3D.y);
                RaycastHit2D hit = Physics2D.Raycast(ray2D, Vector2.zero);

                if (hit)
                {
                    SwapTile tile = hit.transform.gameObject.GetComponent<SwapTile>();
                    if (tile != null)
                    {
                        // A click restarts the pulse from alpha 0.5 at a slower rate of 5 per
                        // second.
                        _cursorFadeRate = 5f;
                        _hCursor.color = new Color(_hCursor.color.r, _hCursor.color.g, _hCursor.color.b, 0.5f);
                        _vCursor.color = new Color(_vCursor.color.r, _vCursor.color.g, _vCursor.color.b, 0.5f);

                        SetCursorPosition(tile.transform.position.x, tile.transform.position.y);

                        // The first click records its tile position for MatchEffect and gives its
                        // lines the selected look. The second click's lines are added without that
                        // look.
                        bool isFirstTile = _stage.SelectedTiles.Count == 0;
                        if (isFirstTile)
                        {
                            _initialSelectionPosition = tile.transform.position;
                        }
                        // This walks the clicked tile's row, GridY, across every column. Null
                        // cells and tiles already in the selection are skipped, so the crossing
                        // tile is added only once.
                        for (int i = 0; i < _stage.columns; i++)
                        {
                            if (_stage.Tiles[i, tile.GridY] != null && !_stage.SelectedTiles.Contains(_stage.Tiles[i, tile.GridY]))
                            {
                                if (_stage.Tiles[i, tile.GridY].IsShieldSet())
                                {
                                    // Shield damage is 3 with Smasher and 1 otherwise.
                                    int damage = ((_addonFlags & AddonType.Smasher) != 0 ? 3 : 1);
                                    _stage.Tiles[i, tile.GridY].AddShieldDamage(damage);
                                }
                                else
                                {
                                    _stage.SelectedTiles.Add(_stage.Tiles[i, tile.GridY]);

                                    if (isFirstTile)
                                    {
                                        _stage.Tiles[i, tile.GridY].IsSelected = true;
                                    }
                                }
                            }
                        }
                        // This walks the clicked tile's column, GridX, down every row, with the
                        // same skipping as the row pass.
                        for (int i = 0; i < _stage.rows; i++)
                        {
                            if (_stage.Tiles[tile.GridX, i] != null && !_stage.SelectedTiles.Contains(_stage.Tiles[tile.GridX, i]))
                            {
                                if (_stage.Tiles[tile.GridX, i].IsShieldSet())
                                {
                                    int damage = (((_addonFlags & AddonType.Smasher) != 0 && IsEquipped) ? 3 : 1);
                                    _stage.Tiles[tile.GridX, i].AddShieldDamage(damage);
                                }
                                else
                                {
                                    _stage.SelectedTiles.Add(_stage.Tiles[tile.GridX, i]);

                                    if (isFirstTile)
                                    {
                                        _stage.Tiles[tile.GridX, i].IsSelected = true;
                                    }
                                }
                            }
                        }

                        if (!isFirstTile)
                        {
                            List<SwapTile> matchedTiles = new List<SwapTile>();

                            // Pairs are found by checking every ordered pair of tiles. Both tiles
                            // of a found pair are nulled in place, so each tile joins at most one
                            // pair. For example, with A (Id 2, part 0), B (Id 2, part 1) and C (Id
                            // 2, part 1), A pairs with B and C is left unmatched.
                            for (int i = 0; i < _stage.SelectedTiles.Count; i++)
                            {
                                for (int j = 0; j < _stage.SelectedTiles.Count; j++)
                                {
                                    if (i == j) continue;

                                    if (_stage.SelectedTiles[i] != null && _stage.SelectedTiles[j] != null && 
                                        _stage.SelectedTiles[i].Id == _stage.SelectedTiles[j].Id &&
                                        _stage.SelectedTiles[i].PartIndex != _stage.SelectedTiles[j].PartIndex)
                                    {
                                        matchedTiles.Add(_stage.SelectedTiles[i]);
                                        matchedTiles.Add(_stage.SelectedTiles[j]);

                                        _stage.SelectedTiles[i] = null;
                                        _stage.SelectedTiles[j] = null;
                                    }
                                }
                            }
                            // Only the unpaired tiles that remain in the list get their selected
                            // look cleared here.
                            for (int i = 0; i < _stage.SelectedTiles.Count; i++)
                            {
                                if (_stage.SelectedTiles[i] != null)
                                {
                                    _stage.SelectedTiles[i].IsSelected = false;
                                }
                            }

                            ResetCursor();

                            // The selection is replaced by the matched tiles, so it always holds
                            // whole pairs and the leftovers drop out.
                            _stage.SelectedTiles = matchedTiles;

                            // At least one pair means a match. Otherwise the second click only
                            // plays the mismatch sound, and the selection is left empty.
                            if (_stage.SelectedTiles.Count > 1)
                            {
                                StartCoroutine(MatchEffect(_initialSelectionPosition, tile.transform.position));

                                _stage.SwitchSubState((int)StageSubState.Match);
                                PostMatchUpdate();
                                _stats.IncrementStat(UserStatId.equip_pinpoint_used, UserStatScope.round, 1);
                            }
                            else
                            {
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

    /// <summary>
    /// Both bars are centred on the clicked tile at z 0 and made visible.
    /// </summary>
    private void SetCursorPosition(float x, float y)
    {
        _hCursor.gameObject.transform.position = new Vector3(x, y, 0);
        _hCursor.gameObject.SetActive(true);

        _vCursor.gameObject.transform.position = new Vector3(x, y, 0);
        _vCursor.gameObject.SetActive(true);
    }

    private void ResetCursor()
    {
        _hCursor.gameObject.SetActive(false);
        _vCursor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Four temporary copies of the cursor template, a horizontal and a vertical bar at each click
    /// point, drawn longer than the live cursor.
    /// </summary>
    private IEnumerator MatchEffect(Vector2 posA, Vector2 posB)
    {
        SpriteRenderer hA = Instantiate(PowerupOverlay.CursorTemplate, posA, Quaternion.identity, PowerupOverlay.transform);
        SpriteRenderer vA = Instantiate(PowerupOverlay.CursorTemplate, posA, Quaternion.identity, PowerupOverlay.transform);

        SpriteRenderer hB = Instantiate(PowerupOverlay.CursorTemplate, posB, Quaternion.identity, PowerupOverlay.transform);
        SpriteRenderer vB = Instantiate(PowerupOverlay.CursorTemplate, posB, Quaternion.identity, PowerupOverlay.transform);

        hA.sprite = selectorSprite;
        hA.drawMode = SpriteDrawMode.Tiled;
        hA.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        hA.color = Color.blue;
        hA.size = new Vector2(28.16f, 1.27f);

        vA.sprite = selectorSprite;
        vA.drawMode = SpriteDrawMode.Tiled;
        vA.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        vA.color = Color.blue;
        vA.size = new Vector2(1.27f, 28.16f);

        hB.sprite = selectorSprite;
        hB.drawMode = SpriteDrawMode.Tiled;
        hB.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        hB.color = Color.blue;
        hB.size = new Vector2(28.16f, 1.27f);

        vB.sprite = selectorSprite;
        vB.drawMode = SpriteDrawMode.Tiled;
        vB.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        vB.color = Color.blue;
        vB.size = new Vector2(1.27f, 28.16f);

        hA.gameObject.SetActive(true);
        vA.gameObject.SetActive(true);

        hB.gameObject.SetActive(true);
        vB.gameObject.SetActive(true);

        float rate = 2.5f;

        if (!gameObject.activeSelf)
        {
            Destroy(hA.gameObject);
            Destroy(vA.gameObject);
            Destroy(hB.gameObject);
            Destroy(vB.gameObject);
        }

        yield return null;

        // Alpha falls by 2.5 per second on unscaled time from Color.blue's alpha of 1. Bar
        // thickness shrinks by half that rate from scale 0.5. Both reach zero together after about
        // 0.4 seconds. All four copies fade in step, so testing hA is enough to end the loop.
        while (hA.color.a > 0)
        {
            float scaleRate = Time.unscaledDeltaTime * (rate / 2);

            hA.color = new Color(0f, 0f, 1f, hA.color.a - (Time.unscaledDeltaTime * rate));
            vA.color = new Color(0f, 0f, 1f, vA.color.a - (Time.unscaledDeltaTime * rate));

            hA.transform.localScale -= new Vector3(0f, scaleRate, 0f);
            vA.transform.localScale -= new Vector3(scaleRate, 0f, 0f);

            hB.color = new Color(0f, 0f, 1f, hB.color.a - (Time.unscaledDeltaTime * rate));
            vB.color = new Color(0f, 0f, 1f, vB.color.a - (Time.unscaledDeltaTime * rate));

            hB.transform.localScale -= new Vector3(0f, scaleRate, 0f);
            vB.transform.localScale -= new Vector3(scaleRate, 0f, 0f);

            if (!gameObject.activeSelf)
            {
                Destroy(hA.gameObject);
                Destroy(vA.gameObject);
                Destroy(hB.gameObject);
                Destroy(vB.gameObject);
            }

            yield return null;
        }

        // The copies are removed once the fade completes.
        Destroy(hA.gameObject);
        Destroy(vA.gameObject);
        Destroy(hB.gameObject);
        Destroy(vB.gameObject);
        yield return null;
    }
}
