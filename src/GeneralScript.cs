using UnityEngine;

/// <summary>
/// The level's shared values: bubble groups and kinds, the game modes, and the score.
/// </summary>
public class GeneralScript : MonoBehaviour
{
    public static GeneralScript Instance;

    public enum Groups { Empty, A, B, C, D, E, F, G, Random }
    public enum Specials { None }
    public enum Positional { None }
    public enum GameMode { Classic, ReleaseAllTrapped }

    public float bubbleScale = 1f;
    public int score;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void OverrideScore(int _score)
    {
        Debug.Log("[GeneralScript] Score overridden; " + _score);
        score = _score;
    }
}
