/*
 * Plays a half-second completion effect that grows the object's x and y scale and fades its sprite
 * each frame, then destroys the object. Start picks the rates so that the scale reaches 2 and the
 * alpha falls by 1 as the lifetime ends.
 */
using UnityEngine;

public class CompleteTile : MonoBehaviour
{
    float _duration;
    float _scaleIncrement;
    float _positionIncrement;
    float _alphaDecrement;

    SpriteRenderer _renderer;

    // Start is called before the first frame update
    void Start()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _duration = 0.5f;

        float incrementTo = 2f;

        float startSprite = incrementTo - transform.localScale.x;

        float widthSprite = _renderer.bounds.size.x;
        float marginSprite = (widthSprite * (incrementTo/transform.localScale.x) - widthSprite) / 2f;

        // Example: from scale 1 the rate is (2 - 1) / 0.5 = 2 scale units per second, and alpha
        // drops 1 / 0.5 = 2 per second.
        _scaleIncrement = startSprite / _duration;
        _positionIncrement = marginSprite / _duration;
        _alphaDecrement = 1f/_duration;
    }

    // Update is called once per frame
    void Update()
    {
        transform.localScale += new Vector3(_scaleIncrement*Time.deltaTime, _scaleIncrement * Time.deltaTime, 0f);

        // factor in opacity
        _renderer.color -= new Color(0f, 0f, 0f, _alphaDecrement*Time.deltaTime);
        _duration -= Time.deltaTime;

        if (_duration <= 0f)
            Destroy(gameObject);
    }
}
