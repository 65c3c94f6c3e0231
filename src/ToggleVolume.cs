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
        var muted = PlayerPrefs.GetInt("prefs_audio_mute", 1);

        _audioSources = new List<AudioSource>();
        foreach (var audioSource in audioSources)
        {
            _audioSources.AddRange(audioSource.gameObject.GetComponents<AudioSource>());
        }

        _toggle = GetComponent<Toggle>();
        _toggle.isOn = muted == 1 ? true : false;
        _toggle.onValueChanged.AddListener((value) =>
        {
            offImage.gameObject.SetActive(!value);
            foreach (var _audioSource in _audioSources)
            {
                _audioSource.mute = !value;
            }
            PlayerPrefs.SetInt("prefs_audio_mute", value ? 1 : 0);
        });
        _toggle.onValueChanged.Invoke(_toggle.isOn);

    }

}
