using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bounces the player that touches it up by the spring ratio of a jump.
/// </summary>
public class Spring : Tile {
  public static Vector2 SENSOR_SIZE = new Vector2(14f, 10f);

  public Spring(string id, Pos p, Chunk chunk) : base(id, p, "entity", chunk) {
    SetWorldById();
    // The sensor leans toward the ground side the spring stands on.
    BoxCollider2D sensor = Recycler.Get(Vector3.zero, SENSOR_SIZE, new Vector2(0f, -3f * WORLD_SCALE[world]), "spring", transform, detectorIndex);
    sensor.isTrigger = true;
    map.AddColliderEnter(sensor, Hit);
    colliders = new List<Collider2D>() { sensor };
    anim = map.AddAnim(renderer, Lib.inst.springScenes, "idle" + world);
  }

  public void Hit(Collider2D c) {
    if (!gc.player.active || gc.player.state != Player.State.IDLE) {
      return;
    }
    gc.player.Jump(gc.player.stats.jumpSpeed * gc.player.stats.springRatio, false);
    anim.SetScene("bounce" + world, true);
    SoundManager.QueueSound("spring");
  }
}
