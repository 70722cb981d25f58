/*
 * A portal actor that carries the player to a paired portal position, possibly in the other world.
 * The constructor sets the entry offsets by world, derives ON or OFF from its name and the map's
 * switch setting, and finds its partner through the chunk's connections. It also picks its trigger
 * collider. Each Main call checks overlap with the player's body box and remembers the side the
 * player entered from. When the player crosses the centre, it teleports them, hides them with
 * physics off during a camera pan, and reveals them at the partner when the pan's callback runs.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using System;

public class Portal : Actor {
  public enum State { ON, OFF }
  public const float TRIGGER_DIST = 6f;

  /// <summary>
  /// Offsets from the portal's position; world B swaps world A's two values, so there top lies
  /// below the portal.
  /// </summary>
  public Vector3 top;
  public Vector3 bottom;
  public Portal.State state;
  public BoxCollider2D hitBox;
  public Tile.Dir activeSide;
  public Tile.World targetWorld;
  public Pos targetPos;
  public string targetScene;

  public Portal(string id, Pos p, Chunk chunk) : base(id, p, chunk){
    switch(world){
      case Tile.World.A:
        top = new Vector3(0, 8);
        bottom = new Vector3(0, -40);
        break;
      case Tile.World.B:
        bottom = new Vector3(0, 8);
        top = new Vector3(0, -40);
        break;
    }
    // toggling switched
    bool switched = Tile.map.GetSwitchSetting(this);
    // A name containing "Off" starts OFF and any other starts ON; a toggled switch setting inverts
    // both cases.
    if (switched){
      state = name.Contains("Off") ? Portal.State.ON : Portal.State.OFF;
    } else {
      state = name.Contains("Off") ? Portal.State.OFF : Portal.State.ON;
    }

    Tile.map.actors.Add(this);

    // find paired portal for targetPos/targetWorld
    if (chunk.conn.ContainsKey(p)){
      // The first connected position holding an entity whose name contains "Portal" becomes the
      // target. If none matches, targetPos keeps its default (0,0).
      List<Pos> targets = chunk.conn[p];
      for (int i = 0; i < targets.Count; i++){
        if (chunk.layers["entity"].ContainsKey(targets[i])){
          string targetName = chunk.layers["entity"][targets[i]];
          if (targetName.Contains("Portal")){
            targetPos = targets[i];
            // Any target name containing the letter A selects world A, otherwise world B.
            targetWorld = targetName.Contains("A") ? Tile.World.A : Tile.World.B;
            break;
          }
        }
      }
    }

    anim = Tile.map.AddAnim(renderer, Lib.inst.portalScenes, "idle" + world, false);
    if (state == Portal.State.OFF){
      anim.SetScene("off" + world, false);
    }

    // The first trigger box on the object becomes the hit box; if no box is a trigger, hitBox
    // stays null.
    BoxCollider2D[] boxes = gameObject.GetComponents<BoxCollider2D>();
    for (int i = 0; i < boxes.Length; i++){
      if (boxes[i].isTrigger){
        hitBox = boxes[i];
        break;
      }
    }
  }

  /// <summary>
  /// Compares world-space axis-aligned bounds, so only box overlap counts, not the colliders' exact
  /// shapes.
  /// </summary>
  public bool HitBoxMeetsPlayer(){
    Bounds b1 = hitBox.bounds;
    Bounds b2 = Tile.gc.player.stats.bodyBox.bounds;
    return (b1.Intersects(b2));
  }

  public override void Main(){
    if (HitBoxMeetsPlayer()){
      // The entry side is fixed on the first overlapping frame: a player left of the portal's
      // centre gives LEFT. It goes back to NONE in the else branch once overlap ends.
      if (activeSide == Tile.Dir.NONE){
        if (transform.localPosition.x > Tile.gc.player.transform.localPosition.x){
          activeSide = Tile.Dir.LEFT;
        } else {
          activeSide = Tile.Dir.RIGHT;
        }
      }
      if (state == Portal.State.ON){
        Tile.gc.player.ignoreBumpDir = Tile.FLIP_DIR[activeSide];
        Tile.gc.player.ignoreBumpCount = Tile.gc.frameCount;
        // The player's offset from the portal's bottom point, negated vertically when changing
        // world. E.g. portal at y 100 in world A with bottom -40 and player at y 70:
        // (100-40-70)*-1 gives 10, which becomes -10 for world B.
        var playerDiff = (transform.localPosition + bottom - Tile.gc.player.transform.localPosition) * -1;
        if (targetWorld != world){
          playerDiff.y *= -1;
        }
        // The player has crossed the centre from the left side...
        bool crossed = activeSide == Tile.Dir.LEFT && Tile.gc.player.transform.localPosition.x > transform.localPosition.x;
        // ...or from the right side.
        crossed = crossed || activeSide == Tile.Dir.RIGHT && Tile.gc.player.transform.localPosition.x < transform.localPosition.x;
        if (crossed){
          anim.SetScene("hit" + world, false);
          // Adds bottom when staying in the same world and top when switching. This portal's top
          // equals a portal's bottom in the other world, because the two worlds swap the offsets.
          var teleportPos = Tile.ScreenVec(targetPos + chunk.GetPos()) + (targetWorld == world ? bottom : top) + playerDiff;
          Tile.gc.player.Teleport(teleportPos, targetWorld);

          Tile.gc.player.SetPhysActive(false);
          // Saves the player's current scene name so the pan callback can restore it after the
          // player is hidden.
          targetScene = Tile.gc.player.anim.name;
          Tile.gc.player.anim.SetScene("hide");
          // Runs when the pan ends and turns physics back on. If targetPos in this chunk's lookup
          // is a Portal, the callback gives it the opposite active side, plays its hit scene,
          // restores the saved player scene and queues the end sound.
          Tile.gc.CameraPan(Tile.gc.player.transform.localPosition, 30, () => {
            Tile.gc.player.SetPhysActive(true);

            if (chunk.tileLookup.ContainsKey(targetPos)){
              Portal p = chunk.tileLookup[targetPos] as Portal;
              if (p != null){
                p.activeSide = Tile.FLIP_DIR[activeSide];
                p.anim.SetScene("hit" + p.world, false);
                Tile.gc.player.anim.SetScene(targetScene, false);
                SoundManager.QueueSound("portal-end");
              }
            }
          }, Tile.gc.player.facing == Tile.Dir.RIGHT ? 1 : -1, targetWorld);
          SoundManager.QueueSound("portal");
        }
      }
    } else {
      activeSide = Tile.Dir.NONE;
    }
  }

  /// <summary>
  /// True only for an ON portal when the player's x is within half the body width of the portal's
  /// centre and the whole body height fits between bottom and top. In world B bodies extend
  /// downward from their position, so the comparisons are mirrored.
  /// </summary>
  public bool ShowMirror(){
    if (state == Portal.State.OFF){ return false; }
    var me = transform.localPosition;
    var player = Tile.gc.player.transform.localPosition;
    if (Mathf.Abs(player.x - me.x) <= Tile.gc.player.stats.bodyBox.size.x * 0.5f){
      var playerHeight = Tile.gc.player.stats.bodyBox.size.y;
      var portalTop = transform.localPosition.y + top.y;
      var portalBottom = transform.localPosition.y + bottom.y;
      switch(world){
        case Tile.World.A:
          if (portalTop >= player.y + playerHeight && portalBottom <= player.y){
            return true;
          }
          break;
        case Tile.World.B:
          if (portalBottom >= player.y && portalTop <= player.y - playerHeight){
            return true;
          }
          break;
      }
    }
    return false;
  }

  /// <summary>
  /// Toggles without animation only when the current state differs from the one the name implies.
  /// </summary>
  public override void Reset(){
    if (name.Contains("Off")){
      if (state == Portal.State.ON){ SwitchToggle(false); }
    } else if (state == Portal.State.OFF){
      SwitchToggle(false);
    }
  }

  /// <summary>
  /// Animated toggles play the toOn or toOff transition scene; unanimated ones jump straight to the
  /// idle or off resting scene.
  /// </summary>
  public override void SwitchToggle(bool animate = true){
    string scene = string.Empty;
    state = state == Portal.State.ON ? Portal.State.OFF : Portal.State.ON;
    if (state == Portal.State.ON){
      scene = animate ? "toOn" : "idle";
    } else {
      scene = animate ? "toOff" : "off";
    }
    anim.SetScene(scene + world, false);
  }

  /// <summary>
  /// Passes false to the base whatever the caller asked, so a portal is never pooled.
  /// </summary>
  public override void Kill(bool pool = true){
    anim.active = false;
    base.Kill(false);
  }
}
