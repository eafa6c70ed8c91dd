using UnityEngine;

/// <summary>
/// Target selection box that shows arrows and moves like a cursor.
/// </summary>
public class TargetBox : MonoBehaviour
{
	private SpriteRenderer box;
	private GameObject horz;
	private GameObject vert;
	private GameObject free;
	private GameObject turn;

	private void Awake()
	{
		box = transform.Find("Box").GetComponent<SpriteRenderer>();
		horz = transform.Find("Horz").gameObject;
		vert = transform.Find("Vert").gameObject;
		free = transform.Find("Free").gameObject;
		turn = transform.Find("Turn").gameObject;
	}

	/// <summary>
	/// Shows the specified box.
	/// </summary>
	/// <param name="x">Target x.</param>
	/// <param name="y">Target y.</param>
	/// <param name="minLocalX">Minimum value for local x.</param>
	/// <param name="maxLocalX">Maximum value for local x.</param>
	/// <param name="minLocalY">Minimum value for local y.</param>
	/// <param name="maxLocalY">Maximum value for local y.</param>
	/// <param name="horizontal">If set to <c>true</c> horizontal arrows are shown.</param>
	/// <param name="vertical">If set to <c>true</c> vertical arrows are shown.</param>
	/// <param name="rotate">If set to <c>true</c> the rotate arrow is shown.</param>
	public void Show(int x, int y, int minLocalX, int maxLocalX, int minLocalY, int maxLocalY, bool horizontal, bool vertical, bool rotate)
	{
		gameObject.SetActive(true);
		transform.position = new Vector2(x + 0.5f, y + 0.5f);
		box.transform.localPosition = new Vector2((maxLocalX + minLocalX) * 0.5f, (maxLocalY + minLocalY) * 0.5f);
		box.size = new Vector2(1.4f + maxLocalX - minLocalX, 1.4f + maxLocalY - minLocalY);

		Vector3 arrowPosition = new Vector3((maxLocalX + minLocalX) * 0.5f, maxLocalY + 0.7777778f);
		horz.transform.localPosition = arrowPosition;
		vert.transform.localPosition = arrowPosition;
		free.transform.localPosition = arrowPosition;
		horz.SetActive(horizontal && !vertical);
		vert.SetActive(!horizontal && vertical);
		free.SetActive(horizontal && vertical);
		turn.SetActive(rotate);
	}

	/// <summary>
	/// Moves the box while it's showing.
	/// </summary>
	/// <param name="x">Target x.</param>
	/// <param name="y">Target y.</param>
	public void Move(int x, int y)
	{
		transform.position = new Vector3(x + 0.5f, y + 0.5f, 0f);
	}

	/// <summary>
	/// Hides the target box.
	/// </summary>
	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
