/*
 * Drives level-wide effects. The shockwave and rainbow objects are only moved and activated here.
 * A camera quake runs as a coroutine that jitters Camera.main for _quakeTime seconds.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Level-wide effects: their objects, and camera shakes.
/// </summary>
public class EffectsManager : MonoBehaviour
{
    public static EffectsManager Instance;

    public GameObject _shockwave;
    public GameObject _rainbow;
    public float _quakeStrength = 0.3f;
    public float _quakeTime = 0.4f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void StrawberryShockwave(Vector3 _position)
    {
        _shockwave.transform.position = _position;
        _shockwave.SetActive(true);
    }

    public void CheekyRainbow()
    {
        _rainbow.SetActive(true);
    }

    public void QuakeHard()
    {
        StartCoroutine(Quake());
    }

    /// <summary>
    /// Shakes the camera around where it stood, then puts it back.
    /// </summary>
    IEnumerator Quake()
    {
        Transform _camera = Camera.main.transform;
        Vector3 _home = _camera.localPosition;
        for (float t = 0; t < _quakeTime; t += Time.deltaTime)
        {
            // Each frame's offset is drawn fresh around the saved position, not the previous one,
            // so the shake never drifts. With strength 0.3, x and y stay within 0.3 of home and z
            // is untouched.
            _camera.localPosition = _home + new Vector3(Random.Range(-_quakeStrength, _quakeStrength), Random.Range(-_quakeStrength, _quakeStrength), 0);
            yield return null;
        }
        _camera.localPosition = _home;
    }
}
