/*
 * SetAudio crossfades its clip once each time Set is switched on, then clears the flag.
 * TitleDisplay cycles through its child objects, showing one at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetAudio : MonoBehaviour
{
    public DoubleAudioSource source;
    public AudioClip clip;
    public bool Set;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Set)
        {
            source.CrossFade(clip, 1f, 0.50f, 0, false);
            Set = false;
        }
    }
}

public class TitleDisplay : MonoBehaviour
{
    List<GameObject> _titleSlides;
    GameObject _currentSlide;

    int _currentSlideIndex;
    float _slideDuration;

    public float slideSpeed;

    // Start is called before the first frame update
    void Start()
    {
        _titleSlides = new List<GameObject>();

        foreach (Transform slide in transform)
        {
            _titleSlides.Add(slide.gameObject);
            slide.gameObject.SetActive(false);
        }

        // Needs at least one child, since slide 0 is shown first.
        _currentSlide = _titleSlides[0];
        _currentSlide.SetActive(true);

        _currentSlideIndex = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the slides moving while the game's time scale is 0.
        _slideDuration += Time.unscaledDeltaTime;

        if (_slideDuration > slideSpeed)
        {
            _slideDuration = 0;
            _currentSlide.SetActive(false);
            // Wraps to the first slide after the last, so with three slides the order is 0, 1, 2,
            // 0.
            _currentSlideIndex = _currentSlideIndex < _titleSlides.Count - 1 ? _currentSlideIndex + 1 : 0;
            _currentSlide = _titleSlides[_currentSlideIndex];
            _currentSlide.SetActive(true);
        }
    }
}
