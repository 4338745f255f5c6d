/*
 * Runs the game's shared overlay UI from one scene-level component: the gummies and lives bar,
 * modal prompts (basic, confirm, result, respawn, retry, pause, reward, chapter and level info),
 * the power-up, lives, gummy-shop and starter-pack stores, the social panel and dialogue
 * sequences. Other scripts reach it through the static Instance and open a window with a Show
 * method. Button, advert and IAP events then arrive in the matching OnCallback methods. Results go
 * back to the caller by SendMessage on a stored GameObject, usually with "_Confirm" or
 * "_Cancelled" added to a stored method name, so each prompt holds one pending callback at a time.
 * Flags such as _powerup_open, _incentive_open, _respawn_open and _retry_open record which window
 * to reopen, or whether to keep the bar, when the shop or lives store closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Prompt windows are scene GameObjects wired in the Inspector. Most public fields below are those
/// references, and the private fields hold the state of whichever prompt is open.
/// </summary>
public class CommonUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first CommonUI to wake. Later instances leave it unchanged, so every
    /// static call reaches that first one.
    /// </summary>
    public static CommonUI Instance = null;
    /// <summary>
    /// True from ShowPausePrompt until resume, a confirmed restart or a confirmed exit from the
    /// pause menu. Only the flag is set here; Time.timeScale is set back to 1 on resume.
    /// </summary>
    public static bool isGamePaused;
    /// <summary>
    /// Recomputed from scratch in every Update, so a value written from outside lasts only until
    /// this component's next Update.
    /// </summary>
    public static bool OnUI;


    /// <summary>
    /// Debug
    /// </summary>
    [Header("Debug")]
    public Text _debugFps;
    public Text _debuTarget;
    /// <summary>
    /// Length in seconds of each FPS averaging window; FPSTicker publishes one average per window.
    /// </summary>
    float updateInterval = 0.5f;
    /// <summary>
    /// Sum of the per-frame FPS readings in the current window. It is reset together with frames
    /// when a window ends.
    /// </summary>
    private float accum = 0;
    private float frames = 0;
    /// <summary>
    /// Seconds left in the current window. Start seeds it, so the first window begins on the first
    /// frame.
    /// </summary>
    private float timeleft;
    /// <summary>
    /// Average from the last completed window. Update shows it only while
    /// GlobalController._MasterDebug is on.
    /// </summary>
    private float fps;


    /// <summary>
    /// Global UI
    /// </summary>
    public Sprite _muteOff;
    public Sprite _muteOn;
    public Image _imgMute;
    public Image _backdrop;
    public Image _backdropShop;
    public GameObject _loader;
    public GameObject _iphoneNipple;

    /// <summary>
    /// Consumer
    /// </summary>
    [Header("Consumer")]
    public GameObject _consumersBar;
    public GameObject _consumerGummiesHolder;
    public GameObject _consumerLiveHolder;
    public Text _consumerGummies;
    public Text _consumerLives;
    public GameObject _consumerLivesDropdown;
    public Text _consumerLivesTimer;
    public GameObject _consumerLivesInfinity;
    public GameObject _consumerGummiesFx;
    public GameObject _consumerLivesFx;
    public GameObject _consumerGummiesPoof;
    public GameObject _consumerLivesPoof;

    /// <summary>
    /// Only activates the poof object; nothing in this class deactivates it again.
    /// </summary>
    public void ConsumerBar_GummiesPoof()
    {
        _consumerGummiesPoof.SetActive(true);
    }

    public void ConsumerBar_LivesPoof()
    {
        _consumerLivesPoof.SetActive(true);
    }


    /// <summary>
    /// Update
    /// </summary>
    void Update()
    {
        // Ticks the FPS average before the debug labels further down read fps.
        FPSTicker();

        // Here we check if any of the review buttons are open; we use this
        // in other scripts that need to be interactive when the menu's open
        OnUI = false;
        if (_basicPrompt.activeSelf) {
            OnUI = true;
        }
        if (_confirmPrompt.activeSelf)
        {
            OnUI = true;
        }
        if (_resultPrompt.activeSelf)
        {
            OnUI = true;
        }
        if (_respawnPrompt.activeSelf)
        {
            OnUI = true;
        }
        if (_retryPrompt.activeSelf)
        {
            OnUI = true;
        }
        if (_pausePrompt.activeSelf)
        {
            OnUI = true;
        }
        if (_powerupContainer.activeSelf)
        {
            OnUI = true;
        }
        if (_powerupSingularContainer.activeSelf)
        {
            OnUI = true;
        }
        if (_shopContainer.activeSelf)
        {
            OnUI = true;
        }
        if (_livesContainer.activeSelf)
        {
            OnUI = true;
        }
        if (TutorialManager._onTutorial)
        {
            OnUI = true;
        }

        // The debug labels follow the global debug flag every frame, so toggling that flag needs
        // no call into this class.
        if (GlobalController._MasterDebug)
        {
            _debugFps.gameObject.SetActive(true);
            _debuTarget.gameObject.SetActive(true);
            // Example: an fps of 59.6 formats as "60 FPS" with the "00" pattern, and a value under
            // 10 keeps a leading zero, such as "07 FPS".
            _debugFps.text = fps.ToString("00") + " FPS";
            _debuTarget.text = Common._TargetFPS + " TARGET";
        }
        else
        {
            _debugFps.gameObject.SetActive(false);
            _debuTarget.gameObject.SetActive(false);
        }

        // The counters in the bar refresh only while the bar is visible. The gummy and lives
        // effects further down update whether or not it is shown.
        if (_consumersBar.activeSelf)
        {
            // While PurchaseFX animates a count, the animation drives the text. The first frame
            // after it finishes writes the real balance here.
            if (!PurchaseFX.Instance.IsGummyAnimating())
            {
                _consumerGummies.text = PlayerManager.Instance.Gummies.ToString();
            }

            if (!PurchaseFX.Instance.IsLivesAnimating())
            {
                // Example: 3 lives with a maximum of 5 shows "3/5".
                _consumerLives.text = PlayerManager.Instance.Lives.ToString() + "/" + GlobalController.livesMaximum.ToString();
            }

            _consumerLivesTimer.text = LivesManager.Instance.GetTimerTickString();

            // The timer dropdown needs both a non-empty tick string and HasLoseLife. If either is
            // missing, the dropdown is hidden.
            if (_consumerLivesTimer.text == string.Empty || _consumerLivesTimer.text == null || !LivesManager.Instance.HasLoseLife())
            {
                _consumerLivesDropdown.SetActive(false);
            }
            else
            {
                _consumerLivesDropdown.SetActive(true);
            }

            // Unlimited lives override the count and dropdown choices made above in the same
            // frame: the number is blanked and the dropdown and infinity mark are forced on.
            if (LivesManager.Instance.HasUnlimtiedLives())
            {
                _consumerLives.text = string.Empty;
                _consumerLivesDropdown.SetActive(true);
                _consumerLivesInfinity.SetActive(true);
            }
            else
            {
                _consumerLivesInfinity.SetActive(false);
            }
        }

        // The low-gummy effect shows only while the balance is strictly below gummiesLowWarning,
        // so a balance equal to the threshold hides it.
        if (PlayerManager.Instance.Gummies < GlobalController.gummiesLowWarning)
        {
            _consumerGummiesFx.SetActive(true);
        }
        else
        {
            _consumerGummiesFx.SetActive(false);
        }

        // The lives effect shows whenever lives are below the maximum, and also under unlimited
        // lives even when the count is full.
        if (PlayerManager.Instance.Lives < GlobalController.livesMaximum
            || LivesManager.Instance.HasUnlimtiedLives())
        {
            _consumerLivesFx.SetActive(true);
        }
        else
        {
            _consumerLivesFx.SetActive(false);
        }
    }

    /// <summary>
    /// Averages timeScale divided by deltaTime over each window. Time.deltaTime is already scaled,
    /// so the quotient equals one over the unscaled frame time for any positive timeScale. Example:
    /// 30 frames of 1/60 s add 60 each, so accum is 1800 and frames is 30, and fps becomes 60 once
    /// the 0.5 s window runs out.
    /// </summary>
    void FPSTicker()
    {
        timeleft -= Time.deltaTime;
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // When the window runs out, the average is published and every counter resets. Any
        // overshoot past zero is dropped rather than carried into the next window.
        if( timeleft <= 0.0 )
        {
            fps = (accum / frames);
            timeleft = updateInterval;
            accum = 0;
            frames = 0;
        }
    }

    void Start ()
    {
        // Seeds the first window. With timeleft at 0, the very first frame would publish a
        // single-frame reading.
        timeleft = updateInterval;
    }

    /// <summary>
    /// Buttons
    /// </summary>
    public void MuteToggle()
    {
        // Toggles on an exact comparison with 1. Any other volume, including a partial one, counts
        // as muted and is set to 1.
        if (AudioListener.volume == 1f)
        {
            AudioListener.volume = 0;
            _imgMute.sprite = _muteOff;
        }
        else
        {
            AudioListener.volume = 1f;
            _imgMute.sprite = _muteOn;
        }
    }

    /// <summary>
    /// Switches both the EventSystem and its StandaloneInputModule on the scene object named
    /// exactly "EventSystem". GameObject.Find only returns active objects and gives null otherwise,
    /// and the GetComponent call on null then throws.
    /// </summary>
    public void AllowInteraction(bool _allow)
    {
        Debug.LogWarning("[Common UI] AllowInteraction; " + _allow);
        GameObject _eventSystem = GameObject.Find("EventSystem");
        _eventSystem.GetComponent<UnityEngine.EventSystems.EventSystem>().enabled = _allow;
        _eventSystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().enabled = _allow;
    }


    /// <summary>
    /// Basic Prompt
    /// </summary>
    [Header("Basic Prompt")]
    public GameObject _basicPrompt;
    public Text _basicTitle;
    public Text _basicMessage;



    /// <summary>
    /// Confirm Prompt
    /// </summary>
    [Header("Confirm Prompt")]
    public GameObject _confirmPrompt;
    public Text _confirmTitle;
    public Text _confirmMessage;
    /// <summary>
    /// Receiver and base method name for the open confirm prompt. The answer is sent as that name
    /// plus "_Confirm" or "_Cancelled", and a second ShowConfirmPrompt before an answer replaces
    /// the pair.
    /// </summary>
    GameObject _confirmCallback;
    string _confirmCallbackStirng;


    /// <summary>
    /// Result Prompt
    /// </summary>
    [Header("Result Prompt")]
    public GameObject _resultPrompt;
    public Text _resultText;
    public Text _resultBestText;
    public GameObject _resultsHighscore;
    public Image[] _resultStars;
    /// <summary>
    /// Receiver and exact method name for the result prompt; unlike the confirm prompt, no suffix
    /// is added.
    /// </summary>
    GameObject _resultCallback;
    string _resultCallbackStirng;


    /// <summary>
    /// End Prompt
    /// </summary>
    [Header("End Prompts")]
    public GameObject _respawnPrompt;
    GameObject _respawnCallback;
    string _respawnCallbackMethod;
    /// <summary>
    /// True while the respawn prompt is open. OnCallback_Lives_Close and OnCallback_Shop_Close read
    /// it to leave the consumer bar as it is.
    /// </summary>
    bool _respawn_open;

    public Text _respawnBubbleQuan;
    public Text _respawnGummyCost;
    public Text _respawnText;
    public GameObject _respawnSkipContainer;
    public Text _respawnSkipQuan;
    public GameObject _respawnAdvertContainer;




    /// <summary>
    /// Set when an ExtraShot advert pays out and not cleared anywhere in this class. After one
    /// advert reward, ShowRespawnPrompt no longer offers the advert for the rest of this
    /// component's life.
    /// </summary>
    bool _respawnAdvertWatched;

    public GameObject _retryPrompt;
    GameObject _retryCallback;
    string _retryCallbackMethod;
    /// <summary>
    /// Same role as _respawn_open, for the retry prompt.
    /// </summary>
    bool _retry_open;

    /// <summary>
    /// Pause
    /// </summary>
    [Header("Pause Prompt")]
    public GameObject _pausePrompt;


    /// <summary>
    /// Rewards
    /// </summary>
    [Header("Rewards Prompt")]
    public UIRewards _rewardPrompt;
    private GameObject _rewardCallback;
    private string _rewardCallbackMethod;
    /// <summary>
    /// Consumable and quantity captured when the reward prompt opens. CloseRewardPrompt grants them
    /// and then sets this to null.
    /// </summary>
    private GlobalController.ConsumableInfo _rewardType;
    /// <summary>
    /// When false, CloseRewardPrompt closes and calls back without adding anything to the player.
    /// </summary>
    bool _reward_addToPlayer = true;


    /// <summary>
    /// Chapter Info
    /// </summary>
    [Header("Chapter Info Prompt")]
    public GameObject _chapterInfoPromp;
    /// <summary>
    /// Button that opened the chapter info prompt; OnCallback_ChapterInfo_Play forwards to it.
    /// </summary>
    private ChapterSelectionButton _chapterInfoBtn;
    public Text _chapterInfoTitle;
    public Text _chapterInfoStars;
    public Text _chapterInfoStalls;
    public Text _chapterInfoProgress;


    /// <summary>
    /// Level Info
    /// </summary>
    [Header("Level Info Prompt")]
    public GameObject _levelInfoPromp;
    public Image[] _levelInfoStars;
    public Image _levelInfoReward;
    public Text _levelInfoTitleChapter;
    public Text _levelInfoTitleLevel;
    public Text _levelInfoScore;
    /// <summary>
    /// Chapter and level the level info prompt was opened for. OnCallback_LevelInfo_Play and the
    /// in-menu branch of OnCallback_Skip read it, so ShowLevelInfoPrompt must run first.
    /// </summary>
    private ChapterLevel _levelChapter;
    public GameObject _levelInfoSkipContainer;
    public Text _levelInfoSkipQuan;


    /// <summary>
    /// PowerUp - Multiple 
    /// </summary>
    [Header("Powerup Shop")]
    public GameObject _powerupContainer;
    public Text[] _powerupCosts;
    public Text[] _powerupQuants;
    /// <summary>
    /// True while a power-up store is open. The MoreGummies handlers set it back to true after
    /// closing the store, and the lives and shop close handlers then use it to reopen the single
    /// power-up prompt.
    /// </summary>
    bool _powerup_open;
    /// <summary>
    /// Power-up picked in the four-item store, held between the buy tap and the confirm answer.
    /// </summary>
    private GlobalController.ConsumableInfo _powerupConsumables;

    /// <summary>
    /// PowerUp - Singular 
    /// </summary>
    [Header("Powerup Shop Singular")]
    public GameObject _powerupSingularContainer;
    public Image _powerupSingularIcon;
    public Text _powerupSingularTitle;
    public Text _powerupSingularCost;
    public Text _powerupSingularBody;
    public Text _powerupSingularQuan;
    /// <summary>
    /// Product shown in the single power-up prompt. It is also the product used to reopen that
    /// prompt after the shop or lives store closes, and it is set to null after a purchase.
    /// </summary>
    private GlobalController.ConsumableInfo _powerupSingularConsumables;

    /// <summary>
    /// Lives
    /// </summary>
    [Space]
    public GameObject _livesContainer;
    public Text _livesCost;
    public GameObject _livesAdvertContainer;
    /// <summary>
    /// Number of lives a refill adds. It is captured before RefillLives so PurchaseFX can animate
    /// the gap; for example, a maximum of 5 with 2 lives gives 3.
    /// </summary>
    int _lives_difference;


    /// <summary>
    /// IAP
    /// </summary>
    [Header("IAP Shop")]
    public GameObject _shopContainer;
    public Text[] _shopQuantities;
    public Text[] _shopLengendQuantities;


    /// <summary>
    /// Incentives
    /// </summary>
    [Header("Incentives")]
    public GameObject _starterPackA;
    public GameObject _starterPackB;
    public GameObject _starterPackContainer;
    public Text _starterPackATimer;
    public Text _starterPackBTimer;
    /// <summary>
    /// Set by ShowShopPrompt when the shop replaces the starter-pack window, so
    /// OnCallback_Shop_Close reopens the starter pack. OnCallback_Incentives_Close clears it.
    /// </summary>
    bool _incentive_open;
    public Text[] _starterPackQuantities;
    public Text[] _starterPackWorth;
    /// <summary>
    /// IAP buttons for the two starter packs; Co_LoadWorthValue reads prices from indices 0 and 1.
    /// </summary>
    public IAPButton[] _iapButton;


    /// <summary>
    /// Social
    /// </summary>
    [Header("Social")]
    public GameObject _socialContainer;
    public GameObject _socialConnect;
    public GameObject _socialProfile;
    public RawImage _socialProfilePicture;
    public Text _socialProfileName;
    public Text _socialProfileFriends;
    public Text _socialProfileRank;
    public GameObject _socialFriends;


    /// <summary>
    /// Dialog
    /// </summary>
    [Header("Dialog")]
    public GameObject _ConversationContainer;
    public DialogueManager.Conversation _currentConversation;
    public bool _conversationActive;

    public Text _dialogueText;
    public Image iconLeft;
    public Image iconRight;
    public GameObject dialogueBox;
    public Text _dialogueName;
    /// <summary>
    /// Set by ProceedConversation and consumed by ConversationContinuation to advance exactly one
    /// line.
    /// </summary>
    bool _proceedConv;

    GameObject _dialogueCallback;


    /// <summary>
    /// Purchase Failed
    /// </summary>
    [Header("Purchase Failed")]
    public GameObject _PurchaseFailedPrompt;



    /// <summary>
    /// Fixed Fade
    /// </summary>
    float _fixedAlpha = 0.75f;
    /// <summary>
    /// Seconds for each backdrop fade. It is also the wait the Delay coroutines use before one
    /// window replaces another.
    /// </summary>
    float _fixedTime = 0.25f;



    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        // Puts the overlay into a known state whatever was left active in the scene: the bar on,
        // and the backdrops, loader and main prompts off.
        _iphoneNipple.SetActive(false);

        _consumersBar.SetActive(true);

        // Only the first instance to wake claims Instance. A later one still runs its Awake, but
        // static callers never reach it.
        if (Instance == null) {
			Instance = this;
		}

        _backdrop.gameObject.SetActive(false);
        _backdropShop.gameObject.SetActive(false);
        _loader.gameObject.SetActive(false);

        _basicPrompt.SetActive(false);
        _confirmPrompt.SetActive(false);
        _resultPrompt.SetActive(false);
        _pausePrompt.SetActive(false);
        _rewardPrompt.gameObject.SetActive(false);


        // Moves each prompt root to the world origin, so each opens at the same world position
        // whatever its position in the scene.
        _basicPrompt.transform.position = Vector3.zero;
        _confirmPrompt.transform.position = Vector3.zero;
        _resultPrompt.transform.position = Vector3.zero;
        _respawnPrompt.transform.position = Vector3.zero;
        _retryPrompt.transform.position = Vector3.zero;
        _pausePrompt.transform.position = Vector3.zero;
        _chapterInfoPromp.transform.position = Vector3.zero;
        _levelInfoPromp.transform.position = Vector3.zero;
        _livesContainer.transform.position = Vector3.zero;

        // Scene-specific start: the bedroom keeps the bar and blocks input unless the previous
        // scene was QRScan, and the Levels scene starts with the bar hidden until a prompt shows
        // it.
        string _sceneActive = SceneManager.GetActiveScene().name;
        if (_sceneActive == "Bedroom")
        {
            _consumersBar.SetActive(true);

            if (ScenePreloader._PrevScene != "QRScan")
            {
                AllowInteraction(false);
            }
        }
        else if (_sceneActive == "Levels")
        {
            _consumersBar.SetActive(false);
        }
    }





    /// <summary>
    /// Fade Backdrop
    /// </summary>
    IEnumerator FadeBackdrop(bool _fadeIn, GameObject _container)
    {
        // Fades the shared backdrop with iTween.ValueTo, which calls iTween_OnUpdate_Fade on each
        // step with the interpolated alpha. A fade-in returns at once; a fade-out waits _fixedTime
        // and then deactivates the backdrop. Both start from the current alpha, so a new fade
        // continues from wherever a previous one stopped.
        _backdrop.gameObject.SetActive(true);
        if (_container != null)
        {
            // Puts the backdrop one index before the container, so it draws just behind that
            // window; this assumes both share a parent. Example: a container at index 7 puts the
            // backdrop at 6, and if the backdrop sat above the container, the container shifts up
            // by one so the backdrop still sits directly before it.
            _backdrop.transform.SetSiblingIndex(_container.transform.GetSiblingIndex() - 1);
        }

        if (_fadeIn)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", _backdrop.color.a, "to", _fixedAlpha, "time", _fixedTime, "onupdatetarget", gameObject, "onupdate", "iTween_OnUpdate_Fade"));
        }
        else
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", _backdrop.color.a, "to", 0, "time", _fixedTime, "onupdatetarget", gameObject, "onupdate", "iTween_OnUpdate_Fade"));
            yield return new WaitForSeconds(_fixedTime);
            _backdrop.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// iTween calls this by name as the onupdate handler, so the name must match the string in
    /// FadeBackdrop. Only the alpha channel changes, and the backdrop keeps its colour.
    /// </summary>
    public void iTween_OnUpdate_Fade(float _value)
    {
        Color _col = _backdrop.color;
        _backdrop.color = new Color(_col.r, _col.g, _col.b, _value);
    }

    IEnumerator FadeBackdropShop(bool _fadeIn, GameObject _container)
    {
        // Same fade for the shop-layer backdrop, but without reordering siblings, so this backdrop
        // keeps its place in the hierarchy.
        _backdropShop.gameObject.SetActive(true);

        if (_fadeIn)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", _backdropShop.color.a, "to", _fixedAlpha, "time", _fixedTime, "onupdatetarget", gameObject, "onupdate", "iTween_OnUpdate_FadeShop"));
        }
        else
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", _backdropShop.color.a, "to", 0, "time", _fixedTime, "onupdatetarget", gameObject, "onupdate", "iTween_OnUpdate_FadeShop"));
            yield return new WaitForSeconds(_fixedTime);
            _backdropShop.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Named onupdate handler for FadeBackdropShop; only the alpha channel changes.
    /// </summary>
    public void iTween_OnUpdate_FadeShop(float _value)
    {
        Color _col = _backdropShop.color;
        _backdropShop.color = new Color(_col.r, _col.g, _col.b, _value);
    }



    /// <summary>
    /// Basic Prompt
    /// </summary>
    public void ShowBasicPrompt(string title, string message)
    {
        // Plain message box with no callback; closing it only hides it.
        _basicPrompt.SetActive(true);
        _basicTitle.text = title;
        _basicMessage.text = message;
    }
    public void OnCallback_ShowBasicPrompt_Close()
    {
        _basicPrompt.SetActive(false);
    }



    /// <summary>
    /// Confirm Prompt
    /// </summary>
    public void ShowConfirmPrompt(string title, string message, GameObject callback, string callbackMethod)
    {
        // Opens without a backdrop fade; the answer goes through
        // OnCallback_ShowConfirmPrompt_Confirm or _Close. Example: a base name of
        // "OnCallback_ShowPausePrompt_Exit" makes the receiver get
        // OnCallback_ShowPausePrompt_Exit_Confirm or OnCallback_ShowPausePrompt_Exit_Cancelled.
        _confirmPrompt.SetActive(true);
        _confirmTitle.text = title;
        _confirmMessage.text = message;
        _confirmCallback = callback;
        _confirmCallbackStirng = callbackMethod;
    }
    public void OnCallback_ShowConfirmPrompt_Confirm()
    {
        _confirmPrompt.SetActive(false);
        // SendMessage uses its default RequireReceiver option, so a receiver without the suffixed
        // method logs an error. The empty _Cancelled handlers in this class give those answers a
        // receiver.
        _confirmCallback.SendMessage(_confirmCallbackStirng + "_Confirm");
        _confirmCallback = null;
        _confirmCallbackStirng = string.Empty;
    }
    public void OnCallback_ShowConfirmPrompt_Close()
    {
        _confirmPrompt.SetActive(false);
        _confirmCallback.SendMessage(_confirmCallbackStirng + "_Cancelled");
        _confirmCallback = null;
        _confirmCallbackStirng = string.Empty;
    }



    /// <summary>
    /// Result Prompt
    /// </summary>
    public void ShowResultPrompt(int stars, int score, int prev_score, GameObject callback, string callbackMethod)
    {
        print("Stars; " + stars + " Score; " + score + " Prev; " + prev_score);

        _resultPrompt.SetActive(true);
        _resultText.text = score.ToString();
        _resultBestText.text = prev_score.ToString();
        // A previous score of 0 counts as no previous score, so the best field shows this run's
        // score. Example: a score of 900 with a previous score of 0 shows 900 as best.
        if (prev_score == 0)
        {
            _resultBestText.text = score.ToString();
        }
        _resultCallback = callback;
        _resultCallbackStirng = callbackMethod;
        // Every star is hidden first, so a lower result does not keep stars from an earlier
        // showing. stars must not exceed _resultStars.Length for the second loop.
        for (int i = 0; i < _resultStars.Length; i++)
        {
            _resultStars[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < stars; i++)
        {
            _resultStars[i].gameObject.SetActive(true);
        }


        EffectsUI.Instance.TickScore(score);



        // With the equality check below, the badge shows when the score beats or equals the
        // previous best. Example: with a previous best of 1500, a score of 1500 or 1600 shows it
        // and 1200 hides it.
        if (prev_score < score)
        {
            _resultsHighscore.SetActive(true);
        }
        else
        {
            _resultsHighscore.SetActive(false);
        }

        if (score == prev_score)
        {
            _resultsHighscore.SetActive(true);
        }
     }
    public void OnCallback_ShowResultPrompt_Close()
    {
        // Starts the 0.2 s shrink and then calls back at once, without waiting for the window to
        // finish closing.
        StartCoroutine(ShrinkAndClose(_resultPrompt.gameObject));
        _resultCallback.SendMessage(_resultCallbackStirng);
        _resultCallback = null;
        _resultCallbackStirng = string.Empty;
    }


    /// <summary>
    /// Maps the digit count of end_score to a .NET "D" format string. Example: 4520 has 4 digits
    /// and gives "D4", and counts above 7 fall back to "D1". A negative value counts its minus
    /// sign, so -5 gives "D2".
    /// </summary>
    string GetHashLength(int end_score)
    {
        int intLength = end_score.ToString().Length;
        if (intLength == 1)
        {
            return "D1";
        }
        else if (intLength == 2)
        {
            return "D2";
        }
        else if (intLength == 3)
        {
            return "D3";
        }
        else if (intLength == 4)
        {
            return "D4";
        }
        else if (intLength == 5)
        {
            return "D5";
        }
        else if (intLength == 6)
        {
            return "D6";
        }
        else if (intLength == 7)
        {
            return "D7";
        }
        else
        {
            return "D1";
        }
    }


    public void ShowRespawnPrompt(GameObject _callback, string _callbackMethod)
    {
        // Set

        _respawnBubbleQuan.text = ("+" + GlobalController.bubblesRespawn.ToString());
        _respawnGummyCost.text = GlobalController.costRespawn.ToString();
        _respawnText.text = ("Get " + GlobalController.bubblesRespawn.ToString() + " extra bubbles to continue?"); 

        // Open
        StartCoroutine(FadeBackdrop(true, _respawnPrompt));
        _consumersBar.SetActive(true);


        // Child 0 of each offer container stays hidden until its slide-in tween starts;
        // iTween_OnStart_Skip or iTween_OnStart_Advert then shows it.
        _respawnSkipContainer.transform.GetChild(0).gameObject.SetActive(false);
        _respawnAdvertContainer.transform.GetChild(0).gameObject.SetActive(false);

        _respawnPrompt.SetActive(true);

        _respawnCallback = _callback;
        _respawnCallbackMethod = _callbackMethod;
        _respawn_open = true;



        // Both offers go back to their parked y of -55 on every opening, and the chosen one is
        // tweened to -170 after a 1.5 s delay. An offer that is not chosen stays parked with its
        // child hidden.
        _respawnSkipContainer.transform.localPosition = new Vector3(0, -55f, 0);
        _respawnAdvertContainer.transform.localPosition = new Vector3(0, -55f, 0);



        _respawnSkipQuan.text = GlobalController.costSkip.ToString();
        // A player who has failed consecutively is offered skip instead of the advert. The advert
        // needs the rewarded-ad cap not yet reached and no advert already used for extra shots,
        // tracked by _respawnAdvertWatched.
        if (PlayerManager.Instance.PlayedOverConsecutive())
        {
            iTween.MoveTo(_respawnSkipContainer, iTween.Hash("position", new Vector3(0, -170, 0), "time", 0.5f, "delay", 1.5f, "islocal", true, "onstarttarget", gameObject, "onstart", "iTween_OnStart_Skip"));
        }
        else
        {
            // Either early return leaves no offer showing; the prompt itself is already open.
            if (AdsManager.Instance.IsCapReached(AdsManager.RewardedAdType.ExtraShot))
            {
                return;
            }

            if (_respawnAdvertWatched)
            {
                return;
            }

            iTween.MoveTo(_respawnAdvertContainer, iTween.Hash("position", new Vector3(0, -170, 0), "time", 0.5f, "delay", 1.5f, "islocal", true, "onstarttarget", gameObject, "onstart", "iTween_OnStart_Advert"));
        }
    }
    public void OnCallback_ShowRespawnPrompt_Close()
    {
        // Declining the respawn costs a life before the caller is told. The callback is optional
        // here, unlike in the confirm prompt.
        _respawnPrompt.SetActive(false);
        LivesManager.Instance.LoseLife();
        if (_respawnCallback != null)
        {
            _respawnCallback.SendMessage(_respawnCallbackMethod + "_Cancelled");
            _respawnCallbackMethod = string.Empty;
            _respawnCallback = null;
        }
        _respawn_open = false;
    }
    public void OnCallback_ShowRespawnPrompt_Confirm()
    {
        int _cost = GlobalController.costRespawn;
        int _gummies = PlayerManager.Instance.Gummies;

        // Too few gummies opens the shop and leaves the respawn prompt open, so the player can try
        // again after buying.
        if (_cost > _gummies)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            // Deducts and saves the cost and reports it, then resumes play with bubblesRespawn
            // extra bubbles and closes the prompt with a backdrop fade-out.
            PlayerManager.Instance.DecreaseUserConsumables(GlobalController.Consumables.Gummies, _cost);
            PlayerManager.Instance.SavePlayerData();
            AnalyticsManager.SendExtraShotsData(LevelManager.Instance.GetCurrentChapterLevel());

            EndLevelMenuScript.Instance.ContinueGame(GlobalController.bubblesRespawn);

            _respawnPrompt.SetActive(false);
            _consumersBar.SetActive(false);
            StartCoroutine(FadeBackdrop(false, null));
            _respawn_open = false;
        }
    }
    public void OnCallback_Respawn_MoreGummies_Confirm()
    {
        // Opens the gummy shop. The empty Cancelled handler below it only gives SendMessage a
        // receiver.
        ShowShopPrompt();
    }
    public void OnCallback_Respawn_MoreGummies_Cancelled()
    {

    }

    /// <summary>
    /// Advert
    /// </summary>


    public GameObject _loaderAdvert;
    public GameObject _loaderAdvertLives;

    public void OnCallback_Respawn_WatchAdvert()
    {
        Debug.Log("[Common UI] Watching advert for extra bubbles");

        // The loader stays up until OnCallback_Advert_Complete or OnCallback_Advert_Failed hides
        // it.
        AdsManager.Instance.Show_Rewarded_Video(AdsManager.RewardedAdType.ExtraShot);
        _loader.SetActive(true);
    }
    /// <summary>
    /// Continues with the amount the ad placement rewards rather than bubblesRespawn, then closes
    /// the respawn prompt as a paid respawn does.
    /// </summary>
    void OnCallback_Respawn_AdvertComplete(int _quantity)
    {
        EndLevelMenuScript.Instance.ContinueGame(_quantity);
        SpawnScript.Instance.continued = false;

        _respawnPrompt.SetActive(false);
        _consumersBar.SetActive(false);
        StartCoroutine(FadeBackdrop(false, null));
        _respawn_open = false;
    }

    /// <summary>
    /// Entry point for finished rewarded videos, where the ad type picks the reward path. Types
    /// other than ExtraShot and ExtraLife only log, report analytics and hide the loader.
    /// </summary>
    public void OnCallback_Advert_Complete(AdsManager.RewardedAdType _type, IronSourcePlacement _placement)
    {
        Debug.Log("[Common UI] Advert complete; " + _type);
        AnalyticsManager.SendAdvertVideoData(_type);

        if (_type == AdsManager.RewardedAdType.ExtraShot)
        {
            OnCallback_Respawn_AdvertComplete(_placement.getRewardAmount());
            // Set after the reward is paid, which stops later respawn prompts from offering the
            // advert.
            _respawnAdvertWatched = true;
        }
        if (_type == AdsManager.RewardedAdType.ExtraLife)
        {
            OnCallback_Lives_AdvertComplete(_placement.getRewardAmount());
        }

        _loader.SetActive(false);
    }
    /// <summary>
    /// A failed advert only removes the loader; the prompt that offered it stays open with its
    /// other choices.
    /// </summary>
    public void OnCallback_Advert_Failed(AdsManager.RewardedAdType _type)
    {
        Debug.Log("[Common UI] Advert failed; " + _type);
        _loader.SetActive(false);
    }




    /// <summary>
    /// Skipping charges costSkip gummies, and too few gummies opens the shop in both branches. In
    /// the Levels scene it ends the running level as a win at the three-star score. Elsewhere it
    /// writes three stars for the _levelChapter stored by the level info prompt, without playing
    /// the level.
    /// </summary>
    public void OnCallback_Skip()
    {
        int _cost = GlobalController.costSkip;
        int _gummies = PlayerManager.Instance.Gummies;

        if (SceneManager.GetActiveScene().name == "Levels")
        {
            if (_cost > _gummies)
            {
                OnCallback_Lives_MoreGummies_Confirm();
            }
            else
            {
                PlayerManager.Instance.DecreaseUserConsumables(GlobalController.Consumables.Gummies, _cost);
                Debug.Log("[Common UI] SKIPING LEVEL! - InGame");
                AnalyticsManager.SendSkippedData(LevelManager.Instance.GetCurrentChapterLevel());

                PlayerManager.Instance.ResetTracker();

                // The score is set to the level's three-star threshold before the victory
                // override, so the result uses that score.
                GeneralScript.Instance.OverrideScore(LevelManager.Instance.ScoreStarThree);
                GameplayManager.Instance.EndGameVictoryOverride();


                _consumersBar.SetActive(false);
                _respawnPrompt.SetActive(false);
                StartCoroutine(FadeBackdrop(false, null));
            }
        }
        else
        {
            if (_cost > _gummies)
            {
                OnCallback_Lives_MoreGummies_Confirm();
            }
            else
            {
                PlayerManager.Instance.DecreaseUserConsumables(GlobalController.Consumables.Gummies, _cost);
                Debug.Log("[Common UI] SKIPING LEVEL! - InMenu");
                AnalyticsManager.SendSkippedData(_levelChapter);

                // Looks up the three-star score of the stored chapter and level;
                // ShowLevelInfoPrompt must have set _levelChapter.
                int _score = LevelManager.Instance._OverviewChapter[_levelChapter.chapter]._level[_levelChapter.level].scoreStarThree;
                int _star = 3;

                // Lights every star on the level info prompt as it closes.
                for (int i = 0; i < _levelInfoStars.Length; i++)
                {
                    _levelInfoStars[i].gameObject.SetActive(true);
                }

                CloseLevelInfoPrompt();


                PlayerManager.Instance.ResetTracker();
                // Saves the level as finished with three stars and the three-star score, after the
                // tracker reset.
                PlayerManager.Instance.GameFinishedAndUpdate(_score, _star, _levelChapter);
                UIProgression.Instance.ForceReplay();
            }
        }
    }
    public void OnCallback_Skip_MoreGummies_Confirm()
    {
        ShowShopPrompt();
    }
    public void OnCallback_Skip_MoreGummies_Cancelled()
    {

    }




    /// <summary>
    /// Retry Prompt
    /// </summary>
    public void ShowRetryPrompt(GameObject _callback, string _callbackMethod)
    {
        // Retry opens like respawn, with the backdrop behind it and the bar shown. The caller's
        // receiver is stored for "_Confirm" or "_Cancelled".
        StartCoroutine(FadeBackdrop(true, _retryPrompt));
        _consumersBar.SetActive(true);


        _retryPrompt.SetActive(true);

        _retryCallback = _callback;
        _retryCallbackMethod = _callbackMethod;
        _retry_open = true;
    }
    public void OnCallback_ShowRetryPrompt_Close()
    {
        _retryPrompt.SetActive(false);
        _retry_open = false;
        if (_retryCallback != null)
        {
            _retryCallback.SendMessage(_retryCallbackMethod + "_Cancelled");
            _retryCallbackMethod = string.Empty;
            _retryCallback = null;
        }
    }
    public void OnCallback_ShowRetryPrompt_Confirm()
    {
        int _lives = PlayerManager.Instance.Lives;

        // With no lives, retry cannot go on: the lives store opens over it, and the retry prompt
        // stays up with its callback still pending.
        if (_lives <= 0)
        {
            Debug.LogError("[Common UI] User has no LIVES left... TODO; complete this section!");
            ShowLivesPrompt();

            return;
        }
        else
        {
            _retryPrompt.SetActive(false);
            _retry_open = false;
            if (_retryCallback != null)
            {
                _retryCallback.SendMessage(_retryCallbackMethod + "_Confirm");
                _retryCallbackMethod = string.Empty;
                _retryCallback = null;
            }
        }
    }



    /// <summary>
    /// Pause Prompt
    /// </summary>
    public void ShowPausePrompt()
    {
        // The incentive is shown while paused, and resume hides it again.
        StartCoroutine(FadeBackdrop(true, _pausePrompt));
        _consumersBar.SetActive(true);
        IncentiveManager.Instance.ShowIncentive();

        _pausePrompt.SetActive(true);

        isGamePaused = true;
    }
    public void OnCallback_ShowPausePrompt_Resume()
    {
        StartCoroutine(FadeBackdrop(false, null));
        _consumersBar.SetActive(false);
        IncentiveManager.Instance.HideIncentive();

        _pausePrompt.SetActive(false);

        isGamePaused = false;
        // Resume is the only place in this class that sets Time.timeScale, back to 1.
        SpawnScript.Instance.continued = true;
        Time.timeScale = 1;
    }
    public void OnCallback_ShowPausePrompt_Menu()
    {
        // Routes the answer to OnCallback_ShowPausePrompt_Exit_Confirm or _Cancelled below.
        ShowConfirmPrompt("Quit Level?", "Leaving the level will cause you to lose a life.", gameObject, "OnCallback_ShowPausePrompt_Exit");
    }
    public void OnCallback_ShowPausePrompt_Restart()
    {
        // With lives left, a restart asks for confirmation through the LoseLife handlers; with
        // none, it goes straight to the lives store.
        int _lives = PlayerManager.Instance.Lives;
        if (_lives > 0)
        {
            ShowConfirmPrompt("Restart?", "Restarting will cause you to lose a life.", gameObject, "OnCallback_ShowPausePrompt_Restart_LoseLife");
        }
        else
        {
            ////// Optionally refil lives...
            OnCallback_ShowPausePrompt_Restart_Refill_Confirm();
        }
    }
    public void OnCallback_ShowPausePrompt_Restart_Refill_Cancelled()
    {

    }
    public void OnCallback_ShowPausePrompt_Restart_Refill_Confirm()
    {
        ShowLivesPrompt();
    }
    public void OnCallback_ShowPausePrompt_Restart_LoseLife_Cancelled()
    {

    }
    public void OnCallback_ShowPausePrompt_Restart_LoseLife_Confirm()
    {
        // A confirmed restart costs a life, retries through EndLevelMenuScript and closes the
        // pause prompt; no backdrop fade is started here.
        LivesManager.Instance.LoseLife();
        EndLevelMenuScript.Instance.Callback_RetryUI_Confirm();
        _consumersBar.SetActive(false);

        _pausePrompt.SetActive(false);
        isGamePaused = false;
    }
    public void OnCallback_ShowPausePrompt_Exit_Cancelled()
    {

    }
    public void OnCallback_ShowPausePrompt_Exit_Confirm()
    {
        // Leaves through EndLevelMenuScript.GameDepart. The pause prompt is not deactivated here,
        // only the bar and the pause flag.
        EndLevelMenuScript.Instance.GameDepart();
        _consumersBar.SetActive(false);
        isGamePaused = false;
    }


    /// <summary>
    /// Rewards
    /// </summary>
    public void ShowRewardPrompt(GlobalController.Consumables _type, int _quantity, GameObject _callback, string _callbackMethod, bool _addToPlayer)
    {
        // Stores the callback, the grant flag and the reward before opening, because
        // CloseRewardPrompt needs all three.
        _rewardCallback = _callback;
        _rewardCallbackMethod = _callbackMethod;
        _reward_addToPlayer = _addToPlayer;

        _rewardType = new GlobalController.ConsumableInfo();
        _rewardType.consumable = _type;
        _rewardType.quantity = _quantity;

        StartCoroutine(FadeBackdrop(true, _rewardPrompt.gameObject));
        _rewardPrompt.gameObject.SetActive(true);

        // Display

        _rewardPrompt.Display(_type, _quantity);
    }
    /// <summary>
    /// The callback runs before the reward is added and saved, so its receiver sees the balance
    /// from before the grant.
    /// </summary>
    public void CloseRewardPrompt()
    {
        StartCoroutine(FadeBackdrop(false, null));
        _rewardPrompt.gameObject.SetActive(false);

        if (_rewardCallback != null)
        {
            _rewardCallback.SendMessage(_rewardCallbackMethod);
            _rewardCallback = null;
            _rewardCallbackMethod = string.Empty;
        }

        if (_reward_addToPlayer)
        {
            PlayerManager.Instance.IncreaseUserConsumables(_rewardType.consumable, _rewardType.quantity);
            PlayerManager.Instance.SavePlayerData();
        }

        _rewardType = null;
    }

    /// <summary>
    /// Chapter Info Prompt
    /// </summary>
    public void ShowChapterInfoPrompt(int _chapter, ChapterSelectionButton _button)
    {
        _chapterInfoBtn = _button;
        _chapterInfoPromp.SetActive(true);

        _chapterInfoTitle.text = LevelManager.Instance.GetChapterName(_chapter);

        PlayerManager.SaveData.ChapterLevelData _chapterData = PlayerManager.Instance.GetChapterData(_chapter);
        // Without save data only the title changes, and the other fields keep the text from the
        // last chapter shown.
        if (_chapterData == null) { return; }

        int _starSum = 0;
        // Each level is worth three stars. Example: four levels with 2, 3, 0 and 1 stars give 6/12
        // stars, 3/4 stages with at least one star, and 6/12 = 50%.
        int _starMax = _chapterData.level.Count * 3;
        for (int i = 0; i < _chapterData.level.Count; i++)
        {
            _starSum = (_starSum + _chapterData.level[i].stars);
        }
        _chapterInfoStars.text = _starSum.ToString() + "/" + _starMax.ToString();

        int _stageTally = 0;
        int _stageMax = _chapterData.level.Count;
        for (int i = 0; i < _chapterData.level.Count; i++)
        {
            if (_chapterData.level[i].stars > 0)
            {
                _stageTally++;
            }
        }
        _chapterInfoStalls.text = _stageTally.ToString() + "/" + _stageMax.ToString();

        // A zero sum goes straight to 0%, which also avoids dividing by a zero maximum when the
        // chapter has no levels.
        if (_starSum == 0)
        {
            _chapterInfoProgress.text = "0%";
        }
        else
        {
            // Mathf.RoundToInt rounds a .5 value to the even integer, so a chapter at 1/8 of its
            // stars shows 12%, not 13%.
            float percentageInFloat = ((float)_starSum / _starMax) * 100f;
            // This is the number without percentage symbol
            _chapterInfoProgress.text = Mathf.RoundToInt(percentageInFloat).ToString() + "%";
        }
    }
    public void CloseChapterInfoPrompt()
    {
        _chapterInfoPromp.SetActive(false);
    }
    public void OnCallback_ChapterInfo_Return()
    {
        CloseChapterInfoPrompt();
        BedroomUI.Instance.ChapterWindowClose();
    }
    public void OnCallback_ChapterInfo_Play()
    {
        // Forwards to the chapter button stored by ShowChapterInfoPrompt.
        _chapterInfoBtn.Callback_Play();
    }

    /// <summary>
    /// Level Info Prompt
    /// </summary>
    public void ShowLevelInfoPrompt(ChapterLevel _chapterLevel)
    {
        StartCoroutine(FadeBackdrop(true, _levelInfoPromp.gameObject));
        _levelInfoPromp.SetActive(true);

        // The skip button's child stays hidden until its tween starts, as in the respawn prompt.
        _levelInfoSkipContainer.transform.GetChild(0).gameObject.SetActive(false);

        _levelChapter = _chapterLevel;
        _levelInfoTitleChapter.text = LevelManager.Instance.GetChapterName(_chapterLevel.chapter);

        // Converts chapter and zero-based level into one running level number by adding the level
        // counts of earlier chapters. Example: chapter 2, level 4, with 10 and 12 levels in
        // chapters 0 and 1 gives 4 + 22 = 26, shown as "Level 27". The lookups need at least nine
        // chapters in LevelManager._chapters.
        int _levelNumberSingle = 0;
        int ch1 = LevelManager.Instance._chapters[0]._levels.Count;
        int ch2 = LevelManager.Instance._chapters[1]._levels.Count;
        int ch3 = LevelManager.Instance._chapters[2]._levels.Count;
        int ch4 = LevelManager.Instance._chapters[3]._levels.Count;
        int ch5 = LevelManager.Instance._chapters[4]._levels.Count;
        int ch6 = LevelManager.Instance._chapters[5]._levels.Count;
        int ch7 = LevelManager.Instance._chapters[6]._levels.Count;
        int ch8 = LevelManager.Instance._chapters[7]._levels.Count;
        int ch9 = LevelManager.Instance._chapters[8]._levels.Count;

        if (_chapterLevel.chapter == 0) { _levelNumberSingle = _chapterLevel.level; }
        if (_chapterLevel.chapter == 1) { _levelNumberSingle = _chapterLevel.level + ch1; }
        if (_chapterLevel.chapter == 2) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2); }
        if (_chapterLevel.chapter == 3) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3); }
        if (_chapterLevel.chapter == 4) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3 + ch4); }
        if (_chapterLevel.chapter == 5) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3 + ch4 + ch5); }
        if (_chapterLevel.chapter == 6) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3 + ch4 + ch5 + ch6); }
        if (_chapterLevel.chapter == 7) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3 + ch4 + ch5 + ch6 + ch7); }
        if (_chapterLevel.chapter == 8) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3 + ch4 + ch5 + ch6 + ch7 + ch8); }
        if (_chapterLevel.chapter == 9) { _levelNumberSingle = _chapterLevel.level + (ch1 + ch2 + ch3 + ch4 + ch5 + ch6 + ch7 + ch8 + ch9); }

        // Turns the zero-based index into the one-based number shown.
        _levelNumberSingle++;
        _levelInfoTitleLevel.text = "Level " + _levelNumberSingle;

        PlayerManager.SaveData.LevelData _levelData = PlayerManager.Instance.GetChapterLevelData(_chapterLevel);
        LevelManager.OverviewLevel _levelInfo = LevelManager.Instance._OverviewChapter[_chapterLevel.chapter]._level[_chapterLevel.level];

        // GetChapterLevelData must return data for this level; its points and stars are read
        // directly.
        _levelInfoScore.text = _levelData.points.ToString();

        // Star i shows when the saved stars exceed i, so 2 stars lights indices 0 and 1.
        for (int i = 0; i < _levelInfoStars.Length; i++)
        {
            _levelInfoStars[i].gameObject.SetActive(false);
            if (_levelData.stars > i)
            {
                _levelInfoStars[i].gameObject.SetActive(true);
            }
        }

        _levelInfoSkipContainer.transform.localPosition = new Vector3(0, -30f, 0);
        _levelInfoSkipQuan.text = GlobalController.costSkip.ToString();


        // The skip offer needs three things, checked in turn: this is the level last played, it
        // has failed at least countSkipFails times in a row, and it has no stars yet. Any miss
        // leaves the offer parked at y -30 with its child hidden.
        ChapterLevel _lastPlayed = PlayerManager.Instance._PlayerSaveData.levelTracker.lastLevelPlayed;
        if (_lastPlayed.chapter != _chapterLevel.chapter || _lastPlayed.level != _chapterLevel.level)
        {
            return;
        }

        if (PlayerManager.Instance._PlayerSaveData.levelTracker.levelConsecutiveCount < GlobalController.countSkipFails)
        {
            return;
        }

        if (PlayerManager.Instance._PlayerSaveData.chapterLevelData[_chapterLevel.chapter].level[_chapterLevel.level].stars > 0)
        {
            return;
        }

        iTween.MoveTo(_levelInfoSkipContainer, iTween.Hash("position", new Vector3(0, -170, 0), "time", 0.5f, "delay", 1.5f, "islocal", true, "onstart", "iTween_OnStart_Skip", "onstarttarget", gameObject));
    }

    /// <summary>
    /// Shared onstart handler for both skip tweens. It reveals the skip button on both the respawn
    /// and the level info prompt, whichever one started the tween.
    /// </summary>
    public void iTween_OnStart_Skip()
    {
        _respawnSkipContainer.transform.GetChild(0).gameObject.SetActive(true);
        _levelInfoSkipContainer.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Shared onstart handler for both advert tweens; it reveals the advert button on both the
    /// respawn prompt and the lives store.
    /// </summary>
    public void iTween_OnStart_Advert()
    {
        _respawnAdvertContainer.transform.GetChild(0).gameObject.SetActive(true);
        _livesAdvertContainer.transform.GetChild(0).gameObject.SetActive(true);
    }

    public void CloseLevelInfoPrompt()
    {
        // Fades the backdrop and shrinks the window in parallel, taking 0.25 s and 0.2 s.
        StartCoroutine(FadeBackdrop(false, null));
        StartCoroutine(ShrinkAndClose(_levelInfoPromp.gameObject));
    }
    public void OnCallback_LevelInfo_Play()
    {
        // With no lives, the lives store opens instead of the level loading.
        if (PlayerManager.Instance.Lives <= 0)
        {
            OnCallback_ShowPausePrompt_Restart_Refill_Confirm();
        }
        else
        {
            // The first play of chapter 0, level 1 without the notification flag asks about
            // notifications instead of loading. The answer arrives in
            // OnCallback_Notifications_Confirm or _Cancelled, and neither of them loads the scene.
            if (!PlayerManager.Instance._PlayerSaveData.systemNotification && _levelChapter.chapter == 0 && _levelChapter.level == 1)
            {
                CommonUI.Instance.ShowConfirmPrompt("Notifications", "Would you like Tiana to send you notifications throughout her adventure?", this.gameObject, "OnCallback_Notifications");
            }
            else
            {
                ScenePreloader.Instance.BeginLoadScene("Levels");
            }
        }
    }
    public void OnCallback_Notifications_Confirm()
    {
        // Either answer sets systemNotification and saves it, so the question is not asked again,
        // and both initiate notifications.
        PlayerManager.Instance._PlayerSaveData.systemNotification = true;
        PlayerManager.Instance.SavePlayerData();
        Common.Instance.Notifications_Initiate();
    }
    public void OnCallback_Notifications_Cancelled()
    {
        PlayerManager.Instance._PlayerSaveData.systemNotification = true;
        PlayerManager.Instance.SavePlayerData();
        Common.Instance.Notifications_Initiate();
    }


    /// <summary>
    /// Global Tricks
    /// </summary>
    IEnumerator ShrinkAndClose(GameObject _window)
    {
        // Scales to zero over 0.2 s and then deactivates; the window is left at zero local scale.
        iTween.ScaleTo(_window, iTween.Hash("scale", Vector3.zero, "time", 0.2f, "islocal", true));
        yield return new WaitForSeconds(0.2f);
        _window.SetActive(false);
    }



    /// <summary>
    /// Powerup Shop
    /// </summary>
    public void ShowPowerupPrompt()
    {
        // Four fixed slots in A to D order; _powerupCosts and _powerupQuants need at least four
        // entries each.
        StartCoroutine(FadeBackdrop(true, _powerupContainer));
        _powerupContainer.SetActive(true);
        _consumersBar.SetActive(true);
        _powerup_open = true;

        _powerupCosts[0].text = GlobalController.costPowerupA.ToString();
        _powerupCosts[1].text = GlobalController.costPowerupB.ToString();
        _powerupCosts[2].text = GlobalController.costPowerupC.ToString();
        _powerupCosts[3].text = GlobalController.costPowerupD.ToString();

        _powerupQuants[0].text = "+" + GlobalController.quanPowerupA.ToString();
        _powerupQuants[1].text = "+" + GlobalController.quanPowerupB.ToString();
        _powerupQuants[2].text = "+" + GlobalController.quanPowerupC.ToString();
        _powerupQuants[3].text = "+" + GlobalController.quanPowerupD.ToString();
    }
    /// <summary>
    /// Reopens the four-item store after the _fixedTime wait; the bar and _powerup_open are not set
    /// on this path.
    /// </summary>
    IEnumerator ShowPowerupPrompt_Delay()
    {
        yield return new WaitForSeconds(_fixedTime);
        StartCoroutine(FadeBackdrop(true, _powerupContainer));
        _powerupContainer.SetActive(true);
    }
    public void OnCallback_Powerup_Close()
    {
        StartCoroutine(FadeBackdrop(false, null));
        _powerupContainer.SetActive(false);
        _consumersBar.SetActive(false);
        _powerup_open = false;
    }
    /// <summary>
    /// Each of the four buy buttons looks up its consumable and sends a short balance to the shop.
    /// Otherwise it asks for confirmation through OnCallback_Powerup_Purchase_Confirm or
    /// _Cancelled, and the store stays open behind either window.
    /// </summary>
    public void OnCallback_Powerup_A()
    {
        print("[CommonUI] Purchase A");
        _powerupConsumables = GlobalController.GetConsumerInfo(GlobalController.Consumables.PowerupA);

        int _gummy = PlayerManager.Instance.Gummies;

        if (_powerupConsumables.cost > _gummy)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            ShowConfirmPrompt("Swap?", "Buy one " + _powerupConsumables.name + " for " + _powerupConsumables.cost + " gummies?", this.gameObject, "OnCallback_Powerup_Purchase");
        }
    }
    public void OnCallback_Powerup_B()
    {
        print("[CommonUI] Purchase B");
        _powerupConsumables = GlobalController.GetConsumerInfo(GlobalController.Consumables.PowerupB);

        int _gummy = PlayerManager.Instance.Gummies;

        if (_powerupConsumables.cost > _gummy)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            ShowConfirmPrompt("Swap?", "Buy one " + _powerupConsumables.name + " for " + _powerupConsumables.cost + " gummies?", this.gameObject, "OnCallback_Powerup_Purchase");
        }
    }
    public void OnCallback_Powerup_C()
    {
        print("[CommonUI] Purchase C");
        _powerupConsumables = GlobalController.GetConsumerInfo(GlobalController.Consumables.PowerupC);

        int _gummy = PlayerManager.Instance.Gummies;

        if (_powerupConsumables.cost > _gummy)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            ShowConfirmPrompt("Swap?", "Buy one " + _powerupConsumables.name + " for " + _powerupConsumables.cost + " gummies?", this.gameObject, "OnCallback_Powerup_Purchase");
        }
    }
    public void OnCallback_Powerup_D()
    {
        print("[CommonUI] Purchase D");
        _powerupConsumables = GlobalController.GetConsumerInfo(GlobalController.Consumables.PowerupD);

        int _gummy = PlayerManager.Instance.Gummies;

        if (_powerupConsumables.cost > _gummy)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            // D's message spells out its quantity with NumberToAlpha instead of saying "one".
            ShowConfirmPrompt("Swap?", "Buy " + GlobalController.NumberToAlpha(_powerupConsumables.quantity) + " " + _powerupConsumables.name + " for " + _powerupConsumables.cost + " gummies?", this.gameObject, "OnCallback_Powerup_Purchase");
        }
    }
    public void OnCallback_Powerup_Purchase_Confirm()
    {
        // The charge comes from the costPowerup field that matches the stored consumable, not from
        // _powerupConsumables.cost, and a consumable outside A to D charges 0.
        int _cost = 0;
        if (_powerupConsumables.consumable == GlobalController.Consumables.PowerupA) { _cost = GlobalController.costPowerupA; }
        if (_powerupConsumables.consumable == GlobalController.Consumables.PowerupB) { _cost = GlobalController.costPowerupB; }
        if (_powerupConsumables.consumable == GlobalController.Consumables.PowerupC) { _cost = GlobalController.costPowerupC; }
        if (_powerupConsumables.consumable == GlobalController.Consumables.PowerupD) { _cost = GlobalController.costPowerupD; }

        PlayerManager.Instance.DecreaseUserConsumables(GlobalController.Consumables.Gummies, _cost);
        PlayerManager.Instance.IncreaseUserConsumables(_powerupConsumables.consumable, _powerupConsumables.quantity);
        PlayerManager.Instance.SavePlayerData();

        _consumersBar.SetActive(false);
        _powerupConsumables = null;
        _powerupContainer.SetActive(false);
        _powerup_open = false;
        StartCoroutine(FadeBackdrop(false, null));
    }
    public void OnCallback_Powerup_Purchase_Cancelled()
    {

    }
    public void OnCallback_Powerup_MoreGummies_Confirm()
    {
        // Closes the store, then sets _powerup_open back to true so a later shop close knows a
        // power-up store was open.
        OnCallback_Powerup_Close();
        _powerup_open = true;

        ShowShopPrompt();
    }
    public void OnCallback_Powerup_MoreGummies_Cancelled()
    {

    }


    /// <summary>
    /// Powerup Singular
    /// </summary>
    public void ShowPowerupSingularPrompt(GlobalController.ConsumableInfo _product)
    {
        StartCoroutine(FadeBackdrop(true, _powerupContainer));

        _powerupSingularTitle.text = _product.name.ToString();
        _powerupSingularCost.text = _product.cost.ToString();
        _powerupSingularBody.text = _product.desc.ToString();
        _powerupSingularQuan.text = "+" + _product.quantity.ToString();
        _powerupSingularIcon.sprite = _product.icon;

        _powerupSingularContainer.SetActive(true);
        _consumersBar.SetActive(true);
        _powerup_open = true;

        // Stored last. It is also the product that the lives or shop close reopens this prompt
        // with.
        _powerupSingularConsumables = _product;
    }
    public void OnCallback_PowerupSingular_Close()
    {
        StartCoroutine(FadeBackdrop(false, null));
        _powerupSingularContainer.SetActive(false);
        _consumersBar.SetActive(false);
        _powerup_open = false;
    }
    public void OnCallback_PowerupSingular_Purchase()
    {
        print("[CommonUI] PowerUp " + _powerupSingularConsumables.name);

        int _gummy = PlayerManager.Instance.Gummies;

        // Unlike the four-item store there is no confirm step: with enough gummies the purchase
        // happens at once.
        if (_powerupSingularConsumables.cost > _gummy)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            OnCallback_PowerupSingular_Purchase_Confirm();
        }
    }
    void OnCallback_PowerupSingular_Purchase_Confirm()
    {
        PlayerManager.Instance.DecreaseUserConsumables(GlobalController.Consumables.Gummies, _powerupSingularConsumables.cost);
        PlayerManager.Instance.IncreaseUserConsumables(_powerupSingularConsumables.consumable, _powerupSingularConsumables.quantity);
        PlayerManager.Instance.SavePlayerData();

        // Flies the product icon to the matching power-up button in PowerupUI; only A to D have a
        // target.
        if (_powerupSingularConsumables.consumable == GlobalController.Consumables.PowerupA) { EffectsUI.Instance.CollectPowerup(_powerupSingularIcon.gameObject, PowerupUI.Instance._btnPowerupA.transform); }
        if (_powerupSingularConsumables.consumable == GlobalController.Consumables.PowerupB) { EffectsUI.Instance.CollectPowerup(_powerupSingularIcon.gameObject, PowerupUI.Instance._btnPowerupB.transform); }
        if (_powerupSingularConsumables.consumable == GlobalController.Consumables.PowerupC) { EffectsUI.Instance.CollectPowerup(_powerupSingularIcon.gameObject, PowerupUI.Instance._btnPowerupC.transform); }
        if (_powerupSingularConsumables.consumable == GlobalController.Consumables.PowerupD) { EffectsUI.Instance.CollectPowerup(_powerupSingularIcon.gameObject, PowerupUI.Instance._btnPowerupD.transform); }

        AnalyticsManager.SendPurchaseData(_powerupSingularConsumables.consumable, _powerupSingularConsumables.quantity, _powerupSingularConsumables.cost, "PowerUps");

        _consumersBar.SetActive(false);
        _powerupSingularConsumables = null;
        _powerupSingularContainer.SetActive(false);
        _powerup_open = false;
        StartCoroutine(FadeBackdrop(false, null));
    }
    public void OnCallback_PowerupSingular_Purchase_Cancelled()
    {

    }
    public void OnCallback_PowerupSingular_MoreGummies_Confirm()
    {
        // Same sequence as the four-item store: close, restore _powerup_open, then open the shop
        // so its close reopens this prompt.
        OnCallback_PowerupSingular_Close();
        _powerup_open = true;

        ShowShopPrompt();
    }
    public void OnCallback_PowerupSingular_MoreGummies_Cancelled()
    {

    }


    /// <summary>
    /// Lives
    /// </summary>
    public void ShowLivesPrompt()
    {
        _livesCost.text = GlobalController.livesCost.ToString();

        // Only one shop-layer window shows at a time: an open shop or starter pack is closed
        // first, and the lives store opens _fixedTime later from ShowLivesPrompt_Delay. The
        // delayed path does not touch the bar.
        if (_shopContainer.activeSelf)
        {
            OnCallback_Shop_Close();
            StartCoroutine(ShowLivesPrompt_Delay());
        }
        else if (_starterPackContainer.activeSelf)
        {
            OnCallback_Incentives_Close();
            StartCoroutine(ShowLivesPrompt_Delay());
        }
        else
        {
            StartCoroutine(FadeBackdropShop(true, _livesContainer));
            _livesContainer.SetActive(true);
            _consumersBar.SetActive(true);
        }

        // The advert offer is reset to hidden and parked at y -55 on every opening, and the checks
        // below decide whether it slides in.
        _livesAdvertContainer.transform.GetChild(0).gameObject.SetActive(false);
        _livesAdvertContainer.transform.localPosition = new Vector3(0, -55f, 0);


        if (LivesManager.Instance.HasUnlimtiedLives())
        {
            Debug.Log("[Advert] has umlimited lives");
            return;
        }

        // An advert is offered only once livePenalties holds at least livesAdvert entries; with
        // fewer, the method returns here.
        if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count < GlobalController.livesAdvert)
        {
            Debug.Log("[Advert] has max lives");
            return;
        }

        if (AdsManager.Instance.IsCapReached(AdsManager.RewardedAdType.ExtraLife))
        {
            Debug.Log("[Advert] lives cap reached");
            return;
        }

        iTween.MoveTo(_livesAdvertContainer, iTween.Hash("position", new Vector3(0, -170, 0), "time", 0.5f, "delay", 1.5f, "islocal", true, "onstarttarget", gameObject, "onstart", "iTween_OnStart_Advert"));
    }
    IEnumerator ShowLivesPrompt_Delay()
    {
        yield return new WaitForSeconds(_fixedTime);
        StartCoroutine(FadeBackdropShop(true, _livesContainer));
        _livesContainer.SetActive(true);
    }
    public void OnCallback_Lives_Purchase()
    {
        print("[CommonUI] Lives purchase");

        int _gummy = PlayerManager.Instance.Gummies;
        int _lives = PlayerManager.Instance.Lives;
        // Full lives stop the purchase with a message, and a short balance goes to the shop
        // instead.
        if (_lives >= GlobalController.livesMaximum)
        {
            ShowBasicPrompt("Maxed", "You already have the maximum amount of lives.");
            return;
        }

        if (GlobalController.livesCost > _gummy)
        {
            OnCallback_Lives_MoreGummies_Confirm();
        }
        else
        {
            _lives_difference = GlobalController.livesMaximum - PlayerManager.Instance.Lives;
            OnCallback_Lives_Purchase_Confirm();
        }
    }
    public void OnCallback_Lives_WatchAdvert()
    {
        Debug.Log("[Common UI] Lives playing advert...");

        AdsManager.Instance.Show_Rewarded_Video(AdsManager.RewardedAdType.ExtraLife);
        _loader.SetActive(true);
    }
    /// <summary>
    /// Hides the loader, adds the rewarded lives, saves, animates them and closes the store through
    /// the normal close path.
    /// </summary>
    void OnCallback_Lives_AdvertComplete(int _quan)
    {
        _loader.SetActive(false);

        LivesManager.Instance.AddLives(_quan);
        PlayerManager.Instance.SavePlayerData();
        PurchaseFX.Instance.AddLives(_quan);
        OnCallback_Lives_Close();
    }

    /// <summary>
    /// After the lives store closes, the single power-up prompt reopens if it was open. Otherwise
    /// the bar stays as it is under pause, respawn or retry, and it is hidden only in the Levels
    /// scene when none of those is open.
    /// </summary>
    public void OnCallback_Lives_Close()
    {
        _livesContainer.SetActive(false);
        StartCoroutine(FadeBackdropShop(false, null));

        if (_powerup_open)
        {
            ShowPowerupSingularPrompt(_powerupSingularConsumables);
        } 
        else
        {
            if (_pausePrompt.activeSelf)
            {
                
            }
            else if (_respawn_open)
            {
                
            }
            else if (_retry_open)
            {
                
            }
            else
            {
                if (SceneManager.GetActiveScene().name == "Levels")
                {
                    _consumersBar.SetActive(false);

                }
            }
        }
    }
    void OnCallback_Lives_Purchase_Confirm()
    {
        // The charge and refill are saved before the animation and close. Analytics reports
        // livesMaximum as the quantity whatever the gap was.
        PlayerManager.Instance.DecreaseUserConsumables(GlobalController.Consumables.Gummies, GlobalController.livesCost);
        LivesManager.Instance.RefillLives();
        PlayerManager.Instance.SavePlayerData();

        PurchaseFX.Instance.AddLives(_lives_difference);
        _lives_difference = 0;

        OnCallback_Lives_Close();

        AnalyticsManager.SendPurchaseData(GlobalController.Consumables.Lives, GlobalController.livesMaximum, GlobalController.livesCost, "LivesRefil");
    }
    public void OnCallback_Lives_MoreGummies_Confirm()
    {
        ShowShopPrompt();
    }
    public void OnCallback_Lives_MoreGummies_Cancelled()
    {

    }


    /// <summary>
    /// Receipt Validation
    /// </summary>
    public bool ProcessPurchase(Product e)
    {
        // A purchase counts as valid unless the validator throws IAPSecurityException; other
        // exception types are not caught here.
        bool validPurchase = true; // Presume valid for platforms with no R.V.

        // Prepare the validator with the secrets we prepared in the Editor
        // obfuscation window.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
            AppleTangle.Data(), Application.identifier);

        // Unity IAP's CrossPlatformValidator checks the receipt against the store key data built
        // into the app and the app identifier. On success, each receipt entry is logged.
        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] result = validator.Validate(e.receipt);

            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt p in result)
            {
                Debug.Log(p.productID);
                Debug.Log(p.purchaseDate);
                Debug.Log(p.transactionID);
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        return validPurchase;

    }

    /// <summary>
    /// IAP
    /// </summary>
    public void ShowShopPrompt()
    {
        // The "n0" format groups thousands with no decimals, so 12000 shows as "12,000" in an
        // English culture. The six slots hold gummies_a to gummies_f.
        _shopQuantities[0].text = GlobalController.quanGummiesA.ToString("n0");
        _shopQuantities[1].text = GlobalController.quanGummiesB.ToString("n0");
        _shopQuantities[2].text = GlobalController.quanGummiesC.ToString("n0");
        _shopQuantities[3].text = GlobalController.quanGummiesD.ToString("n0");
        _shopQuantities[4].text = GlobalController.quanGummiesE.ToString("n0");
        _shopQuantities[5].text = GlobalController.quanGummiesF.ToString("n0");

        IncentiveManager.Instance.HideIncentive();

        if (_livesContainer.activeSelf)
        {
            OnCallback_Lives_Close();
            StartCoroutine(ShowShopPrompt_Delay());
        }
        else if (_starterPackContainer.activeSelf)
        {
            OnCallback_Incentives_Close();
            // OnCallback_Incentives_Close has just cleared _incentive_open, so it is set again
            // after the call; OnCallback_Shop_Close then returns to the starter pack.
            _incentive_open = true;
            StartCoroutine(ShowShopPrompt_Delay());
        }
        else
        {
            StartCoroutine(FadeBackdropShop(true, _shopContainer));
            _shopContainer.SetActive(true);
            _consumersBar.SetActive(true);
        }
    }
    IEnumerator ShowShopPrompt_Delay()
    {
        yield return new WaitForSeconds(_fixedTime);
        StartCoroutine(FadeBackdropShop(true, _shopContainer));
        _shopContainer.SetActive(true);
        IncentiveManager.Instance.HideIncentive();
    }
    /// <summary>
    /// The loader shows until the purchase completes or fails. Both paths hide it, the success path
    /// through OnCallback_Shop_Close.
    /// </summary>
    public void OnCallback_Shop_OnPurchase()
    {
        _loader.SetActive(true);
    }
    public void OnCallback_Shop_OnPurchaseComplete(Product _product)
    {
        // An invalid receipt goes down the failure path with SignatureInvalid and grants nothing.
        bool _checkPurchase = ProcessPurchase(_product);
        if (!_checkPurchase)
        {
            Debug.LogError("Invalid Reciept");
            OnCallback_Shop_OnPurcahseFailed(_product, PurchaseFailureReason.SignatureInvalid);

            return;
        }

        print("[CommonUI] Purchase made; " + _product.definition.id);

        // Maps the product id to a gummy amount; gummies_c and the later ids also grant unlimited
        // lives. An id not listed grants 0 gummies but still saves and closes the shop.
        int _amount = 0;
        if (_product.definition.id == "gummies_a") { _amount = GlobalController.quanGummiesA; }
        if (_product.definition.id == "gummies_b") { _amount = GlobalController.quanGummiesB; }
        if (_product.definition.id == "gummies_c") { _amount = GlobalController.quanGummiesC; LivesManager.Instance.UnlimitedLives(); }
        if (_product.definition.id == "gummies_d") { _amount = GlobalController.quanGummiesD; LivesManager.Instance.UnlimitedLives(); }
        if (_product.definition.id == "gummies_e") { _amount = GlobalController.quanGummiesE; LivesManager.Instance.UnlimitedLives(); }
        if (_product.definition.id == "gummies_f") { _amount = GlobalController.quanGummiesF; LivesManager.Instance.UnlimitedLives(); }
        if (_product.definition.id == "gummies_g") { _amount = GlobalController.quanGummiesG; LivesManager.Instance.UnlimitedLives(); }
        PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.Gummies, _amount);
        PlayerManager.Instance.SavePlayerData();
        PurchaseFX.Instance.AddGummies(_amount);

        // Analytics gets the store's localized price and its ISO currency code.
        float _price_worth = (float)_product.metadata.localizedPrice;
        AnalyticsManager.SendPurchaseData(GlobalController.Consumables.Gummies, _amount, _price_worth, _product.metadata.isoCurrencyCode.ToString());

        OnCallback_Shop_Close();
    }
    public void OnCallback_Shop_OnPurcahseFailed(Product _product, PurchaseFailureReason _reason)
    {
        print("[CommonUI] Purchase failed; " + _product);
        print("[CommonUI] Purchase reason; " + _reason);

        _loader.SetActive(false);
        ShowPurchaseFailedPrompt();

    }
    public void OnCallback_Shop_Close()
    {
        // The shop is deactivated first, so the ShowPowerupSingularPrompt or ShowIncentivePrompt
        // call below finds it closed and opens directly instead of closing it again.
        _shopContainer.SetActive(false);
        _loader.SetActive(false);
        StartCoroutine(FadeBackdropShop(false, null));
        IncentiveManager.Instance.ShowIncentive();

        // If the shop was reached from the single power-up prompt, that prompt reopens with its
        // stored product. Otherwise an open starter-pack offer reappears.
        if (_powerup_open && _powerupSingularConsumables != null)
        {
            ShowPowerupSingularPrompt(_powerupSingularConsumables);
        } 
        else if (_incentive_open)
        {
            ShowIncentivePrompt();
        }
        else
        {
            if (_pausePrompt.activeSelf)
            {

            }
            else if (_respawn_open)
            {

            }
            else if (_retry_open)
            {

            }
            else
            {
                if (SceneManager.GetActiveScene().name == "Levels")
                {
                    _consumersBar.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Incentives
    /// </summary>
    IEnumerator Co_LoadWorthValue()
    {
        // Prices load only once: if either label already differs from "--", the coroutine stops.
        if (_starterPackWorth[0].text != "--" || _starterPackWorth[1].text != "--")
        { 
            yield break; 
        }

        // Polls once per frame until both IAP buttons report ready.
        while (!_iapButton[0].IsReady() || !_iapButton[1].IsReady())
        {
            print("not ready");
            yield return null;
        }

        // Example: a price of 1.99 times 5.8 is 11.542, which rounds to 12, and "F" gives 12.00
        // after the currency code, as in "USD12.00".
        decimal _worthA = _iapButton[0].GetPrice() * 5.8m;
        float _roundedA = Mathf.Round((float)_worthA);
        _starterPackWorth[0].text = _iapButton[0].GetCurrencyCode() + _roundedA.ToString("F");

        decimal _worthB = _iapButton[1].GetPrice() * 4.45m;
        float _roundedB = Mathf.Round((float)_worthB);
        _starterPackWorth[1].text = _iapButton[1].GetCurrencyCode() + _roundedB.ToString("F");

    }


    public void ShowIncentivePrompt()
    {
        _starterPackATimer.text = IncentiveManager.Instance.GetTimeFormatted() + " Remaining";
        _starterPackBTimer.text = IncentiveManager.Instance.GetTimeFormatted() + " Remaining";
        _starterPackQuantities[0].text = GlobalController.starterPackA_quanGummies.ToString("n0");
        _starterPackQuantities[1].text = GlobalController.starterPackB_quanGummies.ToString("n0");

        // Runs on every opening; after the first load it returns at once.
        StartCoroutine(Co_LoadWorthValue());

        // Same one-window rule as the lives store: an open lives store or shop closes, and the
        // starter pack opens _fixedTime later.
        if (_livesContainer.activeSelf)
        {
            OnCallback_Lives_Close();
            StartCoroutine(ShowIncentivePrompt_Delay());
        }
        else if (_shopContainer.activeSelf)
        {
            OnCallback_Shop_Close();
            StartCoroutine(ShowIncentivePrompt_Delay());
        }
        else
        {
            StartCoroutine(FadeBackdropShop(true, _starterPackContainer));
            _starterPackContainer.SetActive(true);
            IncentiveManager.Instance.HideIncentive();
        }
    }
    IEnumerator ShowIncentivePrompt_Delay()
    {
        yield return new WaitForSeconds(_fixedTime);
        StartCoroutine(FadeBackdropShop(true, _starterPackContainer));
        _starterPackContainer.SetActive(true);
        IncentiveManager.Instance.HideIncentive();
    }
    /// <summary>
    /// Opens the starter pack without a backdrop, a price load or an incentive change, and copies
    /// pack A's timer text to B.
    /// </summary>
    public void ShowStarterPackPrompt()
    {
        _starterPackContainer.SetActive(true);

        _starterPackATimer.text = IncentiveManager.Instance.GetTimeFormatted() + " Remaining";
        _starterPackBTimer.text = _starterPackATimer.text;
    }
    public void OnCallback_Incentives_Close()
    {
        // Clears _incentive_open; a caller that replaces this window with the shop sets it again
        // afterwards.
        IncentiveManager.Instance.ShowIncentive();
        _starterPackContainer.SetActive(false);
        _loader.SetActive(false);
        StartCoroutine(FadeBackdropShop(false, null));
        _incentive_open = false;
    }
    public void OnCallback_Incentives_OnPurchase()
    {
        _loader.SetActive(true);
    }
    public void OnCallback_Incentives_OnPurchaseComplete(Product _product)
    {
        bool _checkPurchase = ProcessPurchase(_product);
        if (!_checkPurchase)
        {
            Debug.LogError("Invalid Reciept");
            OnCallback_Incentives_OnPurcahseFailed(_product, PurchaseFailureReason.SignatureInvalid);

            return;
        }

        print("[CommonUI] Purchase made; " + _product.definition.id);

        // The starter-pack flag is set before the product id is checked.
        PlayerManager.Instance._PlayerSaveData.starterPack = true;

        // Both packs grant their gummies, the same count of each power-up A to D and unlimited
        // lives, then save; only the gummies are animated.
        if (_product.definition.id == "starterpack_a")
        {
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.Gummies, GlobalController.starterPackA_quanGummies);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupA, GlobalController.starterPackA_quanPowerups);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupB, GlobalController.starterPackA_quanPowerups);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupC, GlobalController.starterPackA_quanPowerups);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupD, GlobalController.starterPackA_quanPowerups);
            LivesManager.Instance.UnlimitedLives();
            PlayerManager.Instance.SavePlayerData();

            PurchaseFX.Instance.AddGummies(GlobalController.starterPackA_quanGummies);

            float _price_worth0 = (float)_product.metadata.localizedPrice;
            // Analytics reports the pack itself with a quantity of 1.
            AnalyticsManager.SendPurchaseData(GlobalController.Consumables.StarterPackA , 1, _price_worth0, _product.metadata.isoCurrencyCode.ToString());
        }
        else if (_product.definition.id == "starterpack_b")
        {
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.Gummies, GlobalController.starterPackB_quanGummies);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupA, GlobalController.starterPackB_quanPowerups);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupB, GlobalController.starterPackB_quanPowerups);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupC, GlobalController.starterPackB_quanPowerups);
            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.PowerupD, GlobalController.starterPackB_quanPowerups);
            LivesManager.Instance.UnlimitedLives();
            PlayerManager.Instance.SavePlayerData();

            PurchaseFX.Instance.AddGummies(GlobalController.starterPackB_quanGummies);

            float _price_worth1 = (float)_product.metadata.localizedPrice;
            AnalyticsManager.SendPurchaseData(GlobalController.Consumables.StarterPackB, 1, _price_worth1, _product.metadata.isoCurrencyCode.ToString());
        }

        OnCallback_Incentives_Close();

    }
    public void OnCallback_Incentives_OnPurcahseFailed(Product _product, PurchaseFailureReason _reason)
    {
        print("[CommonUI] Purchase failed; " + _product);
        print("[CommonUI] Purchase reason; " + _reason);

        _loader.SetActive(false);
        ShowPurchaseFailedPrompt();
    }
    /// <summary>
    /// Social
    /// </summary>
    public void ShowSocialPrompt()
    {
        // Hides the incentive and the social badge while the panel is open; Social_Close shows
        // both again.
        IncentiveManager.Instance.HideIncentive();
        SocialManager.Instance.HideSocial();

        _socialContainer.SetActive(true);
        StartCoroutine(FadeBackdropShop(true, _socialContainer));

        // Without authentication only the connect view shows. When signed in, the profile view
        // shows the picture, name and friend count, and the friends view starts hidden.
        if (!SocialManager.Instance.IsAuthenticated())
        {
            _socialConnect.SetActive(true);
            _socialProfile.SetActive(false);
            _socialFriends.SetActive(false);
        }
        else
        {
            _socialConnect.SetActive(false);
            _socialProfile.SetActive(true);
            _socialFriends.SetActive(false);

            _socialProfilePicture.texture = SocialManager.Instance._User.picture;
            _socialProfileName.text = SocialManager.Instance._User.name;
            _socialProfileFriends.text = SocialManager.Instance._Friends.Count.ToString();
        }
    }
    public void Social_Close()
    {
        _socialContainer.SetActive(false);
        StartCoroutine(FadeBackdropShop(false, null));
        IncentiveManager.Instance.ShowIncentive();
        SocialManager.Instance.ShowSocial();
    }
    /// <summary>
    /// The loader stays up until an auth or profile callback refreshes the open panel.
    /// </summary>
    public void Social_Connect()
    {
        SocialManager.Instance.Facebook_Auth();

        _loader.SetActive(true);
    }
    /// <summary>
    /// The 10-gummy reward is granted when the player connects from the social panel, not when a
    /// signed-in session is re-established at a scene load.
    /// </summary>
    public void OnCallback_Social_AuthSuccess()
    {
        if (_socialContainer.activeSelf)
        {
            ShowSocialPrompt();
            _loader.SetActive(false);

            PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.Gummies, 10);
            PlayerManager.Instance.SavePlayerData();
            PurchaseFX.Instance.AddGummies(10);
        }

    }
    /// <summary>
    /// Refreshes the panel with the loaded profile, and hides the loader, only while the panel is
    /// open.
    /// </summary>
    public void OnCallback_Social_ProfileComplete()
    {
        if (_socialContainer.activeSelf)
        {
            ShowSocialPrompt();
            _loader.SetActive(false);
        }
    }
    public void Social_InviteFriend()
    {
        SocialManager.Instance.AppInvite();
    }
    public void Social_ShowLeaderboard()
    {

    }
    /// <summary>
    /// Swaps the profile view for the friends list; the next ShowSocialPrompt hides the friends
    /// view again.
    /// </summary>
    public void Social_ShowFriends()
    {
        _socialProfile.SetActive(false);
        _socialFriends.SetActive(true);
    }


    /// <summary>
    /// Starts the dialogue coroutine; each later ProceedConversation call advances one line.
    /// </summary>
    public void ShowConversation(DialogueManager.Conversation _conversation, GameObject _callback)
    {
        _ConversationContainer.SetActive(true);
        _currentConversation = _conversation;
        _dialogueCallback = _callback;

        StartCoroutine(ConversationContinuation());
    }
    public void ProceedConversation()
    {
        _proceedConv = true;
    }
    IEnumerator ConversationContinuation()
    {
        // Remembers where the portraits were placed, moves them out to x -6 and 6 at z -5, and
        // tweens the left one back. The right one returns when the second line appears.
        Vector3 leftPrePos = iconLeft.transform.position;
        Vector3 rightPrePos = iconRight.transform.position;

        iconLeft.transform.position = new Vector3(-6, iconLeft.transform.position.y, -5);
        iconRight.transform.position = new Vector3(6, iconRight.transform.position.y, -5);

        iconRight.gameObject.SetActive(true);

        dialogueBox.transform.localScale = Vector3.zero;
        iTween.MoveTo(iconLeft.gameObject, iTween.Hash("position", leftPrePos, "time", 0.9f, "easetype", iTween.EaseType.easeOutElastic));
        iTween.ScaleTo(dialogueBox, iTween.Hash("scale", Vector3.one, "time", 0.6f, "easetype", iTween.EaseType.easeOutElastic, "delay", 0.5f));

        // Even-indexed lines use the left portrait and odd ones the right, so sides alternate by
        // line position, not by character.
        for (int i = 0; i < _currentConversation.Interactions.Count; i++)
        {
            DialogueManager.CharacterDialogue _current = DialogueManager.Instance.GetCharacterInfo(_currentConversation.Interactions[i].Character);
            _dialogueText.font = _current.font;
            _dialogueText.text = _currentConversation.Interactions[i].text;

            string _name = (_currentConversation.Interactions[i].Character).ToString();
            // Example: a character value named Old_Friend shows as "Old Friend".
            _name = _name.Replace("_", " ");
            _dialogueName.text = _name;

            if (i % 2 == 0)
            {
                iconLeft.gameObject.SetActive(true);
                iconRight.gameObject.SetActive(false);

                iconLeft.sprite = DialogueManager.Instance.GetCharacterSprite(_current, _currentConversation.Interactions[i].emotion);
            }
            else
            {
                iconRight.gameObject.SetActive(true);
                iconLeft.gameObject.SetActive(false);

                iconRight.sprite = DialogueManager.Instance.GetCharacterSprite(_current, _currentConversation.Interactions[i].emotion);
            }

            if (i == 1)
            {
                iTween.MoveTo(iconRight.gameObject, iTween.Hash("position", rightPrePos, "time", 0.9f, "easetype", iTween.EaseType.easeOutElastic));
            }

            // Waits frame by frame for ProceedConversation. A call made before this wait is
            // reached leaves the flag set, so that line passes without waiting.
            while (!_proceedConv)
            {
                yield return null;
            }
            _proceedConv = false;

        }

        // Unity's object truth test skips a null or destroyed callback; otherwise the receiver
        // gets OnCallback_Dialogue_Complete. An empty conversation reaches this point at once.
        if (_dialogueCallback)
        {
            _dialogueCallback.SendMessage("OnCallback_Dialogue_Complete");
        }
        _dialogueCallback = null;
        _ConversationContainer.SetActive(false);
    }

    /// <summary>
    /// Purchase Failed
    /// </summary>
    public void ShowPurchaseFailedPrompt()
    {
        _PurchaseFailedPrompt.SetActive(true);
    }
    public void OnCallback_PurchaseFailed_Close()
    {
        _PurchaseFailedPrompt.SetActive(false);
    }
}
