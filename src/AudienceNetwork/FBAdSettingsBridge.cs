/*
 * Declares ad size options and an internal contract for adding test devices and setting URL
 * prefixes.
 */
using UnityEngine;

namespace AudienceNetwork {
  public enum AdSize
  {
      BANNER_HEIGHT_50,
      BANNER_HEIGHT_90,
      RECTANGLE_HEIGHT_250,
  }
  internal interface IAdSettingsBridge
  {
      void addTestDevice(string deviceID);
      void setUrlPrefix(string urlPrefix);
  }
}
