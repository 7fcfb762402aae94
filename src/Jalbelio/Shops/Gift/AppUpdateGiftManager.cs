/*
 * Grants a one-time currency gift to returning players once per configured app version, then opens
 * a gift screen. If the module is enabled, the constructor listens for the stats and CIL providers
 * and reconciles the collected flag in player prefs with CIL custom data. While the gift is
 * uncollected, it also listens for game start, game stop and gift claims. At game start, or when
 * CIL arrives during a running game, it checks the collected flag, the major.minor version match
 * and the player's lifetime before granting. It publishes itself as a provider.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Currencies;
using System;
using Jalbelio.Navigation;
using AlraVex;
using Jalbelio.Tower.Menu;
using Jalbelio.CIL;
namespace Jalbelio.Shops.Gift
{
    public class AppUpdateGiftManager : BelriLin
    {
        private const string keyGiftCollected = "update_gift_collected_";
        private AppUpdateGiftManagerMHModule module;
        private CILManager cilManager;
        private StatsManager statsManager;
        /// <summary>
        /// True between StartGame and BeforeStopGame, so a CIL provider that arrives mid-game can
        /// still trigger the check.
        /// </summary>
        private bool gameRunning = false;

        public AppUpdateGiftManager()
        {
            module = GetMHModule<AppUpdateGiftManagerMHModule>();

            // A missing or disabled module leaves the manager with no listeners and not published
            // as a provider.
            if (module == null || !module.enabled.AsBool)
                return;
                
            GetManagers();

            // Game and claim listeners are skipped once this version's gift is collected.
            if (!Collected)
                AddListeners();

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<AppUpdateGiftManager>(this));
        }

        /// <summary>
        /// With valid_version "1.46" the key is "update_gift_collected_1_46", so each configured
        /// version has its own flag in player prefs and in CIL.
        /// </summary>
        string GetKey() {
            return keyGiftCollected + module.valid_version.AsString.Replace(".", "_");
        }

        bool Collected {
            get {
                return MHPlayerPrefs.GetPref(GetKey(), false);
            }
            // Every write goes to player prefs and, with sync on, is also pushed to CIL as "True"
            // or "False".
            set {
                MHPlayerPrefs.SetPref(GetKey(), value);

                if(module.sync_with_cil.AsBool)
                    EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(GetKey(), value.ToString()));
            }
        }

        bool VersionMatch {
            get {
                try {
                    Version current = ConfigManager.ConfigVersion.GetFullVersionParsed();
                    string versionString = module.valid_version.AsString;
                    Version valid = new Version(versionString);
                    // Only major and minor are compared: app 1.46.3 matches "1.46" but 1.47.0 does
                    // not. A parse failure is logged and counts as no match.
                    return current.Major == valid.Major && current.Minor == valid.Minor;
                }
                catch(Exception e) {
                    Logger.Error("Could not parse app version or gift version. " + e.Message);
                    return false;
                }
            }
        }

        void GetManagers() {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, (e) => {
                statsManager = e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) => {
                cilManager = e.instance;

                // Moves both stores toward collected. A remote true overwrites a local false, and
                // the setter then republishes it. A local true is pushed to CIL when the remote
                // says false. A missing field is left alone.
                if(module.sync_with_cil.AsBool && cilManager.currentDocument != null && cilManager.currentDocument.success) {
                    if(cilManager.currentDocument.projectCustomDataFields[GetKey()] != null) {
                        bool c = cilManager.currentDocument.projectCustomDataFields[GetKey()].AsBool;

                        if(c && !Collected) {
                            this.Log("CIL says we already collected, mark local Collected to true!");
                            Collected = true;
                        }
                        else if(!c && Collected) {
                            EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(GetKey(), Collected.ToString())); 
                        }
                    }
                }

                // ShouldShowGiftModal refuses to decide until CIL is ready, so a game start that
                // came before CIL is retried here.
                if(gameRunning)
                    CheckAndShowModal();
            });

            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, (e) => {
                cilManager = e.manager;

                // Written directly rather than through Collected, so this reset is not published
                // to CIL. The flag is then restored if CIL says it was collected.
                MHPlayerPrefs.SetPref(GetKey(), false);

                if(module.sync_with_cil.AsBool && cilManager.currentDocument != null && cilManager.currentDocument.success) {
                    if(cilManager.currentDocument.projectCustomDataFields[GetKey()] != null) {
                        bool c = cilManager.currentDocument.projectCustomDataFields[GetKey()].AsBool;

                        if(c && !Collected) {
                            Collected = true;
                        }
                    }
                }
            });
        }

        void AddListeners() {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

            EventBus.Instance.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftModalClaimed);
        }

        void RemoveListeners() {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public bool ShouldShowGiftModal() {
            bool valid = true;

            // With sync on, nothing is decided until the CIL document exists.
            if(module.sync_with_cil.AsBool && (cilManager == null || cilManager.currentDocument == null)) {
                this.Log("NOT showing modal because CIL is not ready!");
                return false;
            }

            bool collected = Collected;
            bool versionMatch = VersionMatch;
            bool lifetimeMatch = false;
            int playedGames = statsManager.GetNumPlayedGames();

            if(!module.sync_with_cil.AsBool)  {
                // A player counts as returning when their lifetime is above zero or more than one
                // game has been played. For example, a first session with one game played does not
                // qualify.
                lifetimeMatch = MHSessionID.GetUserLifetime() > 0 || playedGames > 1;
            }
            else {
                lifetimeMatch = cilManager.currentDocument.GetCurrentProjectLifetime() > 0 || playedGames > 1;
            }
            
            // A new player is marked collected for this version, so later automatic checks skip
            // the gift.
            if(lifetimeMatch == false) {
                this.Log("Marking collected TRUE because we think this is a new user!");
                Collected = true;
                collected = true;
            }

            this.Log("conditions for showing modal: Collected=" + collected + " VersionMatch=" + versionMatch + " Lifetime=" + lifetimeMatch);
            // Shows only when the gift is not collected, the version matches and the player counts
            // as returning.
            return collected == false && versionMatch && lifetimeMatch == valid;
        }

        void AtStartGame(GameChannel.StartGame e) {
            gameRunning = true;

            if(module.show_at_game_start.AsBool)
                CheckAndShowModal();
        }

        void AtBeforeStopGame(GameChannel.BeforeStopGame e) {
            gameRunning = false;
        }

        void AtGiftModalClaimed(ShopChannel.GiftModalClaimed e) {
            switch (e.giftType)
            {
                case GiftModal.GiftType.Update:
                    switch (e.currency)
                    {
                        case CurrencyName.Magic:
                            int currentMagic = 0;
                            // currentMagic stays 0 unless the callback runs before Publish
                            // returns. The visual update then animates from the balance minus the
                            // claimed quantity up to the balance: with 12 held and 2 claimed, it
                            // goes from 10 to 12.
                            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) => {
                                currentMagic = magic;
                            })));

                            EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>(currentMagic -  e.currencyQuantity, currentMagic, CurrencyUpdateSource.UpdateReward));
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }

        void CheckAndShowModal() {
            if(!ShouldShowGiftModal())
                return;

            ShowModal();           
        }

        void ShowModal() {
            // The currency is granted before the screen opens, and Collected is set before the
            // Open event, so any later check returns false.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(module.GetCurrencyName(), module.currency_quantity.AsInt, CurrencyUpdateSource.UpdateReward));

            this.Log("Showing App update gift modal, mark Collected to true");
            Collected = true;
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.GiftScreen(Navigation.Manager.ScreenType.Modal, null)));
        }

        public void Reset() {
            // Only debug builds can reset. RemoveAllListeners drops every listener this object
            // holds, including the provider and reset-flag ones, and only the game and claim
            // listeners are added back.
            if (!UnityEngine.Debug.isDebugBuild)
                return;

            Collected = false;
            RemoveListeners();
            AddListeners();
        }

        public void ForceShowModal() {
            // Bypasses every ShouldShowGiftModal condition, but still grants the currency and
            // marks the gift collected.
            ShowModal();
        }
    }
}
