/*
 * Fade stops the animators and lowers the images' alpha from 1 to 0 over frames Updates, then
 * destroys the object: with frames 4 it goes 0.75, 0.5, 0.25, 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FadeImages : MonoBehaviour {

	public int frames;
	public List<Image> images;
	public List<Animator> animators;
	private bool fading;
	private float step;
	private Color c;

	public void Fade() {
		fading = true;
		step = 1f/frames;
		c = new Color(1f, 1f, 1f, 1f);
		foreach(Animator a in animators) {
			a.enabled = false;
		}
	}

	// Update is called once per frame
	void Update () {
		if(fading) {
			frames --;
			c.a = frames*step;
			foreach(Image i in images) {
				i.color = c;
			}
			if(frames == 0) {
				GameObject.Destroy(gameObject);
			}
		}
	}
}
