using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// The names from GetAvailableAssetNames are the keys for GetImageByteArray, GetText and
    /// PerformClick.
    /// </summary>
    public interface ICustomNativeTemplateClient
    {
        // Returns the template id.
        string GetTemplateId();

        // Returns the image asset with the assetName.
        byte[] GetImageByteArray(string key);

        // Returns a list of all asset names, including image and strings.
        List<string> GetAvailableAssetNames();

        // Return the string asset for the given key, or null if not found.
        string GetText(string key);

        // Performs a click simulation on the asset for the given key.
        void PerformClick(string assetName);

        // Records a custom native ad impression.
        void RecordImpression();
    }
}
