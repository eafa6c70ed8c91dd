// Stand-in for the Unity engine (see README.md): time, input, the camera, the application, saved prefs,
// resources, scene loading, and a plain local stand-in for the platform's Social service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {

  public static class Time {
    public static float timeScale = 1;

    public static float deltaTime {
      // Fixed at timeScale/60, as if every frame took a sixtieth of a second, whereas Unity
      // measures the real time of the last frame.
      get { return timeScale / 60f; }
    }

    public static float fixedTime { get; internal set; }
  }

  public static class Input {
    internal static Vector3 mousePositionValue;
    internal static bool buttonDown;
    internal static bool buttonUp;

    public static bool multiTouchEnabled { get; set; }

    public static Vector3 mousePosition {
      get { return mousePositionValue; }
    }

    /// <summary>
    /// Only button 0 ever reads as held, pressed or released in this stub; Unity also reports the
    /// right and middle buttons.
    /// </summary>
    public static bool GetMouseButton(int button) {
      return button == 0 && Engine.pointerDown;
    }

    public static bool GetMouseButtonDown(int button) {
      return button == 0 && buttonDown;
    }

    public static bool GetMouseButtonUp(int button) {
      return button == 0 && buttonUp;
    }

    internal static void Reset() {
      mousePositionValue = Vector3.zero;
      buttonDown = buttonUp = false;
    }
  }

  public enum RuntimePlatform {
    OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer
  }

  public static class Application {
    internal static RuntimePlatform platformValue = RuntimePlatform.LinuxPlayer;

    public static bool isPlaying {
      // Always true in this stub; Unity gives false in the editor outside play mode.
      get { return true; }
    }

    public static RuntimePlatform platform {
      get { return platformValue; }
    }

    public static int targetFrameRate { get; set; }

    /// <summary>
    /// Only prints the address, where Unity opens it.
    /// </summary>
    public static void OpenURL(string url) {
      Engine.Print("url: " + url);
    }
  }

  // Kept in a plain KEY=VALUE file (Engine.PrefsPath) that Save writes and the next run reads.
  public static class PlayerPrefs {
    static Dictionary<string, int> values;

    internal static Dictionary<string, int> Values {
      get {
        if (values == null) {
          values = new Dictionary<string, int>();
          if (File.Exists(Engine.PrefsPath)) {
            foreach (var line in File.ReadAllLines(Engine.PrefsPath)) {
              int eq = line.LastIndexOf('=');
              if (eq > 0) {
                values[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1));
              }
            }
          }
        }
        return values;
      }
    }

    internal static void Forget() {
      values = null;
    }

    public static int GetInt(string key, int defaultValue = 0) {
      int value;
      return Values.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value) {
      Values[key] = value;
    }

    public static void Save() {
      File.WriteAllLines(Engine.PrefsPath, Values.OrderBy((p) => p.Key, StringComparer.Ordinal).Select((p) => p.Key + "=" + p.Value));
    }
  }

  public class TextAsset : Object {
    public string text { get; private set; }

    public TextAsset(string name, string text) {
      this.name = name;
      this.text = text;
    }
  }

  // The text files under Resources (copied next to the program by the build), and the registered prefabs.
  public static class Resources {
    public static Object Load(string path) {
      Object prefab;
      if (Engine.prefabs.TryGetValue(path, out prefab)) {
        return prefab;
      }
      var folder = Path.Combine(Engine.ResourcesPath, Path.GetDirectoryName(path));
      var name = Path.GetFileName(path);
      if (!Directory.Exists(folder)) {
        return null;
      }
      var file = Directory.GetFiles(folder).FirstOrDefault((f) => Path.GetFileNameWithoutExtension(f) == name);
      return file == null ? null : new TextAsset(name, File.ReadAllText(file));
    }
  }

  public class Camera : Behaviour {
    public float orthographicSize = 5;

    public static Camera main {
      // Takes the first active camera of any tag, while Unity's main is the first enabled camera
      // tagged MainCamera.
      get { return Engine.ActiveComponents().OfType<Camera>().FirstOrDefault(); }
    }

    /// <summary>
    /// Fixed at 1280 by 720 in this stub, where Unity gives the camera's real pixel size.
    /// </summary>
    public int pixelWidth {
      get { return 1280; }
    }

    public int pixelHeight {
      get { return 720; }
    }

    public float aspect {
      get { return (float)pixelWidth / pixelHeight; }
    }

    // Orthographic, centred on the camera's position.
    public Vector3 ScreenToWorldPoint(Vector3 position) {
      float unitsPerPixel = 2 * orthographicSize / pixelHeight;
      var p = transform.position;
      return new Vector3(p.x + (position.x - pixelWidth / 2f) * unitsPerPixel, p.y + (position.y - pixelHeight / 2f) * unitsPerPixel, p.z + position.z);
    }

    /// <summary>
    /// The z of the result is always 0 here, unlike Unity, where it is the distance from the
    /// camera.
    /// </summary>
    internal Vector3 WorldToScreenPoint(Vector3 position) {
      float pixelsPerUnit = pixelHeight / (2 * orthographicSize);
      var p = transform.position;
      return new Vector3(pixelWidth / 2f + (position.x - p.x) * pixelsPerUnit, pixelHeight / 2f + (position.y - p.y) * pixelsPerUnit, 0);
    }
  }

  public class AsyncOperation : YieldInstruction {
    internal int sceneIndex;

    public float progress { get; internal set; }
    public bool isDone { get; internal set; }
    public bool allowSceneActivation { get; set; }
  }

  // The platform's sign-in and achievements service: a plain local stand-in.
  public static class Social {
    internal static List<KeyValuePair<string, double>> reported = new List<KeyValuePair<string, double>>();

    public static ILocalUser localUser { get; internal set; }

    static Social() {
      localUser = new LocalUser();
    }

    public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
      reported.RemoveAll((r) => r.Key == achievementID);
      reported.Add(new KeyValuePair<string, double>(achievementID, progress));
      callback(true);
    }

    public static void ShowAchievementsUI() {
      var shown = reported.Select((r) => r.Key + " " + r.Value);
      Engine.Print("achievements: " + (reported.Count == 0 ? "none" : string.Join(", ", shown)));
    }
  }

  namespace SocialPlatforms {
    public interface ILocalUser {
      bool authenticated { get; }
      void Authenticate(Action<bool> callback);
    }

    internal class LocalUser : ILocalUser {
      public bool authenticated { get; private set; }

      public void Authenticate(Action<bool> callback) {
        authenticated = true;
        callback(true);
      }
    }
  }

  namespace SceneManagement {
    public struct Scene {
      public string name { get; internal set; }
      public int buildIndex { get; internal set; }
    }

    public static class SceneManager {
      public static AsyncOperation LoadSceneAsync(string sceneName) {
        return LoadSceneAsync(Engine.SceneIndex(sceneName));
      }

      public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) {
        var load = new AsyncOperation { sceneIndex = sceneBuildIndex, allowSceneActivation = true };
        Engine.loads.Add(load);
        return load;
      }

      public static Scene GetActiveScene() {
        return new Scene { name = Engine.SceneName(Engine.activeScene), buildIndex = Engine.activeScene };
      }
    }
  }
}
