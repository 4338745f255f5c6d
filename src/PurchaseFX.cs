/*
 * Animates the consumer bar's gummy or lives text from the old total to the new one. It reads the
 * new total from PlayerManager, so the purchase must already be applied.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts the consumer bar's numbers up to their new totals after a purchase.
/// </summary>
public class PurchaseFX : MonoBehaviour
{
    public static PurchaseFX Instance;
    public float _countTime = 1f;

    bool _gummyAnimating;
    bool _livesAnimating;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void AddGummies(int _amount)
    {
        int _total = PlayerManager.Instance.Gummies;
        // The total already includes the purchase, so the count starts below it: a total of 120
        // with 50 added counts from 70 to 120.
        StartCoroutine(CountUp(CommonUI.Instance._consumerGummies, _total - _amount, _total, string.Empty, true));
    }

    public void AddLives(int _amount)
    {
        int _total = PlayerManager.Instance.Lives;
        StartCoroutine(CountUp(CommonUI.Instance._consumerLives, _total - _amount, _total, "/" + GlobalController.livesMaximum, false));
    }

    public bool IsGummyAnimating()
    {
        return _gummyAnimating;
    }

    public bool IsLivesAnimating()
    {
        return _livesAnimating;
    }

    IEnumerator CountUp(Text _text, int _from, int _to, string _suffix, bool _gummies)
    {
        if (_gummies) _gummyAnimating = true; else _livesAnimating = true;

        for (float t = 0; t < _countTime; t += Time.deltaTime)
        {
            // The text shows the rounded point between the two totals, e.g. halfway through a
            // count from 70 to 120 it reads 95.
            _text.text = Mathf.RoundToInt(Mathf.Lerp(_from, _to, t / _countTime)) + _suffix;
            yield return null;
        }
        // The loop stops short of the full time, and with _countTime at zero or less it never
        // runs, so the exact total is set here.
        _text.text = _to + _suffix;

        if (_gummies) _gummyAnimating = false; else _livesAnimating = false;
    }
}
