/*
 * Native ad callback signatures, plus a public one that reports a validation result as a bool;
 * each internal form takes an integer id first.
 */
namespace AudienceNetwork {
  public delegate void FBNativeAdHandlerValidationCallback(bool success);

  public delegate void FBNativeAdBridgeErrorCallback(string error);
  delegate void FBNativeAdBridgeErrorExternalCallback(int uniqueId, string error);

  public delegate void FBNativeAdBridgeCallback();
  delegate void FBNativeAdBridgeExternalCallback(int uniqueId);
}
