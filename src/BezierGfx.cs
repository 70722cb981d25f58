/*
 * Moves a holder along a cubic Bezier curve. After a start delay, each Main call advances t by
 * speed; t is clamped at 1 and held there for endDelay calls, and then the graphic deactivates.
 */
using UnityEngine;

public class BezierGfx : Gfx
{
	public int startCount;
	public int endCount;
	public float t;
	public Vector3 start;
	public Vector3 dest;
	public Vector3 startAnchor;
	public Vector3 destAnchor;
	public float speed;

	public BezierGfx (Vector3 start, Vector3 dest, Vector3 startAnchor, Vector3 destAnchor, float speed, GameObject gameObject, int startDelay = 0,
		int endDelay = 0) : base (null)
	{
		this.start = start;
		this.dest = dest;
		this.startAnchor = startAnchor;
		this.destAnchor = destAnchor;
		this.speed = speed;
		this.gameObject = gameObject;
		this.holder = gameObject.transform;
		this.t = 0;
		this.active = true;
		startCount = startDelay;
		endCount = endDelay;
		holder.localPosition = start;
	}

	public override void Main ()
	{
		if (startCount > 0) {
			startCount--;
			return;
		}
		t += speed;
		if (t > 1) {
			t = 1;
			if (endCount > 0) {
				endCount--;
			} else {	
				active = false;
			}
		}
		v = CalculateBezierPoint (start, startAnchor, destAnchor, dest, t);
		// Floors the position to whole units and keeps the holder's current z.
		objPos.x = Mathf.Floor (v.x);
		objPos.y = Mathf.Floor (v.y);
		objPos.z = holder.localPosition.z;
		holder.localPosition = objPos;
	}

	/// <summary>
	/// Bernstein form: t 0 gives p0, t 1 gives p3, and t 0.5 gives (p0 + 3p1 + 3p2 + p3) / 8.
	/// </summary>
	public static Vector3 CalculateBezierPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1 - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;

		Vector3 p = uuu * p0;
		p += 3 * uu * t * p1;
		p += 3 * u * tt * p2;
		p += ttt * p3;

		return p;
	}
}
