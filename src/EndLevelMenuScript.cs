using UnityEngine;

/// <summary>
/// What the end-of-level prompts do: continue, retry or leave.
/// </summary>
public class EndLevelMenuScript : MonoBehaviour
{
    public static EndLevelMenuScript Instance;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void ContinueGame(int _bubbles)
    {
        Debug.Log("[EndLevelMenu] Continue with; " + _bubbles);
        GameplayManager.Instance.bubblesRemaining += _bubbles;
        GameplayManager.Instance._continues++;
    }

    public void Callback_RetryUI_Confirm()
    {
        ScenePreloader.Instance.BeginLoadScene("Levels");
    }

    /// <summary>
    /// Leaving costs a life; the play counts as one without a star.
    /// </summary>
    public void GameDepart()
    {
        LivesManager.Instance.LoseLife();

        ChapterLevel _cl = LevelManager.Instance.GetCurrentChapterLevel();
        PlayerManager.Instance.GameFinishedAndUpdate(0, 0, _cl);
        AnalyticsManager.SendChapterLevelData(_cl, AnalyticsManager.GameRepsonse.Departed, Time.time - GameplayManager.Instance._startTime, GeneralScript.Instance.score, GameplayManager.Instance.bubblesRemaining, GameplayManager.Instance._powerupsUsed, GameplayManager.Instance._continues);

        ScenePreloader.Instance.BeginLoadScene("Bedroom");
    }
}
