/*
 * In-level HUD that finds its child menus and buttons in Start, shows the level number for three
 * seconds, and decides what happens when a level is won. StartAnimationToNextLevel records
 * progress, then either plays an unlock effect for a newly earned dog or toy or moves straight on
 * to the next level. The zoom, pause and restart buttons change settings or start transitions
 * through the shared Global data.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class IngameUI : MonoBehaviour {

  Level level;
  CogMenu cogMenu;
  LevelCompleteMenu levelCompleteMenu;

  DoghouseFont levelNumber;

  public LevelCompleteMenu LevelCompleteMenu {
    get { return levelCompleteMenu; }
  }

  Button zoomInButton;
  Button zoomOutButton;

  UnlockAnimation unlockAnimation;

  /// <summary>
  /// Guards StartAnimationToNextLevel so that repeated win signals record progress and animate only
  /// once.
  /// </summary>
  bool startedAnimationToNextLevel;

  void Start() {
    level = FindObjectOfType<Level>();

    levelNumber = transform.Find("Level Number").GetComponent<DoghouseFont>();
    levelNumber.text = "level " + Global.Data.levelNumber;
    levelNumber.Redraw(false);

    cogMenu = transform.Find("Cog Menu").GetComponent<CogMenu>();
    cogMenu.Hide();

    var menuObject = transform.Find("Level Complete Menu").gameObject;
    menuObject.SetActive(false);
    levelCompleteMenu = menuObject.GetComponent<LevelCompleteMenu>();

    zoomInButton = transform.Find("Zoom In").GetComponent<Button>();
    zoomOutButton = transform.Find("Zoom Out").GetComponent<Button>();
    UpdateZoomButtons();

    unlockAnimation = transform.Find("Unlock Effect").GetComponent<UnlockAnimation>();
    unlockAnimation.Init(this);

    StartCoroutine("HideLevelNumber");
  }

  public IEnumerator HideLevelNumber() {
    yield return new WaitForSeconds(3.0f);
    levelNumber.enabled = false;
  }

  public void StartAnimationToNextLevel() {
    if (startedAnimationToNextLevel) {
      return; // already started animation
    }

    startedAnimationToNextLevel = true;

    // Must run before NotifyLevelCompleted below: once completedLevels rises, the unlock checks
    // report true and the reward would be dropped. For example, a first clear of level 9 with
    // completedLevels 8 keeps the Chihuahua, while a replay with completedLevels 9 drops it.
    Dog.Type? dogUnlocked = Global.Data.DogUnlockedOnLevel(Global.Data.levelNumber);
    Toy.Type? toyUnlocked = Global.Data.ToyUnlockedOnLevel(Global.Data.levelNumber);

    // discount dog/toys already unlocked (to be safe)
    
    if (dogUnlocked != null && Global.Data.IsDogUnlocked((Dog.Type)dogUnlocked)) {
      dogUnlocked = null;
    }
    
    if (toyUnlocked != null && Global.Data.IsToyUnlocked((Toy.Type)toyUnlocked)) {
      toyUnlocked = null;
    }

    Global.Data.NotifyLevelCompleted(Global.Data.levelNumber);
    // Winning the final level also marks the game as finished with the currently chosen dog.
    if (Global.Data.levelNumber == DoghouseData.TotalLevels) {
      Global.Data.NotifyGameCompleted();
    }

    // Dog unlocks take precedence over toys, and neither unlock branch starts the level transition
    // here.
    if (dogUnlocked != null) {
      if (!unlockAnimation.gameObject.activeSelf) {
        unlockAnimation.gameObject.SetActive(true);
        unlockAnimation.Play((Dog.Type)dogUnlocked);
        
        var achievement = Achievements.AchievementForDog((Dog.Type)dogUnlocked);
        if (achievement != null) {
          Achievements.Report((Achievements.Type)achievement);
        }
      }
    } else if (toyUnlocked != null) {
      if (!unlockAnimation.gameObject.activeSelf) {
        unlockAnimation.gameObject.SetActive(true);
        unlockAnimation.Play((Toy.Type)toyUnlocked);
        
        var achievement = Achievements.AchievementForToy((Toy.Type)toyUnlocked);
        if (achievement != null) {
          Achievements.Report((Achievements.Type)achievement);
        }
      }
    } else {
      TransitionToNextLevel();
    }
  }

  public void TransitionToNextLevel() {
    Transition.Go(() => { return Global.Data.NextLevel(); });
  }

  public void OnClickPauseGame() {
    cogMenu.Show();
    Global.Audio.StopHoldingSfx();
  }

  public void OnClickRestartLevel() {
    // Captured at click time, so the lambda reloads this scene whenever it is invoked.
    var currentScene = SceneManager.GetActiveScene().buildIndex;
    Transition.Go(() => { return SceneManager.LoadSceneAsync(currentScene); });
  }

  public void OnClickZoomToggle() {
    Global.Data.alwaysZoomOut = !Global.Data.alwaysZoomOut;
    Global.Data.SaveData();

    UpdateZoomButtons();

    level.CameraTracking.ResetLastDraggedTime();
  }
  
  void UpdateZoomButtons() {
    // When always-zoomed-out is on, only the zoom-in button is shown; otherwise only the zoom-out
    // button is shown.
    var buttonToToggle = Global.Data.alwaysZoomOut ? zoomInButton : zoomOutButton;
    var buttonToHide = Global.Data.alwaysZoomOut ? zoomOutButton : zoomInButton;
    
    buttonToToggle.gameObject.SetActive(true);
    buttonToHide.gameObject.SetActive(false);
  }
  
  public bool IsPopupOpen() {
    return cogMenu.gameObject.activeSelf || levelCompleteMenu.gameObject.activeSelf;
  }
  
  public void SetMoveCount(int moves) {
  }
  
  /// <summary>
  /// True if the EventSystem raycast finds any UI element at the given screen position.
  /// </summary>
  public static bool IsTouchOver(Vector2 position) {
    var pointer = new PointerEventData(EventSystem.current);
    pointer.position = position;

    var raycastResults = new List<RaycastResult>();
    EventSystem.current.RaycastAll(pointer, raycastResults);

    return raycastResults.Count > 0;
  }
}
