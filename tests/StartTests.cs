using System.IO;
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
}
