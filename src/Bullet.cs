using UnityEngine;

/// <summary>
/// A shooter's shot: flies along its facing, hurts the player on contact and is killed at a solid
/// collider or off screen.
/// </summary>
public class Bullet : Actor {
  public const float SPEED = 4f;
  public const float RADIUS = 4f;
  public const float HIT_RADIUS = 2f;
  public const float SCREEN_MARGIN = 64f;
  // A cell no chunk builds, so Tile.Kill never removes another tile's tileLookup entry.
  public static Pos NOWHERE = new Pos(-1, -1);
  public Shooter source;

  public Bullet(Chunk chunk) : base("Bullet", NOWHERE, chunk){
  }

  public void Assign(Shooter s, Tile.World w, Tile.Dir facing){
    source = s;
    world = w;
    this.facing = facing;
    // Leaves at the middle of the shooter's box, along the line its sight ray takes.
    transform.parent = s.transform.parent;
    transform.localPosition = s.transform.localPosition + (Vector3)s.bc.offset;
    transform.localRotation = Quaternion.identity;
    renderer.flipX = facing == Tile.Dir.LEFT;
    renderer.flipY = w == Tile.World.B;
    collider = Recycler.Get(Vector3.zero, RADIUS, Vector2.zero, "bullet", transform, Tile.detectorIndex);
    collider.isTrigger = true;
    Tile.map.AddColliderEnter(collider, Hit);
    Tile.map.actors.Add(this);
  }

  public override void Main(){
    if (!Tile.gc.OnScreen(transform.localPosition, SCREEN_MARGIN)){
      Kill();
      return;
    }
    transform.localPosition += Tile.DIR_TO_STEP[facing] * SPEED;
    Collider2D[] hits = Physics2D.OverlapCircleAll((Vector2)transform.position, HIT_RADIUS, Tile.BUMP_MASK[world]);
    for (int i = 0; i < hits.Length; i++){
      Collider2D c = hits[i];
      if (c != null && !c.isTrigger && c != collider && c != source.collider){
        Kill();
        return;
      }
    }
  }

  public void Hit(Collider2D c){
    if (active && Tile.gc.player.active){
      Tile.gc.player.Hit(this);
    }
  }

  public override void Reset(){
    Kill();
  }
}
