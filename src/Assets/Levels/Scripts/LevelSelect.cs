/*
 * Runs the level-select screen: a horizontally scrolling strip of level buttons, plus the dog and
 * toy objects found by name. Only LEVEL_BUTTONS button objects exist; Start clones the scene's
 * "Level" button to fill that pool. Each Update either adds drag momentum to scrollX or eases it
 * toward the selected slot, then reassigns and repositions the pooled buttons for the levels
 * around the view. Tapping the already-selected button saves that level and loads the Game scene,
 * while tapping another button or an arrow sets forceSelection so the strip sweeps there. The dog
 * and toy are advanced from this class's Update and LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class LevelSelect : MonoBehaviour {
	/// <summary>
	/// Read from DoghouseData.TotalLevels once, at type initialization; the scroll limits and
	/// selection clamps use it.
	/// </summary>
	public static int LEVELS = DoghouseData.TotalLevels;
	public static int LEVEL_BUTTONS = 5;
	/// <summary>
	/// World distance between adjacent level slots. Level n sits at x = (n-1)*SPACING + scrollX, so
	/// centring zero-based index s needs scrollX = -SPACING*s.
	/// </summary>
	public static float SPACING = 2.2f;

	public Sprite[] levelSprites;
	public Sprite[] pictureFrames;
	public Sprite pictureFrameLocked;

	/// <summary>
	/// Holds the previous frame's mouse position only while dragging. Null on the first drag frame
	/// means no delta is applied, so the strip does not jump.
	/// </summary>
	private Vector2? lastMouse = null;
	private float scrollSpeed = 0;
	private float scrollX;
	private GameObject scroller;
	private bool dragging;
	/// <summary>
	/// Zero-based level index, whereas Global.Data.levelNumber and button level numbers are
	/// one-based.
	/// </summary>
	private int selection;
	private int? forceSelection;
	/// <summary>
	/// Starts at -1 so the first UpdateVisibleButtons call sees a change and runs Setup on every
	/// button.
	/// </summary>
	private int firstLevelButtonLevelNumber = -1;
	private TitleDog dog;
	private TitleToy toy;
	private List<LevelSelectButton> levelButtons;

	public TitleDog Dog {
		get { return dog; }
	}

	public TitleToy Toy {
		get { return toy; }
	}

	void Start() {
		Global.Audio.PlayMusic(Global.Audio.titleMusic);

		CogMenu cogMenu = transform.Find("Cog Menu").GetComponent<CogMenu>();
		cogMenu.Hide();

		scroller = GameObject.Find("Level Scroller");

		levelButtons = new List<LevelSelectButton>();

		Transform firstButtonTrans = scroller.transform.Find("Level");
		levelButtons.Add(firstButtonTrans.gameObject.GetComponent<LevelSelectButton>());

		// Numbering starts at 2 because the scene's own button is the first pool entry. Clones
		// share its parent.
		for (int levelNumber = 2; levelNumber <= LEVEL_BUTTONS; levelNumber++) {
			GameObject button = Object.Instantiate(firstButtonTrans.gameObject, firstButtonTrans.parent);
			button.name = "Level Button " + levelNumber;
			levelButtons.Add(button.GetComponent<LevelSelectButton>());
		}

		selection = Global.Data.levelNumber - 1;
		scrollX = -SPACING * selection;

		toy = GameObject.Find("toy").GetComponent<TitleToy>();
		toy.Init(this);
		dog = GameObject.Find("dog").GetComponent<TitleDog>();
		dog.Init(this);

		// Runs Update once here so that buttons, dog and toy are positioned during Start.
		Update();
	}

	void Update() {
		Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);

		if (!Input.GetMouseButton(0)) {
			dragging = false;
		}

		Vector2? mouse2 = dragging ? (Vector2) mouse : (Vector2?) null;

		if (mouse2 != null && lastMouse != null) {
			float deltaMouseX = mouse2.Value.x - lastMouse.Value.x;
			// Blends half the old speed with half the mouse delta, which smooths jitter and leaves
			// momentum after release. For example, speed 0.4 and delta 0.2 give 0.3.
			scrollSpeed = scrollSpeed * 0.5f + deltaMouseX * 0.5f;
			scrollX += scrollSpeed;
			forceSelection = null;
		} else {
			selection = (forceSelection != null) ? forceSelection.Value : CurrentlySelectedLevelNumber();
			float targetScrollX = selection * -SPACING;
			float sweep = 0.01f;
			// Overscrolled past the first slot (scrollX > 0) or past the last slot while still
			// moving outward: speed is capped at ±0.5 and the pull is five times stronger.
			if ((scrollX > 0 && scrollSpeed > 0) 
			 || (scrollX < -(LEVELS-1) * SPACING && scrollSpeed < 0)) {
				if (Mathf.Abs(scrollSpeed) > 0.5f) {
					scrollSpeed = (scrollSpeed > 0) ? 0.5f : -0.5f;
				}
				sweep *= 5;
			}
			scrollSpeed += Util.DeceleratingSweep(scrollX, targetScrollX, scrollSpeed, sweep);
			scrollX += scrollSpeed;
		}

		UpdateVisibleButtons();

		lastMouse = mouse2;

		dog.Advance();
		toy.Advance();
	}

	private int CurrentlySelectedLevelNumber() {
		// Rounds to the nearest slot and clamps it to 0..LEVELS-1. With SPACING 2.2, scrollX -5.0
		// gives 2.27, which rounds to 2.
		int selection = Mathf.RoundToInt(scrollX / -SPACING);
		if (selection < 0) {
			selection = 0;
		}
		if (selection > LEVELS - 1) {
			selection = LEVELS - 1;
		}
		return selection;
	}

	void LateUpdate() {
		dog.LateAdvance();
	}

	public void OnStartDragScroller() {
		dragging = true;
	}

	private void OnClickButton(int levelNumber) {
		if (levelNumber == selection + 1) {
			// The level number is stored and saved only inside the transition callback, when the
			// scene load starts.
			Transition.Go(() => {
				Global.Data.levelNumber = levelNumber;
				Global.Data.SaveData();
				return SceneManager.LoadSceneAsync("Game");
			});
		} else {
			forceSelection = levelNumber - 1;
		}
	}

	public void OnClickLeft() {
		// Steps from the rounded current position, not from the pending forceSelection, so a click
		// during a sweep counts from where the strip is now.
		forceSelection = CurrentlySelectedLevelNumber() - 1;
		if (forceSelection < 0) {
			forceSelection = 0;
		}
	}

	public void OnClickRight() {
		forceSelection = CurrentlySelectedLevelNumber() + 1;
		if (forceSelection >= LEVELS) {
			forceSelection = LEVELS - 1;
		}
	}

	private void UpdateVisibleButtons() {
		// First level of the visible window, clamped to 1..LEVELS-LEVEL_BUTTONS+1.
		int leftOffscreenLevelsOnPerfectPage = Mathf.FloorToInt((scrollX+0.5f) / -SPACING);
		if (leftOffscreenLevelsOnPerfectPage < 1) {
			leftOffscreenLevelsOnPerfectPage = 1;
		}
		if (leftOffscreenLevelsOnPerfectPage > LEVELS - LEVEL_BUTTONS + 1) {
			leftOffscreenLevelsOnPerfectPage = LEVELS - LEVEL_BUTTONS + 1;
		}
		bool updateAllPositions = firstLevelButtonLevelNumber != leftOffscreenLevelsOnPerfectPage;
		firstLevelButtonLevelNumber = leftOffscreenLevelsOnPerfectPage;
		for (int i = 0; i < LEVEL_BUTTONS; i++) {
			// Button i always shows a level whose (level-1) % LEVEL_BUTTONS equals i, so a shift
			// changes only the buttons that wrap. With 5 buttons and first level 3, buttons 0..4
			// get levels 6, 7, 3, 4, 5.
			int buttonIndex = firstLevelButtonLevelNumber - 1 + (LEVEL_BUTTONS-1-i);
			buttonIndex = (buttonIndex / LEVEL_BUTTONS) * LEVEL_BUTTONS;
			int levelNumber = 1 + i + buttonIndex;
			LevelSelectButton levelButton = levelButtons[i];
			// Setup runs only when the window shifts, but position is set every frame.
			if (updateAllPositions) {
				levelButton.Setup(this, levelNumber, pictureFrames[(levelNumber-1) % 5], pictureFrameLocked, levelSprites[levelNumber-1], OnClickButton);
			}
			RectTransform rect = levelButton.GetComponent<RectTransform>();
			// While the button is dragged it sits at y -0.1; otherwise y comes from its failed-tap
			// offset.
			rect.position = new Vector3((levelNumber - 1) * SPACING + scrollX, levelButton.Dragging ? -0.1f : levelButton.OffsetFromFailedTap(), rect.position.z);
		}
	}

	public void OnClickBack() {
		Transition.Go(() => { return SceneManager.LoadSceneAsync("Title Screen"); });
	}

	public void OnClickCredits() {
		Transition.Go(() => { return SceneManager.LoadSceneAsync("Credits"); });
	}
}
