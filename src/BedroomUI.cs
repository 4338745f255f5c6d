/*
 * Drives the bedroom menu's window switching: the play button first asks once about notifications,
 * then opens the chapter selector, and choosing a chapter opens its level list by showing only
 * that chapter's content inside one shared scroll view. A single static instance is kept, and a
 * second copy removes its own component in Awake. Notification answers are saved through
 * PlayerManager, while the launch, social and scene-loading buttons hand off to GlobalController,
 * Common and ScenePreloader.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BedroomUI : MonoBehaviour
{
    public GameObject _btnBack;
    [Space]
    public GameObject _mainWindow;
    public GameObject _chapterSelectWindow;
    public ScrollRect _chapterRect;
    public GameObject _tianaSitting;

    public GameObject _levelSelectWindow;
    public ScrollRect _levelRect;
    public Text levelNumberText;
    public int _selectedChapter;
    public List<RectTransform> chapters = new List<RectTransform>();


    /// <summary>
    /// Set by the first Awake; later copies destroy only this component, not their GameObject.
    /// </summary>
    public static BedroomUI Instance;

    public int selectedGummies;

    public GameObject _livesCounter;
    public Text liveTxt;
    public Text gummyTxt;
    public Text liveCD;

    [Header("Shop")]
    public Text itemName;
    public Image itemImage;
    public Text description;
    [Space]
    public Image[] stars = new Image[3];

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
    }

    public void ButtonBack()
    {
        ChapterWindowOpen();
    }
    /// <summary>
    /// Both answer methods below set systemNotification, save, and call back into this method,
    /// which then takes the else branch and opens the chapter window.
    /// </summary>
    public void ButtonPlayGame()
    {
        if (!PlayerManager.Instance._PlayerSaveData.systemNotification)
        {
            CommonUI.Instance.ShowConfirmPrompt("Notifications", "Would you like Tiana to send you notifications throughout her adventure?", gameObject, "OnCallback_Notifications");
        }
        else
        {
            ChapterWindowOpen();
        }
    }
    public void ButtonFacebook()
    {
        Common.Instance.Facebook_InviteApp();
    }
    public void ButtonOpenQR()
    {
        ScenePreloader.Instance.BeginLoadScene("QRScan");
    }
    public void OnCallback_Notifications_Confirm()
    {
        PlayerManager.Instance._PlayerSaveData.systemNotification = true;
        PlayerManager.Instance.SavePlayerData();
        Common.Instance.Notifications_Initiate();
        ButtonPlayGame();
    }
    /// <summary>
    /// Does the same as the confirm callback, so either answer leads on to the chapter window.
    /// </summary>
    public void OnCallback_Notifications_Cancelled()
    {
        PlayerManager.Instance._PlayerSaveData.systemNotification = true;
        PlayerManager.Instance.SavePlayerData();
        Common.Instance.Notifications_Initiate();
        ButtonPlayGame();
    }

    public void ChapterWindowOpen()
    {
        _mainWindow.SetActive(false);
        _chapterSelectWindow.SetActive(true);
        _levelSelectWindow.SetActive(false);
        _tianaSitting.SetActive(false);
        _btnBack.SetActive(false);

        // Calls OnEnable by hand on each chapter button held by ScrollSnap, so each button runs
        // its enable logic again every time this window opens, even when it was already active.
        for (int i = 0; i < ScrollSnap.Instance._Bttn.Length; i++)
        {
            ScrollSnap.Instance._Bttn[i].gameObject.GetComponent<ChapterSelectionButton>().OnEnable();
        }
    }
    public void ChapterWindowClose()
    {
        _chapterSelectWindow.SetActive(false);
        _mainWindow.SetActive(true);
        _tianaSitting.SetActive(true);
    }
    /// <summary>
    /// Entry point taking a chapter index; it must be a valid index into chapters, which
    /// LevelWindowOpen indexes directly.
    /// </summary>
    public void LevelWindowOpenOverride(int _chapter)
    {
        _mainWindow.SetActive(false);

        _selectedChapter = _chapter;

        LevelWindowOpen();
    }
    public void LevelWindowOpen()
    {
        _btnBack.SetActive(true);
        _chapterSelectWindow.SetActive(false);
        _levelSelectWindow.SetActive(true);
        
        // The scroll view is pointed at the chosen chapter's content and every other chapter is
        // hidden; e.g. _selectedChapter 2 out of 5 chapters leaves only chapters[2] active.
        _levelRect.content = chapters[_selectedChapter];

        _levelRect.content = chapters[_selectedChapter];

        for (int i = 0; i < chapters.Count; i++)
        {
            chapters[i].gameObject.SetActive(i == _selectedChapter);
        }
    }
    public void LevelWindowClose()
    {
        _levelSelectWindow.SetActive(false);
    }
    public void LaunchLevel()
    {
        GlobalController.LoadLevel();
    }
    public void ToggleDebug()
    {
        GlobalController._MasterDebug = !GlobalController._MasterDebug;
    }
    #region Redundant
    void Start()
    {
       
    }

    void Update()
    {
       
    }

    public void MoveCam()
    {
    }

    public void OpenShopItemWindow(int _gummies)
    {
    }

    public void CloseShopItemWindow()
    {
    }

    public void PurchaseCurrent()
    {
    }

    public void UpdateInfo()
    {
    }

    public void FacebookLike()
    {
        Common.Instance.Facebook_Like();
    }

    public void FacebookInvite()
    {
        Common.Instance.Facebook_InviteApp();
    }

    /// <summary>
    /// Wipes all PlayerPrefs, replaces the save data with a fresh SaveData, saves that, and quits
    /// the application.
    /// </summary>
    public void NukeThisMother()
    {
        PlayerPrefs.DeleteAll();
        PlayerManager.Instance._PlayerSaveData = new PlayerManager.SaveData();
        PlayerManager.Instance.SavePlayerData();
        Debug.LogWarning("** NUKING APP ** Goodbye world!");
        Application.Quit();
    }
    #endregion
}
