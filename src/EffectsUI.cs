using System.Collections;
using UnityEngine;

/// <summary>
/// UI effects: the result score counting up, and collected power-ups flying to their button.
/// </summary>
public class EffectsUI : MonoBehaviour
{
    public static EffectsUI Instance;
    public float _tickTime = 1f;
    public float _flyTime = 0.75f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void TickScore(int _score)
    {
        StartCoroutine(Co_TickScore(_score));
    }

    IEnumerator Co_TickScore(int _score)
    {
        for (float t = 0; t < _tickTime; t += Time.deltaTime)
        {
            CommonUI.Instance._resultText.text = Mathf.RoundToInt(_score * t / _tickTime).ToString();
            yield return null;
        }
        CommonUI.Instance._resultText.text = _score.ToString();
    }

    /// <summary>
    /// A copy of the icon flies to the target, then is removed.
    /// </summary>
    public void CollectPowerup(GameObject _icon, Transform _target)
    {
        GameObject _copy = Instantiate(_icon, transform);
        _copy.transform.position = _icon.transform.position;
        iTween.MoveTo(_copy, iTween.Hash("position", _target.position, "time", _flyTime));
        StartCoroutine(Co_Remove(_copy, _flyTime));
    }

    IEnumerator Co_Remove(GameObject _copy, float _delay)
    {
        yield return new WaitForSeconds(_delay);
        Destroy(_copy);
    }
}
