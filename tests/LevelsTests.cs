/*
 * Plays levels in the Levels scene through the game's UI callbacks: tutorial pages and boss or fox
 * intro panels, pause with resume, restart and quit, the respawn and retry prompts, skipping, the
 * result screen, powerup effects, in-level helpers and the level menu. Play starts from the
 * bedroom and sets the chapter and level before loading Levels. Callee records which callback name
 * a prompt sends back to its target. Prompts get "M" and call back M, M_Confirm or M_Cancelled.
 * Gummies are written straight into the save data to reach the cases of having enough or too few.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelsTests : GameTest
{
    /// <summary>
    /// Each method records the callback name that reached it; the prompts find these by name.
    /// </summary>
    public class Callee : MonoBehaviour
    {
        public List<string> got = new List<string>();
        void M() { got.Add("M"); }
        void M_Confirm() { got.Add("Confirm"); }
        void M_Cancelled() { got.Add("Cancelled"); }
    }

    static CommonUI UI { get { return CommonUI.Instance; } }
    static int Bubbles { get { return GameplayManager.Instance.bubblesRemaining; } }

    /// <summary>
    /// The chapter and level are set between the two loads so the Levels scene picks them up.
    /// </summary>
    static void Play(int chapter, int level)
    {
        Load("Bedroom");
        GlobalController.SetChapterLevel(new ChapterLevel(chapter, level));
        Load("Levels");
    }

    static void Gummies(int n)
    {
        PlayerManager.Instance._PlayerSaveData.gummies = n;
    }

    static Callee NewCallee()
    {
        return new GameObject("Callee").AddComponent<Callee>();
    }

    /// <summary>
    /// Takes the last event with that name, so earlier sends of the same event in a test are
    /// skipped.
    /// </summary>
    static IDictionary<string, object> Event(string name)
    {
        return Analytics.events.Last(e => e.Key == name).Value;
    }

    [Fact]
    public void TheFirstLevelFromTheMapShowsItsTutorialPagesThenStartsPlay()
    {
        Load("Bedroom");
        BedroomUI.Instance.LevelWindowOpenOverride(0);
        Engine.Run(1f);
        // The click gets null as its pointer event; the level info prompt's play callback then
        // loads the level.
        Find<LevelSelectionButton>("Map0/Level0").OnPointerClick(null);
        UI.OnCallback_LevelInfo_Play();
        Engine.Run(2f);

        Assert.Equal("Levels", SceneManager.GetActiveScene().name);
        TutorialManager tutorial = TutorialManager.Instance;
        Assert.True(tutorial._button.transform.parent.gameObject.activeSelf);
        Assert.Equal("NEXT", tutorial._button.text);
        Assert.True(Find("TutorialManager/AimShoot(Clone)/A").activeSelf);
        // The grid stays empty while the tutorial shows and is filled only once it ends.
        Assert.Equal(0, InGameGrid.Instance.BubblesLeft());

        tutorial.OnCallback_ButtonNext();
        Assert.Equal("OKAY", tutorial._button.text);
        Transform module = Find("TutorialManager/AimShoot(Clone)").transform;
        // Each tutorial page's video texture is named after its topic.
        Assert.Equal(new[] { "AimShoot", "MatchThree" }, new[] { "A", "B" }.Select(p => module.Find(p + "/VIDEO").GetComponent<RawImage>().texture.name));
        Assert.False(module.Find("A").gameObject.activeSelf);
        Assert.True(module.Find("B").gameObject.activeSelf);
        tutorial.OnCallback_ButtonNext();
        // The tutorial is still running right after the last page and ends only after a further
        // second of play.
        Assert.True(TutorialManager._onTutorial);
        Engine.Run(1f);

        Assert.False(module.gameObject.activeSelf);

        Assert.False(tutorial._button.transform.parent.gameObject.activeSelf);
        Assert.False(TutorialManager._onTutorial);
        // Once play starts, the shot count equals the level's allowance and the grid holds every
        // bubble in the level data.
        Assert.Equal(LevelManager.Instance.NumberBubblesAllowed, Bubbles);
        Assert.Equal(LevelManager.Instance.NumberOfBubbles(), InGameGrid.Instance.BubblesLeft());
        Assert.NotNull(InGameGrid.Instance.gridList.SelectMany(r => r).First(i => i.obj != null).obj.transform.Find("BubbleGraphic"));
    }

    [Fact]
    public void BossAndFoxLevelsShowTheirPanelFirstAndOtherLevelsPlayAtOnce()
    {
        // Chapter 0 level 9 opens with the boss panel and level 3 with the fox panel; the grid
        // stays empty while the panel shows.
        Play(0, 9);
        Assert.True(TutorialManager.Instance._modeBoss.activeSelf);
        Assert.False(TutorialManager.Instance._modeFoxes.activeSelf);
        Assert.Equal(0, InGameGrid.Instance.BubblesLeft());

        GlobalController.SetChapterLevel(new ChapterLevel(0, 3));
        Load("Levels");
        Assert.True(TutorialManager.Instance._modeFoxes.activeSelf);
        Assert.False(TutorialManager.Instance._modeBoss.activeSelf);
        TutorialManager.Instance.OnCallback_ButtonPlay();
        Assert.False(TutorialManager.Instance._modeFoxes.activeSelf);
        Engine.Run(1f);
        Assert.False(TutorialManager._onTutorial);
        Assert.True(InGameGrid.Instance.BubblesLeft() > 0);

        GlobalController.SetChapterLevel(new ChapterLevel(0, 5));
        // Level 5 has neither panel, so a single second of running is enough to fill the grid.
        Load("Levels", 1f);
        Assert.False(TutorialManager.Instance._modeBoss.activeSelf || TutorialManager.Instance._modeFoxes.activeSelf);
        Assert.False(TutorialManager.Instance._button.transform.parent.gameObject.activeSelf);
        Assert.Equal(LevelManager.Instance.NumberOfBubbles(), InGameGrid.Instance.BubblesLeft());
    }

    [Fact]
    public void PauseResumesRestartsForALifeAndQuitsToTheBedroomForALife()
    {
        Play(0, 5);
        UI.ShowPausePrompt();
        Assert.True(CommonUI.isGamePaused);
        Assert.True(UI._pausePrompt.activeSelf);
        Assert.True(IncentiveManager.Instance._container.activeSelf);
        // The time scale is zeroed by hand so the next check shows that resume restores it to 1.
        Time.timeScale = 0;
        UI.OnCallback_ShowPausePrompt_Resume();
        Assert.Equal(1, Time.timeScale);
        Assert.False(CommonUI.isGamePaused || UI._pausePrompt.activeSelf || IncentiveManager.Instance._container.activeSelf);

        GameplayManager first = GameplayManager.Instance;
        UI.ShowPausePrompt();
        UI.OnCallback_ShowPausePrompt_Restart();
        Assert.Equal("Restart?", UI._confirmTitle.text);
        UI.OnCallback_ShowConfirmPrompt_Confirm();
        Engine.Run(2f);
        // Confirming the restart costs one life, 5 down to 4, and reloads Levels with a new
        // GameplayManager.
        Assert.Equal(4, PlayerManager.Instance.Lives);
        Assert.Equal("Levels", SceneManager.GetActiveScene().name);
        Assert.NotSame(first, GameplayManager.Instance);
        Assert.True(InGameGrid.Instance.BubblesLeft() > 0);

        UI.ShowPausePrompt();
        UI.OnCallback_ShowPausePrompt_Menu();
        Assert.Equal("Quit Level?", UI._confirmTitle.text);
        UI.OnCallback_ShowConfirmPrompt_Confirm();
        Engine.Run(2f);
        // Quitting costs another life, 4 down to 3, returns to the bedroom and reports the level
        // as departed.
        Assert.Equal(3, PlayerManager.Instance.Lives);
        Assert.Equal("Bedroom", SceneManager.GetActiveScene().name);
        Assert.Equal("Departed", Event("Levels")["response"]);
        Assert.False(CommonUI.isGamePaused);
    }

    [Fact]
    public void RespawnSellsExtraBubblesForGummies()
    {
        Play(0, 5);
        // 20 gummies cover the cost of 15 for 5 bubbles and leave 5.
        Gummies(20);
        Callee callee = NewCallee();
        UI.ShowRespawnPrompt(callee.gameObject, "M");
        Assert.True(UI._respawnPrompt.activeSelf);
        Assert.Equal("Get 5 extra bubbles to continue?", UI._respawnText.text);
        Assert.Equal("15", UI._respawnGummyCost.text);
        Assert.Equal("+5", UI._respawnBubbleQuan.text);

        int before = Bubbles;
        UI.OnCallback_ShowRespawnPrompt_Confirm();
        Assert.Equal(before + 5, Bubbles);
        Assert.Equal(5, PlayerManager.Instance.Gummies);
        Assert.Equal(5, Event("ExtraShots")["level"]);
        Assert.False(UI._respawnPrompt.activeSelf);
        // Buying bubbles continues play without calling back the target.
        Assert.Empty(callee.got);
    }

    [Fact]
    public void RespawnShortOfGummiesShopsDeclineCostsALifeAndAdvertThenSkipAreOffered()
    {
        Play(0, 5);
        Callee callee = NewCallee();
        GameObject advert = UI._respawnAdvertContainer.transform.GetChild(0).gameObject;
        GameObject skip = UI._respawnSkipContainer.transform.GetChild(0).gameObject;
        UI.ShowRespawnPrompt(callee.gameObject, "M");
        int before = Bubbles;
        // With no gummies set, the confirm cannot pay: the shop opens over the still-open prompt
        // and the count is unchanged.
        UI.OnCallback_ShowRespawnPrompt_Confirm();
        Assert.True(UI._shopContainer.activeSelf);
        Assert.True(UI._respawnPrompt.activeSelf);
        Assert.Equal(before, Bubbles);
        UI.OnCallback_Shop_Close();

        // The advert button shows only after the prompt has been up for a time; 2 seconds is
        // enough here.
        Assert.False(advert.activeSelf);
        Engine.Run(2f);
        Assert.True(advert.activeSelf);
        Assert.False(skip.activeSelf);
        UI.OnCallback_Respawn_WatchAdvert();
        // Watching the advert grants the same 5 bubbles after a short run and closes the prompt.
        Engine.Run(0.1f);
        Assert.Equal(before + 5, Bubbles);
        Assert.False(UI._respawnPrompt.activeSelf);

        UI.ShowRespawnPrompt(callee.gameObject, "M");
        // Once an advert has been watched, the reopened prompt keeps the advert button hidden.
        Engine.Run(2.5f);
        Assert.False(advert.activeSelf);
        // Declining costs a life, 5 down to 4, and sends M_Cancelled to the target.
        UI.OnCallback_ShowRespawnPrompt_Close();
        Assert.Equal(4, PlayerManager.Instance.Lives);
        Assert.Equal(new[] { "Cancelled" }, callee.got);

        // A consecutive-fail count of countSkipFails makes the prompt offer a skip, priced at 30.
        PlayerManager.Instance._PlayerSaveData.levelTracker.levelConsecutiveCount = GlobalController.countSkipFails;
        UI.ShowRespawnPrompt(callee.gameObject, "M");
        Engine.Run(2.5f);
        Assert.True(skip.activeSelf);
        Assert.Equal("30", UI._respawnSkipQuan.text);
    }

    [Fact]
    public void RetryAndRestartConfirmWithLivesShopWithoutAndRetryCancelsOnClose()
    {
        Play(0, 5);
        Callee callee = NewCallee();
        UI.ShowRetryPrompt(callee.gameObject, "M");
        // With lives left, confirming the retry closes the prompt and sends M_Confirm.
        UI.OnCallback_ShowRetryPrompt_Confirm();
        Assert.False(UI._retryPrompt.activeSelf);

        // Five lost lives leave none, so the next confirm opens the lives shop and keeps the
        // prompt open.
        for (int i = 0; i < 5; i++) LivesManager.Instance.LoseLife();
        UI.ShowRetryPrompt(callee.gameObject, "M");
        UI.OnCallback_ShowRetryPrompt_Confirm();
        Assert.True(UI._livesContainer.activeSelf);
        Assert.True(UI._retryPrompt.activeSelf);
        // Closing sends M_Cancelled after the earlier M_Confirm.
        UI.OnCallback_ShowRetryPrompt_Close();
        Assert.False(UI._retryPrompt.activeSelf);
        Assert.Equal(new[] { "Confirm", "Cancelled" }, callee.got);

        UI.OnCallback_Lives_Close();
        Engine.Run(1f);
        UI.ShowPausePrompt();
        // With no lives, restart skips the confirm prompt and opens the lives shop, and the level
        // stays loaded with 0 lives.
        UI.OnCallback_ShowPausePrompt_Restart();
        Assert.False(UI._confirmPrompt.activeSelf);
        Assert.True(UI._livesContainer.activeSelf);
        Engine.Run(1f);
        Assert.Equal("Levels", SceneManager.GetActiveScene().name);
        Assert.Equal(0, PlayerManager.Instance.Lives);
    }

    [Fact]
    public void SkippingInALevelWinsWithThreeStarsAndTheResultReturnsToTheBedroom()
    {
        Play(0, 5);
        Gummies(40);
        // With 40 gummies the skip costs 30 and leaves 10. It sets the score to the three-star
        // threshold and saves three stars with that score.
        UI.OnCallback_Skip();
        Assert.Equal(LevelManager.Instance.ScoreStarThree, GeneralScript.Instance.score);
        Assert.Equal(10, PlayerManager.Instance.Gummies);
        Assert.True(UI._resultPrompt.activeSelf);
        Assert.All(UI._resultStars, s => Assert.True(s.gameObject.activeSelf));
        var saved = PlayerManager.Instance.GetChapterLevelData(new ChapterLevel(0, 5));
        Assert.Equal(3, saved.stars);
        Assert.Equal(LevelManager.Instance.ScoreStarThree, saved.points);
        Assert.Equal("Success", Event("Levels")["response"]);
        Assert.Equal(5, Event("Skipped")["level"]);

        UI.OnCallback_ShowResultPrompt_Close();
        Engine.Run(2f);
        Assert.Equal("Bedroom", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SkippingShortOfGummiesOpensTheShop()
    {
        Play(0, 5);
        // With no gummies the skip opens the shop instead, and the score stays 0.
        UI.OnCallback_Skip();
        Assert.True(UI._shopContainer.activeSelf);
        Assert.False(UI._resultPrompt.activeSelf);
        Assert.Equal(0, GeneralScript.Instance.score);
    }

    [Fact]
    public void TheResultShowsStarsTicksTheScoreUpAndMarksABestBeatenOrTied()
    {
        Play(0, 5);
        Callee callee = NewCallee();
        // Arguments are stars, score, previous best, target and method; a score of 400 over a best
        // of 300 lights two stars, shows 300 as best and marks a highscore.
        UI.ShowResultPrompt(2, 400, 300, callee.gameObject, "M");
        Assert.Equal(new[] { true, true, false }, UI._resultStars.Select(s => s.gameObject.activeSelf));
        Assert.Equal("300", UI._resultBestText.text);
        Assert.True(UI._resultsHighscore.activeSelf);
        // The score counts up: partway after half a second, and at 400 after a further second.
        Engine.Run(0.5f);
        Assert.InRange(int.Parse(UI._resultText.text), 1, 399);
        Engine.Run(1f);
        Assert.Equal("400", UI._resultText.text);
        UI.OnCallback_ShowResultPrompt_Close();
        Assert.Equal(new[] { "M" }, callee.got);

        // A tie also marks a highscore. A lower score does not, and 400 stays the best shown. A
        // best of 0 shows the new score of 300 as best.
        UI.ShowResultPrompt(1, 400, 400, callee.gameObject, "M");
        Assert.True(UI._resultsHighscore.activeSelf);
        UI.ShowResultPrompt(1, 300, 400, callee.gameObject, "M");
        Assert.False(UI._resultsHighscore.activeSelf);
        Assert.Equal("400", UI._resultBestText.text);
        UI.ShowResultPrompt(1, 300, 0, callee.gameObject, "M");
        Assert.Equal("300", UI._resultBestText.text);
    }

    /// <summary>
    /// Adds a ParticleSystem on a new child object; left inactive, it is used as a prefab.
    /// </summary>
    static ParticleSystem Particles(Transform parent, bool active = true)
    {
        var go = new GameObject("Particles");
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go.AddComponent<ParticleSystem>();
    }

    /// <summary>
    /// An empty child object for the effect to move or toggle.
    /// </summary>
    static GameObject Part(Transform parent)
    {
        var go = new GameObject("Part");
        go.transform.SetParent(parent, false);
        return go;
    }

    [Fact]
    public void AStrawberryBlastPopsItsBubblesAndTellsTheSpawner()
    {
        Play(0, 5);
        List<Vector2> affected = InGameGrid.Instance.gridList.SelectMany(r => r).Where(i => i.obj != null).Take(3).Select(i => i.coordinates).ToList();
        int left = InGameGrid.Instance.BubblesLeft();
        var go = new GameObject("Strawberry");
        // The object is activated only after the effect's fields are filled, and one Engine.Step
        // runs before PlayEffect is called.
        go.SetActive(false);
        StrawberryblastEffect fx = go.AddComponent<StrawberryblastEffect>();
        fx.bubble = Part(go.transform);
        fx.trail = Part(go.transform);
        fx.bubbleHider = Part(go.transform);
        fx.blasts.Add(Particles(go.transform));
        fx.splats.Add(Particles(go.transform));
        go.SetActive(true);
        Engine.Step();
        fx.PlayEffect(affected);
        Engine.Run(5f);

        Assert.All(affected, p => Assert.Null(GridHelpers.GetBubbleObj(p)));
        Assert.Equal(left - 3, InGameGrid.Instance.BubblesLeft());
        // Three popped bubbles score 30, 10 points each.
        Assert.Equal(30, GeneralScript.Instance.score);
        Assert.Equal(1, GameplayManager.Instance._powerupsUsed);
        Assert.True(fx.splats[0].isPlaying);
        // The effect is destroyed once it has finished, so it compares equal to null.
        Assert.True(fx == null);
        // Clearing three bubbles does not end the level.
        Assert.False(UI._resultPrompt.activeSelf);
    }

    [Fact]
    public void AUnicornBlastThatClearsTheGridWinsTheLevel()
    {
        Play(0, 5);
        // Every grid coordinate is passed, occupied or not, so the blast covers the whole grid.
        List<Vector2> all = InGameGrid.Instance.gridList.SelectMany(r => r).Select(i => i.coordinates).ToList();
        var go = new GameObject("Unicorn");
        go.SetActive(false);
        UnicornEffect fx = go.AddComponent<UnicornEffect>();
        fx._startingBubble = Part(go.transform);
        fx._gradient = new Gradient();
        GameObject prefab = Particles(go.transform, false).gameObject;
        // One inactive particle object is used for all three prefabs.
        fx._prefabBurst = fx._prefabSpark = fx._prefabRing = prefab;
        go.SetActive(true);
        Engine.Step();
        fx.PlayEffect(all);
        Engine.Run(4f);

        Assert.Equal(0, InGameGrid.Instance.BubblesLeft());
        Assert.Equal(1, GameplayManager.Instance._powerupsUsed);
        Assert.True(UI._resultPrompt.activeSelf);
        Assert.True(PlayerManager.Instance.GetChapterLevelData(new ChapterLevel(0, 5)).stars > 0);
    }

    [Fact]
    public void InLevelHelpersFreezeTheFoamAndAddBubbles()
    {
        Play(0, 5);
        int before = Bubbles;
        // AddBubbles adds 10 shots; a 2-second freeze still holds after 1 second and has ended by
        // 2.5.
        ShopHandler.Instance.AddBubbles();
        Assert.Equal(before + 10, Bubbles);
        ShopHandler.Instance.StartFreeze(2);
        Assert.True(FoamScript.Instance._frozen);
        Engine.Run(1f);
        Assert.True(FoamScript.Instance._frozen);
        Engine.Run(1.5f);
        Assert.False(FoamScript.Instance._frozen);
    }

    [Fact]
    public void TheLevelMenuStepsThroughTheChapterHidesPrevAndNextAtTheEndsAndPlays()
    {
        Load("Bedroom");
        LevelMenuUIScripts menu = Find<LevelMenuUIScripts>("LevelMenuUIScripts");
        // The menu reads the active chapter and level from GlobalController, so both are set
        // before opening it.
        GlobalController.activeChapter = 0;
        GlobalController.activeLvl = 0;
        menu.OpenMenu(1);
        Transform panel = menu.MenuPanels[1];
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("Level 0", panel.Find("Level Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(panel.Find("PrevLevel").gameObject.activeSelf);
        Assert.True(panel.Find("NextLevel").gameObject.activeSelf);
        // Stepping back from level 0 stays at 0, and twelve steps forward stop at 9, the last
        // level.
        menu.AdjacentMenu(-1);
        Assert.Equal(0, GlobalController.activeLvl);

        for (int i = 0; i < 12; i++) menu.AdjacentMenu(1);
        Assert.Equal(9, GlobalController.activeLvl);
        Assert.Equal("Level 9", panel.Find("Level Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(panel.Find("PrevLevel").gameObject.activeSelf);
        Assert.False(panel.Find("NextLevel").gameObject.activeSelf);

        // Playing chapter 0 level 9 loads the boss level, so the boss panel shows.
        menu.PlayLevel();
        Engine.Run(2f);
        Assert.Equal("Levels", SceneManager.GetActiveScene().name);
        Assert.Equal(9, LevelManager.Instance.GetCurrentChapterLevel().level);
        Assert.True(TutorialManager.Instance._modeBoss.activeSelf);
    }
}
