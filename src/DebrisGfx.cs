/*
 * Holds per-piece motion data for a debris sprite driven through Gfx. Its constructor binds an
 * existing pooled renderer, and its Main does no work.
 */
using UnityEngine;

public class DebrisGfx : Gfx {

	public const float BOUNCE = 0.9f;
	public const float DAMPING = 0.98f;
	public const float PIT_DAMPING = 0.68f;
	public const float GRAVITY = 0.5f;
	public const int DELAY = 45;
	public const int FLICKER_DELAY = 15;
	public const float FADE_DEPTH = 32f;
	public const float FADE_STEP = 0.03125f;

	public static Rect tile = new Rect(0f, 0f, 16f, 16f);
	public bool killOffScreen;
	public Vector3 speed;
	public Vector3 size;
	public float damping;
	public bool falling;
	public int count;
	public Pos p;
	public Color showCol;
	public static float vx;
	public static float vy;
	public static float avx;
	public static float avy;
	public static float cx;
	public static float cy;
	public static Tile.Dir dir;

	/// <summary>
	/// The base gets null, so renderer, gameObject and holder are set here, and the object starts
	/// active with DELAY frames on count.
	/// </summary>
	public DebrisGfx(SpriteRenderer renderer, Vector3 v, Vector3 speed, Vector3 size) : base(null) {
		this.renderer = renderer;
		gameObject = renderer.gameObject;
		holder = renderer.transform;
		this.v = v;
		this.speed = speed;
		this.size = size;
		this.damping = DAMPING;
		active = true;
		count = DELAY;
		showCol = Tile.SHOW_COL;
		killOffScreen = true;
		killMethod = Gfx.KillMethod.LEVEL_SPRITE_POOL;
	}

	public override void Main() {
	}
}
