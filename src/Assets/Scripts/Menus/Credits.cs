/*
 * Settings screen whose buttons flip the saved sound-effect and music flags and show each flag's
 * state as button text. Each toggle saves immediately and relabels both buttons; the music toggle
 * also starts or stops the title track.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Credits : MonoBehaviour {

  void Start() {
    Global.Audio.PlayMusic(Global.Audio.titleMusic);
    
    UpdateButtonStates();
  }
  
  public void OnClickBack() {
    Transition.Go(() => { return SceneManager.LoadSceneAsync("Level Select"); });
  }
  
  /// <summary>
  /// Looks up the buttons and their Text children by name on every call.
  /// </summary>
  void UpdateButtonStates() {
    var sfxButton = transform.Find("Sfx Toggle").GetComponent<Button>();
    var musicButton = transform.Find("Music Toggle").GetComponent<Button>();
    
    var sfxText = sfxButton.transform.Find("Text").GetComponent<Text>();
    var musicText = musicButton.transform.Find("Text").GetComponent<Text>();
    
    sfxText.text = Global.Data.sfxEnabled ? "sfx enabled" : "sfx disabled";
    musicText.text = Global.Data.musicEnabled ? "music enabled" : "music disabled";
  }
  
  public void OnClickSfxToggle() {
    Global.Data.sfxEnabled = !Global.Data.sfxEnabled;
    Global.Data.SaveData();
    
    UpdateButtonStates();
  }

  public void OnClickMusicToggle() {
    Global.Data.musicEnabled = !Global.Data.musicEnabled;
    Global.Data.SaveData();
    
    UpdateButtonStates();
    
    if (Global.Data.musicEnabled) {
      Global.Audio.PlayMusic(Global.Audio.titleMusic);
    } else {
      Global.Audio.StopMusic();
    }
  }
}
