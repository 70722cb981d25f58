using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using W = Tile.World;

public class MoveTests {
  const KeyCode UP = KeyCode.UpArrow, DOWN = KeyCode.DownArrow;

  // <conn> elements linking cell (x0,y0) to each following cell.
  public static string Conn(params int[] c) {
    string s = "";
    for (int i = 2; i < c.Length; i += 2) s += $"<conn sx=\"{c[0]}\" sy=\"{c[1]}\" mx=\"{c[i]}\" my=\"{c[i + 1]}\"/>";
    return s;
  }

  public static int Count(GameRun r, string line) => r.Out.Split('\n').Count(l => l.Trim() == line);

  static GameRun Run(string[] rows, Dictionary<char, string> legend = null, string extra = "") =>
    new GameRun(Level.Xml(rows, legend, extra));

  [Fact]
  public void PlayerRunsTurnsAtAWallJumpsAndLands() {
    var r = Run(new[] {
      ".P.......#.",
      "===========",
    });
    r.Frames(10);
    Assert.True(r.Pos.x > GameRun.X(1) + 8);
    Assert.True(r.Until(() => r.player.facing == Tile.Dir.LEFT, 200));
    // Turned with its hip (8 ahead) at the wall's face.
    Assert.InRange(r.Pos.x, GameRun.X(9) - 16, GameRun.X(9) - 14);
    Assert.Contains("sound: bump", r.Out);
    r.Frames(10);
    float x = r.Pos.x;
    r.Frames(1, UP);
    float top = 0;
    Assert.True(r.Until(() => { top = Mathf.Max(top, r.Pos.y); return r.player.stats.onFloor > 0; }, 80));
    Assert.InRange(top, 24, 32);
    Assert.Equal(0, r.Pos.y, 0);
    Assert.StartsWith("landALeft", r.player.anim.name);
    Assert.Contains("sound: land", r.Out);
    Assert.True(r.Pos.x < x - 40);
  }

  // A jump rises about 28 (above); a spring throws him at 1.5 times the speed, about 63.
  [Fact]
  public void SpringThrowsThePlayerHigherThanAJump() {
    var r = Run(new[] { ".P...s......", "============" },
      new Dictionary<char, string> { { 's', "entity:SpringA" } });
    float top = 0;
    Assert.True(r.Until(() => { top = Mathf.Max(top, r.Pos.y); return top > 8 && r.player.stats.onFloor > 0; }, 200));
    Assert.InRange(top, 55, 70);
    Assert.Contains("sound: spring", r.Out);
  }

  [Fact]
  public void MapEndAndKeyTurnThePlayerAndHeJumpsOnlyFromTheFloor() {
    var r = Run(new[] { ".P......", "========" });
    // No wall: the map's last column turns him.
    Assert.True(r.Until(() => r.player.facing == Tile.Dir.LEFT, 200));
    Assert.InRange(r.Pos.x, GameRun.X(7), GameRun.X(7) + 2);
    r.Frames(5);
    r.Frames(1, KeyCode.RightArrow);
    Assert.Equal(Tile.Dir.RIGHT, r.player.facing);
    // Up held: one jump, none more while in the air.
    r.Frames(40, UP);
    Assert.Equal(1, Count(r, "sound: jump"));
  }

  [Fact]
  public void PlayerBoxedInBetweenWallsStopsAndAKeyStartsHim() {
    var r = Run(new[] { ".#P#.", "=====" });
    r.Frames(20);
    Assert.True(r.player.stats.turnStop);
    Assert.Equal("idle", r.player.stopArrowsAnim.name);
    r.Frames(1, KeyCode.RightArrow);
    Assert.False(r.player.stats.turnStop);
    Assert.Equal("hide", r.player.stopArrowsAnim.name);
  }

