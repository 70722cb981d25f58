/*
 * Destroys its GameObject after a frame countdown, for example 30 frames for a 0.5-second first
 * animation clip at 60 frames per second when frames is left at 0.
 */
using UnityEngine;

public class DestroyGfx : MonoBehaviour {

	[Header("set this value if animation length is not auto-detected")]
	public int frames;

	// Use this for initialization
	void Start () {
		if(frames == 0) {
			Animator anim = GetComponent<Animator> ();
			if(anim != null) {
				RuntimeAnimatorController c = anim.runtimeAnimatorController;
				if(c != null && c.animationClips.Length > 0) {
					frames = Mathf.CeilToInt(c.animationClips[0].length*Application.targetFrameRate);
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		frames --;
		if(frames == 0) {
			GameObject.Destroy(gameObject);
		}
	}
}
