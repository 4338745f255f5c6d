/*
 * Connects the player to Facebook and to a game backend. Awake starts the SDK. Both the init
 * callback and the already-initialised path lead to EstablishFacebookSession, which stores the
 * token's user id and token string and starts a chain of Graph calls: profile, then picture, then
 * friends, then one picture per friend inside a coroutine. Each step starts the next one only from
 * its own callback, so the steps run strictly in order. Separate coroutines post save data,
 * progress and gifts to the backend as forms, and Update starts an upload or download when the
 * matching inspector flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.Networking;

public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first enabled instance to wake. Later instances leave it pointing at that first
    /// one.
    /// </summary>
    public static SocialManager Instance;
        
    public GameObject _container;
    /// <summary>
    /// Read permissions asked for at login by Facebook_Auth.
    /// </summary>
    private List<string> perms;
    
    private bool _userProfileReady;
    private bool _userFriendsReady;

    /// <summary>
    /// Filled in stages: FBCallback_ProfileData sets name, id and email, and FBCallback_Picture
    /// sets the picture.
    /// </summary>
    public SocialUser _User;
    /// <summary>
    /// Entries are appended by FBCallback_Friends, then given a picture, score and chapter level by
    /// Co_GetUserData.
    /// </summary>
    public List<SocialUser> _Friends;
    
    /// <summary>
    /// Copied from the SDK token in EstablishFacebookSession. IsAuthenticated treats null or empty
    /// as not signed in.
    /// </summary>
    private string _access_token;
    private string _access_id;

    public Texture2D _debugImage;

    [Space]
    public bool _upload;
    public bool _download;

    /// <summary>
    /// Sets the defaults before Awake runs. _id is sent as user_udid and also names the file that
    /// DownloadData fetches.
    /// </summary>
    public SocialManager() {
        perms = new List<string>(){"public_profile", "email", "user_friends"};
        _userProfileReady = false;
        _userFriendsReady = false;
        _User = new SocialUser();
        _Friends = new List<SocialUser>();
        _id = "USER_UDID_PLACEHOLDER";
    }
    
    void Awake() {
        // Unity calls Awake even on a disabled component, so this check keeps a disabled one from
        // claiming Instance or starting the SDK.
        if (!this.enabled) return;
        if (Instance == null)
        {
            Instance = this;
        }

        Facebook_Initialise();
    }

    string _id;

    public void HideSocial()
    {
        _container.SetActive(false);
    }
    
    public void ShowSocial()
    {
        _container.SetActive(true);
    }
    
    #region Facebook

    /// <summary>
    /// FB.Init is called only the first time. Once the SDK is ready, the session is set up right
    /// away, so both paths reach EstablishFacebookSession.
    /// </summary>
    public void Facebook_Initialise() {
        if (!FB.IsInitialized) {
            // Initialize the Facebook SDK
            Debug.Log("[Facebook] Initalising...");
            FB.Init(InitCallback, OnHideUnity);
        }
        else {
            // Already initialized, signal an app activation App Event
            Debug.Log("[Facebook] Already initialised");
            FB.ActivateApp();

            EstablishFacebookSession();
        }
    }

    private void InitCallback() {
        if (FB.IsInitialized) {
            // Signal an app activation App Event
            Debug.Log("[Facebook] Initalised!");
            FB.ActivateApp();
            // Continue with Facebook SDK
            EstablishFacebookSession();
        }
        else {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Passed to FB.Init. It freezes game time while the SDK covers the game and sets the scale
    /// back to exactly 1, not to any earlier value.
    /// </summary>
    private void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// All three must hold. The token is stored only by EstablishFacebookSession, so this stays
    /// false until that method has run.
    /// </summary>
    public bool IsAuthenticated() {
        if (!this.enabled) return false;
        if (FB.IsLoggedIn == false) return false;
        if (_access_token == string.Empty || _access_token == null) return false;
        return true;
    }
    
    public bool HasConnection() {
        if (!this.enabled) return false;
        return LivesManager.Instance._hasConnection;
    }

    public void Facebook_Auth() {
        Debug.Log("[Facebook] Authenticating");
        // The login result arrives in AuthCallback, which continues to the session only if the SDK
        // reports a login.
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    private void AuthCallback( ILoginResult result ) {
        if (FB.IsLoggedIn) {
            var token = AccessToken.CurrentAccessToken;

            // AccessToken class will have session details
            Debug.Log(token.UserId);

            // Print current access token's granted permissions
            foreach (string perm in token.Permissions) {
                Debug.Log(perm);
            }
            
            // Logs only whether a raw result arrived, never its content.
            Debug.Log("raw: " + (string.IsNullOrEmpty(result.RawResult) ? "<empty>" : "<received>"));

            EstablishFacebookSession();
        }
        else {
            Debug.Log("User cancelled login");
        }
    }

    /// <summary>
    /// Needs a logged-in SDK. After storing the ids it starts the profile chain and tells CommonUI
    /// that auth succeeded without waiting for that chain to finish.
    /// </summary>
    private void EstablishFacebookSession() {
        if (FB.IsLoggedIn == false) {
            Debug.LogError("[Social Manager] Facebook session isn't logged in **");
            return;
        }
        
        Debug.Log("[Social Manager] EstablishFacebookSession");
            
        // Recall Access Id's
        AccessToken token = AccessToken.CurrentAccessToken;
        _access_id = token.UserId;
        _access_token = token.TokenString;

        GetToken();
        GetProfileData();

        CommonUI.Instance.OnCallback_Social_AuthSuccess();
    }

    private void GetProfileData() {
        // The picture field is requested here, but the image itself is fetched later as a texture
        // through /me/picture.
        FB.API("/me?fields=name,email,picture", HttpMethod.GET, FBCallback_ProfileData);
    }

    public void FBCallback_ProfileData(IGraphResult _callback) {
        Debug.Log("[Facebook] CALLBACK; " + _callback.RawResult.ToString());

        IDictionary<string, object> _result = _callback.ResultDictionary;
        // A missing dictionary or id ends the chain here, so no picture or friends are requested.
        if (_result == null || !_result.ContainsKey("id")) {
            Debug.LogError("[SocialManager] No profile; " + _callback.RawResult);
            return;
        }
        _User.name = _result["name"].ToString();
        _User.id = _result["id"].ToString();
        // Without the email permission the profile has no email.
        _User.email = _result.ContainsKey("email") ? _result["email"].ToString() : string.Empty;

        // Asks for a 256-pixel-high picture. The next callback reads it as _callback.Texture.
        FB.API("/me/picture?height=256", HttpMethod.GET, FBCallback_Picture);
    }

    public void FBCallback_Picture(IGraphResult _callback) {
        Debug.Log("[Facebook] CALLBACK; " + _callback.RawResult.ToString());

        _User.picture = _callback.Texture;

        FB.API("/me/friends", HttpMethod.GET, FBCallback_Friends);
    }

    public void FBCallback_Friends(IGraphResult _callback) {
        Debug.Log("[Facebook] CALLBACK; " + _callback.RawResult.ToString());

        // JsonUtility maps the top-level "data" array onto FBObject_UserData and fills only the
        // name and id of each friend.
        FBObject_UserData _data = JsonUtility.FromJson<FBObject_UserData>(_callback.RawResult);

        for (int i = 0; i < _data.data.Count; i++) {
            SocialUser friend = new SocialUser();
            friend.name = _data.data[i].name;
            friend.id = _data.data[i].id;
            _Friends.Add(friend);
        }

        // The profile-complete signal below fires while the friend pictures are still loading.
        StartCoroutine(Co_GetUserData());

        CommonUI.Instance.OnCallback_Social_ProfileComplete();
    }

    /// <summary>
    /// Fetches friend pictures one at a time. It stores the index, sends the request, then yields
    /// each frame until the callback resets the index to -1. With three friends, index 0 is
    /// requested, the callback fills _Friends[0] and sets -1, and only then is index 1 requested.
    /// </summary>
    IEnumerator Co_GetUserData() {
        for (int i = 0; i < _Friends.Count; i++) {
            string _api = string.Empty + _Friends[i].id + "/picture?height=128";
            _pictureFriend = i;
            FB.API(_api, HttpMethod.GET, FBCallback_FriendProfilePicture);

            while (_pictureFriend == i) {
                yield return null;
            }

            Debug.Log("... image has downloaded");
        }

        for (int x = 0; x < _Friends.Count; x++) {
            // Random.Range with ints excludes the upper bound: the score is 0 to 4999, the chapter
            // 0 to 4 and the level 0 to 9.
            _Friends[x].score = Random.Range(0, 5000);
            _Friends[x].current = new ChapterLevel(Random.Range(0, 5), Random.Range(0, 10));
            Debug.Log("... score has downloaded");
        }
    }

    // The friend whose picture was asked for; -1 once the answer, picture or not, has come.
    int _pictureFriend = -1;

    /// <summary>
    /// Writes to whichever index the coroutine set, so it depends on only one friend picture being
    /// requested at a time.
    /// </summary>
    public void FBCallback_FriendProfilePicture(IGraphResult _callback) {
        _Friends[_pictureFriend].picture = _callback.Texture;
        _pictureFriend = -1;
    }
    
    /// <summary>
    /// The inspector flags act as one-shot triggers. Clearing them in the same frame starts exactly
    /// one coroutine for each time a flag is set.
    /// </summary>
    private void Update() {
        if (_upload) {
            StartCoroutine(UploadData());
            _upload = false;
        }

        if (_download) {
            StartCoroutine(DownloadData());
            _download = false;
        }
    }
    
    #endregion Facebook

    #region Load User
    
    /// <summary>
    /// Posts _id and the raw player data as a form, then logs the response text or the error.
    /// </summary>
    IEnumerator UploadData() {
        string url = "https://www.game-backend.example/TAM/upload.php";
        WWWForm form = new WWWForm();
        form.AddField ("user_udid", _id);
        form.AddField("user_data", PlayerManager.Instance.GetRawPlayerData());
        
        using (UnityWebRequest download = UnityWebRequest.Post(url, form)) {
            yield return download.SendWebRequest();

            if (download.isNetworkError || download.isHttpError) {
                print("Error downloading: " + download.error);
            }
            else {
                Debug.Log(download.downloadHandler.text);
            }
        }
    }
    
    /// <summary>
    /// Fetches the text file named after _id, logs it and disposes the request. Nothing is parsed
    /// or stored.
    /// </summary>
    IEnumerator DownloadData() {
        string url = "https://www.game-backend.example/TAM/" + _id + ".txt";
        WWW www = new WWW(url);
        yield return www;
        
        Debug.Log("[SocialManager] Cloud Data Download; " + www.text);
        www.Dispose();
    }

    #endregion Load User

    #region Facebook Callbacks

    public void AppInvite()
    {
        System.Uri _appLink = new System.Uri("http://fb.me/APP_LINK_ID_PLACEHOLDER");
        // Sends the app link with no preview image. The callback only logs the raw result.
        FB.Mobile.AppInvite(_appLink, null, FBCallback_AppInvite);
    }

    public void FBCallback_AppInvite(IAppInviteResult _callback)
    {
        Debug.Log("[Social Manager] AppInvite RAW; " + _callback.RawResult);
    }

    public void SendGift()
    {
        SendGiftToFriend("FRIEND_ID_PLACEHOLDER");
    }

    public void SendGiftToFriend(string _friendId)
    {
        Debug.Log("** Sending Gift; " + _friendId);
        string _message = "Here is a free gift!";
        // The app_users filter limits the request to people who already use the app. The recipient
        // is named in the to list.
        List<object> filters = new List<object> {"app_users"};

        FB.AppRequest(
            message: _message,
            to: new List<string> {_friendId},
            filters: filters,
            excludeIds: null,
            maxRecipients: null,
            data: null, 
            title: null, 
            callback: result => { 
            Debug.Log(result.RawResult);
        });
    }

    #endregion Facebook Callbacks

    #region User Data Retrieval

    /// <summary>
    /// Before the profile callback has run this returns null. A mismatch with the token's id is
    /// only logged, and the profile id is still returned.
    /// </summary>
    public string GetUserSocialId()
    {
        if (_access_id != _User.id) {
            Debug.LogError("[Social] AccessID does NOT == UserId");
        }
        
        return _User.id;
    }

    public Texture2D GetUserSocialPicture()
    {
        return _User.picture;
    }

    #endregion User Data Retrieval
    
    #region FB Requests

    /// <summary>
    /// The log shows only whether each token is present, never its value. The stored token string
    /// is returned.
    /// </summary>
    public string GetToken()
    {
        AccessToken _token = AccessToken.CurrentAccessToken;
        
        Debug.Log("TOKENS; " + "\naccess; " + (string.IsNullOrEmpty(_access_token) ? "<none>" : "<hidden>") +
                  " \nclient; " + (string.IsNullOrEmpty(FB.ClientToken) ? "<none>" : "<hidden>") + 
                  " \nfacebook; " + (_token != null ? "<hidden>" : "<none>"));

        return _access_token;
    }

    /// <summary>
    /// Ignores _Friends. It builds four made-up users with random names, ids 1000 to 4999, the
    /// debug image, a fixed score of 1234, the given chapter and a random level from 0 to 9.
    /// </summary>
    public List<SocialUser> GetFriendsOnChapter(int _chapter)
    {
        List<SocialUser> _social_list = new List<SocialUser>();
        
        for (int x = 0; x < 4; x++) {
            SocialUser user = new SocialUser();
            user.name = RandomName();
            user.id = Random.Range(1000, 5000).ToString();
            user.picture = _debugImage;
            user.score = 1234;
            user.current = new ChapterLevel(_chapter, Random.Range(0, 10));
        
            _social_list.Add(user);
        }

        return _social_list;
    }

    /// <summary>
    /// Random.Range(0, 5) gives 0 to 4, so each of the five fixed names is equally likely, and 4
    /// falls through to the last return.
    /// </summary>
    private string RandomName() {
        int _num = Random.Range(0, 5);
        
        if (_num == 0) return "John Smith";
        if (_num == 1) return "Tom Arse";
        if (_num == 2) return "Adam Grass";
        if (_num == 3) return "Richard Dick";
        return "Bob Leg";
    }

    #endregion Requests

    public void SubmitPlayerProgress()
    {
        StartCoroutine(Co_SubmitPlayerProgress());
    }
    
    
    /// <summary>
    /// The score is the sum of points over every level of every chapter. For example, levels worth
    /// 3 and 5 in one chapter and 2 in another give 10. The current chapter and level are sent as
    /// JSON.
    /// </summary>
    IEnumerator Co_SubmitPlayerProgress() {
        string url = "https://www.game-backend.example/TAM/submit.php";
        WWWForm form = new WWWForm();
        
        form.AddField ("user_id", GetUserSocialId());
        int _score = 0;
        foreach (PlayerManager.SaveData.ChapterLevelData _chapter in PlayerManager.Instance._PlayerSaveData.chapterLevelData)
            foreach (PlayerManager.SaveData.LevelData _level in _chapter.level) _score += _level.points;
        form.AddField("user_score", _score);
        form.AddField("user_chapter_level", JsonUtility.ToJson(PlayerManager.Instance.GetCurrentPlayerChapterLevel()));
        
        using (UnityWebRequest download = UnityWebRequest.Post(url, form)) {
            yield return download.SendWebRequest();

            if (download.isNetworkError || download.isHttpError) {
                Debug.LogError("Error downloading: " + download.error);
            }
            else {
                Debug.Log(download.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Unlike the one-argument overload, which sends a Facebook app request, this one posts the
    /// gift to the backend.
    /// </summary>
    public void SendGiftToFriend(string _friendId, GlobalController.Consumables _gift)
    {
        StartCoroutine(Co_SendGiftToFriend(_friendId, _gift));
    }

    /// <summary>
    /// Sends both the device id from Common.GetUserId and the Facebook profile id, so it expects
    /// the profile callback to have run.
    /// </summary>
    IEnumerator Co_SendGiftToFriend(string _friendId, GlobalController.Consumables _gift) {
        string url = "https://www.game-backend.example/TAM/send.php";
        WWWForm form = new WWWForm();
        
        form.AddField ("user_udid", Common.GetUserId());
        form.AddField ("user_fbid", GetUserSocialId());
        form.AddField ("friend_id", _friendId);
        form.AddField ("gift_type", _gift.ToString());
        
        using (UnityWebRequest download = UnityWebRequest.Post(url, form)) {
            yield return download.SendWebRequest();

            if (download.isNetworkError || download.isHttpError) {
                Debug.LogError("Error downloading: " + download.error);
            }
            else {
                Debug.Log(download.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Serializable so that _User and _Friends show in the inspector. For friends, score and
    /// current hold random values from Co_GetUserData.
    /// </summary>
    [System.Serializable]
    public class SocialUser {
        public string name;
        public string id;
        public string email;
        public Texture2D picture;
        public int score;
        public ChapterLevel current;
    }
    
    /// <summary>
    /// Mirrors the shape of the friends JSON. JsonUtility matches fields by name, so these field
    /// names must match the JSON keys.
    /// </summary>
    [System.Serializable]
    public class FBObject_UserData {
        public List<FBObject_User> data = new List<FBObject_User>();
        
        [System.Serializable]
        public class FBObject_User {
            public string name;
            public string id;
        }
    }
    
}
