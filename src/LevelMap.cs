/*
 * Lays out one chapter's level map and plays its reveal. A shared background image is reparented
 * under whichever map is enabled, and all scrolling is done by iTween value tweens that feed
 * iTween_OnUpdate_Scroll. The reveal hides every pedestal, scrolls up while showing them one by
 * one, and scrolls back. It then opens the map conversation, and OnCallback_Dialogue_Complete
 * restores the music and reports the chapter to UIProgression.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Makes OnEnable run in the editor too, so the background is also placed while editing.
/// </summary>
[ExecuteInEditMode]
public class LevelMap : MonoBehaviour
{
    public int _chapter;
    public Image _backgroundShared;
    public int _backgroundAlignment;
    public ScrollRect _scroll;
    public List<LevelSelectionButton> _pedestals = new List<LevelSelectionButton>();
    public AudioClip _audioReveal;
    [Space]
    public DialogueManager.Conversation _mapConversation;
    void OnEnable()
    {
        SnapImageToMap();
    }

    public void SnapImageToMap()
    {
        // The image is shared between maps, so each map that is enabled takes it over; as first
        // sibling it draws behind the map's other children, offset on x by _backgroundAlignment.
        _backgroundShared.transform.SetParent(transform);
        _backgroundShared.transform.SetAsFirstSibling();
        _backgroundShared.transform.localPosition = new Vector3(_backgroundAlignment, 0, _backgroundShared.transform.localPosition.z);
    }

    public void ScrollToLocation(LevelSelectionButton _stall)
    {
        float _toLocation = _stall._scrollLocation;

        iTween.ValueTo(gameObject, iTween.Hash("from", _scroll.verticalNormalizedPosition,
                                                "to", _toLocation,
                                                "time", 1,
                                                "onupdatetarget", gameObject,
                                                "onupdate", "iTween_OnUpdate_Scroll"));
    }

    public void HideMapInstantly()
    {
        for (int i = 0; i < _pedestals.Count; i++)
        {
            _pedestals[i].gameObject.SetActive(false);
        }
    }

    public void PlayMapReveal()
    {
        StartCoroutine(Anim_MapReveal());
    }
    IEnumerator Anim_MapReveal()
    {

        AudioManager.Instance.StopBackground(true);
        AudioManager.Instance.PlaySFX(_audioReveal, 1f, 1f);

        HideMapInstantly();

        iTween.ValueTo(gameObject, iTween.Hash("from", 0f,
                                                "to", 1f,
                                                "time", 4,
                                                "onupdatetarget", gameObject,
                                                "onupdate", "iTween_OnUpdate_Scroll"));

        for (int i = 0; i < _pedestals.Count; i++)
        {
            _pedestals[i].gameObject.SetActive(true);
            _pedestals[i].PopAndShow();
            // Spreads the pedestals over the four-second scroll; with 8 pedestals each one waits
            // 0.5s. An empty list skips the loop, so no division happens.
            float _t = 4f / _pedestals.Count;

            yield return new WaitForSeconds(_t);
        }

        yield return new WaitForSeconds(1);

        iTween.ValueTo(gameObject, iTween.Hash("from", 1f,
                                               "to", 0f,
                                               "time", 1,
                                               "onupdatetarget", gameObject,
                                               "onupdate", "iTween_OnUpdate_Scroll"));

        yield return new WaitForSeconds(1);

        CommonUI.Instance.AllowInteraction(true);
        // Interaction is allowed again only after the scroll back to 0 and its one-second wait.
        CommonUI.Instance.ShowConversation(_mapConversation, gameObject);
    }
    public void OnCallback_Dialogue_Complete()
    {
        print("dialogue complete");

        AudioManager.Instance.PlayBackground(true);
        UIProgression.Instance.OnCallback_MapRevealComplete(_chapter);
    }

    /// <summary>
    /// Receives every scroll tween here; on a ScrollRect, 0 is the bottom and 1 the top of the
    /// vertical range.
    /// </summary>
    public void iTween_OnUpdate_Scroll(float _value)
    {
        _scroll.verticalNormalizedPosition = _value;
    }
}
