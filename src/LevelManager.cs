/*
 * Holds every level as a JSON TextAsset grouped by chapter and turns the selected one into a
 * runtime Level. Awake parses all levels once into _OverviewChapter, a light summary of rewards,
 * star scores and booby-trap flags used for reward lookups. LoadAndGetData parses a single level
 * into _Level, records it as _selectedChapterLevel, and builds a GridItem for every bubble so the
 * game grid and this data share the same objects. The properties below read and write fields of
 * the loaded _Level, so they reflect whichever level was loaded last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{
    public ChapterLevel _selectedChapterLevel;
    public static LevelManager Instance;
    [Space(10)]
	public List<Levels> _chapters = new List<Levels>();

    /// <summary>
    /// _count is filled by GetLevelClassAs2DList and read by NumberOfBubbles.
    /// </summary>
    int _count, _elements;
	public Level _Level = new Level();
	[Space(10)]
	public List<OverviewChapterLevel> _OverviewChapter = new List<OverviewChapterLevel>();

    /// <summary>
    /// Indexed by chapter number separately from _chapters, so the two lists need the same order.
    /// </summary>
    public List<string> _chapterNames = new List<string>();

    #region Getters

    /// <summary>
    /// Compares the chapter and level stored inside the loaded JSON with the requested pair; a
    /// mismatch is only logged, and the requested pair is still returned.
    /// </summary>
    public ChapterLevel GetCurrentChapterLevel()
	{
		if (_Level.chapterLevelBelong.chapter != _selectedChapterLevel.chapter || _Level.chapterLevelBelong.level != _selectedChapterLevel.level)
		{
			Debug.LogError("[LevelManager] The loaded ChapterLevel does not match the Json ChapterLevel (request: " + _selectedChapterLevel.chapter + " " + _selectedChapterLevel.level + ", belong: " + _Level.chapterLevelBelong.chapter + " " + _Level.chapterLevelBelong.level + ")");
			
		}
		return _selectedChapterLevel;
	}

	/// <summary>
	/// A pair exists when chapter is below the chapter count and level is below that chapter's
	/// level count; with three chapters, chapter 3 returns false before any level check.
	/// </summary>
	public bool DoesChapterLevelExist(ChapterLevel _cl)
    {
        if (_cl.chapter >= _chapters.Count)
        {
            return false;
        }
        if (_cl.level >= _chapters[_cl.chapter]._levels.Count)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region Unity CallBacks
    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }
        // Persists across scene loads; the duplicate branch returns early, so a second copy
        // neither survives nor rebuilds the overview.
        DontDestroyOnLoad(this);
        GetChapterLevelOverview();
    }

    /// <summary>
    /// Logs and returns null when the pair is out of range. Otherwise it also records the pair as
    /// _selectedChapterLevel, so even the overview pass in Awake changes the selection, leaving it
    /// at the last level of the last chapter.
    /// </summary>
    TextAsset GetLevelData(ChapterLevel _cl)
    {

        if (_cl.chapter >= _chapters.Count)
        {
            Debug.LogError("[LevelManager] Requested Chapter does not exist. " + _cl.chapter);
            return null;
        }
        if (_cl.level >= _chapters[_cl.chapter]._levels.Count)
        {
            Debug.LogError("[LevelManager] Requested Level does not exist in chapter" + _cl);
            return null;
        }
        _selectedChapterLevel = _cl;
        return _chapters[_cl.chapter]._levels[_cl.level];
    }

    /// <summary>
    /// The pair must exist, because the asset from GetLevelData is read without a null check. This
    /// replaces _Level, so references to the previous Level object keep the old data.
    /// </summary>
    public Level LoadAndGetData(ChapterLevel _cl)
    {
        TextAsset _data = GetLevelData(_cl);
        string _json = _data.text;
		_Level = JsonUtility.FromJson<Level>(_json);
		SerializeDataToGrid();
        return _Level;
    }

    /// <summary>
    /// Walks rows (yy) then columns (xx) and gives each bubble a GridItem with coordinates (xx,
    /// yy), so the bubble at row 2, column 5 gets (5, 2). The stored ints are cast straight to the
    /// GeneralScript enums.
    /// </summary>
    void SerializeDataToGrid()
    {
        for (int yy = 0; yy < _Level.bubbles.Count; yy++)
        {
            for (int xx = 0; xx < _Level.bubbles[yy].row.Count; xx++)
            {
                GridItem _grid = new GridItem(Vector2.zero);
                _grid.SetColour((GeneralScript.Groups)_Level.bubbles[yy].row[xx].colour);
                _grid.SetSpecial((GeneralScript.Specials)_Level.bubbles[yy].row[xx].special);
                _grid.SetPositional((GeneralScript.Positional)_Level.bubbles[yy].row[xx].positional);
                _grid.coordinates = new Vector2(xx, yy);
                _Level.bubbles[yy].row[xx].gridItem = _grid;
            }
        }
    }

    /// <summary>
    /// Takes row first, then column, the reverse of the x, y order in GridItem coordinates.
    /// </summary>
    public Bubble GetBubble(int _yy, int _xx)
    {
        return _Level.bubbles[_yy].row[_xx];
    }

    /// <summary>
    /// Searches every bubble by script reference and returns null when no grid item holds this
    /// script; each bubble needs a gridItem, as SerializeDataToGrid provides.
    /// </summary>
    public Bubble GetThisBubble(BubbleBaseScript _script)
    {
        for (int y = 0; y < _Level.bubbles.Count; y++)
        {
            for (int x = 0; x < _Level.bubbles[y].row.Count; x++)
            {
                if (_Level.bubbles[y].row[x].gridItem.script == _script)
                {
                    return _Level.bubbles[y].row[x];
                }
            }
        }
        return null;
    }

    public void SyncList(GridItem _item, int _yy, int _xx)
    {
        GetBubble(_yy, _xx).gridItem = _item;
    }

    /// <summary>
    /// Resets _count and recounts bubbles with a nonzero colour, so a row with colours 0, 2, 3 adds
    /// 2. The returned lists share GridItem objects with _Level.
    /// </summary>
    public List<List<GridItem>> GetLevelClassAs2DList()
    {
        _count = 0;
        List<List<GridItem>> _returnList = new List<List<GridItem>>();
        for (int i = 0; i < _Level.bubbles.Count; i++)
        {
            List<GridItem> _temp = new List<GridItem>();
            for (int k = 0; k < _Level.bubbles[i].row.Count; k++)
            {
                _temp.Add(GetBubble(i, k).gridItem);
                if (GetBubble(i, k).colour != 0)
                    _count += 1;
                _elements++;

            }
            _returnList.Add(_temp);
        }
        return _returnList;
    }

    /// <summary>
    /// Meaningful only after GetLevelClassAs2DList has run for the current level.
    /// </summary>
    public int NumberOfBubbles()
    {
        return _count;
    }

	/// <summary>
	/// Flattened row by row, in the same order as the bubble grid.
	/// </summary>
	public List<Vector2> GetCoordinatesList()
    {
        List<Vector2> _tempCoorinates = new List<Vector2>();
        for (int i = 0; i < _Level.bubbles.Count; i++)
        {
            for (int k = 0; k < _Level.bubbles[i].row.Count; k++)
            {
                _tempCoorinates.Add(_Level.bubbles[i].row[k].gridItem.coordinates);
            }
        }

        return _tempCoorinates;
    }
    #endregion
    #region GETTERS

    /// <summary>
    /// Each property forwards to _Level; setting one changes the loaded level data in memory, not
    /// the JSON asset.
    /// </summary>
    public int BubblesPerRow { get { return _Level.bubblesPerRow; } set { _Level.bubblesPerRow = value; } }
    public int NumberOfRows { get { return _Level.numberOfRows; } set { _Level.numberOfRows = value; } }
    public int RowsOnScreen { get { return _Level.rowsOnScreen; } set { _Level.rowsOnScreen = value; } }
    public int NumberBubblesAllowed { get { return _Level.numberOfBubblesAllowed; } set { _Level.numberOfBubblesAllowed = value; } }
    public GeneralScript.GameMode GameModeType { get { return _Level.gameMode; } set { _Level.gameMode = value; } }
    public int GameCompleteTime { get { return _Level.secondsToComplete; } set { _Level.secondsToComplete = value; } }
    public int ScoreStarOne { get { return _Level.scoreStarOne; } set { _Level.scoreStarOne = value; } }
    public int ScoreStarTwo { get { return _Level.scoreStarTwo; } set { _Level.scoreStarTwo = value; } }
    public int ScoreStarThree { get { return _Level.scoreStarThree; } set { _Level.scoreStarThree = value; } }
    public GlobalController.Consumables RewardOnComplete { get { return _Level.rewardOnComplete; } set { _Level.rewardOnComplete = value; } }
    public LevelManager.Level.GroupColours GroupColours { get { return _Level.groupColours; } set { _Level.groupColours = value; } }
    public List<GeneralScript.Groups> StartingColours { get { return _Level.startingColours; } set { _Level.startingColours = value; } }

	public BossController.BossType BossType { get { return _Level.bossType; } set { _Level.bossType = value; } }
	public int BossFreedom { get { return _Level.radialFreedom; } set { _Level.radialFreedom = value; } }
	public int BossFrequency { get { return _Level.attackFrequency; } set { _Level.attackFrequency = value; } }
	public int BossMaxHits { get { return _Level.maxHitsUntilDeath; } set { _Level.maxHitsUntilDeath = value; } }
	public List<BossController.BossWeaponSystem> BossWeaponSystem { get { return _Level.weaponSystem; } set { _Level.weaponSystem = value; } }
	public bool Boobytrap { get { return _Level.isBoobytrap; } set { _Level.isBoobytrap = value; } }

	#endregion
	#region Serializer


    /// <summary>
    /// Parses every level of every chapter once, keeping only the reward, star thresholds and
    /// booby-trap flag in one OverviewLevel per level. The result mirrors the shape of _chapters,
    /// so chapter and level indices line up.
    /// </summary>
    public void GetChapterLevelOverview()
    {
        _OverviewChapter.Clear();
        for (int i = 0; i < _chapters.Count; i++)
        {
            List<OverviewLevel> _tempLevel = new List<OverviewLevel>();
            for (int k = 0; k < _chapters[i]._levels.Count; k++)
            {
                TextAsset _data = GetLevelData(new ChapterLevel(i, k));
                string _json = _data.text;
                Level _temp = JsonUtility.FromJson<Level>(_json);

                OverviewLevel _levelInfo = new OverviewLevel();
                _levelInfo._completeReward = _temp.rewardOnComplete;
                _levelInfo.scoreStarOne = _temp.scoreStarOne;
                _levelInfo.scoreStarTwo = _temp.scoreStarTwo;
                _levelInfo.scoreStarThree = _temp.scoreStarThree;
                _levelInfo.boobytrap = _temp.isBoobytrap;
                _tempLevel.Add(_levelInfo);
            }
            OverviewChapterLevel _chapterLevel = new OverviewChapterLevel();
            _chapterLevel._level = _tempLevel;

            _OverviewChapter.Add(_chapterLevel);
        }
    }

    #endregion
    #region Rewards

    /// <summary>
    /// Quantity is fixed at 1; the reward comes from the overview built in Awake, so an index
    /// outside it throws.
    /// </summary>
    public RewardConsumable GetLevelReward(ChapterLevel _cl)
	{
		RewardConsumable _returnReward = new RewardConsumable
		{
			_consumable = _OverviewChapter[_cl.chapter]._level[_cl.level]._completeReward,
			_quantity = 1
		};

		return _returnReward;
	}

	public RewardConsumable GetLevelReward()
	{
		// Uses the selected pair, which is the last level loaded or looked up, and
		// GetCurrentChapterLevel logs any mismatch with the JSON in _Level.
		ChapterLevel _cl = GetCurrentChapterLevel();
        RewardConsumable _returnReward = new RewardConsumable
        {
            _consumable = _OverviewChapter[_cl.chapter]._level[_cl.level]._completeReward,
            _quantity = 1
        };

        return _returnReward;
	}

    #endregion

    #region public functions

    public string GetChapterName(int _c)
    {
        return _chapterNames[_c];
    }
    #endregion

    #region Containers
    [Serializable]
    public class Levels
    {
        /// <summary>
        /// JSON for each level in this chapter, in level order.
        /// </summary>
        public List<TextAsset> _levels = new List<TextAsset>();
    }

    [Serializable]
    public class Level
    {
        public int index;
        public int bubblesPerRow;
        public int numberOfRows;
        public int rowsOnScreen;
        public int numberOfBubblesAllowed;
        public int secondsToComplete;
        public GlobalController.Consumables rewardOnComplete;
        public GeneralScript.GameMode gameMode;
        public int scoreStarOne;
        public int scoreStarTwo;
        public int scoreStarThree;
        #region Serialised classes
        public GroupColours groupColours = new GroupColours();
        public List<GeneralScript.Groups> startingColours = new List<GeneralScript.Groups>();
        #endregion
        [Space(10)]
        public bool[] coloursToUse;
        #region BossLevel Settings
        [Space(10)]
        public BossController.BossType bossType;
        public int radialFreedom;
        public int attackFrequency;
        public int maxHitsUntilDeath;
        public List<BossController.BossWeaponSystem> weaponSystem = new List<BossController.BossWeaponSystem>();
        #endregion
        #region Boobytaps
        public bool isBoobytrap;
        /// <summary>
        /// The pair this JSON declares it belongs to, checked against the request in
        /// GetCurrentChapterLevel.
        /// </summary>
        public ChapterLevel chapterLevelBelong;
        #region Serialise Classes
        [Space(10)]
        public List<Bubbles> bubbles = new List<Bubbles>();

        #endregion
        #endregion
        [Serializable]
        public class GroupColours
        {
            public Common.LibraryColours groupAColour;
            public Common.LibraryColours groupBColour;
            public Common.LibraryColours groupCColour;
            public Common.LibraryColours groupDColour;
            public Common.LibraryColours groupEColour;
            public Common.LibraryColours groupFColour;
            public Common.LibraryColours groupGColour;

            public Common.LibraryColours groupRandomColour;
        }


    }

    [Serializable]
    public class Bubbles
    {
        public List<Bubble> row = new List<Bubble>();
    }

    [Serializable]
    public class Bubble
    {
        /// <summary>
        /// Stored as ints in JSON and cast to GeneralScript.Groups, Specials and Positional when
        /// the grid is built; a colour of 0 is not counted as a bubble.
        /// </summary>
        public int colour;
        public int special;
        public int positional;

        [Header("Serialized")]
        public GridItem gridItem;
    }

    [Serializable]
    public class OverviewChapterLevel
    {
        public List<OverviewLevel> _level = new List<OverviewLevel>();
    }

    [Serializable]
    public class OverviewLevel
    {
        public GlobalController.Consumables _completeReward;
        public int scoreStarOne;
        public int scoreStarTwo;
        public int scoreStarThree;
        public bool boobytrap;
    }
    #endregion


    public class RewardConsumable
    {
        public GlobalController.Consumables _consumable;
        public int _quantity;
    }
}
[Serializable]
public class ChapterLevel
{
    public int chapter, level;

    public ChapterLevel(int chapter, int level)
    {
        this.chapter = chapter;
        this.level = level;
    }
}
