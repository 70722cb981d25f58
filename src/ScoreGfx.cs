using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a number as digit sprites under a parent, zero-padded to a digit count.
/// </summary>
public class ScoreGfx : Gfx {

	// The digits draw on the sign layer; sortingOrder puts them above the sign.
	public const string SORTING_LAYER = "checkpointSign";

	public int value;
	public List<SpriteRenderer> digitRenderers;

	/// <summary>
	/// digits holds the sprites for 0..9. The first digit sits at pos; each next one is its left
	/// neighbour's width plus spacing further right.
	/// </summary>
	public ScoreGfx(Vector3 pos, List<Sprite> digits, Transform parent, int value, int digitCount, int spacing, int sortingOrder) : base(null) {
		this.value = value;
		holder = parent;
		v = pos;
		active = true;
		digitRenderers = new List<SpriteRenderer>();

		string text = value.ToString().PadLeft(digitCount, '0');
		objPos = pos;
		for(int i = 0; i < text.Length; i++) {
			Sprite s = digits[text[i] - '0'];
			SpriteRenderer r = Recycler.Get(objPos, s, SORTING_LAYER, "digit" + text[i], parent);
			r.sortingOrder = sortingOrder;
			digitRenderers.Add(r);
			objPos.x += s.bounds.size.x + spacing;
		}
	}

	public override void Kill(bool pool = true) {
		active = false;
		for(int i = 0; i < digitRenderers.Count; i++) {
			if(pool) {
				Recycler.Put(digitRenderers[i]);
			}
			else {
				Object.Destroy(digitRenderers[i].gameObject);
			}
		}
		digitRenderers.Clear();
	}
}
