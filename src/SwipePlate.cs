using UnityEngine;

/// <summary>
/// Turns a mouse or touch drag into a swipe direction that lasts one frame.
/// </summary>
public class SwipePlate : MonoBehaviour {
  public static Tile.Dir swipe;

  bool dragging;
  Vector3 start;

  void Update() {
    swipe = Tile.Dir.NONE;
    if (!Input.GetMouseButton(0)) {
      dragging = false;
      return;
    }

    Vector3 p = Input.mousePosition;
    if (!dragging) {
      dragging = true;
      start = p;
      return;
    }

    Vector3 drag = p - start;
    if (drag.magnitude > Player.SWIPE_TOLERANCE) {
      // Screen y is up.
      if (Mathf.Abs(drag.x) > Mathf.Abs(drag.y)) {
        swipe = drag.x > 0 ? Tile.Dir.RIGHT : Tile.Dir.LEFT;
      } else {
        swipe = drag.y > 0 ? Tile.Dir.UP : Tile.Dir.DOWN;
      }
      // A new drag starts here.
      start = p;
    }
  }
}
