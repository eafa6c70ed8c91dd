/*
 * Holds the player's progress and settings. It reads them from PlayerPrefs when constructed and
 * writes every field back through SaveData on each change. The level navigation methods change
 * levelNumber, save, then reload the active scene, so the scene starts again with the new number.
 * Dog and toy unlocks are derived from completedLevels by fixed thresholds, and paired lookup
 * methods name what a given level unlocks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DoghouseData {

  public int levelNumber = 1; // 1-based
  /// <summary>
  /// Highest level number ever completed. It only grows, through NotifyLevelCompleted, and it
  /// drives every unlock check.
  /// </summary>
  public int completedLevels;

  public Dog.Type dogType;
  public Toy.Type toyType;

  public bool sfxEnabled = true;
  public bool musicEnabled = true;
  public bool alwaysZoomOut;

  public static readonly int TotalDogs = 7;
  public static readonly int TotalToys = 7;
  public static readonly int TotalLevels = 50;
  
  /// <summary>
  /// Indexed by (int)Dog.Type, so each dog enum value must fall in 0..TotalDogs-1 or these lookups
  /// throw IndexOutOfRangeException.
  /// </summary>
  public bool[] gameCompletedWithDog = new bool[TotalDogs];

  public DoghouseData() {
    LoadData();
  }

  public AsyncOperation NextLevel() {
    // On the last level the number is neither changed nor saved, and the End scene is loaded
    // instead.
    if (levelNumber >= TotalLevels) {
      return SceneManager.LoadSceneAsync("End");
    }
    
    levelNumber += 1;

    SaveData();

    return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
  }

  public AsyncOperation PreviousLevel() {
    if (levelNumber <= 1) {
      // Already on level 1: no scene load is started and the caller gets null.
      return null;
    }

    levelNumber -= 1;

    SaveData();

    // load scene
    return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
  }

  public void NotifyLevelCompleted(int levelNumber) {
    // Replaying an earlier level leaves the record alone; for example, completedLevels 12 with
    // level 5 writes nothing.
    if (completedLevels < levelNumber) {
      completedLevels = levelNumber;
      SaveData();
    }
  }
  
  public void NotifyGameCompleted() {
    int i = (int)dogType;
    gameCompletedWithDog[i] = true;
    SaveData();
  }
  
  public bool WasGameCompletedWithDog(Dog.Type dogType) {
    int i = (int)dogType;
    return gameCompletedWithDog[i];
  }

  public void LoadData() {
    levelNumber = PlayerPrefs.GetInt("LevelNumber", 1);
    completedLevels= PlayerPrefs.GetInt("CompletedLevels", 0);

    // No default is given, so a fresh install reads 0 for both types.
    dogType = (Dog.Type)PlayerPrefs.GetInt("DogType");
    toyType = (Toy.Type)PlayerPrefs.GetInt("ToyType");

    alwaysZoomOut = PlayerPrefs.GetInt("AlwaysZoomOut", 0) != 0;
    sfxEnabled = PlayerPrefs.GetInt("SfxEnabled", 1) != 0;
    musicEnabled = PlayerPrefs.GetInt("MusicEnabled", 1) != 0;

    // Keys must match the ones SaveData writes, "CompletedWithDog0" upward, one per array slot.
    for (int i = 0; i < gameCompletedWithDog.Length; i++) {
      gameCompletedWithDog[i] = PlayerPrefs.GetInt("CompletedWithDog" + i, 0) != 0;
    }
  }

  public void SaveData() {
    PlayerPrefs.SetInt("LevelNumber", levelNumber);
    PlayerPrefs.SetInt("CompletedLevels", completedLevels);

    PlayerPrefs.SetInt("DogType", (int)dogType);
    PlayerPrefs.SetInt("ToyType", (int)toyType);

    PlayerPrefs.SetInt("AlwaysZoomOut", alwaysZoomOut ? 1 : 0);
    PlayerPrefs.SetInt("SfxEnabled", sfxEnabled ? 1 : 0);
    PlayerPrefs.SetInt("MusicEnabled", musicEnabled ? 1 : 0);

    for (int i = 0; i < gameCompletedWithDog.Length; i++) {
      int value = gameCompletedWithDog[i] ? 1 : 0;
      PlayerPrefs.SetInt("CompletedWithDog" + i, value);
    }
    
    // Writes the values to storage so that progress persists.
    PlayerPrefs.Save();
  }

  public bool IsDogUnlocked(Dog.Type dogType) {
    // Dogs unlock every six completed levels, starting at 3, and any type not listed is always
    // unlocked. These thresholds must stay in step with DogUnlockedOnLevel.
    switch (dogType) {
      case Dog.Type.Dobermann:
        return completedLevels >= 3;
      case Dog.Type.Chihuahua:
        return completedLevels >= 9;
      case Dog.Type.Poodle:
        return completedLevels >= 15;
      case Dog.Type.Pug:
        return completedLevels >= 21;
      case Dog.Type.SaintBernard:
        return completedLevels >= 27;
      case Dog.Type.Doggo:
        return completedLevels >= 33;
    }
    
    return true;
  }
  
  public Dog.Type? DogUnlockedOnLevel(int levelNumber) {
    switch (levelNumber) {
      case 3:
        return Dog.Type.Dobermann;
      case 9:
        return Dog.Type.Chihuahua;
      case 15:
        return Dog.Type.Poodle;
      case 21:
        return Dog.Type.Pug;
      case 27:
        return Dog.Type.SaintBernard;
      case 33:
        return Dog.Type.Doggo;
    }
    
    return null;
  }
  
  public bool IsToyUnlocked(Toy.Type toyType) {
    // Toys unlock every six levels, starting at 6, so no level unlocks both a dog and a toy.
    // Unlisted types are always available. Keep in step with ToyUnlockedOnLevel.
    switch (toyType) {
      case Toy.Type.TennisBall:
        return completedLevels >= 6;
      case Toy.Type.Duck:
        return completedLevels >= 12;
      case Toy.Type.Newspaper:
        return completedLevels >= 18;
      case Toy.Type.Slippers:
        return completedLevels >= 24;
      case Toy.Type.Stick:
        return completedLevels >= 30;
      case Toy.Type.Teddy:
        return completedLevels >= 36;
    }
    
    return true;
  }
  
    public Toy.Type? ToyUnlockedOnLevel(int levelNumber) {
    switch (levelNumber) {
      case 6:
        return Toy.Type.TennisBall;
      case 12:
        return Toy.Type.Duck;
      case 18:
        return Toy.Type.Newspaper;
      case 24:
        return Toy.Type.Slippers;
      case 30:
        return Toy.Type.Stick;
      case 36:
        return Toy.Type.Teddy;
    }
    
    return null;
  }

}
