/// <summary>
/// Random numbers from a fixed seed, so runs repeat; each new game starts the sequence over.
/// </summary>
public static class Rng {
  public const int SEED = 1;
  static System.Random random;
  static GameController game;

  static System.Random Random() {
    if (random == null || game != GameController.inst) {
      game = GameController.inst;
      random = new System.Random(SEED);
    }
    return random;
  }

  // In [0, max).
  public static float GetFloat(float max) {
    float f = (float)(Random().NextDouble() * max);
    // The cast to float can round up to max itself.
    return f < max ? f : 0f;
  }

  // In 1..n.
  public static int GetInt1(int n) {
    return Random().Next(1, n + 1);
  }
}
