/*
 * Rewarded video callback signatures; each internal form takes an integer id before the public
 * form's parameters.
 */
namespace AudienceNetwork {
  public delegate void FBRewardedVideoAdBridgeErrorCallback(string error);
  delegate void FBRewardedVideoAdBridgeErrorExternalCallback(int uniqueId, string error);

  public delegate void FBRewardedVideoAdBridgeCallback();
  delegate void FBRewardedVideoAdBridgeExternalCallback(int uniqueId);
}
