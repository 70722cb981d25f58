/*
 * Awake hides the renderers and pauses the animators. Update then fades them in over frames
 * Updates, turns the animators back on and holds in STAY. Fade counts back down from the current
 * count, so a call during IN fades out from a partial alpha, and the object is destroyed at 0.
 * With frames 10, each step is 0.1.
 */
using UnityEngine;
using System.Collections.Generic;

public class FadeSprites : MonoBehaviour {

	public enum State {IN, STAY, OUT};

	public int frames;
	public List<SpriteRenderer> renderers;
	public List<Animator> animators;
	public State state;
	private float step;
	private Color c;
	private int count;

	public void Awake() {
		state = State.IN;
		step = 1f/frames;
		count = 0;
		c = new Color(1f, 1f, 1f, 0f);
		foreach(Animator a in animators) {
			a.enabled = false;
		}
		foreach(SpriteRenderer r in renderers) {
			r.color = c;
		}
	}

	public void Fade() {
		state = State.OUT;
		// This alpha of 1 is only a start value, since the first OUT Update recomputes it from
		// count.
		c = new Color(1f, 1f, 1f, 1f);
		foreach(Animator a in animators) {
			a.enabled = false;
		}
	}

	// Update is called once per frame
	void Update () {
		switch(state) {
		case State.IN:
			count ++;
			c.a = count*step;
			if(count >= frames) {
				foreach(Animator a in animators) {
					a.enabled = true;
				}
				state = State.STAY;
			}
			foreach(SpriteRenderer r in renderers) {
				r.color = c;
			}
			break;
		case State.STAY:
			break;
		case State.OUT:
			count --;
			c.a = count*step;
			if(count <= 0) {
				GameObject.Destroy(gameObject);
			}
			else {
				foreach(SpriteRenderer r in renderers) {
					r.color = c;
				}
			}
			break;
		}
	}
}
