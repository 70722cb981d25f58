// Stand-in for the Unity engine, not the engine: rendering types that only hold state.
using System;

namespace UnityEngine {
  public class Texture2D : Object {
    public int width { get; }
    public int height { get; }

    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
    }
  }

  public class Sprite : Object {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    // In pixels from the rect's bottom-left corner.
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Bounds bounds { get; private set; }

    // pivot is given from 0 to 1 across the rect.
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
      Vector2 px = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
      Vector2 size = rect.size / pixelsPerUnit;
      Vector2 center = (rect.size * 0.5f - px) / pixelsPerUnit;
      return new Sprite {
        texture = texture, rect = rect, pivot = px, pixelsPerUnit = pixelsPerUnit,
        bounds = new Bounds(center, size)
      };
    }
  }

  public class Renderer : Component {
    public bool enabled { get; set; } = true;
    public string sortingLayerName { get; set; } = "Default";
    public int sortingOrder { get; set; }
  }

  public class SpriteRenderer : Renderer {
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
  }

  public class MeshRenderer : Renderer {
  }

  public class TextMesh : Component {
    public string text { get; set; } = "";
  }

  public class Camera : Behaviour {
    public float orthographicSize { get; set; } = 5f;

    // The first enabled camera on an active object.
    public static Camera main {
      // No tag is checked here, unlike Unity, where Camera.main returns only an enabled camera
      // tagged MainCamera.
      get {
        foreach (Camera c in EngineLoop.cameras) {
          if (!c.destroyed && c.enabled && c.m_gameObject.activeInHierarchy) return c;
        }
        return null;
      }
    }
  }

  public static class Screen {
    /// <summary>
    /// Fixed, settable sizes here; in Unity, Screen.width and Screen.height are read-only and give
    /// the current window's size.
    /// </summary>
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
  }

  public class Animator : Behaviour {
    public RuntimeAnimatorController runtimeAnimatorController { get; set; }
  }

  public class RuntimeAnimatorController : Object {
    public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
  }

  public class AnimationClip : Object {
    public float length { get; set; }
  }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class HeaderAttribute : Attribute {
    public readonly string header;

    public HeaderAttribute(string header) {
      this.header = header;
    }
  }
}
