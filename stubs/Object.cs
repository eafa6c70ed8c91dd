// Stand-in for the Unity engine (see README.md): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

  public class Object {
    internal bool destroyed;
    string objectName;

    public Object() {
      Engine.Track(this);
    }

    public virtual string name {
      get { return objectName; }
      set { objectName = value; }
    }

    // Unity's null: a destroyed object compares equal to null and is false.
    static bool IsNull(Object o) {
      return ReferenceEquals(o, null) || o.destroyed;
    }

    public static implicit operator bool(Object o) {
      return !IsNull(o);
    }

    public static bool operator ==(Object a, Object b) {
      if (IsNull(a) || IsNull(b)) {
        return IsNull(a) && IsNull(b);
      }
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) {
      return !(a == b);
    }

    public override bool Equals(object other) {
      return other is Object && this == (Object)other;
    }

    public override int GetHashCode() {
      return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public static T Instantiate<T>(T original) where T : Object {
      return Engine.Clone(original, null, null);
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object {
      return Engine.Clone(original, parent, null);
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
      return Engine.Clone(original, null, (t) => { t.position = position; t.rotation = rotation; });
    }

    public static void Destroy(Object obj) {
      Engine.Destroy(obj);
    }

    public static void DontDestroyOnLoad(Object target) {
      var go = target as GameObject ?? ((Component)target).gameObject;
      go.transform.Root.gameObject.sceneIndex = Engine.DontDestroyScene;
    }

    public static T FindObjectOfType<T>() where T : Object {
      return Engine.ActiveComponents().OfType<T>().FirstOrDefault();
    }

    public static T[] FindObjectsOfType<T>() where T : Object {
      return Engine.ActiveComponents().OfType<T>().ToArray();
    }
  }

  public sealed class GameObject : Object {
    internal List<Component> components = new List<Component>();
    internal bool active = true;
    internal int sceneIndex;
    Transform transformComponent;

    public GameObject() : this("New Game Object") {
    }

    public GameObject(string name) {
      this.name = name;
      sceneIndex = Engine.SceneForNewObjects;
      transformComponent = new Transform();
      Attach(transformComponent);
      Engine.objects.Add(this);
    }

    public Transform transform {
      get { return transformComponent; }
    }

    public bool activeSelf {
      get { return active; }
    }

    public bool activeInHierarchy {
      get { return active && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); }
    }

    internal bool InScene {
      get { return transform.Root.gameObject.sceneIndex != Engine.NoScene; }
    }

    public void SetActive(bool value) {
      if (active == value) {
        return;
      }
      bool was = activeInHierarchy;
      active = value;
      Engine.HierarchyActivationChanged(this, was);
    }

    public T AddComponent<T>() where T : Component {
      return (T)AddComponent(typeof(T));
    }

    internal Component AddComponent(Type type) {
      foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
        if (!components.Any((c) => require.type.IsInstanceOfType(c))) {
          AddComponent(require.type);
        }
      }
      if (type == typeof(RectTransform)) {
        var rt = new RectTransform();
        rt.CopyFrom(transformComponent);
        components[components.IndexOf(transformComponent)] = rt;
        rt.gameObject = this;
        transformComponent.destroyed = true;
        transformComponent = rt;
        return rt;
      }
      var component = (Component)Activator.CreateInstance(type, true);
      Attach(component);
      Engine.ComponentAdded(component);
      return component;
    }

    internal void Attach(Component component) {
      component.gameObject = this;
      components.Add(component);
    }

    public T GetComponent<T>() {
      foreach (var c in components) {
        if (c is T) {
          return (T)(object)c;
        }
      }
      return default(T);
    }

    public static GameObject Find(string name) {
      return Engine.SceneObjects().FirstOrDefault((go) => go.activeInHierarchy && go.transform.Matches(name));
    }
  }

  public class Component : Object {
    GameObject owner;

    public GameObject gameObject {
      get { return owner; }
      internal set { owner = value; }
    }

    public Transform transform {
      get { return owner.transform; }
    }

    public override string name {
      get { return owner.name; }
      set { owner.name = value; }
    }

    public T GetComponent<T>() {
      return owner.GetComponent<T>();
    }
  }

  public class Behaviour : Component {
    bool enabledField = true;
    internal bool awoken;
    internal bool started;
    internal bool onEnableSent;

    public bool enabled {
      get { return enabledField; }
      set {
        if (enabledField == value) {
          return;
        }
        enabledField = value;
        Engine.EnabledChanged(this);
      }
    }

    public bool isActiveAndEnabled {
      get { return enabledField && !destroyed && gameObject.activeInHierarchy; }
    }
  }

  public class MonoBehaviour : Behaviour {

    public Coroutine StartCoroutine(string methodName) {
      var method = Engine.Message(GetType(), methodName);
      return StartCoroutine((IEnumerator)method.Invoke(this, null));
    }

    public Coroutine StartCoroutine(IEnumerator routine) {
      return Engine.StartCoroutine(this, routine);
    }
  }

  public class Transform : Component {
    internal Transform parentTransform;
    internal List<Transform> children = new List<Transform>();
    Vector3 localPositionField;
    Vector3 localScaleField = new Vector3(1, 1, 1);
    Quaternion localRotationField = Quaternion.identity;

    public Vector3 localPosition {
      get { return localPositionField; }
      set { localPositionField = value; }
    }

    public Vector3 localScale {
      get { return localScaleField; }
      set { localScaleField = value; }
    }

    internal Vector3 lossyScale {
      // Rotation is not taken into account in this stub, unlike Unity, whose lossyScale
      // approximates the scale of a turned hierarchy.
      get { return parentTransform == null ? localScaleField : Scale(parentTransform.lossyScale, localScaleField); }
    }

    // World position: the parents' positions and scales composed.
    public Vector3 position {
      get {
        if (parentTransform == null) {
          return localPositionField;
        }
        // The parent's rotation is not applied to the offset in this stub, unlike Unity, where a
        // turned parent also turns its children's offsets; the setter below undoes only position
        // and scale in the same way.
        return parentTransform.position + Scale(parentTransform.lossyScale, localPositionField);
      }
      set {
        if (parentTransform == null) {
          localPositionField = value;
        } else {
          localPositionField = Unscale(value - parentTransform.position, parentTransform.lossyScale);
        }
      }
    }

    public Quaternion rotation {
      get { return parentTransform == null ? localRotationField : parentTransform.rotation * localRotationField; }
      set {
        var parentRotation = parentTransform == null ? Quaternion.identity : parentTransform.rotation;
        localRotationField = new Quaternion(-parentRotation.x, -parentRotation.y, -parentRotation.z, parentRotation.w) * value;
      }
    }

    public Transform parent {
      get { return parentTransform; }
      set { SetParent(value, true); }
    }

    internal Transform Root {
      get { return parentTransform == null ? this : parentTransform.Root; }
    }

    public void SetParent(Transform newParent, bool worldPositionStays) {
      var worldPosition = position;
      var worldRotation = rotation;
      var worldScale = lossyScale;
      bool was = gameObject.activeInHierarchy;
      int scene = Root.gameObject.sceneIndex;
      if (parentTransform != null) {
        parentTransform.children.Remove(this);
      }
      parentTransform = newParent;
      if (newParent != null) {
        newParent.children.Add(this);
      } else {
        gameObject.sceneIndex = scene;
      }
      if (worldPositionStays) {
        position = worldPosition;
        rotation = worldRotation;
        localScale = newParent == null ? worldScale : Unscale(worldScale, newParent.lossyScale);
      }
      Engine.HierarchyActivationChanged(gameObject, was);
    }

    public Transform Find(string path) {
      var t = this;
      foreach (var part in path.Split('/')) {
        t = t.children.FirstOrDefault((c) => c.gameObject.name == part);
        if (t == null) {
          return null;
        }
      }
      return t;
    }

    // Whether this object's hierarchy path ends with the given name or "a/b" path.
    internal bool Matches(string path) {
      var t = this;
      var parts = path.Trim('/').Split('/');
      for (int i = parts.Length - 1; i >= 0; i--) {
        if (t == null || t.gameObject.name != parts[i]) {
          return false;
        }
        t = t.parentTransform;
      }
      return !path.StartsWith("/") || t == null;
    }

    internal virtual void CopyFrom(Transform other) {
      localPositionField = other.localPositionField;
      localScaleField = other.localScaleField;
      localRotationField = other.localRotationField;
      parentTransform = other.parentTransform;
      if (parentTransform != null) {
        parentTransform.children[parentTransform.children.IndexOf(other)] = this;
      }
      children = other.children;
      foreach (var child in children) {
        child.parentTransform = this;
      }
    }

    static Vector3 Scale(Vector3 a, Vector3 b) {
      return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    static Vector3 Unscale(Vector3 a, Vector3 b) {
      return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }
  }

  public class RectTransform : Transform {
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta = new Vector2(100, 100);

    public Vector2 anchoredPosition {
      get { return localPosition; }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    public Rect rect {
      // Built from pivot and sizeDelta alone in this stub, unlike Unity, where the anchors also
      // set the size; both agree only while the anchors coincide, so sizeDelta is the full size.
      get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
    }

    internal override void CopyFrom(Transform other) {
      base.CopyFrom(other);
      var rt = other as RectTransform;
      if (rt != null) {
        pivot = rt.pivot;
        sizeDelta = rt.sizeDelta;
      }
    }
  }

  public class YieldInstruction {
  }

  public sealed class WaitForSeconds : YieldInstruction {
    internal float seconds;

    public WaitForSeconds(float seconds) {
      this.seconds = seconds;
    }
  }

  public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal int startFrame;
    internal float waitSeconds;
    internal float waited;
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute {
    public Type type;

    public RequireComponent(Type type) {
      this.type = type;
    }
  }

  public sealed class ExecuteInEditMode : Attribute {
  }

  public sealed class MultilineAttribute : Attribute {
  }

  public sealed class RangeAttribute : Attribute {
    public RangeAttribute(float min, float max) {
    }
  }

  public sealed class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) {
    }
  }
}
