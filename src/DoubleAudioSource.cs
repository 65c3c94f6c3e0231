/*
 * Plays music or effects through two AudioSources on its own object, fading the playing one out
 * while the other fades in with the new clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoubleAudioSource : MonoBehaviour
{
    private AudioSource _current;
    private AudioSource _next;
    private Coroutine _fade;

    public float pitch
    {
        get { return _current.pitch; }
        set
        {
            _current.pitch = value;
            _next.pitch = value;
        }
    }

    void Awake()
    {
        var sources = new List<AudioSource>(GetComponents<AudioSource>());
        while (sources.Count < 2)
        {
            sources.Add(gameObject.AddComponent<AudioSource>());
        }
        _current = sources[0];
        _next = sources[1];
    }

    /// <summary>
    /// Fades to the clip after the delay, taking over from a fade still under way. With
    /// forceRestart false, a clip that is already playing goes on as it is.
    /// </summary>
    public void CrossFade(AudioClip clip, float maxVolume, float fadingTime, float delay = 0, bool forceRestart = true)
    {
        if (!forceRestart && _current.isPlaying && _current.clip == clip)
        {
            return;
        }
        if (_fade != null)
        {
            StopCoroutine(_fade);
        }
        _fade = StartCoroutine(Fade(clip, maxVolume, fadingTime, delay));
    }

    private IEnumerator Fade(AudioClip clip, float maxVolume, float fadingTime, float delay)
    {
        while (delay > 0)
        {
            delay -= Time.unscaledDeltaTime;
            yield return null;
        }

        var fadingOut = _current;
        var fadingIn = _next;
        _current = fadingIn;
        _next = fadingOut;

        fadingIn.clip = clip;
        fadingIn.volume = 0;
        fadingIn.Play();

        var startVolume = fadingOut.volume;
        var elapsed = 0f;
        while (elapsed < fadingTime)
        {
            elapsed += Time.unscaledDeltaTime;
            var progress = Mathf.Clamp(elapsed / fadingTime, 0, 1);
            fadingIn.volume = Mathf.Lerp(0, maxVolume, progress);
            fadingOut.volume = Mathf.Lerp(startVolume, 0, progress);
            yield return null;
        }

        fadingIn.volume = maxVolume;
        fadingOut.volume = 0;
        fadingOut.Stop();
    }
}
