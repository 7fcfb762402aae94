/*
 * Ad view callback signatures; each internal variant puts an integer id before the public
 * variant's parameters.
 */
namespace AudienceNetwork {
  public delegate void FBAdViewBridgeErrorCallback(string error);
  delegate void FBAdViewBridgeErrorExternalCallback(int uniqueId, string error);

  public delegate void FBAdViewBridgeCallback();
  delegate void FBAdViewBridgeExternalCallback(int uniqueId);
}
