using UnityEngine;

namespace AudienceNetwork
{
    /// <summary>
    /// Static wrapper with no state of its own; each call passes its argument unchanged to
    /// AdSettingsBridge.Instance.
    /// </summary>
    public class AdSettings
    {
        /**
         * Configure all future ad loads to return test ads. Add the test devices that you
         * want to get test ads on before making your ad requests.
         * @param deviceID: The ID of the test device to be added.
         */
        public static void AddTestDevice (string deviceID)
        {
            AdSettingsBridge.Instance.addTestDevice (deviceID);
        }

        /**
         * Sets the url prefix used when making ad requests.
         * @param urlPrefix: The url prefix used when making ad requests.
         */
        public static void SetUrlPrefix (string urlPrefix)
        {
            AdSettingsBridge.Instance.setUrlPrefix (urlPrefix);
        }
    }
}
