/*
 * Keeps a map marker at a level-selection stall: it jumps there, records a stall without moving,
 * or glides there over two seconds, while a coroutine rocks the child graphic sideways for as long
 * as the object stays active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarBox : MonoBehaviour
{
    public GameObject _graphic;
    public LevelSelectionButton _currentStall;
    /// <summary>
    /// Handle of the running idle loop, kept so OnEnable can stop an earlier loop before starting a
    /// new one and never run two at once.
    /// </summary>
    Coroutine _anim_idle;
    void OnEnable()
    {
        if (_anim_idle != null)
        {
            StopCoroutine(_anim_idle);
            _anim_idle = null;
        }

        _anim_idle = StartCoroutine(Anim_Idle());

        if (_currentStall == null)
        {
            return;
        }
    }

    void Update ()
    {
	}

    public void SnapLocation(LevelSelectionButton _stall)
    {
        _currentStall = _stall;
        transform.position = _currentStall.transform.position;
    }

    public void SetLocation(LevelSelectionButton _stall)
    {
        _currentStall = _stall;
    }

    public void MoveToNewStall(LevelSelectionButton _prev, LevelSelectionButton _new)
    {
        _currentStall = _new;
        // World-space tween lasting two seconds; _currentStall already points at the new stall
        // while the marker is still travelling.
        iTween.MoveTo(gameObject, iTween.Hash("position", _currentStall.transform.position,
                                               "time", 2,
                                               "islocal", false));
    }

    IEnumerator Anim_Idle()
    {
        while (gameObject.activeInHierarchy)
        {
            // Each tween lasts one second but the loop waits only half a second before the next,
            // so the move to x -5 and back to 0 repeats once per second on the graphic's local
            // position.
            iTween.MoveTo(_graphic, iTween.Hash("x", -5,
                                                  "time", 1f,
                                                  "islocal", true,
                                                  "easetype", "easeInOutSine"));

            yield return new WaitForSeconds(0.5f);

            iTween.MoveTo(_graphic, iTween.Hash("x", 0,
                                                  "time", 1f,
                                                  "islocal", true,
                                                  "easetype", "easeInOutSine"));

            yield return new WaitForSeconds(0.5f);
        }
    }

    public void Hide()
    {
        _graphic.gameObject.SetActive(false);
    }
    public void Show()
    {
        _graphic.gameObject.SetActive(true);
    }
}
