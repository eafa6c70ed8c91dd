/*
 * Buttons on the level-complete popup that either continue to the next level or return to level
 * select through a transition.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelCompleteMenu : MonoBehaviour {

  public void OnClickContinue() {
    Transition.Go(Global.Data.NextLevel);
  }

  public void OnClickBackToMenu() {
    Transition.Go(() => { return SceneManager.LoadSceneAsync("Level Select"); }); 
  }
  
}
