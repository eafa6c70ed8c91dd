/*
 * Runs the menus and screens around the levels through the test game, feeding scripted clicks,
 * presses, drags and frame waits, then checking the scene, sound, play, stop, achievements and url
 * lines the engine prints, along with saved prefs and object state. Prefs set with the pref
 * command before a scene loads decide what is unlocked or completed. Each test runs in its own
 * game, except the settings test, which opens a second game on the first one's prefs file.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The jobs of the menus and the screens around the game, run as the example runs them.
public class MenuJobsTests {

  [Fact]
  public void StartUpLoadsTheIntroThroughATransition() {
    using (var game = new Game()) {
      var output = game.Run("wait 20");
      Assert.Equal(new[] { "Loading" }, Game.Lines(output, "scene:"));
      // Transition waits 30 frames before loading, so the intro scene appears only in this second
      // wait, between the out and in sounds.
      output = game.Run("wait 60");
      Assert.Equal(new[] { "sfxTransitionOut", "sfxTransitionIn" }, Game.Lines(output, "sound:"));
      Assert.Equal(new[] { "Ralnozo Intro" }, Game.Lines(output, "scene:"));
    }
  }

  [Fact]
  public void IntroPlaysItsCuesThenGoesToTheTitle() {
    using (var game = new Game()) {
      var output = game.Run("load Ralnozo Intro\nwait 88");
      Assert.Empty(Game.Lines(output, "sound:"));
      // Nothing sounds for 88 frames, and the first click comes on frame 89.
      output = game.Run("wait 1");
      Assert.Equal(new[] { "sfxClick1" }, Game.Lines(output, "sound:"));
      output += game.Run("wait 390");
      Assert.Equal("sfxClick1", Game.Lines(output, "sound:")[0]);
      // Fourteen cues play in all, ending with the intro's own sound, and the scene stays put
      // until the next 200 frames.
      Assert.Equal(14, Game.Lines(output, "sound:").Length);
      Assert.Equal("sfxRalnozo", Game.Lines(output, "sound:").Last());
      Assert.Empty(Game.Lines(output, "scene:"));
      output = game.Run("wait 200");
      Assert.Equal(new[] { "Title Screen" }, Game.Lines(output, "scene:"));
    }
    using (var game = new Game()) {
      // A press partway through skips the rest and reaches the title within 40 frames.
      var output = game.Run("load Ralnozo Intro\nwait 10\ndown 0 0\nwait 40");
      Assert.Equal(new[] { "Ralnozo Intro", "Title Screen" }, Game.Lines(output, "scene:"));
    }
  }

  [Fact]
  public void TitleCyclesTheToysAndOnlyAnUnlockedOneIsPickedUp() {
    using (var game = new Game()) {
      // Six completed levels unlock the tennis ball at level 6 but not the teddy at level 36.
      game.Run("pref CompletedLevels 6\nload Title Screen");
      var bone = Game.Find<Animator>("Bone");
      var toy = Game.Find<TitleToy>("toy");
      // Left from the starting bone wraps round to the teddy, shown locked, and pressing it starts
      // no drag.
      game.Run("click Left");
      Assert.True(bone.GetCurrentAnimatorStateInfo(0).IsName("Teddy_Locked"));
      game.Run("press Toy\nup");
      Assert.False(toy.Dragging);
      // Two steps right pass the bone and land on the tennis ball, which is unlocked and follows
      // the pointer.
      game.Run("click Right\nclick Right");
      Assert.True(bone.GetCurrentAnimatorStateInfo(0).IsName("Ball_Normal"));
      game.Run("press Toy\nmove 0.5 0.5");
      Assert.True(toy.Dragging);
      Assert.Equal(Toy.Type.TennisBall, toy.Type);
      Assert.Equal(0.5f, toy.transform.position.x, 1);
    }
  }

  [Fact]
  public void AToyDroppedNearADogGoesToTheNearestUnlockedOne() {
    using (var game = new Game()) {
      // Three completed levels unlock the Dobermann, and the toy dropped at x 1.9 is fetched by
      // it.
      game.Run("pref CompletedLevels 3\nload Title Screen\npress Toy\nmove 1.9 0\nup");
      var output = game.Run("wait 60");
      Assert.Contains("sfxBoneOrStick", Game.Lines(output, "sound:"));
      Assert.True(Game.Find<TitleDog>("dog5").HoldingBone); // the Dobermann; the Poodle beside it is locked
      output = game.Run("wait 100");
      // After the bark the Level Select scene loads, and the chosen dog is saved in DogType.
      Assert.Contains("sfxDobermannBark", Game.Lines(output, "sound:"));
      Assert.Equal(new[] { "Level Select" }, Game.Lines(output, "scene:"));
      Assert.Equal(Dog.Type.Dobermann, (Dog.Type)PlayerPrefs.GetInt("DogType"));
    }
  }

  [Fact]
  public void LevelSelectShakesALockedLevelCentresAnotherAndOpensTheCentredOne() {
    using (var game = new Game()) {
      game.Run("pref CompletedLevels 2\nload Level Select\nwait 5");
      var locked = Engine.Find("Level Button 4").transform;
      // Pressing the locked button 4 shakes it vertically; it is back at y 0 within 20 frames.
      game.Run("press Level Button 4\nup");
      Assert.NotEqual(0, locked.position.y);
      game.Run("wait 20");
      Assert.Equal(0, locked.position.y);
      // The first press on button 2 scrolls it to the centre, checked to three places; only a
      // second press on the centred button opens level 2.
      game.Run("press Level Button 2\nup\nwait 120");
      Assert.Equal(0, Engine.Find("Level Button 2").transform.position.x, 3);
      var output = game.Run("press Level Button 2\nup\nwait 40");
      Assert.Equal(new[] { "Game" }, Game.Lines(output, "scene:"));
      Assert.Equal(2, Global.Data.levelNumber);
    }
  }

  [Fact]
  public void LevelSelectScrollsAndTheDogFetchesTheThrownToy() {
    using (var game = new Game()) {
      // Right scrolls until button 2 sits at the centre.
      game.Run("load Level Select\nclick Right\nwait 100");
      Assert.Equal(0, Engine.Find("Level Button 2").transform.position.x, 3);
      var dog = Engine.Find("dog").transform;
      var toy = Engine.Find("toy").transform;
      // The toy is thrown 2 units right, and the dog ends at x 2 holding it.
      game.Run("down " + toy.position.x + " " + toy.position.y + "\nmove 2 0\nup\nwait 200");
      Assert.Equal(2, dog.position.x, 2);
      Assert.True(Game.Find<TitleDog>("dog").HoldingBone);
      // Back from Credits returns to Level Select, and Back again to the title.
      var output = game.Run("click Level Select/Credits\nwait 40\nclick Back\nwait 40\nclick Back\nwait 40");
      Assert.Equal(new[] { "Credits", "Level Select", "Title Screen" }, Game.Lines(output, "scene:"));
    }
  }

  [Fact]
  public void CogMenuSwitchesMusicAndSoundAndShowsAchievements() {
    using (var game = new Game()) {
      game.Run("load Game\nwait 5\nclick Pause\nwait 1");
      Assert.True(Engine.Find("Cog Menu").activeInHierarchy);
      // The open cog menu pauses the game with timeScale 0.
      Assert.Equal(0, Time.timeScale);
      // Each toggle prints a stop or play line and saves 0 in its pref when turned off; the sound
      // toggle stops the night ambience of level 1.
      Assert.Equal(new[] { "ingameMusic" }, Game.Lines(game.Run("click Btn Music"), "stop:"));
      Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled"));
      Assert.Equal(new[] { "ingameMusic" }, Game.Lines(game.Run("click Btn Music"), "play:"));
      Assert.Equal(new[] { "sfxAmbienceNight" }, Game.Lines(game.Run("click Btn Sound"), "stop:"));
      Assert.Equal(0, PlayerPrefs.GetInt("SfxEnabled"));
      Assert.Equal(new[] { "sfxAmbienceNight" }, Game.Lines(game.Run("click Btn Sound"), "play:"));
      game.Run("click Achievements"); // signs in first
      // Once signed in, no achievement has been reported yet, so the list prints none.
      Assert.Equal(new[] { "none" }, Game.Lines(game.Run("click Achievements"), "achievements:"));
      Assert.Empty(Game.Lines(game.Run("click More Ralnozo"), "url:"));
      // The More button prints a url only once the platform is set to Android.
      Assert.Single(Game.Lines(game.Run("platform Android\nclick More Ralnozo"), "url:"));
      game.Run("click Close\nwait 1");
      Assert.False(Engine.Find("Cog Menu").activeInHierarchy);
      // Closing the menu restores timeScale 1.
      Assert.Equal(1, Time.timeScale);
    }
  }

  [Fact]
  public void InGameMenusRestartAndLeaveTheLevel() {
    using (var game = new Game()) {
      game.Run("load Game\nwait 5");
      Assert.Equal(new[] { "Game" }, Game.Lines(game.Run("click Restart\nwait 40"), "scene:"));
      // From the pause menu, Exit To Menu goes to the title, while Back To Menu goes to Level
      // Select.
      Assert.Equal(new[] { "Title Screen" }, Game.Lines(game.Run("click Pause\nclick Exit To Menu\nwait 40"), "scene:"));
      game.Run("load Game\nwait 5");
      Assert.Equal(new[] { "Game" }, Game.Lines(game.Run("click Pause Menu/Restart\nwait 40"), "scene:"));
      Assert.Equal(new[] { "Level Select" }, Game.Lines(game.Run("click Pause Menu/Back To Menu\nwait 40"), "scene:"));
    }
  }

  [Fact]
  public void CreditsSwitchSoundAndMusicWithTheirLabels() {
    using (var game = new Game()) {
      var output = game.Run("load Credits");
      Assert.Equal(new[] { "titleMusic" }, Game.Lines(output, "play:"));
      // The labels follow the toggles: sfx disabled once clicked, with SfxEnabled saved as 0.
      Assert.Equal("sfx enabled", Game.Find<UnityEngine.UI.Text>("Sfx Toggle/Text").text);
      game.Run("click Sfx Toggle");
      Assert.Equal("sfx disabled", Game.Find<UnityEngine.UI.Text>("Sfx Toggle/Text").text);
      Assert.Equal(0, PlayerPrefs.GetInt("SfxEnabled"));
      Assert.Equal(new[] { "titleMusic" }, Game.Lines(game.Run("click Music Toggle"), "stop:"));
      Assert.Equal("music disabled", Game.Find<UnityEngine.UI.Text>("Music Toggle/Text").text);
      Assert.Equal(new[] { "Level Select" }, Game.Lines(game.Run("click Back\nwait 40"), "scene:"));
    }
  }

  [Fact]
  public void EndShowsTheDogsThatFinishedTheGame() {
    using (var game = new Game()) {
      game.Run("pref CompletedWithDog0 1\npref CompletedWithDog4 1\nload End\nwait 1");
      var dogs = Enumerable.Range(1, 7).Select((i) => Engine.Find("dog" + i)).Where((d) => d != null).ToArray();
      Assert.Equal(new[] { "dog2", "dog4" }, dogs.Select((d) => d.name)); // the Original and the Pug
      // The two dogs stand as a centred pair at x -0.5 and 0.5.
      Assert.Equal(-0.5f, dogs[0].transform.position.x);
      Assert.Equal(0.5f, dogs[1].transform.position.x);
      var backgrounds = new[] { "night", "rain", "sunset" }.Count((b) => Engine.Find(b).activeSelf);
      // Exactly one of the three skies is active.
      Assert.Equal(1, backgrounds);
      Assert.Equal(new[] { "Title Screen" }, Game.Lines(game.Run("click Back\nwait 40"), "scene:"));
    }
  }

  [Fact]
  public void SettingsPersistIntoTheNextRun() {
    using (var first = new Game()) {
      first.Run("load Credits\nclick Music Toggle");
      // The second game reuses the first's prefs file, so music stays off: no play line, and the
      // label reads disabled.
      using (var second = new Game(first.PrefsPath)) {
        var output = second.Run("load Credits");
        Assert.Empty(Game.Lines(output, "play:"));
        Assert.Equal("music disabled", Game.Find<UnityEngine.UI.Text>("Music Toggle/Text").text);
      }
    }
  }

  [Fact]
  public void FontLaysOutTheLevelNumberAndHidesWhenDisabled() {
    using (var game = new Game()) {
      game.Run("load Game");
      var shown = game.Run("show Level Number");
      Assert.Contains("text=level 1", shown);
      // The seven characters of "level 1" give six glyphs, so the space takes none.
      Assert.Contains("glyphs=6 from=(47, 8) to=(154, 33)", shown);
      Game.Find<DoghouseFont>("Level Number").animationStyle = DoghouseFont.AnimationStyle.MexicanWave;
      // One frame into the wave style, the top edge rises from 33 to 36 while the rest stays put.
      Assert.Contains("glyphs=6 from=(47, 8) to=(154, 36)", game.Run("wait 1\nshow Level Number"));
      // After 200 frames the text is hidden and prints no glyphs.
      Assert.DoesNotContain("glyphs", game.Run("wait 200\nshow Level Number"));
    }
  }

  [Fact]
  public void TextureFilteringFollowsTheCameraSize() {
    using (var game = new Game()) {
      game.Run("load Game\nwait 5");
      var texture = Global.Sprites.tiles.GetSprite("inset").texture;
      // The tile texture uses point filtering zoomed in and bilinear zoomed out, switching back on
      // zooming in.
      Assert.Equal(FilterMode.Point, texture.filterMode);
      game.Run("click Zoom Out\nwait 300");
      Assert.Equal(FilterMode.Bilinear, texture.filterMode);
      game.Run("click Zoom In\nwait 300");
      Assert.Equal(FilterMode.Point, texture.filterMode);
    }
  }
}
