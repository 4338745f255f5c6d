using System.Collections;
using UnityEngine;

/// <summary>
/// The Bedroom's progression: a chapter map's first reveal, the replay of the last played level's
/// stars and reward, and the grant of that reward.
/// </summary>
public class UIProgression : MonoBehaviour
{
    public static UIProgression Instance;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// CommonUI's Awake turns interaction off in the Bedroom; nothing plays yet, so it comes back on.
    /// </summary>
    void Start()
    {
        CommonUI.Instance.AllowInteraction(true);
    }

    /// <summary>
    /// The first visit to a chapter reveals its map. With replay, the last played level's button
    /// plays its stars, then its reward where it has one; then the next level's pedestal is refreshed.
    /// </summary>
    public void ChapterSelected(int _chapter, bool _replay)
    {
        LevelMap _map = BedroomUI.Instance.chapters[_chapter].GetComponent<LevelMap>();

        if (PlayerPrefs.GetInt("MAP_REVEALED_" + _chapter) == 0)
        {
            CommonUI.Instance.AllowInteraction(false);
            _map.PlayMapReveal();
            return;
        }

        if (!_replay)
            return;

        ChapterLevel _last = PlayerManager.Instance._PlayerSaveData.levelTracker.lastLevelPlayed;
        StartCoroutine(Replay(_map, _map._pedestals[_last.level]));
    }

    IEnumerator Replay(LevelMap _map, LevelSelectionButton _button)
    {
        CommonUI.Instance.AllowInteraction(false);
        _button.PlayProgression_Stars();
        yield return new WaitForSeconds(1.5f);

        // The chest sequence turns interaction back on when its prompt shows.
        if (_button.HasReward())
            _button.PlayProgression_Reward();
        else
            CommonUI.Instance.AllowInteraction(true);

        // The next level, where the chapter has one, takes its state from the save, and a trap level reveals itself.
        if (_button.levelNumber + 1 < _map._pedestals.Count
            && LevelManager.Instance.DoesChapterLevelExist(new ChapterLevel(_button.chapterNumber, _button.levelNumber + 1)))
        {
            LevelSelectionButton _next = _map._pedestals[_button.levelNumber + 1];
            _next.OnEnable();
            _next.ProgressionUpdated();
        }
    }

    public void ForceReplay()
    {
        ChapterSelected(PlayerManager.Instance._PlayerSaveData.levelTracker.lastLevelPlayed.chapter, true);
    }

    public void OnCallback_MapRevealComplete(int _chapter)
    {
        Debug.Log("[UIProgression] Map revealed; " + _chapter);
        PlayerPrefs.SetInt("MAP_REVEALED_" + _chapter, 1);
    }

    /// <summary>
    /// The map's reward prompt is display only; the reward is granted here.
    /// </summary>
    public void Callback_RewardUI_Closed(GlobalController.ConsumableInfo _info)
    {
        Debug.Log("[UIProgression] Reward granted; " + _info.consumable + " " + _info.quantity);
        PlayerManager.Instance.IncreaseUserConsumables(_info.consumable, _info.quantity);
        PlayerManager.Instance.SavePlayerData();
    }
}
