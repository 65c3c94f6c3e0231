/*
 * While equipped, a left click on a tile adds it and every unshielded tile within two cells that
 * shares its Id but not its PartIndex to the stage's SelectedTiles, damaging shielded ones in that
 * area instead. The selection is then cut down to complementary pairs; if one survives, the stage
 * enters Match and two wave sprites mark the first pair, each facing its partner and widening as
 * it fades. Setup must run before HandleInput, since its first call clones both cursors from the
 * PowerupOverlay template.
 */
using UnityEngine;
public class MagnetGadget : BaseGadget
{
	private bool _initialised;
	public Sprite waveSprite;

	/// <summary>
	/// Alpha lost per second; at 1, a cursor starting at 0.3 alpha is gone after 0.3 seconds.
	/// </summary>
	private float _cursorFadeRate;

	private SpriteRenderer _aCursor, _bCursor;
		
	public override void Setup()
	{
		if (!_initialised)
		{
			_aCursor = Instantiate(PowerupOverlay.CursorTemplate, PowerupOverlay.transform);
			_bCursor = Instantiate(PowerupOverlay.CursorTemplate, PowerupOverlay.transform);
			_initialised = true;
		}	
			
		_cursorFadeRate = 1f;
			
		_aCursor.sprite = waveSprite;
		_aCursor.transform.localScale = new Vector3(0f, 0f, 1f);
		_aCursor.color = new Color(1f, 1f, 1f, 0.3f);
			
		_bCursor.sprite = waveSprite;
		_bCursor.transform.localScale = new Vector3(0f, 0f, 1f);
		_bCursor.color = new Color(1f, 1f, 1f, 0.3f);
			
		ResetCursor();
	}

