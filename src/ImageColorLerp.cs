/*
 * Ping-pongs an Image's color between startColor and endColor, taking duration seconds of scaled
 * time for each leg before reversing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ImageColorLerp : MonoBehaviour
{
    private Image _fill;
    private float _currentDuration;
    private bool _rightToLeft;

    public float duration;
    public Color startColor;
    public Color endColor;

    private void Start()
    {
        _fill = GetComponent<Image>();
        _currentDuration = 0f;
    }

    private void Update()
    {
        _currentDuration += Time.deltaTime;

        if (!_rightToLeft)
        {
            if (_currentDuration < duration)
            {

                // The blend is the fraction of the leg elapsed. With duration 2, at 0.5 seconds
                // the color is a quarter of the way to endColor.
                _fill.color = Color.Lerp(startColor, endColor, _currentDuration / duration);
            }
            else
            {
                // The frame that reverses only resets the timer and leaves the color unchanged.
                // With a duration of 0 or less, every frame reverses and the color is never set.
                _rightToLeft = true;
                _currentDuration = 0f;
            }
        }
        else
        {
            if (_currentDuration < duration)
            {

                _fill.color = Color.Lerp(endColor, startColor, _currentDuration / duration);
            }
            else
            {
                _rightToLeft = false;
                _currentDuration = 0f;
            }
        }
    }
}
