/*
 * Builds one level chunk from XML. The constructor reads the size and end points and decodes each
 * run-length encoded layer into position-to-key dictionaries. It links connection pairs both ways,
 * then expands them transitively. CreateMirror then derives space outlines, space groups and the
 * B-world mirror floor. GetStrip later turns one column of those layers into Tile objects. Reset
 * clears run-time state (deadMap, disableMap, space group activity), and UpdateRef changes a layer
 * entry and saves it to PlayerPrefs. minY and maxY grow while layers are read and mirrored, and
 * they bound the rows GetStrip scans.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System;
using UnityEngine;

public class Chunk {
  public static GameController gc;
  public static Map map;

  public int index;
  public int minY;
  public int maxY;
  public int x;
  public int y;
  public int width;
  public int height;
  /// <summary>
  /// gemsCollected counts gems that PlayerPrefs already marks as collected when the layer is read.
  /// </summary>
  public int gemsTotal = 0, gemsCollected = 0;
  public int checkpointCost = Map.CHECKPOINT_COST;
  public string name;
  /// <summary>
  /// Position of the tile whose key contains "Player"; the last one read wins.
  /// </summary>
  public Pos checkpoint;
  public Dictionary<string, Dictionary<Pos, string>> layers;
  public Dictionary<Pos, string> paths;
  /// <summary>
  /// After the constructor, each key maps to every position reachable from it through the links,
  /// itself excluded.
  /// </summary>
  public Dictionary<Pos, List<Pos>> conn;
  public Dictionary<Pos, Tile.Dir> floorLines;
  /// <summary>
  /// Position mapped to Player.spawnCount at the time SetDead was called.
  /// </summary>
  public Dictionary<Pos, int> deadMap;
  /// <summary>
  /// Entity positions listed here are skipped by GetStrip.
  /// </summary>
  public Dictionary<Pos, bool> disableMap;
  public Dictionary<Pos, Action> areaSwitch;
  public Dictionary<Action, Action> exitAreaSwitch;

  // Lookup from any space pos => space group
  public Dictionary<Pos, SpaceGroup> spaceGroupLookup;
  public List<SpaceGroup> spaceGroups;
  /// <summary>
  /// A connected set of cells sharing one exact space key, found by flood fill, whose Space tiles
  /// are toggled together.
  /// </summary>
  public class SpaceGroup {
    public string id;
    public Tile.World world;
    public List<Pos> spaces;
    public List<Space> spaceTiles;
    public bool active, defaultActive;

    public SpaceGroup(Pos seed, string id,
      Dictionary<Pos, string> spaceLayer,
      Dictionary<Pos, SpaceGroup> lookup
    ) {
      this.id = id;
      spaces = new List<Pos>() { seed };
      spaceTiles = new List<Space>();
      // Keys containing "Off" start inactive; keys containing "B" belong to world B, all others to
      // A.
      active = defaultActive = !id.Contains("Off");
      world = id.Contains("B") ? Tile.World.B : Tile.World.A;

      // visited also holds neighbours that did not match, so each cell is tested only once.
      var visited = new Dictionary<Pos, bool> { { seed, true } };
      lookup[seed] = this;

      // BFS
      var queue = new Queue<Pos>();
      queue.Enqueue(seed);
      int dequeues = 0;
      while (queue.Count > 0) {
        var p = queue.Dequeue();
        for (int i = 0; i < Tile.DIRS.Length; i++) {
          var d = Tile.DIRS[i];
          var n = p.Dir(d);
          if (visited.ContainsKey(n))
            continue;
          visited[n] = true;
          if (spaceLayer.ContainsKey(n) && spaceLayer[n] == id) {
            spaces.Add(n);
            lookup[n] = this;
            queue.Enqueue(n);
          }
        }
        // After about 300 dequeues the fill logs, pauses the editor through Debug.Break, and keeps
        // the cells found so far.
        if (dequeues++ > 300) {
          Debug.Log("SpaceGroup broke while loop, " + queue.Count + " still in queue");
          Debug.Break();
          break;
        }
      }
    }

    public void Toggle() {
      SetActive(!active);
    }

    public void Reset() {
      // Restores the starting activity without toggling any tile and empties the tile list.
      active = defaultActive;
      spaceTiles.Clear();
    }

    public void SetActive(bool state) {
      // Does nothing when the group is already in that state, so tiles are not toggled twice.
      if (active == state) return;
      spaceTiles.ForEach(t => t.Toggle());
      active = state;
    }
  }

  public Dictionary<Pos, Tile> tileLookup;

  public Pos rightMost, leftMost;
  /// <summary>
  /// Per column, the smallest row holding Floor or Spikes; int.MaxValue means that column has no
  /// floor.
  /// </summary>
  public int[] floorXtoY;

  public bool flippedX;
  public int rot;
  public Tile.Dir dir;

  public Chunk(string name, XmlDocument xml) {
    layers = new Dictionary<string, Dictionary<Pos, string>>();
    layers["floor"] = new Dictionary<Pos, string>();
    layers["backA"] = new Dictionary<Pos, string>();
    layers["backB"] = new Dictionary<Pos, string>();
    layers["mirror"] = new Dictionary<Pos, string>();
    layers["tileA"] = new Dictionary<Pos, string>();
    layers["tileB"] = new Dictionary<Pos, string>();
    layers["entity"] = new Dictionary<Pos, string>();
    layers["area"] = new Dictionary<Pos, string>();
    layers["levelControl"] = new Dictionary<Pos, string>();
    paths = new Dictionary<Pos, string>();
    conn = new Dictionary<Pos, List<Pos>>();
    floorLines = new Dictionary<Pos, Tile.Dir>();
    deadMap = new Dictionary<Pos, int>();
    disableMap = new Dictionary<Pos, bool>();
    areaSwitch = new Dictionary<Pos, Action>();
    exitAreaSwitch = new Dictionary<Action, Action>();

    spaceGroupLookup = new Dictionary<Pos, SpaceGroup>();
    spaceGroups = new List<SpaceGroup>();
    tileLookup = new Dictionary<Pos, Tile>();

    var ns = xml.GetElementsByTagName("level");
    XmlNode node = null;
    if (ns.Count > 0)
      node = ns.Item(0);

    // Without a level element, every field except the empty collections keeps its default.
    if (node != null) {
      this.name = name;
      width = XmlConvert.ToInt32(node.Attributes.GetNamedItem("w").Value);
      height = XmlConvert.ToInt32(node.Attributes.GetNamedItem("h").Value);
      leftMost = new Pos(
        XmlConvert.ToInt32(node.Attributes.GetNamedItem("leftX").Value),
        XmlConvert.ToInt32(node.Attributes.GetNamedItem("leftY").Value));
      rightMost = new Pos(
        XmlConvert.ToInt32(node.Attributes.GetNamedItem("rightX").Value),
        XmlConvert.ToInt32(node.Attributes.GetNamedItem("rightY").Value));

      // Floor height starts at max val (no floor)
      floorXtoY = Enumerable.Repeat(int.MaxValue, width).ToArray();

      // Parse out layers
      foreach (XmlNode c in node.ChildNodes) {
        if (c.Name == "path") {
          var px = XmlConvert.ToInt32(c.Attributes.GetNamedItem("x").Value);
          var py = XmlConvert.ToInt32(c.Attributes.GetNamedItem("y").Value);
          paths[new Pos(px, py)] = c.Attributes.GetNamedItem("pts").Value;
        } else if (c.Name == "conn") {
          var sp = new Pos(
            XmlConvert.ToInt32(c.Attributes.GetNamedItem("sx").Value),
            XmlConvert.ToInt32(c.Attributes.GetNamedItem("sy").Value));
          var mp = new Pos(
            XmlConvert.ToInt32(c.Attributes.GetNamedItem("mx").Value),
            XmlConvert.ToInt32(c.Attributes.GetNamedItem("my").Value));
          // n.b. this is symmetric!
          if (!conn.ContainsKey(sp)) {
            // Duplicate pairs are ignored, so reading the same pair twice leaves one entry in each
            // list.
            conn[sp] = new List<Pos> { mp };
          } else if (!conn[sp].Contains(mp)) {
            conn[sp].Add(mp);
          }

          if (!conn.ContainsKey(mp)) {
            conn[mp] = new List<Pos> { sp };
          } else if (!conn[mp].Contains(sp)) {
            conn[mp].Add(sp);
          }
        } else {
          // Any other child element is a tile layer, and its name must be a key of layers.
          ReadLayerXml(c.InnerText, c.Name);
        }
      }

      // Calc tertiary connections
      var connKeys = conn.Keys.ToList();
      // Each root gains every node reachable through the graph; see AddTertiary.
      for (int i = 0; i < connKeys.Count; i++) {
        AddTertiary(conn[connKeys[i]], connKeys[i]);
      }

      // Do this before tiles are built, b/c shadows must be aware of space
      // gravity.
      CreateMirror();
    }
  }

  public void Reset() {
    deadMap.Clear();
    disableMap.Clear();
    spaceGroups.ForEach(s => s.Reset());
  }

  /// <summary>
  /// Extends root, the link list of rootPos, with the neighbours of its neighbours, and adds
  /// rootPos to their lists. Because root.Count is re-read on each pass, nodes added here are
  /// expanded too, so whole chains join. With links A–B and B–C, A's list becomes [B, C] and C's
  /// list gains A.
  /// </summary>
  public void AddTertiary(List<Pos> root, Pos rootPos) {
    // For each node that the source connects to...
    for (int i = 0; i < root.Count; i++) {
      var links = conn[root[i]];
      for (int k = 0; k < links.Count; k++) {
        var linked = links[k];
        if (!root.Contains(linked) && linked != rootPos) {
          root.Add(linked);

          if (!conn[linked].Contains(rootPos)) {
            conn[linked].Add(rootPos);
          }
        }
      }
    }
  }

  /// <summary>
  /// Decodes a comma-separated run-length list in row-major order, wrapping tx at width; an entry
  /// without ":n" counts once. Example with width 4 and "Floor:3,-:2,Spikes": Floor fills (0,0),
  /// (1,0) and (2,0). The skip moves tx from 3 to 5, which wraps to (1,1), and Spikes lands there.
  /// </summary>
  public void ReadLayerXml(string layerXml, string layerKey) {
    int tx = 0;
    int ty = 0;

    // Format is tile_key:n,tile_key:n,...
    var tileStates = layerXml.Split(new string[] { "," },
      StringSplitOptions.None);
    for (int i = 0; i < tileStates.Length; i++) {
      var pair = tileStates[i].Split(new string[] { ":" },
        StringSplitOptions.None);
      int count = 0;
      if (pair.Length > 1) {
        count = Int32.Parse(pair[1]);
      } else {
        count = 1;
      }

      var tileKey = pair[0];
      if (tileKey == "-") {
        if (layerKey == "tile") {
          while (count > 0) {
            count--;
            tx++;
            if (tx >= width) {
              tx -= width;
              ty++;
            }
          }
        } else {
          tx += count;
          while (tx >= width) {
            tx -= width;
            ty++;
          }
        }
      } else {
        switch (layerKey) {
        default:
          for (int ti = 0; ti < count; ti++) {
            var p = new Pos(tx, ty);
            // An empty key moves the cursor and widens the row range but stores nothing.
            if (tileKey != "") {
              if (layerKey == "floor") {
                int safe = 0;
                // The floor layer drops up to eight trailing '+' and '%' characters, so its keys
                // match the plain names that CreateMirror compares against.
                while (tileKey[tileKey.Length-1] == '+' || tileKey[tileKey.Length-1] == '%') {
                  tileKey = tileKey.Substring(0, tileKey.Length-1);
                  if (safe++ > 6)
                    break;
                }
              }

              layers[layerKey][p] = tileKey;
              if (tileKey == "Floor" || tileKey == "Spikes") {
                // min floor y given tile x
                if (floorXtoY[tx] > ty) {
                  floorXtoY[tx] = ty;
                }
              } else if (tileKey.Contains("Gem")) {
                gemsTotal++;
                // Gem save key is chunk name, position text and the name the tile is built with
                // (no '%' or '+'; "Gem" is built as "GemA").
                var gemKey = tileKey.TrimEnd('%', '+');
                // A gem's save key is the chunk name, the position text, then the key with "Gem"
                // mapped to "GemA".
                if (PlayerPrefs.GetInt(name + p + (gemKey == "Gem" ? "GemA" : gemKey), 0) == 1)
                  gemsCollected++;
              } else if (tileKey.Contains("Player")) {
                checkpoint = p;
              }
            }
            // minY and maxY start at 0, so the range always includes row 0.
            if (ty < minY) minY = ty;
            if (ty > maxY) maxY = ty;
            tx++;

            if (tx >= width) {
              tx = 0;
              ty++;
            }
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// Creates tiles for column x from every layer across rows minY to maxY and appends them to
  /// strip.
  /// </summary>
  public void GetStrip(List<Tile> strip, int x) {
    var p = new Pos(x, 0);
    foreach (var kv in layers) {
      var key = kv.Key;
      var layer = kv.Value;

      for (int y = minY; y <= maxY; y++) {
        p.y = y;
        if (!layer.ContainsKey(p))
          continue;
        if (key == "entity" && disableMap.ContainsKey(p))
          continue;
        var tileKey = layer[p];
        // rot and flippedX are chunk fields reset for each cell, so they describe only the tile
        // being created.
        rot = 0;
        flippedX = false;

        // tileKey with modifeis '%', '+' for flipx, rot 90 respectively
        while (tileKey[tileKey.Length-1] == '%') {
          tileKey = tileKey.Substring(0, tileKey.Length-1);
          flippedX = true;
        }
        while (tileKey[tileKey.Length-1] == '+') {
          tileKey = tileKey.Substring(0, tileKey.Length-1);
          rot++;
        }

        var tile = Tile.CreateTile(tileKey, p, key, this);
        if (tileKey == "Floor" && x == 0) {
          // In column 0, each Floor cell also adds a Shame.
          strip.Add(new Shame(name, p, this));
        }
        if (tile != null) {
          tile.dir = dir;
          // Tiles flagged saveFromGarbage are created but not added to the strip.
          if (!tile.saveFromGarbage)
            strip.Add(tile);
        }
      }
    }

  }

  /// <summary>
  /// Makes three passes over the floor layer. The first records the outline edges of space cells in
  /// floorLines, and the second flood-fills space groups. The third walks the floor outline
  /// rightwards from leftMost and paints mirror floor. The walk needs leftMost to be in the floor
  /// layer, and it stops when no floor continues or after 1000 steps.
  /// </summary>
  public void CreateMirror() {
    var floor = layers["floor"];
    var mirror = layers["mirror"];
    string tileKey = string.Empty;
    var lineDir = Tile.Dir.NONE;

    // Create mirrored floor lines
    var keys = floor.Keys.ToList();
    for (int i = 0; i < keys.Count; i++) {
      var p = keys[i];
      tileKey = floor[p];
      if (tileKey == "SpaceA" || tileKey == "SpaceB" || tileKey == "SpaceAOff" || tileKey == "SpaceBOff") {
        lineDir = Tile.Dir.NONE;
        for (int d = 0; d < Tile.DIRS.Length; d++) {
          var op = p.Dir(Tile.DIRS[d]);
          // Each direction whose neighbour is missing or has a different key becomes an edge bit;
          // a lone cell gets every direction.
          if (!floor.ContainsKey(op) || floor[op] != tileKey) {
            lineDir |= Tile.DIRS[d];
            if (op.y < minY) minY = op.y;
            if (op.y > maxY) maxY = op.y;
          }
        }
        if (lineDir != Tile.Dir.NONE) {
          floorLines[p] = lineDir;
        }
      }
    }

    // Create space groups
    for (int i = 0; i < keys.Count; i++) {
      var p = keys[i];
      tileKey = floor[p];
      if (tileKey == "SpaceA" || tileKey == "SpaceAOff" || tileKey == "SpaceB" || tileKey == "SpaceBOff") {
        // Cells already claimed by an earlier fill are skipped, so each connected region gives one
        // group.
        if (spaceGroupLookup.ContainsKey(p))
          continue;
        spaceGroups.Add(new SpaceGroup(p, tileKey, floor, spaceGroupLookup));
      }
    }

    // Do mirror visual algorithm
    tileKey = floor[leftMost];
    var pos = leftMost;
    bool inSpikeRun = false;
    var dir = Tile.Dir.RIGHT;
    lineDir = Tile.Dir.UP;
    int steps = 0;
    while (tileKey != null && steps++ < 1000) {
      // lineDir marks which sides of the current cell get mirror floor; it starts as UP for the
      // rightward walk.
      PaintMirror(pos, lineDir, floor, mirror);
      switch (dir) {
      case Tile.Dir.RIGHT:
        // Going right, a floor cell above wins, then one below, then one straight ahead.
        if (floor.ContainsKey(pos.Dir(Tile.Dir.UP))) {
          dir = Tile.Dir.UP;
          lineDir = Tile.Dir.LEFT;
          pos.Step(dir);
          tileKey = floor[pos];
          inSpikeRun = false;
        } else if (floor.ContainsKey(pos.Dir(Tile.Dir.DOWN))) {
          lineDir = Tile.Dir.UP | Tile.Dir.RIGHT;
          PaintMirror(pos, lineDir, floor, mirror);
          dir = Tile.Dir.DOWN;
          lineDir = Tile.Dir.NONE;
          pos.Step(dir);
          tileKey = floor[pos];
          inSpikeRun = false;
        } else if (floor.ContainsKey(pos.Dir(dir))) {
          // Renames spike ends while walking straight right: Floor, Spikes, Spikes, Spikes, Floor
          // becomes Floor, SpikesLeft, Spikes, SpikesRight, Floor. Any turn resets the run.
          if (!inSpikeRun) {
            if (tileKey == "Spikes") {
              floor[pos] = "SpikesLeft";
              // A single spike has no right end.
              inSpikeRun = floor[pos.Dir(dir)] == "Spikes";
            }
          } else if (floor[pos.Dir(dir)] != "Spikes") {
            floor[pos] = "SpikesRight";
            inSpikeRun = false;
          }
          pos.Step(dir);
          tileKey = floor[pos];
        } else {
          tileKey = null;
        }
        break;

      case Tile.Dir.UP:
        if (floor.ContainsKey(pos.Dir(dir))) {
          pos.Step(dir);
          tileKey = floor[pos];
        } else if (floor.ContainsKey(pos.Dir(Tile.Dir.RIGHT))) {
          lineDir = Tile.Dir.UP | Tile.Dir.LEFT;
          PaintMirror(pos, lineDir, floor, mirror);
          dir = Tile.Dir.RIGHT;
          lineDir = Tile.Dir.UP;
          pos.Step(dir);
          tileKey = floor[pos];
        } else {
          // With nothing above or to the right, the cell is a peak: paint three sides and head
          // down. The cell below exists because the walk came up from it.
          lineDir = Tile.Dir.UP | Tile.Dir.RIGHT | Tile.Dir.LEFT;
          PaintMirror(pos, lineDir, floor, mirror);
          dir = Tile.Dir.DOWN;
          lineDir = Tile.Dir.RIGHT;
          pos.Step(dir);
          tileKey = floor[pos];
        }
        break;

      case Tile.Dir.DOWN:
        if (floor.ContainsKey(pos.Dir(dir))) {
          // Going down, the right side of each cell is painted before the step.
          PaintMirror(pos, Tile.Dir.RIGHT, floor, mirror);
          pos.Step(dir);
          tileKey = floor[pos];
        } else if (floor.ContainsKey(pos.Dir(Tile.Dir.RIGHT))) {
          dir = Tile.Dir.RIGHT;
          lineDir = Tile.Dir.UP;
          pos.Step(dir);
          tileKey = floor[pos];
        } else {
          tileKey = null;
        }
        break;
      }
    }
  }

  /// <summary>
  /// Writes "FloorB" into B beside pos on each side flagged in d. When UP is combined with RIGHT or
  /// LEFT, it also writes the up-right or up-left diagonal. Cells present in A or B are never
  /// overwritten, and every write widens minY and maxY.
  /// </summary>
  public void PaintMirror(Pos pos, Tile.Dir d,
    Dictionary<Pos, string> A, Dictionary<Pos, string> B
  ) {
    var tileKey = "Floor" + Tile.World.B;
    var tp = new Pos();
    if ((d & Tile.Dir.UP) != Tile.Dir.NONE) {
      tp = pos.Dir(Tile.Dir.UP);
      if (!A.ContainsKey(tp) && !B.ContainsKey(tp)) {
        B[tp] = tileKey;
        if (tp.y < minY) minY = tp.y;
        if (tp.y > maxY) maxY = tp.y;
      }

      if ((d & Tile.Dir.RIGHT) != Tile.Dir.NONE) {
        tp = tp.Dir(Tile.Dir.RIGHT);
        if (!A.ContainsKey(tp) && !B.ContainsKey(tp)) {
          B[tp] = tileKey;
          if (tp.y < minY) minY = tp.y;
          if (tp.y > maxY) maxY = tp.y;
        }
      }

      if ((d & Tile.Dir.LEFT) != Tile.Dir.NONE) {
        tp = pos.Dir(Tile.Dir.LEFT).Dir(Tile.Dir.UP);
        if (!A.ContainsKey(tp) && !B.ContainsKey(tp)) {
          B[tp] = tileKey;
          if (tp.y < minY) minY = tp.y;
          if (tp.y > maxY) maxY = tp.y;
        }
      }
    }

    if ((d & Tile.Dir.RIGHT) != Tile.Dir.NONE) {
      tp = pos.Dir(Tile.Dir.RIGHT);
      if (!A.ContainsKey(tp) && !B.ContainsKey(tp)) {
        B[tp] = tileKey;
        if (tp.y < minY) minY = tp.y;
        if (tp.y > maxY) maxY = tp.y;
      }
    }

    if ((d & Tile.Dir.DOWN) != Tile.Dir.NONE) {
      tp = pos.Dir(Tile.Dir.DOWN);
      if (!A.ContainsKey(tp) && !B.ContainsKey(tp)) {
        B[tp] = tileKey;
        if (tp.y < minY) minY = tp.y;
        if (tp.y > maxY) maxY = tp.y;
      }
    }

    if ((d & Tile.Dir.LEFT) != Tile.Dir.NONE) {
      tp = pos.Dir(Tile.Dir.LEFT);
      if (!A.ContainsKey(tp) && !B.ContainsKey(tp)) {
        B[tp] = tileKey;
        if (tp.y < minY) minY = tp.y;
        if (tp.y > maxY) maxY = tp.y;
      }
    }
  }

  public void UpdateRef(Tile t, string update = "") {
    // An empty update removes the layer entry. Either way, the value (empty included) is saved
    // under the chunk name, layer key and position text.
    if (update == string.Empty) {
      layers[t.layerKey].Remove(t.chunkPos);
    } else {
      layers[t.layerKey][t.chunkPos] = update;
    }

    var key = name + t.layerKey + t.chunkPos.ToString();
    PlayerPrefs.SetString(key, update);
  }

  public void SetDead(Pos p) {
    // Stores the spawn count that was current when this position died.
    deadMap[p] = Player.spawnCount;
  }

  public Pos GetPos() {
    return new Pos(x, y);
  }
}