	public override void HandleInput()
	{
		if (_isEquipped)
		{
			// fade out highlights 
			if (_aCursor.color.a > 0)
			{
				// Both cursors fade by the same frame-rate-independent step while the first is
				// still visible.
				_aCursor.color = new Color(_aCursor.color.r, _aCursor.color.g, _aCursor.color.b, _aCursor.color.a - _cursorFadeRate * Time.deltaTime);
				_bCursor.color = new Color(_bCursor.color.r, _bCursor.color.g, _bCursor.color.b, _bCursor.color.a - _cursorFadeRate * Time.deltaTime);
						
				// Width follows the fade: at alpha 0.3 the wave is (1 - 0.3) * 0.7 = 0.49,
				// reaching 0.7 as alpha hits 0.
				_aCursor.transform.localScale = new Vector3((1f - _aCursor.color.a) * 0.7f, (1f - _aCursor.color.a) * 0.7f, 1f);
				_bCursor.transform.localScale = new Vector3((1f - _bCursor.color.a) * 0.7f, (1f - _bCursor.color.a) * 0.7f, 1f);
			}

			if (Input.GetMouseButtonDown(0))
			{
				// get mouse location
				var mp = Input.mousePosition;
				var mpw = Camera.main.ScreenToWorldPoint(mp);
				var mouse2D = new Vector2(mpw.x, mpw.y);
						
			
				// send raycast
				var hit = Physics2D.Raycast(mouse2D, Vector2.zero, 0f);
				if ( hit )
				{		
					var tile = hit.transform.gameObject.GetComponent<SwapTile>();
					if ( tile != null )
					{
						// Read before this click's tile is added; true means the click starts a
						// new selection.
						var activateNow = _stage.SelectedTiles.Count == 0;
						tile.IsSelected = true;
						if (!_stage.SelectedTiles.Contains(tile))
						{
							_stage.SelectedTiles.Add(tile);
						}

						// Scans the 5x5 block centred on the clicked tile; the bounds test drops
						// cells past the grid edges.
						for (var x = tile.GridX - 2; x <= tile.GridX + 2; x++)
						{
							for (var y = tile.GridY - 2; y <= tile.GridY + 2; y++)
							{
								if (x > -1 && x < _stage.columns && y > -1 && y < _stage.rows
									 && _stage.Tiles[x, y] != null
									 && !_stage.SelectedTiles.Contains(_stage.Tiles[x, y])
									 && _stage.Tiles[x, y].Id == tile.Id && _stage.Tiles[x, y].PartIndex != tile.PartIndex )
								{
									if (_stage.Tiles[x, y].IsShieldSet())
									{
										// Triple damage only with the Smasher addon flag set while
										// equipped, otherwise 1.
										int damage = (_addonFlags & AddonType.Smasher) != 0 && IsEquipped ? 3 : 1;
										_stage.Tiles[x, y].AddShieldDamage(damage);
									}
									else
									{
										_stage.SelectedTiles.Add(_stage.Tiles[x,y]);
									}
								}
							}
						}

						// On a first click, resolve at once only if a neighbour joined; a lone
						// tile waits for another click.
						if (!activateNow || _stage.SelectedTiles.Count > 1)
						{
							// clear overlaps
							var cleaned = new System.Collections.Generic.List<SwapTile>();
							// Pairs each tile with the first complementary tile found and nulls
							// both so neither pairs twice; leftovers are deselected below.
							// Example: A (part 0), B (part 1) and C (part 1) of one Id give
							// cleaned [A, B], and C is dropped.
							for (var i = 0; i < _stage.SelectedTiles.Count; i++)
							{
								for (var j = 0; j < _stage.SelectedTiles.Count; j++)
								{
									if ( i == j )
									{
										continue;
									}
									if (_stage.SelectedTiles[i] && _stage.SelectedTiles[j]
										 && _stage.SelectedTiles[i].Id == _stage.SelectedTiles[j].Id
										 && _stage.SelectedTiles[i].PartIndex != _stage.SelectedTiles[j].PartIndex)
									{
										cleaned.Add(_stage.SelectedTiles[i]);
										cleaned.Add(_stage.SelectedTiles[j]);
										_stage.SelectedTiles[i] = null;
										_stage.SelectedTiles[j] = null;
									}
								}
							}

							for (var i = 0; i < _stage.SelectedTiles.Count; i++)
							{
								if (_stage.SelectedTiles[i] != null)
								{
									_stage.SelectedTiles[i].IsSelected = false;
								}
							}
										
							_stage.SelectedTiles = cleaned;
										
							if (_stage.SelectedTiles.Count > 1)
							{
								// setup cursor overlay to show potential matches
								_aCursor.color = new Color(_aCursor.color.r, _aCursor.color.g, _aCursor.color.b, 0.3f);
								_bCursor.color = new Color(_bCursor.color.r, _bCursor.color.g, _bCursor.color.b, 0.3f);
										
								_aCursor.transform.localScale = new Vector3(0f, 0f, 1f);
								_bCursor.transform.localScale = new Vector3(0f, 0f, 1f);
										
								// Only the first pair is marked, even if cleaned holds several.
								SetCursorPosition(cleaned[0].transform.position.x, cleaned[0].transform.position.y,
									cleaned[1].transform.position.x, cleaned[1].transform.position.y);
										
								_stage.SwitchSubState((int)StageSubState.Match);
								PostMatchUpdate();
										
								_stats.IncrementStat(UserStatId.equip_magnet_used, UserStatScope.round, 1);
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

	private void SetCursorPosition(float x1, float y1, float x2, float y2)
	{
		// get angle between the selection
		Vector3 dif1 = new Vector3(x2 - x1, y2 - y1);
		Vector3 dif2 = new Vector3(x1 - x2, y1 - y2);
			
		_aCursor.gameObject.transform.position = new Vector3(x1, y1, 0);
		// Atan2 turns the offset into degrees so each sprite's x axis points at its partner; B
		// uses the reversed offset and so faces A.
		float rot1 = Mathf.Atan2(dif1.y, dif1.x) * Mathf.Rad2Deg;
		_aCursor.gameObject.transform.rotation = Quaternion.AngleAxis(rot1, Vector3.forward);
		_aCursor.gameObject.SetActive(true);
			
		_bCursor.gameObject.transform.position = new Vector3(x2, y2, 0);
		float rot2 = Mathf.Atan2(dif2.y, dif2.x) * Mathf.Rad2Deg;
		_bCursor.gameObject.transform.rotation = Quaternion.AngleAxis(rot2, Vector3.forward);
		_bCursor.gameObject.SetActive(true);
	}
	
	private void ResetCursor()
	{
		_aCursor.gameObject.SetActive(false);
		_bCursor.gameObject.SetActive(false);
	}
}
