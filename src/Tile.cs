/*
 * Builds, places and tears down the cells of a chunked tile level and keeps the static tables they
 * share. CreateTile turns a level name into a subclass, a plain Tile, or only an area callback on
 * the chunk. The constructor registers the tile in chunk.tileLookup and map.allTiles, strips the
 * trailing number into id and idN, and applies the chunk's rotation and flip. It then calls
 * GetSprite, which gets a pooled renderer or instantiates a prefab and adds floor, wall or one-way
 * platform colliders recorded in map.colliderTileLookup; Kill unregisters and pools all of these.
 * InitRotationConstants and SetupWorldsAndMasking fill the rotation, layer and mask tables, so
 * both must run before any tile is built, and gc and map must already be assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Tile {
  [System.FlagsAttribute]
  public enum World {
    NONE = 0,
    A = 1 << 0,
    B = 1 << 1,
    C = 1 << 2
  }

  [System.FlagsAttribute]
  public enum Dir {
    NONE = 0,
    UP = 1 << 0, // 1
    RIGHT = 1 << 1, // 2
    DOWN = 1 << 2, // 4
    LEFT = 1 << 3, // 8
  }

  [System.FlagsAttribute]
  public enum Prop {
    NONE = 0,
    WALL = 1 << 0, // 1
    WALKABLE = 1 << 1, // 2
    PUFFS = 1 << 2, // 4
    FLOOR = 1 << 3, // 8
    STOMP_DEATH = 1 << 4, // 16
    KILL_RUNNER = 1 << 5 // 32
  }

  /// <summary>
  /// Listed in the same order as DIR_TO_INT and the UP..LEFT int constants, so DIRS[i] is the
  /// direction with index i.
  /// </summary>
  public static Dir[] DIRS = new Dir[] { Dir.UP, Dir.RIGHT, Dir.DOWN, Dir.LEFT };
  /// <summary>
  /// Value 15, the low four bits; AddPlatform passes it as the range mask, with width 4, to
  /// RotateBits.
  /// </summary>
  public static Dir ALL_DIRS = Dir.UP | Dir.RIGHT | Dir.DOWN | Dir.LEFT;
  /// <summary>
  /// Maps each direction to its opposite; NONE maps to itself so looking up "no direction" does not
  /// throw KeyNotFoundException.
  /// </summary>
  public static Dictionary<Dir, Dir> FLIP_DIR = new Dictionary<Dir, Dir>() {
      { Dir.UP, Dir.DOWN },
      { Dir.RIGHT, Dir.LEFT },
      { Dir.DOWN, Dir.UP },
      { Dir.LEFT, Dir.RIGHT },
      { Dir.NONE, Dir.NONE }
  };
  /// <summary>
  /// Gives the two directions perpendicular to a direction as one combined value, e.g. UP gives
  /// RIGHT | LEFT, which is 2 + 8 = 10.
  /// </summary>
  public static Dictionary<Dir, Dir> BRANCH_DIR = new Dictionary<Dir, Dir>() {
      { Dir.UP, Dir.RIGHT | Dir.LEFT },
      { Dir.RIGHT, Dir.UP | Dir.DOWN },
      { Dir.DOWN, Dir.RIGHT | Dir.LEFT },
      { Dir.LEFT, Dir.UP | Dir.DOWN },
      { Dir.NONE, Dir.NONE }
  };

  /// <summary>
  /// Inverse of INT_TO_DIR; NONE and -1 map to each other.
  /// </summary>
  public static Dictionary<Dir, int> DIR_TO_INT = new Dictionary<Dir, int>() {
      { Dir.UP, 0 },
      { Dir.RIGHT, 1 },
      { Dir.DOWN, 2 },
      { Dir.LEFT, 3 },
      { Dir.NONE, -1 },
  };
  public static Dictionary<int, Dir> INT_TO_DIR = new Dictionary<int, Dir>() {
      { -1, Dir.NONE },
      { 0, Dir.UP },
      { 1, Dir.RIGHT },
      { 2, Dir.DOWN },
      { 3, Dir.LEFT },
  };
  public static Dictionary<Dir, string> DIR_TO_STRING = new Dictionary<Dir, string>() {
      { Dir.UP, "Up" },
      { Dir.RIGHT, "Right" },
      { Dir.DOWN, "Down" },
      { Dir.LEFT, "Left" },
      { Dir.NONE, "none" }
  };
  /// <summary>
  /// Has no NONE key and no combined values, so indexing it with either throws
  /// KeyNotFoundException.
  /// </summary>
  public static Dictionary<Dir, Vector3> DIR_TO_STEP = new Dictionary<Dir, Vector3>() {
      { Dir.UP, Vector3.up },
      { Dir.RIGHT, Vector3.right },
      { Dir.DOWN, Vector3.down },
      { Dir.LEFT, Vector3.left }
  };

  /// <summary>
  /// Names in this set skip the digit split in PrefixAndNumber, so their id is the full name and
  /// idN stays 1.
  /// </summary>
  public static Dictionary<string, bool> notNumbered = new Dictionary<string, bool>();
  public static Dictionary<string, bool> notRotated = new Dictionary<string, bool>();
  /// <summary>
  /// The constructor does not write tiles with these names into chunk.tileLookup, so they never
  /// replace the entry for the cell they occupy.
  /// </summary>
  public static Dictionary<string, bool> NO_LOOKUP = new Dictionary<string, bool>() { { "Bullet", true } };

  /// <summary>
  /// Integer forms that match the values in DIR_TO_INT and the indices of DIRS.
  /// </summary>
  public const int UP = 0;
  public const int RIGHT = 1;
  public const int DOWN = 2;
  public const int LEFT = 3;

  /// <summary>
  /// Orders drawing layers from back (0) to levelControl (3); the keys include the layerKey strings
  /// "tile" and "levelControl" passed to CreateTile.
  /// </summary>
  public static Dictionary<string, int> zLayer = new Dictionary<string, int>() {
      { "back", 0 }, { "tile", 1 }, { "entity", 2 }, { "levelControl", 3 }
  };

  public static Dictionary<int, int> expanded = new Dictionary<int, int>();

  public static Dictionary<World, string> music = new Dictionary<World, string>() {
      { World.A, "trackA" },
      { World.B, "trackB" }
  };

  /// <summary>
  /// Null until InitRotationConstants runs; NONE maps to the unrotated ROT[0].
  /// </summary>
  public static Dictionary<Dir, Quaternion> DIR_TO_ROT;

  public const float TOLERANCE = 0.0001f;
  public const float ROPE_WIDTH = 10;
  public const int COLLISION_SAMPLES = 1;

  /// <summary>
  /// A 0.05 nudge added to every position computed by ScreenVec and SetPos, and used as an inset on
  /// each side in RectAtTile.
  /// </summary>
  public static Vector3 PIX_FIX = new Vector3(0.05f, 0.05f);
  /// <summary>
  /// Scratch vector shared by every tile in SetPos; SetPos writes only x and y, so z keeps whatever
  /// value it already holds.
  /// </summary>
  protected static Vector3 objPos;
  /// <summary>
  /// Indexed by chunk.rot from 0 to 3, one quarter turn about z per step; null until
  /// InitRotationConstants, which the constructor needs first.
  /// </summary>
  public static Quaternion[] ROT;
  public static Quaternion FLIPPEDX;
  public static Quaternion FLIPPEDY;
  /// <summary>
  /// Composed in InitRotationConstants as ROT[2], then FLIPPEDY, then FLIPPEDX.
  /// </summary>
  public static Quaternion B_ROT;
  public static Rect SQUARE = new Rect(0, 0, 16, 16);
  public static Color HIDE_COL = new Color(1, 1, 1, 0);
  public static Color SHOW_COL = new Color(1, 1, 1, 1);
  public static int GROUND_SCALE = 40;

  /// <summary>
  /// Keyed by the full name including digits, because PutAtTile receives Tile.name; each offset is
  /// in unrotated tile space, and PutAtTile flips and rotates it like the tile. The Vector2 values
  /// convert to Vector3 with z 0.
  /// </summary>
  public static Dictionary<string, Vector3> specialCasePosition = new Dictionary<string, Vector3>() {
    { "MineA", new Vector2(8, -8) },
    { "MineB", new Vector2(8, -8) },
    { "PipeA1", new Vector2(8, -8) },
    { "PipeA2", new Vector2(8, -8) },
    { "PipeA3", new Vector2(8, -8) },
    { "PipeA4", new Vector2(8, -8) },
    { "PipeA5", new Vector2(8, -8) },
    { "PipeA6", new Vector2(8, -8) },
    { "PipeA7", new Vector2(8, -8) },
    { "PipeA8", new Vector2(8, -8) },
    { "PipeA9", new Vector2(8, -8) },
    { "PipeA10", new Vector2(8, -8) },
    { "PipeB1", new Vector2(8, -8) },
    { "PipeB2", new Vector2(8, -8) },
    { "PipeB3", new Vector2(8, -8) },
    { "PipeB4", new Vector2(8, -8) },
    { "PipeB5", new Vector2(8, -8) },
    { "PipeB6", new Vector2(8, -8) },
    { "PipeB7", new Vector2(8, -8) },
    { "PipeB8", new Vector2(8, -8) },
    { "PipeB9", new Vector2(8, -8) },
    { "PipeB10", new Vector2(8, -8) },
    { "TreeA1", new Vector2(8, -8) },
    { "TreeA2", new Vector2(8, -8) },
    { "TreeB1", new Vector2(8, 8) },
    { "TreeB2", new Vector2(8, 8) },
    { "Player", new Vector2(0, -8) },
    { "PlayerGo", new Vector2(0, -8) },
    { "RunnerA", new Vector2(0, -8) },
    { "RunnerB", new Vector2(0, 8) },
  };
  /// <summary>
  /// Keyed by id, the name with its digits removed; the constructor leaves these tiles out of the
  /// chunk's rotation, flip and transform suffix.
  /// </summary>
  public static Dictionary<string, bool> noRotate = new Dictionary<string, bool>() {
    { "SpringA", true },
    { "SpringB", true },
    { "GemA", true },
    { "GemB", true },
    { "Floor", true },
    { "FloorB", true },
  };
  /// <summary>
  /// Added in SetPos; with 16-pixel cells, (8, -16) moves a cell's top-left corner to the middle of
  /// its bottom edge, because y grows downward in pixels.
  /// </summary>
  public static Vector3 tileFoot = new Vector3(8, -16);

  /// <summary>
  /// Physics layer indices filled by SetupWorldsAndMasking from single-layer masks; they stay 0
  /// until it runs.
  /// </summary>
  public static int tileAIndex;
  public static int tileBIndex;
  public static int tileCIndex;
  public static int floorAIndex;
  public static int floorBIndex;
  public static int ledgeAIndex;
  public static int ledgeBIndex;
  public static int flapUpAIndex;
  public static int flapUpBIndex;
  public static int flapDownAIndex;
  public static int flapDownBIndex;
  public static int playerAIndex;
  public static int playerBIndex;
  public static int tileABIndex;
  public static int detectorIndex;
  public static int playerSwapIndex;

  /// <summary>
  /// Per-world masks and layers, null until SetupWorldsAndMasking runs. Only TILE_MASK and
  /// TILE_LAYER have a World.C entry, so indexing any other table with C throws.
  /// </summary>
  public static Dictionary<World, int> TILE_MASK;
  public static Dictionary<World, int> FLOOR_MASK;
  public static Dictionary<World, int> LEDGE_MASK;
  public static Dictionary<World, int> SWAP_BLOCK_MASK;
  public static Dictionary<World, int> PLAYER_MASK;
  public static Dictionary<World, int> BUMP_MASK;
  public static Dictionary<World, int> TILE_LEDGE_FLOOR_MASK;
  public static Dictionary<World, int> TILE_LAYER;
  public static Dictionary<World, int> PLAYER_LAYER;
  public static Dictionary<World, int> FLOOR_LAYER;
  public static Dictionary<World, int> LEDGE_LAYER;
  public static Dictionary<World, int> FLAP_UP_LAYER;
  public static Dictionary<World, int> FLAP_DOWN_LAYER;
  public static Dictionary<World, float> WORLD_SCALE;
  public static Dictionary<World, Vector2> CAST_DIR;
  public static Dictionary<World, World> FLIP_WORLD;

  /// <summary>
  /// Lookup table for the multiply-and-shift step in LogBase2.
  /// </summary>
  public static uint[] MultiplyDeBruijnBitPosition = {
    0, 9, 1, 10, 13, 21, 2, 29, 11, 14, 16, 18, 22, 25, 3, 30,
    8, 12, 20, 28, 15, 17, 24, 7, 19, 27, 23, 6, 26, 5, 4, 31
  };

  /// <summary>
  /// Shared by every tile; CreateTile, the constructor and the collider setup read them, so they
  /// must be set before the first tile is made.
  /// </summary>
  public static GameController gc;
  public static Map map;

  /// <summary>
  /// Set true by the full constructor and false at the start of Kill.
  /// </summary>
  public bool active;

  public string name;
  /// <summary>
  /// The name with its trailing number removed by PrefixAndNumber; GetSprite chooses graphics by
  /// it, and Kill sets it to "dead".
  /// </summary>
  public string id;
  /// <summary>
  /// The number parsed from the name, or 1 when the name has no digits.
  /// </summary>
  public int idN;
  /// <summary>
  /// One "+" for each quarter turn of the chunk, then "%" if the chunk is flipped; e.g. rot 2 and
  /// flipped gives "++%".
  /// </summary>
  public string transformSuffix;

  public string chunkName;

  public World world;
  public Chunk chunk;
  /// <summary>
  /// Absolute grid cell: chunkPos plus the chunk origin (chunk.x, chunk.y); y grows downward.
  /// </summary>
  public Pos pos;
  public Pos chunkPos;

  public Prop prop = Prop.NONE;
  /// <summary>
  /// Set to 1 &lt;&lt; chunk.rot, so rot 0 to 3 gives UP, RIGHT, DOWN, LEFT.
  /// </summary>
  public Dir dir;
  public Quaternion rotation;
  public bool flippedX;
  public SpawnGfx spawnGfx;
  /// <summary>
  /// Set at the end of Kill; at the start of Kill it is checked only to log a repeat call.
  /// </summary>
  private bool killed;
  public bool saveFromGarbage;

  public bool switchPower;
  public string switchSourceId;

  public Gfx gfx;
  public GameObject gameObject;
  public Transform transform;
  public SpriteRenderer renderer;
  public Anim anim;
  public List<SpriteRenderer> renderers; // For tiles with GFX on more than one object.
  public string layerKey;

  /// <summary>
  /// The tile's main collider (floor box, wall box or the platform effector's box), registered in
  /// map.colliderTileLookup.
  /// </summary>
  public Collider2D collider;
  /// <summary>
  /// Extra colliders such as a flap's detector; Kill unregisters and pools each one.
  /// </summary>
  public List<Collider2D> colliders;
  public Effector2D effector;
  /// <summary>
  /// The side a platform faces after the chunk rotation; AddPlatform computes it and UpdateFlap
  /// reads it.
  /// </summary>
  public Dir effectorDir;

  public int floodTap;


  /// <summary>
  /// Leaves every field at its default and does not register the tile or build graphics.
  /// </summary>
  public Tile() {
  }

  /// <summary>
  /// Registration comes first, then naming, rotation and position, and then GetSprite, which needs
  /// pos, chunk and rotation to be set. Placement runs only when GetSprite produced a GameObject.
  /// </summary>
  public Tile(string name, Pos p, string layerKey, Chunk chunk) {
    this.active = true;
    this.name = name;
    this.layerKey = layerKey;
    this.chunk = chunk;

    // Needed for NO_LOOKUP cases!!
    if (!NO_LOOKUP.ContainsKey(name)) {
      // only save in lookup

      chunk.tileLookup[p] = this;
    }

    // e.g. "SolidA12" gives id "SolidA" and idN 12; "Floor" gives id "Floor" and idN 1.
    this.id = Tile.PrefixAndNumber(name, out this.idN);

    this.chunkPos = p;
    // Without a chunk the origin stays (0, 0), so pos equals chunkPos.
    Pos chunkOrigin = new Pos();
    this.transformSuffix = string.Empty;
    if (chunk != null) {
      this.chunkName = chunk.name;
      chunkOrigin = new Pos(chunk.x, chunk.y);

      // Do not rotate items that are designed for a direction:
      if (!Tile.noRotate.ContainsKey(id)) {
        // You must rotate to initialize the pos-to-vec positions (0, 8) for example.
        // Without this you will always be on the top screen for the bottom reference
        // image despite setting PutAtTile setRot to the bottom screen rotation.
        this.rotation = Tile.ROT[chunk.rot];
        // Adds one "+" per quarter turn, so rot 3 gives "+++".
        if (chunk.rot > 0) {
          for (int i = 0; i < chunk.rot; i++) {
            this.transformSuffix += "+";
          }
        }

        this.flippedX = chunk.flippedX;
        if (this.flippedX) {
          this.transformSuffix += "%";
        }
      }

      // Set for noRotate tiles too, because it sits outside the noRotate check.
      this.dir = (Dir)(1 << chunk.rot);
    }
    this.pos = this.chunkPos + chunkOrigin;
    this.prop = Prop.NONE;

    // GetSprite sets gameObject, transform and renderer; for the id "-" it creates nothing, so the
    // placement below is skipped.
    this.GetSprite();

    if (this.gameObject != null) {
      this.SetGfxToTile();
    }

    // Kill removes the tile from this list again.
    Tile.map.allTiles.Add(this);
  }

  /// <summary>
  /// Normalizes the gem aliases, then switches on the name with its digits removed. Subclass
  /// constructors handle special tiles. Area names such as Tutorial and CamPush only attach enter
  /// and exit callbacks to the chunk and return null. Any other name becomes a plain Tile with the
  /// props gathered in the switch. offsetX and offsetY are not read.
  /// </summary>
  public static Tile CreateTile(string name, Pos p, string layerKey, Chunk chunk, int offsetX = 0, int offsetY = 0) {
    // Named parsed code:
    switch (name) {
      case "Gem":
        name = "GemA";
        break;
      case "Gem++":
        name = "GemB";
        break;
    }

    Tile newTile = null;
    int number;
    Prop prop = Prop.NONE;
    // The trailing number is removed from the name, so "PipeA3" is matched as "PipeA" with number = 3.
    string nameKey = Tile.PrefixAndNumber(name, out number);

    // Never parsed LevelControl code:
    if (layerKey == "levelControl") {
      // Every levelControl name returns null here, before the main switch.
      switch (nameKey) {
        default:
          return null;
      }
    }
    // Need parsed code for switches:
    switch (nameKey) {
      case "BatA":
      case "BatB":
        newTile = new Bat(name, p, chunk);
        break;
        
      case "BirdA":
      case "BirdB":
        newTile = new Bird(name, p, chunk);
        break;
        
      case "Bullet":
        newTile = new Bullet(chunk);
        break;
        
      case "CloudA":
      case "CloudB":
        newTile = new AnimTile(name, p, "cloud", chunk);
        break;

      case "DoorAClosed":
      case "DoorBClosed":
      case "DoorAOpen":
      case "DoorBOpen":
        newTile = new Door(name, p, chunk);
        break;

      case "FlapA":
      case "FlapB":
        prop |= Prop.PUFFS;
        goto default;
        
      case "EndCannon":
        newTile = new EndCannon(p, chunk);
        break;

      case "Floor":
      case "FloorB":
      case "EdgeA":
      case "EdgeAOff":
      case "EdgeB":
      case "EdgeBOff":
        prop |= Prop.PUFFS;
        goto default;
        
      case "GemA":
      case "GemB":
        newTile = new Gem(name, p, chunk);
        break;

      case "LedgeA":
      case "LedgeB":
        prop |= Prop.PUFFS;
        goto default;
        
      case "MineA":
      case "MineB":
      case "MineSmall":
        newTile = new Mine(name, p, chunk);
        break;
        
      case "Player":
        // A Checkpoint is always created; the Player is created only when none exists yet and the
        // game is in debugging mode or this chunk is the stored checkpoint chunk.
        newTile = Checkpoint.Create(p, chunk);
        if (gc.player == null) {
          if (gc.debugging || chunk == Player.checkpointChunk) {
            gc.player = new Player(p, chunk, newTile as Checkpoint);
            gc.player.SetCheckpoint(newTile as Checkpoint);
          }
        }
        break;
        
      case "PlayerGo":
        newTile = Checkpoint.Create(p, chunk, true);
        if (gc.player == null) {
          if (gc.debugging || chunk == Player.checkpointChunk) {
            gc.player = new Player(p, chunk, newTile as Checkpoint);
            gc.player.SetCheckpoint(newTile as Checkpoint);
          }
        }
        break;

      case "PipeA":
      case "PipeB":
        newTile = new Pipe(name, p, chunk);
        break;
        
      case "RunnerA":
      case "RunnerB":
        newTile = new Runner(name, p, chunk);
        break;
        
      case "ShooterA":
      case "ShooterB":
        newTile = new Shooter(name, p, chunk);
        break;
        
      case "SawA":
      case "SawB":
        newTile = new Saw(name, p, chunk);
        break;

      case "SpikeA":
      case "SpikeB":
        newTile = new Spike(name, p, chunk);
        break;
        
      case "SpaceA":
      case "SpaceB":
      case "SpaceAOff":
      case "SpaceBOff":
        newTile = new Space(name, p, chunk);
        break;
        
      case "SolidA":
      case "SolidB":
        prop |= Prop.PUFFS;
        goto default;
        
      case "Spikes":
      case "SpikesLeft":
      case "SpikesRight":
        newTile = new Spikes(name, p, chunk);
        break;

      case "SpringA":
      case "SpringB":
        newTile = new Spring(name, p, chunk);
        break;
        
      case "StopPoleA":
      case "StopPoleB":
        newTile = new StopPole(name, p, chunk);
        break;
        
      case "SwitchAOff":
      case "SwitchBOff":
      case "SwitchAOn":
      case "SwitchBOn":
        newTile = new Switch(name, p, chunk);
        break;
        
      case "Tutorial":
        // A bare "Tutorial" has idN 1 and so selects Tutorial1; numbers outside 0 to 5 register
        // nothing. Each case maps the cell to its show callback and maps that callback to
        // KillTutorial for when the area is left.
        switch (number) {
          case 0:
            chunk.areaSwitch[p] = gc.gameUI.Tutorial0;
            chunk.exitAreaSwitch[gc.gameUI.Tutorial0] = gc.gameUI.KillTutorial;
            break;
          case 1:
            chunk.areaSwitch[p] = gc.gameUI.Tutorial1;
            chunk.exitAreaSwitch[gc.gameUI.Tutorial1] = gc.gameUI.KillTutorial;
            break;
          case 2:
            chunk.areaSwitch[p] = gc.gameUI.Tutorial2;
            chunk.exitAreaSwitch[gc.gameUI.Tutorial2] = gc.gameUI.KillTutorial;
            break;
          case 3:
            chunk.areaSwitch[p] = gc.gameUI.Tutorial3;
            chunk.exitAreaSwitch[gc.gameUI.Tutorial3] = gc.gameUI.KillTutorial;
            break;
          case 4:
            chunk.areaSwitch[p] = gc.gameUI.Tutorial4;
            chunk.exitAreaSwitch[gc.gameUI.Tutorial4] = gc.gameUI.KillTutorial;
            break;
          case 5:
            chunk.areaSwitch[p] = gc.gameUI.Tutorial5;
            chunk.exitAreaSwitch[gc.gameUI.Tutorial5] = gc.gameUI.KillTutorial;
            break;
        }
        // No Tile is made for tutorial cells, whatever the number.
        return null;

      case "CamPushUp":
        // Entering the cell pushes the camera, and leaving the area runs PushClear.
        chunk.areaSwitch[p] = gc.camControl.PushUp;
        chunk.exitAreaSwitch[gc.camControl.PushUp] = gc.camControl.PushClear;
        return null;

      case "CamPushDown":
        chunk.areaSwitch[p] = gc.camControl.PushDown;
        chunk.exitAreaSwitch[gc.camControl.PushDown] = gc.camControl.PushClear;
        return null;

      case "PortalA":
      case "PortalB":
      case "PortalAOff":
      case "PortalBOff":
        newTile = new Portal(name, p, chunk);
        break;

      case "Wall":
        prop |= Prop.PUFFS;
        goto default;
        
      case "WalkerA":
      case "WalkerB":
        newTile = new Walker(name, p, chunk);
        break;
 
      default:
        // Repeats the levelControl check for names that reach default.
        if (layerKey == "levelControl") {
          return null;
        }
        newTile = new Tile(name, p, layerKey, chunk);
        newTile.prop |= prop;
        break;
    }

    return newTile;
  }

  /// <summary>
  /// Splits off the first run of digits: "PipeA3" gives "PipeA" and idN 3. Text after the digits is
  /// dropped, so "A1B" gives "A". A null name, a name in notNumbered, or a name without digits
  /// comes back unchanged with idN 1.
  /// </summary>
  public static string PrefixAndNumber(string name, out int idN) {
    idN = 1;

    if (name != null && !notNumbered.ContainsKey(name)) {
      Regex regex = new Regex(@"\d+");
      MatchCollection mc = regex.Matches(name);
      if (mc.Count > 0) {
        // int.Parse throws OverflowException for a digit run larger than int.MaxValue.
        idN = int.Parse(mc[0].Value);
        // IndexOf finds the first occurrence of the matched digits, which is where the first match
        // starts, so the prefix is everything before the number.
        return name.Substring(0, name.IndexOf(mc[0].Value));
      }
    }

    return name;
  }

  /// <summary>
  /// Prefab ids instantiate their prefab, call SetupPrefab and return, so they get no pooled
  /// renderer and no floor, wall or platform colliders here. Sprite ids fall through to one pooled
  /// renderer, and then to AddFloor, AddWall or AddPlatform as flagged. Unknown ids get the test
  /// texture on the "tile" layer.
  /// </summary>
  public virtual void GetSprite() {
    Sprite sprite = Lib.inst.texTest;
    bool wall = false;
    bool floor = false;
    Dir platform = Dir.NONE;
    bool flap = false;
    bool mirror = false;

    // Every tile starts in World.A; only the B cases below change it.
    this.world = World.A;

    string spriteLayer = "tile";
    // Sorting follows the absolute column, so tiles further right draw over those to their left on
    // the same sorting layer.
    int sortOrder = this.chunk.x + this.chunkPos.x;

    switch (this.id) {
      // Expand creates its copies with an empty name, so they get the blank sprite.
      case "":
        sprite = Lib.inst.blank;
        break;
      case "-":
        // Nothing.
        return;
      case "ArrowA":
        // Arrows get a pooled renderer and an animation but return before the generic setup, so
        // they have no collider.
        this.renderer = Recycler.Get(new Vector3(), Lib.inst.arrowA[0], "back", this.id);
        this.gameObject = this.renderer.gameObject;
        this.transform = this.gameObject.transform;
        this.anim = map.AddAnim(this.renderer, Lib.inst.arrowScenes, "idle" + world, false, 0, true);
        return;
      case "ArrowB":
        this.world = World.B;
        this.renderer = Recycler.Get( new Vector3(), Lib.inst.arrowB[0], "back", this.id);
        this.gameObject = this.renderer.gameObject;
        this.transform = this.gameObject.transform;
        this.anim = map.AddAnim(this.renderer, Lib.inst.arrowScenes, "idle" + world, false, 0, true);
        return;
      case "BackgroundA":
        // The number is 1-based: "BackgroundA1" uses element 0, and a name without digits also
        // uses element 0.
        sprite = Lib.inst.backgroundA[this.idN - 1];
        spriteLayer = "back";
        // With the plain backfill sprite the render pivot is not in the same place
        // as the textured backfill sprite. So adjust here. There maybe issues with this
        // code when backgrounds reach the left most 0 edge. 
        sortOrder -= (int)sprite.bounds.size.x;
        // Sprites with "cloud" in their name move 1000 further back in sort order.
        if (sprite.name.Contains("cloud")) sortOrder -= 1000;
        break;
      case "BackgroundB":
        sprite = Lib.inst.backgroundB[this.idN - 1];
        spriteLayer = "back";
        // With the plain backfill sprite the render pivot is not in the same place
        // as the textured backfill sprite. So adjust here. There maybe issues with this
        // code when backgrounds reach the left most 0 edge.
        sortOrder -= (int)sprite.bounds.size.x;
        if (sprite.name.Contains("cloud")) sortOrder -= 1000;
        break;
      case "BackFillA":
        sprite = Lib.inst.backFillA;
        spriteLayer = "back";
        sortOrder -= (int)sprite.bounds.size.x;
        break;
      case "BackFillB":
        sprite = Lib.inst.backFillB;
        spriteLayer = "back";
        sortOrder -= (int)sprite.bounds.size.x;
        break;
      case "BatA":
        // Instantiated prefabs are parented under the game anchor by SetupPrefab.
        this.gameObject = GameObject.Instantiate(Lib.inst.batAFab);
        SetupPrefab();
        return;
      case "BatB":
        this.gameObject = GameObject.Instantiate(Lib.inst.batBFab);
        SetupPrefab();
        return;
      case "BirdA":
        sprite = Lib.inst.birdA[0];
        spriteLayer = "bird";
        break;
      case "BirdB":
        sprite = Lib.inst.birdB[0];
        spriteLayer = "bird";
        break;
      case "Bullet":
        sprite = Lib.inst.bulletA[0];
        spriteLayer = "bullet";
        break;
      case "Checkpoint":
        this.gameObject = GameObject.Instantiate(Lib.inst.checkpointFab);
        SetupPrefab();
        return;
      case "DoorAClosed":
      case "DoorAOpen":
        this.gameObject = GameObject.Instantiate(Lib.inst.doorAFab);
        SetupPrefab();
        world = World.A;
        return;
      case "DoorBClosed":
      case "DoorBOpen":
        this.gameObject = GameObject.Instantiate(Lib.inst.doorBFab);
        SetupPrefab();
        world = World.B;
        return;
      case "EndCannon":
        this.gameObject = Object.Instantiate(Lib.inst.endCannonFab);
        SetupPrefab();
        return;
      case "FlapA":
        sprite = Lib.inst.flapA[0];
        // World A ledges and flaps pass UP and world B ones pass DOWN; a non-NONE value is what
        // triggers AddPlatform.
        platform = Dir.UP;
        flap = true;
        break;
      case "FlapB":
        sprite = Lib.inst.flapB[0];
        platform = Dir.DOWN;
        world = World.B;
        flap = true;
        break;
      case "Floor":
        sprite = Lib.inst.blank;
        floor = true;
        break;
      case "FloorB":
        sprite = Lib.inst.blank;
        world = World.B;
        floor = true;
        break;
      case "GemA":
        sprite = Lib.inst.gemA[0];
        break;
      case "GemB":
        sprite = Lib.inst.gemB[0];
        break;
      case "LedgeA":
        sprite = Lib.inst.ledgeA;
        platform = Dir.UP;
        break;
      case "LedgeB":
        sprite = Lib.inst.ledgeB;
        platform = Dir.DOWN;
        world = World.B;
        break;
      case "MineA":
        sprite = Lib.inst.mineA[0];
        break;
      case "MineB":
        sprite = Lib.inst.mineB[0];
        break;
      case "PipeA":
        this.gameObject = GameObject.Instantiate(Lib.inst.pipesA[this.idN - 1]);
        SetupPrefab();
        world = World.A;
        return;
      case "PipeB":
        this.gameObject = GameObject.Instantiate(Lib.inst.pipesB[this.idN - 1]);
        SetupPrefab();
        world = World.B;
        return;
      case "Player":
        sprite = Lib.inst.playerWalkA[0];
        this.gameObject = GameObject.Instantiate(Lib.inst.playerFab);
        SetupPrefab();
        return;
      case "PortalA":
      case "PortalAOff":
        this.gameObject = GameObject.Instantiate(Lib.inst.portalAFab);
        SetupPrefab();
        world = World.A;
        return;
      case "PortalB":
      case "PortalBOff":
        this.gameObject = GameObject.Instantiate(Lib.inst.portalBFab);
        SetupPrefab();
        world = World.B;
        return;
      case "RunnerA":
        this.gameObject = GameObject.Instantiate(Lib.inst.runnerAFab);
        SetupPrefab();
        return;
      case "RunnerB":
        this.gameObject = GameObject.Instantiate(Lib.inst.runnerBFab);
        SetupPrefab();
        return;
      case "Shame":
        this.gameObject = GameObject.Instantiate(Lib.inst.tempText);
        SetupPrefab();
        return;
      case "SawA":
        sprite = Lib.inst.sawA[0];
        spriteLayer = "entity";
        break;
      case "SawB":
        sprite = Lib.inst.sawB[0];
        spriteLayer = "entity";
        break;
      case "ShooterA":
        this.gameObject = GameObject.Instantiate(Lib.inst.shooterAFab);
        SetupPrefab();
        return;
      case "ShooterB":
        this.gameObject = GameObject.Instantiate(Lib.inst.shooterBFab);
        SetupPrefab();
        return;
      case "SolidA":
        // Unlike backgrounds, solids index with idN as it is: "SolidA3" uses element 3, and a bare
        // "SolidA" uses element 1.
        sprite = Lib.inst.wallsA[this.idN];
        wall = true;
        break;
      case "SolidFillA":
        sprite = Lib.inst.fillsA[this.idN];
        break;
      case "SolidB":
        sprite = Lib.inst.wallsB[this.idN];
        wall = true;
        break;
      case "SolidFillB":
        sprite = Lib.inst.fillsB[this.idN];
        break;
      case "SpaceA":
        sprite = Lib.inst.blank;
        spriteLayer = "space";
        break;
      case "SpaceB":
        sprite = Lib.inst.blank;
        spriteLayer = "space";
        world = World.B;
        break;
      case "SpaceAOff":
        sprite = Lib.inst.blank;
        spriteLayer = "space";
        break;
      case "SpaceBOff":
        sprite = Lib.inst.blank;
        spriteLayer = "space";
        world = World.B;
        break;
      case "SpikeA":
        this.gameObject = GameObject.Instantiate(Lib.inst.spikeAFab);
        SetupPrefab();
        return;
      case "SpikeB":
        this.gameObject = GameObject.Instantiate(Lib.inst.spikeBFab);
        SetupPrefab();
        return;
      case "SpikesLeft":
      case "SpikesRight":
      case "Spikes":
        sprite = Lib.inst.blank;
        world = World.A;
        break;
      case "SpringA":
        sprite = Lib.inst.springA[0];
        break;
      case "SpringB":
        sprite = Lib.inst.springB[0];
        break;
      case "StopPoleA":
        this.gameObject = GameObject.Instantiate(Lib.inst.stopPoleAFab);
        SetupPrefab();
        return;
      case "StopPoleB":
        this.gameObject = GameObject.Instantiate(Lib.inst.stopPoleBFab);
        SetupPrefab();
        return;
      case "SwitchAOff":
      case "SwitchAOn":
        this.gameObject = GameObject.Instantiate(Lib.inst.switchAFab);
        SetupPrefab();
        world = World.A;
        return;
      case "SwitchBOff":
      case "SwitchBOn":
        this.gameObject = GameObject.Instantiate(Lib.inst.switchBFab);
        SetupPrefab();
        world = World.B;
        return;
      case "WalkerA":
        this.gameObject = GameObject.Instantiate(Lib.inst.walkerAFab);
        SetupPrefab();
        return;
      case "WalkerB":
        this.gameObject = GameObject.Instantiate(Lib.inst.walkerBFab);
        SetupPrefab();
        return;
    }

    // Set the Tile's renderer to a Recyclable.
    if (this.renderer == null) {
      // The renderer is placed at the origin; the constructor moves it afterwards through
      // SetGfxToTile.
      this.renderer = Recycler.Get(new Vector3(), sprite, spriteLayer, this.id);
      this.renderer.sortingOrder = sortOrder;
      this.gameObject = this.renderer.gameObject;
      this.transform = this.gameObject.transform;

      if (mirror) {
        this.renderer.flipX = true;
        this.renderer.flipY = true;
      }
    }

    // AddFloor and AddWall run after the renderer exists; AddWall reads its sprite bounds.
    if (floor) {
      this.AddFloor();
    }

    if (wall) {
      this.AddWall();
    }

    if (platform != Dir.NONE) {
      this.AddPlatform(platform, flap);
    }
  }

  // Implement in subclass.
  public void InitSwitch() {
  }

  /// <summary>
  /// A tile counts as dead only when deadMap holds its chunkPos with the current Player.spawnCount.
  /// An entry left from an earlier spawn count no longer matches, so the tile counts as alive
  /// again.
  /// </summary>
  public bool Alive() {
    if (this.chunk.deadMap.ContainsKey(this.chunkPos) &&
        this.chunk.deadMap[this.chunkPos] == Player.spawnCount) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// A dead tile plays its "hide" scene, if it has an animation, and its GameObject is deactivated.
  /// </summary>
  public virtual void CheckDeadHide() {
    if (!Alive()) {
      if (this.anim != null) {
        this.anim.SetScene("hide", false);
      }
      this.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// GetComponent returns null when the prefab has no SpriteRenderer, so renderer may be null for
  /// prefab tiles.
  /// </summary>
  public virtual void SetupPrefab() {
    renderer = this.gameObject.GetComponent<SpriteRenderer>();
    transform = this.gameObject.transform;
    transform.parent = Tile.gc.anchor.transform;
  }
  
  /// <summary>
  /// Every floor gets a 16 by 16 collider on its world's floor layer. Ground art is added only in
  /// world A and only on the top floor cell of its column, as reported by map.GetFloorY.
  /// </summary>
  public virtual void AddFloor() {
    this.collider = Recycler.Get(new Vector3(), new Vector2(16, 16), new Vector2(), null, this.gameObject.transform, Tile.FLOOR_LAYER[this.world]);
    map.colliderTileLookup[this.collider] = this;

    // Map.NO_FLOOR from GetFloorY marks a column with no floor, and no side line is drawn there.
    int floorY = map.GetFloorY(this.pos.x);
    int floorYRight = map.GetFloorY(this.pos.x + 1);
    int floorYLeft = map.GetFloorY(this.pos.x - 1);

    SpriteRenderer spriteRenderer = null;
    if (this.world == World.A && this.pos.y == floorY) {
      spriteRenderer = Recycler.Get(new Vector3(0, 8, 0), Lib.inst.groundA, "ground", "groundStrip", transform);
      if (this.renderers == null) {
        this.renderers = new List<SpriteRenderer>();
      }

      renderers.Add(spriteRenderer);
      // Stretched GROUND_SCALE (40) times vertically, so the strip fills the area below the floor
      // line.
      spriteRenderer.gameObject.transform.localScale = new Vector3(1f, Tile.GROUND_SCALE, 1f);
      if (!(this is Spikes)) {
        spriteRenderer = Recycler.Get(new Vector3(0, 8, 0), Lib.inst.floorLineHoriz[0], "groundLine", "lineHorizAnim", transform);
        // The line animation starts in the player's current world, or in A when there is no player
        // yet.
        this.anim = map.AddAnim(spriteRenderer, Lib.inst.floorLineScenes, "idle" + (Tile.gc.player != null ? Tile.gc.player.GetWorld() : World.A), false, 0, false);
        // Starts at a random frame, so neighbouring line strips animate out of phase.
        this.anim.SetFrame(Rng.GetFloat(this.anim.scene.frames.Length));
        map.floorAnims.Add(this.anim);
        renderers.Add(spriteRenderer);
      }

      // A larger floorY means the neighbouring floor is lower, because rows grow downward. For
      // example, floorY 5 and floorYRight 7 give a drop of 2 rows; the line sits at the right edge
      // (x 8), is scaled 2 times tall, and is centred half the drop's height below the top edge at
      // y 8.
      if (floorYRight != Map.NO_FLOOR && floorYRight > floorY) {
        int yDelt = Mathf.Abs(floorY - floorYRight);
        spriteRenderer = Recycler.Get(new Vector3(8, -yDelt * Map.SCALE * 0.5f + 8, 0), Lib.inst.floorLineVert, "groundLine", "lineVert", transform);
        spriteRenderer.transform.localScale = new Vector3(1, yDelt, 1);
        renderers.Add(spriteRenderer);
      }

      if (floorYLeft != Map.NO_FLOOR && floorYLeft > floorY) {
        int yDelt = Mathf.Abs(floorY - floorYLeft);
        spriteRenderer = Recycler.Get(new Vector3(-8, -yDelt * Map.SCALE * 0.5f + 8, 0), Lib.inst.floorLineVert, "groundLine", "lineVert", transform);
        spriteRenderer.transform.localScale = new Vector3(1, yDelt, 1);
        // The left line uses the same placement mirrored to x -8 and turned with the
        // horizontal-flip rotation.
        spriteRenderer.transform.localRotation = Lib.flipHoriz.localRotation;
        renderers.Add(spriteRenderer);
      }
    }
  }

  /// <summary>
  /// The box takes the sprite's size and is shifted by half that size minus the sprite pivot. It is
  /// always placed on the World.C tile layer, whatever this tile's world is.
  /// </summary>
  public virtual void AddWall() {
    Vector2 offset = (Vector2)(this.renderer.sprite.bounds.size * 0.5f) - this.renderer.sprite.pivot;
    this.collider = Recycler.Get(new Vector3(), (Vector2)this.renderer.sprite.bounds.size, offset, null, this.gameObject.transform, TILE_LAYER[World.C]);
    map.colliderTileLookup[this.collider] = this;
  }

  /// <summary>
  /// Builds a one-way platform 16 wide and 2 high at y 7, the top edge of a 16-high cell, from an
  /// effector that collides with the world's player mask. The physics layer depends on the rotated
  /// facing and on whether the tile is a flap. A flap also gets a trigger detector, whose exit
  /// callback is UpdateFlap.
  /// </summary>
  public virtual void AddPlatform(Dir d, bool flap) {
    int index = 0;

    this.effectorDir = this.world == World.A ? Dir.UP : Dir.DOWN;
    // A negative amount rotates toward higher bits. For example, world A with chunk.rot 1 turns UP
    // (1) into RIGHT (2), and world B with rot 1 turns DOWN (4) into LEFT (8).
    this.effectorDir = (Tile.Dir)RotateBits((int)this.effectorDir, -chunk.rot, (int)Tile.ALL_DIRS, 4);

    // An upward facing uses the flap-up layer in A and the flap-down layer in B; a downward facing
    // is the reverse. Non-flap platforms always use the world's ledge layer.
    switch (this.effectorDir) {
      case Dir.UP:
        switch (this.world) {
          case World.A:
            index = flap ? FLAP_UP_LAYER[this.world] : LEDGE_LAYER[this.world];
            break;
          case World.B:
            index = flap ? FLAP_DOWN_LAYER[this.world] : LEDGE_LAYER[this.world];
            break;
        }
        break;

      case Dir.DOWN:
        switch (this.world) {
          case World.A:
            index = flap ? FLAP_DOWN_LAYER[this.world] : LEDGE_LAYER[this.world];
            break;
          case World.B:
            index = flap ? FLAP_UP_LAYER[this.world] : LEDGE_LAYER[this.world];
            break;
        }
        break;

      // RIGHT and LEFT facings always use the ledge layer, even for flaps.
      default:
        index = LEDGE_LAYER[this.world];
        break;
    }

    this.effector = Recycler.Get(new Vector3(), new Vector2(16, 2), new Vector2(0, 7), Tile.PLAYER_MASK[this.world], null, this.gameObject.transform, index);
    this.collider = this.effector.gameObject.GetComponent<BoxCollider2D>();
    map.colliderTileLookup[this.collider] = this;

    // World B effectors are turned to point down, matching the B platform direction.
    if (this.world == World.B) {
      this.effector.transform.localRotation = Lib.rotDown.localRotation;
    }

    if (flap) {
      // The sensor is 14 by 8, centred 4 below the tile in world A and 4 above it in world B,
      // because WORLD_SCALE is 1 and -1.
      BoxCollider2D detector = Recycler.Get(new Vector3(), new Vector2(14, 8), new Vector2(0, -4 * WORLD_SCALE[this.world]), "sensor", this.gameObject.transform, Tile.detectorIndex);
      map.colliderTileLookup[detector] = this;
      // When a collider leaves the detector, UpdateFlap decides whether the flap animation plays.
      map.AddColliderExit(detector, UpdateFlap);
      detector.isTrigger = true;

      if (this.colliders == null) {
        this.colliders = new List<Collider2D>();
      }
      this.colliders.Add(detector);

      this.anim = map.AddAnim(this.renderer, Lib.inst.flapScenes, "idle" + this.world, false, 0, true);
    }
  }

  public virtual void AddOffset(Vector3 offset) {
    Vector3 vec = transform.localPosition;
    vec += offset;
    transform.localPosition = vec;
  }

  /// <summary>
  /// Moves only the root GameObject onto the world's tile layer; child colliders keep their layers.
  /// </summary>
  public virtual void SetWorld(World w) {
    world = w;
    SetLayer(this.gameObject, TILE_LAYER[world]);
  }

  public virtual void SetLayer(GameObject obj, int layer) {
    obj.layer = layer;
  }

  /// <summary>
  /// Places the tile at its absolute pos with the chunk rotation and flip; specialCasePosition is
  /// checked against the full name.
  /// </summary>
  public virtual void SetGfxToTile() {
    Tile.PutAtTile(this.name, this.transform, this.pos.x, this.pos.y, this.rotation, this.flippedX);
  }

  /// <summary>
  /// Rounds the pixel coordinates and negates y, then adds PIX_FIX and tileFoot. For example, v =
  /// (31.6, 40.2) gives objPos (32, -40) and a final position of (40.05, -55.95).
  /// </summary>
  public virtual void SetPos(Vector3 v) {
    objPos.x = Mathf.Round(v.x);
    objPos.y = Mathf.Round(-v.y);
    this.transform.localPosition = objPos + Tile.PIX_FIX + Tile.tileFoot;
  }

  /// <summary>
  /// The tile goes to the cell centre from ScreenVec, takes the given rotation, and is flipped
  /// about y if needed. Names in specialCasePosition are then moved by their offset, turned the
  /// same way as the tile.
  /// </summary>
  public static void PutAtTile(string name, Transform transform, int x, int y, Quaternion rotation, bool flippedX) {
    transform.localPosition = Tile.ScreenVec(x, y);

    transform.localRotation = rotation;
    if (flippedX) {
      transform.localRotation *= Tile.FLIPPEDX;
    }

    if (specialCasePosition.ContainsKey(name)) {
      Vector3 offset = specialCasePosition[name];
      if (flippedX) {
        // Flipping about y mirrors x, so (8, -8) becomes (-8, -8).
        offset = Tile.FLIPPEDX * offset;
      }

      // e.g. with ROT[2], a half turn, an offset of (8, -8) becomes (-8, 8).
      offset = rotation * offset;
      // The y flip can leave a tiny z component from rounding; zeroing it keeps the tile on its
      // drawing plane.
      offset.z = 0;
      transform.localPosition += offset;
    }
  }

  public virtual void Reset() {
  }

  /// <summary>
  /// Reads the last character of id; ids ending in anything other than 'A' or 'B' leave world
  /// unchanged.
  /// </summary>
  public void SetWorldById() {
    char worldChar = this.id[this.id.Length - 1];
    switch (worldChar) {
      case 'A':
        this.world = Tile.World.A;
        break;
      case 'B':
        this.world = Tile.World.B;
        break;
    }
  }

  public virtual void SetSpriteDir(Dir oldDir = Dir.NONE, Dir newDir = Dir.NONE) {
    // do nothing.
  }

  /// <summary>
  /// Delegates to Kill with the same pool flag.
  /// </summary>
  public virtual void GarbageCollect(bool pool = true) {
    this.Kill(pool);
  }

  /// <summary>
  /// Undoes everything the constructor and GetSprite registered: the chunk lookup entry, the map's
  /// collider callbacks and lookups, animations and allTiles. With pool true, colliders and
  /// renderers go back to the Recycler; with pool false, the GameObject is destroyed.
  /// </summary>
  public virtual void Kill(bool pool = true) {
    if (killed) {
      Debug.Log("killed already:" + this.renderer.name);
    }
    active = false;

    // Removes whatever tile is stored for this cell in chunk.tileLookup.
    if (chunk.tileLookup.ContainsKey(this.chunkPos)) {
      chunk.tileLookup.Remove(this.chunkPos);
    }

    if (this.effector != null) {
      if (pool) {
        Recycler.Put(this.effector);
      }
      // The effector's collider was returned to the pool with the effector, so clearing it here
      // keeps the block below from pooling it a second time.
      map.colliderTileLookup.Remove(this.collider);
      this.collider = null;
    }
    
    // Every map callback for the collider is removed before the collider is pooled, so a reused
    // collider carries no handlers from this tile.
    if (this.collider != null) {
      if (map.colliderEnters.ContainsKey(this.collider)) {
        map.RemoveColliderEnter(this.collider);
      }

      if (map.colliderExits.ContainsKey(this.collider)) {
        map.RemoveColliderExit(this.collider);
      }

      if (map.collisionEnters.ContainsKey(this.collider)) {
        map.RemoveCollisionEnter(this.collider);
      }

      if (map.colliderStays.ContainsKey(this.collider)) {
        map.RemoveColliderStay(this.collider);
      }
      
      if (map.colliderTileLookup.ContainsKey(this.collider)) {
        map.colliderTileLookup.Remove(this.collider);
      }

      if (pool) {
        Recycler.Put(this.collider);
      }
    }

    // Extra colliders, such as a flap's detector, are unregistered the same way and pooled when
    // pool is true.
    if (this.colliders != null) {
      for (int i = 0; i < this.colliders.Count; i++) {

        Collider2D collider = this.colliders[i];
        if (map.colliderTileLookup.ContainsKey(collider)) {
          map.colliderTileLookup.Remove(collider);
        }

        if (map.colliderEnters.ContainsKey(collider)) {
          map.RemoveColliderEnter(collider);
        }

        if (map.colliderExits.ContainsKey(collider)) {
          map.RemoveColliderExit(collider);
        }

        if (map.collisionEnters.ContainsKey(collider)) {
          map.RemoveCollisionEnter(collider);
        }

        if (map.colliderStays.ContainsKey(collider)) {
          map.RemoveColliderStay(collider);
        }

        if (pool) {
          Recycler.Put(collider);
        }
      }
    }

    // The animation is only marked inactive; no code here removes it from any map list.
    if (anim != null){
        anim.active = false;
    }

    if (pool) {
      if (this.renderer != null) {
        Recycler.Put(this.renderer, this.renderer.transform);
      }

      if (this.renderers != null) {
        for (int i = 0; i < this.renderers.Count; i++) {
          // Extra renderers are pooled with a null parent, unlike the main renderer, which passes
          // its own transform.
          Recycler.Put(this.renderers[i], null);
        }
      }

    }
    // Overwriting id means later lookups by id, for example in GetSprite cases, no longer match
    // this tile.
    this.id = "dead";
    map.allTiles.Remove(this);

    killed = true;
    // Without pooling, the GameObject itself is destroyed.
    if (!pool) {
      GameObject.Destroy(gameObject);
    }
  }

  /// <summary>
  /// The new tile goes through CreateTile, so name aliases, subclasses and null results apply as
  /// usual.
  /// </summary>
  public virtual void Spawn(string name) {
    // Auto spawn onto the same chunk and position:
    Tile.CreateTile(name, this.chunkPos, "tile", this.chunk);
  }

  // Used by the editor code for a 1 frame display of something
  // that might need signaling.
  public virtual void DebugDraw(bool permanent = false) {
    // Draws a 16-pixel square for the tile's absolute pos, using positive y of (pos.y + 1) * 16.
    Rect r = new Rect(pos.x * 16, ((pos.y + 1) * 16), 16, 16);
    VectorLayer.Rectangle(r, Color.green, 0.5f, permanent);
  }

  // Expand an existing tile. RIGHT only for now!
  public void Expand(int total) {
    // Starts from this tile's cell in the chunk, not from its absolute pos.
    Pos p = this.chunkPos;

    // Each new tile is placed one cell further right in the chunk.
    while (total-- > 0) {
      p = p.Dir(Dir.RIGHT);
      // The empty name gives each copy the blank sprite in GetSprite; copying id and idN
      // afterwards does not change that sprite. Each copy also replaces any existing
      // chunk.tileLookup entry for its cell.
      Tile newTile = new Tile(string.Empty, p, "tile", this.chunk);
      newTile.idN = this.idN;
      newTile.id = this.id;
      newTile.prop = this.prop;
    }
  }

  /// <summary>
  /// Plays "flapA" or "flapB" once and queues the "flap-door" sound.
  /// </summary>
  public void FlapTrigger() {
    this.anim.SetScene("flap" + this.world, false);
    SoundManager.QueueSound("flap-door");
  }

  /// <summary>
  /// Runs when a collider leaves the detector, but it looks only at gc.player, so a player must
  /// exist. The flap fires when the player ends up on the effectorDir side of the tile; for UP, the
  /// player's y must be above the tile's y. RIGHT and LEFT compare x instead.
  /// </summary>
  public void UpdateFlap(Collider2D c) {
    switch (this.effectorDir) {
      case Dir.UP:
        if (gc.player.transform.localPosition.y > this.transform.localPosition.y) {
          this.FlapTrigger(); 
        }
        
        break;

      case Dir.RIGHT:
        if (gc.player.transform.localPosition.x > this.transform.localPosition.x) {
          this.FlapTrigger(); 
        }

        break;

      case Dir.DOWN:
        if (gc.player.transform.localPosition.y < this.transform.localPosition.y) {
          this.FlapTrigger(); 
        }

        break;

      case Dir.LEFT:
        if (gc.player.transform.localPosition.x < this.transform.localPosition.x) {
          this.FlapTrigger(); 
        }
        break;
    }

  }

  public virtual void ApplyPower(bool power) {
    /// Implement in sub classes.
  }

  public virtual void CheckCovered() {
    /// Implement in sub classes.
  }

  public virtual void Death() {
    /// Implement in sub classes.
  }

  public virtual string IdString() {
    return this.id;
  }

  public virtual string ChunkString() {
    // Joins the chunk name, the chunkPos text and the full name.
    return this.chunk.name + this.chunkPos + this.name;
  }

  public override string ToString() {
    return "(" + this.pos.x + "," + this.pos.y + ") id: " + this.id;
  }

  /// <summary>
  /// Straight-line distance in pixels converted to tiles and rounded, so a tile 24 pixels away
  /// counts as 2 tiles.
  /// </summary>
  public virtual int TileDist(Vector3 v) {
    // Map.INV_SCALE (1/16) turns pixels into tiles; the result is rounded to whole tiles.
    return Mathf.RoundToInt(Vector3.Distance(v, this.transform.localPosition) * Map.INV_SCALE);
  }

  public virtual int TileDistToPlayer() {
    return Mathf.RoundToInt(Vector3.Distance(this.transform.localPosition, gc.player.transform.localPosition) * Map.INV_SCALE);
  }

  /// <summary>
  /// Grid (Manhattan) distance between absolute positions, e.g. (2, 3) to (5, 1) gives 3 + 2 = 5.
  /// </summary>
  public virtual int DistTo(Tile t) {
    return Mathf.Abs(t.pos.x - this.pos.x) + Mathf.Abs(t.pos.y - this.pos.y);
  }

  public virtual void SwitchState(bool state) {
    /// implement in subclass
  }

  /// <summary>
  /// Chunk name plus cell, so two switches get the same id only if their chunks share a name and a
  /// cell.
  /// </summary>
  public virtual string SwitchId() {
    return this.chunk.name + this.chunkPos;
  }

  // Pos -> Vec
  public static Vector3 ScreenVec(int x, int y) {
    // Returns the cell centre: column x moves right and row y moves down, because y is negated.
    // For example, cell (2, 1) maps to (2.5, -1.5) times Map.SCALE, plus PIX_FIX and
    // Map.physOffset.
    return new Vector3((x + 0.5f) * Map.SCALE, -(y + 0.5f) * Map.SCALE)
            + Tile.PIX_FIX + Map.physOffset;
  }

  public static Vector3 ScreenVec(Pos p) {
    return new Vector3((p.x + 0.5f) * Map.SCALE, -(p.y + 0.5f) * Map.SCALE)
            + Tile.PIX_FIX + Map.physOffset;
  }

  /// <summary>
  /// Same as the overloads above, with a fractional offset in tiles added before scaling; positive
  /// y moves down.
  /// </summary>
  public static Vector3 ScreenVec(Pos p, float x, float y) {
    return new Vector3((p.x + 0.5f + x) * Map.SCALE, -(p.y + 0.5f + y) * Map.SCALE)
            + Tile.PIX_FIX + Map.physOffset;
  }

  /// <summary>
  /// Moves value along one direction in screen space, with UP being +y. NONE and combined
  /// directions return the zero vector.
  /// </summary>
  public static Vector3 DirOffset(Dir dir, float value) {
    Vector3 offset = new Vector3();
    switch (dir) {
      case Dir.UP:
        offset.y += value;
        break;
      case Dir.RIGHT:
        offset.x += value;
        break;
      case Dir.DOWN:
        offset.y -= value;
        break;
      case Dir.LEFT:
        offset.x -= value;
        break;
    }

    return offset;
  }

  /// <summary>
  /// Subtracts interval while value is above limit and returns the last value before it dropped to
  /// limit or below. For example, 10 with interval 3 and limit 2 steps 10, 7, 4, 1 and returns 4. A
  /// value already at or below limit comes back unchanged. interval must be positive, or the loop
  /// never ends.
  /// </summary>
  public static float NibbleDist(float value, float interval, float limit) {
    float last = value;
    while (value > limit) {
      last = value;
      value -= interval;
    }

    return last;
  }


  /// <summary>
  /// Covers a 16-pixel cell in y-up coordinates, shrunk by PIX_FIX on every side. For example, cell
  /// (0, 0) gives x 0.05, y -15.95, width 15.9 and height 15.9.
  /// </summary>
  public static Rect RectAtTile(int x, int y) {
    return new Rect(
            (x * 16) + Tile.PIX_FIX.x,
            ((-1 - y) * 16) + Tile.PIX_FIX.y,
            16 - Tile.PIX_FIX.x * 2,
            16 - Tile.PIX_FIX.y * 2);
  }

  // Vector -> Pos
  public static Pos PosVec(Vector3 v) {
    // Inverse of ScreenVec. Flooring absorbs the half-cell centring and PIX_FIX, so ScreenVec(2,
    // 1) maps back to cell (2, 1).
    v.x -= Map.physOffset.x;
    v.y -= Map.physOffset.y;
    return new Pos() { x = Mathf.FloorToInt(v.x * Map.INV_SCALE), y = Mathf.FloorToInt(-v.y * Map.INV_SCALE) };
  }

  /// <summary>
  /// Must run before the first Tile is constructed, because the constructor indexes ROT. ROT[1] is
  /// -90 degrees about z, ROT[2] is 180 and ROT[3] is +90.
  /// </summary>
  public static void InitRotationConstants() {
    Vector3 euler = new Vector3();
    ROT = new Quaternion[] { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
    FLIPPEDX = Quaternion.identity;
    euler.y = -180;
    FLIPPEDX.eulerAngles = euler;
    FLIPPEDY = Quaternion.identity;
    // euler.y is still -180 here, so FLIPPEDY is built from (0, -180, -180); y is reset to 0
    // before the ROT entries.
    euler.z = -180;
    FLIPPEDY.eulerAngles = euler;
    euler.y = 0;
    euler.z = -90;
    ROT[1].eulerAngles = euler;
    euler.z = 180;
    ROT[2].eulerAngles = euler;
    euler.z = 90;
    ROT[3].eulerAngles = euler;

    DIR_TO_ROT = new Dictionary<Dir, Quaternion>(){
      { Dir.UP, ROT[0] },
      { Dir.RIGHT, ROT[1] },
      { Dir.DOWN, ROT[2] },
      { Dir.LEFT, ROT[3] },
      { Dir.NONE, ROT[0] }
    };

    // Order matters in quaternion products: the result is ROT[2] * FLIPPEDY, then multiplied by
    // FLIPPEDX.
    B_ROT = ROT[2] * FLIPPEDY * FLIPPEDX;
  }

  /// <summary>
  /// Returns the same letters that World's ToString gives for A, B and C; NONE and combined values
  /// return an empty string.
  /// </summary>
  public static string WorldString(World w) {
    switch (w) {
      case World.A:
        return "A";
      case World.B:
        return "B";
      case World.C:
        return "C";
      default:
        return string.Empty;
    }
  }

  /// <summary>
  /// Must run before any collider is built. Each mask in lib is expected to hold one layer bit,
  /// which LogBase2 turns into a layer index; for example, a mask value of 256 gives layer 8.
  /// </summary>
  public static void SetupWorldsAndMasking(Lib lib) {
    Tile.tileAIndex = Tile.LogBase2(lib.tileAMask.value);
    Tile.tileBIndex = Tile.LogBase2(lib.tileBMask.value);
    Tile.tileCIndex = Tile.LogBase2(lib.tileCMask.value);
    Tile.flapUpAIndex = Tile.LogBase2(lib.flapUpAMask.value);
    Tile.flapUpBIndex = Tile.LogBase2(lib.flapUpBMask.value);
    Tile.flapDownAIndex = Tile.LogBase2(lib.flapDownAMask.value);
    Tile.flapDownBIndex = Tile.LogBase2(lib.flapDownBMask.value);
    Tile.floorAIndex = Tile.LogBase2(lib.floorAMask.value);
    Tile.floorBIndex = Tile.LogBase2(lib.floorBMask.value);
    Tile.ledgeAIndex = Tile.LogBase2(lib.ledgeAMask.value);
    Tile.ledgeBIndex = Tile.LogBase2(lib.ledgeBMask.value);
    Tile.playerAIndex = Tile.LogBase2(lib.playerAMask.value);
    Tile.playerBIndex = Tile.LogBase2(lib.playerBMask.value);
    Tile.detectorIndex = LayerMask.NameToLayer("detector");
    Tile.playerSwapIndex = LayerMask.NameToLayer("playerSwap");

    // LayerMask converts implicitly to int, so these tables hold the raw mask bits, while the
    // *_LAYER tables below hold indices.
    Tile.TILE_MASK = new Dictionary<World, int>() {
      { World.A, lib.tileAMask }, { World.B, lib.tileBMask }, { World.C, lib.tileCMask }
    };

    Tile.SWAP_BLOCK_MASK = new Dictionary<World, int>() {
      { World.A, lib.swapBlockAMask }, { World.B, lib.swapBlockBMask }
    };

    Tile.FLOOR_MASK = new Dictionary<World, int>() {
      { World.A, lib.floorAMask }, { World.B, lib.floorBMask }
    };
    Tile.LEDGE_MASK = new Dictionary<World, int>() {
      { World.A, lib.ledgeAMask }, { World.B, lib.ledgeBMask }
    };
    Tile.PLAYER_MASK = new Dictionary<World, int>() {
      { World.A, lib.playerAMask }, { World.B, lib.playerBMask }
    };
    Tile.BUMP_MASK = new Dictionary<World, int>() {
      { World.A, lib.bumpAMask }, { World.B, lib.bumpBMask }
    };
    Tile.TILE_LEDGE_FLOOR_MASK = new Dictionary<World, int>() {
      { World.A, lib.tileLedgeFloorAMask }, { World.B, lib.tileLedgeFloorBMask }
    };

    Tile.TILE_LAYER = new Dictionary<World, int>() {
        { World.A, Tile.tileAIndex }, { World.B, Tile.tileBIndex }, { World.C, Tile.tileCIndex }
    };
    Tile.PLAYER_LAYER = new Dictionary<World, int>() {
        { World.A, Tile.playerAIndex }, { World.B, Tile.playerBIndex }
    };
    Tile.FLOOR_LAYER = new Dictionary<World, int>() {
        { World.A, Tile.floorAIndex }, { World.B, Tile.floorBIndex }
    };
    Tile.LEDGE_LAYER = new Dictionary<World, int>() {
        { World.A, Tile.ledgeAIndex }, { World.B, Tile.ledgeBIndex }
    };
    Tile.FLAP_UP_LAYER = new Dictionary<World, int>() {
        { World.A, Tile.flapUpAIndex }, { World.B, Tile.flapUpBIndex }
    };
    Tile.FLAP_DOWN_LAYER = new Dictionary<World, int>() {
        { World.A, Tile.flapDownAIndex }, { World.B, Tile.flapDownBIndex }
    };
    // World B is the vertically mirrored world: the scale is -1 and casts point up instead of
    // down.
    WORLD_SCALE = new Dictionary<World, float>() { { World.A, 1 }, { World.B, -1 } };
    CAST_DIR = new Dictionary<World, Vector2>() { { World.A, Vector3.down }, { World.B, Vector3.up } };

    FLIP_WORLD = new Dictionary<World, World>() { 
      { World.A, World.B }, { World.B, World.A }, { World.C, World.C }
    };
  }

  // Useful utils.
  // Straight from:
  // http://www-graphics.stanford.edu/~seander/bithacks.html#IntegerLogDeBruijn
  public static int LogBase2(int n) {
    // These shifts copy the highest set bit into every lower bit. The multiply-and-shift then
    // indexes the table and gives that bit's position. For example, 0b1000 becomes 0b1111, and the
    // result is 3.
    n |= n >> 1;
    n |= n >> 2;
    n |= n >> 4;
    n |= n >> 8;
    n |= n >> 16;
    return (int)MultiplyDeBruijnBitPosition[(uint)(n * 0x07C4ACDDU) >> 27];
  }

  // Rotating bits
  // https://en.wikipedia.org/wiki/Circular_shift
  public static int RotateBits(int n, int amount, int rangeMask, int rangeMaskWidth) {
    // Only the bits inside rangeMask rotate, and bits outside it are kept as they were. For
    // example, RotateBits(1, 1, 15, 4) rotates right: 1 >> 1 is 0, 1 << 3 is 8, so the result is 8
    // (LEFT).
    int preserve = n & ~rangeMask;
    n &= rangeMask;
    if (amount != 0) {
      // Amounts at or above the width wrap, so an amount of 5 with width 4 rotates by 1. When s is
      // 0, the shifts produce bits above the range that the final mask removes.
      int s = (amount > 0 ? amount : -amount) % rangeMaskWidth;
      if (amount < 0) {
        // Rotate left
        n = (n << s) | (n >> (rangeMaskWidth - s));
      }
      else if (amount > 0) {
        // Rotate right
        n = (n >> s) | (n << (rangeMaskWidth - s));
      }
    }

    // Bits that moved out of the range are masked off before the preserved outside bits are added
    // back.
    return (n & rangeMask) | preserve;
  }
}
