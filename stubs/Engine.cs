// Stand-in for the Unity engine (see README.md). Engine runs the frame as Unity's player loop does; its public
// members are the host's part that the example needs to drive it: scenes, prefabs, input, one frame, lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {

  public static class Engine {
    internal const int NoScene = -1;
    internal const int DontDestroyScene = -2;

    struct SceneEntry {
      public string name;
      public Action build;
    }

    static List<Object> tracked = new List<Object>();
    internal static List<GameObject> objects = new List<GameObject>();
    static List<SceneEntry> scenes = new List<SceneEntry>();
    internal static Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
    static List<Object> toDestroy = new List<Object>();
    static List<Coroutine> coroutines = new List<Coroutine>();
    internal static List<AsyncOperation> loads = new List<AsyncOperation>();
    static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
    static bool building;
    static int frameCount;
    static string prefsPath = "playerprefs.txt";

    internal static int activeScene = NoScene;
    internal static Vector2? pointer;
    internal static bool pointerDown;
    static bool pendingPointerDown;
    static GameObject pendingPress;
    internal static GameObject pointerOverUI;

    public static TextWriter Output = Console.Out;

    public static string PrefsPath {
      get { return prefsPath; }
      set { prefsPath = value; PlayerPrefs.Forget(); }
    }

    public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

    public static bool SceneLoaded {
      get { return activeScene != NoScene; }
    }

    public static void Print(string line) {
      Output.WriteLine(line);
    }

    // ---------------------------------------------------------------- host part

    public static void RegisterScene(string name, Action build) {
      scenes.Add(new SceneEntry { name = name, build = build });
    }

    public static void RegisterPrefab(string resourcePath, GameObject prefab) {
      prefab.transform.Root.gameObject.sceneIndex = NoScene;
      if (resourcePath != null) {
        prefabs[resourcePath] = prefab;
      }
    }

    public static void LoadScene(string name) {
      ActivateScene(SceneIndex(name));
    }

    public static void PointerTo(Vector2 world) {
      pointer = world;
    }

    public static void PointerButton(bool down) {
      pendingPointerDown = down;
    }

    public static void Press(GameObject ui) {
      pointer = ui.transform.position;
      pendingPointerDown = true;
      pendingPress = ui;
    }

    public static GameObject Find(string nameOrPath) {
      return SceneObjects().FirstOrDefault((go) => go.transform.Matches(nameOrPath));
    }

    public static void SetPlatform(RuntimePlatform platform) {
      Application.platformValue = platform;
    }

    public static void PrintPrefs() {
      foreach (var pair in PlayerPrefs.Values.OrderBy((p) => p.Key, StringComparer.Ordinal)) {
        Print(pair.Key + "=" + pair.Value);
      }
    }

    public static void Reset() {
      foreach (var o in tracked) {
        o.destroyed = true;
      }
      tracked.Clear();
      objects.Clear();
      scenes.Clear();
      prefabs.Clear();
      toDestroy.Clear();
      coroutines.Clear();
      loads.Clear();
      activeScene = NoScene;
      pointer = null;
      pointerDown = pendingPointerDown = false;
      pendingPress = pointerOverUI = null;
      Input.Reset();
      Time.timeScale = 1;
      Time.fixedTime = 0;
      Application.platformValue = RuntimePlatform.LinuxPlayer;
      Social.localUser = new SocialPlatforms.LocalUser();
      Social.reported.Clear();
      PlayerPrefs.Forget();
    }

    // What `show` prints: the object, then each component's simple public values.
    public static string Describe(GameObject go) {
      var t = go.transform;
      var text = new StringBuilder();
      text.Append(go.name + ": " + (go.activeInHierarchy ? "active" : "inactive") + ", position " + t.position
        + ", rotation " + t.rotation + ", scale " + t.localScale);
      foreach (var c in go.components) {
        var rt = c as RectTransform;
        if (c is Transform) {
          text.Append(rt != null ? "\n  RectTransform: sizeDelta=" + rt.sizeDelta : "");
          continue;
        }
        text.Append("\n  " + c.GetType().Name + ":");
        foreach (var member in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)) {
          var value = ValueOf(c, member);
          if (value != null) {
            text.Append(" " + member.Name + "=" + value);
          }
        }
        var animator = c as Animator;
        if (animator != null) {
          text.Append(" state=" + string.Join("|", animator.states.Select((s) => s.name)));
          text.Append(animator.runtimeAnimatorController ? " controller=" + animator.runtimeAnimatorController.name : "");
          foreach (var pair in animator.bools) {
            text.Append(" " + pair.Key + "=" + pair.Value);
          }
        }
        var canvasRenderer = c as CanvasRenderer;
        if (canvasRenderer != null && canvasRenderer.mesh != null) {
          var v = canvasRenderer.mesh.vertices;
          text.Append(" glyphs=" + v.Length / 4);
          if (v.Length > 0) {
            text.Append(" from=" + new Vector2(v.Min((p) => p.x), v.Min((p) => p.y)) + " to=" + new Vector2(v.Max((p) => p.x), v.Max((p) => p.y)));
          }
        }
      }
      return text.ToString();
    }

    static string ValueOf(Component c, MemberInfo member) {
      if (member.DeclaringType == typeof(Object) || member.DeclaringType == typeof(Component) || member.Name == "isActiveAndEnabled") {
        return null;
      }
      object value;
      Type type;
      try {
        var field = member as FieldInfo;
        var property = member as PropertyInfo;
        if (field != null) {
          type = field.FieldType;
          value = field.GetValue(c);
        } else if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead) {
          type = property.PropertyType;
          value = property.GetValue(c);
        } else {
          return null;
        }
      } catch (Exception) {
        return null;
      }
      if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color)) {
        return value == null ? "null" : (value is float ? Mathf.Format((float)value) : value.ToString());
      }
      if ((type == typeof(Sprite) || type == typeof(AudioClip)) && value != null) {
        return ((Object)value) ? ((Object)value).name : "null";
      }
      return null;
    }

    // ---------------------------------------------------------------- the frame

    public static void Frame() {
      frameCount++;
      Time.fixedTime += Time.deltaTime;

      // input
      bool wasDown = pointerDown;
      pointerDown = pendingPointerDown;
      Input.buttonDown = pointerDown && !wasDown;
      Input.buttonUp = !pointerDown && wasDown;
      var cam = Camera.main;
      if (pointer != null && cam != null) {
        Input.mousePositionValue = cam.WorldToScreenPoint(pointer.Value);
      }
      if (Input.buttonUp) {
        pointerOverUI = null;
      }
      if (pendingPress != null) {
        pointerOverUI = pendingPress;
        pendingPress = null;
        var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        foreach (var handler in pointerOverUI.components.OfType<IPointerDownHandler>().ToList()) {
          handler.OnPointerDown(data);
        }
      }
      // Only OnMouseOver and OnMouseExit are sent in this stub; Unity also sends OnMouseEnter on
      // the first frame over a collider, and OnMouseDown and OnMouseUp for button presses, which
      // this stub never sends.
      if (pointer != null) {
        foreach (var collider in ActiveComponents().OfType<Collider2D>().ToList()) {
          bool over = collider.enabled && collider.OverlapPoint(pointer.Value);
          if (over) {
            SendMessage(collider.gameObject, "OnMouseOver");
          } else if (collider.mouseOver) {
            SendMessage(collider.gameObject, "OnMouseExit");
          }
          collider.mouseOver = over;
        }
      }

      // Start, just before each behaviour's first Update
      while (true) {
        var due = Behaviours().Where((b) => b.awoken && !b.started && b.isActiveAndEnabled).ToList();
        if (due.Count == 0) {
          break;
        }
        foreach (var b in due) {
          if (!b.started && b.isActiveAndEnabled) {
            b.started = true;
            Send(b, "Start");
          }
        }
      }

      foreach (var b in Behaviours().ToList()) {
        if (b.started && b.isActiveAndEnabled) {
          Send(b, "Update");
        }
      }

      foreach (var co in coroutines.ToList()) {
        if (co.startFrame == frameCount || !coroutines.Contains(co)) {
          continue;
        }
        if (!co.owner || !co.owner.gameObject.activeInHierarchy) {
          coroutines.Remove(co);
          continue;
        }
        if (co.waitSeconds > 0) {
          co.waited += Time.deltaTime;
          if (co.waited + 0.00001f < co.waitSeconds) {
            continue;
          }
        }
        Step(co);
      }

      foreach (var animator in ActiveComponents().OfType<Animator>().ToList()) {
        if (animator.enabled) {
          animator.Update(Time.deltaTime);
        }
      }

      foreach (var b in Behaviours().ToList()) {
        if (b.started && b.isActiveAndEnabled) {
          Send(b, "LateUpdate");
        }
      }

      FlushDestroyed();

      // scene loading: the first load in the queue advances, and activates once it may
      if (loads.Count > 0) {
        var load = loads[0];
        load.progress = Math.Min(0.9f, load.progress + 0.3f);
        if (load.progress >= 0.9f && load.allowSceneActivation) {
          loads.RemoveAt(0);
          ActivateScene(load.sceneIndex);
          load.progress = 1;
          load.isDone = true;
        }
      }
    }

    static void ActivateScene(int index) {
      foreach (var go in SceneObjects().Where((g) => g.transform.parent == null && g.sceneIndex >= 0).ToList()) {
        DestroyNow(go);
      }
      pointerOverUI = null;
      activeScene = index;
      building = true;
      try {
        scenes[index].build();
      } finally {
        building = false;
      }
      foreach (var go in SceneObjects().Where((g) => g.transform.parent == null && g.sceneIndex == index).ToList()) {
        if (go.activeSelf) {
          Awaken(go);
        }
      }
      FlushDestroyed();
      Print("scene: " + scenes[index].name);
    }

    internal static int SceneIndex(string name) {
      int index = scenes.FindIndex((s) => s.name == name);
      if (index < 0) {
        throw new ArgumentException("no scene '" + name + "' in the build");
      }
      return index;
    }

    internal static string SceneName(int index) {
      return index >= 0 && index < scenes.Count ? scenes[index].name : null;
    }

    // ---------------------------------------------------------------- objects

    internal static void Track(Object o) {
      tracked.Add(o);
    }

    internal static int SceneForNewObjects {
      get { return activeScene; }
    }

    // The objects of the loaded scenes (the active one and DontDestroyOnLoad), in the order made.
    internal static IEnumerable<GameObject> SceneObjects() {
      return objects.Where((go) => !go.destroyed && go.InScene);
    }

    internal static IEnumerable<Component> ActiveComponents() {
      return SceneObjects().Where((go) => go.activeInHierarchy).SelectMany((go) => go.components).Where((c) => !c.destroyed);
    }

    static IEnumerable<Behaviour> Behaviours() {
      return ActiveComponents().OfType<MonoBehaviour>();
    }

    internal static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object {
      var root = original as GameObject ?? ((Component)(Object)original).gameObject;
      var map = new Dictionary<Object, Object>();
      int scene = activeScene;
      activeScene = NoScene;
      GameObject copy;
      try {
        copy = CloneTree(root, null, map);
      } finally {
        activeScene = scene;
      }
      foreach (var pair in map.ToList()) {
        if (pair.Key is Component && !(pair.Key is Transform)) {
          CopyFields(pair.Key, pair.Value, map);
        }
      }
      copy.name = root.name + "(Clone)";
      copy.sceneIndex = activeScene;
      if (parent != null) {
        copy.transform.SetParent(parent, false);
      }
      if (place != null) {
        place(copy.transform);
      }
      if (copy.activeInHierarchy && copy.InScene && !building) {
        Awaken(copy);
      }
      return (T)map[original];
    }

    static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map) {
      var copy = new GameObject(original.name);
      if (original.transform is RectTransform) {
        copy.AddComponent<RectTransform>();
      }
      copy.transform.localPosition = original.transform.localPosition;
      copy.transform.localScale = original.transform.localScale;
      copy.transform.rotation = original.transform.rotation;
      var rt = copy.transform as RectTransform;
      if (rt != null) {
        rt.pivot = ((RectTransform)original.transform).pivot;
        rt.sizeDelta = ((RectTransform)original.transform).sizeDelta;
      }
      copy.active = original.active;
      if (parent != null) {
        copy.transform.parentTransform = parent;
        parent.children.Add(copy.transform);
      }
      map[original] = copy;
      map[original.transform] = copy.transform;
      foreach (var c in original.components) {
        if (!(c is Transform)) {
          var component = (Component)Activator.CreateInstance(c.GetType(), true);
          copy.Attach(component);
          map[c] = component;
        }
      }
      foreach (var child in original.transform.children) {
        CloneTree(child.gameObject, copy.transform, map);
      }
      return copy;
    }

    // The serialized fields: the engine's own components' state, and a script's public fields.
    static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
      // Scripts get only their public fields copied; Unity also copies non-public fields marked
      // SerializeField, which this stub leaves at their defaults in the clone.
      for (var type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType) {
        bool engineType = type.Assembly == typeof(Object).Assembly;
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
          if (field.IsNotSerialized || (!engineType && !field.IsPublic)) {
            continue;
          }
          field.SetValue(to, Remap(field.GetValue(from), map));
        }
      }
    }

    static object Remap(object value, Dictionary<Object, Object> map) {
      var o = value as Object;
      Object mapped;
      if (!ReferenceEquals(o, null) && map.TryGetValue(o, out mapped)) {
        return mapped;
      }
      // Only arrays are copied, so a List field ends up shared between original and clone, whereas
      // Unity's Instantiate gives the clone its own list.
      var array = value as Array;
      if (array != null) {
        var copy = (Array)array.Clone();
        for (int i = 0; i < copy.Length; i++) {
          copy.SetValue(Remap(copy.GetValue(i), map), i);
        }
        return copy;
      }
      return value;
    }

    internal static void Destroy(Object obj) {
      if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj)) {
        toDestroy.Add(obj);
      }
    }

    static void FlushDestroyed() {
      var list = toDestroy.ToList();
      toDestroy.Clear();
      foreach (var obj in list) {
        DestroyNow(obj);
      }
    }

    /// <summary>
    /// Destroying here sends OnDisable but never OnDestroy, unlike Unity, which sends OnDestroy to
    /// each script of a destroyed object.
    /// </summary>
    static void DestroyNow(Object obj) {
      if (obj.destroyed) {
        return;
      }
      var go = obj as GameObject;
      var behaviour = obj as Behaviour;
      if (go != null) {
        if (go.activeInHierarchy && go.InScene) {
          Deactivate(go);
        }
        if (go.transform.parent != null) {
          go.transform.parent.children.Remove(go.transform);
        }
        MarkDestroyed(go);
      } else if (obj is Component) {
        if (behaviour != null && behaviour.onEnableSent) {
          behaviour.onEnableSent = false;
          Send(behaviour, "OnDisable");
        }
        ((Component)obj).gameObject.components.Remove((Component)obj);
        obj.destroyed = true;
      } else {
        obj.destroyed = true;
      }
    }

    static void MarkDestroyed(GameObject go) {
      go.destroyed = true;
      objects.Remove(go);
      foreach (var c in go.components) {
        c.destroyed = true;
      }
      foreach (var child in go.transform.children.ToList()) {
        MarkDestroyed(child.gameObject);
      }
    }

    // ---------------------------------------------------------------- messages and activation

    internal static MethodInfo Message(Type type, string name) {
      string key = type.FullName + "." + name;
      MethodInfo method;
      if (!messages.TryGetValue(key, out method)) {
        for (var t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType) {
          method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        }
        messages[key] = method;
      }
      return method;
    }

    /// <summary>
    /// A Start declared as IEnumerator is invoked and its enumerator dropped, so its body never
    /// runs; Unity runs such a Start as a coroutine.
    /// </summary>
    static void Send(Behaviour b, string name) {
      var method = Message(b.GetType(), name);
      if (method != null && !b.destroyed) {
        try {
          method.Invoke(b, null);
        } catch (TargetInvocationException e) {
          System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
      }
    }

    internal static void SendMessage(GameObject go, string name) {
      foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) {
        Send(b, name);
      }
    }

    static void Awaken(GameObject go) {
      foreach (var b in go.components.OfType<Behaviour>().ToList()) {
        Awaken(b);
      }
      foreach (var child in go.transform.children.ToList()) {
        if (child.gameObject.activeSelf) {
          Awaken(child.gameObject);
        }
      }
    }

    static void Awaken(Behaviour b) {
      if (b.destroyed || !b.gameObject.activeInHierarchy) {
        return;
      }
      if (!b.awoken) {
        b.awoken = true;
        Send(b, "Awake");
      }
      if (b.enabled && !b.onEnableSent && !b.destroyed) {
        b.onEnableSent = true;
        Send(b, "OnEnable");
      }
    }

    static void Deactivate(GameObject go) {
      foreach (var b in go.components.OfType<Behaviour>().ToList()) {
        if (b.onEnableSent) {
          b.onEnableSent = false;
          Send(b, "OnDisable");
        }
      }
      coroutines.RemoveAll((co) => co.owner.gameObject == go);
      foreach (var child in go.transform.children.ToList()) {
        if (child.gameObject.activeSelf) {
          Deactivate(child.gameObject);
        }
      }
    }

    internal static void HierarchyActivationChanged(GameObject go, bool wasActive) {
      if (building || !go.InScene || wasActive == go.activeInHierarchy) {
        return;
      }
      if (wasActive) {
        Deactivate(go);
      } else {
        Awaken(go);
      }
    }

    internal static void ComponentAdded(Component component) {
      var b = component as Behaviour;
      if (b != null && !building && component.gameObject.InScene) {
        Awaken(b);
      }
    }

    internal static void EnabledChanged(Behaviour b) {
      if (building || !b.gameObject.InScene || !b.gameObject.activeInHierarchy) {
        return;
      }
      if (b.enabled) {
        Awaken(b);
      } else if (b.onEnableSent) {
        b.onEnableSent = false;
        Send(b, "OnDisable");
      }
    }

    // ---------------------------------------------------------------- coroutines

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
      var co = new Coroutine { owner = owner, routine = routine, startFrame = frameCount };
      if (Step(co)) {
        coroutines.Add(co);
      }
      return co;
    }

    static bool Step(Coroutine co) {
      co.waitSeconds = co.waited = 0;
      if (!co.routine.MoveNext()) {
        coroutines.Remove(co);
        return false;
      }
      // Only WaitForSeconds is recognised; any other yielded value, including a nested IEnumerator
      // or Coroutine, resumes on the next frame, whereas Unity waits for a nested coroutine to
      // finish.
      var wait = co.routine.Current as WaitForSeconds;
      if (wait != null) {
        co.waitSeconds = wait.seconds;
      }
      return true;
    }
  }
}
