// Stand-in for the Unity engine (see README.md): sprites, textures, meshes, renderers, colliders, animators and
// audio. Nothing is drawn or played: they keep the values that the scripts set, and the speaker prints a line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

  public enum FilterMode { Point, Bilinear, Trilinear }

  public enum MeshTopology { Triangles, Quads, Lines, LineStrip, Points }

  public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

  public enum TextAlignment { Left, Center, Right }

  public class Texture : Object {
    public FilterMode filterMode = FilterMode.Bilinear;

    public Texture(string name, int width, int height) {
      this.name = name;
      this.width = width;
      this.height = height;
    }

    public int width { get; private set; }
    public int height { get; private set; }
  }

  public class Sprite : Object {
    public Sprite(string name, Texture texture, Rect rect) {
      this.name = name;
      this.texture = texture;
      this.rect = rect;
    }

    public Texture texture { get; private set; }
    public Rect rect { get; private set; }

    public Rect textureRect {
      get { return rect; }
    }
  }

  public class Material : Object {
    public Texture mainTexture;

    public Material(string name) {
      this.name = name;
    }

    public Material(Material source) {
      name = source.name;
      mainTexture = source.mainTexture;
    }
  }

  public class Mesh : Object {
    List<Vector3> vertexList = new List<Vector3>();

    public Vector3[] vertices {
      get { return vertexList.ToArray(); }
    }

    public void Clear() {
      vertexList.Clear();
    }

    public void SetVertices(List<Vector3> inVertices) {
      vertexList = inVertices.ToList();
    }

    /// <summary>
    /// This method and the three below drop the normals, UVs, colours and indices they are given in
    /// this stub, unlike Unity, which stores them on the mesh; only the vertices set above are kept
    /// and read back.
    /// </summary>
    public void SetNormals(List<Vector3> inNormals) {
    }

    public void SetUVs(int channel, List<Vector2> uvs) {
    }

    public void SetColors(List<Color> inColors) {
    }

    public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
    }
  }

  public class CanvasRenderer : Component {
    [NonSerialized] internal Mesh mesh;
    [NonSerialized] internal Material material;

    public void SetMesh(Mesh mesh) {
      this.mesh = mesh;
    }

    /// <summary>
    /// The texture argument is ignored in this stub, unlike Unity, where SetMaterial also assigns
    /// it as the texture the renderer draws with.
    /// </summary>
    public void SetMaterial(Material material, Texture texture) {
      this.material = material;
    }

    public void Clear() {
      mesh = null;
    }
  }

  public class Renderer : Component {
    public bool enabled = true;
  }

  public class SpriteRenderer : Renderer {
    public Sprite sprite;
    public string sortingLayerName = "Default";
    public bool flipX;
    public Color color = Color.white;
    public Vector2 size = new Vector2(1, 1);
    public SpriteMaskInteraction maskInteraction;
  }

  public class Collider2D : Behaviour {
    [NonSerialized] internal bool mouseOver;

    /// <summary>
    /// Always false in this stub, unlike Unity, where a collider tests the point against its own
    /// shape; only BoxCollider2D below overrides it with a real test.
    /// </summary>
    public virtual bool OverlapPoint(Vector2 point) {
      return false;
    }
  }

  // A box of size around its transform's position (moved by offset), both scaled with the transform.
  public class BoxCollider2D : Collider2D {
    public Vector2 size = new Vector2(1, 1);
    public Vector2 offset;

    /// <summary>
    /// Rotation is not taken into account here, unlike Unity, where a turned BoxCollider2D tests
    /// the point against the turned box.
    /// </summary>
    public override bool OverlapPoint(Vector2 point) {
      var scale = transform.lossyScale;
      var centre = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
      return Math.Abs(point.x - centre.x) <= Math.Abs(size.x * scale.x) / 2 && Math.Abs(point.y - centre.y) <= Math.Abs(size.y * scale.y) / 2;
    }
  }

  public class AudioClip : Object {
    public AudioClip(string name) {
      this.name = name;
    }
  }

  // The speaker: a line for each sound played or stopped.
  public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool loop;
    public float volume = 1;
    [NonSerialized] AudioClip playing;

    public void Play() {
      playing = clip;
      if (clip != null) {
        Engine.Print("play: " + clip.name);
      }
    }

    public void Stop() {
      if (playing != null) {
        Engine.Print("stop: " + playing.name);
      }
      playing = null;
    }

    public void PlayOneShot(AudioClip clip, float volumeScale) {
      if (clip != null) {
        Engine.Print("sound: " + clip.name);
      }
    }
  }

  public class AnimationEvent {
    public float time;
    public string functionName;
  }

  public class AnimationClip : Object {
    internal List<AnimationEvent> events = new List<AnimationEvent>();

    public AnimationClip(string name, float length) {
      this.name = name;
      this.length = length;
    }

    public float length { get; private set; }

    public void AddEvent(AnimationEvent evt) {
      events.Add(evt);
    }
  }

  // A placeholder controller: its layers' names and its clips (the first one is the default state).
  public class RuntimeAnimatorController : Object {
    internal string[] layers;
    internal List<AnimationClip> clips = new List<AnimationClip>();

    public RuntimeAnimatorController(string name, params string[] layerNames) {
      this.name = name;
      layers = layerNames.Length > 0 ? layerNames : new[] { "Base Layer" };
    }

    public void AddClip(AnimationClip clip) {
      clips.Add(clip);
    }
  }

  public struct AnimatorStateInfo {
    internal string name;

    public float normalizedTime { get; internal set; }

    public bool IsName(string name) {
      return this.name == name || (this.name != null && name.EndsWith("." + this.name));
    }
  }

  public class Animator : Behaviour {
    internal class State {
      public string name;
      public float time;
    }

    RuntimeAnimatorController controller;
    [NonSerialized] internal List<State> states = new List<State> { new State() };
    [NonSerialized] internal Dictionary<string, bool> bools = new Dictionary<string, bool>();

    public RuntimeAnimatorController runtimeAnimatorController {
      get { return controller; }
      set {
        controller = value;
        states = new List<State> { new State { name = DefaultState() } };
      }
    }

    string DefaultState() {
      return controller != null && controller.clips.Count > 0 ? controller.clips[0].name : null;
    }

    AnimationClip Clip(string state) {
      return controller == null ? null : controller.clips.FirstOrDefault((c) => c.name == state);
    }

    float Length(string state) {
      var clip = Clip(state);
      return clip != null && clip.length > 0 ? clip.length : 1;
    }

    State Layer(int layer) {
      if (states[0].name == null) {
        states[0].name = DefaultState();
      }
      while (states.Count <= layer) {
        states.Add(new State());
      }
      return states[layer];
    }

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
      var state = Layer(Math.Max(layer, 0));
      if (state.name == stateName && float.IsNegativeInfinity(normalizedTime)) {
        return;
      }
      state.name = stateName;
      state.time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * Length(stateName);
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
      var state = Layer(layerIndex);
      return new AnimatorStateInfo { name = state.name, normalizedTime = state.time / Length(state.name) };
    }

    public int GetLayerIndex(string layerName) {
      return controller == null ? (layerName == "Base Layer" ? 0 : -1) : Array.IndexOf(controller.layers, layerName);
    }

    /// <summary>
    /// The values are stored but drive no transitions in this stub, unlike Unity, where the
    /// controller's transitions read these parameters to change state.
    /// </summary>
    public void SetBool(string name, bool value) {
      bools[name] = value;
    }

    // Advances every layer; a clip's events passed in this step are sent to the GameObject as messages.
    public void Update(float deltaTime) {
      Layer(0);
      foreach (var state in states.ToList()) {
        float before = state.time;
        state.time += deltaTime;
        var clip = Clip(state.name);
        if (clip != null) {
          foreach (var evt in clip.events) {
            if (before < evt.time && evt.time <= state.time) {
              Engine.SendMessage(gameObject, evt.functionName);
            }
          }
        }
      }
    }
  }

  namespace U2D {
    public class SpriteAtlas : Object {
      Sprite[] sprites;

      public SpriteAtlas(string name, params Sprite[] sprites) {
        this.name = name;
        this.sprites = sprites;
      }

      public int spriteCount {
        get { return sprites.Length; }
      }

      // Like Unity's, it hands out clones named "NAME(Clone)".
      public Sprite GetSprite(string name) {
        var sprite = sprites.FirstOrDefault((s) => s.name == name);
        return sprite == null ? null : Copy(sprite);
      }

      public int GetSprites(Sprite[] result) {
        int n = Math.Min(result.Length, sprites.Length);
        for (int i = 0; i < n; i++) {
          result[i] = Copy(sprites[i]);
        }
        return n;
      }

      static Sprite Copy(Sprite sprite) {
        return new Sprite(sprite.name + "(Clone)", sprite.texture, sprite.rect);
      }
    }
  }
}
