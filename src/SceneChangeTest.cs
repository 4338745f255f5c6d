using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChangeTest : MonoBehaviour {

    public static SceneChangeTest Instance;

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads; a later copy destroys its
    /// GameObject before subscribing, so the handler is registered once.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(this);
        SceneManager.activeSceneChanged += ActiveSceneChanged;

        Scene scene = SceneManager.GetActiveScene();
        string name = scene.name;
        Debug.LogError("ON AWAKE ; " + name);
    }
    // Use this for initialization
    void Start ()
    {
        Scene scene = SceneManager.GetActiveScene();
        string name = scene.name;
        Debug.LogError("ON START ; " + name);
    }

    private void OnEnable()
    {
        Scene scene = SceneManager.GetActiveScene();
        string name = scene.name;
        Debug.LogError("ON ENABLED ; " + name);
    }

    /// <summary>
    /// Logs the name from GetActiveScene rather than the newScene argument.
    /// </summary>
    public void ActiveSceneChanged(Scene previousScene, Scene newScene)
    {
        Scene scene = SceneManager.GetActiveScene();
        string name = scene.name;
        Debug.LogError("ON DELEGATE ; " + name);
    }
}
