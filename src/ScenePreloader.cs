/*
 * Each load first stores the active scene's name in the static _PrevScene, so the name outlives
 * the scene being left, then starts an asynchronous load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes, remembering the one being left.
/// </summary>
public class ScenePreloader : MonoBehaviour
{
    public static ScenePreloader Instance;
    public static string _PrevScene = string.Empty;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void BeginLoadScene(string _scene)
    {
        _PrevScene = SceneManager.GetActiveScene().name;
        Debug.Log("[ScenePreloader] Loading " + _scene + " from " + _PrevScene);
        SceneManager.LoadSceneAsync(_scene);
    }
}
