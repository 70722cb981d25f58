using UnityEngine;

public class AnimMove : Anim
{
	public Vector3 speed;
	
	public AnimMove (SpriteRenderer renderer, Vector3 speed) : base (renderer)
	{
		this.speed = speed;
	}
	
	public override void Main ()
	{
		// Moves only while less than a screen width ahead of the player's x; after that it stops.
		if (transform.localPosition.x < gc.player.transform.localPosition.x + CameraControl.WIDTH) {
			transform.position += speed;
		}
	}
}
