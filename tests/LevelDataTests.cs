/*
 * Loads the bedroom so LevelManager holds the shipped level data, then checks chapter and level
 * counts, star thresholds, a reward and a chapter name, the bounds of DoesChapterLevelExist, and
 * how a loaded level becomes grid items.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelDataTests : GameTest
{
    [Fact]
    public void EveryShippedLevelIsInTheOverviewAndLoadsIntoGridItems()
    {
        Load("Bedroom");
        LevelManager levels = LevelManager.Instance;

        Assert.Equal(9, levels._OverviewChapter.Count);
        Assert.All(levels._OverviewChapter, c => Assert.Equal(10, c._level.Count));
        // Each level's three star scores must be positive and strictly rising.
        Assert.All(levels._OverviewChapter.SelectMany(c => c._level), l => Assert.True(0 < l.scoreStarOne && l.scoreStarOne < l.scoreStarTwo && l.scoreStarTwo < l.scoreStarThree));
        Assert.True(levels._OverviewChapter[0]._level[6].boobytrap);
        Assert.Equal(GlobalController.Consumables.Gummies, levels.GetLevelReward(new ChapterLevel(0, 4))._consumable);
        Assert.Equal(1, levels.GetLevelReward(new ChapterLevel(0, 4))._quantity);
        Assert.Equal("Candy Meadow", levels.GetChapterName(2));
        // There are 9 chapters of 10 levels, indexed from 0, so level 10 and chapter 9 are each
        // one past the end.
        Assert.False(levels.DoesChapterLevelExist(new ChapterLevel(0, 10)));
        Assert.False(levels.DoesChapterLevelExist(new ChapterLevel(9, 0)));

        LevelManager.Level level = levels.LoadAndGetData(new ChapterLevel(0, 1));
        Assert.Equal(new ChapterLevel(0, 1).level, levels.GetCurrentChapterLevel().level);
        GridItem cell = levels.GetBubble(1, 2).gridItem;
        // GetBubble takes the row and then the column, while coordinates hold the column as x, so
        // row 1, column 2 gives (2, 1).
        Assert.Equal(new Vector2(2, 1), cell.coordinates);
        Assert.Equal((GeneralScript.Groups)level.bubbles[1].row[2].colour, cell.colour);
        Assert.Equal(level.bubblesPerRow * level.numberOfRows, levels.GetCoordinatesList().Count);
        // Only checked not to throw, since any logged exception fails the test.
        levels.GetLevelClassAs2DList();
        Assert.Equal(level.bubbles.Sum(r => r.row.Count(b => b.colour != 0)), levels.NumberOfBubbles());
    }
}
