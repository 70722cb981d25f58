using UnityEngine;

/// <summary>
/// The effect type of Tile.spawnGfx; it adds nothing to Gfx.
/// </summary>
public class SpawnGfx : Gfx {

	public SpawnGfx(SpriteRenderer r) : base(r) {
	}
}
