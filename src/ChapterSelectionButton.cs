/*
 * Drives one chapter button in a scrolling chapter list: on enable it decides whether the chapter
 * is locked and swaps in the lock sprite, and outside spotlight calls start and cancel a delayed
 * chapter info prompt. The button's first sprite is cached in c_sprite so locking and unlocking
 * can swap back to it. _wait holds the single pending prompt coroutine so it can be stopped when
 * the spotlight leaves or the object is re-enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChapterSelectionButton : MonoBehaviour
{
    public ScrollRect _scroll;
    public bool _isSpotlight;
    public bool _isAllowed = true;
    public Sprite _spriteLoock;
    Sprite c_sprite;
    [Space(10)]
    public int _chapter;
    public bool _isLocked;

    Coroutine _wait;
    public void OnEnable()
    {
        // Cached only once, so a later re-enable while the lock sprite is showing does not
        // overwrite the stored normal sprite.
        if (c_sprite == null)
        {
            c_sprite = GetComponent<Image>().sprite;
        }
        // Locked when the player's current chapter is below this one: current 2 with _chapter 3 is
        // locked, while 3 with 3 is not. Chapter 0 and debug mode unlock regardless.
        if (PlayerManager.Instance.GetCurrentChapter() < _chapter)
        {
            _isLocked = true;
        }
        else
        {
            _isLocked = false;
        }
        if (_chapter == 0)
        {
            _isLocked = false;
        }
        if (GlobalController._MasterDebug)
        {
            _isLocked = false;
        }

        if (_isLocked)
        {
            GetComponent<Image>().sprite = _spriteLoock;
        }
        else
        {
            GetComponent<Image>().sprite = c_sprite;
        }
        if (_wait != null)
        {
            StopCoroutine(_wait);
            _wait = null;
        }
        _isSpotlight = false;
    }

    public void OnSpotlightActive()
    {
        // Acts only on the change into spotlight, so repeated calls while already spotlighted
        // neither replay the tap nor start a second prompt coroutine.
        if (!_isSpotlight)
        {
            AudioManager.Instance.PlayGenericTap();
            _wait = StartCoroutine(WaitAndShow());
            BedroomUI.Instance._selectedChapter = _chapter;
        }
        _isSpotlight = true;
    }

    public void OnSpotlightDeactive()
    {
        // Acts only on the change out of spotlight, cancelling a prompt still waiting and closing
        // one already shown.
        if (_isSpotlight)
        {
            if (_wait != null)
            {
                StopCoroutine(_wait);
                _wait = null;
            }
           
            CommonUI.Instance.CloseChapterInfoPrompt();
        }

        if (!_isSpotlight)
            return;
        _isSpotlight = false;

    }

    IEnumerator WaitAndShow()
    {
        // Waits while the scroll moves faster than 100 units per second either way, then half a
        // second more, and shows the prompt only if still spotlighted and allowed.
        while (Mathf.Abs(_scroll.velocity.x) > 100.0f)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        if (!_isSpotlight)
            yield break;

        if (!_isAllowed)
            yield break;

        CommonUI.Instance.ShowChapterInfoPrompt(_chapter, this);
    }

    public void Callback_Play()
    {
        // Repeats the lock rule from OnEnable, so outside debug mode a locked chapter other than 0
        // cannot open the level window.
        if (_chapter != 0 && _isLocked && !GlobalController._MasterDebug)
        {
            print("chapter not unlocked");
            return;
        }
        CommonUI.Instance.CloseChapterInfoPrompt();

        BedroomUI.Instance.LevelWindowOpen();
        UIProgression.Instance.ChapterSelected(_chapter, false);
    }

    public void PlayProgression_Unlock()
    {
        _isLocked = false;
        // Relies on OnEnable having cached c_sprite first; before that it is still null.
        GetComponent<Image>().sprite = c_sprite;
    }
}
