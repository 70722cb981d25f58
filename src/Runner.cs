/*
 * A ground enemy that stays idle until a ray along its facing reaches the player, then runs at a
 * fixed speed. It reverses when its forward probe meets a collider that IsBumpCollision accepts,
 * or when it passes the map's first or last x. It also triggers flap tiles it runs past. The
 * constructor builds world-dependent test areas from the box collider's size, with world B's areas
 * hanging below the origin. It registers the collider for collision callbacks and marks its chunk
 * cell in disableMap. Main drives the idle, running and stopping states, Hit decides between stomp
 * and damage, and Reset and Kill undo the runtime and chunk state.
 */
using System.Collections.Generic;
using UnityEngine;

public class Runner : Actor {
  public const float SPEED = 100f;
  public Vector2 rayOffset;
  public RaycastHit2D cast;
  public bool running;
  /// <summary>
  /// Set when running starts and cleared only by Reset. It turns on the off-screen kill in Main and
  /// blocks GarbageCollect.
  /// </summary>
  public bool travelled;
  public Tile.Dir startFacing;
  public float width;
  public float height;
  /// <summary>
  /// Corners of the tile-kill overlap area relative to the transform: the middle half of the width,
  /// spanning the body height above the origin in world A or below it in world B.
  /// </summary>
  public Vector2 topLeft;
  public Vector2 bottomRight;
  /// <summary>
  /// Probe corners just outside each side, 5 units in from the feet; adding testBox gives the
  /// opposite corner. In world A, testLeft (-w/2-2, 5) plus (2, h-10) spans x from -w/2-2 to -w/2
  /// and y from 5 to h-5.
  /// </summary>
  public Vector2 testLeft;
  public Vector2 testRight;
  public Vector2 testBox;

  public Runner(string id, Pos p, Chunk chunk) : base(id, p, chunk){
    SetWorldById();
    startFacing = facing;
    gameObject.layer = Tile.PLAYER_LAYER[world];
    collider = gameObject.GetComponent<BoxCollider2D>();
    Tile.map.colliderTileLookup[collider] = this;
    body = gameObject.GetComponent<Rigidbody2D>();
    // Gravity stays at zero while idle; Main sets it from WORLD_SCALE when running begins, and
    // Reset zeroes it again.
    body.gravityScale = 0;
    width = ((BoxCollider2D)collider).size.x;
    height = ((BoxCollider2D)collider).size.y;
    Tile.map.AddCollisionEnter(collider, Hit);
    // Kill removes this entry again.
    chunk.disableMap[chunkPos] = true;

    // Half the sum of the collider width and Map.SCALE.
    bumpEffectorDist = (((BoxCollider2D)collider).size.x + Map.SCALE) / 2f;

    anim = Tile.map.AddAnim(renderer, Lib.inst.runnerScenes, "idle" + world + Tile.DIR_TO_STRING[facing]);

    BoxCollider2D bc = collider as BoxCollider2D;
    switch(world){
      case Tile.World.A:
        topLeft = new Vector2(-width * 0.25f, height);
        bottomRight = new Vector2(width * 0.25f, 0f);
        rayOffset = bc.offset;
        // test grid cell for bump calc
        testLeft = new Vector2(-width * 0.5f - 2, 5f);
        testRight = new Vector2(width * 0.5f, 5f);
        testBox = new Vector2(2f, height - 10f);
        break;
      case Tile.World.B:
        topLeft = new Vector2(-width * 0.25f, 0f);
        bottomRight = new Vector2(width * 0.25f, -height);
        rayOffset = bc.offset;
        // test grid cell for bump calc
        testLeft = new Vector2(-width * 0.5f - 2, -height + 5f);
        testRight = new Vector2(width * 0.5f, -height + 5f);
        testBox = new Vector2(2f, height - 10f);
        break;
    }
    prop |= Tile.Prop.STOMP_DEATH;
    Tile.map.actors.Add(this);
    CheckDeadHide();
  }

