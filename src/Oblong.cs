/*
 * An integer axis-aligned rectangle with half-open bounds: x and y are inside, while x + width and
 * y + height are not.
 */
using UnityEngine;

public class Oblong {

  public int x;
  public int y;
  public int width;
  public int height;

  public Oblong(int x = 0, int y = 0, int width = 0, int height = 0) {
    this.x = x;
    this.y = y;
    this.width = width;
    this.height = height;
  }

  /// <summary>
  /// The single offset is added to both axes.
  /// </summary>
  public void MoveTo(int x, int y, int offset = 0) {
    this.x = x + offset;
    this.y = y + offset;
  }

  public void MoveTo(Pos p, int offset = 0) {
    x = p.x + offset;
    y = p.y + offset;
  }

  /// <summary>
  /// Strict comparisons mean touching edges do not count: (0,0,2,2) and (2,0,2,2) do not intersect.
  /// </summary>
  public bool Intersects(Oblong o) {
    return o.x < x+width &&
           o.x+o.width > x &&
           o.y < y+height &&
           o.y+o.height > y;
  }

  public bool Contains(int x, int y) {
    return x >= this.x && 
           y >= this.y && 
           x < this.x + width && 
           y < this.y + height;
  }

  public bool Contains(Pos p) {
    return p.x >= this.x && 
           p.y >= this.y && 
           p.x < this.x + width && 
           p.y < this.y + height;
  }

}
