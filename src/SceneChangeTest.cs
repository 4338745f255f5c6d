/*
 * Keeps one persistent instance across scene loads and logs, as errors, its Awake, Start and
 * OnEnable calls and each change of the active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChangeTest : MonoBehaviour {

    public static SceneChangeTest Instance;

    private void Awake()
    {
        // A later copy destroys its GameObject and returns before subscribing, so the event
        // handler is added only once.
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(this);
        SceneManager.activeSceneChanged += ActiveSceneChanged;

        Debug.LogError("ON AWAKE ; " + SceneManager.GetActiveScene().name);
    }
    // Use this for initialization
    void Start ()
    {
        Debug.LogError("ON START ; " + SceneManager.GetActiveScene().name);
    }

    private void OnEnable()
    {
        Debug.LogError("ON ENABLED ; " + SceneManager.GetActiveScene().name);
    }

    public void ActiveSceneChanged(Scene previousScene, Scene newScene)
    {
        Debug.LogError("ON DELEGATE ; " + SceneManager.GetActiveScene().name);
    }
}
