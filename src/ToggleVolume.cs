/*
 * Binds a UI Toggle to game sound: Start reads a saved flag (1 means sound on, default 1),
 * collects the audio sources, and on each toggle change mutes or unmutes them, shows offImage when
 * off, and saves the new state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleVolume : MonoBehaviour
{
    public Image offImage;
    public AudioSource[] audioSources;
    private Toggle _toggle;
    private List<AudioSource> _audioSources;

    // Start is called before the first frame update
    void Start()
    {
        var soundOn = PlayerPrefs.GetInt("prefs_audio_mute", 1);

        _audioSources = new List<AudioSource>();
        foreach (var audioSource in audioSources)
        {
            // Takes every AudioSource on each listed source's GameObject, so siblings on the same
            // object are muted too.
            _audioSources.AddRange(audioSource.gameObject.GetComponents<AudioSource>());
        }

        _toggle = GetComponent<Toggle>();
        _toggle.isOn = soundOn == 1;
        _toggle.onValueChanged.AddListener((value) =>
        {
            offImage.gameObject.SetActive(!value);
            foreach (var audioSource in _audioSources)
            {
                audioSource.mute = !value;
            }
            PlayerPrefs.SetInt("prefs_audio_mute", value ? 1 : 0);
        });
        // The listener was attached after isOn was set, so this call applies the saved state once
        // at startup.
        _toggle.onValueChanged.Invoke(_toggle.isOn);

    }

}