  public override void Main(){
    if (anim.name != "hide"){
      if (running){
        Vector2 move = body.velocity;
        // Only x is overwritten each frame, so gravity still shapes vertical speed and a reversed
        // facing takes effect on the next call.
        move.x = facing == Tile.Dir.RIGHT ? SPEED : -SPEED;
        body.velocity = move;
        DetectBump();
        // kill by tile
        Collider2D[] tileList = Physics2D.OverlapAreaAll((Vector2)transform.position + topLeft, (Vector2)transform.position + bottomRight, Lib.inst.detectorMask);
        Collider2D tileHit = null;
        for (int i = 0; i < tileList.Length; i++){
          if (Tile.map.colliderTileLookup.ContainsKey(tileList[i])){
            tileHit = tileList[i];
            break;
          }
        }
        if (tileHit != null){
          if ((Tile.map.colliderTileLookup[tileHit].prop & Tile.Prop.KILL_RUNNER) != 0){
            Death();
          }
        } else {
          // if off screen and stopped, go idle
          if (!Tile.gc.OnScreen(transform.localPosition, width)){
            if (Mathf.Abs(body.velocity.y) < 0.1f){
              anim.SetScene("idle" + world + Tile.DIR_TO_STRING[facing]);
              body.velocity = Vector2.zero;
              // for rare cases of slanted runners (new rule, it should be flat at all times).
              body.gravityScale = 0f;
              running = false;
            }
          }
        }
      } else {
        if (Tile.gc.OnScreen(transform.localPosition, width)){
          // Looks 240 units ahead on the bump and player layers, so a bump collider between runner
          // and player blocks the sighting. The scan runs only while the runner is on screen.
          cast = Physics2D.Raycast((Vector2)transform.position + rayOffset, facing == Tile.Dir.RIGHT ? Vector2.right : Vector2.left, 240f, Tile.BUMP_MASK[world] | Tile.PLAYER_MASK[world]);
          if (cast.collider == Tile.gc.player.collider){
            running = true;
            travelled = true;
            body.gravityScale = WORLD_SCALE[world];
            anim.SetScene("run" + world + Tile.DIR_TO_STRING[facing]);
            SoundManager.QueueSound("runner" + Rng.GetInt1(3));
          }
        }
      }
    }
    // kill by distance
    if (travelled && !Tile.gc.OnScreen(transform.localPosition, CameraControl.WIDTH)){
      Kill();
    }
  }

  // iterates forward looking for flaps to flip on
  public void DetectBump(){
    // The probe box sits on the side the runner faces; its corners are that side's test point and
    // the point plus testBox.
    Collider2D[] tileList = Physics2D.OverlapAreaAll((Vector2)transform.position + (facing == Tile.Dir.LEFT ? testLeft : testRight), (Vector2)transform.position + (facing == Tile.Dir.LEFT ? testLeft + testBox : testRight + testBox), Tile.TILE_LEDGE_FLOOR_MASK[world]);
    bool matched = false;
    for (int i = 0; i < tileList.Length; i++){
      Collider2D c = tileList[i];
      if (IsBumpCollision(c)){
        matched = true;
        break;
      }
    }
    // Facing flips on a matched bump, or when the runner is left of firstX while facing left or
    // right of lastX while facing right.
    if (matched || (facing == Tile.Dir.LEFT && Tile.map.firstX() > transform.localPosition.x) || (facing == Tile.Dir.RIGHT && Tile.map.lastX() < transform.localPosition.x)){
      // reverse facing, play flip anim
      facing = Tile.FLIP_DIR[facing];
      anim.SetScene("run" + world + Tile.DIR_TO_STRING[facing]);
    }

    // if touching flap, make anim
    Collider2D[] detectorList = Physics2D.OverlapCircleAll((Vector2)transform.position + new Vector2(0, height * 0.5f), height * 0.45f, Tile.TILE_LEDGE_FLOOR_MASK[world]);
    foreach(Collider2D detected in detectorList){
      if (detected != null && detected != collider && Tile.map.colliderTileLookup.ContainsKey(detected)){
        Tile t = Tile.map.colliderTileLookup[detected];
        if (t.effector != null && t.anim != null){
          switch(facing){
            case Tile.Dir.RIGHT:
              if (transform.localPosition.x > t.transform.localPosition.x && t.anim.name != "flap" + t.world){
                t.FlapTrigger();
              }
              break;
            case Tile.Dir.LEFT:
              if (transform.localPosition.x < t.transform.localPosition.x && t.anim.name != "flap" + t.world){
                t.FlapTrigger();
              }
              break;
          }
        }
      }
    }
  }

