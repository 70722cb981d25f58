/*
 * Draws the four edges of a rectangle as debug lines, corner to corner, and swaps in a long fixed
 * duration when the caller asks for a permanent outline.
 */
using UnityEngine;

/// <summary>
/// Debug outlines drawn with Debug.DrawLine.
/// </summary>
public static class VectorLayer {
  // Seconds a permanent outline lasts.
  public const float PERMANENT = 3600f;

  public static void Rectangle(Rect r, Color c, float duration, bool permanent) {
    if (permanent) {
      duration = PERMANENT;
    }
    // The rectangle's x and y are its bottom-left corner, so Rect(0, 0, 16, 8) draws (0,0) to
    // (16,0) to (16,8) to (0,8) and back.
    Vector3 bl = new Vector3(r.x, r.y);
    Vector3 br = new Vector3(r.x + r.width, r.y);
    Vector3 tr = new Vector3(r.x + r.width, r.y + r.height);
    Vector3 tl = new Vector3(r.x, r.y + r.height);
    Debug.DrawLine(bl, br, c, duration);
    Debug.DrawLine(br, tr, c, duration);
    Debug.DrawLine(tr, tl, c, duration);
    Debug.DrawLine(tl, bl, c, duration);
  }
}
