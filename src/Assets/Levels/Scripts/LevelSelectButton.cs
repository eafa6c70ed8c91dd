/*
 * A level-select tile that shows itself as unlocked or locked and tells a tap apart from a scroll
 * drag. Setup picks the sprites from the completed-level count. A press on an unlocked tile is
 * then tracked each frame in world units, and the callback fires only if the press is released
 * within 0.1 of movement. A press on a locked tile restarts a frame counter, which
 * OffsetFromFailedTap turns into a fading shake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class LevelSelectButton : MonoBehaviour, IPointerDownHandler {
	private LevelSelect levelSelect;
	private bool buttonEnabled = true;
	private bool dragging;
	private Vector2 lastMousePosition;
	private float mouseMovedAmount;
	private int levelNumber;
	/// <summary>
	/// Starts high so that no shake shows until a failed tap resets it.
	/// </summary>
	private int timeSinceFailedTap = 10000;
	private Action<int> callback;

	public bool Dragging {
		get { return dragging; }
	}

	public void Setup(LevelSelect levelSelect, int levelNumber, Sprite frameSprite, Sprite disabledSprite, Sprite levelSprite, Action<int> callback) {
 		this.levelSelect = levelSelect;
		this.levelNumber = levelNumber;
		this.callback = callback;

		Image frame = transform.Find("Frame").GetComponent<Image>();
		DoghouseFont number = transform.Find("Number").GetComponent<DoghouseFont>();
		Image pic = transform.Find("Pic").GetComponent<Image>();

		// With 3 levels completed, levels 1 to 4 are unlocked.
		buttonEnabled = Global.Data.completedLevels + 1 >= levelNumber;

		if (buttonEnabled) {
			number.text = levelNumber.ToString();
			number.visible = true;
			number.Redraw();

			frame.sprite = frameSprite;
			frame.SetNativeSize();

			pic.sprite = levelSprite;
			pic.enabled = true;
		} else {
			number.visible = false;
			number.Redraw();

			frame.sprite = disabledSprite;
			frame.SetNativeSize();

			pic.enabled = false;
		}
	}

	public void OnPointerDown(PointerEventData pointerEventData) {
		if (buttonEnabled) {
			dragging = true;
			lastMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			mouseMovedAmount = 0;
		} else {
			timeSinceFailedTap = 0;
		}
		levelSelect.OnStartDragScroller();
	}

	void Update() {
		if (dragging) {
			Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector2 mousePosition = new Vector2(mouse.x, mouse.y);
			Vector2 delta = mousePosition - lastMousePosition;
			mouseMovedAmount += delta.magnitude;
			// Movement past 0.1 ends tracking as a drag, with no callback.
			if (!Input.GetMouseButton(0) || mouseMovedAmount > 0.1) {
				if (mouseMovedAmount <= 0.1) {
					callback(levelNumber);
				}
				dragging = false;
			}
			lastMousePosition = mousePosition;
		}
		timeSinceFailedTap++;
	}

	public float OffsetFromFailedTap() {
		// The offset is 0.04 at frame 0 and 0 at frame 15, and any later frame returns 0.
		float offset = (1 - (timeSinceFailedTap / 15f)) * 0.04f;
		if (offset >= 0) {
			// The sign flips every 3 frames.
			if (timeSinceFailedTap % 6 < 3) {
				offset *= -1;
			}
			return offset;
		} else {
			return 0;
		}
	}
}
