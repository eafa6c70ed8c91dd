// The host's part: plays the scenes on typed commands, as Unity's player does on a player's input (see README.md).
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns one command line at a time into calls on Engine, then runs frames where needed, because a
/// pointer button change only takes effect inside Engine.Frame.
/// </summary>
public class Player {

  public Player() {
  }

  /// <summary>
  /// Text after '#' is dropped and the rest is trimmed, so blank lines and comment-only lines do
  /// nothing.
  /// </summary>
  public void Run(string line) {
    var hash = line.IndexOf('#');
    line = (hash < 0 ? line : line.Substring(0, hash)).Trim();
    if (line == "") {
      return;
    }
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // The remainder after the command word keeps its inner spaces, so names with spaces work:
    // "press Btn Music" gives words[0] "press" and rest "Btn Music".
    var rest = line.Substring(words[0].Length).Trim();
    try {
      switch (words[0]) {
        case "pref":
          PlayerPrefs.SetInt(Arg(words, 1), Int(Arg(words, 2)));
          PlayerPrefs.Save();
          break;
        case "load":
          Load(rest);
          // One frame after the load gives the new scene's scripts their Start and first Update.
          Engine.Frame();
          break;
        case "wait":
          Frames(Int(Arg(words, 1)));
          break;
        case "down":
          Engine.PointerTo(Point(words));
          Engine.PointerButton(true);
          // The queued button state becomes pointerDown only during this frame.
          Frames(1);
          break;
        case "move":
          Engine.PointerTo(Point(words));
          Frames(1);
          break;
        case "up":
          Engine.PointerButton(false);
          Frames(1);
          break;
        case "press":
          Press(rest);
          break;
        case "click":
          Click(rest);
          break;
        case "show":
          var go = Find(rest);
          if (go != null) {
            Engine.Print(Engine.Describe(go));
          }
          break;
        case "prefs":
          Engine.PrintPrefs();
          break;
        case "platform":
          RuntimePlatform platform;
          // Enum.TryParse is case-sensitive and also accepts any integer text, so "platform 999"
          // passes even though no named value matches.
          if (!Enum.TryParse(rest, out platform)) {
            throw new FormatException("unknown platform: " + rest);
          }
          Engine.SetPlatform(platform);
          break;
        default:
          Engine.Print("error: unknown command: " + line);
          break;
      }
    } catch (FormatException e) {
      Engine.Print("error: " + e.Message);
    }
  }

  void Press(string name) {
    var go = Find(name);
    if (go == null) {
      return;
    }
    // Walks from the object up to the root, and one inactive ancestor is enough to refuse the
    // press.
    for (var t = go.transform; t != null; t = t.parent) {
      if (!t.gameObject.activeSelf) {
        Engine.Print("error: not active: " + name);
        return;
      }
    }
    // Engine.Press only queues the press; the following frame delivers it to the object's
    // pointer-down handlers.
    Engine.Press(go);
    Frames(1);
  }

  void Click(string name) {
    var go = Find(name);
    if (go == null) {
      return;
    }
    // A toggle is checked before a button, so an object holding both is treated as a toggle.
    var toggle = go.GetComponent<Toggle>();
    var button = go.GetComponent<Button>();
    if (toggle != null) {
      // The toggle is flipped by hand and its event is invoked with the new value, so listeners
      // see the state after the change.
      toggle.isOn = !toggle.isOn;
      toggle.onValueChanged.Invoke(toggle.isOn);
    } else if (button != null) {
      button.onClick.Invoke();
    } else {
      Engine.Print("error: not a button: " + name);
      return;
    }
    Frames(1);
  }

  static GameObject Find(string name) {
    var go = Engine.Find(name);
    if (go == null) {
      Engine.Print("error: no object: " + name);
    }
    return go;
  }

  /// <summary>
  /// A frame-advancing command issued before any scene is loaded first boots the Loading scene;
  /// with a count of 0 or less it still loads but runs no frame.
  /// </summary>
  static void Frames(int count) {
    if (!Engine.SceneLoaded) {
      Engine.LoadScene("Loading");
    }
    for (var i = 0; i < count; i++) {
      Engine.Frame();
    }
  }

  /// <summary>
  /// Engine.LoadScene throws ArgumentException for an unregistered name; turning it into
  /// FormatException lets Run print it instead of stopping.
  /// </summary>
  static void Load(string name) {
    try {
      Engine.LoadScene(name);
    } catch (ArgumentException) {
      throw new FormatException("no scene: " + name);
    }
  }

  static string Arg(string[] words, int index) {
    if (index >= words.Length) {
      throw new FormatException("missing argument: " + string.Join(" ", words));
    }
    return words[index];
  }

  static int Int(string s) {
    // InvariantCulture keeps "0.5" meaning one half whatever the machine's locale.
    return int.Parse(s, CultureInfo.InvariantCulture);
  }

  static float Float(string s) {
    return float.Parse(s, CultureInfo.InvariantCulture);
  }

  static Vector2 Point(string[] words) {
    return new Vector2(Float(Arg(words, 1)), Float(Arg(words, 2)));
  }

}

public static class Program {

  /// <summary>
  /// Scenes must be registered before the first command can load one; commands come from the file
  /// named by the first argument, or from standard input when there is none.
  /// </summary>
  static void Main(string[] args) {
    Scenes.Register();
    var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
    var player = new Player();
    string line;
    while ((line = input.ReadLine()) != null) {
      player.Run(line);
    }
  }

}
