using UnityEngine;

/// <summary>
/// Rain particle moving down.
/// </summary>
public class RainParticle : MonoBehaviour
{
	/// <summary>
	/// Initialises the position of the particle. Called by <see cref="Sky"/> on construction.
	/// </summary>
	public void Init()
	{
		transform.localPosition = new Vector3(Random.Range(-2f, 10f), Random.Range(0f, 5f), 0f);
	}

	/// <summary>
	/// Advances this instance by a frame. Called from <see cref="Sky"/>.
	/// </summary>
	public void Advance()
	{
		transform.localPosition += new Vector3(-0.08f, -0.08f, 0f);
		if (transform.localPosition.y < -0.5f) transform.localPosition = new Vector3(Random.Range(0f, 10f), 5f, 0f);
	}
}