  [Fact]
  public void DownSwapsToWorldBAndUpSwapsBack() {
    var r = Run(new[] { ".P............", "==============" });
    r.Frames(5);
    Assert.True(r.Until(() => r.player.world == W.B, 60, DOWN));
    Assert.Equal(-1, r.player.body.gravityScale);
    Assert.Equal(Tile.PLAYER_LAYER[W.B], r.player.gameObject.layer);
    Assert.True(r.Until(() => r.player.stats.onFloor > 0, 60));
    Assert.Equal(0, r.Pos.y, 0);
    Assert.True(r.Until(() => r.player.world == W.A, 60, UP));
    Assert.Equal(1, r.player.body.gravityScale);
    Assert.Equal(2, Count(r, "sound: swap-cross"));
  }

  // A solid within a body height beyond the floor line, on the side the swap goes to, fails it.
  [Theory]
  [InlineData(2, false, true)]
  [InlineData(3, false, false)]
  [InlineData(0, true, true)]
  public void SolidWithinABodyHeightBlocksTheSwap(int row, bool fromB, bool blocked) {
    var rows = new[] { "..............", ".P............", "==============", "..............", ".............." };
    rows[row + 1] = rows[row + 1].Substring(0, 5) + "####" + rows[row + 1].Substring(9);
    var r = Run(rows);
    if (fromB) r.Until(() => r.player.world == W.B, 60, DOWN);
    r.Until(() => r.Pos.x > GameRun.X(6), 120);
    Assert.True(r.Until(() => r.player.state == Player.State.SWAP, 10, fromB ? UP : DOWN));
    Assert.True(r.Until(() => r.player.state == Player.State.IDLE, 60));
    W start = fromB ? W.B : W.A, end = blocked ? start : W.B;
    Assert.Equal(end, r.player.world);
    Assert.Equal(blocked, r.Out.Contains("sound: hit-solid"));
    Assert.Equal(Tile.WORLD_SCALE[end], r.player.body.gravityScale);
  }

  static readonly Dictionary<char, string> PIPES = new Dictionary<char, string> {
    { '<', "tileA:PipeA10" }, { '-', "tileA:PipeA1" }, { '>', "tileA:PipeA8" },
    { 'J', "tileA:PipeA6" }, { '^', "tileA:PipeA7" }, { '7', "tileA:PipeA5" },
    { 'L', "tileB:PipeB3|floor:Floor" }, { 'b', "tileB:PipeB8|floor:Floor" },
  };

  [Fact]
  public void PipeTakesThePlayerFromItsMouthToTheFarEnd() {
    var r = Run(new[] {
      "....<.-.>.....",
      ".P............",
      "==============",
    }, PIPES);
    Assert.True(r.Until(() => r.player.state == Player.State.PIPE, 60));
    Assert.True(r.Pos.x < GameRun.X(4));
    Assert.Contains("sound: pipe-in", r.Out);
    Assert.True(r.Until(() => r.player.state == Player.State.IDLE, 60));
    // Out 32 beyond the last piece's centre, on the floor, still facing right.
    Assert.InRange(r.Pos.x, GameRun.X(10), GameRun.X(11));
    Assert.Equal(0, r.Pos.y, 0);
    Assert.Equal(Tile.Dir.RIGHT, r.player.facing);
    Assert.Contains("sound: pipe-out", r.Out);
    r.Frames(20);
    Assert.True(r.Pos.x > GameRun.X(11));
  }

  [Fact]
  public void PipeCornerTurnsThePlayerUpAndTheUpMouthSpringsHimOut() {
    var r = Run(new[] {
      "......^.......",
      "..............",
      "....<.J.......",
      ".P............",
      "==============",
    }, PIPES);
    Assert.True(r.Until(() => r.player.state == Player.State.PIPE, 60));
    Assert.True(r.Until(() => r.player.state == Player.State.IDLE, 60));
    Assert.Contains("sound: pipe-corner", r.Out);
    // Out of the top of the up mouth (64 above the floor), springing.
    Assert.Equal(GameRun.X(6) + 8, r.Pos.x, 0);
    Assert.Equal(64, r.Pos.y, 0);
    Assert.True(r.player.body.velocity.y > 200);
    // He stands in the mouth's sensor at first but is not taken back in.
    Assert.False(r.Until(() => r.player.state == Player.State.PIPE, 60));
    Assert.True(r.Pos.y > 64);
  }

