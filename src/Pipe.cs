using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A 2x2 pipe piece. Pieces 1..6 are straights and corners; 7..10 are mouths facing up, right,
/// down and left whose sensor takes the player in. The player walks the chain through
/// Player.StepPipe.
/// </summary>
public class Pipe : Tile {
  public const float HALF = 16f;
  public const float SENSOR_REACH = 6f;
  public const float SENSOR_DEPTH = 8f;
  public const float SENSOR_WIDTH = 24f;
  // Frames after an exit in which the mouth ignores the player, who still stands in its sensor.
  public const int EXIT_GRACE = 10;
  public const int NEVER = -1000;

  // Openings of each piece by idN, before the chunk turns it.
  public static Dir[] OPENINGS = new Dir[] {
    Dir.NONE,
    Dir.LEFT | Dir.RIGHT,
    Dir.UP | Dir.DOWN,
    Dir.UP | Dir.RIGHT,
    Dir.RIGHT | Dir.DOWN,
    Dir.DOWN | Dir.LEFT,
    Dir.LEFT | Dir.UP,
    Dir.UP | Dir.DOWN,
    Dir.RIGHT | Dir.LEFT,
    Dir.DOWN | Dir.UP,
    Dir.LEFT | Dir.RIGHT,
  };
  public static Dir[] MOUTHS = new Dir[] {
    Dir.NONE, Dir.NONE, Dir.NONE, Dir.NONE, Dir.NONE, Dir.NONE, Dir.NONE,
    Dir.UP, Dir.RIGHT, Dir.DOWN, Dir.LEFT,
  };

  // The clang art is drawn for the UP|RIGHT corner; the others turn it clockwise like Tile.ROT.
  public static Dictionary<Dir, Trans> CLANG_TRANS = new Dictionary<Dir, Trans>() {
    { Dir.UP | Dir.RIGHT, new Trans(Quaternion.identity, Vector3.one) },
    { Dir.RIGHT | Dir.DOWN, new Trans(Quaternion.Euler(0, 0, -90), Vector3.one) },
    { Dir.DOWN | Dir.LEFT, new Trans(Quaternion.Euler(0, 0, 180), Vector3.one) },
    { Dir.LEFT | Dir.UP, new Trans(Quaternion.Euler(0, 0, 90), Vector3.one) },
  };

  public Dir pipeDir;
  public Dir entryDir;
  public bool isCorner;
  public int exitCount = NEVER;
  public BoxCollider2D sensor;

  public Pipe(string id, Pos p, Chunk chunk) : base(id, p, "tile", chunk) {
    SetWorldById();
    isCorner = idN >= 3 && idN <= 6;
    pipeDir = Turn(OPENINGS[idN]);
    entryDir = Turn(MOUTHS[idN]);

    collider = gameObject.GetComponent<BoxCollider2D>();
    map.colliderTileLookup[collider] = this;
    // The transform keeps the chunk's turn, so the animation must not reset it.
    anim = map.AddAnim(renderer, Lib.inst.pipeScenes, "idle", false, 0, true);

    Dir mouth = MOUTHS[idN];
    if (mouth != Dir.NONE) {
      // Built in the piece's own frame: the transform turns it with the piece.
      bool vertical = (mouth & (Dir.UP | Dir.DOWN)) != Dir.NONE;
      Vector3 local = DIR_TO_STEP[mouth] * (HALF + SENSOR_REACH - SENSOR_DEPTH * 0.5f);
      Vector2 size = vertical ? new Vector2(SENSOR_WIDTH, SENSOR_DEPTH) : new Vector2(SENSOR_DEPTH, SENSOR_WIDTH);
      sensor = Recycler.Get(local, size, Vector2.zero, "pipeSensor", transform, detectorIndex);
      sensor.isTrigger = true;
      map.AddColliderEnter(sensor, SensorEnter);
      colliders = new List<Collider2D>() { sensor };
    }
  }

  /// <summary>
  /// Mirrors left and right when the tile is flipped, then turns with the chunk, in the order
  /// Tile.PutAtTile applies them to the transform.
  /// </summary>
  public Dir Turn(Dir d) {
    if (flippedX) {
      Dir sides = d & (Dir.LEFT | Dir.RIGHT);
      d &= ~(Dir.LEFT | Dir.RIGHT);
      if ((sides & Dir.LEFT) != Dir.NONE) d |= Dir.RIGHT;
      if ((sides & Dir.RIGHT) != Dir.NONE) d |= Dir.LEFT;
    }
    return (Dir)RotateBits((int)d, -chunk.rot, (int)ALL_DIRS, 4);
  }

  public void SensorEnter(Collider2D c) {
    if (gc.player == null || !gc.player.active || gc.player.state != Player.State.IDLE) {
      return;
    }
    int sinceExit = gc.frameCount - exitCount;
    if (sinceExit >= 0 && sinceExit < EXIT_GRACE) {
      return;
    }
    EnterPipe();
  }

  public void EnterPipe() {
    gc.player.BeginPipe(this);
    anim.SetScene("entering", true);
  }

  public void UsePipe() {
    exitCount = gc.frameCount;
    anim.SetScene("entering", true);
  }

  public override void Reset() {
    // Map.Reset restarts the frame count.
    exitCount = NEVER;
    anim.SetScene("idle");
  }

  public override void Kill(bool pool = true) {
    // The prefab is destroyed; the pooled sensor goes back first.
    if (sensor != null) {
      Recycler.Put(sensor);
    }
    base.Kill(false);
  }
}
