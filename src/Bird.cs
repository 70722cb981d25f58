using UnityEngine;

/// <summary>
/// Sits until the player comes near, then flies off up and ahead (down in world B).
/// </summary>
public class Bird : Actor {
  public const int TRIGGER_TILES = 4;
  public const int SFX_LIMIT = 3;
  public static Vector2 FLY_SPEED = new Vector2(2f, 1.5f);
  public bool flown;

  public Bird(string id, Pos p, Chunk chunk) : base(id, p, chunk){
    SetWorldById();
    Tile.map.actors.Add(this);
  }

  public override void Main(){
    if (flown || Tile.gc.player == null || !Tile.gc.player.active){
      return;
    }
    if (TileDistToPlayer() <= TRIGGER_TILES){
      flown = true;
      Vector3 speed = new Vector3(facing == Tile.Dir.LEFT ? -FLY_SPEED.x : FLY_SPEED.x, FLY_SPEED.y * Tile.WORLD_SCALE[world]);
      // Kept as the tile's anim so Kill stops the flight.
      anim = new AnimMove(renderer, speed);
      Tile.map.anims.Add(anim);
      if (Tile.map.birdSfxTriggerCount < SFX_LIMIT){
        SoundManager.QueueSound("bird");
      }
      Tile.map.birdSfxTriggerCount++;
    }
  }

  public override void Reset(){
    if (flown){
      anim.active = false;
      anim = null;
      flown = false;
      SetGfxToTile();
    }
  }
}