  // World B pieces hang below the floor line: a pipe going down leads into world B.
  [Fact]
  public void PipeDownThroughTheFloorLeadsIntoWorldB() {
    var r = Run(new[] {
      "....<.7.......",
      ".P............",
      "======L=b=====",
    }, PIPES);
    Assert.True(r.Until(() => r.player.state == Player.State.PIPE, 60));
    Assert.True(r.Until(() => r.player.state == Player.State.IDLE, 60));
    Assert.Equal(W.B, r.player.world);
    Assert.Equal(-1, r.player.body.gravityScale);
    Assert.Equal(GameRun.X(10), r.Pos.x, 0);
    // The floor lines built before the pipe show world B, as after a swap.
    Assert.All(r.gc.map.floorAnims.Where(a => a.active && a.name != "off"), a => Assert.Equal("idleB", a.name));
    r.Frames(30);
    Assert.Equal(0, r.Pos.y, 0);
    Assert.True(r.Pos.x > GameRun.X(11));
  }

  [Fact]
  public void PortalSendsThePlayerToItsPairWhileTheCameraPans() {
    var r = Run(new[] {
      "....o.........o.....",
      "....................",
      ".P..................",
      "====================",
    }, new Dictionary<char, string> { { 'o', "entity:PortalA" } }, Conn(4, 0, 14, 0));
    Assert.True(r.Until(() => r.gc.state == GameController.State.PAN, 80));
    Assert.InRange(r.Pos.x, GameRun.X(14) - 4, GameRun.X(14) + 4);
    Assert.Equal(0, r.Pos.y, 0);
    Assert.Equal("hide", r.player.anim.name);
    float x = r.Pos.x;
    r.Frames(10);
    Assert.Equal(GameController.State.PAN, r.gc.state);
    Assert.Equal(x, r.Pos.x);
    Assert.True(r.Until(() => r.gc.state == GameController.State.NORMAL, 30));
    Assert.Contains("sound: portal-end", r.Out);
    // The pair does not send him back.
    r.Frames(30);
    Assert.True(r.Pos.x > GameRun.X(15));
    Assert.Equal(1, Count(r, "sound: portal"));
  }

  // The pair is past the built strips: they stream in while the camera pans, so he lands on the floor.
  [Fact]
  public void PortalToAPairFarAheadLandsOnTheFloor() {
    var r = Run(new[] {
      "..........o" + new string('.', 79) + "o" + new string('.', 29),
      "",
      ".P",
      new string('=', 120),
    }, new Dictionary<char, string> { { 'o', "entity:PortalA" } }, Conn(10, 0, 90, 0));
    Assert.True(r.Until(() => r.gc.state == GameController.State.PAN, 200));
    Assert.True(r.Until(() => r.gc.state == GameController.State.NORMAL, 40));
    Assert.Contains("sound: portal-end", r.Out);
    r.Frames(30);
    Assert.Equal(0, r.Pos.y, 0);
    Assert.True(r.Pos.x > GameRun.X(91));
  }

  // A world A portal paired with a world B one (on the floor row) crosses worlds; off, it does nothing.
  [Theory]
  [InlineData("", W.B)]
  [InlineData("Off", W.A)]
  public void PortalToTheOtherWorldUnlessOff(string off, W end) {
    var r = Run(new[] {
      "....o.........",
      "..............",
      ".P............",
      "==========u===",
    }, new Dictionary<char, string> { { 'o', "entity:PortalA" + off }, { 'u', "entity:PortalB" + off + "|floor:Floor" } },
      Conn(4, 0, 10, 3));
    r.Until(() => r.Pos.x > GameRun.X(6) || r.gc.state == GameController.State.PAN, 80);
    r.Until(() => r.gc.state == GameController.State.NORMAL, 40);
    Assert.Equal(end, r.player.world);
    Assert.Equal(Tile.WORLD_SCALE[end], r.player.body.gravityScale);
    Assert.InRange(r.Pos.x, end == W.B ? GameRun.X(10) - 4 : GameRun.X(6), end == W.B ? GameRun.X(10) + 4 : GameRun.X(7));
  }
}
