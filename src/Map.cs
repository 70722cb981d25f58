/*
 * Holds the running level in two layers. Static chunk data, built once by PreprocessChunks, lays
 * the chunks end to end. A per-session Map streams columns of tiles ("strips") in and out around
 * the camera. ChunkCheck keeps the strips for the columns strictly between leftX and rightX,
 * asking chunks for new strips and garbage-collecting tiles that leave. Tiles register collider
 * callbacks, area triggers and switch state here. Column lookups start their search at chunkLook.
 * The constructor needs gc set, and its ChunkCheck reads width and chunkList, which
 * PreprocessChunks fills.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class Map {

  /// <summary>
  /// World units per tile column. Multiplying by INV_SCALE and rounding up turns an x position into
  /// a column: 40 becomes 2.5, then 3.
  /// </summary>
  public const float SCALE = 16f;
  public const float INV_SCALE = 1f / SCALE;
  public const int PROTECT_PHYS_TILES = 50;
  /// <summary>
  /// 50 columns times 16 gives 800 world units.
  /// </summary>
  public const float PROTECT_PHYS_DIST = PROTECT_PHYS_TILES * SCALE;
  /// <summary>
  /// Returned by GetFloorY when no chunk covers the column.
  /// </summary>
  public const int NO_FLOOR = int.MinValue;
  /// <summary>
  /// Half-width of the streaming window, in columns, on each side of the camera column.
  /// </summary>
  public const int LOOK_TILES = 32;
  public const int CHECKPOINT_COST = 10;

  public static GameController gc;

  public static Pos playerStart;

  public static Vector3 camStart;

  public static string name;

  public List<Actor> actors;

  public List<Anim> anims;
  public List<Anim> floorAnims;

  public Dictionary<Pos, List<AreaTrigger>> areaTriggers;

  public List<Tile> allTiles;

  /// <summary>
  /// One list of tiles per column, ordered left to right. First holds column leftX + 1 and Last
  /// holds column rightX - 1.
  /// </summary>
  public LinkedList<List<Tile>> strips;
  public int stripCount;

  public List<Tile> floorsA;
  public List<Tile> floorsB;

  // Bad way of doing Tiles.Dir.LEFT, RIGHT, NONE
  public Tile.Dir stripSide;

  public Dictionary<string, bool> switchSettings;


  // Limit of Strips made, not an unloading boundary

  public int leftX;
  public int rightX;

  public static int width;
  public static int height;
  public static int totalGems;

  public static int totalCheckpointCosts;

  public static bool firstPlay = true;

  /// <summary>
  /// Ordered as in the chunk-list text. After layout, each chunk's index equals its position in the
  /// list.
  /// </summary>
  public static List<Chunk> chunkList = new List<Chunk>();

  public int birdSfxTriggerCount;

  // Chunk Variables
  public int chunkLook;

  /// <summary>
  /// Accumulated by ProtectPhys and subtracted from the camera position to get map coordinates.
  /// </summary>
  public static Vector3 physOffset;

  public List<Shame> shameList;

  public Dictionary<Collider2D, Tile> colliderTileLookup;

  /// <summary>
  /// Each collider has at most one callback per table; a second Add for the same collider replaces
  /// the first.
  /// </summary>
  public Dictionary<Collider2D, PassCollider> colliderEnters;
  public Dictionary<Collider2D, PassCollider> colliderExits;
  public Dictionary<Collider2D, PassCollider> colliderStays;

  public Dictionary<Collider2D, PassCollision> collisionEnters;

  public static List<XmlDocument> xmls;
  public static List<TextAsset> texts;
  public static XmlDocument testXml;
  public static Chunk testChunk;
  
  public static Dictionary<string, Chunk> chunks;
  public static Dictionary<string, int> checkpointCosts;

  public delegate void AreaTrigger(Tile t);
  public delegate void PassCollider(Collider2D c);
  public delegate void PassCollision(Collision2D c);

  /// <summary>
  /// Pointing the static map fields at this instance must come before ChunkCheck builds tiles.
  /// </summary>
  public Map() {

    Tile.map = this;
    Chunk.map = this;
    PlayerStats.map = this;

    gc.player = null;

    actors = new List<Actor>();
    anims = new List<Anim>();
    floorAnims = new List<Anim>();

    areaTriggers = new Dictionary<Pos, List<AreaTrigger>>();

    allTiles = new List<Tile>();

    strips = new LinkedList<List<Tile>>();

    colliderEnters = new Dictionary<Collider2D, PassCollider>();
    colliderExits = new Dictionary<Collider2D, PassCollider>();
    colliderStays = new Dictionary<Collider2D, PassCollider>();

    collisionEnters = new Dictionary<Collider2D, PassCollision>();

    colliderTileLookup = new Dictionary<Collider2D, Tile>();

    shameList = new List<Shame>();

    switchSettings = new Dictionary<string, bool>();

    rightX = 0;
    leftX = -1;
    // Seeds an empty window at the checkpoint column. For example, checkpoint x 5 in a chunk at x
    // 120 gives rightX 125 and leftX 124.
    if (Player.checkpointChunk != null) {
      Chunk c = Player.checkpointChunk;
      rightX = c.checkpoint.x + c.GetPos().x;
      leftX = rightX - 1;
    }

    floorsA = new List<Tile>();
    floorsB = new List<Tile>();

    ChunkCheck();

    stripCount = 0;

    // gc.player was cleared above, so if nothing built during ChunkCheck has set it, the noPlayer
    // UI is shown.
    if (gc.player == null) {
      gc.gameUI.noPlayer.SetActive(true);
    }
  }

  public static int SCREEN_STRIPS = 0;
  public static int CHECKPOINT_BUFFER = 0;

  public static void PreprocessChunks() {
    xmls = new List<XmlDocument>();
    texts = new List<TextAsset>();
    chunks = new Dictionary<string, Chunk>();
    chunkList = new List<Chunk>();
    checkpointCosts = new Dictionary<string, int>();

    XmlDocument xml = new XmlDocument();
    TextAsset text = null;

    bool loaded = GameController.editor;

    // The number of columns one camera width spans, rounded up.
    SCREEN_STRIPS = Mathf.CeilToInt( CameraControl.WIDTH * INV_SCALE );
    CHECKPOINT_BUFFER = SCREEN_STRIPS;

    totalGems = 0;

    int cost = 0;
    int prevCost = 0;

    // This path reads every .xml file in the levels folder beside the data path and keys each
    // chunk by its file name minus the extension. Each WWW is polled until it is done, so loading
    // blocks.
    if (GameController.inst != null &&  GameController.inst.chunkListTest) {
      string path = Application.dataPath + "/../levels/";
      string wwwPath = "file://" + path;
      Debug.Log( Application.dataPath );

      DirectoryInfo d = new DirectoryInfo(path);
      FileInfo[] fileInfos = d.GetFiles();
      foreach (FileInfo fi in fileInfos) {
        if (fi.Name.ToLower().Substring(fi.Name.Length - 4) == ".xml") {
          string name = fi.Name.Substring(0, fi.Name.Length - 4);
          WWW www = new WWW(wwwPath + fi.Name);
          while (!www.isDone) {

          }

          if(www.error == null) {
            // One XmlDocument is reused for every file; each Chunk is built from it before the
            // next LoadXml.
            xml.LoadXml(www.text);
            Chunk ch = new Chunk(name, xml);
            chunks[name] = ch;
          }

        }
      }

      WWW chunkListWWW = new WWW(wwwPath + "chunk-list.txt");
      while (!chunkListWWW.isDone) {

      }

      if (chunkListWWW.error == null) {
        string[] lines = chunkListWWW.text.Split('\n');
        for (int l = 0; l < lines.Length; l++) {
          string line = lines[l].Trim();
          // A line "name+N" sets a cost that is added to the next listed chunk. For lines "a+3",
          // "b", "c": a gets 0, b gets 3 and c gets 0.
          if (line.IndexOf("+") > -1) {
            string numStr = line.Substring(line.IndexOf("+")+1);
            cost = int.Parse(numStr);
            line = line.Substring(0, line.IndexOf("+"));
          } else {
            cost = 0;
          }
          if (chunks.ContainsKey(line)) {
            Chunk ch = chunks[line];
            // Provisional; the layout loop below assigns the index again.
            ch.index = chunkList.Count;
            ch.checkpointCost += prevCost;
            totalGems += ch.gemsTotal;
            chunkList.Add(ch);
          } else {
            Debug.Log("COULD NOT LOAD: " + line);
          }
          // prevCost carries the previous line's cost forward; a line without "+" passes 0 to the
          // next chunk.
          prevCost = cost;
        }
      }
      Checkpoint.UnlockAt(0);
    } else {
      // loaded starts as GameController.editor. It only stays true on a Windows player whose
      // test.xml loads; otherwise the Resources test level is parsed into xml.
      if (Application.platform == RuntimePlatform.WindowsPlayer) {
        string path = "file://" + Application.dataPath + "/../levels/test.xml";
        WWW www = new WWW(path);

        while (!www.isDone) {

        }

        if(www.error == null) {
          xml.LoadXml(www.text);
        } else {
          loaded = false;
        }
      } else {
        loaded = false;
      }

      if (!loaded) {
        Debug.Log( "editor load failed, default to internal" );
        if (text == null) {
          Debug.Log( "loaded test level" );
          text = (TextAsset)Resources.Load("Levels/test", typeof(TextAsset));
        } else {
          Debug.Log( "loaded game level: " + text.name );
        }
        xml.LoadXml(text.text);
      }

      // In debugging the single chunk "test0" becomes the whole list, and GetChunkAt returns it
      // directly. Otherwise every TextAsset under Levels/chunks is parsed, and chunk-list orders
      // them as in the file branch.
      if (GameController.inst != null && GameController.inst.debugging) {
        Chunk ch = new Chunk("test0", xml);
        chunks["test0"] = ch;
        testChunk = ch;
        chunkList = new List<Chunk>{testChunk};
      } else {
        TextAsset[] chunkAssets = Resources.LoadAll<TextAsset>("Levels/chunks");
        foreach (TextAsset asset in chunkAssets) {
          xml.LoadXml(asset.text);
          Chunk ch = new Chunk(asset.name, xml);
          chunks[asset.name] = ch;
        }
      }

      if (GameController.inst == null || !GameController.inst.debugging) {
        TextAsset chunkListText = Resources.Load<TextAsset>("Levels/chunk-list");
        string[] lines = chunkListText.text.Split('\n');
        for (int l = 0; l < lines.Length; l++) {
          string line = lines[l].Trim();
          if (line.IndexOf("+") > -1) {
            string numStr = line.Substring(line.IndexOf("+")+1);
            cost = int.Parse(numStr);
            line = line.Substring(0, line.IndexOf("+"));
          } else {
            cost = 0;
          }
          if (chunks.ContainsKey(line)) {
            Chunk ch = chunks[line];
            ch.index = Map.chunkList.Count;
            ch.checkpointCost += prevCost;
            totalGems += ch.gemsTotal;
            Map.chunkList.Add(ch);
          } else {
            Debug.Log( "COULD NOT LOAD: " + line );
          }
          prevCost = cost;
        }
        Checkpoint.UnlockAt(0);
      }
    }
    
    // Chunks are placed left to right, each x being the sum of the earlier widths. Each y is
    // shifted so its leftMost floor lines up with where the previous chunk's floor ended. Example:
    // a first chunk with leftMost.y 2 and rightMost.y 5 gets y -2 and tempHeight 3. A next chunk
    // with leftMost.y 1 gets y 2, so its left floor is at 3, matching the first chunk's right
    // floor of 5 - 2.
    int tempHeight = 0;
    width = 0;
    for (int n = 0; n < chunkList.Count; n++) {
      Chunk ch = chunkList[n];
      ch.x = width;
      ch.y = tempHeight - ch.leftMost.y;
      tempHeight += ch.rightMost.y - ch.leftMost.y;
      ch.index = n;
      width += ch.width;
    }
  }

  /// <summary>
  /// Scans every chunk starting at chunkLook, stepping by searchDir and wrapping around the list,
  /// then caches the hit in chunkLook. With 3 chunks, chunkLook 0 and searchDir -1, the order is 0,
  /// 2, 1. Returns null if no chunk covers x.
  /// </summary>
  public Chunk GetChunkAt(int x, int searchDir) {
    if (gc.debugging && !gc.chunkListTest) {
      return testChunk;
    }
    for (int c = 0; c < chunkList.Count; c++) {
      int ind = chunkLook + c * searchDir;
      if (ind < 0) {
        ind += chunkList.Count;
      }
      if (ind >= chunkList.Count) {
        ind -= chunkList.Count;
      }
      Chunk ch = chunkList[ind];
      if (x >= ch.x && x < ch.x + ch.width) {
        chunkLook = ch.index;
        return ch;
      }
    }
    return null;
  }

  /// <summary>
  /// Uses the same forward wrapped scan without updating chunkLook. It adds the chunk's y to the
  /// chunk's local floor height for that column.
  /// </summary>
  public int GetFloorY(int x) {
    for (int c = 0; c < chunkList.Count; c++) {
      int ind = chunkLook + c;
      if (ind < 0) {
        ind += chunkList.Count;
      }
      if (ind >= chunkList.Count) {
        ind -= chunkList.Count;
      }
      Chunk ch = chunkList[ind];
      if (x >= ch.x && x < ch.x + ch.width) {
        return ch.y + ch.floorXtoY[x - ch.x];
      }
    }
    return NO_FLOOR;
  }

  /// <summary>
  /// Fills columns in one pass over the chunks starting at chunkLook; entries it does not reach
  /// stay 0.
  /// </summary>
  public int[] GetFloorY(int x, int length) {
    int[] outputY = new int[length];

    int i = 0;
    while (i < length) {
      for (int c = 0; c < chunkList.Count; c++) {
        int ind = chunkLook + c;
        if (ind < 0) {
          ind += chunkList.Count;
        }
        if (ind >= chunkList.Count) {
          ind -= chunkList.Count;
        }
        Chunk ch = chunkList[ind];
        // Chunks are contiguous, so when x passes a chunk's right edge it lies in the next index,
        // which the scan visits next unless it has wrapped.
        while (i < length && x >= ch.x && x < ch.x + ch.width) {
          outputY[i] = ch.y + ch.floorXtoY[x - ch.x];
          i++;x++;
        }
      }
      // Exits after a single pass over the chunks.
      break;
    }
    return outputY;
  }

  /// <summary>
  /// Only x is tested, with 8 units of slack beyond the window's edge columns.
  /// </summary>
  public bool OnMap(Vector3 v) {
    Vector3 min = Tile.ScreenVec(new Pos(leftX, 0));
    Vector3 max = Tile.ScreenVec(new Pos(rightX, 0));

    return (v.x >= min.x - 8 && v.x < max.x + 8);
  }

  public void ChunkCheck() {
    int stripsMade = 0;

    Vector3 camActual = gc.camControl.cam.transform.position - physOffset;

    // Example: a camera x of 100 with zero offset gives 6.25, rounded up to 7, for a window from
    // -25 to 39.
    int camColumn = Mathf.CeilToInt(camActual.x * INV_SCALE);
    int cameraRight = camColumn + LOOK_TILES;
    int cameraLeft = camColumn - LOOK_TILES;

    // A window that no longer overlaps the built strips (a revive or a pan far away) collects them
    // and starts again at the camera column, as the constructor seeds it.
    if (cameraRight <= leftX || cameraLeft >= rightX) {
      foreach (List<Tile> strip in strips) {
        strip.ForEach(t => { if (t.active) t.GarbageCollect(); });
      }
      strips.Clear();
      rightX = camColumn;
      leftX = camColumn - 1;
    }

    // Add more pieces if necessary
    stripSide = Tile.Dir.RIGHT;

    stripsMade = 0;

    // Each of the four loops handles at most 100 strips per call. Growth to the right stops at
    // width, and growth to the left stops once leftX reaches -1, so no column below 0 is built.
    while (cameraRight > rightX && rightX < width && stripsMade++ < 100) {
      List<Tile> stripTiles = new List<Tile>();

      // Track floor
      Chunk ch = GetChunkAt(rightX, 1);
      ch.GetStrip(stripTiles, rightX - ch.x);

      strips.AddLast(stripTiles);

      rightX++;
    }

    stripsMade = 0;
    // Drops strips past the window's right edge, collecting their active tiles.
    while (cameraRight < rightX && stripsMade++ < 100) {
      List<Tile> strip = strips.Last.Value;
      strips.RemoveLast();
      strip.ForEach(t => {
        if (t.active) {
          t.GarbageCollect();
        }
      });
      rightX--;
    }

    stripSide = Tile.Dir.LEFT;
    stripsMade = 0;
    while (cameraLeft < leftX && leftX > -1 && stripsMade++ < 100) {
      List<Tile> stripTiles = new List<Tile>();

      // Track floor
      Chunk ch = GetChunkAt(leftX, -1);
      ch.GetStrip(stripTiles, leftX - ch.x);

      strips.AddFirst(stripTiles);
      leftX--;
    }

    stripsMade = 0;
    while (cameraLeft > leftX && stripsMade++ < 100) {
      List<Tile> strip = strips.First.Value;
      strips.RemoveFirst();
      strip.ForEach(t => {
        if (t.active) {
          t.GarbageCollect();
        }
      });
      leftX++;
    }

    // Walks backward so RemoveAt does not skip the entry after a removal.
    for (int i = floorAnims.Count - 1; i > -1; i--) {
      if (!floorAnims[i].active) {
        floorAnims.RemoveAt(i);
      }
    }
  }

  public void ProtectPhys(Vector3 v) {
    physOffset += v;
  }

  /// <summary>
  /// Each active anim not named "off" switches to the world's idle scene and starts on a random
  /// frame.
  /// </summary>
  public void FlipFloorAnims(Tile.World w) {
    floorAnims.ForEach(a => {
      if (a.active && a.name != "off") {
        a.SetScene("idle" + w);
        a.SetFrame(Rng.GetFloat(a.scene.frames.Length));
      }
    });
  }

  public void Reset() {
    switchSettings.Clear();
    gc.frameCount = 0;
    foreach (Chunk c in chunkList) {
      c.Reset();
    }
    // Iterates over a copy, so tiles may change allTiles during Reset without disturbing the loop.
    new List<Tile>(allTiles).ForEach( t => { t.Reset(); } );
  }

  public void AddAreaTrigger(Pos p, AreaTrigger call) {
    if (areaTriggers.ContainsKey(p)) {
      areaTriggers[p].Add(call);
    } else {
      areaTriggers[p] = new List<AreaTrigger>{call};
    }
  }

  /// <summary>
  /// A null call, or a list holding one callback, drops the whole entry for that position.
  /// </summary>
  public void RemoveAreaTrigger(Pos p, AreaTrigger call = null) {
    if (areaTriggers.ContainsKey(p)) {
      if (call == null || areaTriggers[p].Count == 1) {
        areaTriggers.Remove(p);
      } else {
        areaTriggers[p].Remove(call);
      }
    }
  }

  /// <summary>
  /// A missing key reads as false, so the first toggle stores true.
  /// </summary>
  public void ToggleSwitch(Switch s) {
    bool setting = false;
    string settingId = s.SwitchId();
    switchSettings.TryGetValue(settingId, out setting);
    setting = !setting;
    switchSettings[settingId] = setting;
  }

  /// <summary>
  /// A Switch reads its own key, which is the chunk name plus its chunk position. Any other tile is
  /// on if any connected position's switch is on; the scan stops at the first true.
  /// </summary>
  public bool GetSwitchSetting(Tile t) {
    bool setting = false;
    Chunk c = t.chunk;
    Pos p = t.chunkPos;

    if (t is Switch) {
      switchSettings.TryGetValue(c.name + p, out setting);
    } else if (c.conn.ContainsKey(p)) {
      List<Pos> connections = c.conn[p];
      for (int i = 0; i < connections.Count; i++) {
        switchSettings.TryGetValue(c.name + connections[i], out setting);
        if (setting)
          break;
      }
    }
    return setting;
  }

  /// <summary>
  /// Returns the first connected position whose tile has exactly the same runtime type, or null.
  /// </summary>
  public Tile GetConnected(Tile t) {
    Chunk c = t.chunk;
    Pos p = t.chunkPos;
    Type type = t.GetType();
    if (c.conn.ContainsKey(p)) {
      List<Pos> connections = c.conn[p];
      for (int i = 0; i < connections.Count; i++) {
        if (c.tileLookup.ContainsKey(connections[i]) && c.tileLookup[connections[i]].GetType() == type) {
          return c.tileLookup[connections[i]];
        }
      }
    }
    return null;
  }

  /// <summary>
  /// The early break means shameList is expected in ascending x order. The result is the last entry
  /// left of the player, or null if there is none.
  /// </summary>
  public Shame GetCurrentShame() {
    Shame goodShame = null;
    for (int i = 0; i < shameList.Count; i++) {
      if (shameList[i].transform.localPosition.x < gc.player.transform.localPosition.x) {
        goodShame = shameList[i];
      } else {
        break;
      }
    }
    return goodShame;
  }

  /// <summary>
  /// Reads the first tile of the first strip, so at least one strip with a tile must exist; lastX
  /// has the same need for the last strip.
  /// </summary>
  public float firstX() {
    return strips.First.Value[0].transform.localPosition.x;
  }

  public float lastX() {
    return strips.Last.Value[0].transform.localPosition.x;
  }

  public Anim AddAnim(SpriteRenderer renderer, Dictionary<string, AnimScene> scenes, 
        string sceneSet = "idle", bool destroyOnFinish = false, int delayScene = 0,
        bool noDefaultTrans = false) {
    Anim anim = new Anim(renderer, scenes, sceneSet, noDefaultTrans);
    anim.destroyOnFinish = destroyOnFinish;
    // With a delay, the renderer shows the blank sprite until the delayed scene starts.
    if (delayScene > 0) {
      renderer.sprite = Lib.inst.blank;
      anim.sceneDelay = delayScene;
    }
    anims.Add(anim);
    return anim;
  }

  public Anim TempAnim(Vector3 v, string name, Dictionary<string, AnimScene> scenes,
                string sceneSet = "idle", int delayScene = 0, float zPos = 0, string layer = "tile") {
    // Takes a pooled renderer and marks the anim destroyOnFinish.
    SpriteRenderer r = Recycler.Get(v, Lib.inst.blank, layer, name);
    return AddAnim(r, scenes, sceneSet, true, delayScene);
  }

  public Vector3 ScreenVec(Vector3 v) {
    // Negates y to turn map coordinates into screen coordinates.
    return new Vector3(v.x, -v.y, v.z);
  }

  public void AddColliderEnter(Collider2D c, PassCollider call) {
    colliderEnters[c] = call;
  }

  public void AddColliderExit(Collider2D c, PassCollider call) {
    colliderExits[c] = call;
  }

  public void AddColliderStay(Collider2D c, PassCollider call) {
    colliderStays[c] = call;
  }

  public void RemoveColliderEnter(Collider2D c) {
    colliderEnters.Remove(c);
  }
  public void RemoveColliderExit(Collider2D c) {
    colliderExits.Remove(c);
  }
  public void RemoveColliderStay(Collider2D c) {
    colliderStays.Remove(c);
  }

  public void AddCollisionEnter(Collider2D c, PassCollision call) {
    collisionEnters[c] = call;
  }

  public void RemoveCollisionEnter(Collider2D c) {
    collisionEnters.Remove(c);
  }

  public Tile.Dir CollisionSide(Collision2D c) {
    return Tile.Dir.NONE;
  }


}

//:-|
