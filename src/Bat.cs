using UnityEngine;

/// <summary>
/// Enemy that flies along its facing at a constant speed, turns at a bump or at the loaded map
/// edges, hurts the player on contact and dies when stomped.
/// </summary>
public class Bat : Actor {
  public const float SPEED = 1f;
  public const float PROBE_WIDTH = 2f;
  public Tile.Dir startFacing;
  public BoxCollider2D bc;

  public Bat(string id, Pos p, Chunk chunk) : base(id, p, chunk){
    SetWorldById();
    startFacing = facing;
    gameObject.layer = Tile.PLAYER_LAYER[world];
    collider = bc = gameObject.GetComponent<BoxCollider2D>();
    Tile.map.colliderTileLookup[collider] = this;
    Tile.map.AddCollisionEnter(collider, Hit);
    bumpEffectorDist = (bc.size.x + Map.SCALE) / 2f;
    anim = Tile.map.AddAnim(renderer, Lib.inst.batScenes, "idle" + world + Tile.DIR_TO_STRING[facing]);
    prop |= Tile.Prop.STOMP_DEATH;
    Tile.map.actors.Add(this);
    CheckDeadHide();
  }

  public override void Main(){
    if (anim.name == "hide" || !gameObject.activeSelf){
      return;
    }
    DetectBump();
    transform.localPosition += Tile.DIR_TO_STEP[facing] * SPEED;
  }

  /// <summary>
  /// Probes a thin box just ahead of the body (inset from its top and bottom so the floor it walks
  /// on does not count) and turns on a bump or past the first or last loaded x.
  /// </summary>
  public void DetectBump(){
    Vector2 center = (Vector2)transform.position + bc.offset;
    Vector2 half = bc.size * 0.5f;
    float inset = Mathf.Min(4f, half.y * 0.5f);
    float x = facing == Tile.Dir.RIGHT ? center.x + half.x : center.x - half.x - PROBE_WIDTH;
    Collider2D[] tileList = Physics2D.OverlapAreaAll(new Vector2(x, center.y - half.y + inset), new Vector2(x + PROBE_WIDTH, center.y + half.y - inset), Tile.TILE_LEDGE_FLOOR_MASK[world]);
    bool matched = false;
    for (int i = 0; i < tileList.Length; i++){
      if (IsBumpCollision(tileList[i])){
        matched = true;
        break;
      }
    }
    if (matched || (facing == Tile.Dir.LEFT && Tile.map.firstX() > transform.localPosition.x) || (facing == Tile.Dir.RIGHT && Tile.map.lastX() < transform.localPosition.x)){
      facing = Tile.FLIP_DIR[facing];
      anim.SetScene("idle" + world + Tile.DIR_TO_STRING[facing]);
    }
  }

  public void Hit(Collision2D c){
    // A stomp is the player swapping, or above the body's middle (below it in world B).
    float middle = transform.localPosition.y + bc.offset.y;
    if (Tile.gc.player.state == Player.State.SWAP
        || Tile.gc.player.world == Tile.World.A && Tile.gc.player.transform.localPosition.y > middle
        || Tile.gc.player.world == Tile.World.B && Tile.gc.player.transform.localPosition.y < middle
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
    Tile.map.TempAnim(transform.localPosition, "batDie", anim.scenes, "die" + world + Tile.DIR_TO_STRING[facing], 0, 0f, "deathFx");
    anim.SetScene("hide");
    gameObject.SetActive(false);
    Tile.gc.AchievementKill(this);
  }

  public override void Reset(){
    facing = startFacing;
    SetGfxToTile();
    // Tile placement turns the transform with the chunk; the facing scenes draw the direction.
    transform.localRotation = Quaternion.identity;
    if (!gameObject.activeSelf){
      gameObject.SetActive(true);
      Tile.map.TempAnim(transform.localPosition + (Vector3)bc.offset, "respawn", Lib.inst.respawnScenes, "idle", 0, 0f, "deathFx");
      anim.DelayScene(6, "idle" + world + Tile.DIR_TO_STRING[facing], true);
    } else {
      anim.SetScene("idle" + world + Tile.DIR_TO_STRING[facing], true);
    }
    if (chunk.deadMap.ContainsKey(chunkPos)){ chunk.deadMap.Remove(chunkPos); }
  }

  public override void Kill(bool pool = true){
    anim.active = false;
    base.Kill(false);
  }
}
