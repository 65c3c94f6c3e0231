/*
 * Plays a sprite animation by swapping the SpriteRenderer's sprite each time a countdown of speed
 * seconds runs out in Update. Start fixes the interval and the first sprite. With loop set, the
 * frames wrap back to the first; otherwise playback stops and the last sprite stays shown.
 * SetupFrame can run before Start and shows frame zero.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class AnimTile : MonoBehaviour
{
    SpriteRenderer _renderer;
    float _frameTime;
    int _currentFrame;
    bool _isFinished;

    public Sprite[] animationFrames;
    public float speed;
    public bool loop;
    public bool jitter;

    // Start is called before the first frame update
    void Start()
    {
        
        // Jitter adds 0.01 to 0.2 seconds to the interval, so copies with the same speed drift
        // apart.
        speed = speed + (jitter? UnityEngine.Random.Range(0.01f, 0.2f):0f);
        _renderer = GetComponent<SpriteRenderer>();
        _frameTime = speed;

        // With no frames the animation counts as finished, so Update never indexes the empty
        // array.
        if (animationFrames.Length > 0)
        {
            _renderer.sprite = jitter?animationFrames[UnityEngine.Random.Range(0, animationFrames.Length)]:animationFrames[0];
        }
        else
        {
            _isFinished = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!_isFinished)
        {
            _frameTime -= Time.deltaTime;

            if (_frameTime <= 0f)
            {
                _frameTime = speed;

                _currentFrame++;

                if (_currentFrame >= animationFrames.Length)
                {
                    if (loop)
                    {
                        _currentFrame = 0;
                    }
                    else
                    {
                        _isFinished = true;
                    }
                }

                if (_currentFrame < animationFrames.Length)
                {
                    _renderer.sprite = animationFrames[_currentFrame];
                }
            }
        }
    }

    // Force the frame to the first frame.
    public void SetupFrame()
    {
        if (!_renderer)
        {
            _renderer = GetComponent<SpriteRenderer>();
        }
        _renderer.sprite = animationFrames[0];
    }




}
