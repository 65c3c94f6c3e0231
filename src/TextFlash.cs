/*
 * Blinks a UI Text by toggling its visibility whenever accumulated frame time exceeds flashDelay
 * seconds.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class TextFlash : MonoBehaviour
{
    public float flashDelay;

    private UnityEngine.UI.Text _text;
    private float _currentFlashDelay;

    private void Start()
    {
        _text = GetComponent<UnityEngine.UI.Text>();
    }

    private void Update()
    {
        _currentFlashDelay += Time.deltaTime;

        if (_currentFlashDelay > flashDelay)
        {
            // Resetting to zero discards any time past flashDelay, so each interval runs a little
            // longer than flashDelay.
            _currentFlashDelay = 0;
            _text.enabled = !_text.enabled;
        }
    }
}
