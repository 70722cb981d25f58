// Stand-in for the Unity engine, not the engine: the UI pieces the game's scripts use.
using UnityEngine.Events;

namespace UnityEngine {
  public class RectTransform : Transform {
    public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
  }
}

namespace UnityEngine.UI {
  // Adding an Image gives its object a RectTransform.
  public class Image : MonoBehaviour {
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public RectTransform rectTransform => transform as RectTransform;
  }

  public class Button : MonoBehaviour {
    public class ButtonClickedEvent : UnityEvent {
    }

    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
  }
}
