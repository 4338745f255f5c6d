/*
 * Shows and counts down a starter-pack offer whose window starts at the saved initialTimestamp and
 * lasts GlobalController.starterPackDuration hours. When PlayerManager reports loaded data,
 * CheckStarterPackStatus sets the static _loaded flag and reveals the container with the remaining
 * time; later enables in the Bedroom scene use AllowStarterPack directly. Each frame UpdateTick
 * refreshes the timer text once a second and hides the container when the window runs out.
 * GetRemaining recomputes the window on every call and stores it in _initial, _finish and
 * _remaining, which the logging and tick code read afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class IncentiveManager : MonoBehaviour
{
    public static IncentiveManager Instance = null;

    /// <summary>
    /// Static, so it stays true across scene loads and for new instances after the first data load.
    /// </summary>
    static bool _loaded;

	public IncentiveObject _incentive = new IncentiveObject();

    DateTime _initial;
    DateTime _finish;
    TimeSpan _remaining;

    float _time;

    public GameObject _container;

    public Text _txtTimer;

    #region unity

    private void OnEnable()
    {
        // Subscribed on every enable and removed in OnDisable, so the handler is attached once
        // while enabled.
        PlayerManager.dataLoadedDelegate += CheckStarterPackStatus;
        HideIncentive();
        // Until the first data-loaded callback has run, showing the offer is left to
        // CheckStarterPackStatus.
        if (!_loaded)
            return;
        if (SceneManager.GetActiveScene().name != "Bedroom")
            return;
        if (AllowStarterPack())
            ShowIncentive();
    }

    private void OnDisable()
    {
        PlayerManager.dataLoadedDelegate -= CheckStarterPackStatus;
    }

    public void HideIncentive()
    {
        _container.SetActive(false);
    }

    /// <summary>
    /// Uses the same conditions as AllowStarterPack: hidden once the window has passed or the
    /// starterPack save flag is set.
    /// </summary>
    public void ShowIncentive()
    {
        if (GetRemaining().TotalSeconds < 0)
        {
            _container.SetActive(false);
            return;
        }
        if (PlayerManager.Instance._PlayerSaveData.starterPack)
        {
            _container.SetActive(false);
            return;
        }
        _container.SetActive(true);
    }

	public bool AllowStarterPack()
	{
		if (GetRemaining().TotalSeconds < 0)
        {
            return false;
        }
        if (PlayerManager.Instance._PlayerSaveData.starterPack)
        {
            return false;
        }
        return true;
	}

	void CheckStarterPackStatus()
    {
        _loaded = true;
        if (PlayerManager.Instance._PlayerSaveData.starterPack)
        {
            HideIncentive();
            return;
        }

        // Called for its side effect of refreshing _remaining, _initial and _finish, which the log
        // and the test below read.
        GetRemaining();
        Debug.LogWarning("[Incentives] StarterPack Remaining; "+_remaining+" Initial; "+_initial+" Finish; "+_finish);
        if (_remaining.TotalSeconds < 0)
        {
            return;
        }

        _container.SetActive(true);
        // Sets the text here because UpdateTick waits a full second before its first refresh.
        _txtTimer.text = TimeFormatter(_remaining);
    }

    /// <summary>
    /// Example: initialTimestamp at 10:00 with a 48-hour duration gives a finish two days later at
    /// 10:00; at 12:00 the next day the result is 22 hours.
    /// </summary>
    TimeSpan GetRemaining()
    {
        _initial = LivesManager.Instance.SerialiseDateTime(PlayerManager.Instance._PlayerSaveData.initialTimestamp);
        _finish = _initial;
        _finish = _finish.AddHours(GlobalController.starterPackDuration);
        _remaining = _finish - LivesManager.Instance.GetCurrentDateTime();
        return _remaining;
    }

    public string GetTimeFormatted()
    {
        return TimeFormatter(GetRemaining());
    }

    void UpdateTick()
    {
        if (!_loaded)
            return;

        if (!_container.activeSelf)
            return;

        // Accumulates frame time and refreshes only after at least one second, resetting the
        // counter only while time remains.
        _time += Time.deltaTime;
        if (_time < 1.0f)
            return;
        _txtTimer.text = TimeFormatter(GetRemaining());
        if (_remaining.TotalSeconds <= 0)
        {
            _container.SetActive(false);
            return;
        }
        _time = 0.0f;
    }

    private void Awake()
    {
        // Keeps the first instance but leaves duplicates in place.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    [Serializable]
    public class IncentiveObject
    {
        public DateTime timestamp;
        public float duration;
        public DateTime finish;
        public GlobalController.ConsumableInfo consumerable = new GlobalController.ConsumableInfo();
    }

    #endregion

    #region public functions
    /// <summary>
    /// Parses a Unix time in seconds and a duration in hours into _incentive, then shows the
    /// container only if the finish is still ahead. A null or "null" reward or timestamp, or a zero
    /// duration, returns early; a non-numeric timestamp makes Int64.Parse throw. _reward is only
    /// checked and printed, and the timer text is not updated.
    /// </summary>
    public void SerialiseObject(string _reward, string _timestamp, float _duration)
	{
        print(string.Empty+_reward+" "+_timestamp+" "+_duration);
        
        if (_reward == "null" || _reward == null)
            return;
        if (_timestamp == "null" || _timestamp == null)
            return;
        if (_duration == 0)
            return;

        _incentive.duration = _duration;
        long temp = Int64.Parse(_timestamp);
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        // Example: "3600" gives 01:00 UTC on 1 January 1970, which is then converted to the
        // device's local zone.
        _incentive.timestamp = dtDateTime.AddSeconds(temp).ToLocalTime();
        _incentive.finish = _incentive.timestamp;
        _incentive.finish = _incentive.finish.AddHours(_duration);
        TimeSpan ts = _incentive.finish - LivesManager.Instance.GetCurrentDateTime();

        print("*** Timestamp; "+_incentive.timestamp+" Finish; "+_incentive.finish+" Remaining; "+ts);

        if (ts.TotalSeconds < 0)
        {
            _container.SetActive(false);
            return;
        }

        _container.SetActive(true);


    }

    private void Update()
    {
        UpdateTick();   
    }

    #endregion

    #region helper function
    /// <summary>
    /// Shows the two largest units: 1 day 3 hours 20 minutes gives "1d 3h", 2 hours 5 minutes gives
    /// "2h 5m", and 4 minutes 9 seconds gives "4m 9s".
    /// </summary>
    string TimeFormatter(TimeSpan _remaining)
    {
    	if (_remaining.Days > 0)
			return _remaining.Days.ToString() + "d " + _remaining.Hours.ToString() + "h";
		if (_remaining.Hours > 0)
			return _remaining.Hours.ToString()+"h "+_remaining.Minutes.ToString()+"m";
    	
    	return  _remaining.Minutes + "m " + _remaining.Seconds+"s";
    }
    /// <summary>
    /// Parses comma-separated Name-quantity pairs, where Name must match a
    /// GlobalController.Consumables member, so "Name-3" gives that member with quantity 3. An
    /// unknown name, a non-numeric quantity or an entry without '-' throws.
    /// </summary>
    List<GlobalController.ConsumableInfo> SerialiseReward(string _data)
    {
        char _delimiter = ',';
        string[] _rawArray = _data.Split(_delimiter);
        List<GlobalController.ConsumableInfo> _temp = new List<GlobalController.ConsumableInfo>();
        for (int i = 0; i < _rawArray.Length; i++)
        {
            string[] _elements = _rawArray[i].Split('-');
            GlobalController.ConsumableInfo _createConsumable = new GlobalController.ConsumableInfo();
            _createConsumable.consumable = (GlobalController.Consumables)Enum.Parse(typeof(GlobalController.Consumables), _elements[0]);
            _createConsumable.quantity = int.Parse(_elements[1]);
            _temp.Add(_createConsumable);
        }
        return _temp;
    }
    #endregion
}
