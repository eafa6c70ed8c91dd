/*
 * Title screen where the player cycles toys with arrows, drags the toy, and drops it on an
 * unlocked dog. Start sets up the shared TitleToy and seven TitleDogs found by name, giving each
 * dog its slot index. Every Update advances all dogs, then the toy; LateUpdate lets each dog place
 * its head and any held toy. A dog that holds the toy long enough calls NextScreen, which stores
 * the chosen toy type and loads Level Select once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour {
	private TitleDog[] dogs;
	private TitleToy toy;
	private GameObject toyButton;
	private bool movedToNextScreen;
	private Toy.Type selectedToy;

	public TitleDog[] Dogs {
		get { return dogs; }
	}

	public TitleToy Toy {
		get { return toy; }
	}

	void Start() {
		SocialManager.Init();

		CogMenu cogMenu = transform.Find("Cog Menu").GetComponent<CogMenu>();
		cogMenu.Hide();

		toy = GameObject.Find("toy").GetComponent<TitleToy>();
		toy.Init(this);
		// Slots 0..6 are filled from dog1..dog7, and each dog's Init index is its slot, which
		// fixes its type.
		dogs = new TitleDog[DoghouseData.TotalDogs];
		dogs[0] = GameObject.Find("dog1").GetComponent<TitleDog>();
		dogs[1] = GameObject.Find("dog2").GetComponent<TitleDog>();
		dogs[2] = GameObject.Find("dog3").GetComponent<TitleDog>();
		dogs[3] = GameObject.Find("dog4").GetComponent<TitleDog>();
		dogs[4] = GameObject.Find("dog5").GetComponent<TitleDog>();
		dogs[5] = GameObject.Find("dog6").GetComponent<TitleDog>();
		dogs[6] = GameObject.Find("dog7").GetComponent<TitleDog>();
		for (int i = 0; i < dogs.Length; i++) {
			dogs[i].Init(this, i);
		}

		toyButton = transform.Find("Toy").gameObject;
		selectedToy = Global.Data.toyType;
		UpdateToyGraphic();

		Global.Data.LoadData();

		Global.Audio.PlayMusic(Global.Audio.titleMusic);
	}

	private void UpdateToyGraphic() {
		bool locked = !Global.Data.IsToyUnlocked(selectedToy);
		// The global:: prefix reaches the Toy type, because the Toy property of this class hides
		// that name.
		string anim = global::Toy.AnimationName(selectedToy, false, locked);
		Animator bone = toyButton.transform.Find("Bone").GetComponent<Animator>();
		bone.Play(anim, 0);
		bone.Play("ToySelectWiggle", bone.GetLayerIndex("Wiggle"), 0);
	}

	public void OnClickLeft() {
		// Enum arithmetic with wraparound: stepping below 0 goes to Teddy, and reaching TotalToys
		// goes back to Bone.
		selectedToy -= 1;
		if (selectedToy < 0) {
			selectedToy = global::Toy.Type.Teddy;
		}
		UpdateToyGraphic();
	}

	public void OnClickRight() {
		selectedToy += 1;
		if (selectedToy >= (global::Toy.Type)DoghouseData.TotalToys) {
			selectedToy = global::Toy.Type.Bone;
		}
		UpdateToyGraphic();
	}

	public void OnPointerDownToy() {
		// A locked toy ignores the press; an unlocked one raises the canvas, takes the selected
		// type and begins dragging.
		if (!Global.Data.IsToyUnlocked(selectedToy)) {
			return;
		}

		GameObject.Find("Canvas").GetComponent<Animator>().Play("Canvas_Raise", 0);
		toy.SetType(selectedToy);
		toy.StartDragging();
	}

	/// <summary>
	/// Returns the unlocked dog with the smallest horizontal distance to x, or null if none are
	/// unlocked. On a tie the earlier dog wins because equal distances are skipped.
	/// </summary>
	public TitleDog NearestDog(float x) {
		float closestDistance = float.PositiveInfinity;
		TitleDog closestDog = null;
		foreach (TitleDog dog in dogs) {
			if (!dog.Unlocked) {
				continue;
			}
			float distance = Mathf.Abs(dog.transform.position.x - x);
			if (distance >= closestDistance) {
				continue;
			}
			closestDistance = distance;
			closestDog = dog;
		}
		return closestDog;
	}

	void Update() {
		// Dogs run before the toy, so they read the toy state left by the previous frame.
		foreach (TitleDog dog in dogs) {
			dog.Advance();
		}
		toy.Advance();
	}

	void LateUpdate() {
		foreach (TitleDog dog in dogs) {
			dog.LateAdvance();
		}
	}

	public void NextScreen() {
		// Required because a holding TitleDog calls this every frame once its timer passes the
		// threshold.
		if (movedToNextScreen) {
			return;
		}

		movedToNextScreen = true;
		Global.Data.toyType = selectedToy;
		Transition.Go(() => { return SceneManager.LoadSceneAsync("Level Select"); });
	}
}
