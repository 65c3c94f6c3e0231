/*
 * On a left click while the gadget is not equipped, casts a ray at the cursor's world position,
 * deals 5 damage to any EnemyShield there, then toggles a SwapTile there in the stage's shared
 * SelectedTiles list. Two selected tiles with equal Id and different PartIndex switch the stage to
 * the Match sub-state; any other pair is deselected and cleared.
 */
using UnityEngine;

namespace Assets.Script.Stage.Gadgets
{
	public class SmasherGadget : BaseGadget
	{
		public override void HandleInput()
		{
			if (!_isEquipped)
			{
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
							shield.AddDamage(5);
						}
					}
					
					// send raycast
					hit = Physics2D.Raycast(mouse2D, Vector2.zero, 0f);
					if ( hit )
					{
						var tile = hit.transform.gameObject.GetComponent<SwapTile>();
						if ( tile != null)
						{
							// Clicking a tile that is already selected cancels the whole
							// selection.
							if (!_stage.SelectedTiles.Contains(tile))
							{
								_stage.SelectedTiles.Add(tile);
								if (_stage.SelectedTiles.Count < 2)
								{
									tile.IsSelected = true;
								}
							}
							else
							{
								foreach (var t in _stage.SelectedTiles)
								{
									t.IsSelected = false;
								}
								_stage.SelectedTiles.Clear();
							}

							if (_stage.SelectedTiles.Count > 1)
							{
								if (_stage.SelectedTiles[0].Id == _stage.SelectedTiles[1].Id
								    && _stage.SelectedTiles[0].PartIndex != _stage.SelectedTiles[1].PartIndex)
								{
									_stage.SwitchSubState((int)StageSubState.Match);
								}
								else
								{
									foreach (var t in _stage.SelectedTiles)
									{
										t.IsSelected = false;
									}
									_stage.SelectedTiles.Clear();
								}
							}
						}
					}
				}
			}
		}

		public override void Setup()
		{
		}

		public override bool CanEquip => false; // this can never be an equipment
	}
}
