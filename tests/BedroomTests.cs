/*
 * Presses the bedroom's play button through its first-run notification prompt, then checks the
 * chapter window and its lock sprites, and that a second press opens the window without the
 * prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BedroomTests : GameTest
{
    [Fact]
    public void PlayAsksForNotificationsOnceThenOpensTheChapterWindowWithLocks()
    {
        Load("Bedroom");
        GameObject bedroom = Find("BedroomUI");
        bedroom.SendMessage("ButtonPlayGame");
        Assert.Equal("Notifications", CommonUI.Instance._confirmTitle.text);
        // Even closing the prompt leaves notifications authorized and saved as on, as the next
        // asserts require.
        Find("CommonUI").SendMessage("OnCallback_ShowConfirmPrompt_Close");

        Assert.True(BedroomUI.Instance._chapterSelectWindow.activeSelf);
        Assert.True(LocalNotifications.authorized);
        Assert.Contains("\"systemNotification\":true", PlayerPrefs.GetString("PLAYER_DATA"));
        ChapterSelectionButton chapter0 = Find<ChapterSelectionButton>("Chapter0"), chapter1 = Find<ChapterSelectionButton>("Chapter1");
        Assert.NotSame(chapter0._spriteLoock, chapter0.GetComponent<Image>().sprite);
        Assert.Same(chapter1._spriteLoock, chapter1.GetComponent<Image>().sprite);

        BedroomUI.Instance.LevelWindowOpenOverride(0);
        // Going back from chapter 0's level window returns to the chapter window rather than
        // closing everything.
        bedroom.SendMessage("ButtonBack");
        Assert.True(BedroomUI.Instance._chapterSelectWindow.activeSelf);
        BedroomUI.Instance.ChapterWindowClose();
        // The prompt is shown only once, so this press goes straight to the chapter window.
        bedroom.SendMessage("ButtonPlayGame");
        Assert.False(CommonUI.Instance._confirmPrompt.activeSelf);
        Assert.True(BedroomUI.Instance._chapterSelectWindow.activeSelf);
    }
}
