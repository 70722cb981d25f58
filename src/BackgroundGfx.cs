/*
 * Graphic that does nothing per tick. Reset places its holder at the camera's bottom-left corner
 * at depth 10, and Kill destroys the object whatever pool says.
 */
using System;
using GAF.Collections;
using UnityEngine;

public class BackgroundGfx : Gfx
{
	public BackgroundGfx () : base (null)
	{
	}

    public override void Main()
    {

    }

    public void Reset()
    {
        holder.localPosition = new Vector3(CameraControl.corners[CameraControl.Corner.BL].x, CameraControl.corners[CameraControl.Corner.BL].y, 10);
    }

    public override void Kill(bool pool)
    {
        UnityEngine.Object.Destroy(this.gameObject);
    }
}
