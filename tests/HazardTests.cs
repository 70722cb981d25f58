using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HazardTests {
  static GameRun Run(string[] rows, string key, string extra = "") =>
    new GameRun(Level.Xml(rows, new Dictionary<char, string> { { 'x', key } }, extra));

  static T Find<T>(GameRun run) where T : Tile => run.gc.map.allTiles.OfType<T>().First();

  // The player's path over 130 frames from its checkpoint: a jump on frame 5, then it runs off
  // the ledge after column 8 and falls to the lower floor.
  static List<Vector3> Track(GameRun run) {
    var path = new List<Vector3>();
    for (int i = 0; i < 130; i++) {
      run.Frames(1, i == 5 ? new[] { KeyCode.UpArrow } : new KeyCode[0]);
      path.Add(run.Pos);
    }
    return path;
  }

  [Theory]
  [InlineData("entity:MineA", "")]
  [InlineData("entity:SawA", "<path x=\"14\" y=\"0\" pts=\"[14,0]>[14,2]\"/>")]
  [InlineData("floor:Spikes", "")]
  [InlineData("entity:ShooterA%", "")]
  public void HazardKillsAndContinueRevivesAtTheCheckpoint(string hazard, string path) {
    // The hazard is at column 14, by the lower floor: a saw starts on row 0, above the player's
    // reach, and comes down its path; spikes take the floor cell.
    int row = hazard.Contains("Saw") ? 0 : hazard.StartsWith("floor") ? 3 : 2;
    var rows = new[] { "", "..P", "=========", ".........============" };
    rows[row] = rows[row].PadRight(15, '.').Remove(14, 1).Insert(14, "x");
    var run = Run(rows, hazard, path);
    var before = Track(run);
    Assert.True(before.Max(v => v.y) > before[0].y + 20 && before.Last().y < before[0].y - 8);
    Assert.True(run.Until(() => !run.player.active, 300));
    Assert.Contains("DEATH", run.Out);
    Assert.False(run.player.gameObject.activeSelf);
    // The shot kills before the player reaches the shooter.
    if (hazard.Contains("Shooter")) Assert.True(run.Pos.x < GameRun.X(14) - 16);
    run.Frames(GameController.GAME_OVER_DELAY - 2);
    Assert.DoesNotContain("popup: continue", run.Out);
    run.Frames(1);
    Assert.Contains("popup: continue from checkpoint 1", run.Out);
    Assert.Equal(GameController.State.CHECKPOINT_PROMPT, run.gc.state);
    run.Press("continue");
    Assert.True(run.player.active);
    Assert.Equal("walkARight", run.player.anim.name);
    Assert.Equal(GameController.State.NORMAL, run.gc.state);
    Assert.Equal(before[0].x, run.Pos.x, 0);
    // The revived player runs, jumps and falls off the ledge as it did at the start.
    var after = Track(run);
    for (int i = 0; i < before.Count; i++) {
      Assert.True(Vector3.Distance(before[i], after[i]) < 2, $"frame {i}: {before[i]} {after[i]}");
    }
  }

  // Death 98 columns past the checkpoint: the revive's camera jump leaves the map's whole window.
  [Fact]
  public void ReviveFarBehindTheDeathRebuildsTheFloorAtTheCheckpoint() {
    var run = Run(new[] { "..P", new string('=', 100) + "x" + new string('=', 29) }, "floor:Spikes");
    float y = run.Pos.y;
    Assert.True(run.Until(() => run.gc.state == GameController.State.CHECKPOINT_PROMPT, 1800));
    Assert.True(run.Pos.x > GameRun.X(98));
    run.Press("continue");
    run.Frames(30);
    Assert.Equal(y, run.Pos.y, 0);
    Assert.InRange(run.Pos.x, GameRun.X(3), GameRun.X(6));
  }

  [Fact]
  public void RunnerChasesThePlayerAndDiesOnSpikes() {
    // One spike cell (column 7) between the player and a runner facing it.
    var run = Run(new[] {
      "..P.........x...",
      "=======^========",
    }, "entity:RunnerA%");
    Runner r = Find<Runner>(run);
    float x0 = r.transform.localPosition.x;
    run.Frames(10);
    Assert.True(r.running);
    Assert.True(r.transform.localPosition.x < x0 - 10);
    Assert.True(run.Until(() => !r.gameObject.activeSelf, 120));
    Assert.Contains("event: Kill RunnerA", run.Out);
    // It died on the spike cell, not on the floor beside it.
    Assert.InRange(r.transform.localPosition.x, GameRun.X(7) - 12, GameRun.X(7) + 12);
    Assert.True(run.player.active);
  }

  [Theory]
  [InlineData(true)]
  [InlineData(false)]
  public void RunnerDiesWhenStompedAndKillsWhenMetSideOn(bool jump) {
    // The runner faces away from the player, so it never sees it and stays idle.
    var run = Run(new[] {
      "..P.....x.......",
      "================",
    }, "entity:RunnerA");
    Runner r = Find<Runner>(run);
    run.Until(() => run.Pos.x >= r.transform.localPosition.x - 48);
    Assert.False(r.running);
    if (jump) run.Frames(1, KeyCode.UpArrow);
    Assert.True(run.Until(() => !run.player.active || !r.gameObject.activeSelf, 120));
    Assert.Equal(jump, run.player.active);
    Assert.Equal(!jump, r.gameObject.activeSelf);
    if (jump) {
      Assert.Contains("event: Kill RunnerA", run.Out);
      Assert.Equal("stompARight", run.player.anim.name);
    }
  }

  // The runner catches the player far from its home column, which has left the map's window
  // by then: the revive's reset kills it.
  [Fact]
  public void ReviveKillsARunnerThatChasedFarFromHome() {
    var run = Run(new[] {
      "...x.........P" + new string('.', 66),
      new string('=', 80),
    }, "entity:RunnerA");
    Runner r = Find<Runner>(run);
    Assert.True(run.Until(() => run.gc.state == GameController.State.CHECKPOINT_PROMPT, 900));
    run.Press("continue");
    Assert.Equal("dead", r.id);
    Assert.DoesNotContain(r, run.gc.map.actors);
  }

  [Fact]
  public void ShooterFiresAtThePlayerInSight() {
    // 'x' faces the player; 'k' faces away from it.
    var run = new GameRun(Level.Xml(new[] {
      "..P.........x.k.",
      "================",
    }, new Dictionary<char, string> { { 'x', "entity:ShooterA%" }, { 'k', "entity:ShooterA" } }));
    Assert.True(run.Until(() => run.gc.map.actors.OfType<Bullet>().Any(), 120));
    Bullet b = run.gc.map.actors.OfType<Bullet>().Single();
    Assert.Equal(GameRun.X(12), b.source.transform.localPosition.x, 1);
    float x = b.transform.localPosition.x;
    run.Frames(3);
    Assert.True(b.transform.localPosition.x < x - 8);
    Assert.Contains("sound: shoot", run.Out);
  }

  [Fact]
  public void BatTurnsAtAWall() {
    var run = Run(new[] {
      "..x...#...P.....",
      "================",
    }, "entity:BatA");
    Bat b = Find<Bat>(run);
    Assert.True(run.Until(() => b.facing == Tile.Dir.LEFT, 120));
    // It turned at the wall's left side (column 6), then flies back.
    float x = b.transform.localPosition.x;
    Assert.InRange(x, GameRun.X(6) - 20, GameRun.X(6) - 8);
    run.Frames(10);
    Assert.True(b.transform.localPosition.x < x - 8);
  }

  // A jump that comes down on the bat kills it; meeting it side-on kills the player.
  [Theory]
  [InlineData(300, "event: Kill BatA")]
  [InlineData(-1, "DEATH")]
  public void BatDiesWhenStompedAndKillsSideOn(int jumpFrame, string line) {
    var run = Run(new[] {
      "..P.......................x..........#",
      "......................................#",
      "=======================================",
    }, "entity:BatA");
    for (int f = 0; f < 400; f++) {
      run.Frames(1, f == jumpFrame ? new[] { KeyCode.UpArrow } : new KeyCode[0]);
    }
    Assert.Contains(line, run.Out);
  }

  [Fact]
  public void EndCannonPlaysTheEndingAndQuits() {
    var run = Run(new[] {
      "..P......x.....",
      "===============",
    }, "entity:EndCannon");
    Assert.True(run.Until(() => run.gc.state == GameController.State.ENDING, 120));
    Assert.Equal(Player.State.ENDING, run.player.state);
    Assert.Contains("achievement: ENDING", run.Out);
    // The movie plays on, then the game quits.
    Assert.True(run.Frames(30));
    Assert.False(run.Frames(300));
    Assert.Contains("event: End", run.Out);
  }
}
