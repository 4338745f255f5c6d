/*
 * Counts a freeze down frame by frame. Freeze sets the timer and the flag, and Update takes each
 * frame's time off the timer until it reaches zero, which clears the flag.
 */
using UnityEngine;

/// <summary>
/// The rising foam; a freeze holds it for a while.
/// </summary>
public class FoamScript : MonoBehaviour
{
    public static FoamScript Instance;
    public bool _frozen;
    float _frozenTime;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Update()
    {
        if (!_frozen)
            return;

        _frozenTime -= Time.deltaTime;
        if (_frozenTime <= 0)
        {
            _frozen = false;
            Debug.Log("[Foam] Thawed");
        }
    }

    public void Freeze(int _seconds)
    {
        Debug.Log("[Foam] Frozen for; " + _seconds);
        // A new freeze replaces any time left instead of adding to it. Zero or negative seconds
        // thaw on the next frame.
        _frozenTime = _seconds;
        _frozen = true;
    }
}
