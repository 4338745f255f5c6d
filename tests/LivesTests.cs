/*
 * Checks the lives rules on the engine's simulated clock: each loss adds a timed penalty to the
 * save that returns the life when due, unlimited lives block losses for a while, a mid-level quit
 * costs a life at the next launch, and without the time server device time is used until a focus
 * event resyncs.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LivesTests : GameTest
{
    /// <summary>
    /// One 60-second engine step per minute, so RunMinutes(31) advances 31 minutes.
    /// </summary>
    static void RunMinutes(int minutes)
    {
        for (int i = 0; i < minutes; i++) Engine.Step(60f);
    }

    [Fact]
    public void ALostLifeIsScheduledAfterTheOthersShownAndBackWhenDue()
    {
        Load("Bedroom");
        Assert.True(LivesManager.Instance._hasConnection);

        LivesManager.Instance.LoseLife();
        LivesManager.Instance.LoseLife();
        var penalties = PlayerManager.Instance._PlayerSaveData.livePenalties;
        // The second penalty falls due one full regen period after the first, so lost lives come
        // back one after another.
        Assert.Equal(GlobalController.livesRegentime * 60, (LivesManager.Instance.SerialiseDateTime(penalties[1]) - LivesManager.Instance.SerialiseDateTime(penalties[0])).TotalSeconds, 0);
        // One Life Regained notification per penalty.
        Assert.Equal(2, LocalNotifications.scheduled.Count(n => n.title == "Life Regained"));

        Engine.Run(1.5f);
        Assert.Equal("3/5", CommonUI.Instance._consumerLives.text);
        Assert.StartsWith("29m", CommonUI.Instance._consumerLivesTimer.text);

        RunMinutes(31);
        Assert.Equal(4, PlayerManager.Instance.Lives);
        RunMinutes(30);
        // Each life returns when its own penalty is due: 4 lives after 31 minutes, 5 after 30
        // more, with no penalty left.
        Assert.Equal(5, PlayerManager.Instance.Lives);
        Assert.Empty(penalties);
    }

    [Fact]
    public void UnlimitedLivesShowInfinityAndStopLossesUntilTheyEnd()
    {
        Load("Bedroom");
        LivesManager.Instance.UnlimitedLives();
        LivesManager.Instance.LoseLife();
        Engine.Run(1f);

        Assert.Equal(5, PlayerManager.Instance.Lives);
        Assert.True(CommonUI.Instance._consumerLivesInfinity.activeSelf);
        Assert.Equal(string.Empty, CommonUI.Instance._consumerLives.text);

        // One minute past the unlimited period they have ended, and the next loss counts.
        RunMinutes(GlobalController.livesUnlimitedTime + 1);
        Assert.False(LivesManager.Instance.HasUnlimtiedLives());
        LivesManager.Instance.LoseLife();
        Assert.Equal(4, PlayerManager.Instance.Lives);
    }

    [Fact]
    public void QuittingMidLevelCostsALifeAtTheNextLaunch()
    {
        Load("Bedroom");
        GlobalController.SetChapterLevel(new ChapterLevel(0, 0));
        Load("Levels");
        GameplayManager.Instance.bubblesRemaining--;
        Application.Quit();

        Restart();
        Load("Bedroom");
        Assert.Equal(4, PlayerManager.Instance.Lives);
        // The launch after the quit charges the life and clears the CLOSED_DURING_GAME flag.
        Assert.Equal(0, PlayerPrefs.GetInt("CLOSED_DURING_GAME"));
    }

    [Fact]
    public void WithoutTheTimeServerDeviceTimeIsUsedUntilAResumeSyncsAgain()
    {
        string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
        // Points the server setting where nothing answers; finally restores it even when an assert
        // throws.
        Environment.SetEnvironmentVariable("STANDIN_SERVER", "http://127.0.0.1:1");
        try
        {
            Load("Bedroom");
            Assert.False(LivesManager.Instance._hasConnection);
            Assert.InRange((LivesManager.Instance.GetCurrentDateTime() - DateTime.Now).TotalSeconds, -1, 1);
            RunMinutes(30);
        }
        finally { Environment.SetEnvironmentVariable("STANDIN_SERVER", server); }

        // With the setting restored, a focus event and one step reconnect.
        Engine.Broadcast("OnApplicationFocus", true);
        Engine.Step();
        Assert.True(LivesManager.Instance._hasConnection);
        Assert.InRange((LivesManager.Instance.GetCurrentDateTime() - DateTime.Now).TotalSeconds, -2, 2);
    }
}
