/*
 * Shows a progress marker that turns in 45-degree steps and shifts from red to yellow as progress
 * goes from 0 to 1, and hides above 1. FrameDuration only stores a value, and Reset stores it and
 * clears the rotation. Set depends on the renderer cached in Start.
 */
using UnityEngine;

public class EnemySwapper : MonoBehaviour
{
    SpriteRenderer _renderer;

    float _frameDuration;

    public float FrameDuration
    {
        get
        {
            return _frameDuration;
        }

        set
        {
            _frameDuration = value;
        }
    }

    public void Reset(float duration)
    {
        _frameDuration = duration;

        transform.rotation = Quaternion.identity;
    }

    // Start is called before the first frame update
    void Start()
    {
        _renderer = GetComponent<SpriteRenderer>();
    }

    public void Set(float progress)
    {
        if (progress <= 1f)
        {
            _renderer.enabled = true;

            // Example: progress 0.3 gives (int)2.4 = 2 steps, or 90 degrees, applied clockwise as
            // 270.
            float degrees = (int)(progress * 360f / 45f) * 45f;
            _renderer.color = Color.Lerp(Color.red, Color.yellow, progress);
            transform.rotation = Quaternion.Euler(0f, 0f, 360f - degrees);
        }
        else
        {
            _renderer.enabled = false;
            
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
