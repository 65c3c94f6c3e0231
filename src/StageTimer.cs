/*
 * Counts down a stage clock shown as TextMeshPro text. It starts paused at 20 seconds. Play and
 * Pause switch the countdown on and off, and Set reloads the seconds and zeroes the elapsed count.
 * The elapsed count keeps rising while the timer runs, even after the display reaches zero.
 */
using UnityEngine;
using TMPro;

public class StageTimer : MonoBehaviour
{
    public float Seconds;

    /// <summary>
    /// Gets the elapsed time, in seconds, since the reset.
    /// </summary>
    /// <returns>The elapsed.</returns>
    public float Elapsed { get { return _elapsed; } }

    /// <summary>
    /// Gets and sets the color of the timer text.
    /// </summary>
    public Color TextColor { get { return _textGo.color; } set { _textGo.color = value;  } }

    private float _elapsed;
    private TextMeshPro _textGo;
    private bool _isPaused = true;

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    void Start()
    {
        _textGo = GetComponent<TextMeshPro>();
        if (!_textGo)
        {
            _textGo = GetComponent<TextMeshPro>();
        }

        // Start overwrites any value set in the inspector, or by a Set call made before Start.
        Seconds = 20f; 
        _textGo.text = string.Format("{0:0.00}", Seconds);
    }

    void Update()
    {
        if (!_isPaused)
        {
            // The display stops at 0 and never exceeds 60.
            Seconds = Mathf.Clamp(Seconds - Time.deltaTime, 0, 60);
            // The 00.00 format pads the whole part, so 5.5 shows as "05.50".
            _textGo.text = string.Format("{0:00.00}", Seconds);
            _elapsed += Time.deltaTime;
        }
    }

    public void Pause()
    {
        _isPaused = true;
    }

    public void Play()
    {
        _isPaused = false;
    }

    public bool IsPaused()
    {
        return _isPaused;
    }

    public void Set(float seconds = 20)
    {
        Seconds = seconds;
        _elapsed = 0;
    }
}
