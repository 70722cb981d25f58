/*
 * A path-following hazard with a trigger circle from Recycler, parented to this object; any
 * collider entering it calls Hit, which always damages the player. Its idle frame starts from the
 * global frame count.
 */
using UnityEngine;

public class Saw : PathActor {

  public Saw(string id, Pos p, Chunk chunk) : base(id, p, chunk){
    SetWorldById();
    CircleCollider2D detector = Recycler.Get(Vector3.zero, 7.5f, Vector2.zero, null, gameObject.transform, Tile.detectorIndex);
    collider = detector;
    detector.isTrigger = true;
    Tile.map.AddColliderEnter(collider, Hit);
    anim = Tile.map.AddAnim(renderer, Lib.inst.sawScenes, "idle" + world);
    anim.SetFrame(Tile.gc.frameCount);
    AddPathDots();
  }

  public void Hit(Collider2D c){
    Tile.gc.player.Hit(this);
  }

  public override void Kill(bool pool = true){
    anim.active = false;
    base.Kill(pool);
  }
}
