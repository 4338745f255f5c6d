using UnityEngine;

/// <summary>
/// Runs a level: opens it, starts play and ends it in a win.
/// </summary>
public class GameplayManager : MonoBehaviour
{
    public static GameplayManager Instance;

    public int bubblesRemaining;
    public int _continues;
    public int _powerupsUsed;
    public float _startTime;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Opens the level: the mode panel or, for a classic level, the tutorial and play.
    /// </summary>
    void Start()
    {
        bubblesRemaining = LevelManager.Instance.NumberBubblesAllowed;
        TutorialManager.Instance.ShowGameType();
    }

    public void InitateGame()
    {
        Debug.Log("[GameplayManager] Game started");
        bubblesRemaining = LevelManager.Instance.NumberBubblesAllowed;
        GeneralScript.Instance.score = 0;
        _startTime = Time.time;
        InGameGrid.Instance.BuildGrid();
    }

    /// <summary>
    /// Wins the level with the current score; each star score reached is a star, and a win earns at
    /// least one.
    /// </summary>
    public void EndGameVictoryOverride()
    {
        int _score = GeneralScript.Instance.score;
        int _stars = 1;
        if (_score >= LevelManager.Instance.ScoreStarTwo)
            _stars = 2;
        if (_score >= LevelManager.Instance.ScoreStarThree)
            _stars = 3;

        ChapterLevel _cl = LevelManager.Instance.GetCurrentChapterLevel();
        int _previous = PlayerManager.Instance.GetChapterLevelData(_cl).points;
        PlayerManager.Instance.GameFinishedAndUpdate(_score, _stars, _cl);

        AnalyticsManager.SendChapterLevelData(_cl, AnalyticsManager.GameRepsonse.Success, Time.time - _startTime, _score, bubblesRemaining, _powerupsUsed, _continues);
        CommonUI.Instance.ShowResultPrompt(_stars, _score, _previous, gameObject, "OnCallback_Result_Closed");
    }

    public void OnCallback_Result_Closed()
    {
        ScenePreloader.Instance.BeginLoadScene("Bedroom");
    }
}
