/*
 * Drives the game's scenes through a test engine and checks social sign-in, friend gifts, cloud
 * saves, QR code rewards, analytics events, dialogue, scene loading and several small scene
 * components. Each test loads a scene or builds objects, calls into the managers or UI, advances
 * time with Engine.Step or Engine.Run, then asserts on UI state, player currencies, requests in
 * Server.received or text captured by Logged. Values such as gummies are read before an action, so
 * the assertions check the change rather than an absolute amount. Request checks first note
 * Server.received.Count and then search only requests recorded after that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

public class SocialTests : GameTest
{
    /// <summary>
    /// Returns the fields of the latest request to the given path among those recorded after the
    /// first seen entries, so earlier requests to the same path from setup or a previous step are
    /// ignored; LINQ's Last throws InvalidOperationException when no later request matches, which
    /// fails the test.
    /// </summary>
    static Dictionary<string, string> Received(string path, int seen)
    {
        return Server.received.Skip(seen).Last(r => r.Key == path).Value;
    }

    /// <summary>
    /// Connecting must grant 10 gummies, swap the connect panel for the profile, and fill in name,
    /// picture and friend count; reloading the scene must not grant the reward again. The friends
    /// list must show friends in SocialManager order, and sending a life and inviting must reach
    /// the server or the log.
    /// </summary>
    [Fact]
    public void ConnectingRewardsAndShowsProfileFriendsInviteAndASentLife()
    {
        Load("Bedroom");
        CommonUI ui = CommonUI.Instance;
        ui.ShowSocialPrompt();
        Assert.True(ui._socialConnect.activeSelf);
        Assert.False(ui._socialProfile.activeSelf);
        int gummies = PlayerManager.Instance.Gummies;

        Find("CommonUI").SendMessage("Social_Connect");
        Engine.Run(1f);
        Assert.Equal(gummies + 10, PlayerManager.Instance.Gummies);
        Assert.False(ui._socialConnect.activeSelf);
        Assert.True(ui._socialProfile.activeSelf);
        Assert.Equal("Sam Standin", ui._socialProfileName.text);
        Assert.NotNull(ui._socialProfilePicture.texture);
        Assert.Equal(SocialManager.Instance._Friends.Count.ToString(), ui._socialProfileFriends.text);
        // After the reload the gummy total must still be the earlier total plus 10, so a repeated
        // connection reward would fail here.
        Load("Bedroom");
        Assert.Equal(gummies + 10, PlayerManager.Instance.Gummies);
        ui = CommonUI.Instance;
        ui.ShowSocialPrompt();

        ui.Social_ShowFriends();
        // The container's children are the friend rows, compared by displayed name against the
        // manager's list in the same order.
        Transform list = ui._socialFriends.GetComponent<FriendsPopulator>()._container;
        Assert.Equal(SocialManager.Instance._Friends.Select(f => f.name), list.Cast<Transform>().Select(t => t.GetComponent<FriendModule>()._txtName.text));
        Assert.Equal(new[] { "Alex Friend", "Jo Friend" }, SocialManager.Instance._Friends.Select(f => f.name));
        Assert.All(SocialManager.Instance._Friends, f => Assert.Equal(f.id + "/picture", f.picture.name));

        int seen = Server.received.Count;
        // Row index 1 is the second friend, so the request must carry that friend's id.
        list.GetChild(1).GetComponent<FriendModule>().OnCallback_SendLife();
        Engine.Step();
        Dictionary<string, string> gift = Received("/TAM/send.php", seen);
        Assert.Equal("10003", gift["friend_id"]);
        Assert.Equal("Lives", gift["gift_type"]);
        Assert.Equal("10001", gift["user_fbid"]);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, gift["user_udid"]);

        // Logged captures the text written while the action runs, and the step inside lets work
        // deferred to the next frame happen before capture ends.
        Assert.Contains("\"invited\"", Logged(() => { ui.Social_InviteFriend(); Engine.Step(); }));
        Assert.Contains("\"to\":[\"10003\"]", Logged(() => { SocialManager.Instance.SendGiftToFriend("10003"); Engine.Step(); }));
    }

    /// <summary>
    /// With email and user_friends declined, the profile still gets its name and shows zero
    /// friends; after a restart, a failing picture request for one friend must still leave every
    /// friend with a current value and that friend with a non-null picture.
    /// </summary>
    [Fact]
    public void ADeclinedPermissionOrAFailedPictureStillCompletesTheProfile()
    {
        Load("Bedroom");
        Facebook.Unity.FB.declined.UnionWith(new[] { "email", "user_friends" });
        CommonUI.Instance.ShowSocialPrompt();
        CommonUI.Instance.Social_Connect();
        Engine.Run(1f);
        Assert.Equal("Sam Standin", CommonUI.Instance._socialProfileName.text);
        Assert.Equal("0", CommonUI.Instance._socialProfileFriends.text);

        Restart();
        Load("Bedroom");
        // Marks the picture request for one friend as failing, in the same id + "/picture" form
        // the first test expects in picture names.
        Facebook.Unity.FB.failing.Add("10002/picture");
        CommonUI.Instance.Social_Connect();
        Engine.Run(1f);
        Assert.All(SocialManager.Instance._Friends, f => Assert.NotNull(f.current));
        Assert.NotNull(SocialManager.Instance._Friends[1].picture);
    }

    /// <summary>
    /// Opening the first chapter's level window must place avatar boxes as children of the map's
    /// pedestals, each with a sprite on its _image child; children without an AvatarBox are
    /// filtered out before the check.
    /// </summary>
    [Fact]
    public void FriendsStandOnTheMapsPedestals()
    {
        Load("Bedroom");
        BedroomUI.Instance.LevelWindowOpenOverride(0);
        Engine.Run(1f);
        AvatarBox[] avatars = BedroomUI.Instance.chapters[0].GetComponent<LevelMap>()._pedestals
            .SelectMany(p => p.transform.Cast<Transform>()).Select(t => t.GetComponent<AvatarBox>()).Where(a => a != null).ToArray();
        Assert.NotEmpty(avatars);
        Assert.All(avatars, a => Assert.NotNull(a.transform.Find("_image").GetComponent<UnityEngine.UI.Image>().sprite));
    }

    /// <summary>
    /// Setting _upload and stepping sends the save; setting _download and stepping must log the raw
    /// save text after the prefix, showing that the data comes back unchanged. The progress
    /// submission must then report the user id, the reached chapter and level, and the total score.
    /// </summary>
    [Fact]
    public void TheSaveGoesUpAndComesBackAndProgressIsSubmitted()
    {
        Load("Bedroom");
        SocialManager social = SocialManager.Instance;
        social._upload = true;
        Engine.Step();
        string save = PlayerManager.Instance.GetRawPlayerData();
        social._download = true;
        Assert.Contains("Cloud Data Download; " + save, Logged(() => Engine.Step()));

        CommonUI.Instance.Social_Connect();
        Engine.Run(1f);
        List<PlayerManager.SaveData.ChapterLevelData> chapters = PlayerManager.Instance._PlayerSaveData.chapterLevelData;
        // Gives every level of the first chapter and the first four levels of the second chapter
        // one star and 100 points.
        foreach (var level in chapters[0].level.Concat(chapters[1].level.Take(4))) { level.stars = 1; level.points = 100; }
        int seen = Server.received.Count;
        social.SubmitPlayerProgress();
        Engine.Step();
        Dictionary<string, string> progress = Received("/TAM/submit.php", seen);
        Assert.Equal("10001", progress["user_id"]);
        // Matches text whose only digits are a 1 followed later by a 4, such as "1-4" or "1,4",
        // with at least one non-digit between them.
        Assert.Matches(@"^\D*1\D+4\D*$", progress["user_chapter_level"]);
        // 1400 is fourteen levels at 100 points; with four from the second chapter, this expects
        // ten in the first chapter, given that no other level holds points.
        Assert.Equal("1400", progress["user_score"]);
    }
}

public class QRTests : GameTest
{
    /// <summary>
    /// Feeds a code straight to the scanner controller and gives a second for the redemption and
    /// its prompt to finish.
    /// </summary>
    static void Scan(string code)
    {
        Find<QRCodeDecodeController>("QRCodeDecodeController").Scan(code);
        Engine.Run(1f);
    }

    /// <summary>
    /// Seven presses of the sequence leave the Bedroom scene active, and the eighth press, 0,
    /// switches to QRScan. A GUMMIES10 scan then shows a +10 reward prompt, and the gummies are
    /// checked after the prompt is closed.
    /// </summary>
    [Fact]
    public void TheSecretSequenceOpensTheScannerAndACodeIsGrantedOnce()
    {
        Load("Bedroom");
        QRSequence sequence = Find<QRSequence>("QRSequence");
        foreach (int press in new[] { 3, 1, 2, 1, 0, 1, 3 }) sequence.Pressed(press);
        Engine.Run(1f);
        Assert.Equal("Bedroom", SceneManager.GetActiveScene().name);
        sequence.Pressed(0);
        Engine.Run(1f);
        Assert.Equal("QRScan", SceneManager.GetActiveScene().name);

        int gummies = PlayerManager.Instance.Gummies;
        Scan("GUMMIES10");
        Assert.True(CommonUI.Instance._rewardPrompt.gameObject.activeSelf);
        Assert.Equal("+10", CommonUI.Instance._rewardPrompt._txtQuantity.text);
        CommonUI.Instance.CloseRewardPrompt();
        Engine.Run(1f);
        Assert.False(CommonUI.Instance._rewardPrompt.gameObject.activeSelf);
        Assert.Equal(gummies + 10, PlayerManager.Instance.Gummies);
    }

    /// <summary>
    /// A code with several rewards shows one prompt per reward in order, each closed before the
    /// next appears; an unknown code shows the basic "Oh no!" prompt and grants nothing; a scan
    /// while the server variable points elsewhere grants nothing and shows no reward prompt.
    /// </summary>
    [Fact]
    public void ACodeOfManyRewardsShowsEachInTurnAndAnUnknownCodeSaysOhNo()
    {
        Load("QRScan");
        PlayerManager player = PlayerManager.Instance;
        // Losing a life first leaves room for the Lives +1 reward, so the total is expected to
        // come back to livesMaximum.
        LivesManager.Instance.LoseLife();
        int gummies = player.Gummies, tokens = player.Tokens, blasts = player.StrawberryBlasts;
        Scan("STARTER");
        var shown = new List<string>();
        // The cap of ten stops the loop if the prompt never closes, so the sequence assertion
        // fails instead of the test hanging.
        while (CommonUI.Instance._rewardPrompt.gameObject.activeSelf && shown.Count < 10)
        {
            UIRewards prompt = CommonUI.Instance._rewardPrompt;
            shown.Add(prompt._txtName.text + " " + prompt._txtQuantity.text);
            CommonUI.Instance.CloseRewardPrompt();
            Engine.Run(1f);
        }
        Assert.Equal(new[] { "Gummies +20", "Lives +1", "Token +2", "Strawberry Blast +1" }, shown);
        Assert.Equal(gummies + 20, player.Gummies);
        Assert.Equal(tokens + 2, player.Tokens);
        Assert.Equal(blasts + 1, player.StrawberryBlasts);
        Assert.Equal(GlobalController.livesMaximum, player.Lives);

        Scan("NOSUCHCODE");
        Assert.False(CommonUI.Instance._rewardPrompt.gameObject.activeSelf);
        Assert.True(CommonUI.Instance._basicPrompt.activeSelf);
        Assert.Equal("Oh no!", CommonUI.Instance._basicTitle.text);
        Assert.Equal(gummies + 20, player.Gummies);

        // Saves the previous value, which may be null, and restores it in finally so later tests
        // see the same server setting even if the scan throws.
        string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
        // Points the server at port 1 on the local host; the assertions that follow expect this
        // scan to grant nothing.
        Environment.SetEnvironmentVariable("STANDIN_SERVER", "http://127.0.0.1:1");
        try { Scan("GUMMIES10"); }
        finally { Environment.SetEnvironmentVariable("STANDIN_SERVER", server); }
        Assert.False(CommonUI.Instance._rewardPrompt.gameObject.activeSelf);
        Assert.Equal(gummies + 20, player.Gummies);
    }
}

public class ComponentTests : GameTest
{
    /// <summary>
    /// Counts OnCallback_Dialogue_Complete messages so the conversation test can check that the
    /// callback arrives once, and only after the last line.
    /// </summary>
    class Listener : MonoBehaviour
    {
        public int completed;
        void OnCallback_Dialogue_Complete() { completed++; }
    }

    /// <summary>
    /// Adds a component to a new, optionally parented object while that object is inactive, so
    /// Unity holds back Awake and OnEnable until SetActive(true), by which time set has filled in
    /// the fields those methods read.
    /// </summary>
    static T Build<T>(Action<T> set, GameObject parent = null) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Each send must record one event, in order, that carries the app version; purchases map
    /// consumables to product names, with PowerupA reported as StrawberryBlasts and None as
    /// Gummies. In the editor every send except the QR redemption is dropped until
    /// _AllowEditorAnalytics is set.
    /// </summary>
    [Fact]
    public void AnalyticsEventsCarryTheirFieldsAndVersionAndAreHeldBackInTheEditor()
    {
        Load("Bedroom");
        var cl = new ChapterLevel(2, 7);
        AnalyticsManager.SendChapterLevelData(cl, AnalyticsManager.GameRepsonse.Failed, 12.5, 900, 3, 1, 2);
        AnalyticsManager.SendSkippedData(cl);
        AnalyticsManager.SendExtraShotsData(cl);
        AnalyticsManager.SendAdvertVideoData(AdsManager.RewardedAdType.ExtraLife);
        foreach (var c in new[] { GlobalController.Consumables.PowerupA, GlobalController.Consumables.Token, GlobalController.Consumables.StarterPackB, GlobalController.Consumables.Lives, GlobalController.Consumables.None })
            AnalyticsManager.SendPurchaseData(c, 5, 1.99f, "GBP");
        AnalyticsManager.SendQRCodeData();

        var e = Analytics.events;
        Assert.Equal(new[] { "Levels", "Skipped", "ExtraShots", "AdvertVideo", "Purchases", "Purchases", "Purchases", "Purchases", "Purchases", "Redeem" }, e.Select(x => x.Key));
        Assert.All(e, x => Assert.Equal(Application.version, x.Value["app.version"]));
        // Reads these six keys from the level event in this order; the 12.5 and 900 arguments are
        // passed but not checked here.
        Assert.Equal(new object[] { 2, 7, "Failed", 3, 1, 2 }, new[] { "chapter", "level", "response", "remaining", "powerups", "continues" }.Select(k => e[0].Value[k]));
        Assert.Equal(7, e[1].Value["level"]);
        Assert.Equal(2, e[2].Value["chapter"]);
        Assert.Equal("ExtraLife", e[3].Value["type"]);
        Assert.Equal(new[] { "StrawberryBlasts", "Tokens", "StarterPackB", "Lives", "Gummies" }, e.Skip(4).Take(5).Select(x => x.Value["product.name"]));
        Assert.Equal(new object[] { 5, 1.99f, "GBP", "Bedroom" }, new[] { "product.quantity", "product.cost", "product.currency", "scene" }.Select(k => e[4].Value[k]));
        Assert.Equal(Common.GetUserId(), e[9].Value["user.id"]);

        e.Clear();
        // Only the Redeem event must survive while isEditor is true.
        Application.isEditor = true;
        AnalyticsManager.SendChapterLevelData(cl, AnalyticsManager.GameRepsonse.Success, 1, 1, 1, 1, 1);
        AnalyticsManager.SendSkippedData(cl);
        AnalyticsManager.SendExtraShotsData(cl);
        AnalyticsManager.SendAdvertVideoData(AdsManager.RewardedAdType.ExtraShot);
        AnalyticsManager.SendPurchaseData(GlobalController.Consumables.Gummies, 1, 1, "GBP");
        AnalyticsManager.SendQRCodeData();
        Assert.Equal(new[] { "Redeem" }, e.Select(x => x.Key));
        AnalyticsManager._AllowEditorAnalytics = true;
        AnalyticsManager.SendSkippedData(cl);
        Assert.Equal("Skipped", e.Last().Key);
    }

    /// <summary>
    /// A conversation of three lines shows Tiana on the left icon and Mr Fox on the right, each
    /// with their own font and an emotion-specific sprite. The listener gets its callback only on
    /// the tap after the last line, and the container then hides.
    /// </summary>
    [Fact]
    public void AConversationShowsOneLineATapLeftThenRightThenCallsBack()
    {
        Load("Bedroom");
        CommonUI ui = CommonUI.Instance;
        var talk = new DialogueManager.Conversation();
        foreach (var (who, mood) in new[] { (DialogueManager.Character.Tiana, DialogueManager.Emotion.Happy), (DialogueManager.Character.Mr_Fox, DialogueManager.Emotion.Sad), (DialogueManager.Character.Tiana, DialogueManager.Emotion.Surprised) })
            talk.Interactions.Add(new DialogueManager.Interaction { Character = who, emotion = mood, text = who + " " + mood });
        Listener listener = new GameObject("Listener").AddComponent<Listener>();

        ui.ShowConversation(talk, listener.gameObject);
        Engine.Step();
        Assert.True(ui._ConversationContainer.activeSelf);
        Assert.Equal("Tiana", ui._dialogueName.text);
        Assert.Equal("Tiana Happy", ui._dialogueText.text);
        Assert.Equal("Tiana font", ui._dialogueText.font.name);
        Assert.True(ui.iconLeft.gameObject.activeSelf);
        Assert.False(ui.iconRight.gameObject.activeSelf);
        Assert.Equal("Tiana Happy", ui.iconLeft.sprite.name);

        // The test taps twice and waits 0.2 seconds before expecting the second speaker; later
        // lines are checked after a single tap and one step.
        ui.ProceedConversation();
        ui.ProceedConversation();
        Engine.Run(0.2f);
        Assert.Equal("Mr Fox", ui._dialogueName.text);
        Assert.Equal("Mr_Fox font", ui._dialogueText.font.name);
        Assert.True(ui.iconRight.gameObject.activeSelf);
        Assert.False(ui.iconLeft.gameObject.activeSelf);
        Assert.Equal("Mr_Fox Sad", ui.iconRight.sprite.name);

        ui.ProceedConversation();
        Engine.Step();
        Assert.Equal("Tiana Surprised", ui.iconLeft.sprite.name);
        Assert.Equal(0, listener.completed);
        ui.ProceedConversation();
        Engine.Step();
        Assert.Equal(1, listener.completed);
        Assert.False(ui._ConversationContainer.activeSelf);
    }

    /// <summary>
    /// The load screen must still be showing at 0.5 seconds and be finished by 1.1 seconds, ending
    /// at the top of the screen. Loading QRScan and then Bedroom must record QRScan as the previous
    /// scene, keep the same SceneChangeTest instance, and log one "ON DELEGATE" line per change.
    /// </summary>
    [Fact]
    public void LoadingRemembersThePreviousSceneSlidesTheLoadScreenAwayAndLogsSceneChangesOnce()
    {
        SceneManager.LoadScene("Bedroom");
        Engine.Run(0.5f);
        Assert.False(SceneLoadManager.loadedAndVisible);
        Engine.Run(0.6f);
        Assert.True(SceneLoadManager.loadedAndVisible);
        // The third argument is xUnit's decimal precision, so the y position is compared to three
        // places.
        Assert.Equal(Screen.height, Find("SceneLoadManager/loadScreen").transform.position.y, 3);

        SceneChangeTest logger = SceneChangeTest.Instance;
        string log = Logged(() =>
        {
            ScenePreloader.Instance.BeginLoadScene("QRScan");
            Engine.Run(0.2f);
            ScenePreloader.Instance.BeginLoadScene("Bedroom");
            Engine.Run(0.2f);
        });
        Assert.Equal("QRScan", ScenePreloader._PrevScene);
        Assert.Equal("Bedroom", SceneManager.GetActiveScene().name);
        Assert.Same(logger, SceneChangeTest.Instance);
        // Lines are trimmed before comparing, and a handler that fires twice would produce extra
        // lines and fail this check.
        Assert.Equal(new[] { "ON DELEGATE ; QRScan", "ON DELEGATE ; Bedroom" }, log.Split('\n').Where(l => l.StartsWith("ON DELEGATE")).Select(l => l.Trim()));
    }

    /// <summary>
    /// Covers aiming, forced scale, path movement, shadow shading and URL checks on objects built
    /// without loading a scene.
    /// </summary>
    [Fact]
    public void SmallComponentsTurnScaleMoveAndShade()
    {
        var bone = new GameObject("Bone").transform;
        var target = new GameObject("Target").transform;
        target.position = new Vector3(3, 4, 0);
        Build<AimTargetTest>(a => { a._bone = bone; a._target = target; });
        Engine.Step();
        // With the target at (3, 4, 0), the test expects the bone's x and y Euler angles to stay
        // at 0, so any turn is about z only.
        Assert.Equal(0, bone.localEulerAngles.x, 3);
        Assert.Equal(0, bone.localEulerAngles.y, 3);

        ForceScale scale = Build<ForceScale>(f => f._scale = new Vector3(2, 3, 4));
        Engine.Step();
        Assert.Equal(new Vector3(2, 3, 4), scale.transform.localScale);

        var left = new List<Vector3> { new Vector3(-5, 0, 0), new Vector3(-6, 1, 0) };
        var right = new List<Vector3> { new Vector3(5, 0, 0), new Vector3(6, 1, 0) };
        // One mover starts on the left list and the other, with _onLeft false, on the right; after
        // 2.2 seconds each must sit exactly on one of its own side's points.
        PathMove toLeft = Build<PathMove>(p => { p._leftSide = left; p._rightSide = right; });
        PathMove toRight = Build<PathMove>(p => { p._leftSide = left; p._rightSide = right; p._onLeft = false; });
        Engine.Run(2.2f);
        Assert.Contains(toLeft.transform.localPosition, left);
        Assert.Contains(toRight.transform.localPosition, right);

        var shadow = new GameObject("Shadow");
        shadow.SetActive(false);
        SpriteRenderer sprite = shadow.AddComponent<SpriteRenderer>();
        var graphic = new GameObject("Graphic").AddComponent<SpriteRenderer>();
        graphic.transform.SetParent(shadow.transform, false);
        // The shadow object is built inactive so that both renderers and the script exist before
        // it first runs.
        ShadowScript shade = shadow.AddComponent<ShadowScript>();
        shadow.SetActive(true);
        // With no collider in the scene, the shadow must turn white at 0.2 alpha and disable the
        // child graphic; once a collider exists 4 units along z, it must turn black at 0.5 alpha
        // and enable the graphic.
        shade.OnRelocate();
        Assert.Equal(new Color(1, 1, 1, 0.2f), sprite.color);
        Assert.False(graphic.enabled);
        var ground = new GameObject("Ground");
        ground.AddComponent<Collider>();
        ground.transform.position = new Vector3(0, 0, 4);
        shade.OnRelocate();
        Assert.Equal(new Color(0, 0, 0, 0.5f), sprite.color);
        Assert.True(graphic.enabled);

        Assert.True(Utility.CheckIsUrlFormat("http://www.game-backend.example/TAM/upload.php"));
        Assert.False(Utility.CheckIsUrlFormat("not a url"));
        Assert.False(Utility.CheckIsUrlFormat(" "));
        Assert.False(Utility.CheckIsUrlFormat(null));
    }

    /// <summary>
    /// An avatar's graphic must sway in x, reaching a minimum between -5 and -2 over 45 steps and
    /// rising at least once. Snapping sets the position and current stall, and a move to a new
    /// stall takes more than one second but finishes within 2.1.
    /// </summary>
    [Fact]
    public void AnAvatarSwaysSnapsMovesHidesAndShows()
    {
        // Creates an inactive object at the given position with a LevelSelectionButton, used as a
        // stall for the avatar.
        LevelSelectionButton Stall(Vector3 at)
        {
            var go = new GameObject("Stall");
            go.SetActive(false);
            go.transform.position = at;
            return go.AddComponent<LevelSelectionButton>();
        }
        LevelSelectionButton a = Stall(new Vector3(10, 20, 0)), b = Stall(new Vector3(-30, 40, 0));
        var graphic = new GameObject("_graphic");
        AvatarBox avatar = Build<AvatarBox>(x => { x._graphic = graphic; graphic.transform.SetParent(x.transform, false); });

        var xs = new List<float>();
        for (int i = 0; i < 45; i++) { Engine.Step(); xs.Add(graphic.transform.localPosition.x); }
        Assert.InRange(xs.Min(), -5f, -2f);
        // Pairs each sample with the next one; at least one later sample must be larger.
        Assert.Contains(xs.Zip(xs.Skip(1)), p => p.Second > p.First);

        avatar.SnapLocation(a);
        Assert.Equal(a.transform.position, avatar.transform.position);
        Assert.Same(a, avatar._currentStall);
        avatar.MoveToNewStall(a, b);
        Engine.Run(1f);
        Assert.NotEqual(b.transform.position, avatar.transform.position);
        Engine.Run(1.1f);
        Assert.Equal(b.transform.position, avatar.transform.position);
        Assert.Same(b, avatar._currentStall);

        avatar.Hide();
        Assert.False(graphic.activeSelf);
        avatar.Show();
        Assert.True(graphic.activeSelf);
    }

    /// <summary>
    /// Chapter3 starts locked, showing _spriteLoock; unlocking clears _isLocked and sets the image
    /// to a sprite named Chapter3.
    /// </summary>
    [Fact]
    public void UnlockingAChapterButtonRestoresItsArt()
    {
        Load("Bedroom");
        BedroomUI.Instance.ChapterWindowOpen();
        ChapterSelectionButton chapter = Find<ChapterSelectionButton>("Chapter3");
        Assert.Same(chapter._spriteLoock, chapter.GetComponent<UnityEngine.UI.Image>().sprite);
        chapter.PlayProgression_Unlock();
        Assert.False(chapter._isLocked);
        Assert.Equal("Chapter3", chapter.GetComponent<UnityEngine.UI.Image>().sprite.name);
    }
}
