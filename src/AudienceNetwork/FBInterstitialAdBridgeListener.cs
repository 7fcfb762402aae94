/*
 * Interstitial ad callback signatures; each internal form adds a leading integer id to the
 * matching public form.
 */
namespace AudienceNetwork {
  public delegate void FBInterstitialAdBridgeErrorCallback(string error);
  delegate void FBInterstitialAdBridgeErrorExternalCallback(int uniqueId, string error);

  public delegate void FBInterstitialAdBridgeCallback();
  delegate void FBInterstitialAdBridgeExternalCallback(int uniqueId);
}
