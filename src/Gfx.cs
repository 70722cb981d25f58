using UnityEngine;

/// <summary>
/// Base of the frame-driven effects: the owner calls Main() each frame while active, then Kill().
/// </summary>
public class Gfx {

	public enum KillMethod { DESTROY, LEVEL_SPRITE_POOL };

	public KillMethod killMethod = KillMethod.DESTROY;
	public bool active;
	public GameObject gameObject;
	public Transform holder;
	public SpriteRenderer renderer;
	public Vector3 v;
	public Vector3 objPos;

	/// <summary>
	/// A null renderer leaves gameObject and holder for the subclass to set.
	/// </summary>
	public Gfx(SpriteRenderer r) {
		if(r != null) {
			renderer = r;
			gameObject = r.gameObject;
			holder = r.transform;
		}
	}

	public virtual void Main() {
		// Nothing to animate, so a plain Gfx is done at once.
		active = false;
	}

	public virtual void Kill(bool pool = true) {
		active = false;
		if(killMethod == KillMethod.LEVEL_SPRITE_POOL && pool) {
			Recycler.Put(renderer);
		}
		else if(gameObject != null) {
			Object.Destroy(gameObject);
		}
	}
}
