/*
 * Fades a sprite's alpha from start to target over count Main calls after wait calls. For 0 to 1
 * over 4, step is 0.25 and alpha goes 0.25, 0.5, 0.75, then the fade goes inactive.
 */
using UnityEngine;

public class FadeGfx : Gfx {
	
	public int count;
	public int wait;
	public float start;
	public float target;
	public float step;
	public bool destruct;

	public FadeGfx(SpriteRenderer r, float start, float target, int count, int wait = 0, bool destruct=false) : base(r) {
		this.renderer = r;
		this.start = start;
		this.target = target;
		this.count = count;
		this.wait = wait;
		this.destruct = destruct;
		Color c = renderer.color;
		c.a = start;
		renderer.color = c;
		step = (target-start)/count;
		active = true;
	}
	// Update is called once per frame
	public override void Main() {
		if(wait > 0) {
			wait --;
		}
		else {
			count --;
			if(count > 0) {
				Color c = renderer.color;
				c.a = target-count*step;
				renderer.color = c;
			}
			else {
				active = false;
			}
		}
	}

	public override void Kill(bool pool = true) {
		// Sets the exact target alpha and resets RGB to white; the base Kill runs only when
		// destruct is set.
		renderer.color = new Color(1f, 1f, 1f, target);
		if(destruct) {
			base.Kill(pool);
		}
	}
}
