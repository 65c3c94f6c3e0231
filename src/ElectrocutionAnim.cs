/*
 * Covers each occupied board tile with a cloned electrocution animation, then removes the clones
 * later. StartCharacterFry walks the stage's tile grid and parents each clone under the scene
 * object named Animations. It copies the tile's sprite onto the clone, damages and hides the tile,
 * and records the clone. EndCharacterFry destroys every recorded clone. Start must run first,
 * because it finds that parent and creates the list.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ElectrocutionAnim : DeathAnimBase {
    private GameObject _deathAnimationsParent;
    private List<GameObject> _runningCharacterAnimations;

    public Animator characterAnimationTemplate;
    public Sprite headCharacterSprite;
    public Sprite bodyCharacterSprite;

    public void SetTextDrawOrder(TextMeshPro text) {
        var textMeshRenderer = text.GetComponent<MeshRenderer>();
        // Order 100 draws the text above sprites with lower sorting orders on the same layer.
        textMeshRenderer.sortingOrder = 100;
    }

    public void SelfDestruct() {
        Destroy(gameObject);
    }

    public void StartCharacterFry() {
        // With no stage assigned, nothing is spawned and the list stays empty.
        if (stage != null) {
            SwapTile tile;

            var tilesPlacements = stage.Tiles;
            var x = tilesPlacements.GetLength(0);
            var y = tilesPlacements.GetLength(1);
            for (var i = 0; i < x; i++) {
                for (var j = 0; j < y; j++) {
                    tile = tilesPlacements[i, j];
                    if (tile != null) {
                        var characterAnimation = Instantiate(characterAnimationTemplate, new Vector3(tile.transform.position.x, tile.transform.position.y), Quaternion.identity, _deathAnimationsParent.transform);
                        var headSprite = characterAnimation.transform.Find("test_head").GetComponent<SpriteRenderer>();
                        var bodySprite = characterAnimation.transform.Find("Lightning_head1").GetComponent<SpriteRenderer>();
                        headSprite.sprite = tile.Renderer.sprite;
                        // Part index 0 gets the head overlay, and every other index gets the body
                        // overlay.
                        bodySprite.sprite = tile.PartIndex == 0 ? headCharacterSprite : bodyCharacterSprite;
                        tile.AddShieldDamage(10);
                        // Hiding the tile leaves only the clone visible at that spot.
                        tile.gameObject.SetActive(false);
                        characterAnimation.Play("Character_Death");
                        _runningCharacterAnimations.Add(characterAnimation.gameObject);
                    }
                }
            }
        }
    }

    public void EndCharacterFry() {
        for (var i = _runningCharacterAnimations.Count - 1; i >= 0; i--) {
            Destroy(_runningCharacterAnimations[i]);
        }
        // Destroyed objects vanish at frame end, and clearing the list stops a second call from
        // destroying them again.
        _runningCharacterAnimations.Clear();
    }

    private void Start() {
        _deathAnimationsParent = GameObject.Find("Animations");
        _runningCharacterAnimations = new List<GameObject>();
    }

    private void Update() {

    }
}
