/*
 * A collectible gem whose collected state is stored under a per-chunk key: in PlayerPrefs
 * normally, or in the static tempCollect dictionary when debugging. An uncollected gem gets a
 * pooled trigger collider routed to Hit; a collected one only shows the collected scene. Hit plays
 * the effects, counts the gem, records the key and hands the collider back to the Recycler.
 */
using UnityEngine;
using System.Collections.Generic;

public class Gem : PathActor {

  /// <summary>
  /// Must be assigned before any Gem is built while gc.debugging is set, because the constructor
  /// reads it.
  /// </summary>
  public static Dictionary<string, bool> tempCollect;

  string chunkString;

  public Gem(string id, Pos p, Chunk chunk) : base(id, p, chunk) {
    SetWorldById();

    chunkString = ChunkString();

    gameObject.layer = detectorIndex;

    // && binds tighter than ||. In debug the gem is live if tempCollect lacks the key; otherwise
    // it is live if PlayerPrefs holds 0 or no value for it.
    if (gc.debugging    && !tempCollect.ContainsKey(chunkString) ||
        !gc.debugging   &&  PlayerPrefs.GetInt(chunkString, 0) == 0) {
      collider = Recycler.Get(new Vector3(0,0,0), 8, new Vector2(0,0), null, gameObject.transform, detectorIndex);
      collider.isTrigger = true;
      map.AddColliderEnter(collider, Hit);

      anim = map.AddAnim(renderer, Lib.inst.gemScenes, "idle" + world, false, 0, true);
    } else {
      anim = map.AddAnim(renderer, Lib.inst.gemScenes, "collected" + world, false, 0, true);
    }
  }

  public void Hit(Collider2D c) {
    if (!active) {
      return;
    }
    map.TempAnim(this.transform.localPosition, "gemCollect", Lib.inst.gemScenes, "collect", 0, 0, "fx");
    anim.SetScene("collected" + world);

    // The sound cycles by the count before the increment: gems 0 plays gem1, 4 plays gem2, 5 plays
    // gem3.
    SoundManager.QueueSound("gem" + (GameController.gems % 3 + 1));
    GameController.gems++;

    if (gc.debugging) {
      tempCollect[chunkString] = true;
    } else {
      PlayerPrefs.SetInt(chunkString, 1);
      PlayerPrefs.SetInt("gems", GameController.gems);
      chunk.gemsCollected++;

      GameController.TrackGameEvents("Gems");
    }

    // The collider is unhooked from the enter table and the tile lookup before it returns to the
    // Recycler, then cleared from this gem.
    map.RemoveColliderEnter(collider);
    if (map.colliderTileLookup.ContainsKey(collider)) {
      map.colliderTileLookup.Remove(collider);
    }
    Recycler.Put(collider, null, true);
    collider = null;
  }

  /// <summary>
  /// Does nothing and does not call the base, so a collected gem stays collected across map resets.
  /// </summary>
  public override void Reset() {
  }

  public override void Kill(bool pool = true) {
    anim.active = false;
    base.Kill(pool);
  }

}

//:-|
