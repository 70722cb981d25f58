/*
 * Tests for switches, camera following, shakes, tutorial panels and a level with no player. Each
 * test builds a level from text rows through GameRun and steps frames. Switch tests use conn
 * elements to link a switch to a door, a portal and spaces, then check that hitting the switch
 * flips them and that a revive puts them back. Camera tests read CameraControl's target and camera
 * position as the player runs, enters a push area and swaps worlds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SwitchCameraTests {
  static GameRun Run(string[] rows, Dictionary<char, string> legend = null, string extra = "") =>
    new GameRun(Level.Xml(rows, legend, extra));

  /// <summary>
  /// The switch starts off, the door closed and the spaces off. The portal's initial ON state is
  /// what the revive restores.
  /// </summary>
  static readonly Dictionary<char, string> SWITCHED = new Dictionary<char, string> {
    { 'w', "entity:SwitchAOff" }, { 'D', "entity:DoorAClosed" }, { 'o', "entity:PortalA" }, { 's', "floor:SpaceAOff" },
  };

  [Fact]
  public void SwitchOpensDoorTurnsPortalOffTogglesSpacesAndReviveResetsThem() {
    // Conn(4, 8, ...) links the switch cell (4,8) to the door (8,1), the portal (11,6) and the
    // space cell (3,5). The '^^' cells in the floor row are the spikes the run ends on.
    var r = Run(new[] {
      "................",
      "........D.......",
      "................",
      "................",
      "................",
      "...ss...........",
      "...........o....",
      "................",
      ".P..w...........",
      "=============^^=",
    }, SWITCHED, MoveTests.Conn(4, 8, 8, 1, 11, 6, 3, 5));
    Chunk c = Map.chunkList[0];
    var sw = (Switch)c.tileLookup[new Pos(4, 8)];
    var door = (Door)c.tileLookup[new Pos(8, 1)];
    var portal = (Portal)c.tileLookup[new Pos(11, 6)];
    Chunk.SpaceGroup g = c.spaceGroups[0];
    Collider2D space = g.spaceTiles[0].collider;
    // The barrier has full height while the door is closed and shrinks to 0 once it is open.
    Assert.Equal(96, door.barrier.size.y);
    Assert.False(space.enabled);
    // Passing column 5 means he has run over the switch in column 4.
    Assert.True(r.Until(() => r.Pos.x > GameRun.X(5), 60));
    Assert.Equal("onA", sw.anim.name);
    Assert.Equal(Door.State.OPENING, door.state);
    Assert.Equal(Portal.State.OFF, portal.state);
    Assert.True(g.active && space.enabled);
    // Through the opened door and the portal, which is off, to the spikes.
    Assert.True(r.Until(() => r.gc.popUpHolder.transform.childCount > 0, 200));
    // A pop-up child appears once he dies on the spikes.
    Assert.Equal(0, door.barrier.size.y);
    Assert.True(r.Pos.x > GameRun.X(12));
    // Pressing continue revives him, and every switched tile goes back to its starting state. The
    // door's barrier regrows within 20 frames.
    r.Press("continue");
    Assert.Equal("offA", sw.anim.name);
    Assert.Equal(Door.State.CLOSED, door.destState);
    Assert.Equal(Portal.State.ON, portal.state);
    Assert.False(g.active || space.enabled);
    r.Frames(20);
    Assert.Equal(96, door.barrier.size.y);
  }

  // A door and spaces built after the switch was hit (out of reach before) start switched.
  [Fact]
  public void TilesBuiltLaterTakeTheSwitchSetting() {
    var rows = new string[10];
    for (int i = 0; i < 10; i++) rows[i] = new string(i == 9 ? '=' : '.', 60);
    rows[1] = new string('.', 50) + "D.........";
    rows[4] = new string('.', 48) + "ss........";
    rows[8] = ".P..w" + new string('.', 55);
    var r = Run(rows, SWITCHED, MoveTests.Conn(4, 8, 50, 1, 48, 4));
    Chunk c = Map.chunkList[0];
    // Column 50 lies beyond the strips built at the start, so the door is not yet in the lookup.
    Assert.False(c.tileLookup.ContainsKey(new Pos(50, 1)));
    Assert.True(r.Until(() => c.tileLookup.ContainsKey(new Pos(50, 1)), 600));
    var door = (Door)c.tileLookup[new Pos(50, 1)];
    // The door is built OPEN rather than OPENING because the switch is already on.
    Assert.Equal(Door.State.OPEN, door.state);
    Assert.Equal(0, door.barrier.size.y);
    Assert.True(c.spaceGroups[0].spaceTiles[0].collider.enabled);
  }

  [Fact]
  public void CameraFollowsThePlayerWithinTheLevelAndRisesInAPushArea() {
    var r = Run(new[] {
      ".P..............uuuu....................",
      "========================================",
    }, new Dictionary<char, string> { { 'u', "area:CamPushUp" } });
    CameraControl cc = r.gc.camControl;
    Transform cam = cc.cam.transform;
    // Held at the level's left end, then 64 ahead of the player.
    Assert.Equal(CameraControl.WIDTH / 2, cc.target.x, 1);
    r.Until(() => r.Pos.x > GameRun.X(14), 300);
    Assert.Equal(r.Pos.x + 64, cc.target.x, 1);
    Assert.InRange(cam.position.x, r.Pos.x + 56, r.Pos.x + 64);
    Assert.Equal(r.Pos.y + 40, cc.target.y, 1);
    // Raised by 48 inside the push area, back after it.
    Assert.True(r.Until(() => cc.pushY == 1, 60));
    // The push area raises the target by 48 above the usual 40 offset: 40 + 48 = 88.
    Assert.Equal(r.Pos.y + 88, cc.target.y, 1);
    r.Frames(40);
    Assert.Equal(r.Pos.y + 88, cam.position.y, 0);
    Assert.True(r.Until(() => cc.pushY == 0, 60));
    Assert.Equal(r.Pos.y + 40, cc.target.y, 1);
    // In world B it looks down.
    Assert.True(r.Until(() => r.player.world == Tile.World.B, 60, KeyCode.DownArrow));
    r.Frames(60);
    // In world B the vertical offset is mirrored, from +40 to -40.
    Assert.Equal(r.Pos.y - 40, cc.target.y, 1);
    // Held at the right end: the view's right edge at the start of the last column.
    r.Until(() => r.player.facing == Tile.Dir.LEFT, 600);
    // The last column starts at 39 * 16 = 624, so the target sits half a view left of 624.
    Assert.Equal(39 * 16 - CameraControl.WIDTH / 2, cc.target.x, 1);
    // A level narrower than the view is centred.
    r = Run(new[] { ".P....", "======" });
    // For 6 columns the centre is half of the last column's start: 5 * 16 / 2 = 40.
    Assert.Equal(5 * 16 / 2f, r.gc.camControl.target.x, 1);
  }

  [Fact]
  public void ShakesAlternateAndDecayAndAWeakerOneDoesNotReplaceAStronger() {
    var cc = new CameraControl(new GameObject("cam").AddComponent<Camera>());
    // Shake(0, 3) sets y to 3. Shake(-2, 0) adds x -2 and keeps y. Shake(0, 1) is weaker than 3,
    // so y stays 3.
    cc.Shake(0, 3);
    cc.Shake(-2, 0);
    cc.Shake(0, 1);
    var ys = new List<float>();
    var xs = new List<float>();
    for (int i = 0; i < 7; i++) {
      cc.Main();
      ys.Add(Mathf.Round(cc.cam.transform.localPosition.y));
      xs.Add(Mathf.Round(cc.cam.transform.localPosition.x));
    }
    // The sign flips each frame and the size drops by 1 every two frames: 3, -3, 2, -2, 1, -1, 0.
    Assert.Equal(new float[] { 3, -3, 2, -2, 1, -1, 0 }, ys);
    Assert.Equal(new float[] { -2, 2, -1, 1, 0, 0, 0 }, xs);
  }

  [Fact]
  public void TutorialAreasShowTheirPanelAndHideItOnLeaving() {
    // The second chunk's floor lies lower in its rows: areas are found relative to each chunk.
    var r = new GameRun(Level.Xml(new[] {
      ".P.00.",
      "======",
    }, new Dictionary<char, string> { { '0', "area:Tutorial0" } }), Level.Xml(new[] {
      "..........",
      "..........",
      "...1155...",
      "==========",
    }, new Dictionary<char, string> { { '1', "area:Tutorial1" }, { '5', "area:Tutorial5" } }));
    // Panels are indexed by the number in the area key, as Tutorial5 maps to t[5].
    GameObject[] t = r.gc.gameUI.tutorials;
    Assert.False(t[0].activeSelf);
    Assert.True(r.Until(() => t[0].activeSelf, 60));
    Assert.True(r.Until(() => !t[0].activeSelf, 60));
    Assert.True(r.Until(() => t[1].activeSelf, 120));
    // From one area straight into the next.
    Assert.True(r.Until(() => t[5].activeSelf, 60));
    Assert.False(t[1].activeSelf);
    Assert.True(r.Until(() => !t[5].activeSelf, 60));
  }

  [Fact]
  public void LevelWithoutPlayerShowsTheNoticeAndKeepsRunning() {
    var r = Run(new[] { "......", "======" });
    Assert.Null(r.gc.player);
    Assert.True(r.gc.gameUI.noPlayer.activeSelf);
    Assert.True(r.Frames(30));
    // The counter reads one more than the 30 frames stepped here.
    Assert.Equal(31, r.gc.frameCount);
  }
}
