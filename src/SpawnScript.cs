using UnityEngine;

/// <summary>
/// The shooter's side of play: continues and the end of a power-up shot.
/// </summary>
public class SpawnScript : MonoBehaviour
{
    public static SpawnScript Instance;
    public bool continued;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// A power-up shot has finished; a grid with no bubble left is a won level.
    /// </summary>
    public void OnCallback_FinishedFireSpecial()
    {
        Debug.Log("[SpawnScript] Special finished");
        GameplayManager.Instance._powerupsUsed++;
        if (InGameGrid.Instance.BubblesLeft() == 0)
        {
            GameplayManager.Instance.EndGameVictoryOverride();
        }
    }
}
