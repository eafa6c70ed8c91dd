/*
 * Checks the game's rules on its own classes without playing: unlock levels of dogs and toys,
 * saving and reloading data, how tiles turn their edges, stairs and powerlines, and the two easing
 * helpers in Util. Tiles are built from a type name followed by one asterisk per quarter turn. The
 * sweep test steps the helper the way callers do and requires it to come to rest on the target and
 * stay there.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on, through the game's own classes.
public class RulesTests {

  [Fact]
  public void DogsAndToysUnlockAtTheirLevels() {
    using (new Game()) {
      var data = new DoghouseData();
      // Dogs unlock every sixth level from 3 and toys every sixth level from 6; each check sets
      // completedLevels just below and then at that level.
      var dogs = new[] { (Dog.Type.Dobermann, 3), (Dog.Type.Chihuahua, 9), (Dog.Type.Poodle, 15), (Dog.Type.Pug, 21), (Dog.Type.SaintBernard, 27), (Dog.Type.Doggo, 33) };
      var toys = new[] { (Toy.Type.TennisBall, 6), (Toy.Type.Duck, 12), (Toy.Type.Newspaper, 18), (Toy.Type.Slippers, 24), (Toy.Type.Stick, 30), (Toy.Type.Teddy, 36) };
      foreach (var (dog, level) in dogs) {
        data.completedLevels = level - 1;
        Assert.False(data.IsDogUnlocked(dog));
        data.completedLevels = level;
        Assert.True(data.IsDogUnlocked(dog));
      }
      // Only levels where DogUnlockedOnLevel names a dog are checked; level 4 names none.
      for (int level = 1; level <= DoghouseData.TotalLevels; level++) {
        var named = data.DogUnlockedOnLevel(level);
        if (named != null) { // the dog it names is the one that this level unlocks
          data.completedLevels = level - 1;
          Assert.False(data.IsDogUnlocked(named.Value));
          data.completedLevels = level;
          Assert.True(data.IsDogUnlocked(named.Value));
        }
      }
      foreach (var (toy, level) in toys) {
        data.completedLevels = level - 1;
        Assert.False(data.IsToyUnlocked(toy));
        data.completedLevels = level;
        Assert.True(data.IsToyUnlocked(toy));
        Assert.Equal(toy, data.ToyUnlockedOnLevel(level));
      }
      data.completedLevels = 0;
      // With nothing completed, the Original dog and the bone are already open.
      Assert.True(data.IsDogUnlocked(Dog.Type.Original));
      Assert.True(data.IsToyUnlocked(Toy.Type.Bone));
      Assert.Null(data.DogUnlockedOnLevel(4));
      Assert.Null(data.ToyUnlockedOnLevel(5));
    }
  }

  [Fact]
  public void SavedDataComesBackInTheNextRun() {
    using (new Game()) {
      var data = new DoghouseData();
      Assert.Equal(1, data.levelNumber);
      Assert.True(data.musicEnabled);
      data.levelNumber = 12;
      data.completedLevels = 11;
      data.dogType = Dog.Type.Poodle;
      data.toyType = Toy.Type.Duck;
      data.alwaysZoomOut = true;
      data.sfxEnabled = false;
      // Completing the game records the current dog, here the Poodle, and not the Original.
      data.NotifyGameCompleted();

      Engine.PrefsPath = Engine.PrefsPath; // a new run reads the file again
      var loaded = new DoghouseData();
      Assert.Equal(12, loaded.levelNumber);
      Assert.Equal(11, loaded.completedLevels);
      Assert.Equal(Dog.Type.Poodle, loaded.dogType);
      Assert.Equal(Toy.Type.Duck, loaded.toyType);
      Assert.True(loaded.alwaysZoomOut);
      Assert.False(loaded.sfxEnabled);
      // musicEnabled was never changed, so it still loads as true.
      Assert.True(loaded.musicEnabled);
      Assert.True(loaded.WasGameCompletedWithDog(Dog.Type.Poodle));
      Assert.False(loaded.WasGameCompletedWithDog(Dog.Type.Original));
    }
  }

  /// <summary>
  /// Two quarter turns of Stairs1 give the name Stairs1**.
  /// </summary>
  static Tile MakeTile(string type, int quarterTurns) {
    return Tile.Make(null, 0, 0, type + new string('*', quarterTurns));
  }

  /// <summary>
  /// Edges are listed in the order top, right, bottom, left, so a set reads like TBL.
  /// </summary>
  static string Edges(Directions d) {
    return (d.top ? "T" : "") + (d.right ? "R" : "") + (d.bottom ? "B" : "") + (d.left ? "L" : "");
  }

  [Fact]
  public void SquaresTurnTheirEdgesAndStairsWithTheTile() {
    using (var game = new Game()) {
      game.Run("load Loading");
      // Each quarter turn moves the edges clockwise: BL becomes TL, then TR, then RB.
      var down = new[] { "BL", "TL", "TR", "RB" };
      var downStairs = new[] { TileSquare.StairsDirection.Down, TileSquare.StairsDirection.None, TileSquare.StairsDirection.None, TileSquare.StairsDirection.Up };
      var upStairs = new[] { TileSquare.StairsDirection.Up, TileSquare.StairsDirection.Down, TileSquare.StairsDirection.None, TileSquare.StairsDirection.None };
      for (int q = 0; q < 4; q++) {
        var stairs = MakeTile("Stairs1", q).Squares[0];
        Assert.Equal(down[q], Edges(stairs.SolidEdges));
        Assert.Equal(downStairs[q], stairs.Stairs);
        Assert.Equal(upStairs[q], MakeTile("Stairs2", q).Squares[0].Stairs);
      }
      // A corridor's walls run top and bottom, and one turn moves them to right and left.
      Assert.Equal("TB", Edges(MakeTile("Corridor", 0).Squares[0].SolidEdges));
      Assert.Equal("RL", Edges(MakeTile("Corridor", 1).Squares[0].SolidEdges));
      // Corridor2 counts as a finish tile.
      Assert.True(MakeTile("Corridor2", 0).IsFinish);
      Assert.Equal("TBL", Edges(MakeTile("start", 0).Squares[0].SolidEdges));
      var corner = MakeTile("LCorridor1", 0).Squares.Select((s) => s.LocalX + "," + s.LocalY);
      // The L corridor covers three squares at local (0,-1), (1,-1) and (1,0).
      Assert.Equal(new[] { "0,-1", "1,-1", "1,0" }, corner);
    }
  }

  [Fact]
  public void PowerlinesTurnWithTheTile() {
    using (var game = new Game()) {
      game.Run("load Loading");
      // Powerline edges turn clockwise too: RB, BL, TL, TR.
      var turned = new[] { "RB", "BL", "TL", "TR" };
      for (int q = 0; q < 4; q++) {
        var tile = MakeTile("turnPowerRB", q);
        Assert.True(tile.CanRotate);
        Assert.Equal(turned[q], Edges(tile.Powerline.Directions));
      }
      Assert.True(MakeTile("powerSourceT", 0).Powerline.IsPowerSource);
      Assert.True(MakeTile("gateB", 0).Powerline.IsBlockedByGate);
      // A plain corridor carries no powerline, so Powerline is null.
      Assert.Null(MakeTile("Corridor", 0).Powerline);
    }
  }

  [Fact]
  public void SlideLandsExactlyOnItsTarget() {
    // Steps still short of the target move the full 0.3; a step within 0.3 lands exactly on it, as
    // 0.9 to 1 does.
    Assert.Equal(0.3f, Util.Slide(0, 1, 0.3f));
    Assert.Equal(0.7f, Util.Slide(1, 0, 0.3f));
    Assert.Equal(1f, Util.Slide(0.9f, 1, 0.3f));
    Assert.Equal(0f, Util.Slide(0.1f, 0, 0.3f));
  }

  // Follows the callers' pattern (speed += sweep; current += speed) and returns the frame it settled on.
  static int Settle(float current, float target, float speed, float acceleration) {
    // Counts frames where current minus target changes sign, so each overshoot adds one; at most
    // one is allowed.
    int crossings = 0;
    // After 5000 frames without coming to rest the helper counts as never settling.
    for (int frame = 0; frame < 5000; frame++) {
      float before = current - target;
      speed += Util.DeceleratingSweep(current, target, speed, acceleration);
      current += speed;
      if (before != 0 && Math.Sign(current - target) == -Math.Sign(before)) {
        crossings++;
      }
      if (current == target && speed == 0) {
        // After settling, 100 further steps must keep it exactly on the target.
        for (int i = 0; i < 100; i++) {
          speed += Util.DeceleratingSweep(current, target, speed, acceleration);
          current += speed;
          Assert.Equal(target, current);
        }
        Assert.True(crossings <= 1, "oscillated " + crossings + " times");
        return frame;
      }
    }
    throw new Exception("never settled on " + target);
  }

  [Fact]
  public void DeceleratingSweepSettlesOnTheTarget() {
    // From rest at acceleration 0.001, the braking speed at distance 1 is about
    // 0.001*(sqrt(2000.25)-0.5), roughly 0.044, so speed climbs 0.001 a frame toward it and
    // settles in about 60 frames.
    Assert.InRange(Settle(0, 1, 0, 0.001f), 10, 200);
    Assert.InRange(Settle(1, 0, 0, 0.001f), 10, 200);
    Settle(0, -2.2f * 7, 0.3f, 0.01f);  // moving away from the target at first
    Settle(-30, -2.2f, 0.5f, 0.05f);    // too fast towards it to stop in time
    // Starting on the target at rest returns 0 at once, so it settles on frame 0.
    Settle(0.25f, 0.25f, 0, 0.004f);
  }
}
