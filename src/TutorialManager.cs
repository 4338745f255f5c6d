/*
 * Picks and shows the tutorial for the current level. On Start it loads a prefab from
 * Resources/Tutorials chosen by chapter and level, keeps it hidden as _current, and prepares any
 * clips on its pages. When play is pressed, a boss or trapped-release mode panel may show first;
 * after half a second the tutorial opens, or the game starts at once if none was loaded. The
 * NEXT/OKAY button walks the module's pages and, after the last one, closes it and starts the
 * game. The static _onTutorial flag stays true from play until half a second after the tutorial
 * closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using BossType = BossController.BossType;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Only the first Awake sets this; a second instance neither replaces it nor destroys itself.
    /// </summary>
    public static TutorialManager Instance = null;
    /// <summary>
    /// Static, so it is read without an instance; play sets it, and it is cleared by WaitClose or
    /// by ShowTutorial when there is nothing to show.
    /// </summary>
    public static bool _onTutorial = false;

    public enum Tutorial
    {
        None,
        AimShoot,
        SwapCancel,
        BounceHigh,
        PowerStrawberry,
        PowerStarblast,
        PowerCupcake,
        PowerUnicorn,
        SurroundExplode,
        Blocker,
        Absorb,
        Anchor,
        LineBlast,
        WaterBomb,
        ColourChange,
        ClownBubble,
        ChainLock,
        ColourWheel,
        IceBubble,
        BonusShot,
        PlusMinus,
        Balloon,
        DeathBubble,
        ArrowBubble,
        RelocateBubble,
        Boss,
    };

    /// <summary>
    /// Prefab names under Resources/Tutorials, looked up by PreloadTutorial.
    /// </summary>
    public string _aimShoot;
    public string _swapCancel;
    public string _bounceHigh;
    [Space]
    public string _powerStrawberry;
    public string _powerStarblast;
    public string _powerCupcake;
    public string _powerUnicorn;
    [Space]
    public string _surroundExplode;
    public string _blocker;
    public string _absorb;
    public string _anchor;
    public string _lineBlast;
    public string _waterBomb;
    public string _colourChange;
    public string _clownBubble;
    public string _chainLock;
    public string _colourWheel;
    public string _iceBubble;
    public string _bonusShot;
    public string _plusMinus;
    public string _balloon;
    public string _deathBubble;
    public string _arrowBubble;
    public string _relocateBubble;
    public string _bossInfo;

    [Space]
    public GameObject _modeBubbles;
    public GameObject _modeFoxes;
    public GameObject _modeBoss;
    public Text _button;
    [Space]
    public Tutorial _startingTut;

    /// <summary>
    /// Hidden instance of the loaded tutorial prefab; null when the current level has none.
    /// </summary>
    private TutorialModule _current;
    private GameObject _currentGo;
    public List<VideoPlayer> _videosToLoad = new List<VideoPlayer>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        PreloadTutorial();
    }

    public void OnCallback_ButtonNext()
    {
        // On the last page the module is closed and dropped, the button panel is hidden and the
        // game is started; _onTutorial stays true for another half second through WaitClose.
        if (_current.IsLast())
        {
            _current.OnClose();
            _current = null;
            _button.transform.parent.gameObject.SetActive(false);
            GameplayManager.Instance.InitateGame();
            StartCoroutine(WaitClose());
            return;
        }

        // Otherwise it advances one page and relabels the button, so the last page shows OKAY.
        _current.GoToNext();
        SetButton();
    }

    public void OnCallback_ButtonPlay()//BUTTON PLAY -- CLICK
    {
        _onTutorial = true;

        // Hides the mode panels that ShowGameType may have opened before the tutorial shows.
        _modeBubbles.SetActive(false);
        _modeFoxes.SetActive(false);
        _modeBoss.SetActive(false);
        StartCoroutine(WaitDelay());
    }
    /// <summary>
    /// Sets the flag both before and after the half-second delay, then opens the tutorial.
    /// </summary>
    private IEnumerator WaitDelay()
    {
        _onTutorial = true;

        yield return new WaitForSeconds(0.5f);

        _onTutorial = true;

        ShowTutorial();
    }
    private IEnumerator WaitClose()
    {
        yield return new WaitForSeconds(0.5f);

        _onTutorial = false;
    }

    void PreloadTutorial()
    {
        // Only the listed chapter and level pairs have a tutorial; e.g. chapter 2, level 5 loads
        // Tutorials/ followed by the _powerCupcake name, while a pair with no branch leaves _go
        // null so no tutorial is kept.
        ChapterLevel chapterLevel = LevelManager.Instance.GetCurrentChapterLevel();
        GameObject _go = null;
        if (chapterLevel.chapter == 0 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _aimShoot);           
        }
        else if (chapterLevel.chapter == 0 && chapterLevel.level == 1)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _bounceHigh);            
        }
        else if (chapterLevel.chapter == 0 && chapterLevel.level == 2)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _swapCancel);
        }
        else if (chapterLevel.chapter == 0 && chapterLevel.level == 4)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _surroundExplode);
        }
        else if (chapterLevel.chapter == 0 && chapterLevel.level == 7)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _blocker);
        }
        else if (chapterLevel.chapter == 0 && chapterLevel.level == 8)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _powerStrawberry);
        }
        else if (chapterLevel.chapter == 0 && chapterLevel.level == 9)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _bossInfo);
        }

        else if (chapterLevel.chapter == 1 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _absorb);
        }
        else if (chapterLevel.chapter == 1 && chapterLevel.level == 7)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _anchor);
        }
        else if (chapterLevel.chapter == 1 && chapterLevel.level == 9)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _powerStarblast);
        }

        else if(chapterLevel.chapter == 2 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _lineBlast);
        }
        else if (chapterLevel.chapter == 2 && chapterLevel.level == 5)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _powerCupcake);
        }
        else if (chapterLevel.chapter == 2 && chapterLevel.level == 6)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _waterBomb);
        }

        else if (chapterLevel.chapter == 3 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _colourChange);
        }
        else if (chapterLevel.chapter == 3 && chapterLevel.level == 3)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _powerUnicorn);
        }
        else if (chapterLevel.chapter == 3 && chapterLevel.level == 10)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _clownBubble);
        }

        else if (chapterLevel.chapter == 4 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _chainLock);
        }
        else if (chapterLevel.chapter == 4 && chapterLevel.level == 10)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _colourWheel);
        }

        else if (chapterLevel.chapter == 5 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _iceBubble);
        }
        else if (chapterLevel.chapter == 5 && chapterLevel.level == 10)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _bonusShot);
        }

        else if (chapterLevel.chapter == 6 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _plusMinus);
        }
        else if (chapterLevel.chapter == 6 && chapterLevel.level == 10)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _balloon);
        }

        else if (chapterLevel.chapter == 7 && chapterLevel.level == 0)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _deathBubble);
        }
        else if (chapterLevel.chapter == 7 && chapterLevel.level == 10)
        {
            _go = Resources.Load<GameObject>("Tutorials/" + _arrowBubble);
        }

        if (_go != null)
        {
            // The instance is created under this object at sibling index 1 and deactivated, so it
            // stays ready but hidden until ShowTutorial.
            _current = Instantiate(_go, transform).GetComponent<TutorialModule>();
            _current.transform.SetSiblingIndex(1);
            _current.gameObject.SetActive(false);

            StartCoroutine(PreloadVideos());
        }
    }

    /// <summary>
    /// Runs after the prefab is instantiated and reads _current, so it relies on PreloadTutorial
    /// having found a prefab.
    /// </summary>
    IEnumerator PreloadVideos()
    {
        // Collects video players only at the fixed child paths A, A(1), B, B(1), C and D, each
        // with a VIDEO child; players elsewhere are not preloaded.
        _videosToLoad.Clear();

        if (_current.transform.Find("A/VIDEO") != null)
        {
            _videosToLoad.Add(_current.transform.Find("A/VIDEO").gameObject.GetComponent<VideoPlayer>());
        }
        if (_current.transform.Find("A(1)/VIDEO") != null)
        {
            _videosToLoad.Add(_current.transform.Find("A(1)/VIDEO").gameObject.GetComponent<VideoPlayer>());
        }
        if (_current.transform.Find("B/VIDEO") != null)
        {
            _videosToLoad.Add(_current.transform.Find("B/VIDEO").gameObject.GetComponent<VideoPlayer>());
        }
        if (_current.transform.Find("B(1)/VIDEO") != null)
        {
            _videosToLoad.Add(_current.transform.Find("B(1)/VIDEO").gameObject.GetComponent<VideoPlayer>());
        }
        if (_current.transform.Find("C/VIDEO") != null)
        {
            _videosToLoad.Add(_current.transform.Find("C/VIDEO").gameObject.GetComponent<VideoPlayer>());
        }
        if (_current.transform.Find("D/VIDEO") != null)
        {
            _videosToLoad.Add(_current.transform.Find("D/VIDEO").gameObject.GetComponent<VideoPlayer>());
        }

        if (_videosToLoad.Count == 0)
        {
            yield break;
        }

        // Each clip is prepared by a helper player of its own on this object, so each page keeps its
        // own texture. Each call adds more components.
        for (int i = 0; i < _videosToLoad.Count; i++)
        {
            VideoPlayer _video = gameObject.AddComponent<VideoPlayer>();
            _video.clip = _videosToLoad[i].clip;
            _video.Prepare();

            // Polls once per frame until the helper reports the clip prepared, so clips are
            // prepared one after another.
            while (!_video.isPrepared)
            {
                yield return null;
            }

            _videosToLoad[i].clip = _video.clip;
            // Each RawImage gets the texture of the helper player that prepared its clip.
            _videosToLoad[i].gameObject.GetComponent<RawImage>().texture = _video.texture;
        }
    }

    void ShowTutorial()
    {
        // With no tutorial for this level, the game starts straight away and the flag is cleared.
        if (_current == null)
        {
            GameplayManager.Instance.InitateGame();
            _onTutorial = false;
            return;
        }

        _button.transform.parent.gameObject.SetActive(true);
        _current.gameObject.SetActive(true);
        // Activating the module first runs its OnEnable, which hides every page; OnOpen then shows
        // the page at its stored index.
        _current.OnOpen();

        _onTutorial = true;

        SetButton();
    }
    void SetButton()
    {
        // The label follows the module's position: OKAY on the last page, NEXT before it.
        if (_current.IsLast())
        {
             _button.text = "OKAY";
        }
        else
        {
            _button.text = "NEXT";
        }
    }

    /// <summary>
    /// Boss levels show the boss panel and trapped-release levels the fox panel; the checks run in
    /// that order, so a boss level never shows the fox panel. Any other level skips both and goes
    /// straight to play.
    /// </summary>
    public void ShowGameType()
    {
        if (LevelManager.Instance.BossType != BossType.None)
        {
            _modeBoss.SetActive(true);
        }
        else
        if (LevelManager.Instance.GameModeType == GeneralScript.GameMode.ReleaseAllTrapped)
        {
            _modeFoxes.SetActive(true);
        }
        else
        {
            OnCallback_ButtonPlay();
        }
    }
}
