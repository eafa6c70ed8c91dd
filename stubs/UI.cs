// Stand-in for the Unity engine's UI, events and event system (see README.md), and for the GAF movie clip player.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  public class UnityEvent {
    List<UnityAction> listeners = new List<UnityAction>();

    public void AddListener(UnityAction call) {
      listeners.Add(call);
    }

    public void Invoke() {
      foreach (var call in listeners.ToList()) {
        call();
      }
    }
  }

  public class UnityEvent<T0> {
    List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

    public void AddListener(UnityAction<T0> call) {
      listeners.Add(call);
    }

    public void Invoke(T0 arg0) {
      foreach (var call in listeners.ToList()) {
        call(arg0);
      }
    }
  }
}

namespace UnityEngine.EventSystems {
  public interface IPointerDownHandler {
    void OnPointerDown(PointerEventData eventData);
  }

  public class PointerEventData {
    public Vector2 position;

    public PointerEventData(EventSystem eventSystem) {
    }
  }

  public struct RaycastResult {
    public GameObject gameObject;
  }

  // The UI object under the pointer is the one that the host names (Engine.Press).
  public class EventSystem : MonoBehaviour {
    public static EventSystem current {
      get { return FindObjectOfType<EventSystem>(); }
    }

    public bool IsPointerOverGameObject() {
      return Engine.pointerOverUI && Engine.pointerOverUI.activeInHierarchy;
    }

    /// <summary>
    /// Ignores the event's position and any raycasters, unlike Unity, which casts at
    /// eventData.position.
    /// </summary>
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
      raycastResults.Clear();
      if (IsPointerOverGameObject()) {
        raycastResults.Add(new RaycastResult { gameObject = Engine.pointerOverUI });
      }
    }
  }
}

namespace UnityEngine.UI {
  using UnityEngine.Events;

  public class VertexHelper {
    public void Clear() {
    }
  }

  public abstract class Graphic : MonoBehaviour {
    /// <summary>
    /// Both dirty calls do nothing in this stub, whereas Unity queues the graphic's material or
    /// mesh to be rebuilt.
    /// </summary>
    public virtual void SetMaterialDirty() {
    }

    public virtual void SetVerticesDirty() {
    }

    protected virtual void OnPopulateMesh(VertexHelper vh) {
    }
  }

  public class Image : Graphic {
    public Sprite sprite;

    public void SetNativeSize() {
      var rt = transform as RectTransform;
      if (sprite != null && rt != null) {
        rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
      }
    }
  }

  public class Text : Graphic {
    public string text;
  }

  public class Button : MonoBehaviour {
    public UnityEvent onClick = new UnityEvent();
  }

  public class Toggle : MonoBehaviour {
    public bool isOn;
    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
  }
}

namespace GAF.Core {
  // Stand-in for the GAF movie clip player: plays its frames at 30 a second from frame 1 when the scene starts.
  public class GAFMovieClip : MonoBehaviour {
    bool playing = true;
    float time;

    public uint currentFrameNumber { get; private set; }

    public bool isPlaying() {
      return playing;
    }

    public void pause() {
      playing = false;
    }

    void Awake() {
      currentFrameNumber = 1;
    }

    void Update() {
      if (playing) {
        time += Time.deltaTime;
        currentFrameNumber = 1 + (uint)Mathf.FloorToInt(time * 30 + 0.0001f);
      }
    }
  }
}
