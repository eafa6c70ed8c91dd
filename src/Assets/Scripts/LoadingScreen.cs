using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LoadingScreen : MonoBehaviour {
	void Start() {
		StartCoroutine("LoadNextScene");
	}

	IEnumerator LoadNextScene() {
		AsyncOperation async = SceneManager.LoadSceneAsync("Ralnozo Intro");
		// Loading finishes in the background, but the scene is held back until the transition
		// releases it.
		async.allowSceneActivation = false;

		// Ensure that the loading screen underbelly is properly loaded before starting the transition.
		yield return new WaitForSeconds(0.5f);

		// With activation held, progress stops at 0.9.
		while (async.progress < 0.9f) {
			yield return null;
		}

		Transition.Go(() => {
			async.allowSceneActivation = true;
			return async;
		});
	}
}
