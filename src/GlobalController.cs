using System;
using UnityEngine;

/// <summary>
/// The game's settings, the consumables and the active chapter and level.
/// </summary>
public class GlobalController : MonoBehaviour
{
    public enum Consumables
    {
        None,
        Gummies,
        Lives,
        Token,
        PowerupA,
        PowerupB,
        PowerupC,
        PowerupD,
        StarterPackA,
        StarterPackB,
    }

    [Serializable]
    public class ConsumableInfo
    {
        public Consumables consumable;
        public int quantity;
        public int cost;
        public string name;
        public string desc;
        public Sprite icon;
    }

    #region Settings
    /// <summary>
    /// These are static, so Unity serializes none of them; the values here are the only source.
    /// </summary>
    public static int livesMaximum = 5;
    public static int livesRegentime = 30; //minutes for a lost life to come back
    public static int livesUnlimitedTime = 60; //minutes of unlimited lives
    public static int livesCost = 50; //gummies for a full refill
    public static int livesAdvert = 3; //lost lives before the advert is offered

    public static int costSkip = 30;
    public static int costRespawn = 15;
    public static int bubblesRespawn = 5;
    /// <summary>
    /// PlayerManager.PlayedOverConsecutive offers the skip once the count reaches this, which with
    /// 3 is the third starless play in a row.
    /// </summary>
    public static int countSkipFails = 3; //starless plays of a level before skip is offered
    public static int gummiesLowWarning = 20;

    public static int costPowerupA = 10;
    public static int costPowerupB = 15;
    public static int costPowerupC = 20;
    public static int costPowerupD = 25;
    public static int quanPowerupA = 1;
    public static int quanPowerupB = 1;
    public static int quanPowerupC = 1;
    public static int quanPowerupD = 3;

    public static int quanGummiesA = 10;
    public static int quanGummiesB = 50;
    public static int quanGummiesC = 100;
    public static int quanGummiesD = 500;
    public static int quanGummiesE = 1000;
    public static int quanGummiesF = 2500;
    public static int quanGummiesG = 5000;

    public static int starterPackDuration = 48; //hours from the first launch
    public static int starterPackA_quanGummies = 100;
    public static int starterPackA_quanPowerups = 2;
    public static int starterPackB_quanGummies = 250;
    public static int starterPackB_quanPowerups = 5;
    #endregion

    public static bool _MasterDebug;
    public static int activeChapter;
    public static int activeLvl;

    /// <summary>
    /// Levels in the active chapter.
    /// </summary>
    public static int numberOfLevels { get { return LevelManager.Instance._chapters[activeChapter]._levels.Count; } }

    /// <summary>
    /// Name, description, cost and quantity of a consumable; costs and quantities from the settings.
    /// </summary>
    public static ConsumableInfo GetConsumerInfo(Consumables _consumable)
    {
        ConsumableInfo _info = new ConsumableInfo();
        _info.consumable = _consumable;
        // Defaults for anything that isn't a powerup: quantity 1, cost 0, the enum name such as
        // "Gummies", and no description.
        _info.quantity = 1;
        _info.name = _consumable.ToString();
        _info.desc = string.Empty;

        switch (_consumable)
        {
            case Consumables.PowerupA:
                _info.name = "Strawberry Blast";
                _info.desc = "Sucks in the bubbles around it and bursts them.";
                // Costs and quantities are read at each call, so changes to the settings apply to
                // later calls.
                _info.cost = costPowerupA;
                _info.quantity = quanPowerupA;
                break;
            case Consumables.PowerupB:
                _info.name = "Star Blast";
                _info.desc = "Bursts every bubble of one colour.";
                _info.cost = costPowerupB;
                _info.quantity = quanPowerupB;
                break;
            case Consumables.PowerupC:
                _info.name = "Line Blast";
                _info.desc = "Clears a whole row of bubbles.";
                _info.cost = costPowerupC;
                _info.quantity = quanPowerupC;
                break;
            case Consumables.PowerupD:
                _info.name = "Unicorn Blast";
                _info.desc = "A rainbow that bursts the bubbles in its path.";
                _info.cost = costPowerupD;
                _info.quantity = quanPowerupD;
                break;
        }
        return _info;
    }

    static readonly string[] _numberWords = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };

    /// <summary>
    /// A number as a word, for example 3 as "three"; numbers past ten stay as digits.
    /// </summary>
    public static string NumberToAlpha(int _number)
    {
        // Only 0 to 10 have words; -1 stays "-1" and 11 stays "11".
        if (_number >= 0 && _number < _numberWords.Length)
            return _numberWords[_number];
        return _number.ToString();
    }

    /// <summary>
    /// Makes the chapter level the active one and has LevelManager load it.
    /// </summary>
    public static void SetChapterLevel(ChapterLevel _cl)
    {
        activeChapter = _cl.chapter;
        activeLvl = _cl.level;
        LevelManager.Instance.LoadAndGetData(_cl);
    }

    public static void LoadLevel()
    {
        // Reloads the active level's data, then loads the "Levels" scene.
        SetChapterLevel(new ChapterLevel(activeChapter, activeLvl));
        ScenePreloader.Instance.BeginLoadScene("Levels");
    }
}
