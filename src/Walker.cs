/*
 * A Bat that uses walker scenes and starts on the idle scene for its world and facing.
 */
using GAF.Collections;
using UnityEngine;

public class Walker : Bat
{
	public Walker (string id, Pos p, Chunk chunk) : base (id, p, chunk)
	{
		anim.scenes = Lib.inst.walkerScenes;
		anim.SetScene ("idle" + world + Tile.DIR_TO_STRING[facing], true);
		CheckDeadHide ();
	}
}
