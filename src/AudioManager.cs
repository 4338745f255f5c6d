/*
 * Plays sound effects and background music through two AudioSources. PlaySFX sets the pitch on
 * _sfx and fires a one-shot. The music is started or stopped by a coroutine that fades
 * _background's volume over _fadeTime, or jumps at once when no fade is asked for.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the sound effects and the background music on its audio sources.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioSource _sfx;
    public AudioSource _background;
    public AudioClip _genericTap;
    public float _fadeTime = 1f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void PlaySFX(AudioClip _clip)
    {
        PlaySFX(_clip, 1f, 1f);
    }

    public void PlaySFX(AudioClip _clip, float _volume, float _pitch)
    {
        _sfx.pitch = _pitch;
        _sfx.PlayOneShot(_clip, _volume);
    }

    public void PlayGenericTap()
    {
        PlaySFX(_genericTap);
    }

    public void StopBackground(bool _fade)
    {
        StartCoroutine(FadeBackground(0f, _fade));
    }

    public void PlayBackground(bool _fade)
    {
        StartCoroutine(FadeBackground(1f, _fade));
    }

    IEnumerator FadeBackground(float _to, bool _fade)
    {
        if (_to > 0)
            _background.Play();

        float _from = _background.volume;
        // The fade starts from whatever volume the source has now: with _fadeTime 1, stopping from
        // 0.4 gives 0.2 after half a second. With _fade false the loop never runs and the volume
        // jumps straight to its target.
        for (float t = 0; _fade && t < _fadeTime; t += Time.deltaTime)
        {
            _background.volume = Mathf.Lerp(_from, _to, t / _fadeTime);
            yield return null;
        }
        _background.volume = _to;

        if (_to == 0)
            _background.Stop();
    }
}
