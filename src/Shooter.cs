/*
 * A fixed enemy that, while idle, casts a ray along its facing and on seeing the player starts a
 * countdown of DELAY Main calls. Five calls in it plays the shoot scene, and fifteen calls later
 * it fires a Bullet. It scans again only when the countdown reaches zero. Stomps kill it, and
 * Reset reactivates it and clears its dead mark.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shooter : Actor {
  public const float DELAY = 45f;
  public Vector2 rayOffset;
  public float count;
  public RaycastHit2D cast;
  public BoxCollider2D bc;

  public Shooter(string id, Pos p, Chunk chunk) : base(id, p, chunk){
    SetWorldById();
    collider = gameObject.GetComponent<BoxCollider2D>();
    Tile.map.colliderTileLookup[collider] = this;
    Tile.map.AddCollisionEnter(collider, Hit);
    anim = Tile.map.AddAnim(renderer, Lib.inst.shooterScenes, "idle" + world + Tile.DIR_TO_STRING[facing]);


    bc = collider as BoxCollider2D;
    switch(world){
      case Tile.World.A:
        rayOffset = bc.offset;
        break;
      case Tile.World.B:
        // World B mirrors the y part of the ray origin's offset.
        rayOffset = new Vector2(bc.offset.x, -bc.offset.y);
        break;
    }
    prop |= Tile.Prop.STOMP_DEATH;
    Tile.map.actors.Add(this);
    CheckDeadHide();
  }

  public override void Main(){
    // An inactive player cancels any countdown in progress.
    if (Tile.gc.player.active){
      if (count > 0){
        float prevCount = count;
        count--;
        // Counting down from 45, the shoot scene starts when count reaches 40 and the shot fires
        // at 25. The remaining 25 calls act as a pause before the next scan.
        if (prevCount > (DELAY - 5f) && count <= (DELAY - 5f)){
          anim.SetScene("shoot" + world + Tile.DIR_TO_STRING[facing]);
        } else if (prevCount > (DELAY - 5f - 15f) && count <= (DELAY - 5f - 15f)){
          Shoot();
        }
      } else {
        // only detect until containing block dies
        if (anim.name != "hide"){
          cast = Physics2D.Raycast((Vector2)transform.position + rayOffset, facing == Tile.Dir.LEFT ? Vector2.left : Vector2.right, 240f, Tile.BUMP_MASK[world] | Tile.PLAYER_MASK[world]);
          if (cast.collider == Tile.gc.player.collider){
            count += DELAY;
          }
        }
      }
    } else {
      count = 0f;
    }
  }

  public void Shoot(){
    SoundManager.QueueSound("shoot");
    Bullet b = Tile.CreateTile("Bullet", default(Pos), "tile", chunk) as Bullet;
    b.Assign(this, world, facing);
  }

  /// <summary>
  /// Swapping players always stomp. Otherwise the threshold is the collider's y offset above the
  /// origin in world A, or below it in world B.
  /// </summary>
  public void Hit(Collision2D c){
    if (Tile.gc.player.state == Player.State.SWAP
        || Tile.gc.player.world == Tile.World.A && Tile.gc.player.transform.localPosition.y > transform.localPosition.y + bc.offset.y
        || Tile.gc.player.world == Tile.World.B && Tile.gc.player.transform.localPosition.y < transform.localPosition.y - bc.offset.y
      ){
      Death();
      SoundManager.QueueSound("stomp-enemy");
      Tile.gc.player.Jump(Tile.gc.player.stats.jumpSpeed, false, true);
    } else {
      Tile.gc.player.Hit(this);
    }
  }

  public override void Death(){
    chunk.SetDead(chunkPos);
    Tile.map.TempAnim(transform.localPosition, "shooterDie", Lib.inst.shooterScenes, "die" + world + Tile.DIR_TO_STRING[facing], 0, 0f, "tile");
    anim.SetScene("hide");
    gameObject.SetActive(false);
    Tile.gc.AchievementKill(this);
  }

  /// <summary>
  /// A deactivated shooter returns with a respawn effect and a delayed idle scene; an active one
  /// just snaps to idle. Either way its dead mark is cleared.
  /// </summary>
  public override void Reset(){
    if (!gameObject.activeInHierarchy){
      gameObject.SetActive(true);
      Vector3 colliderOffset = (Vector3)bc.offset;
      // Scaled by the world's WORLD_SCALE value before being added to the position for the respawn
      // effect.
      colliderOffset.y *= WORLD_SCALE[world];
      Tile.map.TempAnim(transform.localPosition + colliderOffset, "respawn", Lib.inst.respawnScenes, "idle", 0, 0f, "deathFx");
      anim.DelayScene(6, "idle" + world + Tile.DIR_TO_STRING[facing]);
    } else {
      anim.SetScene("idle" + world + Tile.DIR_TO_STRING[facing]);
    }
    if (chunk.deadMap.ContainsKey(chunkPos)){ chunk.deadMap.Remove(chunkPos); }
  }

  /// <summary>
  /// Passes false to the base whatever the caller asked, so a shooter is never pooled.
  /// </summary>
  public override void Kill(bool pool = true){
    anim.active = false;
    base.Kill(false);
  }
}
