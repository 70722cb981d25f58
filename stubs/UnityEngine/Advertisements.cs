// Stand-in for the Unity engine, not the engine: ads and billing. It answers "not paid" unless
// the test assembly (InternalsVisibleTo "Tests") called Grant: no file, setting or argument can
// make it say paid.
using System.Collections.Generic;

namespace UnityEngine.Advertisements {
  public static class Purchases {
    static readonly HashSet<string> granted = new HashSet<string>();

    public static bool Owns(string productId) => granted.Contains(productId);

    internal static void Grant(string productId) => granted.Add(productId);

    internal static void Clear() => granted.Clear();
  }
}
