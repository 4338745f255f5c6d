/*
 * Runs each scene for 60 seconds of engine time; an exception fails the test.
 */
using Xunit;

public class ScenesTests : GameTest
{
    [Fact]
    public void EachSceneRunsAMinuteWithoutAnException()
    {
        Load("Bedroom", 60f);
        GlobalController.SetChapterLevel(new ChapterLevel(0, 0));
        Load("Levels", 60f);
        Load("QRScan", 60f);
    }
}
