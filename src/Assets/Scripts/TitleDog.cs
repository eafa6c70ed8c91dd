/*
 * Drives one dog sprite; which Init is called decides whether it serves the title, level-select or
 * end screen. TitleScreen and LevelSelect call Advance each Update and LateAdvance each
 * LateUpdate. Advance walks the dog toward a target x and derives from the shared TitleToy whether
 * this dog holds the toy or is looking up at it being dragged, switching animator states only on
 * those transitions. LateAdvance then syncs a separate head animator to the body's normalized time
 * and pins the toy at the bone offset. On the title screen, holding the toy for 80 frames saves
 * this dog's type and calls NextScreen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleDog : MonoBehaviour {
	private TitleScreen titleScreen;
	private LevelSelect levelSelect;
	private TitleToy toy;
	/// <summary>
	/// Compared with toy.AtIndex to decide whether this dog is the one the toy snapped to. In level
	/// select it stays 0, which matches the toy's initial snap index of 0.
	/// </summary>
	private int index;
	private Dog.Type type;
	private bool unlocked;
	private bool holdingBone;
	private int holdingBoneTime;
	private bool lookingUp;
	private bool walking;
	private bool barked;
	private float walkingToX;
	private Animator animator;
	private Animator headAnimator;
	private SpriteRenderer headSpriteRenderer;

	public int Index {
		get { return index; }
	}

	public Dog.Type Type {
		get { return type; }
	}

	public bool Unlocked {
		get { return unlocked; }
	}

	public bool HoldingBone {
		get { return holdingBone; }
	}

	/// <summary>
	/// Indices 0..6 map to dog types in title-screen order, which differs from the EndScreen
	/// overload. A locked dog plays Idle_Locked, and Advance returns at once for it.
	/// </summary>
	public void Init(TitleScreen titleScreen, int index) {
		this.titleScreen = titleScreen;
		this.toy = titleScreen.Toy;
		if (index == 0) type = Dog.Type.SaintBernard;
		if (index == 1) type = Dog.Type.Pug;
		if (index == 2) type = Dog.Type.Doggo;
		if (index == 3) type = Dog.Type.Original;
		if (index == 4) type = Dog.Type.Dobermann;
		if (index == 5) type = Dog.Type.Poodle;
		if (index == 6) type = Dog.Type.Chihuahua;
		this.index = index;
		this.unlocked = Global.Data.IsDogUnlocked(type);
		this.animator = GetComponent<Animator>();
		this.headAnimator = transform.Find("head").GetComponent<Animator>();
		this.headSpriteRenderer = transform.Find("head").GetComponent<SpriteRenderer>();
		if (unlocked) {
			animator.Play("Holding_Bone_Loop");
		} else {
			animator.Play("Idle_Locked");
		}
	}

	/// <summary>
	/// Always unlocked and already holding; the type comes from the saved dogType, and both
	/// animators get that type's controller so body and head match.
	/// </summary>
	public void Init(LevelSelect levelSelect) {
		this.levelSelect = levelSelect;
		this.unlocked = true;
		this.animator = GetComponent<Animator>();
		this.headAnimator = transform.Find("head").GetComponent<Animator>();
		this.headSpriteRenderer = transform.Find("head").GetComponent<SpriteRenderer>();
		this.toy = this.levelSelect.Toy;
		this.holdingBone = true;

		this.type = Global.Data.dogType;
		RuntimeAnimatorController lookAndFeel = Global.Sprites.AnimatorControllerForDogType(type);
		animator.runtimeAnimatorController = lookAndFeel;
		headAnimator.runtimeAnimatorController = lookAndFeel;

		animator.Play("Holding_Bone_Loop");
	}

	/// <summary>
	/// Sets only the type, the walking animation and a hidden head. Unlocked stays false, so
	/// Advance does nothing for this dog.
	/// </summary>
	public void Init(EndScreen endScreen, int index) {
		if (index == 0) type = Dog.Type.SaintBernard;
		if (index == 1) type = Dog.Type.Original;
		if (index == 2) type = Dog.Type.Doggo;
		if (index == 3) type = Dog.Type.Pug;
		if (index == 4) type = Dog.Type.Dobermann;
		if (index == 5) type = Dog.Type.Poodle;
		if (index == 6) type = Dog.Type.Chihuahua;
		this.animator = GetComponent<Animator>();
		this.animator.Play("Walking");
		this.headSpriteRenderer = transform.Find("head").GetComponent<SpriteRenderer>();
		this.headSpriteRenderer.enabled = false;
	}

	public void WalkToX(float x) {
		walking = true;
		walkingToX = x;
		animator.Play("Walking");
	}

	public void Advance() {
		if (!unlocked) {
			return;
		}

		Vector3 position = transform.position;
		// Scale is rebuilt each frame at 2, flipped on x only while walking left.
		Vector3 scale = new Vector3(2, 2, 1);

		if (walking) {
			position.x = Util.Slide(position.x, walkingToX, 0.05f);
			// Within 0.01 units the dog snaps to the target, stops walking and returns to the
			// holding loop.
			if (Mathf.Abs(position.x - walkingToX) < 0.01f) {
				position.x = walkingToX;
				walking = false;
				animator.Play("Holding_Bone_Loop");
			}
			if (walkingToX < position.x) {
				scale.x *= -1;
			}
		}

		transform.position = position;
		transform.localScale = scale;

		bool wasHoldingBone = holdingBone;
		// Holding requires the toy to be settled, not dragged, and snapped to this dog's index;
		// walking always clears it.
		holdingBone = unlocked && !walking && toy.Settled && !toy.Dragging && toy.AtIndex == index;

		bool wasLookingUp = lookingUp;
		// Looks up only while the toy is being dragged, is snapped to this dog, and is within 1.5
		// units horizontally.
		lookingUp = !walking && !holdingBone && toy.Dragging && toy.AtIndex == index && Mathf.Abs(toy.transform.position.x - transform.position.x) < 1.5f;

		// Animations change only on transitions; while walking, the Walking state set by WalkToX
		// is left alone.
		if (walking) {

		} else if (holdingBone && !wasHoldingBone) {
			animator.Play("Holding_Bone_Intro");
		} else if (lookingUp && !wasLookingUp) {
			animator.Play("Look_Up");
		} else if (!lookingUp && wasLookingUp) {
			animator.Play("Holding_Bone_Loop");
		}

		if (holdingBone) {
			holdingBoneTime++;
			// Counts Advance calls while holding. After 80 the bark plays once, guarded by barked,
			// but type, save and NextScreen repeat each frame; NextScreen's own flag makes the
			// scene load happen once.
			if (titleScreen != null && holdingBoneTime >= 80) {
				if (!barked) {
					barked = true;
					Global.Audio.PlaySfx(Dog.BarkForDog(type), 1);
				}
				Global.Data.dogType = type;
				Global.Data.SaveData();
				titleScreen.NextScreen();
			}
		} else {
			holdingBoneTime = 0;
		}
	}

	public void LateAdvance() {
		AnimatorStateInfo animatorState = animator.GetCurrentAnimatorStateInfo(0);
		// Because the head is a child of the dog, it will inherit the dog's sprite sheet.
		// To prevent this, we update the head with its own animator, to play its own animations.
		// We copy the time of the dog animation to keep in sync.
		if (holdingBone && animatorState.IsName("Holding_Bone_Intro")) {
			headAnimator.Play("Holding_Bone_Head_Intro", 0, animatorState.normalizedTime);
			headAnimator.Update(Time.deltaTime);
			headSpriteRenderer.enabled = true;
		} else if (holdingBone && animatorState.IsName("Holding_Bone_Loop")) {
			headAnimator.Play("Holding_Bone_Head_Loop", 0, animatorState.normalizedTime);
			headAnimator.Update(Time.deltaTime);
			headSpriteRenderer.enabled = true;
		} else {
			headSpriteRenderer.enabled = false;
		}

		if (holdingBone) {
			// The bone offset follows the body animation's phase. It is doubled in line with the
			// scale of 2 set in Advance.
			Vector3 offset = Toy.BoneOffsetTrackingDogAnimation(type, toy.Type, animatorState.IsName("Holding_Bone_Intro"), animatorState.normalizedTime);
			toy.transform.position = transform.position + offset * 2;
		}
	}
}
