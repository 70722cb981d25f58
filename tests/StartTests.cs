using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests {
  public static string Flat(int w = 40, string entities = "...P") => Level.Xml(new[] {
    entities,
    new string('=', w),
  });

  [Fact]
  public void PlayerStartsAtTheSavedCheckpoint() {
    string prefs = Path.GetTempFileName();
    PlayerPrefs.filePath = prefs;
    PlayerPrefs.SetString("checkpoint", "c1");
    var run = new GameRun(new System.Collections.Generic.Dictionary<string, string> {
      { "c0", Flat() }, { "c1", Flat(30, ".....P") } }, null, prefs);
    Assert.Equal(2, Map.chunkList.Count);
    Assert.Same(Map.chunks["c1"], Player.checkpointChunk);
    // Chunk c1 starts at column 40; its Player cell is column 45, feet on the floor.
    Assert.Equal(GameRun.X(45), run.Pos.x, 1);
    run.Frames(20);
    Assert.Equal(Player.State.IDLE, run.player.state);
    Assert.True(run.player.stats.onFloor > 0);
    Assert.True(run.Pos.x > GameRun.X(45));
  }

  // Every tile key Tile.CreateTile knows is in the debugging level: the camera sweeps the whole
  // map so every strip is built, and no scene or member is missing on the way.
  [Fact]
  public void DebuggingLevelBuildsEveryTile() {
    var run = new GameRun();
    var built = new HashSet<string>();
    for (float x = run.gc.camControl.cam.transform.position.x; x < Map.width * 16; x += 64) {
      run.gc.camControl.cam.transform.localPosition = new Vector3(x, 0, -10);
      run.gc.map.ChunkCheck();
      built.UnionWith(run.gc.map.allTiles.Select(t => t.GetType().Name));
    }
    Assert.Equal(Map.width, run.gc.map.rightX);
    Assert.Subset(built, new HashSet<string> { "AnimTile", "Bat", "Bird", "Checkpoint", "Door",
      "EndCannon", "Gem", "Mine", "Pipe", "Portal", "Runner", "Saw", "Shame", "Shooter", "Space",
      "Spike", "Spikes", "Spring", "StopPole", "Switch", "Tile", "Walker" });
    Assert.DoesNotContain("no anim scene", run.Out);
  }
}
