/*
 * Final screen that shows one randomly chosen backdrop scaled to the camera width and lines up,
 * centred, only the dogs the game has been finished with.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndScreen : MonoBehaviour {

  public void Start() {
    SetupBackground();
    SetupDogs();
  }

  void SetupBackground() {
    var backgrounds = new Transform[]{
      GameObject.Find("night").transform,
      GameObject.Find("rain").transform,
      GameObject.Find("sunset").transform,
    };

    // The integer upper bound is exclusive, so the index is 0, 1 or 2.
    var activeBackground = backgrounds[Random.Range(0, 3)];

    foreach (var background in backgrounds) {
      if (background == activeBackground) {
        var height = Camera.main.orthographicSize * 2;
        var width = height * Camera.main.aspect;
        var widthPerCell = 6.311111f;
        // Scale that stretches a backdrop widthPerCell units wide to the full camera width.
        var scale = width / widthPerCell;

        background.position = new Vector3(Camera.main.transform.position.x - width / 2, Camera.main.transform.position.y - height / 2, 0);
        background.localScale = new Vector3(scale, scale, 1);
      } else {
        background.gameObject.SetActive(false);
      }
    }
  }
  
  void SetupDogs() {
    var dogs = new List<TitleDog>(){
      GameObject.Find("dog1").GetComponent<TitleDog>(),
      GameObject.Find("dog2").GetComponent<TitleDog>(),
      GameObject.Find("dog3").GetComponent<TitleDog>(),
      GameObject.Find("dog4").GetComponent<TitleDog>(),
      GameObject.Find("dog5").GetComponent<TitleDog>(),
      GameObject.Find("dog6").GetComponent<TitleDog>(),
      GameObject.Find("dog7").GetComponent<TitleDog>(),
    };
    
    for (var i = 0; i < dogs.Count; i++) {
      dogs[i].Init(this, i);
    }
    
    // Iterates over a copy, because removing from the list being enumerated would throw.
    foreach (var dog in new List<TitleDog>(dogs)) {
      if (!Global.Data.WasGameCompletedWithDog(dog.Type)) {
        Destroy(dog.gameObject);
        dogs.Remove(dog);
      }
    }
    
    var scale = 1f;
    // With more than five dogs, the spacing shrinks from 1 to 0.7.
    if (dogs.Count > 5) {
      scale = 0.7f;
    }
    
    for (var i = 0; i < dogs.Count; i++) {
      var pos = dogs[i].transform.position;
      // Centres the row on x 0. Three dogs at spacing 1 sit at -1, 0 and 1; seven dogs at 0.7 span
      // -2.1 to 2.1.
      pos.x = i * scale - (dogs.Count - 1) * scale * 0.5f;
      dogs[i].transform.position = pos;
    }
  }

  public void OnClickBack() {
    Transition.Go(() => { return SceneManager.LoadSceneAsync("Title Screen"); });
  }
}
