/*
 * Keeps the player's lives in step with time. Each lost life is stored as a penalty timestamp, as
 * a file time, in the player's save data, and the lives count is held at the maximum minus the
 * number of penalties. A clock synced from a server, advanced by frame time, is used when
 * reachable, with the device clock as fallback. LateUpdate checks once a second whether the first
 * penalty or the unlimited-lives end time has passed. On quit during a game in the "Levels" scene,
 * a flag and timestamp are written to PlayerPrefs, and SafeAndWait turns them into a lost life on
 * the next start once player data has loaded. LoseLife stacks each new penalty after the ones
 * already pending and schedules a local notification for when the life returns.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class LivesManager : MonoBehaviour
{
    /// <summary>
    /// Single instance set in Awake; a second component is destroyed.
    /// </summary>
    public static LivesManager Instance;
    /// <summary>
    /// Last server-synced time; GetCurrentDateTime advances it by the seconds counted in _time.
    /// </summary>
    private DateTime _Time;

    /// <summary>
    /// True only after a successful server sync; timeouts and errors set it false so the device
    /// clock is used.
    /// </summary>
    public bool _hasConnection;

    [Space]
    public float _time = 0;
    /// <summary>
    /// Accumulates frame time so the countdown logic in LateUpdate runs at most once per second.
    /// </summary>
    public float _tick;
    /// <summary>
    /// End time of the first penalty, refreshed on each one-second tick.
    /// </summary>
    DateTime _current;
    string _timeString;
    /// <summary>
    /// Inspector one-shot: LateUpdate grants unlimited lives once and clears it.
    /// </summary>
    public bool _debugUnlimited = false;

    /// <summary>
    /// A game counts as in progress when the bubbles remaining differ from the level's allowance,
    /// i.e. at least one bubble has been used.
    /// </summary>
    private void OnApplicationQuit()
    {
        if(SceneManager.GetActiveScene().name == "Levels") //only necessary to check for level scene, thats the gameplay scene.
        {
            if(LevelManager.Instance.NumberBubblesAllowed != GameplayManager.Instance.bubblesRemaining)
            {
                //but not calling CLASS functions here, will be called on next OnLoad
                PlayerPrefs.SetInt("CLOSED_DURING_GAME", 1);
                // The timestamp is stored as text and later read back with DateTime.Parse in
                // SafeAndWait.
                PlayerPrefs.SetString("CLOSED_DURING_GAME_TIMESTAMP", GetCurrentDateTime().ToString());

                Debug.Log("[Lives Manager] ** App closed during game - lose life. ** ");
            }
        }
    }

    /// <summary>
    /// The server sync and the pending-penalty check start together; the check waits on its own for
    /// player data.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(this);

        StartCoroutine(GetDateTimeFromServer());
        StartCoroutine(SafeAndWait());
    }

    /// <summary>
    /// Order matters: wait for player data, clear the quit flag under unlimited lives, wait two
    /// seconds, apply the one-time lives reset if not yet applied, then apply any quit penalty.
    /// </summary>
    System.Collections.IEnumerator SafeAndWait() //needs playerdata to load first
    {
        while (PlayerManager.HasLoaded == false)
        {
            yield return null;
        }

        if (HasUnlimtiedLives())
        {
            PlayerPrefs.SetInt("CLOSED_DURING_GAME", 0);
            PlayerPrefs.SetString("CLOSED_DURING_GAME_TIMESTAMP", string.Empty);

            yield break;
        }


        yield return new WaitForSeconds(2f); //at least spend enough time for a victory fanfare or whatnot


        // When PATCH_CHECK_LIVES is unset, penalties are cleared and lives refilled once, then the
        // key is set so this never repeats; that run ends here without reading the quit flag.
        if (PlayerPrefs.GetInt("PATCH_CHECK_LIVES") == 0) //this is for live penalty exploit
        {
            PlayerManager.Instance._PlayerSaveData.livePenalties.Clear();
            PlayerManager.Instance.Lives = GlobalController.livesMaximum;
            RefillLives();
            PlayerManager.Instance.SavePlayerData();
            PlayerPrefs.SetInt("PATCH_CHECK_LIVES", 1);
            yield break;
        }


        // The penalty is applied only when fewer than livesMaximum penalties exist and the quit
        // was between 0 and livesRegentime minutes ago. Example: with a 30-minute regen time, a
        // quit 10 minutes earlier (600 s < 1800 s) costs a life, while one 2 hours earlier or one
        // stamped in the future is ignored.
        if (PlayerPrefs.GetInt("CLOSED_DURING_GAME") == 1 && PlayerPrefs.GetString("CLOSED_DURING_GAME_TIMESTAMP") != string.Empty)
        {
            Debug.LogWarning("[LivesManager] User has a life to lose (due to app exit)");

            string _timeStampString = PlayerPrefs.GetString("CLOSED_DURING_GAME_TIMESTAMP");
            DateTime _timeStamp = DateTime.Parse(_timeStampString);
            var _timeCompare = GetCurrentDateTime() - _timeStamp;

            //check its not too old
            if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count < GlobalController.livesMaximum)
            {
                if (_timeCompare.TotalSeconds < 0) //note, skipps a minute forwards, isnt detected
                {
                    Debug.LogWarning("[LivesManager] Time too old, nevermind. " + _timeStamp+ " Diff; "+ _timeCompare.TotalSeconds);
                }
                else if (_timeCompare.TotalSeconds > GlobalController.livesRegentime * 60) //if mins over limit
                {
                    Debug.LogWarning("[LivesManager] Time too small, nevermind. " + _timeStamp + " Diff; " + _timeCompare.TotalSeconds);
                }
                else
                {
                    Debug.LogWarning("[LivesManager] Add penalty time " + _timeStamp + " Diff; " + _timeCompare);
                    LoseLife();
                }
            }
            else
                Debug.LogWarning("[LivesManager] Ignore, lives are lost anyway");


            // The flag and timestamp are cleared after any of these outcomes so the same quit is
            // judged only once.
            PlayerPrefs.SetInt("CLOSED_DURING_GAME", 0);
            PlayerPrefs.SetString("CLOSED_DURING_GAME_TIMESTAMP", string.Empty);
        }



    }

    private void CheckAndUpdateTime()
    {
        StartCoroutine(GetDateTimeFromServer());
    }

    /// <summary>
    /// When synced, the seconds counted since the last call are folded into _Time and reset, so
    /// none are added twice. Example: synced at 12:00:00 and 90 seconds of frames later, this
    /// returns 12:01:30.
    /// </summary>
    public DateTime GetCurrentDateTime()
    {
        if (_hasConnection)
        {
            _Time = _Time.AddSeconds(_time);
            _time = 0f;
            return _Time;
        }
        else
        {
            // Without a sync the device clock is returned and _Time is left as it is.
            return System.DateTime.Now;
        }

    }

    /// <summary>
    /// Waits up to five seconds of accumulated frame time for the request; a timeout or an error
    /// response falls back to the device clock and marks the connection as absent.
    /// </summary>
    System.Collections.IEnumerator GetDateTimeFromServer()
    {
        float _timer = 0;
        string url = "http://time.example/timestamp.aspx"; //this is a local file stored on cloud service

        WWW www = new WWW(url);

        while (www.progress < 1f)
        {
            _timer += Time.deltaTime;
            if (_timer > 5.0f)
            {
                Debug.LogError("connection time out");
                _hasConnection = false;
                _Time = System.DateTime.Now;
                www.Dispose();
                yield break;

            }

            yield return new WaitForEndOfFrame();
        }

        yield return www;









            if (!string.IsNullOrEmpty(www.error))
        {
            //if error, either no internet or problem with server
            Debug.LogError("connection error");
            _hasConnection = false;
            _Time = System.DateTime.Now;
            www.Dispose();
            yield break;
        }


        // From here on, _time in this method is this local string, which is why the field is
        // written through this._time below.
        string _time = www.text;
        www.Dispose();



        // The body is read as whole seconds since the Unix epoch in UTC and converted to local
        // time; a non-numeric body makes long.Parse throw, which ends the coroutine before
        // _hasConnection is set.
        long _long = long.Parse(_time);

        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dtDateTime = dtDateTime.AddSeconds(_long).ToLocalTime();

        _Time = dtDateTime;
        // The game time counted before this sync is already in the server's time.
        this._time = 0f;

        print("Server Time; " + _time + " Serial; " + _Time);

        _hasConnection = true;

    }

    /// <summary>
    /// The new penalty ends after the time left on the first penalty, plus one regen period for
    /// each further pending penalty, plus one regen period of its own. Example: with livesRegentime
    /// 30, two pending penalties and 10 minutes left on the first, 600 + 1800 + 1800 seconds gives
    /// an end 70 minutes from now.
    /// </summary>
    public System.DateTime GetTimestampWithPenalty()
    {
        //take current time, add (NumberPenaliites * regeneration times), and also add timeremaining of penalties[0] if thats greater than 0
        //use this to schedual the new penalty
        System.DateTime _timestamp = GetCurrentDateTime();
        System.DateTime _timestampNew = _timestamp;
        double _accumSeconds = 0;

        //if there are 3 penalties, dont add additive time. If theres less, then add more time IF penalty[0] has remaining time
        if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count > 0)
        {
            System.DateTime _timeLeft = SerialiseDateTime(PlayerManager.Instance._PlayerSaveData.livePenalties[0]);
            var _tl = _timeLeft - _timestamp;
            // A first penalty already past its end adds nothing, so the chain restarts from now.
            if(_tl.TotalSeconds > 0)
                _accumSeconds = _tl.TotalSeconds;
        }

        if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count > 1)
            _accumSeconds += (PlayerManager.Instance._PlayerSaveData.livePenalties.Count - 1) * GlobalController.livesRegentime * 60;

        _timestampNew = _timestampNew.AddSeconds(_accumSeconds);

        //generation time should be added on NEW item, not on the accumulated list
        _timestampNew = _timestampNew.AddMinutes(GlobalController.livesRegentime);

        //for debug
        var _td = _timestampNew - _timestamp;


        Debug.LogWarning("[LivesManager] TimePen. New; " + _timestampNew + " Others; " + _accumSeconds + " Current; " + _timestamp + " Diff; " + _td.TotalSeconds);
        return _timestampNew;
    }

    /// <summary>
    /// Converts a DateTime to its file-time long, the form penalties and the unlimited end time are
    /// saved in.
    /// </summary>
    public long DeserialiseDateTime(DateTime _datetime)
    {
        return _datetime.ToFileTime();
    }

    /// <summary>
    /// Turns a saved file-time long back into a local DateTime.
    /// </summary>
    public System.DateTime SerialiseDateTime(long _filetime)
    {
        System.DateTime _dateTime = System.DateTime.FromFileTime(_filetime);
        return _dateTime;
    }

    /// <summary>
    /// Returns the countdown text built in LateUpdate; it is empty after a timer finishes and keeps
    /// its last value when no timer is running.
    /// </summary>
    public string GetTimerTickString()
    {
        return _timeString;
    }

    /// <summary>
    /// Picks the two largest units: 1 day 5 hours gives "1d 5h", 2 hours 5 minutes gives "2h 05m",
    /// 4 minutes 7 seconds gives "4m 07s"; zero or negative spans fall through to the minutes
    /// branch.
    /// </summary>
    public string TimeFormatter(TimeSpan _remaining)
    {
        if (_remaining.Days > 0)
        {
            return _remaining.Days + "d " + _remaining.Hours + "h";
        }
        else if (_remaining.Hours > 0)
        {
            return _remaining.Hours + "h " + _remaining.Minutes.ToString("00") + "m";
        }
        else
            return _remaining.Minutes + "m " + _remaining.Seconds.ToString("00") + "s";
    }

    /// <summary>
    /// Does nothing until player data has loaded, since every step reads the save.
    /// </summary>
    private void LateUpdate()
    {
        if (PlayerManager.HasLoaded == false)
            return;

        if (_debugUnlimited)
        {
            UnlimitedLives();
            _debugUnlimited = false;
        }

        #region SystemMaintenance
        //This prevents overfill
        if (GlobalController.livesMaximum - PlayerManager.Instance._PlayerSaveData.livePenalties.Count != PlayerManager.Instance.Lives)
        {
            Debug.LogError("[LivesManager] Fail-Safe triggered, user lives != saved penalties. Correcting...");
            // Lives are always forced to livesMaximum minus the penalty count, so any change to
            // Lives not matched by a penalty change is undone here on the next frame.
            PlayerManager.Instance.Lives = (GlobalController.livesMaximum - PlayerManager.Instance._PlayerSaveData.livePenalties.Count);
        }
        //prevent lives going BELOW zero
        if (PlayerManager.Instance.Lives < 0)
        {
            Debug.LogError("[LivesManager] Fail-Safe triggered, user lives < 0. Correcting...");
            PlayerManager.Instance.Lives = 0;
        }

        if(PlayerManager.Instance._PlayerSaveData.livePenalties.Count > GlobalController.livesMaximum)
        {
            Debug.LogError("[LivesManager] Penalty List is more than Max");
        }
        #endregion


        // Counted every frame, whether or not a server sync has happened, and consumed by
        // GetCurrentDateTime.
        _time += Time.deltaTime;

        // A non-zero liveUnlimitedCount holds the unlimited end time and takes priority; penalty
        // countdowns pause while it runs.
        if (PlayerManager.Instance._PlayerSaveData.liveUnlimitedCount != 0)
        {
            _tick += Time.deltaTime;

            // Only the frame on which _tick reaches one second continues, so the checks below run
            // about once per second.
            if (_tick >= 1.0f)
                _tick = 0f;
            else
                return;

            TimeSpan _remaining = UnlimitedTimerRemaining();
            _timeString = TimeFormatter(_remaining);

            // When the unlimited time has run out, it is cleared to 0 and saved, and the lives pop
            // effect is shown.
            if (_remaining.TotalSeconds <= 0)
            {
                Debug.LogWarning("[Live Manager] Unlimited Live timer has finish");
                PlayerManager.Instance._PlayerSaveData.liveUnlimitedCount = 0;
                PlayerManager.Instance.SavePlayerData();

                _timeString = string.Empty;
                CommonUI.Instance._consumerLivesPoof.SetActive(true); //nothing changes, but gives user feedback something has changed
            }


        }
        else if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count > 0)
        {
            _tick += Time.deltaTime;

            if (_tick >= 1.0f)
                _tick = 0f;
            else
                return;

            // Penalties are added in end-time order, so entry 0 always finishes first; only one
            // penalty can expire per tick.
            _current = SerialiseDateTime(PlayerManager.Instance._PlayerSaveData.livePenalties[0]);
            DateTime _now = GetCurrentDateTime();
            TimeSpan _remaining = _current - _now;
            _timeString = TimeFormatter(_remaining);


            if (_remaining.TotalSeconds <= 0)
            {
                Debug.LogWarning("[Live Manager] Live timer has finish");
                // The expired penalty is removed and lives are recomputed from the remaining count
                // before saving.
                PlayerManager.Instance._PlayerSaveData.livePenalties.RemoveAt(0);
                PlayerManager.Instance._PlayerSaveData.lives = LivesRemaining();
                PlayerManager.Instance.SavePlayerData();

                _timeString = string.Empty;
                CommonUI.Instance._consumerLivesPoof.SetActive(true);
            }

        }
    }

    int LivesRemaining()
    {
        int _amount = GlobalController.livesMaximum - PlayerManager.Instance._PlayerSaveData.livePenalties.Count;
        return _amount;
    }

    /// <summary>
    /// True while any life is still regenerating.
    /// </summary>
    public bool HasLoseLife()
    {
        if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count > 0)
        {
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Refused while unlimited lives run, when Lives is already zero or below, or when the penalty
    /// list is full.
    /// </summary>
    public void LoseLife()
    {
        if (HasUnlimtiedLives())
        {
            Debug.LogWarning("[LivesManager] User has Unlimited lives");
            return;
        }

        if (PlayerManager.Instance.Lives <= 0)
        {
            Debug.LogWarning("[LivesManager] User already has ZERO lives, ignoring. (Lives Int)");
            return;
        }

        if (PlayerManager.Instance._PlayerSaveData.livePenalties.Count >= GlobalController.livesMaximum)
        {
            Debug.LogWarning("[LivesManager] User already has ZERO lives, ignoring. (Penalty List)");
            return;
        }

        //if you have lives and you lose them, if theres already a penalty then add it on to that.

        System.DateTime _returnTime = GetTimestampWithPenalty();
        Debug.LogWarning("[LivesManager] Losing life, regn time; " + _returnTime);
        // The lives count and the new penalty change together, keeping the maximum-minus-penalties
        // rule that LateUpdate enforces.
        PlayerManager.Instance._PlayerSaveData.lives--;

        PlayerManager.Instance._PlayerSaveData.livePenalties.Add(DeserialiseDateTime(_returnTime));
        PlayerManager.Instance.SavePlayerData();

        //plot this on the notifications system
        var _remaining = _returnTime - GetCurrentDateTime();
        // The notification fires when this penalty ends, measured from the same clock used for the
        // penalty.
        Common.Instance.Notifications_SchedualLocal("Life Regained", "You have just regained a life!", _remaining);
            
    }

    /// <summary>
    /// Clearing all penalties means the LateUpdate correction then holds lives at livesMaximum,
    /// even if the increase above pushed them past it.
    /// </summary>
    public void RefillLives()
    {
        PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.Lives, GlobalController.livesMaximum);
        PlayerManager.Instance._PlayerSaveData.livePenalties.Clear();

        //fail safe: remove notifications left stray.
        Common.Instance.Notifications_ClearLocal();


    }

    /// <summary>
    /// The end time is now plus livesUnlimitedTime minutes, stored as a file time in
    /// liveUnlimitedCount; each call restarts it from now and also refills lives and clears
    /// penalties.
    /// </summary>
    public void UnlimitedLives()
    {
        //start timer

        System.DateTime _returnTime = GetCurrentDateTime();
        _returnTime = _returnTime.AddMinutes(GlobalController.livesUnlimitedTime);
        Debug.LogWarning("[LivesManager] Unlimited life, end time; " + _returnTime);

        PlayerManager.Instance._PlayerSaveData.liveUnlimitedCount = DeserialiseDateTime(_returnTime);
        RefillLives(); //completely refill weachtime
        PlayerManager.Instance.SavePlayerData();
    }

    /// <summary>
    /// A zero liveUnlimitedCount means no unlimited period and yields a zero span with an error
    /// log; otherwise the result is negative once the end time has passed.
    /// </summary>
    TimeSpan UnlimitedTimerRemaining()
    {
        if(PlayerManager.Instance._PlayerSaveData.liveUnlimitedCount == 0)
        {
            Debug.LogError("[Lives Manager] User has no Unlimited Lives") ;
            return new TimeSpan();
        }

        DateTime _end = SerialiseDateTime(PlayerManager.Instance._PlayerSaveData.liveUnlimitedCount);
        DateTime _now = GetCurrentDateTime();
        var _remaining = _end - _now; 

        return _remaining;
        


    }

    /// <summary>
    /// Returns false once the end time has passed, even before LateUpdate clears the stored value.
    /// </summary>
    public bool HasUnlimtiedLives()
    {
        if (PlayerManager.Instance._PlayerSaveData.liveUnlimitedCount == 0)
            return false;

        if(UnlimitedTimerRemaining().TotalSeconds > 0)
            return true;
        else
            return false;

    }

    /// <summary>
    /// Adds _quantity lives; each life gained ends one regeneration.
    /// </summary>
    public void AddLives(int _quantity)
    {
        Debug.Log("[Lives Manager] Adding lives; " + _quantity);

        // Penalties are left untouched here, so LateUpdate sets Lives back to livesMaximum minus
        // the penalty count on the next frame.
        PlayerManager.Instance.IncreaseUserConsumables(GlobalController.Consumables.Lives, _quantity);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Regaining focus resyncs the clock from the server, except on the start screen or before
        // player data has loaded.
        if(focus == true)
        {
            //IF in level scene, either way, onFocus should never get but if it does, dont run it! May conflict eg. when leave for FB pop
            if (SceneManager.GetActiveScene().name != "StartScreen" && PlayerManager.HasLoaded)
            {
                CheckAndUpdateTime();
            }
        }
    }





}