  void OnTriggerEnter2D(Collider2D c){
    if (Tile.map.colliderEnters.ContainsKey(c)){
      Tile.map.colliderEnters[c](c);
    }
  }

  /// <summary>
  /// A stomp counts when the player is swapping, or in world A is above the origin by more than 30%
  /// of the height, or mirrored below in world B. E.g. height 30 gives a 9-unit threshold. A stomp
  /// kills the runner and bounces the player at jumpSpeed; otherwise the player takes the hit.
  /// </summary>
  public void Hit(Collision2D c){
    if (Tile.gc.player.state == Player.State.SWAP
        || Tile.gc.player.world == Tile.World.A && Tile.gc.player.transform.localPosition.y > transform.localPosition.y + height * 0.3f
        || Tile.gc.player.world == Tile.World.B && Tile.gc.player.transform.localPosition.y < transform.localPosition.y - height * 0.3f
      ){
      Death();
      SoundManager.QueueSound("stomp-enemy");
      Tile.gc.player.Jump(Tile.gc.player.stats.jumpSpeed, false, true);
    } else {
      Tile.gc.player.Hit(this);
    }
  }

  /// <summary>
  /// Records the death in the chunk, plays a one-off death animation, then hides and deactivates
  /// the object; Reset reverses each of these.
  /// </summary>
  public override void Death(){
    chunk.SetDead(chunkPos);
    Tile.map.TempAnim(transform.localPosition, "runnerDie", Lib.inst.runnerScenes, "die" + world + Tile.DIR_TO_STRING[facing], 0, 0f, "deathFx");
    anim.SetScene("hide");
    gameObject.SetActive(false);
    Tile.gc.AchievementKill(this);
  }

  public override void Reset(){
    // if has moved off map bounds, should kill instead
    if (!Tile.map.OnMap(Tile.ScreenVec(pos))){
      Kill();
      return;
    }
    BoxCollider2D bc = collider as BoxCollider2D;
    Vector3 colliderOffset = (Vector3)bc.offset;
    if (gameObject.activeInHierarchy){
      Tile.map.TempAnim(transform.localPosition + colliderOffset, "respawn", Lib.inst.respawnScenes, "idle", 0, 0f, "fx");
    } else {
      gameObject.SetActive(true);
    }
    // The start cell's screen position plus the per-id offset from Tile.specialCasePosition.
    transform.localPosition = Tile.ScreenVec(pos) + Tile.specialCasePosition[id];
    facing = startFacing;
    Tile.map.TempAnim(transform.localPosition + colliderOffset, "respawn", Lib.inst.respawnScenes, "idle", 0, 0f, "fx");
    // Switches to the idle scene through DelayScene with 6 instead of at once.
    anim.DelayScene(6, "idle" + world + Tile.DIR_TO_STRING[facing]);
    running = false;
    body.velocity = Vector2.zero;
    body.gravityScale = 0;
    travelled = false;
    if (chunk.deadMap.ContainsKey(chunkPos)){ chunk.deadMap.Remove(chunkPos); }
  }

  /// <summary>
  /// Once a runner has started running, this skips the base collection; it is removed through Kill
  /// instead.
  /// </summary>
  public override void GarbageCollect(bool pool = true){
    if (!travelled){
      base.GarbageCollect(pool);
    }
  }

  /// <summary>
  /// Clears the disableMap mark set in the constructor and passes false to the base, so the object
  /// is not pooled.
  /// </summary>
  public override void Kill(bool pool = true){
    anim.active = false;
    if (chunk.disableMap.ContainsKey(chunkPos)){ chunk.disableMap.Remove(chunkPos); }
    base.Kill(false);
  }
}
