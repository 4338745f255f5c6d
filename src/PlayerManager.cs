/*
 * Every count and progress record lives in the one SaveData object. Consumable and progress
 * updates change it in memory, and only SavePlayerData writes it back to PlayerPrefs. Start and
 * GameFinishedAndUpdate save on their own, but ChangeConsumable does not, so callers such as the
 * reward grant save after it. Progress is read and written by chapter and level through the
 * chapterLevelData lists, which Start sizes to LevelManager's chapters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent singleton holding the player's save, kept as JSON in PlayerPrefs. It loads in Start,
/// after every Awake and OnEnable, so the scripts that subscribe to dataLoadedDelegate hear it.
/// </summary>
public class PlayerManager : MonoBehaviour
{
    public static PlayerManager Instance;
    public static bool HasLoaded;
    public static Action dataLoadedDelegate;

    const string _saveKey = "PLAYER_DATA";

    public SaveData _PlayerSaveData = new SaveData();

    #region Unity CallBacks
    /// <summary>
    /// A second copy destroys its whole GameObject and returns before DontDestroyOnLoad, so the
    /// first copy and the save it loaded stay in place.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        // GetString gives an empty string when the key was never saved, and that starts a fresh
        // SaveData with full lives.
        string _json = PlayerPrefs.GetString(_saveKey);
        _PlayerSaveData = _json == string.Empty ? new SaveData() : JsonUtility.FromJson<SaveData>(_json);

        // Every level LevelManager holds gets a save entry.
        for (int c = 0; c < LevelManager.Instance._chapters.Count; c++)
        {
            // Entries are only added, never removed. For example, a save with one chapter of 3
            // levels, checked against LevelManager's two chapters of 5, gains 2 levels in chapter
            // 0 and a new chapter 1 with 5 levels.
            if (_PlayerSaveData.chapterLevelData.Count <= c)
                _PlayerSaveData.chapterLevelData.Add(new SaveData.ChapterLevelData());

            while (_PlayerSaveData.chapterLevelData[c].level.Count < LevelManager.Instance._chapters[c]._levels.Count)
                _PlayerSaveData.chapterLevelData[c].level.Add(new SaveData.LevelData());
        }
        SavePlayerData();

        HasLoaded = true;
        Debug.Log("[PlayerManager] Player data loaded");
        // Scripts that subscribed before this point hear the load here; scripts that arrive later
        // have to check HasLoaded instead.
        if (dataLoadedDelegate != null)
            dataLoadedDelegate();
    }
    #endregion

    #region Consumables
    public int Gummies { get { return _PlayerSaveData.gummies; } }
    /// <summary>
    /// The setter writes straight to the save and skips the cap and the penalty trimming done in
    /// ChangeConsumable.
    /// </summary>
    public int Lives { get { return _PlayerSaveData.lives; } set { _PlayerSaveData.lives = value; } }
    public int Tokens { get { return _PlayerSaveData.tokens; } }
    public int StrawberryBlasts { get { return _PlayerSaveData.powerupA; } }
    public int StarBlast { get { return _PlayerSaveData.powerupB; } }
    public int LineBlast { get { return _PlayerSaveData.powerupC; } }
    public int UnicornBlast { get { return _PlayerSaveData.powerupD; } }

    public void IncreaseUserConsumables(GlobalController.Consumables _consumable, int _quantity)
    {
        ChangeConsumable(_consumable, _quantity);
    }

    public void DecreaseUserConsumables(GlobalController.Consumables _consumable, int _quantity)
    {
        ChangeConsumable(_consumable, -_quantity);
    }

    /// <summary>
    /// Only Lives is capped, at livesMaximum; every other count takes the change as it is.
    /// </summary>
    void ChangeConsumable(GlobalController.Consumables _consumable, int _change)
    {
        switch (_consumable)
        {
            case GlobalController.Consumables.Gummies: _PlayerSaveData.gummies += _change; break;
            case GlobalController.Consumables.Lives:
                // Example with a maximum of 5: 2 lives and 3 penalties, plus 2, gives 4 lives, so
                // the loop drops the two newest penalties and leaves one. A decrease adds no
                // penalty here.
                _PlayerSaveData.lives = Math.Min(_PlayerSaveData.lives + _change, GlobalController.livesMaximum);
                // Lives are the maximum less the regenerating ones, so a life gained ends the newest regeneration.
                while (_change > 0 && _PlayerSaveData.livePenalties.Count > GlobalController.livesMaximum - _PlayerSaveData.lives)
                    _PlayerSaveData.livePenalties.RemoveAt(_PlayerSaveData.livePenalties.Count - 1);
                break;
            case GlobalController.Consumables.Token: _PlayerSaveData.tokens += _change; break;
            case GlobalController.Consumables.PowerupA: _PlayerSaveData.powerupA += _change; break;
            case GlobalController.Consumables.PowerupB: _PlayerSaveData.powerupB += _change; break;
            case GlobalController.Consumables.PowerupC: _PlayerSaveData.powerupC += _change; break;
            case GlobalController.Consumables.PowerupD: _PlayerSaveData.powerupD += _change; break;
            // None and the two starter packs land here and change nothing.
            default:
                Debug.LogWarning("[PlayerManager] Not a player consumable; " + _consumable);
                break;
        }
    }
    #endregion

    #region Save
    public void SavePlayerData()
    {
        PlayerPrefs.SetString(_saveKey, GetRawPlayerData());
        PlayerPrefs.Save();
    }

    public string GetRawPlayerData()
    {
        return JsonUtility.ToJson(_PlayerSaveData);
    }
    #endregion

    #region Progress
    public SaveData.ChapterLevelData GetChapterData(int _chapter)
    {
        // An index out of range gives null here. GetChapterLevelData has no such check, and its
        // list indexing throws ArgumentOutOfRangeException.
        if (_chapter < 0 || _chapter >= _PlayerSaveData.chapterLevelData.Count)
            return null;
        return _PlayerSaveData.chapterLevelData[_chapter];
    }

    public SaveData.LevelData GetChapterLevelData(ChapterLevel _cl)
    {
        return _PlayerSaveData.chapterLevelData[_cl.chapter].level[_cl.level];
    }

    /// <summary>
    /// The first level without stars; the last level once every level has some.
    /// </summary>
    public ChapterLevel GetCurrentPlayerChapterLevel()
    {
        List<SaveData.ChapterLevelData> _chapters = _PlayerSaveData.chapterLevelData;
        // Chapters are scanned in order, then their levels. For example, with all of chapter 0
        // starred and chapter 1's levels 0 and 1 starred, the answer is (1, 2).
        for (int c = 0; c < _chapters.Count; c++)
        {
            for (int l = 0; l < _chapters[c].level.Count; l++)
            {
                if (_chapters[c].level[l].stars == 0)
                    return new ChapterLevel(c, l);
            }
        }
        int _last = _chapters.Count - 1;
        return new ChapterLevel(_last, _chapters[_last].level.Count - 1);
    }

    public int GetCurrentChapter()
    {
        return GetCurrentPlayerChapterLevel().chapter;
    }

    /// <summary>
    /// Keeps the best points and stars, and counts repeated plays of one level without a star; a
    /// win resets the count.
    /// </summary>
    public void GameFinishedAndUpdate(int _score, int _stars, ChapterLevel _cl)
    {
        SaveData.LevelData _level = GetChapterLevelData(_cl);
        // Points and stars are kept apart, so the best score and the best stars can come from
        // different plays.
        _level.points = Math.Max(_level.points, _score);
        _level.stars = Math.Max(_level.stars, _stars);

        SaveData.LevelTracker _tracker = _PlayerSaveData.levelTracker;
        // Example with countSkipFails at 3: three starless plays of one level in a row bring the
        // count to 3, and PlayedOverConsecutive turns true. A starless play of another level
        // restarts the count at 1.
        if (_stars > 0)
            _tracker.levelConsecutiveCount = 0;
        else if (_tracker.lastLevelPlayed.chapter == _cl.chapter && _tracker.lastLevelPlayed.level == _cl.level)
            _tracker.levelConsecutiveCount++;
        else
            _tracker.levelConsecutiveCount = 1;
        _tracker.lastLevelPlayed = new ChapterLevel(_cl.chapter, _cl.level);

        Debug.Log("[PlayerManager] Level finished; " + _cl.chapter + " " + _cl.level + " Score; " + _score + " Stars; " + _stars);
        SavePlayerData();
    }

    public void ResetTracker()
    {
        _PlayerSaveData.levelTracker.levelConsecutiveCount = 0;
    }

    public bool PlayedOverConsecutive()
    {
        return _PlayerSaveData.levelTracker.levelConsecutiveCount >= GlobalController.countSkipFails;
    }
    #endregion

    #region Containers
    [Serializable]
    public class SaveData
    {
        public int lives = GlobalController.livesMaximum;
        // Regeneration times (FILETIME) of the lost lives, oldest first.
        public List<long> livePenalties = new List<long>();
        public long liveUnlimitedCount;
        /// <summary>
        /// This is set whenever a SaveData is created, so a fresh save records the moment it was
        /// made. The value is in 100-nanosecond steps since 1601 UTC.
        /// </summary>
        public long initialTimestamp = DateTime.Now.ToFileTime();
        public bool starterPack;
        public bool systemNotification;

        public int gummies;
        public int tokens;
        public int powerupA;
        public int powerupB;
        public int powerupC;
        public int powerupD;

        public LevelTracker levelTracker = new LevelTracker();
        public List<ChapterLevelData> chapterLevelData = new List<ChapterLevelData>();

        [Serializable]
        public class LevelData
        {
            public int points;
            public int stars;
        }

        [Serializable]
        public class ChapterLevelData
        {
            public List<LevelData> level = new List<LevelData>();
        }

        [Serializable]
        public class LevelTracker
        {
            /// <summary>
            /// (-1, -1) matches no level, so the first starless play starts the count at 1.
            /// </summary>
            public ChapterLevel lastLevelPlayed = new ChapterLevel(-1, -1);
            public int levelConsecutiveCount;
        }
    }
    #endregion
}
