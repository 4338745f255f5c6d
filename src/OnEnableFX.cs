using System.Collections;
using UnityEngine;

/// <summary>
/// Pops its object in each time it is enabled; with _useQuake the camera shakes as it lands.
/// </summary>
public class OnEnableFX : MonoBehaviour
{
    public bool _useQuake;
    public float _popTime = 0.5f;

    void OnEnable()
    {
        StartCoroutine(Pop());
    }

    IEnumerator Pop()
    {
        transform.localScale = Vector3.zero;
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", _popTime, "islocal", true));
        yield return new WaitForSeconds(_popTime);

        if (_useQuake)
        {
            EffectsManager.Instance.QuakeHard();
        }
    }
}
