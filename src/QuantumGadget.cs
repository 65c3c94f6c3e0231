/*
 * While equipped, a first left click adds every unshielded board tile with the clicked tile's Id
 * and PartIndex to the stage's SelectedTiles, damaging shielded ones instead, and marks each with
 * a pulsing cursor. A second click adds its own group, then the selection is cut down to
 * complementary pairs; if a pair survives, the stage enters Match and a coroutine expands and
 * fades cyan copies over the recorded positions. Setup restyles the shared PowerupOverlay cursor
 * template and, on first call, pools 18 cursors with the template as the first.
 */
using System.Collections;
using UnityEngine;

public class QuantumGadget : BaseGadget
{
	public Sprite selectorSprite;
	private bool _initialised;
	private float _cursorFadeRate;
	private SpriteRenderer[] _cursors;
	/// <summary>
	/// Filled across both clicks and passed by reference to MatchEffect, which clears it when done;
	/// cleared here instead when no pair forms.
	/// </summary>
	private System.Collections.Generic.List<Vector2> _initialSelectionPositions;
	
	public override void Setup()
	{
		if (!_initialised)
		{
			_initialSelectionPositions = new System.Collections.Generic.List<Vector2>();
			PowerupOverlay.CursorTemplate.sprite = selectorSprite;
			PowerupOverlay.CursorTemplate.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
			PowerupOverlay.CursorTemplate.color = Color.cyan;
			// The template itself becomes cursor 0, so the pool holds 18 renderers from 17 clones.
			_cursors = new SpriteRenderer[18];
			_cursors[0] = PowerupOverlay.CursorTemplate;
			for (var i = 0; i < _cursors.Length - 1; i++)
			{
				_cursors[i+1] = Instantiate(PowerupOverlay.CursorTemplate, PowerupOverlay.transform);
			}
			_initialised = true;
		}
		
		// Alpha change per second; its sign flips at the bounds so the cursors pulse.
		_cursorFadeRate = 2f;
		
		ResetCursors();
	}

	public override void HandleInput()
	{
		if (_isEquipped)
		{
			// fade out highlights 
			foreach (var cursor in _cursors)
			{
				// Unscaled time keeps the pulse running even when timeScale is 0; cursor 0's alpha
				// alone decides when the direction reverses, past 0.6 or at 0.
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
					var tile = hit.transform.gameObject.GetComponent<SwapTile>();
					if ( tile != null )
					{
						// True on the first click; only then are the found tiles shown as
						// selected.
						var activateNow = _stage.SelectedTiles.Count == 0;
						var matchPositions = new System.Collections.Generic.List<Vector2>();
						for (var x = 0; x < _stage.columns; x++)
						{
							for (var y = 0; y < _stage.rows; y++)
							{
								// Already-selected tiles are skipped, so the second click adds
								// only new ones; the clicked tile matches itself and is included
								// unless shielded or already selected.
								if (_stage.Tiles[x, y] != null
									 && !_stage.SelectedTiles.Contains(_stage.Tiles[x, y])
									 && _stage.Tiles[x, y].Id == tile.Id
									 && _stage.Tiles[x, y].PartIndex == tile.PartIndex)
								{
									if (_stage.Tiles[x, y].IsShieldSet())
									{
										int damage = (_addonFlags & AddonType.Smasher) != 0 && IsEquipped ? 3 : 1;
										_stage.Tiles[x, y].AddShieldDamage(damage);
									}
									else
									{
										_stage.SelectedTiles.Add(_stage.Tiles[x,y]);
										if ( activateNow )
										{
											_stage.Tiles[x, y].IsSelected = true;
										}
										matchPositions.Add(_stage.Tiles[x, y].transform.position);
										_initialSelectionPositions.Add(_stage.Tiles[x,y].transform.position);
									}
								}
							}
						}

						if (matchPositions.Count > 0)
						{
							SetCursorPositions(matchPositions);	
						}
						// A first click only gathers; the second resolves both groups together.
						if ( !activateNow )
						{
							// clear overlaps
							var cleaned = new System.Collections.Generic.List<SwapTile>();
							// Same pairing as the other gadgets, but both paired positions are
							// also appended to the effect list.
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
										_initialSelectionPositions.Add(_stage.SelectedTiles[i].transform.position);
										_initialSelectionPositions.Add(_stage.SelectedTiles[j].transform.position);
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
										
								_stats.IncrementStat(UserStatId.equip_quantum_used, UserStatScope.round, 1);
										
								StartCoroutine(MatchEffect(_initialSelectionPositions));
							}
							else
							{
								PostMatchFailedUpdate();	
								_initialSelectionPositions.Clear();
							}
							
							// Cursors are hidden after every second click, matched or not.
							ResetCursors();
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
	
	private void SetCursorPositions(System.Collections.Generic.List<Vector2> positions)
	{
		// Positions beyond the 18 pooled cursors get no marker; unused cursors are hidden.
		for (var i = 0; i < _cursors.Length; i++)
		{
			if (i < positions.Count)
			{
				_cursors[i].color = new Color(0f, 1f, 1f, 0.4f);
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

	/// <summary>
	/// Clones the template at each position, then each frame lowers alpha by 2.5 per unscaled
	/// second and widens by a tenth of that rate, so a clone starting at alpha 1 lasts about 0.4
	/// seconds and grows about 0.1; the loop ends when the first clone's alpha reaches 0.
	/// </summary>
	private IEnumerator MatchEffect(System.Collections.Generic.List<Vector2> positions)
	{
		var quantums = new System.Collections.Generic.List<SpriteRenderer>();
		foreach (var pos in positions)
		{
			var quantum = Instantiate(PowerupOverlay.CursorTemplate, pos, Quaternion.identity, PowerupOverlay.transform);
			quantum.gameObject.SetActive(true);
			quantum.color = Color.cyan;
			quantums.Add(quantum);
		}

		var rate = 2.5f;
		
		if ( !gameObject.activeSelf )
		{
			foreach (var t in quantums)
			{
				Destroy(t.gameObject);
			}		
		}
		
		yield return null;
		while (quantums[0].color.a > 0)
		{
			var scaleRate = Time.unscaledDeltaTime * (rate/10f);
			foreach ( var t in quantums )
			{
				t.color = new Color(0f, 1f, 1f, t.color.a - Time.unscaledDeltaTime * rate);
				t.transform.localScale += new Vector3(scaleRate, scaleRate, 1f);
			}
			
			if ( !gameObject.activeSelf )
			{
				foreach (var t in quantums)
				{
					Destroy(t.gameObject);
				}		
			}
			
			yield return null;
		}

		foreach (var t in quantums)
		{
			Destroy(t.gameObject);
		}
		
		// Clears the caller's list so the next selection starts empty.
		positions.Clear();
		
		yield return null;
	}
}
