/*
 * Records whether a rate-us modal has been shown. Player prefs always hold the flag. With the CIL
 * option, the player tower storage is checked first, and when it is absent, the current CIL
 * document's custom data field. The instance methods fetch those two providers through the event
 * bus and are paired with Clear.
 */
using Jalbelio.Events;
using Jalbelio.CIL;

public class RateHelper
{
    #region Private values
    static string alreadyShownRateModalPrefsKey = "alreadyShownRateModalPrefsKey";
    static string alreadyShownRateModalCIlDocumentKey = "rate_us_seen";
    #endregion

    public enum RateModalType
    {
        likeUs,
        rateUs
    }

    public RateHelper()
    {
    }

    public PlayerStorageTowerBase GetTowerStorage()
    {
        PlayerStorageTowerBase storage = null;
        // The local is returned right after AddListener, so the result is non-null only when the
        // callback runs during that call; otherwise null comes back.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) => {
            storage = ev.instance;
        });
        return storage;
    }

    public CILDocument GetCurrentCILDocument()
    {
        CILDocument currentDocument = null;
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) => {
            currentDocument = ev.instance.currentDocument;
        });
        return currentDocument;
    }

    public void Clear()
    {
        EventBus.Instance.RemoveAllListeners(this);
    }

    #region Static functions
    /// <summary>
    /// Example with savedInCIL: when storage is present with RateUsSeenByClient false and prefs
    /// true, true is copied into the storage and returned. When storage and CIL document are both
    /// absent, the result comes from prefs alone.
    /// </summary>
    public static bool WasRateModalShown(bool savedInCIL = false)
    {
        if (savedInCIL)
        {
            var helper = new RateHelper();
            var wombStorage = helper.GetTowerStorage();
            var cilDocument = helper.GetCurrentCILDocument();
            helper.Clear();

            if (wombStorage != null)
            {
                if (wombStorage.RateUsSeenByClient)
                {
                    return true;
                }
                else
                {
                    bool aRateModalHasBeenShown = MHPlayerPrefs.GetPref(alreadyShownRateModalPrefsKey, false);
                    if (aRateModalHasBeenShown)
                    {
                        wombStorage.RateUsSeenByClient = true;
                        return true;
                    }
                }
            }
            else
            {
                if (cilDocument != null)
                {
                    // A missing field falls through to the prefs value below.
                    if (cilDocument.projectCustomDataFields[alreadyShownRateModalCIlDocumentKey] != null)
                    {
                        return cilDocument.projectCustomDataFields[alreadyShownRateModalCIlDocumentKey].AsBool;
                    }
                }
            }
        }

        bool aRateModalHasBeenShown2 = MHPlayerPrefs.GetPref(alreadyShownRateModalPrefsKey, false);
        return aRateModalHasBeenShown2;
    }

    public static void SetRateModalShown(bool wasShown, bool saveInCil = false)
    {
        if (saveInCil)
        {
            var helper = new RateHelper();
            var wombStorage = helper.GetTowerStorage();
            var cilDocument = helper.GetCurrentCILDocument();

            if (wombStorage != null)
            {
                wombStorage.RateUsSeenByClient = wasShown;
            }
            else if (cilDocument != null)
            {
                // The CIL value is sent as the bool's string form ("True" or "False") through an
                // event instead of being written directly.
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(alreadyShownRateModalCIlDocumentKey, wasShown.ToString()));
            }
        }

        // Prefs are written whatever the CIL option, so the plain WasRateModalShown check sees the
        // same value.
        MHPlayerPrefs.SetPref(alreadyShownRateModalPrefsKey, wasShown);
    }
    #endregion
}
