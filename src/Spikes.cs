using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A floor cell topped with spikes: solid like a floor, with a sensor above its top that hurts the
/// player and kills runners.
/// </summary>
public class Spikes : Tile {
  public static Vector2 SENSOR_SIZE = new Vector2(14f, 6f);
  // The floor cell's top is 8 above its centre; the sensor stands on it, out of world B's reach.
  public static Vector2 SENSOR_OFFSET = new Vector2(0f, 11f);

  public Spikes(string id, Pos p, Chunk chunk) : base(id, p, "floor", chunk) {
    AddFloor();
    prop |= Prop.KILL_RUNNER;
    BoxCollider2D sensor = Recycler.Get(Vector3.zero, SENSOR_SIZE, SENSOR_OFFSET, "spikes", transform, detectorIndex);
    sensor.isTrigger = true;
    map.colliderTileLookup[sensor] = this;
    map.AddColliderEnter(sensor, Hit);
    colliders = new List<Collider2D>() { sensor };
  }

  public void Hit(Collider2D c) {
    if (gc.player.active) {
      gc.player.Hit(this);
    }
  }
}
