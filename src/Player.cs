/*
 * Runs the player character in a side-scroller where the level has two worlds, A and B, and the
 * player can swap between them. Each frame, Main dispatches on state. In IDLE it detects floor,
 * bumps and crushing, reads input, auto-runs in the facing direction, and jumps or begins a swap.
 * In SWAP it eases the player down through the floor and up into the other world in the phases
 * BEGIN, DOWN, CROSS and UP. In PIPE it moves the player from pipe tile to pipe tile until
 * EndPipe. The constructor builds per-world probe offsets, with World B mirrored on y, and the
 * static checkpointChunk is persisted through PlayerPrefs by SetCheckpoint and read back by
 * GetCheckpoint.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;

/// <summary>
/// Fields used here but not declared here, such as dir, world, facing, anim, body, gfx, gc and map,
/// are inherited from Actor.
/// </summary>
public class Player : Actor {

	/// <summary>
	/// Fetches the PlayerStats component from the game object and links it back to this player. The
	/// checkpoint's state picks the first animation: HIDDEN starts the walk cycle, and any other
	/// state starts the checkpoint pose.
	/// </summary>
	public Player (Pos p, Chunk chunk,Checkpoint cp) : base("Player",p,chunk){
		stats = gameObject.GetComponent<PlayerStats> ();
		stats.player = this;
		// initial values
		bumpEffectorDist = (stats.bodyBox.size.x + Map.SCALE)/2f;
		
		// character starts inputless;
		if (dir == Dir.NONE) {
			// Facing and running need a horizontal direction, so a player with no input starts as
			// if it were going right.
			dir = Dir.RIGHT;
		}

		//load anims
		anim = Tile.map.AddAnim(renderer, Lib.inst.playerScenes,cp.state == Checkpoint.State.HIDDEN ? "walkARight" : "checkpointARight", false, 0, false);
		// The stop arrows start on the "hide" scene. StopAndWait switches them to "idle", and new
		// input in Main hides them again.
		stopArrowsAnim = Tile.map.AddAnim(stats.arrows, Lib.inst.stopArrowsScenes,"hide",false, 0, false);

		//load velocities
		stats.speed = 0;
		// A value of 1 means no camera clamp. SetFacing drops it to CAM_CLAMP, and DetectBump
		// raises it back by CAM_CLAMP_STEP per bump-free frame. From 0.1 that takes 180 frames to
		// return to 1.
		turnCamClamp = 1;
		
		collider = stats.bodyBox;
		body = stats.rigidBody;
		// checkpointChunk is static, so the spawn chunk becomes the shared revive point until
		// SetCheckpoint replaces it.
		checkpointChunk = chunk;
		
		//load states
		facing = Dir.RIGHT;

		//other stuff
		stats.turnAroundCount = -TURN_AROUND_DELAY;
		// With ignoreBumpDir set to NONE, the suppression test in DetectBump never matches facing,
		// so early bumps always turn the player.
		ignoreBumpCount = -1;
		ignoreBumpDir = Dir.NONE;

		// The value is negative so the foot probe sits at the bottom edge of the wheel rather than
		// at its centre.
		float wheelOffset = -stats.rightWheel.radius;

		// The World A foot probe is the wheel offset lowered by one radius. For example, a wheel
		// offset of (-6, 3) with radius 2 gives (-6, 1).
		footLeft = new Dictionary<World, Vector2>() { 
			{ World.A, stats.leftWheel.offset + new Vector2(0,wheelOffset) }
		};
		// World B flips y about the player's origin, so the same probe lies on the side that faces
		// the B floor.
		footLeft[World.B] = new Vector2(footLeft[World.A].x,-footLeft[World.A].y);

		footRight = new Dictionary<World, Vector2>(){
			{ World.A, stats.rightWheel.offset + new Vector2(0,wheelOffset) }
		};
		footRight[World.B] = new Vector2(footRight[World.A].x,-footRight[World.A].y);

		// Each hip probe sits two wheel radii outward from its foot, at a fixed height of 19.2.
		// With a foot x of -6 and radius 2, the left hip x is -10.
		hipLeft = new Dictionary<World, Vector2>(){
			{ World.A, new Vector2( footLeft[World.A].x - stats.leftWheel.radius*2,19.2f ) }
		};
		hipLeft[World.B] = new Vector2(hipLeft[World.A].x,-hipLeft[World.A].y);

		hipRight = new Dictionary<World, Vector2>(){
			{ World.A, new Vector2( footRight[World.A].x + stats.rightWheel.radius*2,19.2f ) }
		};
		hipRight[World.B] = new Vector2(hipRight[World.A].x,-hipRight[World.A].y);

		// The toe probes share the hip x and are shifted from the foot y by eight right-wheel
		// radii, up in A and down in B. With a foot y of 1 and radius 2, the A toe y is 17.
		var toeExtend = 8f;
		toeLeft = new Dictionary<World, Vector2>(){
			{ World.A, new Vector2(hipLeft[World.A].x,footLeft[World.A].y+stats.rightWheel.radius*toeExtend) },
			{ World.B, new Vector2(hipLeft[World.B].x,footLeft[World.B].y-stats.rightWheel.radius*toeExtend) }
		};

		toeRight = new Dictionary<World, Vector2>(){
			{ World.A, new Vector2(hipRight[World.A].x,footRight[World.A].y+stats.rightWheel.radius*toeExtend) },
			{ World.B, new Vector2(hipRight[World.B].x,footRight[World.B].y-stats.rightWheel.radius*toeExtend) }
		};

		// Half the body height on the world's side. Death uses it to spawn the death effect at the
		// body centre.
		centerBody = new Dictionary<World, Vector2>(){
			{ World.A, new Vector2(0,stats.bodyBox.size.y*0.5f) },
			{ World.B, new Vector2(0,-stats.bodyBox.size.y*0.5f) }
		};

		// topLeft and bottomRight are the opposite corners of the box given to OverlapAreaAll. In
		// A the box runs from y 0 up to the top of the body box; in B it runs from y 0 down to the
		// mirrored top.
		topLeft = new Dictionary<World, Vector2> () {
			{ World.A, new Vector2((stats.bodyBox.offset.x - stats.bodyBox.size.x*0.5f),stats.bodyBox.offset.y+stats.bodyBox.size.y*0.5f) }
		};
		topLeft [World.B] = new Vector2 (topLeft [World.A].x, 0);

		bottomRight = new Dictionary<World, Vector2> () {
			{ World.A, new Vector2((stats.bodyBox.offset.x + stats.bodyBox.size.x*0.5f),0) }
		};
		bottomRight [World.B] = new Vector2 (bottomRight [World.A].x, -(stats.bodyBox.offset.y+stats.bodyBox.size.y*0.5f));

		// The head probe sits one unit beyond the body height and the feet probe one unit past the
		// origin on the floor side. DetectCrush tests the pair of them together.
		head = new Dictionary<World, Vector2> {
			{ World.A, new Vector2(stats.bodyBox.offset.x,stats.bodyBox.size.y+1f) },
			{ World.B, new Vector2(stats.bodyBox.offset.x,-(stats.bodyBox.size.y+1f)) }
		};

		feet = new Dictionary<World, Vector2> {
			{ World.A, new Vector2(stats.bodyBox.offset.x,-1f) },
			{ World.B, new Vector2(stats.bodyBox.offset.x,1f) }
		};

		// Both move samples start equal, so the first UpdateMove reports no travel.
		startMove = endMove = transform.localPosition;
		platformEffectorsAreAPain = new List<Tile> ();
		saveFromGarbage = true;
		markerTrail = new Queue<SpriteRenderer>();
		// onFloor is a grace countdown. Starting it at full grace makes the player count as
		// grounded on its first frames.
		stats.onFloor = stats.onFloorGrace;
	}

	/// <summary>
	/// The step size given to NibbleDist when BeginSwap rounds swapUpDist.
	/// </summary>
	private const int STEP_SPEED = 8;
	public const float CAM_CLAMP = 0.1f;
	public const float CAM_CLAMP_STEP = 0.005f;
	/// <summary>
	/// Measured in frames. A grounded turn less than 8 frames after the previous one adds to
	/// turnStopCount, and at TURN_STOP_DELAY (3) such turns SetFacing calls StopAndWait.
	/// </summary>
	public const int TURN_AROUND_DELAY = 8;
	public const int TURN_STOP_DELAY = 3;
	public static float SWIPE_TOLERANCE = 5;
	/// <summary>
	/// A foot ray hit closer than this counts as standing on the floor in DetectFloor.
	/// </summary>
	public static float RAY_TOLERANCE = 0.01f;
	/// <summary>
	/// The maximum length of the DetectFloor foot rays. A ledge farther away than this is not seen
	/// at all.
	/// </summary>
	public static float FLOOR_CAST_DIST = 10f;
	public static float BUMP_DETECT_RADIUS = 1f;
	public static float CRUSH_DETECT_RADIUS = 0.5f;
	/// <summary>
	/// Added to a pipe tile's position while travelling through pipes, 16 units down in A and 16 up
	/// in B.
	/// </summary>
	public Dictionary<World,Vector3> PIPE_OFFSET = new Dictionary<World, Vector3>() {
		{ World.A,new Vector3(0,-16f) },
		{ World.B, new Vector3(0,16f) }
	};

	/// <summary>
	/// The cap on the debug marker queue. Enqueueing the 100th marker recycles the oldest, so the
	/// queue settles at 99 entries.
	/// </summary>
	public static int MARKER_TRAIL = 100;

	/// <summary>
	/// Main switches on this every frame. Swap, pipe, ending and revive code write it.
	/// </summary>
	public State state;
	/// <summary>
	/// The world a swap or pipe trip leads to. A failed swap sets it back to the current world, and
	/// GetWorld reports it during SWAP.
	/// </summary>
	public World swapTo;

	public PlayerStats stats;

	/// <summary>
	/// A frame number. DetectBump skips a turn while ignoreBumpDir equals facing and at most one
	/// frame has passed since this value.
	/// </summary>
	public int ignoreBumpCount;
	public Dir ignoreBumpDir;
	/// <summary>
	/// The direction read from keyboard, joystick or swipe this frame. LoadKeyboard copies it into
	/// dir.
	/// </summary>
	public Dir input;
	public int inputCount;
	public Dir lastDir;
	public State lastState;
	public bool keyDown;
	public float turnCamClamp;
	/// <summary>
	/// Input equal to this direction neither starts a swap nor lifts a turn stop in Main.
	/// LoadKeyboard clears it as soon as the input differs.
	/// </summary>
	public Dir stopLock;
	public int keyRepeat;
	public Dir dirRepeat;
	private bool debugMove;
	/// <summary>
	/// lastPipe is the pipe tile most recently reached and nextPipe the one being moved toward. A
	/// null nextPipe during PIPE means the player is heading for the exit.
	/// </summary>
	public Pipe lastPipe;
	public Pipe nextPipe;
	public Dir pipeDir;

	// dictionary per world
	public Dictionary<World,Vector2> footRight;
	public Dictionary<World,Vector2> footLeft;
	public Dictionary<World,Vector2> hipRight;
	public Dictionary<World,Vector2> hipLeft;
	public Dictionary<World,Vector2> toeRight;
	public Dictionary<World,Vector2> toeLeft;
	public Dictionary<World,Vector2> centerBody;
	public Dictionary<World,Vector2> topLeft;
	public Dictionary<World,Vector2> bottomRight;
	public Dictionary<World,Vector2> head;
	public Dictionary<World,Vector2> feet;

	/// <summary>
	/// These ray results are shared scratch. DetectFloor and BeginSwap both overwrite them, so they
	/// only hold the latest cast.
	/// </summary>
	public RaycastHit2D castFootRight;
	public RaycastHit2D castFootLeft;
	/// <summary>
	/// The tile under the nearer grounded foot, or null. It decides whether jumps make a puff.
	/// </summary>
	public Tile floorTile;

	public Vector2 leftToFloor,rightToFloor;

	/// <summary>
	/// Main has no case for PORTAL or ENDING, so in those states only stats.state, UpdateMove and
	/// UpdateAreaSwitch run.
	/// </summary>
	public enum State {
		IDLE,
		SWAP,
		PIPE,
		PORTAL,
		ENDING
	}

	/// <summary>
	/// A swap runs BEGIN, then DOWN, then CROSS, then UP, then NONE. A failed swap goes from DOWN
	/// straight back to NONE.
	/// </summary>
	public enum SwapState {
		NONE,
		BEGIN,
		DOWN,
		CROSS,
		UP
	}

	public Vector3 pipeOffset;
	public SwapState swapState;
	/// <summary>
	/// swapStart is where the swap began, swapCross the deepest point of the descent, and swapEnd
	/// where the rise stops. On a failed swap swapEnd equals swapCross.
	/// </summary>
	public Vector3 swapStart,swapCross,swapEnd;

	/// <summary>
	/// The last two positions, rotated by UpdateMove at the end of each Main and after Teleport.
	/// </summary>
	public Vector3 startMove,endMove;

	/// <summary>
	/// swapDownDist is the eased descent length and swapUpDist the rise beyond it into the other
	/// world.
	/// </summary>
	public float swapDownDist;
	public float swapUpDist;

	public bool swapFail;
	public Checkpoint checkpoint;
	/// <summary>
	/// Run once and cleared when a failed swap finishes its descent.
	/// </summary>
	public Action postSwapAction;
	/// <summary>
	/// Tiles whose colliders StupidPlatformEffectors disabled. They wait here until
	/// MicroManageUnitysRubbishPlatformEffectors re-enables them.
	/// </summary>
	public List<Tile> platformEffectorsAreAPain;

	public bool falling;
	/// <summary>
	/// Called once and cleared on the first IDLE frame that has floor contact.
	/// </summary>
	public Action landingCallback;

	/// <summary>
	/// The enter action of the area cell the player is in. UpdateAreaSwitch compares it each frame
	/// to fire enter and exit actions.
	/// </summary>
	public Action areaSwitchCurrent;

	public Anim stopArrowsAnim;

	public Queue<SpriteRenderer> markerTrail;

	public static Chunk checkpointChunk;
	/// <summary>
	/// Counts revives across all Player instances, since it is static.
	/// </summary>
	public static int spawnCount = 0;
	public static bool touchDevice = false;

	/**
	 * Loads the checkpoint Chunk from playerPrefs. 
	 * If no checkpoint was saved it returns the 
	 * first Chunk of the map.
	 */
	public static Chunk GetCheckpoint() {
		// Falls back to the first chunk both when no name is stored and when the stored name is no
		// longer in Map.chunks.
		Chunk cp = Map.chunkList[0];
		string cpName = PlayerPrefs.GetString("checkpoint",null);
		if(cpName != null && Map.chunks.ContainsKey(cpName)) {
			cp = Map.chunks[cpName];
		}
		return cp;
	}

	public override void GetSprite ()
	{
		base.GetSprite ();
	}

	/// <summary>
	/// The per-frame step. It runs the branch for the current state, then always mirrors the state
	/// into stats and updates the move samples and area switches. In IDLE, DetectFloor runs first
	/// so that jumps and landing callbacks see this frame's onFloor value.
	/// </summary>
	public override void Main(){
		var vel = new Vector2 ();
		var newPos = new Vector3 ();
		Tile hit = null;
		Collider2D[] hits = null;
		switch (state) {
		case State.IDLE:
			DetectFloor();
			DetectBump();
			// DetectCrush calls Death on a crush. Returning here skips input and the trailing
			// updates for that frame.
			if(DetectCrush()) {
				return;
			}
			// Skips input when a detection step has left the player inactive or outside IDLE.
			if(state != State.IDLE || !active) {
				break;
			}
			if(landingCallback != null && stats.onFloor > 0) {
				landingCallback();
				landingCallback = null;
			}
			
			LoadInput();
			
			// swap if moving through a virtical wall
			var swapInDir = ((dir == Dir.DOWN && world == World.A) || (dir == Dir.UP && world == World.B)) && dir != stopLock;
			// Gravity is inverted in B, so moving toward the floor means down in A and up in B (a
			// swap), and moving away from it means up in A and down in B (a jump).
			var jumpInDir = (dir == Dir.UP && world == World.A) || (dir == Dir.DOWN && world == World.B);

			// Any fresh input outside stopLock resets the rapid-turn counter. If the player is in
			// a turn stop, it ends the stop and hides the arrows; only horizontal input also
			// changes facing.
			if(dir != Dir.NONE && dir != stopLock) {
				stats.turnStopCount = 0;
				if(stats.turnStop) {
					if((dir & (Dir.RIGHT | Dir.LEFT)) != 0) {
						SetFacing(dir);
					}
					stopArrowsAnim.SetScene("hide",false,String.Empty);
					stats.turnStop = false;
				}
			}
			// falling / swaping detection
			switch(dir) {
			case Dir.UP:
			case Dir.DOWN:
				// When canSwap is true, BeginSwap runs and the break leaves the inner switch,
				// skipping this frame's run code. Otherwise control falls through to default and
				// keeps running.
				if(swapInDir) {
					if(stats.canSwap) {
						BeginSwap();
						break;
					}
				}else if(jumpInDir && stats.onFloor > 0) {
					// Jumping requires floor contact, which includes the grace frames. The
					// take-off puff appears only on floors with the PUFFS property.
					Jump(stats.jumpSpeed, floorTile != null && (floorTile.prop & Prop.PUFFS) != 0);
				}
				// Vertical input still ends in the run code, so the player keeps moving
				// horizontally.
				goto default;
			case Dir.LEFT:
			case Dir.RIGHT:
				// turning around
				if(dir == FLIP_DIR[facing]) {
					// Input opposite to facing turns the player. If a pipe released the player no
					// more than 5 frames ago through a horizontal entry, the player re-enters that
					// pipe instead of running away from it.
					SetFacing(dir);
					if(lastPipe != null && gc.frameCount - lastPipe.exitCount <= 5
						&& ((lastPipe.entryDir & (Dir.RIGHT | Dir.LEFT)) != Dir.NONE)) {
						lastPipe.EnterPipe();
					}
				}
				goto default;
			default:
				// The player always runs in the facing direction. Speed ramps by speedAcc up to
				// baseSpeed, so with baseSpeed 3 and speedAcc 0.5 it takes 6 frames from a stop.
				// Only x velocity is written; y stays under physics.
				if(!stats.turnStop) {
					// char speed changes since you start as a jogger and end up
					// as a god damn knuckle headed runner
					if(stats.speed < stats.baseSpeed) {
						stats.speed += stats.speedAcc;
						if(stats.speed > stats.baseSpeed) {
							stats.speed = stats.baseSpeed;
						}
					}
					vel = body.velocity;
					if((facing & Dir.RIGHT) != 0) {
						vel.x = stats.speed;
					}else {
						vel.x = -stats.speed;
					}
					body.velocity = vel;
				}else {
					// During a turn stop, horizontal velocity is held at zero every frame.
					vel = body.velocity;
					vel.x = 0;
					body.velocity = vel;
				}
				break;
			}
			break;
		case State.SWAP:
			switch(swapState) {
			case SwapState.BEGIN: // up
				// Waits for the swapBegin animation to finish before the descent ease begins.
				if(anim.frame >= anim.scene.frames.Length) {
					swapState = SwapState.DOWN;
				}
				break;
			case SwapState.DOWN:
				// Advances the descent ease started by BeginSwap. Horizontal input opposite to
				// facing can still turn the player mid-swap.
				if(gfx.active) {
					if((dir & (Dir.RIGHT | Dir.LEFT)) != 0 && dir == FLIP_DIR[facing]) {
						SetFacing(dir);
					}
					gfx.Main();
				}else {
					// The failed descent ended at swapCross. Gravity, the IDLE state and the world
					// layer are restored, with a shake and a hit sound.
					if(swapFail) {
						anim.SetScene("land" + world + DIR_TO_STRING[facing],false,String.Empty);
						swapState = SwapState.NONE;
						body.gravityScale = WORLD_SCALE[world];
						state = State.IDLE;
						SetLayer(gameObject,PLAYER_LAYER[world]);
						gc.camControl.Shake(0,5);
						SoundManager.QueueSound("hit-solid",1,String.Empty);
						if(postSwapAction != null) {
							postSwapAction();
							postSwapAction = null;
						}
					}else {
						// A successful descent reaches the crossing. This starts the cross
						// animation and effects, flips floor animations to the target world, and
						// unlocks the swap achievement when the session count reaches exactly 100.
						swapState = SwapState.CROSS;
						anim.SetScene("swapCross" + world + DIR_TO_STRING[facing],false,String.Empty);
						SoundManager.QueueSound("swap-cross",1,String.Empty);
						map.TempAnim(transform.localPosition,"swapFx" + swapTo,Lib.inst.playerFxScenes,"swapFx" + swapTo,0,0,"fx");
						map.FlipFloorAnims(swapTo);
						gc.camControl.Shake(0,3);
						if(Achievements.SessionTrack(Achievements.SWAP) == 100) {
							Achievements.Unlock(Achievements.ID.SWAP);
						}
					}
				}
				break;
			case SwapState.CROSS:
				// at half, now we decend or rise depending to where we swap
				if(anim.name.IndexOf("jumpUp") > -1) {
					gfx = new EaseGfx(gameObject,
					                  swapCross,
					                  swapEnd,
					                  new EaseGfx.Ease(Easing.Linear),
					                  Mathf.CeilToInt(Mathf.Abs(swapUpDist)/stats.swapSpeed), 
					                  EaseGfx.Transit.POSITION);
					swapState = SwapState.UP;
				}
				break;
			case SwapState.UP:
				if(gfx.active) {
					if((dir & (Dir.RIGHT | Dir.LEFT)) != 0 && dir == FLIP_DIR[facing]) {
						SetFacing(dir);
					}
					gfx.Main();
				}else {
					// When the rise ends, the player joins the target world with physics back on.
					// Speed is zeroed and the upward boost is scaled by the new world's sign.
					swapState = SwapState.NONE;
					SetWorld(swapTo);
					SetPhysActive(true);
					state = State.IDLE;
					vel = body.velocity;
					vel.y += stats.swapBoostY * WORLD_SCALE[world];
					// momentum caused chars to be flung and
					// wrong way
					vel.x = stats.speed = 0;
					body.velocity = vel;
				}
				break;
			}
			// While descending, crossing and rising, every active STOMP_DEATH tile overlapping the
			// body box is killed. During UP the box is taken in the target world's orientation,
			// because the body is already on that side.
			if(swapState == SwapState.DOWN || swapState == SwapState.UP || swapState == SwapState.CROSS) {
				var castWorld = (swapState == SwapState.UP) ? swapTo : world;
				hits = Physics2D.OverlapAreaAll((Vector2)transform.position + topLeft[castWorld],
				                                                 (Vector2)transform.position + bottomRight[castWorld]);
				for(int i = 0;i < hits.Length;i++) {
					if(map.colliderTileLookup.ContainsKey(hits[i])) {
						hit = map.colliderTileLookup[hits[i]];
						if(hit.active && ((hit.prop & Prop.STOMP_DEATH) != 0)) {
							SoundManager.QueueSound("stomp-enemy",1,String.Empty);
							hit.Death();
						}
					}
				}
			}
			break;
		case State.PIPE:
			if(nextPipe != null) {
				// While the next pipe plays an entering animation the player holds still.
				// Otherwise it moves pipeSpeed per frame toward the pipe, and StepPipe picks the
				// following pipe once the player is within one step.
				if(nextPipe.anim != null && nextPipe.anim.name != null && nextPipe.anim.name.Contains("entering")) {
					//doesnt matter 
				}else {
					transform.localPosition = Vector3.MoveTowards(
						transform.localPosition,
						nextPipe.transform.localPosition + pipeOffset,
						stats.pipeSpeed);
					if(Vector3.Distance(transform.localPosition,nextPipe.transform.localPosition + pipeOffset) <= stats.pipeSpeed) {
						StepPipe();
					}
				}
			}else {
				// With no next pipe, the player travels to a point 32 units beyond the last pipe
				// along pipeDir, then EndPipe returns it to normal play.
				newPos = lastPipe.transform.localPosition + DirOffset(pipeDir,32f) + pipeOffset;
				transform.localPosition = Vector3.MoveTowards(
					transform.localPosition,
					newPos,
					stats.pipeSpeed);
				if(Vector3.Distance(transform.localPosition,newPos) <= stats.pipeSpeed) {
					EndPipe();
				}
			}
			break;
		}
		stats.state = state;
		UpdateMove();
		UpdateAreaSwitch();
	}

	public void UpdateDebugTrail() {
		// Drops a marker every other frame, keeping a trail of at most MARKER_TRAIL - 1 markers.
		if(gc.frameCount % 2 == 0) {
			markerTrail.Enqueue(gc.Mark(transform.position,"m"));
			if(markerTrail.Count >= MARKER_TRAIL) {
				Recycler.Put(markerTrail.Dequeue(),null,true	);
			}
		}
	}

	public void UpdateMove() {
		// After this call, startMove holds the previous frame's position and endMove the current
		// one.
		startMove = endMove;
		endMove = transform.localPosition;
	}

	public void UpdateAreaSwitch() {
		// Samples a point 8 units times the world scale off the player's origin, so A and B sample
		// on opposite sides.
		var p = transform.localPosition + new Vector3(0,8f*WORLD_SCALE[world]);
		var currentPos = PosVec (p);
		// The chunk is found by x alone, and the grid position is made chunk-local before looking
		// up the area switch.
		Chunk c = map.GetChunkAt(currentPos.x,1);
		if(c != null) {
			currentPos.x -= c.x;
			currentPos.y -= c.y;
			Action f = null;
			// simple, update switching Post.Switch
			c.areaSwitch.TryGetValue(currentPos,out f);
			// Only a change of cell fires anything. The exit action, keyed by the previous enter
			// action in this chunk, runs before the new enter action, and remaining in the same
			// cell fires nothing.
			if(f != areaSwitchCurrent) {
				if(areaSwitchCurrent != null) {
					if(c.exitAreaSwitch.ContainsKey(areaSwitchCurrent)) {
						c.exitAreaSwitch[areaSwitchCurrent]();
					}
					areaSwitchCurrent = null;
				}
				if(f != null) {
					f();
					areaSwitchCurrent = f;
				}
			}
		}
	}

	/// <summary>
	/// so we cant touch platform effectors anymore? then disable the ones we got touching
	/// </summary>
	public void StupidPlatformEffectors() {
		// Disables the colliders of all effector tiles overlapping the body box and records them,
		// so a player placed inside one-way platforms is not pushed by them.
		var hits = Physics2D.OverlapAreaAll((Vector2)transform.position + topLeft[world],
		                             (Vector2)transform.position + bottomRight[world]);
		for(int i = 0;i < hits.Length;i++) {
			if(map.colliderTileLookup.ContainsKey(hits[i])) {
				Tile hit = map.colliderTileLookup[hits[i]];
				if(hit.effector != null) {
					platformEffectorsAreAPain.Add(hit);
					hit.collider.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Re-enables the disabled platform effectors the character has moved clear of.
	/// </summary>
	public void MicroManageUnitysRubbishPlatformEffectors() {
		// Nothing is re-enabled during a swap. Otherwise each recorded tile is checked, and those
		// whose collider came back on are dropped from the list.
		if(state == State.SWAP) {
			return;
		}
		if(platformEffectorsAreAPain.Count>0) {
			platformEffectorsAreAPain.ForEach(t=>{
				SwitchStatementsInCSharpDontAllowGotoInLambdas(t);
			});
			platformEffectorsAreAPain.RemoveAll(t=>t.collider.enabled);
		}
	}

	public void SwitchStatementsInCSharpDontAllowGotoInLambdas(Tile t) {
		// A tile stays disabled while the player is within 8 units of it horizontally and no more
		// than 8 units past its y on the floor side. For a tile at (100, 50) in A, a player at
		// (104, 55) keeps it off, while one at (104, 60) turns it back on. B mirrors the y test.
		switch (world) {
		case World.A:
			if(transform.localPosition.y > t.transform.localPosition.y + 8f || Mathf.Abs(transform.localPosition.x - t.transform.localPosition.x) > 8f) {
				goto default;
			}
			break;
		case World.B:
			if(transform.localPosition.y < t.transform.localPosition.y - 8f || Mathf.Abs(transform.localPosition.x - t.transform.localPosition.x) > 8f) {
				goto default;
			}
			break;
		default:
			t.collider.enabled = true;
			break;
		}
	}

	public void Jump(float power,bool puff = true, bool stomp = false) {
		SoundManager.QueueSound("jump",1,String.Empty);
		var vel = body.velocity;
		// Vertical velocity is replaced, not added, and scaled by the world sign so a B jump goes
		// down. Setting onFloor to 0 stops the grace countdown from counting the player as
		// grounded mid-air.
		vel.y = power * WORLD_SCALE[world];
		stats.onFloor = 0;
		falling = false;
		// A jump always restores the ability to swap, even after a ledge retreat has disabled it.
		stats.canSwap = true;
		body.velocity = vel;
		var animName = stomp ? "stomp" : "jumpUp";
		anim.SetScene(animName + world + DIR_TO_STRING[facing],false,String.Empty);
		if(puff) {
			map.TempAnim(transform.localPosition,"jumpPuff",Lib.inst.playerFxScenes,"jumpPuff" + world + DIR_TO_STRING[facing],0,0,"fx");
		}
		if(stomp) {
			map.TempAnim(transform.localPosition,"stomp",Lib.inst.playerFxScenes,"stomp",0,0,"fx");
			gc.camControl.Shake(0,3);
		}
	}

	public void DetectFloor() {
		var wasOnFloor = stats.onFloor;
		floorTile = null;
		Collider2D castLedge = null;
		// Returns early while moving away from the floor, so rising jumps neither land nor
		// decrement the grace counter, and floorTile stays null.
		if( (world == World.A && body.velocity.y > TOLERANCE) ||
			(world == World.B && body.velocity.y < -TOLERANCE) ) {
			// jumps/vel should not be detecting floors or landings
			return;
		}


		// Casts one ray from each foot toward this world's floor, matching tiles, ledges and
		// floors up to FLOOR_CAST_DIST.
		castFootLeft = Physics2D.Raycast((Vector2)transform.position + footLeft[world],
			CAST_DIR[world],
			FLOOR_CAST_DIST,
			TILE_LEDGE_FLOOR_MASK[world]
		);
		
		castFootRight = Physics2D.Raycast((Vector2)transform.position + footRight[world],
			CAST_DIR[world],
			FLOOR_CAST_DIST,
			TILE_LEDGE_FLOOR_MASK[world]
		);

		// onFloor drops by one each frame and returns to onFloorGrace on contact. With a grace of
		// 4, the player still counts as grounded for a few frames after walking off an edge.
		if(stats.onFloor > 0) {
			stats.onFloor--;
		}

		var castDist = float.MaxValue;
		// ledge detection
		if(castFootLeft.collider != null) {
			// castDist keeps the left foot's distance. The right foot's tile replaces the left's
			// only when it is strictly nearer, and castLedge ends up as the right collider
			// whenever both rays hit.
			castDist = castFootLeft.distance;
			if(castFootLeft.distance < RAY_TOLERANCE) {
				stats.onFloor = stats.onFloorGrace;
				if(map.colliderTileLookup.ContainsKey(castFootLeft.collider)) {
					floorTile = map.colliderTileLookup[castFootLeft.collider];
				}
			}
			castLedge = castFootLeft.collider;
		}
		if(castFootRight.collider != null) {
			if(castFootRight.distance < RAY_TOLERANCE) {
				stats.onFloor = stats.onFloorGrace;
				if(castFootRight.distance < castDist && map.colliderTileLookup.ContainsKey(castFootRight.collider)) {
					floorTile = map.colliderTileLookup[castFootRight.collider];
				}
			}
			castLedge = castFootRight.collider;
		}

		if(stats.onFloor > 0) {
			falling = false;
			stats.canSwap = true;
			// Marks a landing: this frame has contact but the previous had none. The land
			// animation is skipped during a turn stop or while stopLock matches the input. The
			// puff and sound need a PUFFS floor or a ledge on the tileCIndex layer.
			if(wasOnFloor <= 0 && state == State.IDLE) {
				if(!stats.turnStop &&
					(!(stopLock != Dir.NONE && stopLock == dir)) ) {
					anim.SetScene("land" + world + DIR_TO_STRING[facing],false,String.Empty);
				}
				if((floorTile != null && (floorTile.prop & Prop.PUFFS) != 0) || castLedge != null && castLedge.gameObject.layer == tileCIndex) {
					map.TempAnim(transform.localPosition,"landPuff",Lib.inst.playerFxScenes,"landPuff" + world + DIR_TO_STRING[facing],0,0,"fx");
					SoundManager.QueueSound("land",1,String.Empty);
				}
			}
		}else if(state == State.IDLE) {
			// currently not on floor, start falling animation
			if((body.velocity.y > 0) != (WORLD_SCALE[world] > 0)) {
				// fall
				if(!falling) {					
					falling = true;
					anim.SetScene("jumpDown" + world + DIR_TO_STRING[facing],false,String.Empty);
				}
				// retreat from ledge
				if(stats.canSwap &&
					(castLedge != null && castLedge.gameObject.layer == tileCIndex && castDist <= stats.minSwapFailDist)
					) {
					stats.canSwap = false;
				}
			}
		}
	}

	/// <summary>
	/// Checks two circles on the facing side, at the hip and at the toe, using IsBumpCollision. The
	/// player turns on any bump or when it goes past the map's first or last x. A turn is
	/// suppressed only while ignoreBumpDir equals facing and no more than one frame has passed
	/// since ignoreBumpCount: at count 100, frame 101 is skipped and frame 102 turns.
	/// </summary>
	public void DetectBump() {
		// bump/turn-around detection
		var castHip = facing == Dir.RIGHT ? hipRight[world] : hipLeft[world];
		var castToe = facing == Dir.RIGHT ? toeRight[world] : toeLeft[world];
		
		//cast out 
		var castHipHit = Physics2D.OverlapCircleAll((Vector2)transform.position + castHip,BUMP_DETECT_RADIUS,TILE_LEDGE_FLOOR_MASK[world]);
		var castToeHit = Physics2D.OverlapCircleAll((Vector2)transform.position + castToe,BUMP_DETECT_RADIUS,TILE_LEDGE_FLOOR_MASK[world]);

		stats.hipCollision = stats.toeCollision = false;

		for(int i = 0; i < castHipHit.Length; i++) {
			var col = castHipHit[i];
			if(IsBumpCollision(col)) {
				stats.hipCollision = true;
				break;
			}
		}
		
		for(int i = 0; i < castToeHit.Length; i++) {
			var col = castToeHit[i];
			if(IsBumpCollision(col)) {
				stats.toeCollision = true;
				break;
			}
		}


		if(stats.hipCollision || stats.toeCollision ||
		   (facing == Dir.LEFT && map.firstX() > transform.localPosition.x) ||
		   (facing == Dir.RIGHT && map.lastX() < transform.localPosition.x)
		   ) {
			if(ignoreBumpDir != facing || (gc.frameCount - ignoreBumpCount > 1) ) {
				// flip char, resetting things
				TurnAround();
			}
		}else if(turnCamClamp < 1) {
			// The camera clamp recovers only on bump-free frames.
			turnCamClamp += CAM_CLAMP_STEP;
			if(turnCamClamp > 1) {
				turnCamClamp = 1;
			}
		}
	}

	/// <summary>
	/// Probes four circles against BUMP_MASK and keeps the first non-trigger collider in each. The
	/// player is crushed when blocked both above and below, or on both hips at once.
	/// </summary>
	public bool DetectCrush() {
		Collider2D[] crushTop = Physics2D.OverlapCircleAll((Vector2)transform.position + head[world],CRUSH_DETECT_RADIUS, BUMP_MASK[world]);
		Collider2D[] crushBottom = Physics2D.OverlapCircleAll((Vector2)transform.position + feet[world],CRUSH_DETECT_RADIUS, BUMP_MASK[world]);
		
		
		Collider2D[] crushHipLeft = Physics2D.OverlapCircleAll((Vector2)transform.position + hipLeft[world],CRUSH_DETECT_RADIUS, BUMP_MASK[world]);
		Collider2D[] crushHipRight = Physics2D.OverlapCircleAll((Vector2)transform.position + hipRight[world],CRUSH_DETECT_RADIUS, BUMP_MASK[world]);
		
		// BESERK mode or not detection
		Collider2D colTop= null,colBot = null,colHipLeft = null,colHipRight = null;
		for(var i = 0;i < crushTop.Length;i++) {
			// darnit triggers are so stupid
			if(crushTop[i].isTrigger) {
				continue;
			}
			colTop = crushTop[i];
			break;
		}
		for(var i = 0;i < crushBottom.Length;i++) {
			if(crushBottom[i].isTrigger) {
				continue;
			}
			colBot = crushBottom[i];
			break;
		}
		for(var i = 0;i < crushHipLeft.Length;i++) {
			if(crushHipLeft[i].isTrigger) {
				continue;
			}
			colHipLeft = crushHipLeft[i];
			break;
		}
		for(var i = 0;i < crushHipRight.Length;i++) {
			if(crushHipRight[i].isTrigger) {
				continue;
			}
			colHipRight = crushHipRight[i];
			break;
		}
		
		// && binds tighter than ||, so this reads as (top and bottom) or (left hip and right hip).
		if(colTop != null && colBot != null ||
			colHipLeft != null && colHipRight != null) {
			Death();
			return true;
		}

		return false;
	}

	public void TurnAround() {
		SoundManager.QueueSound("bump",1,String.Empty);
		SetFacing(FLIP_DIR[facing]);
	}

	/// <summary>
	/// Chooses the animation before changing facing. On the floor during a turn stop, it plays the
	/// plain walk for the new facing. On the floor otherwise, it plays the turn animation named
	/// after the old facing. In the air, it keeps the current animation and swaps the old direction
	/// suffix for the new one.
	/// </summary>
	public void SetFacing(Dir newFacing) {
		var newAnim = anim.name;
		if(stats.onFloor > 0) {
			if(stats.turnStop) {
				newAnim = "walk" + world + DIR_TO_STRING[newFacing];
			}else {
				newAnim = "walk" + world + DIR_TO_STRING[facing] + "Turn";
			}
		}else {
			newAnim = anim.name.Substring(0,anim.name.IndexOf(DIR_TO_STRING[facing])) + DIR_TO_STRING[newFacing];
		}
		if(facing != newFacing) {
			// Only a real change of direction clamps the camera.
			turnCamClamp = CAM_CLAMP;
		}
		facing = newFacing;
		anim.SetScene(newAnim,false,String.Empty);
		// Speed is zeroed, so the run ramps up again from a stop after every turn.
		stats.speed = 0;
		if(stats.onFloor > 0) {
			//walking off corners fires of turnarounds too fast, stop that dawg
			if(gc.frameCount - stats.turnAroundCount < TURN_AROUND_DELAY) {
				stats.turnStopCount++;
				if(stats.turnStopCount >= TURN_STOP_DELAY) {
					StopAndWait();
				}
			}else {
				map.TempAnim(transform.localPosition,"landPuff",Lib.inst.playerFxScenes,"landPuff" + world + DIR_TO_STRING[facing],0,0,"fx");
			}
			stats.turnAroundCount = gc.frameCount;
		}
	}

	public void StopAndWait() {
		// Shows the checkpoint pose and halts horizontal motion. Main keeps x velocity at zero
		// until new input clears turnStop.
		anim.SetScene("checkpoint" + world + DIR_TO_STRING[facing],false,String.Empty);
		stats.speed = 0;
		var vel = body.velocity;
		vel.x = 0;
		body.velocity = vel;
		stats.turnStop = true;
		stopArrowsAnim.SetScene("idle",false,String.Empty);
	}

	public void DeathPopup() {
		// In trailer mode no revive prompt appears and the game state is left as is.
		if(gc.gameUI.trailerMode) {
			return;
		}
		PopUp.CreatePopUp(PopUp.ID.REVIVE,gc.popUpHolder.transform);
		gc.state = GameController.State.CHECKPOINT_PROMPT;
	}

	/// <summary>
	/// Plans the whole swap up front from raycasts and sets up the descent ease for Main's SWAP
	/// phases. The swap is marked as failed when the path into the other world is blocked.
	/// </summary>
	public void BeginSwap() {
		state = State.SWAP;
		swapState = SwapState.BEGIN;

		swapFail = false;
		swapStart = transform.localPosition;
		swapTo = FLIP_WORLD[world];

		// going down?
		castFootLeft = Physics2D.Raycast(
			(Vector2)transform.position + footLeft[world],
			CAST_DIR[world],
			10000f,
			FLOOR_MASK[world]);
		
		// With the left ray above, measures the drop to this world's floor. The longer of the two
		// feet distances becomes the descent.
		castFootRight = Physics2D.Raycast(
			(Vector2)transform.position + footRight[world],
			CAST_DIR[world],
			10000f,
			FLOOR_MASK[world]);
		// how much drop upon swaping
		var downDist = Mathf.Max(castFootLeft.distance,castFootRight.distance);
		
		swapDownDist = downDist;

		// how much we gotta go up
		var upDist = downDist * 2; // a swap is always downDist*2
		// A clear swap moves twice the descent, and there must also be room for the body. A
		// descent of 10 with a body height of 24 gives upDist 20 and a bound of 44.
		var upDistBound = upDist + stats.bodyBox.size.y;

		// detect solid floors for swapping
		castFootLeft = Physics2D.Raycast(
			(Vector2)transform.position + footLeft[world], 
			CAST_DIR [world], 
			10000f,
			SWAP_BLOCK_MASK[world]);
		
		// Finds the nearest swap-blocking surface below the feet, or MaxValue when neither foot
		// hits one.
		castFootRight = Physics2D.Raycast(
			(Vector2)transform.position + footRight[world], 
			CAST_DIR [world], 
			10000f,
			SWAP_BLOCK_MASK[world]);
		var solidDist = Mathf.Min(castFootLeft.collider != null ? castFootLeft.distance : float.MaxValue,
			castFootRight.collider != null ? castFootRight.distance : float.MaxValue);
		
		// cast down to the other world now
		var probeDepth = downDist + 0.001f; 
		// The probe starts a hair past the descent depth, on the far side of this world's floor,
		// so the next rays start out in the other world.
		var testPos = transform.position + new Vector3(0,probeDepth * -WORLD_SCALE[world]);

		castFootLeft = Physics2D.Raycast(
			(Vector2)testPos + new Vector2(footLeft[world].x,0),
			CAST_DIR[world], 
			10000f,
			FLOOR_MASK[swapTo]);

		// Distances to the target world's floor have probeDepth added back, so they are measured
		// from the original foot line.
		castFootRight = Physics2D.Raycast(
			(Vector2)testPos + new Vector2(footRight[world].x,0),
			CAST_DIR[world], 
			10000f,
			FLOOR_MASK[swapTo]);
		// If both the nearest blocker and the target floor lie beyond upDistBound, the rise simply
		// uses upDist = 2 * downDist. Otherwise the nearer obstacle decides whether the swap fails
		// or the rise is shortened.
		var swappedFloorDist = Mathf.Min(castFootLeft.collider != null ? castFootLeft.distance + probeDepth : float.MaxValue,
			castFootRight.collider != null ? castFootRight.distance + probeDepth : float.MaxValue);

		// again maths here for quantatizing gfx overlaps based on expected cross point
		if((solidDist < upDistBound) || (swappedFloorDist < upDistBound)) {
			// if(upDist(space needed to cross portal) > then shortest solid floor)
			// then freak out!
			if(solidDist < swappedFloorDist) { // if space available on current world of original floor(downDist) is 
				// greater than floor in opposite world - down dist
				if(downDist > solidDist - stats.bodyBox.size.y) {
					
					//fail by hitting wall when going up cross 
					upDist = Mathf.Min(downDist,solidDist);	

					// Fails when the descent exceeds the room under a solid blocker. With downDist
					// 10, solidDist 30 and body height 24, 10 > 6 fails, and the player only dips
					// by min(downDist, solidDist) before coming back.
					swapFail = true;
					swapDownDist = upDist;
					swapTo = world;
				}else {
					// The rise stops one body height short of the blocker. With solidDist 40 and
					// body height 24, upDist is 16, and with a descent of 10 the raw swapUpDist is
					// 6 before NibbleDist.
					upDist = solidDist-stats.bodyBox.size.y; 
					
					// calc swapUp
					swapUpDist = upDist - swapDownDist;
					// nibble out excessive attempts to cross by clamping to nearest possible
					// min is original swap down dist since we are cheapily lerping up old distance + new cross
					// can dump those nibbles away
					swapUpDist = NibbleDist(swapUpDist,STEP_SPEED,Mathf.Max(0,swapUpDist - 24f));
					// env. then reclaclc upDist correctly
					upDist = swapUpDist + swapDownDist;

					swapEnd = new Vector3(swapStart.x,swapStart.y + (upDist * WORLD_SCALE[swapTo]));
				}
			}else {
				// so you try to swap, outof oomph into the void?
				if(downDist + stats.bodyBox.size.y > swappedFloorDist) {
					// Fails when the descent plus the body height overshoots the target floor.
					// With downDist 10, body height 24 and a target floor at 30, 34 > 30 fails.
					upDist = downDist;	
					swapFail = true;
					swapDownDist = upDist;
					swapTo = world;
				}else {
					// The rise stops one body height short of the target world's floor, and
					// swapEnd is set from the rounded rise.
					upDist = swappedFloorDist-stats.bodyBox.size.y; 
					
					// calc swapUp
					swapUpDist = upDist - swapDownDist;
					// nibble out excessive attempts to cross by clamping to nearest possible
					// min is original swap down dist since we are cheapily lerping up old distance + new cross
					// can dump those nibbles away
					swapUpDist = NibbleDist(swapUpDist,STEP_SPEED,Mathf.Max(0,swapUpDist - 24f));
					// env. then reclaclc upDist correctly
					upDist = swapUpDist + swapDownDist;
					
					swapEnd = new Vector3(swapStart.x,swapStart.y + (upDist * WORLD_SCALE[swapTo]));
				}
			}
		}else {
			// whew deep breath, so way out passes through the portal, you are good to go to swap
			// calc swapUp
			swapUpDist = upDist - swapDownDist;
			// nibble out excessive attempts to cross by clamping to nearest possible
			// min is original swap down dist since we are cheapily lerping up old distance + new cross
			// can dump those nibbles away
			swapUpDist = NibbleDist(swapUpDist,STEP_SPEED,Mathf.Max(0,swapUpDist - 24f));
			// env. then reclaclc upDist correctly
			upDist = swapUpDist + swapDownDist;
			
			// final swapEnd
			swapEnd = new Vector3(swapStart.x,swapStart.y + (upDist * WORLD_SCALE[swapTo]));
		}
		
		// The crossing point is swapDownDist past the start, moving away from this world's head
		// side.
		swapCross = transform.localPosition + new Vector3(0,(swapDownDist * -WORLD_SCALE[world]));
		
		// A failed swap keeps collisions but freezes gravity and velocity for the dip. A
		// successful one turns the body kinematic and moves it to the swap layer for the crossing.
		if(swapFail) {
			// dis happens - ur gunna crash/clamp
			swapEnd = swapCross;
			// dude we failed so turn off physics while head is going
			// up the level
			body.gravityScale = 0;
			body.velocity = new Vector2();
		}else {
			SetPhysActive(false);
			gameObject.layer = playerSwapIndex;
		}

		// The descent eases in over ceil(swapDownDist / swapSpeed) frames and is advanced by the
		// DOWN phase in Main.
		gfx = new EaseGfx(gameObject,
		                  swapStart,
		                  swapCross,
		                  new EaseGfx.Ease(Easing.QuartEaseIn),
		                  Mathf.CeilToInt(swapDownDist/stats.swapSpeed),
		                  EaseGfx.Transit.POSITION);

		// swapping allows you to escape jumping off from a ledge, for smaller sized floors
		stats.onFloor = 0; 
		// Clearing onFloor and canSwap prevents a second swap or a grounded jump until the player
		// lands again.
		stats.canSwap = false;
		
		anim.SetScene("swapBegin" + world + DIR_TO_STRING[facing],false,String.Empty);
		SoundManager.QueueSound("swap-start",1,String.Empty);
	}

	/// <summary>
	/// used when changing areas, if dest world is different the player should just warp to it
	/// disabling collision til it reaches it dest
	/// </summary>
	public void Teleport(Vector3 dest,World world) {
		collider.enabled = false;
		if(world != this.world) {
			SetPhysActive(false);
			SetWorld(world);
			FixWorldAnim(world);
			SetPhysActive(true);
			map.FlipFloorAnims(world);
		}
		gc.camControl.currentInterpolation = CameraControl.TELEPORT_INTERPOLATION;
		transform.localPosition = dest;
		StupidPlatformEffectors();
		collider.enabled = true;

		// Records the destination as endMove.
		UpdateMove();
	}

	/// <summary>
	/// Fixes the world anim, IE it swaps to the matching animation of the other world
	/// maintaining the current frame.
	/// </summary>
	/// <param name="w">The world you are setting the anim to.</param>
	/// <param name="r">Applies to a SpriteRenderer if defined. Defaults to null for this parameter</param>
	public void FixWorldAnim(World w,SpriteRenderer r = null) {
		var newAnim = anim.name;
		if(Lib.inst.worldNameSwap.ContainsKey(newAnim)) {
			newAnim = Lib.inst.worldNameSwap[newAnim];
		}else {
			Debug.Log("No worldNameSwap for " + newAnim);
			Debug.Break();
			return;
		}
		var frame = (int)anim.frame;
		if(r == null) {
			anim.SetScene(newAnim,false,String.Empty);
			anim.SetFrame(frame);
		}else {
			r.sprite = Lib.inst.playerScenes[newAnim].GetFrame(frame);
			Lib.inst.playerScenes[newAnim].GetTrans(frame,r.transform);
		}
	}

	public void SetPhysActive(bool value) {
		// Velocity is always cleared. Turning physics off sets gravity to 0 and makes the body
		// kinematic, and turning it on applies the current world's gravity sign.
		body.gravityScale = value ? WORLD_SCALE [world] : 0f;

		body.velocity = new Vector2 (0,0);
		body.isKinematic = !value;
	}

	/// <summary>
	/// pipeDir starts as the reverse of the pipe's entry direction, which is the way the player
	/// travels inside it. The player is hidden and kinematic, and Main moves it toward the pipe.
	/// </summary>
	public void BeginPipe(Pipe pipe) {
		state = State.PIPE;

		nextPipe = pipe;
		pipeDir = FLIP_DIR[pipe.entryDir];
		
		SetPhysActive(false);
		gameObject.layer = playerSwapIndex;
		anim.SetScene("hide",false,String.Empty);
		pipeOffset = PIPE_OFFSET[nextPipe.world];
		SoundManager.QueueSound("pipe-in",1,String.Empty);
		turnCamClamp = 0;
	}

	/// <summary>
	/// Exits into the last pipe's world, taking its facing from the entry direction when that is
	/// horizontal. Floor animations flip only on a world change. onFloor 0 with canSwap true makes
	/// the exit behave like being airborne.
	/// </summary>
	public void EndPipe() {
		state = State.IDLE;
		lastPipe.UsePipe();
		swapTo = lastPipe.world;
		if((lastPipe.entryDir & (Dir.RIGHT | Dir.LEFT)) != 0) {
			facing = lastPipe.entryDir;
		}
		if(swapTo != world) {
			map.FlipFloorAnims(swapTo);
		}
		SetWorld(swapTo);
		SetPhysActive(true);
		
		anim.SetScene("walk" + world + DIR_TO_STRING[facing],false,String.Empty);
		stats.onFloor = 0;
		stats.canSwap = true;
		SoundManager.QueueSound("pipe-out",1,String.Empty);

		//springy exits
		if((world == World.A && pipeDir == Dir.UP) || (world == World.B && pipeDir == Dir.DOWN)) {
			Jump(stats.jumpSpeed * stats.springRatio,false);
		}
	}

	public void StepPipe() {
		// Probes a point 24 units past the next pipe along the travel direction for tile
		// colliders, and makes the reached pipe lastPipe.
		var castPos = nextPipe.transform.position + DirOffset (pipeDir, 24f);
		var hits = Physics2D.OverlapCircleAll((Vector2)castPos,BUMP_DETECT_RADIUS,Lib.inst.tileCMask);
		lastPipe = nextPipe;
		var i = 0;
		for(;i < hits.Length;i++) {
			var col = hits[i];
			if(col != null) {
				if(!map.colliderTileLookup.ContainsKey(col)) {
					continue;
				}
				// Colliders that are not Pipe tiles give null and the loop goes on. The first Pipe
				// found becomes the next target.
				nextPipe = map.colliderTileLookup[col] as Pipe;
				if(nextPipe != null) {
					// bump start branch
					if((nextPipe.pipeDir & pipeDir) == Dir.NONE) {
						// find next dir in current branch
						pipeDir = nextPipe.pipeDir & BRANCH_DIR[pipeDir];
					}
					if(nextPipe.isCorner) {
						var clang = map.TempAnim(
							nextPipe.transform.localPosition,
							"clang",
							Lib.inst.pipeScenes,
							"clang",
							0,
							0,
							"fx");
						if(Pipe.CLANG_TRANS.ContainsKey(nextPipe.pipeDir)) {
							clang.SetScene("clang",true,String.Empty,Pipe.CLANG_TRANS[nextPipe.pipeDir]);
							SoundManager.QueueSound("pipe-corner" + Rng.GetInt1(3),1,String.Empty);
						}
					}
					pipeOffset = PIPE_OFFSET[nextPipe.world];
					break;
				}
			}
		}

		// The loop ran out without a Pipe, so the trip ends. Main then heads for the exit point
		// beyond lastPipe.
		if(i == hits.Length) {
			nextPipe = null;
			anim.SetScene("pipe" + lastPipe.world + DIR_TO_STRING[facing ],false,String.Empty);
		}
	}

	/// <summary>
	/// Hides and freezes the player. ENDING has no case in Main, so no movement logic runs
	/// afterward.
	/// </summary>
	public void Ending() {
		anim.SetScene("hide",false,String.Empty);
		stats.speed = 0;
		body.gravityScale = 0;
		body.velocity = new Vector2();
		state = State.ENDING;
	}

	public override void SetWorld (World w)
	{
		// fel defined lag fix in unity i swear
		if(world != w) {
			var t = 0f;
			if(SoundManager.playing.ContainsKey(Tile.music[world])) {
				t = SoundManager.playing[Tile.music[world]].source.time;
			}
			SoundManager.PlayMusic(Tile.music[w],0.2f,true,t);
		}


		world = w;
		// The layer is set even when the world is unchanged.
		SetLayer(gameObject,PLAYER_LAYER[w]);
	}

	public World GetWorld() {
		// During a swap this reports the target world. A failed swap has already set that back to
		// the current world.
		if(state != State.SWAP) {
			return world;
		}else {
			return swapTo;
		}
	}

	public override void SetLayer (GameObject obj, int layer)
	{
		base.SetLayer (obj, layer);
	}

	public override void AddRigidBody ()
	{
		base.AddRigidBody ();
		// Rotation is frozen, so collisions never tip the player over.
		body.constraints = RigidbodyConstraints2D.FreezeRotation;
	}

	public void Hit(Tile source,bool fatal = false) {
		// Any hit is fatal, whatever the source or the fatal flag.
		Death();
	}

	public override void Death() {
		// Only an active player in NORMAL game state can die, so repeated hits cause a single
		// death.
		if(!active || gc.state != GameController.State.NORMAL) {
			return;
		}
		gc.camControl.Shake(0,5);
		Debug.Log("DEATH");
		GameController.TrackGameEvents("Death");
		anim.SetScene("hide",false,String.Empty);
		stopArrowsAnim.SetScene("hide",false,String.Empty);
		gameObject.SetActive(false);
		SoundManager.QueueSound("death",1,String.Empty);
		// The death effect spawns at the body centre for the current world.
		map.TempAnim(transform.localPosition + (Vector3)centerBody[world],"die" + world,Lib.inst.playerScenes,"die" + world + DIR_TO_STRING[facing],0,0,"fx");
		SetPhysActive(false);
		lastPipe = null;
		gc.GameOver();
		active = false;
	}

	/// <summary>
	/// Revive this player at the latest checkpoint to continue the game.
	/// </summary>
	public void Revive() {
		Debug.Log("REVIVE");
		spawnCount++;
		active = true;
		state = State.IDLE;
		stats.turnAroundCount = -TURN_AROUND_DELAY;
		ignoreBumpCount = -1;
		ignoreBumpDir = Dir.NONE;
		gameObject.SetActive(true);

		transform.localPosition = ScreenVec(checkpointChunk.checkpoint + checkpointChunk.GetPos()) + specialCasePosition[id];
		SetWorld(World.A);
		map.FlipFloorAnims(world);
		
		facing = Dir.RIGHT;
		
		SetPhysActive(true);
		stats.onFloor = stats.onFloorGrace;
		anim.SetScene("walk" + world + DIR_TO_STRING[facing],false,String.Empty);
		SoundManager.QueueSound("revive",1,String.Empty);
	}

	public int CheckpointDist() {
		// The distance from the player's grid position to the current checkpoint, in Pos units.
		return PosVec(transform.localPosition).DistTo(checkpointChunk.GetPos() + checkpointChunk.checkpoint);
	}

	public override void Reset ()
	{
	}

	public void LoadInput() {
		LoadKeyboard();
	}

	/// <summary>
	/// Later checks override earlier ones. Vertical axis input beats horizontal, joystick buttons 4
	/// to 7 beat the axes (with button 5, RIGHT, checked last), and a swipe beats everything.
	/// Holding right and down on the axes gives DOWN.
	/// </summary>
	private void LoadKeyboard() {
		input = Dir.NONE;
		var hDir = Input.GetAxisRaw("Horizontal");
		var vDir = Input.GetAxisRaw("Vertical");
		// why is wasd button no analog?
		if(hDir != 0 || vDir != 0) {
			if(hDir < 0) {
				input = Dir.LEFT;
			}
			if(hDir > 0) {
				input = Dir.RIGHT;
			}
			if(vDir < 0) {
				input = Dir.DOWN;
			}
			if(vDir > 0) {
				input = Dir.UP;
			}
		}

		if(Input.GetKey (KeyCode.Joystick1Button4)) {
			input = Dir.UP;
		}
		if(Input.GetKey (KeyCode.Joystick1Button6)) {
			input = Dir.DOWN;
		}
		if(Input.GetKey (KeyCode.Joystick1Button7)) {
			input = Dir.LEFT;
		}
		if(Input.GetKey (KeyCode.Joystick1Button5)) {
			input = Dir.RIGHT;
		}


		if(SwipePlate.swipe != Dir.NONE) {
			input = SwipePlate.swipe;
		}
		dir = input;
		// A stop lock lasts only while the same direction keeps coming in.
		if(dir != stopLock) {
			stopLock = Dir.NONE;
		}
	}

	public void SetCheckpoint(Checkpoint c,bool animate = false) {
		// The previous checkpoint, if active, is released before the new one is selected.
		if(checkpoint != null && checkpoint.active) {
			checkpoint.Unlocked();
		}
		checkpoint = c;
		checkpointChunk = c.chunk;
		// Stores the chunk name under the key that GetCheckpoint reads on the next load.
		PlayerPrefs.SetString("checkpoint",checkpointChunk.name);
		checkpoint.Select(animate);
	}
}
