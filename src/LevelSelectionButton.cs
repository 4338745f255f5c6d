/*
 * Drives one level button on the chapter map for the level set by chapterNumber and levelNumber.
 * Each time the button is enabled it reads the level's overview from LevelManager and the player's
 * saved level data. From these it decides whether the level is unlocked or completed, then sets
 * the pedestal sprites, the pulsing fade, the stars and the reward chest. The public progression
 * calls replay the star fly-in or the chest-opening sequence. The reward prompt reports back by
 * message name to Callback_RewardUI_Closed, which hides the chest and passes the reward on to
 * UIProgression. A click on an unlocked, existing level selects it and opens its info prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;





/// <summary>
/// _level and _overview are shared by every routine here and are refreshed by OnEnable, by both
/// PlayProgression calls and, for _overview, by HasReward, so the animations read whatever the last
/// of these loaded.
/// </summary>
public class LevelSelectionButton : MonoBehaviour, IPointerClickHandler
{
    public int chapterNumber;
    public int levelNumber;

    /// <summary>
    /// Normalised vertical position that the ScrollRect two parents up is snapped to when
    /// _debug_SnapTo is ticked.
    /// </summary>
    public float _scrollLocation;
    /// <summary>
    /// The two debug flags act as one-shot inspector buttons: Update runs the action once and
    /// clears the flag in the same frame.
    /// </summary>
    [Space]
    public bool _debug_SnapTo;
    public bool _debug_Reward;
    /// <summary>
    /// Computed in OnEnable from saved stars; completed is also set by SetStars whenever the level
    /// has at least one star.
    /// </summary>
    public bool unlocked;
    public bool completed;
    private LevelMenuUIScripts menuScript;

    [Space]
    public List<Image> stars;

    /// <summary>
    /// The On pedestal is the layer whose alpha is pulsed or set by iTween_OnUpdate_Fade, the Off
    /// pedestal sits under it, and the Flat image stands in for both when the level is locked or
    /// missing.
    /// </summary>
    public Image _pedestalOff;
    public Image _pedestalOn;
    public Image _pedestalFlat;
    public Sprite _pedestalComplete;

    /// <summary>
    /// Boss sprites replace both pedestal sprites on booby-trapped levels, overriding the completed
    /// sprite as well.
    /// </summary>
    [Space]
    public Sprite _bossOff;
    public Sprite _bossOn;


    [Space]
    public Sprite _rewardClosed;
    public Sprite _rewardOpen;
    /// <summary>
    /// The chest is shown for levels with a reward; its active state is also what RewardCollected
    /// reports on.
    /// </summary>
    public GameObject _chest;
    public GameObject _particleCharge;
    public GameObject _particleShine;
    public GameObject _particleBurst;
    public GameObject _shine;

    public AudioClip _audioAww;
    public AudioClip _audioMagic;
    public AudioClip _audioBang;

    public PlayerManager.SaveData.LevelData _level;
    public LevelManager.OverviewLevel _overview;

    /// <summary>
    /// Handles kept so OnEnable can stop a running wiggle or pedestal pulse before starting new
    /// ones, which keeps loops from stacking when the button is re-enabled.
    /// </summary>
    private Coroutine co_anim_chest_wiggle;
    private Coroutine co_anim_fade_pedestal;

    /// <summary>
    /// Local y of the chest on a locked level (ychest_off) and on an unlocked one (ychest_on).
    /// </summary>
    private float ychest_off = 2.3f;
    private float ychest_on = 11f;
    /// <summary>
    /// Uniform scale that PopAndShow grows the button to.
    /// </summary>
    private float _size = 1.2f;

    private void Update()
    {
        if (_debug_SnapTo)
        {
            transform.parent.parent.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = _scrollLocation;
            _debug_SnapTo = false;
        }

        if (_debug_Reward)
        {
            PlayProgression_Reward();
            _debug_Reward = false;
        }

    }

    #region Public Interface
    /// <summary>
    /// Reloads both data sources before the animation so the stars shown match the latest save.
    /// </summary>
    public void PlayProgression_Stars()
    {
        _level = PlayerManager.Instance.GetChapterLevelData(new ChapterLevel(chapterNumber, levelNumber));
        _overview = LevelManager.Instance._OverviewChapter[chapterNumber]._level[levelNumber];
        StartCoroutine(Anim_StarsFlyIn());
    }

    public void PlayProgression_Reward()
    {
        _level = PlayerManager.Instance.GetChapterLevelData(new ChapterLevel(chapterNumber, levelNumber));
        _overview = LevelManager.Instance._OverviewChapter[chapterNumber]._level[levelNumber];
        StartCoroutine(Anim_ChestOpenReward());
    }

    /// <summary>
    /// Only reacts for booby-trapped levels, swapping to the boss pedestal after the delay in
    /// Anim_Trap.
    /// </summary>
    public void ProgressionUpdated()
    {

        if (_overview.boobytrap == true)
        {
            StartCoroutine(Anim_Trap());
        }
    }
    #endregion

    #region Animations
    /// <summary>
    /// Endless loop, stopped only through co_anim_chest_wiggle in OnEnable or by the object going
    /// inactive: each pass waits 1 to 3 random seconds, punches the chest 10 degrees about z over 2
    /// seconds, then waits 5 seconds.
    /// </summary>
    IEnumerator Anim_ChestWiggle()
    {
        while (true)
        {
            float _r = UnityEngine.Random.Range(1f, 3f);
            yield return new WaitForSeconds(_r);
            iTween.PunchRotation(_chest, iTween.Hash("z", 10, "time", 2));
            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Expects at least three entries in stars, since indexes 0 to 2 are addressed directly. For
    /// example, with _level.stars of 2, _max is 1 and stars 0 and 1 appear with the quake effect
    /// while star 2 stays hidden; with 0 stars, _max is -1 and none appear.
    /// </summary>
    IEnumerator Anim_StarsFlyIn()
    {
        stars[0].gameObject.SetActive(false);
        stars[1].gameObject.SetActive(false);
        stars[2].gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        //play animation on map explaining each circle, from left to right
        int _max = _level.stars - 1;
        if (_max >= 0)
        {
            for (int i = 0; i <= _max; i++)
            {
                stars[i].gameObject.SetActive(true);
                stars[i].GetComponent<OnEnableFX>().enabled = true;
                stars[i].GetComponent<OnEnableFX>()._useQuake = true;
            }
        }

        yield return new WaitForSeconds(1f);

        // The effect components are switched off after one second so their on-enable effect does
        // not replay the next time the stars are shown.
        stars[0].GetComponent<OnEnableFX>().enabled = false;
        stars[1].GetComponent<OnEnableFX>().enabled = false;
        stars[2].GetComponent<OnEnableFX>().enabled = false;

        // With no reward to follow, the charge particles have nothing to lead into and are hidden.
        if (!HasReward())
        {
            _particleCharge.SetActive(false);
        }

    }

    /// <summary>
    /// Runs for about 5.2 seconds before the prompt: 1 s, then shine, 2 s, a second punch, 0.5 s,
    /// magic sound, 0.5 s, chest scale to 2 over 5 s, 1 s, burst and bang, 0.2 s.
    /// </summary>
    IEnumerator Anim_ChestOpenReward()
    {
        _chest.GetComponent<Image>().sprite = _rewardClosed;
        _chest.SetActive(true);
        AudioManager.Instance.PlaySFX(_audioAww);

        // a little wiggle and shine
        iTween.PunchRotation(_chest, iTween.Hash("z", 20, "time", 2));
        yield return new WaitForSeconds(1f);
        _shine.SetActive(true);
        _particleShine.SetActive(true);
        yield return new WaitForSeconds(2f);


        // wiggle again and increase in size
        iTween.PunchRotation(_chest, iTween.Hash("z", 20, "time", 2));
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySFX(_audioMagic);
        yield return new WaitForSeconds(0.5f);

        iTween.ScaleTo(_chest, iTween.Hash("scale", new Vector3(2f, 2f, 2f), "time", 5, "islocal", true));

        yield return new WaitForSeconds(1f);
        _particleBurst.SetActive(true);
        // The burst is scaled up to 1000 over one second while the chest is still growing.
        iTween.ScaleTo(_particleBurst, iTween.Hash("scale", new Vector3(1000f, 1000f, 1000f), "time", 1, "islocal", true));

        AudioManager.Instance.PlaySFX(_audioBang, 2f, 1f);
        yield return new WaitForSeconds(0.2f);

        // Gummies are granted as 10 and every other reward as 1; Callback_RewardUI_Closed repeats
        // the same quantities, so the two must be changed together.
        GlobalController.Consumables _reward = LevelManager.Instance._OverviewChapter[chapterNumber]._level[levelNumber]._completeReward;

        // Interaction is re-enabled before the prompt so the player can dismiss it; the prompt
        // calls back this GameObject by the method name given.
        CommonUI.Instance.AllowInteraction(true);
        if (_reward == GlobalController.Consumables.Gummies)
            CommonUI.Instance.ShowRewardPrompt(_reward, 10, gameObject, "Callback_RewardUI_Closed", false);
        else
            CommonUI.Instance.ShowRewardPrompt(_reward, 1, gameObject, "Callback_RewardUI_Closed", false);
    }

    IEnumerator Anim_Trap()
    {
        yield return new WaitForSeconds(2f);
        _pedestalOff.sprite = _bossOff;
        _pedestalOn.sprite = _bossOn;

        AudioManager.Instance.PlaySFX(_audioBang);
    }
    #endregion


    /// <summary>
    /// Also refreshes _overview as a side effect, so callers get the current overview even if
    /// OnEnable returned early.
    /// </summary>
    public bool HasReward()
    {
        _overview = LevelManager.Instance._OverviewChapter[chapterNumber]._level[levelNumber];

        if (_overview._completeReward == GlobalController.Consumables.None)
        {
            return false;
        }
        else
            return true;

    }

    /// <summary>
    /// Needs both a configured reward and loaded player data for the level; _level is only filled
    /// by OnEnable past its early returns or by a PlayProgression call.
    /// </summary>
    public bool AllowedReward()
    {
        if (!HasReward())
        {
            return false;
        }

        if (_level == null)
        {
            Debug.LogError("[LevelSelection] _level is NULL");
            return false;
        }

        return true;
    }

    /// <summary>
    /// A hidden chest counts as collected, so this also returns true for levels whose chest was
    /// hidden because they have no reward.
    /// </summary>
    public bool RewardCollected()
    {

        if (_chest.activeSelf == true)
            return false;
        else
            return true;
    }


    /// <summary>
    /// Turns off every chest visual, then rebuilds the reward info with the same 10-for-Gummies,
    /// otherwise-1 rule used when the prompt was shown.
    /// </summary>
    public void Callback_RewardUI_Closed()
    {
        //this is called once the dismiss happens
        _particleShine.SetActive(false);
        _particleBurst.SetActive(false);
        _chest.SetActive(false);
        _particleCharge.SetActive(false);
        _shine.SetActive(false);

        GlobalController.ConsumableInfo _info = new GlobalController.ConsumableInfo();

        //reset
        _info.consumable = LevelManager.Instance._OverviewChapter[chapterNumber]._level[levelNumber]._completeReward;
        _info.quantity = 1;
        if (_info.consumable == GlobalController.Consumables.Gummies)
        {
            _info.quantity = 10;
        }

        UIProgression.Instance.Callback_RewardUI_Closed(_info);//this is the original controller for this popup
    }

    /// <summary>
    /// Keeps the chest image's colour and changes only its alpha, in the form iTween's onupdate
    /// callback calls with a float.
    /// </summary>
    public void iTween_OnUpdate_FadeChest(float _value)
    {
        Image _i = _chest.GetComponent<Image>();
        _i.color = new Color(_i.color.r, _i.color.g, _i.color.b, _value);
    }

    /// <summary>
    /// True for the one state the player can play next: unlocked but not yet completed.
    /// </summary>
    public bool IsLatest()
    {
        if (unlocked == true && completed == false)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Starts from zero scale, so the button is invisible until the one-second iTween grows it to
    /// _size.
    /// </summary>
    public void PopAndShow()
    {
        transform.localScale = Vector3.zero;

        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(_size, _size, _size), "time", 1, "islocal", true));
    }

    /// <summary>
    /// The stars and chest sprite are reset before any early return so stale state is never
    /// visible, even when data is not ready yet.
    /// </summary>
    public void OnEnable()
    {
        //clears the stars early so it isnt seen
        stars[0].gameObject.SetActive(false);
        stars[1].gameObject.SetActive(false);
        stars[2].gameObject.SetActive(false);

        _chest.GetComponent<Image>().sprite = _rewardClosed;

        if (gameObject.activeInHierarchy == false)
            return;

        // Without loaded player data the rest of the setup is skipped, leaving the button with
        // hidden stars and a closed chest.
        if (PlayerManager.HasLoaded == false)
            return;

        // A level missing from LevelManager gets only a grey flat pedestal and no chest, and is
        // never given unlock state.
        if (LevelManager.Instance.DoesChapterLevelExist(new ChapterLevel(chapterNumber, levelNumber)) == false)
        {
            _pedestalOff.gameObject.SetActive(false);
            _pedestalOn.gameObject.SetActive(false);
            _pedestalFlat.gameObject.SetActive(true);
            _pedestalFlat.color = new Color(0.6f, 0.6f, 0.6f);

            _chest.gameObject.SetActive(false);
            return;
        }
        else
        {
            // All three pedestal layers are switched on here; the flat one is hidden again below
            // and only re-shown for locked levels.
            _pedestalOff.gameObject.SetActive(true);
            _pedestalOn.gameObject.SetActive(true);
            _pedestalFlat.gameObject.SetActive(true);
        }


        _overview = LevelManager.Instance._OverviewChapter[chapterNumber]._level[levelNumber];
        _level = PlayerManager.Instance.GetChapterLevelData(new ChapterLevel(chapterNumber, levelNumber));

        // Stopping the old loops and iTween tweens first means re-enabling the button never runs
        // two pulses or wiggles at once.
        if (co_anim_fade_pedestal != null)
        {
            StopCoroutine(co_anim_fade_pedestal);
            co_anim_fade_pedestal = null;
        }

        if (co_anim_chest_wiggle != null)
        {
            StopCoroutine(co_anim_chest_wiggle);
            co_anim_chest_wiggle = null;
        }

        //stop the zoom sequence
        iTween.Stop(gameObject);

        _pedestalFlat.gameObject.SetActive(false);

        // Level 0 has no previous level, so _previousData stays null there.
        PlayerManager.SaveData.LevelData _previousData = null;
        if (levelNumber != 0)
            _previousData = PlayerManager.Instance.GetChapterLevelData(new ChapterLevel(chapterNumber, levelNumber - 1));



        // The branch order matters: any stars mark the level completed; otherwise level 0 is
        // always unlocked, which also keeps the null _previousData from being read. Otherwise a
        // level is unlocked when the previous one has stars. Example: level 3 with 0 stars after
        // level 2 with 1 star is unlocked, while after level 2 with 0 stars it is locked.
        if (_level.stars != 0) //completed already
        {
            completed = true;
            unlocked = true;
        }
        else if (levelNumber == 0)
        {
            unlocked = true;
        }
        else if (_level.stars == 0 && _previousData.stars != 0) //level not completed but the previous one is, previous level must be greater than 0 for themap to unlock
        {
            unlocked = true;
        }
        else
        {
            unlocked = false;
        }

        // An unlocked but incomplete level pulses its pedestal, while a completed one shows the
        // full-alpha complete sprite; a booby trap overrides either with the boss sprites.
        if (unlocked == true)
        {
            if (completed == false)
            {
                co_anim_fade_pedestal = StartCoroutine(Anim_FadePedestal());

                if (_overview.boobytrap == true)
                {
                    _pedestalOff.sprite = _bossOff;
                    _pedestalOn.sprite = _bossOn;
                }

            }
            else
            {
                iTween_OnUpdate_Fade(1f);
                _pedestalOn.sprite = _pedestalComplete;


                if (_overview.boobytrap == true)
                {
                    _pedestalOff.sprite = _bossOff;
                    _pedestalOn.sprite = _bossOn;
                }
            }

            _chest.transform.localPosition = new Vector3(_chest.transform.localPosition.x, ychest_on, _chest.transform.localPosition.z);

        }
        else
        {
            // Locked levels show only the flat pedestal with the On layer made transparent, and
            // the chest is lowered to ychest_off.
            iTween_OnUpdate_Fade(0f);



            _pedestalOff.gameObject.SetActive(false);
            _pedestalFlat.gameObject.SetActive(true);

            _chest.transform.localPosition = new Vector3(_chest.transform.localPosition.x, ychest_off, _chest.transform.localPosition.z);

        }

        // Runs after the unlock logic and reads _level.stars again, setting completed for any
        // level with stars.
        SetStars(); //set them off on start.

        // A completed level with a reward shows an already open chest; an incomplete one with a
        // reward keeps a closed, wiggling chest; a level without a reward hides it either way.
        if (completed == true)
        {
            if (HasReward())
            {
                _chest.GetComponent<Image>().sprite = _rewardOpen;
            }
            else
            {
                _chest.SetActive(false);
            }
        }
        else
        {
            if (HasReward() == false)
            {
                _chest.SetActive(false);
            }
            else
            {
                co_anim_chest_wiggle = StartCoroutine(Anim_ChestWiggle());
            }
        }


    }

    /// <summary>
    /// Shows exactly the first _level.stars entries after hiding them all, e.g. 1 star shows
    /// stars[0] only.
    /// </summary>
    void SetStars()
    {
        //set all off first
        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].gameObject.SetActive(false);
        }


        for (int i = 0; i < _level.stars; i++)
        {
            stars[i].gameObject.SetActive(true);
        }

        if (_level.stars > 0)
        {
            completed = true;
        }

    }

    /// <summary>
    /// Hides every star and resets the chest to its closed sprite without touching completed or
    /// unlocked.
    /// </summary>
    public void SetStarsOff()
    {
        //set all off first
        foreach (var star in stars)
        {
            star.gameObject.SetActive(false);
            _chest.GetComponent<Image>().sprite = _rewardClosed;
        }

    }

    /// <summary>
    /// Locked levels leave the global active chapter and level unchanged.
    /// </summary>
    public void SetLevel()
    {
        if (unlocked == true)
        {
            GlobalController.activeLvl = levelNumber;
            GlobalController.activeChapter = chapterNumber;
        }

    }



    /// <summary>
    /// Each pass fades the On pedestal from alpha 1 to 0 over one second, back to 1 over one
    /// second, then holds 0.5 s; the condition is checked only at the top of each pass.
    /// </summary>
    IEnumerator Anim_FadePedestal()
    {
        while (completed == false && unlocked == true && gameObject.activeInHierarchy == true)
        {
            float _time = 1.0f;

            iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0f, "time", _time, "onupdatetarget", gameObject, "onupdate", "iTween_OnUpdate_Fade"));
            yield return new WaitForSeconds(_time);

            iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1.0f, "time", _time, "onupdatetarget", gameObject, "onupdate", "iTween_OnUpdate_Fade"));
            yield return new WaitForSeconds(_time + 0.5f);


        }
    }

    /// <summary>
    /// Changes only the alpha of the On pedestal and is the target of the pulse tweens by name;
    /// OnEnable also calls it directly with 1 or 0.
    /// </summary>
    public void iTween_OnUpdate_Fade(float _value)
    {
        Color _c = _pedestalOn.color;
        _pedestalOn.color = new Color(_c.r, _c.g, _c.b, _value);
    }

    /// <summary>
    /// _MasterDebug lets locked levels be opened; a missing level shows the placeholder prompt
    /// instead of selecting anything.
    /// </summary>
    public void OnPointerClick(PointerEventData _data)
    {
        if (unlocked == false && GlobalController._MasterDebug == false)
        {
            MonoBehaviour.print("map not unlocked");
            return;
        }

        if (LevelManager.Instance.DoesChapterLevelExist(new ChapterLevel(chapterNumber, levelNumber)) == false)
        {
            CommonUI.Instance.ShowBasicPrompt("Under Construction", "This level does not actually exist yet, sorry! The amazing team at PrileRix are working on it :)");
            return;
        }

        // The chapter and level are set globally before the info prompt opens for the same
        // ChapterLevel.
        GlobalController.SetChapterLevel(new ChapterLevel(chapterNumber, levelNumber));
        CommonUI.Instance.ShowLevelInfoPrompt(new ChapterLevel(chapterNumber, levelNumber));
    }

    #region ShowLivesPrompts

    /// <summary>
    /// Opens the lives prompt when the confirm action of the lives dialogue fires.
    /// </summary>
    public void Callback_OnConfrimLives_Confirm()
    {
        //see if user has lives, if so startnow
        CommonUI.Instance.ShowLivesPrompt();
    }

    public void Callback_OnConfrimLives_Cancelled()
    {

    }
    #endregion
}
