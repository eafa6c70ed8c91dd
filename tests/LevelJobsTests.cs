/*
 * Drives whole levels through the test game: each test loads a level by its number, feeds scripted
 * pointer input and frame waits, then checks scene objects, the printed sound, play and stop
 * lines, and saved prefs. A level loads by running the Loading scene, setting the shared level
 * number, then loading Game. Several tests reuse one game across levels, and checks after a later
 * load find only that level's objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The jobs of the game itself, run as the example runs them on levels that have their thing.
public class LevelJobsTests {

  /// <summary>
  /// Looked up anew on each use, so it follows whichever level the latest load created.
  /// </summary>
  static Level Level {
    get { return Object.FindObjectOfType<Level>(); }
  }

  /// <summary>
  /// Returns only what loading the Game scene printed, so callers see just that level's play and
  /// stop lines.
  /// </summary>
  static string LoadLevel(Game game, int level) {
    game.Run("load Loading");
    Global.Data.levelNumber = level;
    return game.Run("load Game");
  }

  [Fact]
  public void ALevelLoadsItsTilesDogToyTutorialAndSky() {
    using (var game = new Game()) {
      var output = LoadLevel(game, 10);
      var start = Level.TileSystem.StartSquare();
      Assert.Equal(6, Level.TileSystem.Columns);
      Assert.Same(start, Level.Dog.InSquare);
      Assert.Same(start, Level.Toy.InSquare);
      Assert.Single(Object.FindObjectsOfType<Gate>());
      // The level 10 tutorial sprite is cloned into the scene at exactly this position.
      Assert.Equal(new Vector3(2.5f, 5.733333f, 0), Engine.Find("tutorialPowerline(Clone)").transform.position);
      Assert.Equal(new[] { "ingameMusic", "sfxAmbienceRain" }, Game.Lines(output, "play:"));
      Assert.NotNull(Engine.Find("Sky/graphic/rain199"));
      Assert.Equal("rain", Game.Find<SpriteRenderer>("Sky/graphic").sprite.name);

      output = LoadLevel(game, 11);
      Assert.Single(Object.FindObjectsOfType<Lift>());
      // Only the rain ambience stops between these two levels, so the in-game music carries on.
      Assert.Equal(new[] { "sfxAmbienceRain" }, Game.Lines(output, "stop:"));
      Assert.Equal("sunset", Game.Find<SpriteRenderer>("Sky/graphic").sprite.name);
      Assert.Null(Engine.Find("tutorialPowerline(Clone)"));

      LoadLevel(game, 13);
      Assert.Single(Object.FindObjectsOfType<Cat>());
      Assert.Equal(2, Level.TileSystem.FindDoorTiles().Count);
    }
  }

  [Fact]
  public void TheDogFetchesAThrownToyAndFinishesTheLevel() {
    using (var game = new Game()) {
      LoadLevel(game, 1);
      var start = Level.Dog.InSquare;
      game.Run("wait 30\ndown 0.83 3.2\nmove 4.5 3.3\nup\nwait 200"); // onto no square
      // The toy landed off every square, so the dog stayed on its start square.
      Assert.Null(Level.Toy.InSquare);
      Assert.Same(start, Level.Dog.InSquare);
      var toy = Level.Toy.transform.position;
      // The second drag starts just above the toy's resting point and ends over the finish, where
      // the dog fetches it.
      var output = game.Run("down " + toy.x + " " + (toy.y + 0.1f) + "\nmove 3.5 3.3\nup\nwait 200");
      Assert.True(Level.Toy.InSquare.Tile.IsFinish);
      Assert.True(Level.Dog.InSquare.Tile.IsFinish);
      Assert.True(Level.Toy.IsHeldByDog());
      Assert.True(Level.Completed);
      Assert.Contains("sfxBoneOrStick", Game.Lines(output, "sound:"));
    }
  }

  [Fact]
  public void TilesSlidePushTurnAndDrop() {
    using (var game = new Game()) {
      LoadLevel(game, 6);
      var tiles = Level.TileSystem;
      var corridor = tiles.TileAt(2, 1);
      var stairs = tiles.TileAt(5, 1);
      // Pointer positions are world units, with square x,y centred at x+0.5, y+0.5, so this drags
      // the tile at column 5 one square left.
      game.Run("wait 30\ndown 5.5 1.5\nmove 4.5 1.5");
      Assert.True(Engine.Find("TargetBox").activeSelf);
      Assert.True(Game.Find<SpriteRenderer>("DarkenGuide/one").color.a > 0);
      game.Run("up\nwait 30");
      Assert.Equal(1, corridor.GridX); // pushed along by the wide corridor
      Assert.Equal(4, stairs.GridX);
      Assert.False(Engine.Find("TargetBox").activeSelf);

      LoadLevel(game, 7);
      var turn = Level.TileSystem.TileAt(2, 2);
      Assert.Equal(90, turn.Angle);
      // This short drag across the turn tile rotates it a quarter turn, from 90 to 180 degrees.
      game.Run("wait 30\ndown 2.85 2.5\nmove 2.5 2.15\nup");
      Assert.Equal(180, turn.Angle);

      LoadLevel(game, 8);
      var weight = Level.TileSystem.TileAt(1, 4);
      // Dragging the weight two squares right leaves it one row lower at (3,3), with the drop
      // sound.
      var output = game.Run("wait 30\ndown 1.5 4.5\nmove 2.5 4.5\nmove 3.5 4.5\nup\nwait 30");
      Assert.Equal(3, weight.GridX);
      Assert.Equal(3, weight.GridY);
      Assert.Contains("sfxWeightDrop", Game.Lines(output, "sound:"));

      // A tap at (1,3) puts up a cross marker, which is gone again within 40 frames.
      game.Run("down 1.5 3.5\nup");
      Assert.NotNull(Engine.Find("Cross(Clone)"));
      game.Run("wait 40");
      Assert.Null(Engine.Find("Cross(Clone)"));
    }
  }

  [Fact]
  public void PowerOpensTheGateThatBlockedTheDog() {
    using (var game = new Game()) {
      LoadLevel(game, 10);
      // The first throw leaves the dog short of the finish while this gate blocks its line.
      var gate = Level.TileSystem.TileAt(3, 3).Powerline;
      game.Run("wait 30\ndown 0.83 3.2\nmove 4.5 3.3\nup\nwait 300");
      Assert.True(gate.IsBlockedByGate);
      Assert.False(Level.Dog.InSquare.Tile.IsFinish);
      // Dragging the tile at (2,5) one square right opens the gate with a beep, and the dog then
      // reaches the finish.
      var output = game.Run("down 2.5 5.5\nmove 3.5 5.5\nup\nwait 300");
      Assert.False(gate.IsBlockedByGate);
      Assert.Contains("sfxBeep", Game.Lines(output, "sound:"));
      Assert.True(Level.Dog.InSquare.Tile.IsFinish);
    }
  }

  [Fact]
  public void ACatWalksToTheDogAndBlocksItsWayHissing() {
    using (var game = new Game()) {
      LoadLevel(game, 33);
      var cat = Object.FindObjectOfType<Cat>();
      game.Run("wait 30\ndown 3.5 3.5\nmove 4.5 3.5\nmove 5.5 3.5\nup\nwait 250"); // opens the cat's gate
      Assert.Equal(3, cat.InSquare.GridX());
      var output = game.Run("down 5.5 3.5\nmove 4.5 3.5\nmove 3.5 3.5\nmove 2.5 3.5\nup\nwait 150"); // and the dog's
      // The cat has walked two more squares to column 1 and is hissing.
      Assert.Equal(1, cat.InSquare.GridX());
      Assert.Contains("sfxCatHiss", Game.Lines(output, "sound:"));
      Assert.True(cat.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Cat_Hiss"));
      game.Run("down 0.83 2.2\nmove 4.5 2.3\nup\nwait 300");
      Assert.True(Level.Toy.InSquare.Tile.IsFinish);
      // With the cat in the way, the dog stays at column 0 even though the toy lands on the
      // finish.
      Assert.Equal(0, Level.Dog.InSquare.GridX());
    }
  }

  [Fact]
  public void TheCameraStartsCloseZoomsOutWhileDraggingAndStaysOutOnRequest() {
    using (var game = new Game()) {
      LoadLevel(game, 1);
      // Each level starts zoomed in at size 1, centred on the dog horizontally to one decimal
      // place.
      Assert.Equal(1, Camera.main.orthographicSize);
      Assert.Equal(Level.Dog.transform.position.x, Camera.main.transform.position.x, 1);
      game.Run("wait 30\ndown 0.83 3.2\nwait 150");
      // Holding the pointer down zooms out to 2.5; letting go settles at 2, and Zoom Out holds 2.5
      // and saves AlwaysZoomOut as 1.
      Assert.Equal(2.5f, Camera.main.orthographicSize, 2);
      game.Run("up\nwait 400");
      Assert.Equal(2f, Camera.main.orthographicSize, 2);
      game.Run("click Zoom Out\nwait 300");
      Assert.Equal(2.5f, Camera.main.orthographicSize, 2);
      Assert.Equal(1, PlayerPrefs.GetInt("AlwaysZoomOut"));
    }
  }

  [Fact]
  public void CompletingALevelGoesOnOrUnlocksFirst() {
    using (var game = new Game()) {
      var output = game.Run(LevelsTests.Solution(1) + "\nwait 60");
      // Two Game scene loads are printed, and the level number has moved on to 2.
      Assert.Equal(new[] { "Game", "Game" }, Game.Lines(output, "scene:"));
      Assert.Equal(2, Global.Data.levelNumber);
    }
    using (var game = new Game()) {
      // Signing in first lets the Dobermann unlocked by level 3 reach the achievements list, since
      // reports are skipped when signed out.
      SocialManager.Init();
      var output = game.Run(LevelsTests.Solution(3) + "\nwait 120");
      Assert.Contains("sfxGong", Game.Lines(output, "sound:"));
      Assert.True(Engine.Find("Level Complete Menu").activeSelf);
      Assert.Equal("animsDobermann", Game.Find<Animator>("Unlock Effect/Dog").runtimeAnimatorController.name);
      Assert.Equal(new[] { "doghouse_unlocked_dobermann 100" }, Game.Lines(game.Run("click Pause\nclick Achievements"), "achievements:"));
      game.Run("click Close\nclick Level Complete Menu/Continue\nwait 40");
      // Continue goes on to level 4.
      Assert.Equal(4, Global.Data.levelNumber);
    }
    using (var game = new Game()) {
      game.Run(LevelsTests.Solution(6) + "\nwait 120");
      // Level 6 unlocks the tennis ball, whose big animation plays in the unlock effect.
      Assert.True(Game.Find<Animator>("Unlock Effect/Toy").GetCurrentAnimatorStateInfo(0).IsName("Ball_Big"));
      Assert.Equal(new[] { "Level Select" }, Game.Lines(game.Run("click Level Complete Menu/Back To Menu\nwait 40"), "scene:"));
    }
    using (var game = new Game()) {
      var output = game.Run(LevelsTests.Solution(50) + "\nwait 60");
      // Solving level 50 ends in the End scene and records the game as completed with the Original
      // dog.
      Assert.Equal("End", Game.Lines(output, "scene:").Last());
      Assert.True(Global.Data.WasGameCompletedWithDog(Dog.Type.Original));
    }
  }
}
