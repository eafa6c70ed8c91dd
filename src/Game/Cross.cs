using UnityEngine;

public class Cross : MonoBehaviour {

	/// <summary>
	/// Cross animation, called on last frame of animation.
	/// </summary>
	public void Finished() {
		var level = GameObject.FindObjectOfType<Level>();
		level.DestroyCross();
	}
}
