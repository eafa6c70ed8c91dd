/*
 * A toy that the player drags and that falls to the floor, on either the title or the level-select
 * screen depending on which Init is called. Advance starts or ends dragging from the mouse and
 * keeps the snap target on a dog: the nearest unlocked dog on the title screen, or the single dog
 * in level select. While no dog holds the toy, it either follows the mouse on a 1/45-unit grid or
 * falls under gravity, bouncing until slow enough to settle. Dogs read Settled, Dragging and
 * AtIndex to decide whether to take it.
 */
using UnityEngine;

public class TitleToy : MonoBehaviour {
	public TitleScreen titleScreen;
	public LevelSelect levelSelect;

	private Toy.Type type;
	private bool visible;
	private bool over;
	private bool dragging;
	private bool settled;
	private float velocityY;
	private int xSnapIndex;
	private float xSnapPosition;

	public bool Dragging {
		get { return dragging; }
	}

	public bool Settled {
		get { return settled; }
	}

	public int AtIndex {
		get { return xSnapIndex; }
	}

	public Toy.Type Type {
		get { return type; }
	}

	public void Init(TitleScreen titleScreen) {
		this.titleScreen = titleScreen;
		this.type = Global.Data.toyType;
		UpdateGraphic();
	}

	public void Init(LevelSelect levelSelect) {
		this.levelSelect = levelSelect;
		this.type = Global.Data.toyType;
		// Starts settled at index 0, so the level-select dog (index 0) holds it from the first
		// frame.
		this.settled = true;
		this.xSnapIndex = 0;
		this.xSnapPosition = 0;
		UpdateGraphic();
	}

	public void SetType(Toy.Type type) {
		this.type = type;
		UpdateGraphic();
	}

	private void UpdateGraphic() {
		string anim = Toy.AnimationName(type, false, false);
		GetComponent<Animator>().Play(anim, 0);
	}

	void OnMouseOver() {
		over = true;
	}

	void OnMouseExit() {
		over = false;
	}

	public void StartDragging() {
		dragging = true;
		visible = true;
		settled = false;
		UpdateGraphic();
	}

	public void EndDragging() {
		dragging = false;
		UpdateGraphic();

		// On the title screen the toy drifts to the nearest dog's x. In level select the target is
		// the toy's own x clamped 0.5 units inside the camera's half-width, and the dog walks
		// there.
		TitleDog nearestDog = (levelSelect != null) ? levelSelect.Dog : titleScreen.NearestDog(transform.position.x);
		xSnapPosition = nearestDog.transform.position.x;
		xSnapIndex = nearestDog.Index;
		if (levelSelect != null) {
			float border = Camera.main.orthographicSize * Camera.main.aspect - 0.5f;
			xSnapPosition = Mathf.Clamp(transform.position.x, -border, border);
			nearestDog.WalkToX(xSnapPosition);
		}
	}

	public float LimitY() {
		// Fixed floor height; the dragged toy cannot go below it, and the falling toy bounces on
		// it.
		return -1.7111111f;
	}

	public bool IsHeldByDog() {
		if (titleScreen != null) {
			foreach (TitleDog dog in titleScreen.Dogs) {
				if (dog.HoldingBone) {
					return true;
				}
			}
		} else if (levelSelect != null) {
			return levelSelect.Dog.HoldingBone;
		}
		return false;
	}

	public void Advance() {
		if (!dragging && Input.GetMouseButtonDown(0) && over) {
			StartDragging();
		} else if (dragging && !Input.GetMouseButton(0)) {
			EndDragging();
		}

		if (dragging) {
			TitleDog nearestDog = (levelSelect != null) ? levelSelect.Dog : titleScreen.NearestDog(transform.position.x);
			xSnapPosition = nearestDog.transform.position.x;
			xSnapIndex = nearestDog.Index;
		}

		// While a dog holds the toy, that dog's LateAdvance positions it, so movement here is
		// skipped.
		if (!IsHeldByDog()) {
			settled = false;

			float limitY = LimitY();
			if (dragging) {
				Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				if (mousePosition.y < limitY) {
					mousePosition.y = limitY;
				}
				const int PIXELS_PER_UNIT = 45;
				// Floors to a 1/45-unit grid. For example, x 1.234 becomes 55.53, then 55, then
				// 1.2222.
				mousePosition.x = Mathf.Floor(mousePosition.x * PIXELS_PER_UNIT) / PIXELS_PER_UNIT;
				mousePosition.y = Mathf.Floor(mousePosition.y * PIXELS_PER_UNIT) / PIXELS_PER_UNIT;
				mousePosition.z = transform.position.z;
				transform.position = mousePosition;
			} else if (visible) {
				// velocityY is positive downward and grows by 0.018 each frame; x eases 20% of the
				// way to the snap x each frame.
				velocityY += 0.018f;
				Vector3 position = transform.position;
				position.x = Mathf.Lerp(position.x, xSnapPosition, 0.2f);
				position.y -= velocityY;
				if (position.y < limitY) {
					position.y = limitY;
					// The bounce reverses and scales the speed. Below 0.02 the toy settles
					// instead. Landing volume is speed/0.4 clamped to 0..1, so a speed of 0.2
					// plays at 0.5.
					float restitution = velocityY * -Toy.RestitutionForToy(type);
					if (Mathf.Abs(velocityY) < 0.02f) {
						settled = true;
						velocityY = 0;
					} else {
						float volume = Mathf.Clamp01(velocityY / 0.4f);
						Global.Audio.PlaySfx(Toy.LandSfxForToy(type), volume);
						velocityY = restitution;
					}
				}
				transform.position = position;
			}
		}
	}
}
