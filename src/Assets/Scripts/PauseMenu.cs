/*
 * Pause-menu handlers. Continue hides the menu object, Restart reloads the active scene by build
 * index, and Back loads Level Select, each through Transition.Go.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour {
	public void OnClickContinue() {
		gameObject.SetActive(false);
	}

	public void OnClickRestart() {
		int currentScene = SceneManager.GetActiveScene().buildIndex;
		Transition.Go(() => { return SceneManager.LoadSceneAsync(currentScene); });
	}

	public void OnClickBackToMenu() {
		Transition.Go(() => { return SceneManager.LoadSceneAsync("Level Select"); });
	}
}
