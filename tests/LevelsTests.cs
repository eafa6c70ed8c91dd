/*
 * Checks every level from 1 to DoghouseData.TotalLevels: each loads into the Game scene with the
 * width, height and row count of its XML file and exactly one start and one finish tile. Each is
 * completed by replaying its solution script, read from a solutions folder beside the test
 * binaries.
 */
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// The 50 level files: each loads in the Game scene, and each is completed by its solution script.
public class LevelsTests {

  /// <summary>
  /// Level 3 reads solutions/level3.txt; LevelJobsTests replays these scripts too.
  /// </summary>
  public static string Solution(int level) {
    return File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "solutions", "level" + level + ".txt"));
  }

  [Fact]
  public void EveryLevelLoadsWithOneStartAndOneFinish() {
    using (var game = new Game()) {
      game.Run("load Loading");
      for (int n = 1; n <= DoghouseData.TotalLevels; n++) {
        Global.Data.levelNumber = n;
        game.Run("load Game");
        var doc = new XmlDocument();
        doc.LoadXml(((TextAsset)Resources.Load("Levels/level" + n)).text);
        var tiles = Object.FindObjectOfType<TileSystem>();
        Assert.Equal(int.Parse(doc.FirstChild.Attributes["width"].Value), tiles.Columns);
        Assert.Equal(int.Parse(doc.FirstChild.Attributes["height"].Value), tiles.Rows);
        Assert.Equal(tiles.Rows, doc.SelectNodes("/level/row").Count);
        Assert.Single(tiles.AllTiles, (t) => t.IsStart);
        Assert.Single(tiles.AllTiles, (t) => t.IsFinish);
      }
    }
  }

  [Fact]
  public void EveryLevelIsCompletedByItsSolution() {
    for (int n = 1; n <= DoghouseData.TotalLevels; n++) {
      using (var game = new Game()) {
        game.Run(Solution(n));
        // A fresh game per level means completedLevels can reach n only through this solution's
        // play.
        Assert.True(Global.Data.completedLevels >= n, "level " + n + " was not completed");
      }
    }
  }
}
