/*
 * Persistent singleton that owns the shared data, audio and sprite helpers and exposes them
 * through static properties. The first instance survives scene loads, and any later copy destroys
 * itself in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Global : MonoBehaviour {

  public static Global instance;
  
  /// <summary>
  /// Reading any of these properties before the first Awake throws NullReferenceException, because
  /// instance is still null.
  /// </summary>
  public static DoghouseAudio Audio {
    get {
      return instance.doghouseAudio;
    }
  }
  
  public static DoghouseData Data {
    get {
      return instance.doghouseData;
    }
  }
  
  public static DoghouseSprites Sprites {
    get {
      return instance.doghouseSprites;
    }
  }

  DoghouseAudio doghouseAudio;
  DoghouseData doghouseData;
  DoghouseSprites doghouseSprites;
  
  void Awake() {
    if (instance != null) {
      Destroy(gameObject);
      return;
    }
    
    instance = this;

    DontDestroyOnLoad(gameObject);
    
    Application.targetFrameRate = 60;
    Input.multiTouchEnabled = false;

    doghouseData = new DoghouseData();
   
    doghouseAudio = transform.Find("Doghouse Audio Source").GetComponent<DoghouseAudio>();
    doghouseSprites = GetComponent<DoghouseSprites>();
  }

}
