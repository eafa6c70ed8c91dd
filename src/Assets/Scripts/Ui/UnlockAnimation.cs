/*
 * Plays the reward shown when a level unlocks a dog or a toy. It shows only the matching child,
 * sets its animation, then plays a drum roll and a gong before swapping itself for the
 * level-complete menu. Init must run first: it stores the UI whose menu the effect opens, and it
 * hides this object.
 */
using System.Collections;
using UnityEngine;

public class UnlockAnimation : MonoBehaviour {

  IngameUI ingameUI;

  public void Init(IngameUI ingameUI) {
    this.ingameUI = ingameUI;
    gameObject.SetActive(false);
  }

  public void Play(Dog.Type dogType) {
    transform.Find("Toy").gameObject.SetActive(false);
    var dog = transform.Find("Dog");
    dog.gameObject.SetActive(true);

    var animator = dog.GetComponent<Animator>();
    animator.runtimeAnimatorController = Global.Sprites.AnimatorControllerForDogType(dogType);
    animator.Play("Excited");

    StartCoroutine(PlayEffect());
  }

  public void Play(Toy.Type toyType) {
    transform.Find("Dog").gameObject.SetActive(false);
    var toy = transform.Find("Toy");
    toy.gameObject.SetActive(true);

    toy.GetComponent<Animator>().Play(Toy.AnimationName(toyType, true), 0);

    StartCoroutine(PlayEffect());
  }

  IEnumerator PlayEffect() {
    Global.Audio.PlaySfx(Global.Audio.sfxDrumRoll, 1);
    // About 3.5 seconds pass in all before the menu appears.
    yield return new WaitForSeconds(2.0f);

    Global.Audio.PlaySfx(Global.Audio.sfxGong, 1);
    yield return new WaitForSeconds(1.5f);

    ingameUI.LevelCompleteMenu.gameObject.SetActive(true);
    gameObject.SetActive(false);
  }

}
