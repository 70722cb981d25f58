using UnityEngine;

/// <summary>
/// A spike block that hurts the player on contact and kills a runner that meets it.
/// </summary>
public class Spike : Tile {

  public Spike(string id, Pos p, Chunk chunk) : base(id, p, "entity", chunk) {
    SetWorldById();
    collider = gameObject.GetComponent<BoxCollider2D>();
    collider.isTrigger = true;
    prop |= Prop.KILL_RUNNER;
    map.colliderTileLookup[collider] = this;
    map.AddColliderEnter(collider, Hit);
  }

  public void Hit(Collider2D c) {
    if (gc.player.active) {
      gc.player.Hit(this);
    }
  }

  public override void Kill(bool pool = true) {
    // A prefab instance: destroyed rather than pooled.
    base.Kill(false);
  }
}
