/*
 * Links itself into the static gc fields of Tile, Map, Chunk and Anim in Start, then runs the game
 * as a frame loop that switches on state. Start prepares the worlds and masks, the camera and the
 * chunk data before it constructs the Map. A NORMAL frame steps the player, then the actors,
 * anims, camera follow, camera and chunk check; PAN and ENDING run only the anims and the camera.
 * Pauses and pans set protectPhysicsUpdate, and every Update ends by copying its inverse into
 * Physics2D.autoSimulation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class the engine starts: loads the chunks, builds the map around the saved checkpoint and
/// runs the player, actors, animations, camera and strips each frame.
/// </summary>
public class GameController : MonoBehaviour {
  /// <summary>
  /// CHECKPOINT_PROMPT has no case in Update, so in that state a frame only plays queued sounds and
  /// sets the physics flag, and the world holds still until Resume.
  /// </summary>
  public enum State {
    NORMAL, CHECKPOINT_PROMPT, PAN, ENDING
  };

  public const int GAME_OVER_DELAY = 45;
  public const float PUSH_Y = 48f;
  public const int KILL_ACHIEVEMENT = 10;

  public static GameController inst;
  public static bool editor;
  public static int gems;
  public static bool protectPhysicsUpdate;

  public bool debugging;
  public bool chunkListTest;

  public Player player;
  public Map map;
  public CameraControl camControl;
  public GameUI gameUI;
  public Transform anchor;
  public GameObject popUpHolder;
  public State state;
  /// <summary>
  /// Counts NORMAL frames only, so pans and prompts do not advance it; AnimTile starts new tiles at
  /// this count.
  /// </summary>
  public int frameCount;
  public Checkpoint checkpointToUnlock;

  private int gameOverCount;
  private int panCount;
  private Action panDone;

  void Awake() {
    inst = this;
  }

  void Start() {
    Tile.gc = this;
    Map.gc = this;
    Chunk.gc = this;
    Anim.gc = this;
    Gem.tempCollect = new Dictionary<string, bool>();
    gems = debugging ? 0 : PlayerPrefs.GetInt("gems", 0);
    protectPhysicsUpdate = false;

    Tile.SetupWorldsAndMasking(Lib.inst);
    Tile.InitRotationConstants();

    anchor = new GameObject("anchor").transform;
    popUpHolder = new GameObject("popUpHolder");
    gameUI = gameObject.AddComponent<GameUI>();
    gameObject.AddComponent<SwipePlate>();

    CameraControl.Init();
    camControl = new CameraControl(Camera.main);

    Map.PreprocessChunks();
    Player.checkpointChunk = Player.GetCheckpoint();
    Chunk cp = Player.checkpointChunk;
    // The camera starts on the checkpoint so the map builds the strips around it.
    camControl.setTarget(Tile.ScreenVec(cp.checkpoint + cp.GetPos()), CameraControl.DEFAULT_INTERPOLATION);
    camControl.SkipPan();
    map = new Map();

    SoundManager.PlayMusic(Tile.music[Tile.World.A], 0.2f, true, 0);
    state = State.NORMAL;
  }

  void Update() {
    switch (state) {
    case State.NORMAL:
      frameCount++;
      if (player != null) {
        player.Main();
        if (debugging) {
          player.UpdateDebugTrail();
        }
      }
      // ToArray takes a copy, so actors that Kill themselves or add new ones during Main, as
      // Bullet.Assign does, do not disturb the loop; actors added this frame first run on the
      // next.
      foreach (Actor a in map.actors.ToArray()) {
        if (a.active) {
          a.Main();
        }
      }
      RunAnims();
      if (player != null && player.active) {
        FollowPlayer();
      }
      camControl.Main();
      map.ChunkCheck();
      // The revive prompt follows the death once its animation has had time to play.
      if (gameOverCount > 0 && --gameOverCount == 0) {
        player.DeathPopup();
      }
      break;
    case State.PAN:
      RunAnims();
      camControl.Main();
      map.ChunkCheck();
      // A pan of 0 or 1 frames still runs one PAN frame. Resume comes before panDone, so the
      // callback can start another pan or change state without Resume overwriting it.
      if (--panCount <= 0) {
        Resume();
        panDone();
      }
      break;
    case State.ENDING:
      RunAnims();
      camControl.Main();
      break;
    }
    SoundManager.PlayQueued();
    Physics2D.autoSimulation = !protectPhysicsUpdate;
  }

  public void RunAnims() {
    for (int i = 0; i < map.anims.Count; i++) {
      if (map.anims[i].active) {
        map.anims[i].Main();
      }
    }
    // Count is read on each pass, so anims added by a running anim's Main also run this frame;
    // finished ones are dropped only after the loop so no removal shifts the indices it walks.
    map.anims.RemoveAll(a => !a.active);
  }

  public void FollowPlayer() {
    PlayerStats s = player.stats;
    Vector2 look = s.cameraWalk;
    if (player.state == Player.State.SWAP) {
      look = s.cameraSwap;
    } else if (s.onFloor <= 0) {
      look = player.falling ? s.cameraFall : s.cameraJump;
    }
    // Eases toward the chosen offset by at most cameraAdjustSpeed per frame: at a speed of 4,
    // going from (64, 40) to (64, 0) takes 10 frames.
    s.cameraLook = Vector3.MoveTowards(s.cameraLook, look, s.cameraAdjustSpeed);
    camControl.currentInterpolation = Vector3.MoveTowards(camControl.currentInterpolation,
      CameraControl.DEFAULT_INTERPOLATION, CameraControl.INTERPOLATION_TRANSITION_SPEED);
    // Right after a turn the camera follows slowly on x, catching up as turnCamClamp returns to 1.
    Vector2 interpolation = camControl.currentInterpolation;
    interpolation.x *= player.turnCamClamp;
    camControl.setTarget(CamTarget(player.transform.localPosition,
      player.facing == Tile.Dir.RIGHT ? 1 : -1, player.GetWorld()), interpolation);
  }

  public Vector3 CamTarget(Vector3 v, int lookDir, Tile.World world) {
    Vector2 look = player.stats.cameraLook;
    // With cameraLook.x at 64 and lookDir -1 the target sits 64 units left of v; y turns with the
    // world's scale, and pushY adds whole steps of PUSH_Y.
    return v + new Vector3(look.x * lookDir, look.y * Tile.WORLD_SCALE[world] + camControl.pushY * PUSH_Y);
  }

  public void CameraPan(Vector3 dest, int frames, Action done, int lookDir, Tile.World world) {
    state = State.PAN;
    protectPhysicsUpdate = true;
    panCount = frames;
    panDone = done;
    camControl.setTarget(CamTarget(dest, lookDir, world), CameraControl.TELEPORT_INTERPOLATION);
  }

  public bool OnScreen(Vector3 v, float margin) {
    Vector3 cam = camControl.cam.transform.position;
    return Mathf.Abs(v.x - cam.x) <= CameraControl.HALF_WIDTH + margin &&
           Mathf.Abs(v.y - cam.y) <= CameraControl.HALF_HEIGHT + margin;
  }

  public void PauseGame(bool music) {
    protectPhysicsUpdate = true;
    // With music true nothing is paused here; only the physics flag is set, and state is left
    // unchanged.
    foreach (SoundManager.Sound s in SoundManager.playing.Values) {
      if (!music) {
        s.source.Pause();
      }
    }
  }

  public void Resume() {
    state = State.NORMAL;
    protectPhysicsUpdate = false;
    foreach (SoundManager.Sound s in SoundManager.playing.Values) {
      s.source.UnPause();
    }
  }

  public void ClosePopUps() {
    for (int i = 0; i < popUpHolder.transform.childCount; i++) {
      // Destroy takes effect later, so childCount and the child indices stay fixed through this
      // loop.
      Destroy(popUpHolder.transform.GetChild(i).gameObject);
    }
  }

  public void UnlockCheckpoint() {
    // The gems left after the unlock are saved, as Gem saves each one collected.
    if (!debugging) {
      PlayerPrefs.SetInt("gems", gems);
    }
    checkpointToUnlock.Unlock();
    checkpointToUnlock = null;
    ClosePopUps();
    Resume();
  }

  public void GameOver() {
    TrackGameEvents("GameOver");
    gameOverCount = GAME_OVER_DELAY;
  }

  /// <summary>
  /// Continue from the revive prompt: the map goes back to its start and the player to the
  /// checkpoint.
  /// </summary>
  public void Revive() {
    ClosePopUps();
    // The map resets before the player revives, the camera jumps to the player facing right, and
    // ChunkCheck then builds strips around that new view before play resumes.
    map.Reset();
    player.Revive();
    camControl.setTarget(CamTarget(player.transform.localPosition, 1, player.world), CameraControl.REVIVE_INTERPOLATION);
    camControl.SkipPan();
    map.ChunkCheck();
    Resume();
  }

  public void EndGame() {
    TrackGameEvents("End");
    Application.Quit();
  }

  public void AchievementKill(Tile t) {
    TrackGameEvents("Kill " + t.id);
    if (Achievements.SessionTrack(Achievements.KILL) == KILL_ACHIEVEMENT) {
      Achievements.Unlock(Achievements.ID.KILL);
    }
  }

  public SpriteRenderer Mark(Vector3 v, string name) {
    return Recycler.Get(v, Lib.inst.texTest, "fx", name);
  }

  public static void TrackGameEvents(string name) {
    Debug.Log("event: " + name);
  }
}
