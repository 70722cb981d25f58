/*
 * Checks how levels load and how their geometry is worked out: Chunk parsing of run-length layers,
 * paths and connections; the derived mirror, spike and space-group layers; the Map's placing of
 * chunks from chunk-list.txt; the strip window that follows the camera; and the Pos and Oblong
 * helpers. Load builds a lone chunk straight from XML without starting a game, while the layout
 * and strip tests run a whole GameRun. Cells prints a layer sorted by row and then by column, so
 * the expected strings do not depend on dictionary order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class LevelTests {
  /// <summary>
  /// The name k prefixes the chunk's gem keys, hence the k(0,0)GemA pref set below.
  /// </summary>
  static Chunk Load(string xml) {
    var doc = new XmlDocument();
    doc.LoadXml(xml);
    return new Chunk("k", doc);
  }

  // A layer as "x,y:key" cells, row by row.
  static string Cells(Dictionary<Pos, string> layer) =>
    string.Join(" ", layer.OrderBy(c => c.Key.y).ThenBy(c => c.Key.x).Select(c => $"{c.Key.x},{c.Key.y}:{c.Value}"));

  [Fact]
  public void ChunkListLaysOutChunksWithCostsAndSavedGems() {
    var run = new GameRun(new Dictionary<string, string> {
      { "a", Level.Xml(new[] { "...P..g.G.", new string('=', 10) }, new Dictionary<char, string> { { 'G', "entity:Gem" } }) },
      { "b", Level.Xml(new[] { "......=", "=======" }) },
      { "c", Level.Xml(new[] { "..g.", "====" }) },
    }, "a+5\nb\nnope\nc");
    Assert.Equal("a b c", string.Join(" ", Map.chunkList.Select(c => c.name)));
    Assert.Contains("COULD NOT LOAD: nope", run.Out);
    // "a+5" raises the next chunk's cost; the missing line passes nothing on.
    Assert.Equal(new[] { 10, 15, 10 }, Map.chunkList.Select(c => c.checkpointCost));
    // Offsets add up the widths: a is 10 wide, so b starts at 10; b is 7 wide, so c starts at 17;
    // c's 4 columns make the map 21 wide. For costs, a's +5 turns b's default 10 into 15, and c is
    // back at 10.
    Assert.Equal(new[] { 0, 10, 17 }, Map.chunkList.Select(c => c.x));
    Assert.Equal(21, Map.width);
    // Each chunk's left floor row meets the previous chunk's right floor row.
    for (int i = 1; i < 3; i++) {
      Chunk p = Map.chunkList[i - 1], c = Map.chunkList[i];
      Assert.Equal(i, c.index);
      Assert.Equal(p.y + p.rightMost.y, c.y + c.leftMost.y);
    }
    // A span within one chunk gets every column's floor; Expand adds cells after the tile's own.
    Assert.Equal(Enumerable.Range(11, 6).Select(x => run.gc.map.GetFloorY(x)), run.gc.map.GetFloorY(11, 6));
    // Columns 11 to 16 all lie in b, which spans 10 to 16. The cell at column 6, row 0 of b is its
    // top-right floor cell.
    Tile t = Map.chunks["b"].tileLookup[new Pos(6, 0)];
    t.Expand(1);
    Assert.Equal(t.id, Map.chunks["b"].tileLookup[new Pos(7, 0)].id);
    // Two gems in a, g and the old-named G, and one in c.
    Assert.Equal(3, Map.totalGems);
    // Both gems of a collected ("Gem" is the old name of GemA), then a new session counts them.
    Assert.True(run.Until(() => Map.chunks["a"].gemsCollected == 2, 200));
    run.Start();
    Assert.Equal(2, Map.chunks["a"].gemsCollected);
    Assert.Equal(0, Map.chunks["c"].gemsCollected);
  }

  [Fact]
  public void ChunkReadsRunLengthsPathsAndConnections() {
    PlayerPrefs.filePath = null;
    // Saved before the chunk loads, so its gem at (0,0) counts as collected: 2 gems in all, 1
    // collected.
    PlayerPrefs.SetInt("k(0,0)GemA", 1);
    // Traced on width 4: the floor's 8 skipped cells cover rows 0 and 1, then Floor, two Floor and
    // Spikes fill row 2; the entity layer puts GemA at (0,0), Player at (1,0), which becomes the
    // checkpoint, and GemB at (2,0).
    Chunk c = Load("<level w=\"4\" h=\"3\" leftX=\"0\" leftY=\"2\" rightX=\"3\" rightY=\"2\">" +
      "<floor>-:8,Floor%+,Floor:2,Spikes</floor><tileA>-:3,SolidA:3,-,LedgeA,-:2,SolidB</tileA>" +
      "<entity>GemA,Player,GemB</entity><path x=\"1\" y=\"0\" pts=\"[1,0]&gt;[3,0]\"/>" +
      "<conn sx=\"0\" sy=\"0\" mx=\"1\" my=\"0\"/><conn sx=\"2\" sy=\"1\" mx=\"1\" my=\"0\"/>" +
      "<conn sx=\"1\" sy=\"0\" mx=\"0\" my=\"0\"/><conn sx=\"3\" sy=\"1\" mx=\"2\" my=\"1\"/></level>");
    // "-:3" skips, runs wrap into the next row; floor keys lose their '%' and '+'.
    Assert.Equal("3,0:SolidA 0,1:SolidA 1,1:SolidA 3,1:LedgeA 2,2:SolidB", Cells(c.layers["tileA"]));
    Assert.Equal("0,2:Floor 1,2:Floor 2,2:Floor 3,2:Spikes", Cells(c.layers["floor"]));
    Assert.Equal(new[] { 2, 2, 2, 2 }, c.floorXtoY);
    Assert.Equal(new Pos(1, 0), c.checkpoint);
    Assert.Equal(2, c.gemsTotal);
    Assert.Equal(1, c.gemsCollected);
    // The path is keyed by its x and y attributes, and &gt; is read back as >.
    Assert.Equal("[1,0]>[3,0]", c.paths[new Pos(1, 0)]);
    // A chain 0-1-2-3 links every member with every other, both ways, once.
    var all = new[] { new Pos(0, 0), new Pos(1, 0), new Pos(2, 1), new Pos(3, 1) };
    // The links 0-1, 2-1, 1-0 and 3-2 join into one group, and the repeated 1-0 adds no duplicate,
    // so each cell lists exactly the other three.
    foreach (Pos p in all) {
      Assert.Equal(all.Where(q => q != p).OrderBy(q => q.x), c.conn[p].OrderBy(q => q.x));
    }
  }

  [Fact]
  public void MirrorFloorLinesTheSurfaceAndSpikeRunsGetEnds() {
    Chunk c = Load(Level.Xml(new[] {
      "..........",
      "..==......",
      "====^^=^==",
    }));
    // The expected cells are the empty cells touching floor, diagonals included: (1,0) meets (2,1)
    // only diagonally, and the cells above the spikes count as well.
    Assert.Equal("1,0:FloorB 2,0:FloorB 3,0:FloorB 4,0:FloorB 0,1:FloorB 1,1:FloorB 4,1:FloorB " +
      "5,1:FloorB 6,1:FloorB 7,1:FloorB 8,1:FloorB 9,1:FloorB", Cells(c.layers["mirror"]));
    Assert.Equal("SpikesLeft SpikesRight", c.layers["floor"][new Pos(4, 2)] + " " + c.layers["floor"][new Pos(5, 2)]);
    // A single spike stays a spike and the floor after it stays floor.
    Assert.StartsWith("Spikes", c.layers["floor"][new Pos(7, 2)]);
    Assert.Equal("Floor", c.layers["floor"][new Pos(8, 2)]);
  }

  [Fact]
  public void SpaceGroupsFillOverTheSameKeyOnly() {
    // S at (3,0) joins the group of (2,1) and (3,1) from above; O is a different key beside them
    // and forms its own group; the floor at column 5 splits off (6,1) and (7,1); B makes the
    // fourth group.
    Chunk c = Load(Level.Xml(new[] {
      "...S......",
      "==SSO=SS=B",
    }, new Dictionary<char, string> { { 'S', "floor:SpaceA" }, { 'O', "floor:SpaceAOff" }, { 'B', "floor:SpaceB" } }));
    Assert.Equal(4, c.spaceGroups.Count);
    Chunk.SpaceGroup a = c.spaceGroupLookup[new Pos(2, 1)], off = c.spaceGroupLookup[new Pos(4, 1)];
    Assert.Same(a, c.spaceGroupLookup[new Pos(3, 0)]);
    Assert.Equal(3, a.spaces.Count);
    Assert.NotSame(a, c.spaceGroupLookup[new Pos(6, 1)]);
    Assert.True(a.active && a.world == Tile.World.A);
    Assert.Equal("SpaceAOff", off.id);
    Assert.False(off.active || off.defaultActive);
    Assert.Equal(Tile.World.B, c.spaceGroupLookup[new Pos(9, 1)].world);
  }

  [Fact]
  public void StripsFollowTheCameraWindow() {
    var run = new GameRun(Level.Xml(new[] { new string('.', 50) + "P", new string('=', 120) }));
    Map m = run.gc.map;
    Transform cam = run.gc.camControl.cam.transform;
    void Window() {
      int ca = Mathf.CeilToInt(cam.position.x / Map.SCALE);
      // leftX is ca minus LOOK_TILES but never below -1, and the strips hold only the columns
      // strictly between leftX and rightX.
      Assert.Equal(Math.Max(ca - Map.LOOK_TILES, -1), m.leftX);
      Assert.Equal(ca + Map.LOOK_TILES, m.rightX);
      Assert.Equal(m.rightX - m.leftX - 1, m.strips.Count);
      Assert.All(m.strips.First.Value, t => Assert.Equal(m.leftX + 1, t.pos.x));
      Assert.All(m.strips.Last.Value, t => Assert.Equal(m.rightX - 1, t.pos.x));
      Assert.All(m.strips.SelectMany(s => s), t => Assert.True(t.active));
    }
    Window();
    int left0 = m.leftX;
    List<Tile> first = m.strips.First.Value;
    Assert.True(run.Until(() => m.leftX >= left0 + 3, 300));
    Window();
    Assert.All(first, t => Assert.False(t.active));
    // The camera back at the map start: the left strips come back, the right ones go.
    List<Tile> last = m.strips.Last.Value;
    // No frame runs here, so ChunkCheck is called by hand to move the window back, and leftX then
    // stops at its lower limit of -1.
    cam.localPosition = Vector3.zero;
    m.ChunkCheck();
    Window();
    Assert.Equal(-1, m.leftX);
    Assert.All(last, t => Assert.False(t.active));
  }

  [Fact]
  public void PosStepsTurnsAndCompares() {
    var p = new Pos(2, 5);
    // Rows grow downward.
    Assert.Equal("(2,3)(3,5)(2,6)(1,5)(2,5)", string.Concat(new[] { Tile.Dir.UP, Tile.Dir.RIGHT, Tile.Dir.DOWN,
      Tile.Dir.LEFT, Tile.Dir.NONE }.Select((d, i) => p.Dir(d, i == 0 ? 2 : 1))));
    // Rows grow downward, so DOWN 3 gives (2,8) and LEFT then gives (1,8).
    p.Step(Tile.Dir.DOWN, 3);
    p.Step(Tile.Dir.LEFT);
    Assert.Equal(new Pos(1, 8), p);
    // Toward a goal: left first, then down, right, up.
    var walk = "";
    var q = new Pos(1, 1);
    foreach (Pos goal in new[] { new Pos(0, 2), new Pos(1, 3), new Pos(2, 2) }) {
      while (q != goal) { q.Step(goal); walk += q; }
    }
    // From (0,2) to (1,3) it goes down before right, and from (0,3) to (2,2) it goes right before
    // up.
    Assert.Equal("(0,1)(0,2)(0,3)(1,3)(2,3)(2,2)", walk);
    // Only a goal in the same row or column has a direction: (3,3) is diagonal from (2,2), so it
    // gives NONE.
    Assert.Equal(Tile.Dir.UP, q.DirTo(new Pos(2, -4)));
    Assert.Equal(Tile.Dir.LEFT, q.DirTo(new Pos(0, 2)));
    Assert.Equal(Tile.Dir.NONE, q.DirTo(new Pos(3, 3)));
    Assert.Equal(Tile.Dir.NONE, q.DirTo(q));
    // Distance sums the steps along each axis: 3 across plus 2 down gives 5.
    Assert.Equal(5, new Pos(1, 2).DistTo(new Pos(4, 0)));
    Assert.True(new Pos(1, 2).Equals((object)new Pos(1, 2)) && new Pos(1, 2) != new Pos(2, 1));
    Assert.False(new Pos(1, 2).Equals("(1,2)"));
    Assert.Equal(2, Pos.ParsePathDist("[1,2]>[3,2]>[3,4]"));
    Assert.Equal(0, Pos.ParsePathDist("[4,4]"));
  }

  [Theory]
  [InlineData("[1,2]>[3,2]>[3,4]", true, "(1,2)(3,2)(3,4)(3,2)")]
  [InlineData("[0,0]>[2,0]>[2,2]>[0,0]", true, "(0,0)(2,0)(2,2)")]
  [InlineData("[1,2]>[3,2]>[3,4]", false, "(1,2)(3,2)(3,4)")]
  [InlineData("[-1,0]>[5,0]", true, "(-1,0)(5,0)")]
  public void ParsePathGoesBackOverOpenPathsAndDropsTheClosingPoint(string path, bool loop, string cells) {
    // With loop, an open path walks back over its inner points but not its start, which the loop
    // repeats; a closed path drops its closing point; a two-point path has no inner point to walk
    // back over.
    Assert.Equal(cells, string.Concat(Pos.ParsePath(path, loop)));
  }

  [Fact]
  public void OblongEdges() {
    // x, y, width and height: columns 2 to 5 and rows 3 to 4.
    var o = new Oblong(2, 3, 4, 2);
    Assert.True(o.Contains(2, 3) && o.Contains(5, 4) && o.Contains(new Pos(5, 3)));
    Assert.False(o.Contains(6, 4) || o.Contains(5, 5) || o.Contains(1, 3) || o.Contains(new Pos(2, 2)));
    Assert.True(o.Intersects(new Oblong(5, 4, 2, 2)) && o.Intersects(new Oblong(3, 0, 1, 9)));
    // Sharing an edge is no overlap.
    Assert.False(o.Intersects(new Oblong(6, 3, 2, 2)) || o.Intersects(new Oblong(2, 5, 4, 1)));
    o.MoveTo(new Pos(0, 1), 1);
    Assert.True(o.Contains(1, 2) && !o.Contains(0, 2));
  }
}
