using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An actor that loops along the path stored at its cell in chunk.paths (Gem, Saw).
/// </summary>
public class PathActor : Actor {
  // Units per frame.
  public const float SPEED = 1f;

  public Pos[] path;
  public int pathIndex;

  public PathActor(string id, Pos p, Chunk chunk) : base(id, p, chunk) {
    if (chunk.paths.ContainsKey(chunkPos)) {
      path = Pos.ParsePath(chunk.paths[chunkPos]);
      // Path points are chunk cells; make them map cells.
      Pos origin = chunk.GetPos();
      for (int i = 0; i < path.Length; i++) {
        path[i] = path[i] + origin;
      }
      // Head for the point after the one it starts on.
      pathIndex = (path.Length > 1 && path[0] == pos) ? 1 : 0;
      map.actors.Add(this);
    }
  }

  public override void Main() {
    if (path == null || path.Length == 0) {
      return;
    }
    Vector3 target = ScreenVec(path[pathIndex]);
    transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, SPEED);
    if (Vector3.Distance(transform.localPosition, target) < TOLERANCE) {
      pathIndex = (pathIndex + 1) % path.Length;
    }
  }

  /// <summary>
  /// A dot on every cell the path crosses; kept in renderers so Kill returns them with the tile.
  /// </summary>
  public void AddPathDots() {
    if (path == null) {
      return;
    }
    if (renderers == null) {
      renderers = new List<SpriteRenderer>();
    }

    List<Pos> cells = new List<Pos>();
    for (int i = 0; i < path.Length; i++) {
      Pos cell = path[i];
      Pos next = path[(i + 1) % path.Length];
      AddPathDot(cell, cells);
      while (cell != next) {
        cell.Step(next);
        AddPathDot(cell, cells);
      }
    }
  }

  void AddPathDot(Pos cell, List<Pos> cells) {
    if (cells.Contains(cell)) {
      return;
    }
    cells.Add(cell);
    renderers.Add(Recycler.Get(ScreenVec(cell), Lib.inst.pathDot, "back", "pathDot"));
  }
}
