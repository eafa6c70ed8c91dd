using System.Collections;
using UnityEngine;

public static class Transition {

  /// <summary>
  /// Set while a transition runs, so overlapping calls to Go are dropped.
  /// </summary>
  static Global runningOn;

  public static void Go(System.Func<AsyncOperation> loadScene) {
    if (runningOn != null) {
      return; // already under way
    }

    runningOn = Global.instance;
    runningOn.StartCoroutine(Run(loadScene));
  }

  static IEnumerator Run(System.Func<AsyncOperation> loadScene) {
    var level = Object.FindObjectOfType<Level>();
    if (level != null) {
      level.NotifyTransitioningAway();
    }

    Global.Audio.PlaySfx(Global.Audio.sfxTransitionOut, 1);

    // counted in frames, so that it also ends while the game is paused (Time.timeScale is 0)
    for (int i = 0; i < 30; i++) {
      yield return null;
    }

    var async = loadScene();
    while (async != null && !async.isDone) {
      yield return null;
    }

    // Cleared only after loading completes, so Go calls made during the load are ignored too.
    runningOn = null;

    // A null operation, such as PreviousLevel at level 1, skips the arrival sound.
    if (async != null) {
      Global.Audio.PlaySfx(Global.Audio.sfxTransitionIn, 1);
    }
  }

}
