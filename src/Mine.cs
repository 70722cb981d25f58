/*
 * A hazard tile. A pooled trigger collider routes each enter to Hit, which reports the mine to the
 * player. MineSmall gets a 6-unit sensor and the "small" scene; any other id gets a 12-unit sensor
 * and the world's idle scene.
 */
using UnityEngine;

public class Mine : Tile {

  public Trans trans;

  public Mine(string id, Pos p, Chunk chunk) : base(id, p, "entity", chunk) {
    SetWorldById();

    CircleCollider2D detector = Recycler.Get(new Vector3(0,0,0), 1, new Vector2(0,0), null, gameObject.transform, detectorIndex);
    collider = detector;
    detector.isTrigger = true;
    map.AddColliderEnter(collider, Hit);

    string scene = "idle";
    // trans stays null, so SetScene gets no transition.
    trans = null;
    switch (id) {
    case "MineSmall":
      detector.radius = 6f;
      scene = "small";
      break;
    default:
      scene = "idle" + world;
      detector.radius = 12f;
      break;
    }
    anim = map.AddAnim(renderer, Lib.inst.mineScenes, scene, false, 0, true);
    anim.SetScene(scene, true, string.Empty, trans);

    // Starts on the global frame count, not frame zero.
    anim.SetFrame(gc.frameCount);
  }

  public void Hit(Collider2D c) {
    gc.player.Hit(this);
  }

  public override void Kill(bool pool = true) {
    anim.active = false;
    base.Kill(pool);
  }

}

//:-|
