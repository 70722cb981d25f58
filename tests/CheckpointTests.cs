/*
 * Plays small levels through GameRun, presses pop-up buttons by name, and checks the gem count,
 * the saved prefs and the console lines. Choices persist in PlayerPrefs: "checkpoint" holds the
 * selected chunk's name, "checkpoint:" plus a chunk name is 1 once that checkpoint is unlocked,
 * and each gem is saved under its chunk, cell and key. run.Start begins a new game on the same
 * prefs file, and GameController.gems carries over into it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class CheckpointTests {
  // c0 holds the start (always unlocked); c1's checkpoint (column 14, trigger just left of it) is
  // locked and costs 10 gems.
  static GameRun TwoChunks() => new GameRun(Level.Xml(new[] { "..P", new string('=', 10) }),
    Level.Xml(new[] { "....P", new string('=', 10) }));

  static void Prompt(GameRun run) {
    Assert.True(run.Until(() => run.gc.state == GameController.State.CHECKPOINT_PROMPT, 300));
  }

  [Fact]
  public void LockedCheckpointUnlocksForGemsAndIsTheStartAfterARestart() {
    var run = TwoChunks();
    Prompt(run);
    Assert.Contains("popup: unlock checkpoint 2 for 10 gems, 0 collected", run.Out);
    Assert.Equal(0, PlayerPrefs.GetInt("checkpoint:c1", 0));
    // Set directly: unlocking takes 10 of the 12 gems, which leaves 2.
    GameController.gems = 12;
    run.Press("unlock");
    run.Frames(1);
    Assert.Equal(2, GameController.gems);
    Assert.Equal(1, PlayerPrefs.GetInt("checkpoint:c1", 0));
    Assert.Equal("c1", PlayerPrefs.GetString("checkpoint", null));
    Assert.Equal(GameController.State.NORMAL, run.gc.state);
    Assert.Equal(0, run.gc.popUpHolder.transform.childCount);
    Assert.Equal(Checkpoint.State.SELECTED, run.player.checkpoint.state);

    // Same prefs, new game: c0 is 10 columns wide, so c1 starts at column 10, and its P at index 4
    // puts the checkpoint at column 14.
    run.Start();
    Assert.Same(Map.chunks["c1"], Player.checkpointChunk);
    Assert.Equal(GameRun.X(14), run.Pos.x, 1);
    Assert.Equal(Checkpoint.State.SELECTED, run.player.checkpoint.state);
  }

  [Fact]
  public void TooFewGemsClosesAndResumes() {
    var run = TwoChunks();
    Prompt(run);
    // One short of the cost of 10, so nothing is spent or saved and c0 stays the selected
    // checkpoint.
    GameController.gems = 9;
    run.Press("unlock");
    Assert.Contains("popup: not enough gems", run.Out);
    Assert.Equal(9, GameController.gems);
    Assert.Equal(0, PlayerPrefs.GetInt("checkpoint:c1", 0));
    Assert.Equal("c0", PlayerPrefs.GetString("checkpoint", null));
    Assert.Equal(GameController.State.NORMAL, run.gc.state);
    // Play goes on: on a key the player runs again, and the locked checkpoint prompts again on
    // the way back from the map's end.
    float x = run.Pos.x;
    run.Frames(10, KeyCode.RightArrow);
    Assert.True(run.Pos.x > x + 4);
    Prompt(run);
    run.Press("close");
    run.Frames(1);
    Assert.Equal(GameController.State.NORMAL, run.gc.state);
    Assert.Equal(0, run.gc.popUpHolder.transform.childCount);
  }

  [Fact]
  public void WithAdsRemovedALockedCheckpointUnlocksAtOnce() {
    // Granted before the run starts and cleared in finally, because the purchase state is static
    // and would reach later tests.
    Purchases.Grant("remove_ads");
    try {
      var run = TwoChunks();
      Assert.True(run.Until(() => PlayerPrefs.GetString("checkpoint", null) == "c1", 300));
      Assert.Equal(1, PlayerPrefs.GetInt("checkpoint:c1", 0));
      Assert.DoesNotContain("popup:", run.Out);
      Assert.Equal(GameController.State.NORMAL, run.gc.state);
    } finally {
      Purchases.Clear();
    }
  }

  // Gems collected in one game and not spent are there to spend in the next.
  [Fact]
  public void GemsHeldSurviveANewStartAndUnlock() {
    // Ten gems follow P on the first chunk's row, exactly the unlock cost.
    var run = new GameRun(Level.Xml(new[] { "..Pgggggggggg", new string('=', 13) }),
      Level.Xml(new[] { "....P", new string('=', 10) }));
    Assert.True(run.Until(() => GameController.gems == 10, 300));
    run.Start();
    Assert.Equal(10, GameController.gems);
    Prompt(run);
    Assert.Contains("popup: unlock checkpoint 2 for 10 gems, 10 collected", run.Out);
    run.Press("unlock");
    Assert.Equal("c1", PlayerPrefs.GetString("checkpoint", null));
    run.Start();
    // The 10 gems went on the unlock, so the next game starts with none.
    Assert.Equal(0, GameController.gems);
  }

  [Fact]
  public void CollectedGemIsSavedCountedAndStaysCollected() {
    var run = new GameRun(Level.Xml(new[] { "..P..g.......", "=============" }));
    Assert.True(run.Until(() => GameController.gems == 1, 300));
    // The gem's key joins the chunk name, the cell (column 5, row 0) and the tile key.
    Assert.Equal(1, PlayerPrefs.GetInt("c0(5,0)GemA", 0));
    Assert.Equal(1, Map.chunks["c0"].gemsCollected);
    Assert.Contains("sound: gem1", run.Out);

    // After a restart it shows collected and running over it counts nothing.
    run.Start();
    Gem g = run.gc.map.allTiles.OfType<Gem>().Single();
    Assert.Equal("collectedA", g.anim.name);
    int gems = GameController.gems;
    run.Frames(200);
    Assert.Equal(gems, GameController.gems);
    // Start reuses the same log, so Out spans both games and must still hold only the first game's
    // gem sound.
    Assert.Single(run.Out.Split('\n'), l => l.StartsWith("sound: gem"));
  }
}
