/*
 * Slides the loading screen out at scene start and offers a delayed asynchronous scene load. Awake
 * keeps the first instance in the static Instance. Start activates the screen and runs
 * FinaliseLoad, which sets loadedAndVisible once the slide ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;

public class SceneLoadManager : MonoBehaviour {


    [SerializeField]
    private RectTransform loadScreen;

    [SerializeField]
    private GameObject selnorioCar;

    [SerializeField]
    private Vector3 posBeginLoad;

    [SerializeField]
    private Vector3 posMidLoad;

    [SerializeField]
    private Vector3 posEndLoad;

    public float loadSeconds;

    public static bool loadedAndVisible;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy(this) removes only this component, and the duplicate's GameObject stays.
            Destroy(this);
        }
    }
    // Use this for initialization
    void Start () {
        loadScreen.gameObject.SetActive(true);
        StartCoroutine(FinaliseLoad());
    }

    // Update is called once per frame
    void Update () {
		
	}

    IEnumerator LoadSceneAsyc(string _toLoad)
    {
        yield return new WaitForSeconds(loadSeconds);

        Debug.Log("Begin Load");
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(_toLoad);

        while (!asyncLoad.isDone)
        {
            Debug.Log("Loading; Progress - " + asyncLoad.progress);
            yield return null;
        }
        Debug.Log("Loaded Level");
        asyncLoad.allowSceneActivation = true;
    }

    IEnumerator FinaliseLoad()
    {
        // The screen snaps to posMidLoad, then iTween moves it linearly to posEndLoad over
        // loadSeconds; the wait below matches that time, so the flag turns true as the move ends.
        loadScreen.transform.position = posMidLoad;
        iTween.MoveTo(loadScreen.gameObject, iTween.Hash("name", "balloonsUp", "position", posEndLoad, "time", loadSeconds, "easetype", iTween.EaseType.linear));
        yield return new WaitForSeconds(loadSeconds);
        loadedAndVisible = true;
    }

    public static SceneLoadManager Instance = null;
}
