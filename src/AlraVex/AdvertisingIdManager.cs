/*
 * Stores the device's advertising identifier in the CIL document's custom data, if the save_ad_id
 * setting of UserManagerMHModule is on. Each time a CILManager arrives through the event bus, an
 * asynchronous identifier request is made. The callback merges the result into the "ad_id" array:
 * entries for other platforms are kept, and the entry for the current platform is replaced. The
 * merged array is then sent out as a CustomDataUpdated event.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.CIL;

using SimpleJSON;

namespace AlraVex
{
    public class AdvertisingIdManager : BelriLin
    {
        /// <summary>
        /// Used both as the custom data field that is read and as the key of the published update.
        /// </summary>
        private const string customDataKey = "ad_id";
        private bool enabled;
        public AdvertisingIdManager()
        {
            var userManagerMHModule = GetMHModule<UserManagerMHModule>();
            // Read only here, so the setting at construction time holds for the object's lifetime;
            // a missing module leaves the feature off.
            enabled = userManagerMHModule!=null && userManagerMHModule.save_ad_id.AsBool;

            AddListeners();
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) =>
            {
                // The current document is passed in at this moment, and the callback below reads
                // its custom data when it runs.
                CheckAdvertisingIdentifier(e.instance.currentDocument);
            });
        }

        private void CheckAdvertisingIdentifier(CILDocument cilDocument)
        {
            if (!enabled)
                return;
            
            if (cilDocument == null || !cilDocument.success)
            {
                Logger.Error("AdvertisingIdManager received invalid cil document!");
                return;
            }

            DeviceUtils.AdvertisingIdCallback callback = new DeviceUtils.AdvertisingIdCallback((advertisingIdentifier, trackingEnabled) =>
            {
                // Throws for any configured platform other than Android or iPhone, before anything
                // is built or published.
                string platform = GetPlatform();
                Log("Recevied adid:" + advertisingIdentifier + ", enabled:" + trackingEnabled);

                var customData = cilDocument.projectCustomDataFields;
                JSONArray adIdData = new JSONArray();
                if (customData != null && customData[customDataKey] != null)
                {
                    var saveArray = customData[customDataKey].AsArray;
                    foreach (JSONNode node in saveArray)
                    {
                        // Entries for the current platform are dropped so that the fresh one
                        // appended below replaces them. For example, a stored array with an
                        // android and an ios entry, on Android, becomes the ios entry followed by
                        // the new android entry.
                        if (node["p"].Value != platform)
                        {
                            // Copied entries are rebuilt from id, e and p only; "e" is coerced to
                            // a bool.
                            JSONClass jsonObject = new JSONClass();
                            jsonObject.Add("id", new JSONData(node["id"].Value));
                            jsonObject.Add("e", new JSONData(node["e"].AsBool));
                            jsonObject.Add("p", new JSONData(node["p"].Value));
                            adIdData.Add(jsonObject);
                        }
                    }
                }

                Log("Adding adId to cil :" + advertisingIdentifier + ", enabled:" + trackingEnabled + ", platform:" + platform);
                JSONClass jsonObject2 = new JSONClass();
                jsonObject2.Add("id", new JSONData(advertisingIdentifier));
                jsonObject2.Add("e", new JSONData(trackingEnabled));
                jsonObject2.Add("p", new JSONData(platform));
                adIdData.Add(jsonObject2);

                EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(new CilEventChannel.CustomDataUpdated(customDataKey, adIdData, false));
            });

            // A false result is only logged.
            bool result = DeviceUtils.GetAdvertisingIdentifierAsync(callback);
            if (!result)
            {
                Logger.Error("Do not call DeviceUtils.GetAdvertisingIdentifierAsync on platforms that do not support it!");
            }
        }

        private string GetPlatform()
        {
            // Uses the configured project platform rather than the runtime one.
            switch (ConfigManager.ConfigMain.projectUnityPlatform)
            {
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";

                default:
                    throw new System.NotImplementedException(ConfigManager.ConfigMain.projectUnityPlatform + " platform not supoorted");
            }
        }
    }
}
