/*
 * Each frame picks the chapter button whose x position is nearest this object's, then spotlights
 * that button and turns the spotlight off on every other button.
 */
using UnityEngine;

/// <summary>
/// The chapter scroll view: each frame the chapter button nearest its centre is spotlighted.
/// </summary>
public class ScrollSnap : MonoBehaviour
{
    public static ScrollSnap Instance;
    public RectTransform[] _Bttn;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Update()
    {
        int _nearest = 0;
        for (int i = 1; i < _Bttn.Length; i++)
        {
            // The comparison is strict, so on a tie the lower index keeps the spotlight.
            if (Mathf.Abs(_Bttn[i].position.x - transform.position.x) < Mathf.Abs(_Bttn[_nearest].position.x - transform.position.x))
                _nearest = i;
        }

        for (int i = 0; i < _Bttn.Length; i++)
        {
            // Every entry must carry a ChapterSelectionButton, or this call returns null and the
            // next line throws.
            ChapterSelectionButton _button = _Bttn[i].GetComponent<ChapterSelectionButton>();
            if (i == _nearest)
                _button.OnSpotlightActive();
            else
                _button.OnSpotlightDeactive();
        }
    }
}
