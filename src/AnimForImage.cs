/*
 * Plays Anim scenes onto a UI Image instead of a SpriteRenderer, repeating Anim's scene switching,
 * delays and frame advance with the Image as the target. The base constructor gets a null
 * renderer, so it skips its own setup. This constructor then takes the transform, scenes and
 * starting scene from the Image.
 */
using System.Collections.Generic;
using GAF.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AnimForImage : Anim
{
	public Image image;
	
	public AnimForImage (Image image, Dictionary<string, AnimScene> scenes = null, string sceneSet = null, bool noDefaultTrans = false) : 
	base (null, scenes, sceneSet, noDefaultTrans)
	{
		this.image = image;
		if (image != null) {
			transform = image.transform;
			if (scenes == null) {
				this.scenes = new Dictionary<string, AnimScene> ();
			} else {
				if (sceneSet != null) {
					SetScene (sceneSet);
				}
			}
		}
	}
	
	/// <summary>
	/// Unlike the base version, this does not log an unknown name before the lookup.
	/// </summary>
	public override void SetScene (string name, bool supersede = false, string tag = "", Trans overrideTrans = null)
	{
		if (!active || (!supersede && name == this.name)) {
			return;
		}
		this.overrideTrans = overrideTrans;
		scene = scenes[name];
		this.name = name;
		if (tag == string.Empty) {
			this.tag = scene.tag;
		} else {
			this.tag = tag;
		}
		
		frame = 0;
		Sprite s = scene.frames[(int)frame];
		if (s != null) {
			image.sprite = s;
		}
		if (overrideTrans != null) {
			this.transform.localScale = overrideTrans.localScale;
			this.transform.localRotation = overrideTrans.localRotation;
		} else if (scene.transFrames != null) {
			if (scene.transFrames.ContainsKey ((int)frame)) {
				Trans trans = scene.transFrames[(int)frame];
				transform.localScale = trans.localScale;
				transform.localRotation = trans.localRotation;
			}
		} else if (!noDefaultTrans) {
			transform.localScale = defaultScale;
			transform.localRotation = defaultRotation;
		}
	}
	
	public override void DelayScene (int delay, string name, bool supersede = false, string tag = "", Trans overrideTrans = null)
	{
		SetScene (name, supersede, tag, overrideTrans);
		// Blanks the Image so nothing shows until sceneDelay runs out.
		image.sprite = Lib.inst.blank;
		sceneDelay = delay;
	}
	
	public override void Main ()
	{
		if (sceneDelay > 0) {
			sceneDelay--;
			return;
		}
		if (hideDelay > 0) {
			hideDelay--;
			if (hideDelay == 0) {
				// The hide countdown sets the Image alpha; the call that reaches zero restores it
				// and plays on.
				image.color = new Color(1, 1, 1, 1);
			} else {
				image.color = new Color(1, 1, 1, 0);
				return;
			}
		}
		if (frame >= scene.frames.Length) {
			if (scene.frames.Length <= 1 && scene.segue == null) {
				return;
			}
			if (scene.segue != null) {
				// The current tag carries into the segue scene, as in Anim.
				SetScene (scene.segue, false, tag, overrideTrans);
			} else if (scene.loop) {
				frame -= scene.frames.Length;
			} else {
				// Here both finish flags only deactivate; nothing is recycled, and the Image keeps
				// its last sprite.
				if (destroyOnFinish) {
					active = false;
				} else if (destroyAnimOnFinish) {
					active = false;
				}
				return;
			}
		}
		
		Sprite s = scene.frames[(int)frame];
		if (s != null) {
			image.sprite = s;
		}
		if (overrideTrans != null) {
			transform.localScale = overrideTrans.localScale;
			transform.localRotation = overrideTrans.localRotation;
		} else if (scene.transFrames != null) {
			if (scene.transFrames.ContainsKey ((int)frame)) {
				Trans trans = scene.transFrames[(int)frame];
				transform.localScale = trans.localScale;
				transform.localRotation = trans.localRotation;
			}
		}
		++frame;
	}
	
	public override void SetFrame (float n)
	{
		if (n >= scene.frames.Length) {
			n = n % scene.frames.Length;
		}
		frame = n;
		int i = (int)frame;
		// Walks back to the nearest non-null sprite, stopping at index 0, as Anim.SetFrame does.
		while (scene.frames[i] == null && i > 0) {
			i--;
		}
		image.sprite = scene.frames[i];
	}
}
