/*
 * Drives the chapter window and chapter maps as a player would: Enter loads the Bedroom and
 * presses Play, Centre moves the scroll content, Tap calls CommonUI methods by name, and Click
 * delivers pointer clicks only while the EventSystem is enabled. Progress is set up by recording
 * finished games through PlayerManager before the UI opens, and the MAP_REVEALED_ flags in
 * PlayerPrefs decide whether a map plays its first-visit reveal. MapRuleTests reuses Play, Info
 * and SkipOffered to check the sums, level numbers, skip offer and fail tracker directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The chapter window, the chapter maps and their level buttons.
public class MapTests : GameTest
{
    internal static CommonUI UI => CommonUI.Instance;
    internal static PlayerManager PM => PlayerManager.Instance;

    /// <summary>
    /// Records one finished game, worth 10 points unless told otherwise; a zero-star play is
    /// counted by the fail tracker.
    /// </summary>
    internal static void Play(int c, int l, int stars, int score = 10) => PM.GameFinishedAndUpdate(score, stars, new ChapterLevel(c, l));

    /// <summary>
    /// The order matches the expected arrays: title, stars, stalls (levels played of 10), progress.
    /// </summary>
    internal static string[] Info() => new[] { UI._chapterInfoTitle.text, UI._chapterInfoStars.text, UI._chapterInfoStalls.text, UI._chapterInfoProgress.text };

    /// <summary>
    /// The skip offer is read from the first child of the skip container being active.
    /// </summary>
    internal static bool SkipOffered() => UI._levelInfoSkipContainer.transform.GetChild(0).gameObject.activeSelf;

    static void Tap(string method) => Find("CommonUI").SendMessage(method);

    // The Bedroom, Play, the notifications question answered when asked: the spotlit chapter's info.
    static void Enter(Action progress = null)
    {
        Load("Bedroom");
        if (progress != null) progress();
        Find("BedroomUI").SendMessage("ButtonPlayGame");
        if (UI._confirmPrompt.activeSelf) Tap("OnCallback_ShowConfirmPrompt_Confirm");
        Engine.Run(1f);
    }

    // Chapter c's button nearest the scroll view's centre.
    static void Centre(int c) => BedroomUI.Instance._chapterRect.content.localPosition = new Vector3(-300 * c, 0, 0);

    static void OpenMap(int c)
    {
        // Centring waits a second so the scroll settles and this chapter's info is up before its
        // Play is tapped.
        Centre(c);
        Engine.Run(1f);
        Tap("OnCallback_ChapterInfo_Play");
        Engine.Run(0.5f);
    }

    static LevelSelectionButton Level(int c, int l) => BedroomUI.Instance.chapters[c].GetComponent<LevelMap>()._pedestals[l];

    static bool InputOn => Find<EventSystem>("EventSystem").enabled;

    // A pointer click as the host gives it: ignored while input is off.
    static bool Click(int c, int l)
    {
        // Returns false for a refused click, letting tests assert that input is blocked during the
        // reveal.
        if (!InputOn) return false;
        Level(c, l).OnPointerClick(new PointerEventData(Find<EventSystem>("EventSystem")));
        return true;
    }

    [Fact]
    public void SpotlitChapterShowsItsInfoOnceTheScrollSlowsAndPlayOpensItsMap()
    {
        // Ten levels of chapter 0, the first two with 3 stars: 6 + 8 = 14 of 30 stars, all 10
        // played, and 14/30 = 46.7% shows as 47%.
        Enter(() => { for (int l = 0; l < 10; l++) Play(0, l, l < 2 ? 3 : 1); });
        Assert.True(UI._chapterInfoPromp.activeSelf);
        Assert.Equal(new[] { "Tiana's Bedroom", "14/30", "10/10", "47%" }, Info());

        ScrollRect scroll = BedroomUI.Instance._chapterRect;
        // While the content still moves, centring chapter 1 plays the tap sound and selects it at
        // once, but its info waits until the scroll has stopped.
        scroll.velocity = new Vector2(500, 0);
        string heard = Logged(() => { Centre(1); Engine.Step(); });
        Assert.Contains("[Audio] _genericTap", heard);
        Assert.Equal(1, BedroomUI.Instance._selectedChapter);
        Assert.False(UI._chapterInfoPromp.activeSelf);
        Engine.Run(2f);
        Assert.False(UI._chapterInfoPromp.activeSelf);
        // Stopping the scroll lets the info return within 0.6 s, now for chapter 1.
        scroll.velocity = Vector2.zero;
        Engine.Run(0.6f);
        Assert.True(UI._chapterInfoPromp.activeSelf);
        Assert.Equal(new[] { "The Garden", "0/30", "0/10", "0%" }, Info());

        // Play moves chapter 1's map into the level scroll view, reparents the shared background
        // into it and hides chapter 0.
        Tap("OnCallback_ChapterInfo_Play");
        Assert.True(BedroomUI.Instance._levelSelectWindow.activeSelf);
        Assert.Same(BedroomUI.Instance.chapters[1], BedroomUI.Instance._levelRect.content);
        Assert.Same(BedroomUI.Instance.chapters[1], BedroomUI.Instance.chapters[1].GetComponent<LevelMap>()._backgroundShared.transform.parent);
        Assert.False(BedroomUI.Instance.chapters[0].gameObject.activeSelf);
        Assert.False(InputOn); // UIProgression.ChapterSelected: the first visit's reveal has begun
    }

    [Fact]
    public void ALockedChapterPlaysNothingAndReturnGoesBackToTheMainWindow()
    {
        Enter();
        // With no progress chapter 2 is locked; its info still shows, with empty totals.
        Centre(2);
        Engine.Run(1f);
        Assert.Equal(new[] { "Candy Meadow", "0/30", "0/10", "0%" }, Info());
        // Play on a locked chapter only logs and leaves the info up.
        Assert.Contains("chapter not unlocked", Logged(() => Tap("OnCallback_ChapterInfo_Play")));
        Assert.False(BedroomUI.Instance._levelSelectWindow.activeSelf);
        Assert.True(UI._chapterInfoPromp.activeSelf);

        Tap("OnCallback_ChapterInfo_Return");
        Assert.False(UI._chapterInfoPromp.activeSelf);
        Assert.False(BedroomUI.Instance._chapterSelectWindow.activeSelf);
        Assert.True(BedroomUI.Instance._mainWindow.activeSelf);
    }

    [Fact]
    public void EachLevelButtonShowsItsStateFromTheSave()
    {
        // Marking the map revealed skips the first-visit reveal, so the buttons are in their
        // resting state.
        PlayerPrefs.SetInt("MAP_REVEALED_0", 1);
        Enter(() => { Play(0, 0, 3); Play(0, 1, 2); Play(0, 2, 1); Play(0, 3, 1); Play(0, 4, 2); });
        OpenMap(0);
        // Five levels played, so 5 is the latest; 7 and 9 are past it, and 10 and 11 are beyond
        // the chapter's ten levels.
        LevelSelectionButton done = Level(0, 1), opened = Level(0, 4), latest = Level(0, 5), locked = Level(0, 7), waiting = Level(0, 9), missing = Level(0, 10);

        Assert.True(done.completed);
        Assert.Equal(2, done.stars.Count(s => s.gameObject.activeSelf));
        Assert.Same(done._pedestalComplete, done._pedestalOn.sprite);
        Assert.False(done._chest.activeSelf);
        Assert.True(opened._chest.activeSelf);
        Assert.Same(opened._rewardOpen, opened._chest.GetComponent<Image>().sprite);
        Assert.True(latest.IsLatest());
        Assert.False(locked.unlocked);
        Assert.True(locked._pedestalFlat.gameObject.activeSelf);
        Assert.False(locked._pedestalOff.gameObject.activeSelf);
        Assert.Equal(0f, locked._pedestalOn.color.a);
        Assert.True(waiting._chest.activeSelf);
        Assert.Same(waiting._rewardClosed, waiting._chest.GetComponent<Image>().sprite);
        // Pedestals past the last level are shown flat and greyed, green at 0.6, with no chest.
        foreach (LevelSelectionButton grey in new[] { missing, Level(0, 11) })
        {
            Assert.False(grey._pedestalOn.gameObject.activeSelf);
            Assert.True(grey._pedestalFlat.gameObject.activeSelf);
            Assert.Equal(0.6f, grey._pedestalFlat.color.g, 3);
            Assert.False(grey._chest.activeSelf);
        }

        var pulse = new List<float>();
        var wiggle = new List<float>();
        // Over 150 frames the latest pedestal pulses between nearly clear and nearly full and the
        // waiting chest wiggles, while finished pedestals and opened chests stay still.
        for (int i = 0; i < 150; i++)
        {
            Engine.Step();
            pulse.Add(latest._pedestalOn.color.a);
            wiggle.Add(waiting._chest.transform.localEulerAngles.z);
            Assert.Equal(1f, done._pedestalOn.color.a);
            Assert.Equal(0f, opened._chest.transform.localEulerAngles.z);
        }
        Assert.InRange(pulse.Min(), 0f, 0.2f);
        Assert.InRange(pulse.Max(), 0.8f, 1f);
        // localEulerAngles.z reads a negative tilt as near 360, so a tilt either way passes.
        Assert.Contains(wiggle, z => Math.Abs(z) > 1f);
    }

    [Fact]
    public void ALevelButtonShowsItsInfoCountedAcrossChaptersAndPlayLoadsTheLevel()
    {
        PlayerPrefs.SetInt("MAP_REVEALED_1", 1);
        // All ten chapter 0 levels are played, so level 1 of chapter 1 counts as 10 + 1 + 1 =
        // Level 12.
        Enter(() => { for (int l = 0; l < 10; l++) Play(0, l, 1); Play(1, 0, 3, 55); Play(1, 1, 2, 40); });
        OpenMap(1);

        // Level 5 of chapter 1 is still locked, so its click opens no info.
        Assert.True(Click(1, 5));
        Assert.False(UI._levelInfoPromp.activeSelf);
        Assert.True(Click(1, 1));
        Assert.True(UI._levelInfoPromp.activeSelf);
        Assert.Equal("Level 12", UI._levelInfoTitleLevel.text);
        Assert.Equal("40", UI._levelInfoScore.text);
        Assert.Equal(new[] { true, true, false }, UI._levelInfoStars.Select(s => s.gameObject.activeSelf));
        Engine.Run(2.5f);
        Assert.False(SkipOffered());

        // Play loads the Levels scene with the clicked chapter and level made active.
        Tap("OnCallback_LevelInfo_Play");
        Engine.Run(3f);
        Assert.Equal("Levels", SceneManager.GetActiveScene().name);
        Assert.Equal(1, GlobalController.activeChapter);
        Assert.Equal(1, GlobalController.activeLvl);
    }

    [Fact]
    public void PlayGoesToTheLivesShopOrTheNotificationsQuestionAndMissingIsUnderConstruction()
    {
        PlayerPrefs.SetInt("MAP_REVEALED_0", 1);
        Enter(() => Play(0, 0, 1));
        OpenMap(0);
        // With no lives, Play opens the lives shop instead of the level.
        PM.Lives = 0;
        Assert.True(Click(0, 0));
        Tap("OnCallback_LevelInfo_Play");
        Assert.True(UI._livesContainer.activeSelf);

        PM.Lives = 5;
        // With notifications off, Play first asks about them; closing that question still turns
        // notifications on, and the level does not load.
        PM._PlayerSaveData.systemNotification = false;
        Assert.True(Click(0, 1));
        Tap("OnCallback_LevelInfo_Play");
        Assert.True(UI._confirmPrompt.activeSelf);
        Assert.Equal("Notifications", UI._confirmTitle.text);
        Tap("OnCallback_ShowConfirmPrompt_Close");
        Assert.True(PM._PlayerSaveData.systemNotification);
        Engine.Run(2f);
        Assert.Equal("Bedroom", SceneManager.GetActiveScene().name);

        // Level 10 is past the chapter's levels: a click does nothing until debug mode, which then
        // reports it as under construction.
        Assert.True(Click(0, 10));
        Assert.False(UI._basicPrompt.activeSelf); // locked: nothing
        Find("BedroomUI").SendMessage("ToggleDebug");
        Assert.True(Click(0, 10));
        Assert.True(UI._basicPrompt.activeSelf);
        Assert.Equal("Under Construction", UI._basicTitle.text);
    }

    [Fact]
    public void SkipFromTheMapBuysThreeStarsReplaysTheProgressionAndGrantsTheChest()
    {
        PlayerPrefs.SetInt("MAP_REVEALED_0", 1);
        Enter(() =>
        {
            // Four won levels, then enough starless plays of level 4 to earn the offer, and 40
            // gummies against a skip price of 30.
            for (int l = 0; l < 4; l++) Play(0, l, 1);
            for (int i = 0; i < GlobalController.countSkipFails; i++) Play(0, 4, 0, 5);
            PM.IncreaseUserConsumables(GlobalController.Consumables.Gummies, 40);
        });
        OpenMap(0);
        Assert.True(Click(0, 4));
        Engine.Run(2.5f);
        Assert.True(SkipOffered());
        Assert.Equal("30", UI._levelInfoSkipQuan.text);

        // Skip charges 30 of 40 gummies, writes 3 stars and 60 points, clears the fail run and
        // logs a Skipped event for level 4.
        Tap("OnCallback_Skip");
        Assert.Equal(10, PM.Gummies);
        PlayerManager.SaveData.LevelData level = PM.GetChapterLevelData(new ChapterLevel(0, 4));
        Assert.Equal(3, level.stars);
        Assert.Equal(60, level.points);
        Assert.Equal(0, PM._PlayerSaveData.levelTracker.levelConsecutiveCount);
        Assert.Equal(4, Analytics.events.Single(e => e.Key == "Skipped").Value["level"]);
        Engine.Run(2f);
        Assert.Equal(3, Level(0, 4).stars.Count(s => s.gameObject.activeSelf));
        // After the stars replay, the chest reward is shown; its 10 gummies are added only when
        // the prompt closes, 10 to 20, which also opens the chest and unlocks level 5.
        Engine.Run(6f);
        Assert.True(UI._rewardPrompt.gameObject.activeSelf);
        Assert.Equal("+10", UI._rewardPrompt._txtQuantity.text);
        Assert.Equal(10, PM.Gummies);
        Tap("CloseRewardPrompt");
        Assert.Equal(20, PM.Gummies);
        Assert.False(Level(0, 4)._chest.activeSelf);
        Assert.True(Level(0, 5).unlocked);

        // With only 20 gummies, a skip of level 5 sends the player to the gummy shop and changes
        // nothing.
        for (int i = 0; i < GlobalController.countSkipFails; i++) Play(0, 5, 0);
        Assert.True(Click(0, 5));
        Tap("OnCallback_Skip");
        Assert.True(UI._shopContainer.activeSelf);
        Assert.Equal(20, PM.Gummies);
        Assert.Equal(0, PM.GetChapterLevelData(new ChapterLevel(0, 5)).stars);

        // The chapter's last level has no next level to refresh.
        for (int l = 5; l < 9; l++) Play(0, l, 1);
        for (int i = 0; i < GlobalController.countSkipFails; i++) Play(0, 9, 0);
        PM.IncreaseUserConsumables(GlobalController.Consumables.Gummies, 40);
        // Re-runs the button's OnEnable so it reads the save that changed while the map was open.
        Level(0, 9).OnEnable();
        Assert.True(Click(0, 9));
        Tap("OnCallback_Skip");
        // Level 9 still gets its three stars with no level after it.
        Engine.Run(6f);
        Assert.Equal(3, Level(0, 9).stars.Count(s => s.gameObject.activeSelf));
    }

    [Fact]
    public void TheFirstVisitRevealsTheMapThenItsConversationAndLaterVisitsDoNot()
    {
        // No MAP_REVEALED_0 flag is set, so opening chapter 0 starts the reveal.
        Enter();
        Tap("OnCallback_ChapterInfo_Play");
        List<LevelSelectionButton> pedestals = BedroomUI.Instance.chapters[0].GetComponent<LevelMap>()._pedestals;
        // At 0.2 s input is off, the first pedestal is still growing toward its 1.2 scale, and the
        // last is not yet shown.
        Engine.Run(0.2f);
        Assert.False(InputOn);
        Assert.False(Click(0, 0));
        Assert.True(pedestals[0].gameObject.activeSelf);
        Assert.InRange(pedestals[0].transform.localScale.x, 0.01f, 1.19f);
        Assert.False(pedestals[11].gameObject.activeSelf);
        // About 2 s later the view has scrolled partway, six to eight pedestals are out, and the
        // background music is stopped.
        Engine.Run(2f);
        Assert.InRange(BedroomUI.Instance._levelRect.verticalNormalizedPosition, 0.4f, 0.7f);
        Assert.InRange(pedestals.Count(p => p.gameObject.activeSelf), 6, 8);
        Assert.False(AudioManager.Instance._background.isPlaying);

        // By the end, input is back, every pedestal is at scale 1.2, the view rests at the bottom
        // and the conversation begins.
        Engine.Run(4f);
        Assert.True(InputOn);
        Assert.All(pedestals, p => Assert.Equal(1.2f, p.transform.localScale.x, 3));
        Assert.Equal(0f, BedroomUI.Instance._levelRect.verticalNormalizedPosition, 3);
        Assert.True(UI._ConversationContainer.activeSelf);
        Assert.Equal("Welcome to Tiana's Bedroom!", UI._dialogueText.text);
        Tap("ProceedConversation");
        Engine.Step();
        Assert.Equal("Let's pop some bubbles!", UI._dialogueText.text);
        // Ending the conversation brings the music back at full volume and saves the chapter as
        // revealed.
        Tap("ProceedConversation");
        Engine.Run(1.5f);
        Assert.False(UI._ConversationContainer.activeSelf);
        Assert.True(AudioManager.Instance._background.isPlaying);
        Assert.Equal(1f, AudioManager.Instance._background.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("MAP_REVEALED_0"));

        // A later visit, and one after Restart, show the full map at once with no reveal or
        // conversation.
        Find("BedroomUI").SendMessage("ButtonBack");
        OpenMap(0);
        Assert.True(InputOn);
        Assert.All(pedestals, p => Assert.True(p.gameObject.activeSelf));
        Assert.False(UI._ConversationContainer.activeSelf);

        Restart();
        Enter();
        OpenMap(0);
        Assert.True(InputOn);
        Assert.False(UI._ConversationContainer.activeSelf);
    }
}

// The rules the map rests on: chapter sums, level numbers, the skip offer, the fail tracker.
public class MapRuleTests : GameTest
{
    static CommonUI UI => CommonUI.Instance;

    [Theory]
    [InlineData(new int[0], "0/30", "0/10", "0%")]
    [InlineData(new[] { 3, 3, 2, 1, 1, 1, 1, 1, 1 }, "14/30", "9/10", "47%")]
    public void ChapterInfoSumsStarsAndStallsAndRoundsThePercentage(int[] stars, string sum, string stalls, string percent)
    {
        Load("Bedroom");
        // Chapter 3's nine levels give 3 + 3 + 2 + six 1s = 14 of 30 stars, 9 of 10 played and
        // 47%; with none played, every total is zero.
        for (int l = 0; l < stars.Length; l++) MapTests.Play(3, l, stars[l]);
        UI.ShowChapterInfoPrompt(3, null);
        Assert.Equal(new[] { "Sugar River", sum, stalls, percent }, MapTests.Info());
    }

    [Theory]
    [InlineData(0, 0, "Level 1")]
    [InlineData(1, 0, "Level 11")]
    [InlineData(4, 5, "Level 46")]
    [InlineData(8, 9, "Level 90")]
    public void LevelInfoCountsTheLevelAcrossChapters(int c, int l, string title)
    {
        Load("Bedroom");
        MapTests.Play(c, l, 1, 77);
        // Level numbers run across chapters as c × 10 + l + 1, so chapter 4 level 5 is Level 46.
        UI.ShowLevelInfoPrompt(new ChapterLevel(c, l));
        Assert.Equal(title, UI._levelInfoTitleLevel.text);
        Assert.Equal(LevelManager.Instance.GetChapterName(c), UI._levelInfoTitleChapter.text);
        Assert.Equal("77", UI._levelInfoScore.text);
        Assert.Equal(new[] { true, false, false }, UI._levelInfoStars.Select(s => s.gameObject.activeSelf));
    }

    [Theory]
    [InlineData(0, 3, false, true)]
    [InlineData(0, 2, false, false)] // too few fails
    [InlineData(1, 3, false, false)] // the level has a star
    [InlineData(0, 3, true, false)]  // another level was played last
    public void SkipIsOfferedOnlyForTheLastPlayedStarlessLevelAfterEnoughFails(int wins, int fails, bool otherLast, bool offered)
    {
        Load("Bedroom");
        for (int i = 0; i < wins; i++) MapTests.Play(0, 2, 1);
        for (int i = 0; i < fails; i++) MapTests.Play(0, 2, 0);
        // Starless plays of level 3 after level 2's make level 3 the last played, which withholds
        // the offer for level 2.
        for (int i = 0; otherLast && i < fails; i++) MapTests.Play(0, 3, 0);
        UI.ShowLevelInfoPrompt(new ChapterLevel(0, 2));
        Engine.Run(2.5f);
        Assert.Equal(offered, MapTests.SkipOffered());
        // The skip container sits at y -170 when offered and at -30 when not.
        Assert.Equal(offered ? -170f : -30f, UI._levelInfoSkipContainer.transform.localPosition.y, 1);
    }

    [Fact]
    public void TheTrackerCountsStarlessPlaysInARowOfOneLevelAndKeepsTheBest()
    {
        Load("Bedroom");
        PlayerManager pm = PlayerManager.Instance;
        PlayerManager.SaveData.LevelTracker tracker = pm._PlayerSaveData.levelTracker;
        ChapterLevel a = new ChapterLevel(0, 1), b = new ChapterLevel(2, 3);
        // Two starless plays of a count 2, which is not yet enough; the third is, while the best
        // score of 12 is kept.
        pm.GameFinishedAndUpdate(10, 0, a);
        pm.GameFinishedAndUpdate(12, 0, a);
        Assert.Equal(2, tracker.levelConsecutiveCount);
        Assert.False(pm.PlayedOverConsecutive());
        pm.GameFinishedAndUpdate(8, 0, a);
        Assert.True(pm.PlayedOverConsecutive());
        Assert.Equal(12, pm.GetChapterLevelData(a).points);

        // Another level starts a fresh run of 1 and becomes the last played.
        pm.GameFinishedAndUpdate(5, 0, b);
        Assert.Equal(1, tracker.levelConsecutiveCount);
        Assert.Equal((2, 3), (tracker.lastLevelPlayed.chapter, tracker.lastLevelPlayed.level));
        Assert.False(pm.PlayedOverConsecutive());
        pm.GameFinishedAndUpdate(5, 0, b);
        pm.GameFinishedAndUpdate(5, 0, b);
        Assert.True(pm.PlayedOverConsecutive());
        pm.ResetTracker();
        Assert.Equal(0, tracker.levelConsecutiveCount);
        Assert.False(pm.PlayedOverConsecutive());

        // Plays with stars leave the run at 0 and keep the better result, 3 stars and 60 points.
        pm.GameFinishedAndUpdate(60, 3, b);
        pm.GameFinishedAndUpdate(30, 1, b);
        Assert.Equal(0, tracker.levelConsecutiveCount);
        Assert.Equal((3, 60), (pm.GetChapterLevelData(b).stars, pm.GetChapterLevelData(b).points));
        pm.GameFinishedAndUpdate(1, 0, b);
        Assert.Equal(1, tracker.levelConsecutiveCount);
        // PlayedOverConsecutive reads its threshold from countSkipFails, so one starless play is
        // now enough.
        GlobalController.countSkipFails = 1;
        Assert.True(pm.PlayedOverConsecutive());

        // The tracker and level results survive a restart through the save.
        Restart();
        Load("Bedroom");
        tracker = PlayerManager.Instance._PlayerSaveData.levelTracker;
        Assert.Equal(1, tracker.levelConsecutiveCount);
        Assert.Equal((2, 3), (tracker.lastLevelPlayed.chapter, tracker.lastLevelPlayed.level));
        Assert.Equal(3, PlayerManager.Instance.GetChapterLevelData(b).stars);
    }
}
