using UnityEngine.Advertisements;

/// <summary>
/// Answers whether the player bought the removal of ads (the billing service knows).
/// </summary>
public class AdsManager {
  public const string REMOVE_ADS = "remove_ads";

  public static AdsManager instance = new AdsManager();

  public bool AreAdsRemoved() {
    return Purchases.Owns(REMOVE_ADS);
  }
}
