using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scenery tile that loops the idle animation of the set named by its layer key.
/// </summary>
public class AnimTile : Tile {

  public AnimTile(string id, Pos p, string layerKey, Chunk chunk) : base(id, p, layerKey, chunk){
    SetWorldById();
    anim = Tile.map.AddAnim(renderer, Scenes(layerKey), "idle" + world);
    // Synced to the global frame count so every tile of a set animates in step.
    anim.SetFrame(Tile.gc.frameCount);
  }

  public static Dictionary<string, AnimScene> Scenes(string set){
    switch (set){
      case "cloud":
        return Lib.inst.cloudScenes;
      default:
        throw new System.ArgumentException("no animation set called: " + set);
    }
  }
}
