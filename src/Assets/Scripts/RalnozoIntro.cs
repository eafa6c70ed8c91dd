/*
 * Plays the intro GAF clip and fires click sounds on set frames. It moves to the Title Screen
 * scene on a tap, or 1.5 seconds after the clip is paused at frame 240. Update reacts only when
 * the frame number changes, so each cue sounds once even if a frame spans several Updates.
 * ContinueForward is guarded by the continuing flag, so a tap and the end coroutine together start
 * just one transition.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using GAF.Core;

public class RalnozoIntro : MonoBehaviour {
	private GAFMovieClip movieClip;
	/// <summary>
	/// Starts at 0 and is updated after each cue check. Cues fire only when the current frame
	/// differs from it.
	/// </summary>
	private int lastFrameNumber;
	private bool continuing;

	public void Start() {
		movieClip = GetComponent<GAFMovieClip>();
	}

	public void Update() {
		if (movieClip.isPlaying()) {
			int frameNumber = (int) movieClip.currentFrameNumber;
			if (frameNumber != lastFrameNumber) {
				CheckForAudioCue(frameNumber);
				lastFrameNumber = frameNumber;
			}

			if (Input.GetMouseButtonDown(0)) {
				ContinueForward();
			} else if (frameNumber >= 240) {
				movieClip.pause();
				StartCoroutine("EndBit");
			}
		}
	}

	IEnumerator EndBit() {
		yield return new WaitForSeconds(1.5f);
		ContinueForward();
	}

	void ContinueForward() {
		if (continuing) {
			return;
		}

		continuing = true;
		Transition.Go(() => { return SceneManager.LoadSceneAsync("Title Screen"); });
	}

	/// <summary>
	/// Matches exact frame numbers, so a cue plays only if Update observes that frame while the
	/// clip is playing. Frames 202 and 203 each play the same click.
	/// </summary>
	private void CheckForAudioCue(int frame) {
		if (frame == 46) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick1, 1);
		}
		if (frame == 65) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1);
		}
		if (frame == 75) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick3, 1);
		}
		if (frame == 85) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1);
		}
		if (frame == 104) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick1, 1);
		}
		if (frame == 114) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick3, 1);
		}
		if (frame == 135) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1);
		}
		if (frame == 156) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick1, 1);
		}
		if (frame == 167) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1);
		}
		if (frame == 176) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick3, 1);
		}
		if (frame == 194) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick1, 1);
		}
		if (frame == 202) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1);
		}
		if (frame == 203) {
			Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1);
		}
		if (frame == 215) {
			Global.Audio.PlaySfx(Global.Audio.sfxRalnozo, 1);
		}
	}
}
