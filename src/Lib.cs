/*
 * Everything here is built in Awake in a fixed order: Layers fills the name-to-number table that
 * Mask and Fab read, Sprites makes the arrays that Scenes wraps, and Prefabs then builds the
 * templates. Scene names follow a kind + world + side pattern, such as idleALeft, or kind + world
 * for single scenes, and game code builds them the same way by concatenation. Most templates come
 * in A and B pairs from Both, with offsets mirrored in y for world B.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The assets a scene would hold, built in code in their plainest form: blank placeholder sprites,
/// animation scenes, layers and masks, and prefab templates kept under an inactive holder so they
/// are never simulated (their Instantiate copies are active).
/// </summary>
public class Lib : MonoBehaviour {
  public static Lib inst;
  /// <summary>
  /// A template transform under the inactive holder whose only content is its rotation: 180 degrees
  /// about y, mirroring in x.
  /// </summary>
  public static Transform flipHoriz;
  /// <summary>
  /// Likewise, a half turn about z.
  /// </summary>
  public static Transform rotDown;

  public Sprite blank, texTest, backFillA, backFillB, groundA, floorLineVert, ledgeA, ledgeB,
    checkpointSign, pathDot;
  public Sprite[] arrowA, arrowB, backgroundA, backgroundB, birdA, birdB, bulletA, fillsA, fillsB,
    flapA, flapB, floorLineHoriz, gemA, gemB, mineA, mineB, playerWalkA, sawA, sawB, springA,
    springB, wallsA, wallsB;
  public List<Sprite> doorAOpening, doorAClosing;
  public SpriteList checkpointNums;

  public Dictionary<string, AnimScene> playerScenes, playerFxScenes, stopArrowsScenes,
    checkpointScenes, doorScenes, gemScenes, mineScenes, portalScenes, runnerScenes, shooterScenes,
    sawScenes, arrowScenes, flapScenes, floorLineScenes, respawnScenes, pipeScenes, batScenes,
    walkerScenes, cloudScenes, stopPoleScenes, switchScenes, springScenes;
  // Each world's player scene name to its twin in the other world, both ways.
  public Dictionary<string, string> worldNameSwap;

  public GameObject playerFab, batAFab, batBFab, walkerAFab, walkerBFab, checkpointFab,
    stopPoleAFab, stopPoleBFab, doorAFab, doorBFab, endCannonFab, endCannonAnimFab, portalAFab,
    portalBFab, runnerAFab, runnerBFab, shooterAFab, shooterBFab, spikeAFab, spikeBFab,
    switchAFab, switchBFab, tempText;
  public GameObject[] pipesA, pipesB;

  public LayerMask tileAMask, tileBMask, tileCMask, flapUpAMask, flapUpBMask, flapDownAMask,
    flapDownBMask, floorAMask, floorBMask, ledgeAMask, ledgeBMask, playerAMask, playerBMask,
    swapBlockAMask, swapBlockBMask, bumpAMask, bumpBMask, tileLedgeFloorAMask,
    tileLedgeFloorBMask, detectorMask;

  /// <summary>
  /// WALL_COUNT sizes both the walls and the fills arrays; FRAMES is the frame count of every Loop
  /// scene and of most Once scenes.
  /// </summary>
  const int WALL_COUNT = 16;
  const int BACKGROUND_COUNT = 16;
  const int FRAMES = 4;
  const int PIPE_COUNT = 10;
  const int DOOR_FRAMES = 18;
  /// <summary>
  /// LayerMask.NameToLayer turns these into numbers in Layers; Fab, Mask and the collision rules
  /// all look names up in that table, so a name found neither here nor as Default throws.
  /// </summary>
  static readonly string[] LAYERS = {
    "tileA", "tileB", "tileC", "floorA", "floorB", "ledgeA", "ledgeB", "flapUpA", "flapUpB",
    "flapDownA", "flapDownB", "playerA", "playerB", "detector", "playerSwap"
  };
  static readonly string[] WORLDS = { "A", "B" };
  static readonly string[] SIDES = { "Left", "Right" };

  Dictionary<string, int> layers;
  GameObject holder;

  void Awake() {
    inst = this;
    Layers();
    Sprites();
    Scenes();
    Prefabs();
  }

  void Layers() {
    layers = new Dictionary<string, int>() { { "Default", 0 } };
    foreach (string n in LAYERS) {
      layers[n] = LayerMask.NameToLayer(n);
    }
    foreach (var a in layers) {
      foreach (var b in layers) {
        // a.Value <= b.Value visits each pair once, self pairs included. playerA with floorA meets
        // through the shared A suffix and keeps colliding; playerA with playerB or tileB, and
        // tileA with floorA, have no player-layer match and are ignored.
        if (a.Value <= b.Value && !Meets(a.Key, b.Key) && !Meets(b.Key, a.Key)) {
          Physics2D.IgnoreLayerCollision(a.Value, b.Value, true);
        }
      }
    }

    tileAMask = Mask("tileA"); tileBMask = Mask("tileB"); tileCMask = Mask("tileC");
    flapUpAMask = Mask("flapUpA"); flapUpBMask = Mask("flapUpB");
    flapDownAMask = Mask("flapDownA"); flapDownBMask = Mask("flapDownB");
    floorAMask = Mask("floorA"); floorBMask = Mask("floorB");
    ledgeAMask = Mask("ledgeA"); ledgeBMask = Mask("ledgeB");
    playerAMask = Mask("playerA"); playerBMask = Mask("playerB");
    detectorMask = Mask("detector");
    // Swap blocks are tileC plus the other world's tiles; bump masks are a world's own tiles,
    // tileC and its floor; the tileLedgeFloor masks add that world's ledges and both of its flap
    // layers.
    swapBlockAMask = Mask("tileC", "tileB"); swapBlockBMask = Mask("tileC", "tileA");
    bumpAMask = Mask("tileA", "tileC", "floorA"); bumpBMask = Mask("tileB", "tileC", "floorB");
    tileLedgeFloorAMask = Mask("tileA", "tileC", "ledgeA", "flapUpA", "flapDownA", "floorA");
    tileLedgeFloorBMask = Mask("tileB", "tileC", "ledgeB", "flapUpB", "flapDownB", "floorB");

    // A jump at 150 units/s rises 150^2 / (2 * 400) = 28 units, clearing a 16-unit step.
    Physics2D.gravity = new Vector2(0, -400);
    // A ray cast from inside an enemy's own box looks past it.
    Physics2D.queriesStartInColliders = false;
  }

  // A player layer meets its own world's layers (itself included), tileC and detector; any pair
  // without a player layer, and playerSwap, meet nothing.
  static bool Meets(string player, string other) {
    // player.Substring(6) is the world letter, so playerA matches any name ending in A, such as
    // ledgeA or flapUpA.
    return (player == "playerA" || player == "playerB") &&
      (other == "tileC" || other == "detector" || other.EndsWith(player.Substring(6)));
  }

  int Mask(params string[] names) {
    int m = 0;
    foreach (string n in names) {
      // One bit per layer number, so Mask("tileC", "tileB") selects both layers in one query.
      m |= 1 << layers[n];
    }
    return m;
  }

  static Sprite Blank(string name, int w = 16, int h = 16) {
    // Pixels per unit is 1, so a 16 by 16 sprite covers 16 by 16 world units, the same scale as
    // the collider sizes below; the pivot is the centre.
    Sprite s = Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 1);
    s.name = name;
    return s;
  }

  static Sprite[] Blanks(string name, int n, int w = 16, int h = 16) {
    Sprite[] a = new Sprite[n];
    for (int i = 0; i < n; i++) {
      // Frames are named by index from 0: Blanks("arrowA", 4) gives arrowA0 to arrowA3.
      a[i] = Blank(name + i, w, h);
    }
    return a;
  }

  void Sprites() {
    blank = Blank("blank"); texTest = Blank("texTest");
    backFillA = Blank("backFillA"); backFillB = Blank("backFillB");
    groundA = Blank("groundA"); floorLineVert = Blank("floorLineVert");
    ledgeA = Blank("ledgeA"); ledgeB = Blank("ledgeB");
    checkpointSign = Blank("checkpointSign"); pathDot = Blank("pathDot");

    arrowA = Blanks("arrowA", FRAMES); arrowB = Blanks("arrowB", FRAMES);
    birdA = Blanks("birdA", FRAMES); birdB = Blanks("birdB", FRAMES);
    bulletA = Blanks("bulletA", FRAMES);
    flapA = Blanks("flapA", FRAMES); flapB = Blanks("flapB", FRAMES);
    floorLineHoriz = Blanks("floorLineHoriz", FRAMES);
    gemA = Blanks("gemA", FRAMES); gemB = Blanks("gemB", FRAMES);
    mineA = Blanks("mineA", FRAMES); mineB = Blanks("mineB", FRAMES);
    playerWalkA = Blanks("playerWalkA", FRAMES);
    sawA = Blanks("sawA", FRAMES); sawB = Blanks("sawB", FRAMES);
    springA = Blanks("springA", FRAMES); springB = Blanks("springB", FRAMES);
    // Walls and fills index with the tile number itself, backgrounds with the number - 1.
    wallsA = Blanks("wallsA", WALL_COUNT); wallsB = Blanks("wallsB", WALL_COUNT);
    fillsA = Blanks("fillsA", WALL_COUNT); fillsB = Blanks("fillsB", WALL_COUNT);
    backgroundA = Blanks("backgroundA", BACKGROUND_COUNT);
    backgroundB = Blanks("backgroundB", BACKGROUND_COUNT);

    // Door.UpdateBarrier moves the barrier Door.SIZE_STEP a frame: 18 frames span its height.
    doorAOpening = new List<Sprite>(Blanks("doorAOpening", DOOR_FRAMES));
    doorAClosing = new List<Sprite>(Blanks("doorAClosing", DOOR_FRAMES));
    // Ten 8 by 12 sprites, checkpointNum0 to checkpointNum9, in a SpriteList.
    checkpointNums = new SpriteList { list = new List<Sprite>(Blanks("checkpointNum", 10, 8, 12)) };
  }

  static Dictionary<string, AnimScene> Set() {
    return new Dictionary<string, AnimScene>();
  }

  // A looping scene of blank frames.
  static void Loop(Dictionary<string, AnimScene> d, string name, Dictionary<int, Trans> trans = null) {
    d[name] = new AnimScene(Blanks(name, FRAMES), true, trans);
  }

  // A scene that plays once, then holds its last frame or goes on to segue.
  static void Once(Dictionary<string, AnimScene> d, string name, int n, string segue = null,
      Dictionary<int, Trans> trans = null) {
    d[name] = new AnimScene(Blanks(name, n), false, trans, segue);
  }

  void Hide(Dictionary<string, AnimScene> d) {
    // A single blank frame that plays once.
    d["hide"] = new AnimScene(blank, false);
  }

  static string Other(string s) {
    switch (s) {
      case "A": return "B";
      case "B": return "A";
      case "Left": return "Right";
      // Anything that is not A, B or Left, Right included, maps to Left.
      default: return "Left";
    }
  }

  void Scenes() {
    playerScenes = Set(); playerFxScenes = Set(); stopArrowsScenes = Set(); checkpointScenes = Set();
    doorScenes = Set(); gemScenes = Set(); mineScenes = Set(); portalScenes = Set();
    runnerScenes = Set(); shooterScenes = Set(); sawScenes = Set(); arrowScenes = Set();
    flapScenes = Set(); floorLineScenes = Set(); respawnScenes = Set(); pipeScenes = Set();
    batScenes = Set(); walkerScenes = Set(); cloudScenes = Set(); stopPoleScenes = Set();
    switchScenes = Set(); springScenes = Set();

    foreach (string w in WORLDS) {
      bool isA = w == "A";
      string otherWorld = Other(w);
      // World B turns the player over, so its sprite and colliders mirror in y.
      var turn = new Dictionary<int, Trans>() {
        { 0, isA ? new Trans() : new Trans(Quaternion.Euler(180, 0, 0), Vector3.one) }
      };
      foreach (string d in SIDES) {
        string wd = w + d;
        Loop(playerScenes, "walk" + wd, turn);
        // The turn plays once and segues to the other side: walkALeftTurn ends on walkARight.
        Once(playerScenes, "walk" + wd + "Turn", FRAMES, "walk" + w + Other(d), turn);
        Loop(playerScenes, "checkpoint" + wd, turn);
        // Landing returns to walking on the same side, as landBRight goes to walkBRight.
        Once(playerScenes, "land" + wd, FRAMES, "walk" + wd, turn);
        Loop(playerScenes, "jumpUp" + wd, turn);
        Loop(playerScenes, "jumpDown" + wd, turn);
        Loop(playerScenes, "stomp" + wd, turn);
        Once(playerScenes, "swapBegin" + wd, FRAMES, null, turn);
        // The swap waits for a scene holding "jumpUp" to start the rise into the other world.
        Once(playerScenes, "swapCross" + wd, FRAMES, "jumpUp" + otherWorld + d, turn);
        Loop(playerScenes, "pipe" + wd, turn);
        Once(playerScenes, "die" + wd, 6, null, turn);
        Once(playerFxScenes, "jumpPuff" + wd, 5, null, turn);
        Once(playerFxScenes, "landPuff" + wd, 5, null, turn);

        // Every enemy set gets idle and die scenes for each world and side, matching names that
        // Bat builds as idle + world + facing string.
        foreach (var set in new[] { runnerScenes, shooterScenes, batScenes, walkerScenes }) {
          Loop(set, "idle" + wd);
          Once(set, "die" + wd, 5);
        }
        Loop(runnerScenes, "run" + wd);
        // After a shot the shooter segues back to its idle scene for that side.
        Once(shooterScenes, "shoot" + wd, FRAMES, "idle" + wd);
      }
      Once(playerFxScenes, "swapFx" + w, 5);

      doorScenes["open" + w] = new AnimScene(Blank("doorOpen" + w));
      doorScenes["closed" + w] = new AnimScene(Blank("doorClosed" + w));
      // Both worlds use the A opening and closing frame lists; each plays once and rests on its
      // single-frame open or closed scene.
      doorScenes["opening" + w] = new AnimScene(doorAOpening, false, null, "open" + w);
      doorScenes["closing" + w] = new AnimScene(doorAClosing, false, null, "closed" + w);

      gemScenes["idle" + w] = new AnimScene(isA ? gemA : gemB);
      Loop(gemScenes, "collected" + w);
      mineScenes["idle" + w] = new AnimScene(isA ? mineA : mineB);
      sawScenes["idle" + w] = new AnimScene(isA ? sawA : sawB);
      arrowScenes["idle" + w] = new AnimScene(isA ? arrowA : arrowB);
      flapScenes["idle" + w] = new AnimScene(isA ? flapA : flapB);
      Once(flapScenes, "flap" + w, FRAMES, "idle" + w);
      springScenes["idle" + w] = new AnimScene(isA ? springA : springB);
      Once(springScenes, "bounce" + w, FRAMES, "idle" + w);
      // World A's floor line shows the floorLineHoriz frames through the plain scene constructor,
      // while world B loops its own blank frames.
      if (isA) {
        floorLineScenes["idle" + w] = new AnimScene(floorLineHoriz);
      } else {
        Loop(floorLineScenes, "idle" + w);
      }

      Loop(portalScenes, "idle" + w);
      Loop(portalScenes, "off" + w);
      Once(portalScenes, "hit" + w, FRAMES, "idle" + w);
      Once(portalScenes, "toOn" + w, FRAMES, "idle" + w);
      Once(portalScenes, "toOff" + w, FRAMES, "off" + w);

      Loop(cloudScenes, "idle" + w);
      Loop(stopPoleScenes, "idle" + w);
      Loop(switchScenes, "on" + w);
      Loop(switchScenes, "off" + w);
    }

    Hide(playerScenes);
    worldNameSwap = new Dictionary<string, string>();
    foreach (string name in playerScenes.Keys) {
      // Only A names find a twin: walkALeft gives walkBLeft, while a B name is unchanged by the
      // replace and names with no A, such as hide, are skipped.
      string twin = name.Replace("A", "B");
      if (twin != name && playerScenes.ContainsKey(twin)) {
        worldNameSwap[name] = twin;
        worldNameSwap[twin] = name;
      }
    }

    Once(playerFxScenes, "stomp", 5);
    Hide(stopArrowsScenes);
    Loop(stopArrowsScenes, "idle");
    Loop(checkpointScenes, "locked");
    Loop(checkpointScenes, "unlocked");
    Loop(checkpointScenes, "selected");
    Hide(checkpointScenes);
    // The flash plays once and then holds the selected loop.
    Once(checkpointScenes, "flash", 6, "selected");
    Once(checkpointScenes, "fx", 6);
    Once(gemScenes, "collect", 5);
    Loop(mineScenes, "small");
    Once(respawnScenes, "idle", 5);
    Once(pipeScenes, "clang", FRAMES);
    Loop(pipeScenes, "idle");
    Once(pipeScenes, "entering", FRAMES, "idle");
    // Each enemy set also gets a hide scene, which Bat switches to on death and checks for at the
    // top of Main.
    foreach (var set in new[] { runnerScenes, shooterScenes, batScenes, walkerScenes }) {
      Hide(set);
    }
  }

  GameObject Child(string name, Transform parent) {
    GameObject o = new GameObject(name);
    o.transform.parent = parent;
    return o;
  }

  // A prefab template: an object under the inactive holder with a SpriteRenderer on its root.
  GameObject Fab(string name, string layer = "Default", Sprite sprite = null) {
    GameObject o = Child(name, holder.transform);
    o.layer = layers[layer];
    // Templates with no sprite of their own show the blank sprite.
    o.AddComponent<SpriteRenderer>().sprite = sprite ?? blank;
    return o;
  }

  static BoxCollider2D Box(GameObject o, float w, float h, float x = 0, float y = 0, bool trigger = false) {
    BoxCollider2D b = o.AddComponent<BoxCollider2D>();
    b.size = new Vector2(w, h);
    b.offset = new Vector2(x, y);
    b.isTrigger = trigger;
    return b;
  }

  static CircleCollider2D Circle(GameObject o, float r, float x = 0, float y = 0, bool trigger = false) {
    CircleCollider2D c = o.AddComponent<CircleCollider2D>();
    c.radius = r;
    c.offset = new Vector2(x, y);
    c.isTrigger = trigger;
    return c;
  }

  static Rigidbody2D Body(GameObject o) {
    Rigidbody2D r = o.AddComponent<Rigidbody2D>();
    // Rotation is frozen, so physics can move these bodies but never tip them over.
    r.constraints = RigidbodyConstraints2D.FreezeRotation;
    return r;
  }

  // Builds the world A and world B versions; s is the world's y scale (1 for A, -1 for B).
  static (GameObject, GameObject) Both(Func<string, float, GameObject> make) {
    // A is built before B; make receives the world letter for names and layers, and the y scale
    // for mirroring offsets.
    return (make("A", 1), make("B", -1));
  }

  void Prefabs() {
    holder = new GameObject("LibPrefabs");
    // The holder is deactivated before any template is parented to it, so no template is ever
    // active in the hierarchy.
    holder.SetActive(false);
    flipHoriz = Child("flipHoriz", holder.transform).transform;
    flipHoriz.localRotation = Quaternion.Euler(0, 180, 0);
    rotDown = Child("rotDown", holder.transform).transform;
    rotDown.localRotation = Quaternion.Euler(0, 0, 180);

    // Feet at the origin: the wheels' bottoms touch y = 0 and the body sits on them.
    playerFab = Fab("player", "playerA", playerWalkA[0]);
    PlayerStats stats = playerFab.AddComponent<PlayerStats>();
    stats.leftWheel = Circle(playerFab, 2, -3, 2);
    stats.rightWheel = Circle(playerFab, 2, 3, 2);
    // The 20-tall body box centred at y 12 spans y 2 to 22, starting at the wheel centres (radius
    // 2 at y 2).
    stats.bodyBox = Box(playerFab, 10, 20, 0, 12);
    stats.rigidBody = Body(playerFab);
    GameObject arrows = Child("arrows", playerFab.transform);
    // The arrows child sits 32 units above the feet.
    arrows.transform.localPosition = new Vector3(0, 32);
    stats.arrows = arrows.AddComponent<SpriteRenderer>();
    stats.arrows.sprite = blank;
    // Camera look offsets: 64 units ahead in every case, 40 up while walking or jumping, level
    // while falling or swapping.
    stats.cameraWalk = new Vector2(64, 40);
    stats.cameraJump = new Vector2(64, 40);
    stats.cameraFall = new Vector2(64, 0);
    stats.cameraSwap = new Vector2(64, 0);

    // The barrier is the taller box; the cap sits at the end the barrier shrinks into.
    (doorAFab, doorBFab) = Both((w, s) => {
      GameObject o = Fab("door" + w, "tile" + w);
      float off = Door.OFFSET[s > 0 ? Tile.World.A : Tile.World.B];
      Box(o, 16, Door.HEIGHT, 0, off);
      // The 8-tall cap is centred HEIGHT / 2 + 4 from the barrier's centre, so in world A its
      // lower edge meets the barrier's top; s = -1 puts it below in world B.
      Box(o, 16, 8, 0, off + (Door.HEIGHT * 0.5f + 4) * s);
      return o;
    });
    // Spans Portal's top and bottom offsets: (0, 8) to (0, -40) in both worlds.
    (portalAFab, portalBFab) = Both((w, s) => Box(Fab("portal" + w, "detector"), 8, 48, 0, -16, true).gameObject);
    (runnerAFab, runnerBFab) = Both((w, s) => {
      GameObject o = Fab("runner" + w, "player" + w);
      // Centred 8 units along the world's y scale, so the 16-tall box spans y 0 to 16 in world A
      // and 0 to -16 in world B; the runner is the only enemy template given a Rigidbody2D.
      Box(o, 12, 16, 0, 8 * s);
      Body(o);
      return o;
    });
    (shooterAFab, shooterBFab) = Both((w, s) => Box(Fab("shooter" + w, "player" + w), 14, 16).gameObject);
    (batAFab, batBFab) = Both((w, s) => Box(Fab("bat" + w, "player" + w), 12, 12).gameObject);
    (walkerAFab, walkerBFab) = Both((w, s) => Box(Fab("walker" + w, "player" + w), 12, 16).gameObject);
    // Behind the spawn point, so a player spawning at the checkpoint is not inside it.
    checkpointFab = Box(Fab("checkpoint", "detector"), 4, 64, -12, 24, true).gameObject;
    (stopPoleAFab, stopPoleBFab) = Both((w, s) => Box(Fab("stopPole" + w, "detector"), 4, 64, 0, 24 * s, true).gameObject);
    (switchAFab, switchBFab) = Both((w, s) => Box(Fab("switch" + w, "detector"), 12, 12, 0, 0, true).gameObject);
    (spikeAFab, spikeBFab) = Both((w, s) => Box(Fab("spike" + w, "detector"), 12, 12, 0, 0, true).gameObject);
    endCannonFab = Circle(Fab("endCannon", "detector"), 16, 0, 0, true).gameObject;

    endCannonAnimFab = Fab("endCannonAnim");
    // GAFHandler counts this down once per Update of an instance and calls its end action on the
    // 90th.
    Child("movie", endCannonAnimFab.transform).AddComponent<GAFHandler>().frames = 90;

    pipesA = Pipes("A");
    pipesB = Pipes("B");

    tempText = Fab("tempText");
    // The text template has a TextMesh and a MeshRenderer but keeps the SpriteRenderer that Fab
    // gives it.
    tempText.AddComponent<TextMesh>();
    tempText.AddComponent<MeshRenderer>();
  }

  GameObject[] Pipes(string w) {
    GameObject[] pipes = new GameObject[PIPE_COUNT];
    for (int i = 0; i < PIPE_COUNT; i++) {
      // Pipe names count from 1: pipeA1 to pipeA10 sit at indices 0 to 9, each with a 32 by 32
      // sprite and a matching tileC box.
      string name = "pipe" + w + (i + 1);
      pipes[i] = Box(Fab(name, "tileC", Blank(name, 32, 32)), 32, 32).gameObject;
    }
    return pipes;
  }
}
