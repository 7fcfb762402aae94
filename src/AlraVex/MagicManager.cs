/*
 * Tracks the player's magic currency on top of the timestamped currency base, taking its storage
 * keys, starting amount, timestamp rule and daily free cooldown from the magic module. The
 * constructor reads the module first. It then moves any quantity found in an older binary save
 * file into player prefs, attaches listeners, and publishes the instance on the sticky provider
 * channel so listeners can obtain it. When a check finds too little magic, the magic shop screen
 * is opened.
 */
using Facebook.Unity;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using Jalbelio.Navigation;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AlraVex
{
    public class MagicManager : CurrencyWithTimestampManager<Currency.Magic>
    {
        /// <summary>
        /// These keys are handed to the base class for the stored amount and its last update time,
        /// and CheckOldMagicFile also reads the quantity key from player prefs directly.
        /// </summary>
        private const string magicLastUpdateTimeKey = "ppKeyMagicLastUpdate";
        private const string magicQuantityKey = "ppKeyMagicQuantity";
        /// <summary>
        /// GetDailyCooldown creates this lazily, and it is kept for the life of the manager.
        /// </summary>
        private FreeMagicCooldown cooldown;
        private MagicMHModule module;

        public MagicManager() : base()
        {
            module = BelriLin.GetMHModule<MagicMHModule>();
            CheckOldMagicFile();

            AttachListeners();

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<MagicManager>(this));
        }

        override protected CurrencyName GetCurrencyName()
        {
            return CurrencyName.Magic;
        }

        override protected string GetCurrencyKey()
        {
            return magicQuantityKey;
        }

        override protected string GetCurrencyTimestampKey()
        {
            return magicLastUpdateTimeKey;
        }

        override protected int GetStartingAmount()
        {
            return module.install_quantity.AsInt;
        }

        override protected void CheckAvailableCurrencyFailed()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
        }

        /// <summary>
        /// When the module's useTimestamp is off, every incoming timestamp is accepted; otherwise
        /// the base class decides.
        /// </summary>
        override protected bool IsTimestampValid(int newTimestamp, int currentTimestamp)
        {
            if (module.useTimestamp.AsBool)
            {
                return base.IsTimestampValid(newTimestamp, currentTimestamp);
            }

            return true;
        }

        /// <summary>
        /// Returns null until the module reports the free daily as active. The first active call
        /// creates the cooldown, and later calls return that same object even if the module is
        /// turned off afterwards. A thrown exception is logged, and whatever is already cached,
        /// possibly null, is returned.
        /// </summary>
        public FreeMagicCooldown GetDailyCooldown()
        {
            try
            {
                if (cooldown == null && module.IsFreeDailyActive())
                {
                    cooldown = new FreeMagicCooldown();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return cooldown;
        }

        #region Save progress

        protected void CheckOldMagicFile()
        {
            string filePath = "/magicHelper";
            // Migration runs only when the legacy file exists. Its single int is copied only if
            // player prefs return the -1 default for the quantity key, and only then is the file
            // deleted; otherwise the file stays and the stored value is kept.
            if (File.Exists(StoragePath.persistentDataPath + filePath))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder lets only int through, and any other type throws a
                // SerializationException, which the catch below logs.
                formatter.Binder = new Int32OnlyBinder();
                FileStream fileRead = File.Open(StoragePath.persistentDataPath + filePath, FileMode.Open);
                try
                {
                    int quantity = (int)formatter.Deserialize(fileRead);
                    if (MHPlayerPrefs.GetPref(magicQuantityKey, -1) == -1)
                    {
                        this.SetCurrencyQuantityAndTimestamp(0, quantity, GetCurrentTimestamp(), CurrencyUpdateSource.InternalMigration);

                        if (enabledLogging)
                            Logger.Warn("MagicManager : Found old magic save file, moved to player prefs!");

                        fileRead.Close();
                        File.Delete(StoragePath.persistentDataPath + filePath);
                    }
                    else
                    {
                        Logger.Warn("MagicManager : Found old magic save file, tried to save to playerprefs but magic value already present!");
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
                fileRead.Close();
            }
        }

        private sealed class Int32OnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int).FullName)
                {
                    return typeof(int);
                }
                throw new SerializationException("Unexpected type in old magic save file: " + typeName);
            }
        }

        #endregion Save progress
    }
}
