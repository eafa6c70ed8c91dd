/*
 * In-game pause menu with music and sound toggles, store and achievement links, and an endlessly
 * scrolling credits roll. Start clones two text templates into one positioned line per credit,
 * then destroys the templates. Update slides every line up a quarter unit per frame and fades
 * lines near the edges of the visible band. Show must run before the toggle handlers, since Show
 * is where the toggle references are found and synced to the saved settings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CogMenu : MonoBehaviour {

  struct Line {
    public RectTransform rt;
    public int y;
  }

  /// <summary>
  /// Scroll offset of the roll; it starts at 150 and decreases each frame.
  /// </summary>
  float offsetY = 150;
  
  Toggle musicToggle;
  Toggle soundToggle;

  List<Line> creditsLines;

  /// <summary>
  /// Total height of all credit lines plus gaps, measured while building them; it decides when the
  /// roll wraps.
  /// </summary>
  float textHeight;

  public void Start() {
    SetupCreditsText();
  }

  public void Show() {
    musicToggle = transform.Find("Btn Music").GetComponent<Toggle>();
    soundToggle = transform.Find("Btn Sound").GetComponent<Toggle>();

    gameObject.SetActive(true);

    // The toggles are inverted: on means muted.
    musicToggle.isOn = !Global.Data.musicEnabled;
    soundToggle.isOn = !Global.Data.sfxEnabled;
  }

  public void Update() {
    offsetY -= 0.25f;
    // Wraps once the whole text has scrolled past; for example, a textHeight of 400 wraps after
    // offsetY drops below -475.
    if (offsetY < -textHeight - 75) {
      offsetY = 150;
    }

    UpdateCredits();
  }

  public void Hide() {
    gameObject.SetActive(false);
  }

  void SetupCreditsText() {
    creditsLines = new List<Line>();

    var itemSmall = transform.Find("Credits/Small Text").GetComponent<RectTransform>();
    var itemLarge = transform.Find("Credits/Large Text").GetComponent<RectTransform>();

    // Running offset of the next line. Each entry adds its template's height, and each section
    // adds a 6-unit gap.
    var y = -55;

    // EDIT STARTS HERE

    y += AddCreditsLine(itemSmall, "CEO", y);
    y += AddCreditsLine(itemLarge, "Alex Rowe", y);
    y += 6;
    
    y += AddCreditsLine(itemSmall, "COO", y);
    y += AddCreditsLine(itemLarge, "Ben Rowe", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Artwork", y);
    y += AddCreditsLine(itemLarge, "Tom Fields", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Programming", y);
    y += AddCreditsLine(itemLarge, "Dana Price", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Music", y);
    y += AddCreditsLine(itemLarge, "Kim Oakes", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Audio", y);
    y += AddCreditsLine(itemLarge, "Tom Fields", y);
    y += AddCreditsLine(itemLarge, "Dana Price", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Level Design", y);
    y += AddCreditsLine(itemLarge, "Dana Price", y);
    y += AddCreditsLine(itemLarge, "Pat Lowry", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Publishing", y);
    y += AddCreditsLine(itemLarge, "Ravi Stone", y);
    y += AddCreditsLine(itemLarge, "Evan Marsh", y);
    y += 6;

    y += AddCreditsLine(itemSmall, "Marketing", y);
    y += AddCreditsLine(itemLarge, "Tom Fields", y);

    y += 6;

    y += AddCreditsLine(itemSmall, "Original Game and Concept", y);
    y += AddCreditsLine(itemLarge, "Alex Rowe", y);
    y += AddCreditsLine(itemLarge, "Dana Price", y);
    y += AddCreditsLine(itemLarge, "Pat Lowry", y);

    // EDIT ENDS HERE

    textHeight = y;

    // The templates are only needed for cloning, so they are removed once every line exists.
    Destroy(itemSmall.gameObject);
    Destroy(itemLarge.gameObject);

    UpdateCredits();
  }

  /// <summary>
  /// Clones the template under the same parent, sets its text, and records it with offset y. It
  /// returns the template's floored height so the caller can advance y.
  /// </summary>
  int AddCreditsLine(RectTransform rt, string str, int y) {
    var item = Object.Instantiate(rt);
    item.SetParent(rt.parent, false);

    var font = item.GetComponent<DoghouseFont>();
    font.text = str;
    font.Redraw(false);

    creditsLines.Add(new Line { rt = item, y = y });

    return Mathf.FloorToInt(rt.sizeDelta.y);
  }

  void UpdateCredits() {
    // Flooring keeps every line on whole units while offsetY moves by fractions.
    var offset = Mathf.Floor(offsetY);

    foreach (var item in creditsLines) {
      item.rt.anchoredPosition = new Vector2(-31, -(item.y + item.rt.sizeDelta.y + offset));

      // Lines fade over 10 units outside the band from -75 to 60. At y 65 the distance is 5 and
      // strength is 0.5; at 70 or beyond strength is 0, fully transparent.
      float clampedY = Mathf.Clamp(item.rt.anchoredPosition.y, -75, 60);
      float absDiff = Mathf.Abs(clampedY - item.rt.anchoredPosition.y);
      float strength = Mathf.Clamp01(1 - (absDiff / 10.0f));

      if (strength >= 0) {
        item.rt.GetComponent<DoghouseFont>().enabled = true;
        item.rt.GetComponent<DoghouseFont>().color = new Color(0, 0, 0, strength);
      } else {
        item.rt.GetComponent<DoghouseFont>().enabled = false;
      }

      item.rt.GetComponent<DoghouseFont>().Redraw(false);
    }
  }

  public void OnClickMusic() {
    Global.Data.musicEnabled = !musicToggle.isOn;
    Global.Data.SaveData();
    
    if (Global.Data.musicEnabled) {
      // Resumes the music track that matches the current scene.
      if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game") {
        Global.Audio.PlayMusic(Global.Audio.ingameMusic);
      } else {
        Global.Audio.PlayMusic(Global.Audio.titleMusic);
      }
    } else {
      Global.Audio.StopMusic();
    }
  }

  public void OnClickSound() {
    Global.Data.sfxEnabled = !soundToggle.isOn;
    Global.Data.SaveData();
    
    if (Global.Data.sfxEnabled) {
      if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game") {
        // Ambience is only restarted in the Game scene, and only when a Sky is present.
        var sky = FindObjectOfType<Sky>();
        if (sky != null) {
          sky.PlayAmbience();
        }
      }
    } else {
      Global.Audio.StopAmbience();
    }
  }

  public void OnClickAchievements()
  {
     SocialManager.ShowAchievementUI();
  }

  /// <summary>
  /// Opens a store page on Android or iOS; other platforms do nothing.
  /// </summary>
  public void OnClickMoreRalnozo() {
    if (Application.platform == RuntimePlatform.Android) {
      Application.OpenURL("https://play.google.com/store/apps/developer?id=Ralnozo");
    } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
      Application.OpenURL("https://itunes.apple.com/developer/ralnozo/id000000000");
    }
  }
  
  public void OnClickShare() {
  }

  public void OnClickClose() {
    gameObject.SetActive(false);
  }

  public void OnClickExitToMenu() {
    Transition.Go(() => { return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Title Screen"); });
  }

}
