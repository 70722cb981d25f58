using UnityEngine;

/**
 * EaseGfx is a generic motion control class. To use, create it for a GameObject, and
 * assign the relevant property to move, along with a Easing function and desired time
 * of transit. There is also a SetMove function to be called during runtime, which also
 * takes a starting position.
 * 
 * Note that the arguments of the Easing functions are:
 * Easing Function (t, b, c, d)
 * - t : time index
 * - b : beginning value
 * - c : total change in value
 * - d : duration
 */
public class EaseGfx : Gfx {
	
	/**
	 * Returns a frame within a progress t from b to c in d steps.
	 */
	public delegate double Ease(double t, double b, double c, double d);
	//animate rotations, positions or scale
	public enum Transit {POSITION, ROTATION, SCALE};

	public Vector3 start;
	public Vector3 dest;
	public Transit transit;
	public float t;
	public float steps;
	//Easing function
	public Ease ease;

	public EaseGfx() : base(null) {

	}
	
	/// <summary>
	/// This constructor does not set active, and holder must already be set or SetMove fails.
	/// </summary>
	public EaseGfx(Vector3 dest, Ease ease, int frames, Transit transit=Transit.POSITION) : base(null) {
		SetMove(dest, ease, frames, transit);
	}

	public EaseGfx(GameObject gameObject, Vector3 dest, Ease ease, int frames, Transit transit=Transit.POSITION) : base(null) {
		this.gameObject = gameObject;
		holder = gameObject.transform;
		SetMove(dest, ease, frames, transit);
		active = true;
	}

	public EaseGfx(GameObject gameObject, Vector3 start, Vector3 dest, Ease ease, int frames, Transit transit=Transit.POSITION) : base(null) {
		this.gameObject = gameObject;
		holder = gameObject.transform;
		SetMove(start, dest, ease, frames, transit);
		active = true;
	}

	public void SetMove(Vector3 start, Vector3 dest, Ease ease, int frames, Transit transit) {
		this.start = start;
		this.dest = dest;
		this.ease = ease;
		this.transit = transit;
		switch(transit) {
		case Transit.POSITION:
			// The start is applied at once so the first frame does not show the old value.
			holder.localPosition = v = start;
			break;
		case Transit.ROTATION:
			Debug.Log ("WARNING! I COULDN'T BE BUGGERED TO FIX THIS LINE OF CODE, IT CURRENTLY FAILS");
			break;
		case Transit.SCALE:
			holder.localScale = v = start;
			break;
		}
		this.steps = frames;
		t = 0;
	}

	public void SetMove(Vector3 dest, Ease ease, int frames, Transit transit) {
		this.dest = dest;
		this.ease = ease;
		this.transit = transit;
		switch(transit) {
		case Transit.POSITION:
			start = v = holder.localPosition;
			break;
		case Transit.ROTATION:
			// The rotation start comes from the current Euler angles, which may be wrapped to
			// 0-360.
			start = v = holder.localRotation.eulerAngles;
			break;
		case Transit.SCALE:
			start = v = holder.localScale;
			break;
		}

		this.steps = frames;
		t = 0;
	}

    // Update is called once per frame
	public override void Main() {
		if(UpdateMove()) {
			active = false;
		}
	}

	public bool UpdateMove() {
		// Once done, further calls change nothing and keep reporting completion.
		if(t >= steps) {
			return true;
		}
		t ++;
		// An axis with no change is left alone, so v keeps whatever value it had on that axis.
		if(start.x != dest.x) {
			v.x = (float) ease(t, start.x, dest.x-start.x, steps);
		}
		if(start.y != dest.y) {
			v.y = (float) ease(t, start.y, dest.y-start.y, steps);
		}
		if(start.z != dest.z) {
			v.z = (float) ease(t, start.z, dest.z-start.z, steps);
		}

		// Frames before the last use the eased value; the last frame snaps to dest so rounding in
		// the ease cannot leave it short.
		if(t < steps) {
			switch(transit) {
			case Transit.POSITION:
				holder.localPosition = v;
				break;
			case Transit.ROTATION:
				holder.localRotation = Quaternion.Euler(v);
				break;
			case Transit.SCALE:
				holder.localScale = v;
				break;
			}
		}
		else {
			// These eases end where they began, so the final snap goes to start instead.
			if(ease == Easing.Stab || ease == Easing.Nope) {
				dest = start;
			}
			switch(transit) {
			case Transit.POSITION:
				holder.localPosition = dest;
				break;
			case Transit.ROTATION:
				holder.localRotation = Quaternion.Euler(dest);
				break;
			case Transit.SCALE:
				holder.localScale = dest;
				break;
			}

		}
		return t >= steps;
	}

	public void Finish() {
		// Steps back one frame so UpdateMove runs once more and applies the final value.
		t = steps-1;
		UpdateMove();
		active = false;
	}
}
