/**
 * **************************************************
 * CameraControl handles movement and screen shakes.
 * **************************************************
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Eases an orthographic camera toward a target point, per axis, adds a decaying shake that flips
/// sign each frame, and offers static helpers that size and place objects against the visible area.
/// Init must run once first: it sets the camera's orthographic size and fills WIDTH, HEIGHT and
/// their halves, which the tuck and fit helpers all read. Per instance, setTarget clamps the target
/// horizontally to the map. Main is then called each frame to ease real toward target, write the
/// rounded camera position and advance the shake. MainJustShakes and SkipPan write the position
/// without easing.
/// </summary>
public class CameraControl {
	
	public const float ORTHOGRAPHIC_DEFAULT = 120f;
	public const float DAMPING = 0.96f;
	public const float INTERPOLATION_TRANSITION_SPEED = 0.01f;

	/// <summary>
	/// Fraction of the remaining gap covered per Main call: a 100-unit gap closes by 50
	/// horizontally at 0.5, but by only 13 vertically at 0.13.
	/// </summary>
	public static Vector2 DEFAULT_INTERPOLATION = new Vector2(0.5f, 0.13f);
	public static Vector2 TELEPORT_INTERPOLATION = new Vector2(0.1f, 0.1f);
	public static Vector2 REVIVE_INTERPOLATION = new Vector2(0.1f, 0.1f);


	/// <summary>
	/// Eased camera position before shake; Main moves it toward target and SkipPan copies target
	/// into it.
	/// </summary>
	public Vector3 real;
	public Vector3 target;
	public bool lockX;
	public bool lockY;
	public int pushY;
	/// <summary>
	/// Whole-unit shake added to real; UpdateShakes flips its sign each call, while shakeDirX and
	/// shakeDirY keep the sign of the kick that set it.
	/// </summary>
	private Vector3 shakeOffset;
	private int shakeDirX;
	private int shakeDirY;
	private Vector2 interpolation;
	public Vector2 currentInterpolation;
	private static float ratioCoef;
	public Camera cam;
	public static Dictionary<Corner, Vector2> corners;
	/// <summary>
	/// Stays zero until Init runs, so the tuck and fit helpers give wrong placements if called
	/// earlier.
	/// </summary>
	public static float WIDTH;
	public static float HEIGHT;
	public static Vector2 SIZE;
	public static float HALF_WIDTH;
	public static float HALF_HEIGHT;
	public static Vector2 ROOT_SIZE = new Vector2(454, 240);
	public static float pixelRatio;

	public enum Corner {TR, TL, BR, BL};
	public enum Edge {T, R, B, L};

	public CameraControl(Camera cam, bool lockX = false, bool lockY = false) {
		this.cam = cam;
		this.lockX = lockX;
		this.lockY = lockY;
		this.interpolation = this.currentInterpolation = DEFAULT_INTERPOLATION;
		pushY = 0;
	}

	//Given the dimension of the root canvas, we calculate the dimension
	// in tiles.
	public static void Init() {
		// Has to come first, because the corners below read orthographicSize.
		SetCameraOrthographic();
		corners = new Dictionary<Corner, Vector2>();
		// Half-width is orthographicSize times the screen aspect: with size 120 on a 16:9 screen,
		// x is about 213.3, so WIDTH is about 426.7 and HEIGHT is 240.
		corners.Add(Corner.TR, new Vector2(Camera.main.orthographicSize * Screen.width / Screen.height, Camera.main.orthographicSize));
		corners.Add(Corner.TL, new Vector2(-Camera.main.orthographicSize * Screen.width / Screen.height, Camera.main.orthographicSize));
		corners.Add(Corner.BR, new Vector2(Camera.main.orthographicSize * Screen.width / Screen.height, -Camera.main.orthographicSize));
		corners.Add(Corner.BL, new Vector2(-Camera.main.orthographicSize * Screen.width / Screen.height, -Camera.main.orthographicSize));
		WIDTH = (corners[Corner.TR] - corners[Corner.TL]).x;
		HEIGHT = (corners[Corner.TR] - corners[Corner.BR]).y;
		HALF_WIDTH = WIDTH * 0.5f;
		HALF_HEIGHT = HEIGHT * 0.5f;
		SIZE = new Vector2(WIDTH, HEIGHT);
		// Tiles are 16 units, so Map.INV_SCALE turns units into tiles: 240 high is 15 tiles.
		Vector2 tiles = SIZE * Map.INV_SCALE;
		Debug.Log ("set camera size: " + SIZE + " tiles:" + tiles);
	}

	//Based on root canvas size, we calculate the proportion of the game board, and
	// do equivalent on orthographic size of the camera
	public static void SetCameraOrthographic() {
		Camera.main.orthographicSize = ROOT_SIZE.y/2f;
	}

	/// <summary>
	/// Only x is clamped and y is kept as given; the interpolation passed here stays in use by Main
	/// until the next setTarget.
	/// </summary>
	public void setTarget(Vector3 v, Vector2 interpolation) {
		target = v;
		target.x = this.MapConstrainX(target.x);
		this.interpolation = interpolation;
	}

	//Lock camera so no pan past edges
	public float MapConstrainX(float x) {
		// Works in map-local x, then adds physOffset back. If the span (width-1)*SCALE is at least
		// the view width, x is clamped so half the view never passes either end; otherwise x sits
		// at the span's centre. With SCALE 16 and WIDTH 426.7, a 41-wide map (span 640) clamps x
		// to 213.3..426.7, and a 21-wide map gives 160.
		x -= Map.physOffset.x;
		if(((Map.width-1)*Map.SCALE) >= WIDTH) {
			x = Mathf.Max(x, WIDTH/2f);
			x = Mathf.Min(x, ((Map.width-1)*Map.SCALE)-(WIDTH/2f));
		} else {
			x = ((Map.width-1)*Map.SCALE)/2f;
		}
		x += Map.physOffset.x;
		return x;
	}

	public void SkipPan() {
		// Jumps straight to target with no easing and rounds to whole units; the shake offset is
		// not applied.
		real = target;
		cam.transform.localPosition = new Vector3(Mathf.RoundToInt(real.x), Mathf.RoundToInt(real.y), cam.transform.localPosition.z);
	}

	public void Main() {
		Vector3 v = new Vector3();
		// Moving a fixed fraction of the gap slows the camera as it nears target, and for
		// fractions in 0..1 it never overshoots.
		v.x = (target.x - real.x)*interpolation.x;
		v.y = (target.y - real.y)*interpolation.y;
		real += v;
		Vector3 final = real + shakeOffset;
		// The shake used here is the value from before UpdateShakes runs below.
		cam.transform.localPosition = new Vector3(Mathf.Round(final.x)+.05f, Mathf.Round(final.y)+.05f, cam.transform.localPosition.z);
		UpdateShakes();
	}

	/// <summary>
	/// pushY holds 1, -1 or 0, as set by PushUp, PushDown and PushClear.
	/// </summary>
	public void PushUp() {
		pushY = 1;
	}

	public void PushDown() {
		pushY = -1;
	}

	public void PushClear() {
		pushY = 0;
	}

	//camera won't move with target tile, but will shake
	public void MainJustShakes() {
		// Keeps real unchanged, so a pending target is not approached while the shake runs on.
		Vector3 final = real + shakeOffset;
		cam.transform.localPosition = new Vector3(Mathf.Round(final.x), Mathf.Round(final.y), cam.transform.localPosition.z);
		UpdateShakes();
	}

	public void Shake(int x, int y) {
		// An axis is replaced only by a stronger kick, so a weaker shake never cuts short a
		// stronger one, and a zero argument leaves that axis as it is.
		if(Mathf.Abs(x) > Mathf.Abs(shakeOffset.x)) {
			shakeOffset.x = x;
			shakeDirX = (x>0) ? 1 : -1;
		}
		if(Mathf.Abs(y) > Mathf.Abs(shakeOffset.y)) {
			shakeOffset.y = y;
			shakeDirY = (y>0) ? 1 : -1;
		}
	}

	public void ShakeDir(Tile.Dir dir, int strength) {
		switch(dir) {
		case Tile.Dir.NONE:
		// NONE falls through to UP, and UP kicks y negative while DOWN kicks it positive.
		case Tile.Dir.UP:
			Shake(0, -strength);
			break;
		case Tile.Dir.RIGHT:
			Shake(strength, 0);
			break;
		case Tile.Dir.DOWN:
			Shake(0, strength);
			break;
		case Tile.Dir.LEFT:
			Shake(-strength, 0);
			break;
		}
	}

	public void UpdateShakes() {
		// Each call flips the sign and drops one unit whenever the flipped value matches the
		// kick's direction. Shake(3, 0) gives x offsets 3, -3, 2, -2, 1, -1 and then 0 over
		// successive Main calls.
		if(shakeOffset.y != 0) {
			shakeOffset.y = -shakeOffset.y;
			if(shakeDirY == 1 && shakeOffset.y > 0) {
				shakeOffset.y --;
			}
			if(shakeDirY == -1 && shakeOffset.y < 0) {
				shakeOffset.y ++;
			}
		}
		if(shakeOffset.x != 0) {
			shakeOffset.x = -shakeOffset.x;
			if(shakeDirX == 1 && shakeOffset.x > 0) {
				shakeOffset.x --;
			}
			if(shakeDirX == -1 && shakeOffset.x < 0) {
				shakeOffset.x ++;
			}
		}
	}

	/// <summary>
	/// Local coordinates are centred on the view, so offset insets the object's own position from
	/// the corner.
	/// </summary>
	public static void TuckToCorner(GameObject item, Corner c, float offset = 5) {
		switch(c) {
		case Corner.TR:
			item.transform.localPosition = new Vector3(HALF_WIDTH-offset, HALF_HEIGHT-offset, item.transform.localPosition.z);
			break;
		case Corner.TL:
			item.transform.localPosition = new Vector3(-HALF_WIDTH+offset, HALF_HEIGHT-offset, item.transform.localPosition.z);
			break;
		case Corner.BR:
			item.transform.localPosition = new Vector3(HALF_WIDTH-offset, -HALF_HEIGHT+offset, item.transform.localPosition.z);
			break;
		case Corner.BL:
			item.transform.localPosition = new Vector3(-HALF_WIDTH+offset, -HALF_HEIGHT+offset, item.transform.localPosition.z);
			break;
		}
	}
	
	public static void TuckToCorner(RectTransform rt, Corner c, float offset = 5) {
		// Half the scaled size is added to the inset, so the rect's edges, not its centre, sit
		// offset from the corner. With HALF_WIDTH 227, sizeDelta.x 40, scale 1 and offset 5, TR
		// gives x 202.
		float scaleX = rt.localScale.x;
		float scaleY = rt.localScale.y;
		switch(c) {
		case Corner.TR:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*scaleX*.5f+offset), HALF_HEIGHT-(rt.sizeDelta.y*scaleY*.5f+offset), rt.localPosition.z);
			break;
		case Corner.TL:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*scaleX*.5f+offset), HALF_HEIGHT-(rt.sizeDelta.y*scaleY*.5f+offset), rt.localPosition.z);
			break;
		case Corner.BR:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*scaleX*.5f+offset), -HALF_HEIGHT+(rt.sizeDelta.y*scaleY*.5f+offset), rt.localPosition.z);
			break;
		case Corner.BL:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*scaleX*.5f+offset), -HALF_HEIGHT+(rt.sizeDelta.y*scaleY*.5f+offset), rt.localPosition.z);
			break;
		}
	}

	public static void TuckToCorner(RectTransform rt, Corner c, Vector2 offset) {
		float scaleX = rt.localScale.x;
		float scaleY = rt.localScale.y;
		switch(c) {
		case Corner.TR:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*scaleX*.5f+offset.x), HALF_HEIGHT-(rt.sizeDelta.y*scaleY*.5f+offset.y), rt.localPosition.z);
			break;
		case Corner.TL:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*scaleX*.5f+offset.x), HALF_HEIGHT-(rt.sizeDelta.y*scaleY*.5f+offset.y), rt.localPosition.z);
			break;
		case Corner.BR:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*scaleX*.5f+offset.x), -HALF_HEIGHT+(rt.sizeDelta.y*scaleY*.5f+offset.y), rt.localPosition.z);
			break;
		case Corner.BL:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*scaleX*.5f+offset.x), -HALF_HEIGHT+(rt.sizeDelta.y*scaleY*.5f+offset.y), rt.localPosition.z);
			break;
		}
	}
	
	/// <summary>
	/// Centres the rect along the edge and insets it across the edge by half its sizeDelta plus
	/// offset, without using localScale.
	/// </summary>
	public static void TuckToEdge(RectTransform rt, Edge e, float offset = 5) {
		switch(e) {
		case Edge.T:
			rt.localPosition = new Vector3(0, HALF_HEIGHT-(rt.sizeDelta.y*.5f+offset), rt.localPosition.z);
			break;
		case Edge.R:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*.5f+offset), 0, rt.localPosition.z);
			break;
		case Edge.B:
			rt.localPosition = new Vector3(0, -HALF_HEIGHT+(rt.sizeDelta.y*.5f+offset), rt.localPosition.z);
			break;
		case Edge.L:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*.5f+offset), 0, rt.localPosition.z);
			break;
		}
	}

	/// <summary>
	/// Along the edge the offset component is a plain position; across the edge it is an inset.
	/// </summary>
	public static void TuckToEdge(RectTransform rt, Edge e, Vector2 offset) {
		switch(e) {
		case Edge.T:
			rt.localPosition = new Vector3(offset.x, HALF_HEIGHT-(rt.sizeDelta.y*.5f+offset.y), rt.localPosition.z);
			break;
		case Edge.R:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*.5f+offset.x), offset.y, rt.localPosition.z);
			break;
		case Edge.B:
			rt.localPosition = new Vector3(offset.x, -HALF_HEIGHT+(rt.sizeDelta.y*.5f+offset.y), rt.localPosition.z);
			break;
		case Edge.L:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*.5f+offset.x), offset.y, rt.localPosition.z);
			break;
		}
	}
	
	public static void TuckToEdge(GameObject item, Edge e, float offset = 5) {
		switch(e) {
		case Edge.T:
			item.transform.localPosition = new Vector3(0, HALF_HEIGHT-offset, item.transform.localPosition.z);
			break;
		case Edge.R:
			item.transform.localPosition = new Vector3(HALF_WIDTH-offset, 0, item.transform.localPosition.z);
			break;
		case Edge.B:
			item.transform.localPosition = new Vector3(0, -HALF_HEIGHT+offset, item.transform.localPosition.z);
			break;
		case Edge.L:
			item.transform.localPosition = new Vector3(-HALF_WIDTH+offset, 0, item.transform.localPosition.z);
			break;
		}
	}

	/// <summary>
	/// Puts img at its edge position, then makes copies that each take its size, sprite and
	/// position and are shifted right by i widths. All of them go under a new anchor, which is
	/// returned. With WIDTH 454 and width 32, count is 16: the original plus 15 copies, spanning
	/// 512 units.
	/// </summary>
	public static GameObject TileImageAlongEdge(Image img, Edge e) {
		RectTransform rt = img.rectTransform;
		GameObject anchor = new GameObject (img.name+"Anchor");
		int count = Mathf.CeilToInt(CameraControl.WIDTH/rt.sizeDelta.x)+1;
		switch(e) {
		case Edge.T:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*.5f), HALF_HEIGHT-(rt.sizeDelta.y*.5f), rt.localPosition.z);
			break;
		case Edge.L:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*.5f), -HALF_HEIGHT+(rt.sizeDelta.y*.5f), rt.localPosition.z);
			break;
		case Edge.B:
			rt.localPosition = new Vector3(-HALF_WIDTH+(rt.sizeDelta.x*.5f), -HALF_HEIGHT+(rt.sizeDelta.y*.5f), rt.localPosition.z);
			break;
		case Edge.R:
			rt.localPosition = new Vector3(HALF_WIDTH-(rt.sizeDelta.x*.5f), -HALF_HEIGHT+(rt.sizeDelta.y*.5f), rt.localPosition.z);
			break;
		}

		rt.SetParent(anchor.transform);
		for(int i = 1; i < count; i ++) {
			GameObject dupe = new GameObject(img.name+i);
			Image iDupe = dupe.AddComponent<Image>();
			// Parented before the position is copied, so the copy shares the original's parent
			// space.
			iDupe.rectTransform.SetParent(anchor.transform);
			iDupe.rectTransform.localPosition = img.rectTransform.localPosition;
			iDupe.rectTransform.sizeDelta = img.rectTransform.sizeDelta;
			iDupe.sprite = img.sprite;
			Vector3 v = iDupe.rectTransform.localPosition;
			v.x += i*img.rectTransform.sizeDelta.x;
			iDupe.rectTransform.localPosition = v;
		}
		return anchor;
	}

	public static void FitCameraSize(Image target, float padding = 0) {
		target.rectTransform.sizeDelta = new Vector2 (WIDTH + padding, HEIGHT + padding);
	}

	public static void FitCameraSize(GameObject target, float padding = 0) {
		target.GetComponent<RectTransform> ().sizeDelta = new Vector2 (WIDTH + padding, HEIGHT + padding);
	}

	public static void FitCameraSize(SpriteRenderer r, float padding = 0) {
		// Scale is the target size over the sprite's unscaled size. Extents.x 8 means 16 units
		// wide, so WIDTH 454 gives 28.375. The two-argument Vector3 sets the z scale to 0.
		float xScale = 1f/(r.sprite.bounds.extents.x*2f);
		xScale *= WIDTH + padding;
		float yScale = 1f/(r.sprite.bounds.extents.y*2f);
		yScale *= HEIGHT + padding;
		r.transform.localScale = new Vector3(xScale, yScale);
	}
}
