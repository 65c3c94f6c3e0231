/*
 * While equipped, a left click damages an EnemyShield by 1, damages a shielded tile, or selects an
 * unshielded tile and flags every board tile of the same Id with a different PartIndex as an
 * effect, marking each with a yellow cursor. On a later click the selection is reduced to
 * complementary pairs; a surviving pair starts the Match sub-state, and all effect flags and
 * cursors are cleared either way. Setup restyles the shared PowerupOverlay template and pools 18
 * cursors with it as the first. When unequipped, effect flags are cleared on each call before
 * deferring to the base gadget.
 */
using Doozy.Engine.Extensions;
using UnityEngine;

public class ScannerGadget : BaseGadget
{
	public Sprite selectorSprite;
	private bool _initialised;
	
	private float _cursorFadeRate;
	private SpriteRenderer[] _cursors;

	public override void Setup()
	{
		if (!_initialised)
		{
			PowerupOverlay.CursorTemplate.sprite = selectorSprite;
			PowerupOverlay.CursorTemplate.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
			PowerupOverlay.CursorTemplate.color = Color.cyan;
			_cursors = new SpriteRenderer[18];
			_cursors[0] = PowerupOverlay.CursorTemplate;
			for (var i = 0; i < _cursors.Length - 1; i++)
			{
				_cursors[i+1] = Instantiate(PowerupOverlay.CursorTemplate, PowerupOverlay.transform);
			}
			_initialised = true;
		}
		// Alpha change per second, faster than the quantum gadget's 2; its sign flips at the alpha
		// bounds.
		_cursorFadeRate = 5f;

		ResetCursors();
	}

	public override void HandleInput()
	{
		if (_isEquipped)
		{
			foreach (var cursor in _cursors)
			{
				cursor.color = new Color(_cursors[0].color.r, _cursors[0].color.g, _cursors[0].color.b, _cursors[0].color.a + _cursorFadeRate * Time.unscaledDeltaTime);
				if (_cursors[0].color.a > 0.6f || _cursors[0].color.a <= 0f)
				{
					_cursorFadeRate *= -1f;
					_cursors[0].color = new Color(_cursors[0].color.r, _cursors[0].color.g, _cursors[0].color.b, _cursors[0].color.a + _cursorFadeRate * Time.unscaledDeltaTime);
				}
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
					var shield = hit.transform.gameObject.GetComponent<EnemyShield>();
					if (shield != null)
					{
						shield.AddDamage(1);
					}
					else
					{
						var tile = hit.transform.gameObject.GetComponent<SwapTile>();
						if ( tile != null )
						{
							// Captured before the clicked tile is added; true marks this as the
							// first click.
							var activateNow = _stage.SelectedTiles.Count == 0;
										
							// A shielded tile is only damaged, not selected, but on a later click
							// the existing selection is still resolved below.
							if (tile.IsShieldSet())
							{
								int damage = (_addonFlags & AddonType.Smasher) != 0 && IsEquipped ? 3 : 1;
								tile.AddShieldDamage(damage);
							}
							else
							{
								var matchPositions = new System.Collections.Generic.List<Vector2>();
								tile.IsSelected = true;
								if (!_stage.SelectedTiles.Contains(tile))
								{
									_stage.SelectedTiles.Add(tile);
								}

								for (var x = 0; x < _stage.columns; x++)
								{
									for (var y = 0; y < _stage.rows; y++)
									{
										// Matches are only flagged and marked; a second click on
										// one of them is what adds it to the selection.
										if (_stage.Tiles[x, y] != null
											 && !_stage.SelectedTiles.Contains(_stage.Tiles[x, y])
											 && _stage.Tiles[x, y].Id == tile.Id
											 && _stage.Tiles[x, y].PartIndex != tile.PartIndex)
										{
											_stage.Tiles[x, y].IsEffect = true;
											matchPositions.Add(_stage.Tiles[x, y].transform.position.xy());
										}
									}
								}
								
								if (matchPositions.Count > 0)
								{
									SetCursorPositions(matchPositions);	
								}
							}

							if (!activateNow)
							{
								// clear overlaps
								var cleaned = new System.Collections.Generic.List<SwapTile>();
								for (var i = 0; i < _stage.SelectedTiles.Count; i++)
								{
									for (var j = 0; j < _stage.SelectedTiles.Count; j++)
									{
										if ( i == j )
										{
											continue;
										}
										// Pairs each tile with the first complementary tile found,
										// nulling both; unpaired tiles are deselected below.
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
									_stage.SwitchSubState((int)StageSubState.Match);
									PostMatchUpdate();
										
									_stats.IncrementStat(UserStatId.equip_scanner_used, UserStatScope.round, 1);
								}
								else
								{
									PostMatchFailedUpdate();
								}

								// Clears every effect flag set by the first click, whatever the
								// outcome.
								for (var x = 0; x < _stage.columns; x++)
								{
									for (var y = 0; y < _stage.rows; y++)
									{
										if (_stage.Tiles[x, y])
										{
											_stage.Tiles[x, y].IsEffect = false;
										}
									}
								}
	
								ResetCursors();
							}
						}
					}
				}
			}
		}
		else
		{
			// Runs on every call while unequipped, so flags set before unequipping do not linger.
			for (var x = 0; x < _stage.columns; x++)
			{
				for (var y = 0; y < _stage.rows; y++)
				{
					if (_stage.Tiles[x, y])
					{
						_stage.Tiles[x, y].IsEffect = false;
					}
				}
			}
			base.HandleInput();
		}
	}
	
	private void SetCursorPositions(System.Collections.Generic.List<Vector2> positions)
	{
		// Only the first 18 positions get a cursor.
		for (var i = 0; i < _cursors.Length; i++)
		{
			if (i < positions.Count)
			{
				// Yellow at 0.4 alpha; the pulse keeps this hue because it copies cursor 0's
				// colour.
				_cursors[i].color = new Color(1f, 1f, 0f, 0.4f);
				var t = _cursors[i].transform;
				t.position = new Vector3(positions[i].x, positions[i].y, 0);
				t.gameObject.SetActive(true);
			}
			else
			{
				var t = _cursors[i].transform;
				t.gameObject.SetActive(false);
			}
		}
	}

	private void ResetCursors()
	{
		foreach (var cursor in _cursors)
		{
			cursor.gameObject.SetActive(false);
		}
	}
}
