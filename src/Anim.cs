/*
 * Plays named scenes of sprites frame by frame. SetScene switches scene and shows frame 0, then
 * each Main call shows the current frame and advances it by one. Main also handles the start and
 * hide delays, and what happens past the last frame: hold, segue into another scene, wrap, or
 * stop. Optional per-frame Trans entries set local scale and rotation along with the sprite.
 */
using System.Collections.Generic;
using GAF.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Anim
{
	public static GameController gc;
	public bool active = true;
	/// <summary>
	/// Index of the next frame Main shows; it is truncated to an int for indexing, so SetFrame can
	/// take fractional positions.
	/// </summary>
	public float frame;
	public SpriteRenderer renderer;
	public Transform transform;
	public Trans overrideTrans;
	public AnimScene scene;
	public string name;
	public string tag;
	public int sceneDelay;
	public bool destroyOnFinish;
	public bool destroyAnimOnFinish;
	/// <summary>
	/// While this is above zero, Main keeps the renderer transparent and counts down; the call that
	/// reaches zero restores full alpha and plays on. For example, 3 gives two hidden calls, then a
	/// frame on the third.
	/// </summary>
	public int hideDelay;
	public Dictionary<string, AnimScene> scenes;
	
	public bool noDefaultTrans;
	public static Vector3 defaultScale = new Vector3 (1, 1, 1);
	public static Quaternion defaultRotation = Quaternion.identity;
	
	public Anim (SpriteRenderer renderer, Dictionary<string, AnimScene> scenes = null, string sceneSet = null, bool noDefaultTrans = false)
	{
		this.renderer = renderer;
		this.scenes = scenes;
		this.noDefaultTrans = noDefaultTrans;
		if (renderer != null) {
			transform = renderer.transform;
			// A new dictionary is made only when a renderer exists; with a null renderer the
			// scenes argument is kept as passed and no scene is set.
			if (scenes == null) {
				this.scenes = new Dictionary<string, AnimScene> ();
			} else {
				if (sceneSet != null) {
					SetScene (sceneSet);
				}
			}
		}
	}
	
	public void AddScene (string name, AnimScene scene)
	{
		scenes[name] = scene;
	}
	
	public void AddNewSceneKey (string newKey, string oldKey)
	{
		scenes[newKey] = scenes[oldKey];
	}

	public virtual void SetScene (string name, bool supersede = false, string tag = "", Trans overrideTrans = null)
	{
		// Asking again for the current scene is ignored unless supersede is set, so calling this
		// every tick does not restart the animation.
		if (!active || (!supersede && name == this.name)) {
			return;
		}
		this.overrideTrans = overrideTrans;
		if (!this.scenes.ContainsKey (name)) {
			Debug.Log ("no anim scene called: " + name);
		}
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
			renderer.sprite = s;
		}
		// An override transform wins over per-frame entries; the default scale and rotation apply
		// only when the scene has no transFrames and noDefaultTrans is false.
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
	
	public virtual void DelayScene (int delay, string name, bool supersede = false, string tag = "", Trans overrideTrans = null)
	{
		SetScene (name, supersede, tag, overrideTrans);
		// Replaces frame 0 with a blank sprite, so nothing shows while Main counts sceneDelay
		// down.
		renderer.sprite = Lib.inst.blank;
		sceneDelay = delay;
	}
	
	public virtual void Main ()
	{
		if (sceneDelay > 0) {
			sceneDelay--;
			return;
		}
		if (hideDelay > 0) {
			hideDelay--;
			if (hideDelay == 0) {
				renderer.color = new Color(1, 1, 1, 1);
			} else {
				renderer.color = new Color(1, 1, 1, 0);
				return;
			}
		}
		if (frame >= scene.frames.Length) {
			if (scene.frames.Length <= 1 && scene.segue == null) {
				return;
			}
			if (scene.segue != null) {
				// Carries the current tag into the next scene, so that scene's own tag is used
				// only when this one is empty.
				SetScene (scene.segue, false, tag, overrideTrans);
			} else if (scene.loop) {
				// For example, frame 4 in a four-frame scene becomes 0.
				frame -= scene.frames.Length;
			} else {
				if (destroyOnFinish) {
					// Recycles the renderer as well as deactivating; with neither flag set, the
					// last frame simply stays on screen.
					Recycler.Put (renderer, null, true);
					active = false;
				} else if (destroyAnimOnFinish) {
					active = false;
				}
				return;
			}
		}

		Sprite s = scene.frames[(int)frame];
		// A null entry keeps the previous sprite, so nulls stretch the earlier frame.
		if (s != null) {
			renderer.sprite = s;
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
	
	public virtual void SetFrame (float n)
	{
		if (n >= scene.frames.Length) {
			// Float modulo: 5.5 in a four-frame scene becomes 1.5, shown as index 1.
			n = n % scene.frames.Length;
		}
		frame = n;
		int i = (int)frame;
		// Walks back to the nearest non-null sprite, stopping at index 0.
		while (scene.frames[i] == null && i > 0) {
			i--;
		}
		renderer.sprite = scene.frames[i];
	}
}

public class Trans
{
	public Quaternion localRotation;
	public Vector3 localScale;
	
	public Trans (Quaternion q, Vector3 v)
	{
		localRotation = q;
		localScale = v;
	}

    public Trans() : this(Quaternion.identity, new Vector3(1, 1, 1))
    {
    }
}

public class AnimScene
{
	public Sprite[] frames;
	public Dictionary<int,Trans> transFrames;
	public bool loop;
	public string segue;
	public string tag;
	
	public AnimScene (Sprite[] frames, bool loop = true, Dictionary<int,Trans> transFrames = null, string segue = null, string tag = "")
	{
		this.frames = frames;
		this.loop = loop;
		this.transFrames = transFrames;
		this.segue = segue;
		this.tag = tag;
	}
	
	public AnimScene (List<Sprite> frames, bool loop = true, Dictionary<int,Trans> transFrames = null, string segue = null, string tag = "") : this (frames.ToArray (), loop, transFrames, segue, tag)
	{
	}
	
	public AnimScene (Sprite frame, bool loop = true, Dictionary<int,Trans> transFrames = null, string segue = null, string tag = "") : 
		this (new Sprite[] { frame }, loop, transFrames, segue, tag)
	{
	}
	
	public Sprite GetFrame (int n)
	{
		if (n >= frames.Length) {
			n %= frames.Length;
		}
		while (frames[n] == null && n > 0) {
			n--;
		}
		return frames[n];
	}
	
	/// <summary>
	/// Finds the nearest transFrames key at or below the wrapped frame, applies it to t and returns
	/// it; returns null when there is no such key or no transFrames.
	/// </summary>
	public Trans GetTrans (int n, Transform t)
	{
		Trans tf = null;
		if (transFrames != null) {
			if (n >= frames.Length) {
				n %= frames.Length;
			}
			while (!transFrames.ContainsKey (n) && n > 0) {
				n--;
			}
			if (transFrames.ContainsKey (n)) {
				tf = transFrames[n];
				t.localScale = tf.localScale;
				t.localRotation = tf.localRotation;
			}
		}
		return tf;
	}
}
