/*
 * Base for short-lived bonus popups. Start caches the renderer and the child text, sets a
 * half-second lifetime and calls the subclass's UpdateBonus once to apply the reward and fill the
 * text. Update counts the lifetime down and destroys the object when it reaches zero.
 */
using UnityEngine;
using TMPro;

public abstract class BonusTile : MonoBehaviour
{
    protected float _duration;
    protected SpriteRenderer _renderer;
    protected TextMeshPro _textMesh;

    float _scaleIncrement;
    float _positionIncrement;
    float _alphaDecrement;

    public UserInventory Inventory;
    public UserStats Stats;

    protected abstract void UpdateBonus();

    // Start is called before the first frame update
    void Start()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _textMesh = GetComponentInChildren<TextMeshPro>();

        _duration = 0.5f;

        float incrementTo = 3f;

        float startSprite = incrementTo - transform.localScale.x;

        float widthSprite = _renderer.bounds.size.x;
        float marginSprite = (widthSprite * (incrementTo / transform.localScale.x) - widthSprite) / 2f;

        _scaleIncrement = startSprite / _duration;
        _positionIncrement = marginSprite / _duration;
        _alphaDecrement = 1f / _duration;

        // UpdateBonus runs only after _renderer and _textMesh are cached, since subclasses write
        // to both.
        UpdateBonus();
    }

    // Update is called once per frame
    void Update()
    {
        _duration -= Time.deltaTime;

        if (_duration <= 0f)
            Destroy(gameObject);
    }
}
