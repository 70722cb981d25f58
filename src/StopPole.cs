using UnityEngine;

/// <summary>
/// A pole whose trigger stops the player (StopPoleA/B); base of Checkpoint.
/// </summary>
public class StopPole : Tile {
  // Player contacts with the trigger.
  public int contacts;

  public StopPole(string name, Pos p, Chunk chunk) : base(name, p, "entity", chunk) {
    SetWorldById();
    collider = gameObject.GetComponent<BoxCollider2D>();
    collider.isTrigger = true;
    map.AddColliderEnter(collider, Enter);
    map.AddColliderExit(collider, Exit);
    anim = map.AddAnim(renderer, Lib.inst.stopPoleScenes, "idle" + world, false, 0, true);
  }

  public void Enter(Collider2D c) {
    contacts++;
    HitTrigger();
  }

  public void Exit(Collider2D c) {
    contacts--;
  }

  public virtual void HitTrigger() {
    if (contacts > 0) {
      gc.player.StopAndWait();
    }
  }

  public override void Reset() {
    contacts = 0;
  }

  public override void Kill(bool pool = true) {
    // A prefab copy: destroyed, never pooled.
    base.Kill(false);
  }
}
