/*
 * Keeps the local player's profile and paying status, storing the status in player prefs and
 * merging it with the status that the CILManager reports. The constructor first migrates any
 * legacy binary save, then loads or sets up the stored status, creates the login-time tracker, and
 * subscribes to events. Successful purchases promote the status through UpdatePlayerStatus, and
 * ResetDeviceFlags brings in the AI level and paying status from a new CIL document. The
 * CILManager reference arrives later through the provider channel, so until then every read uses
 * the locally stored value.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

using UnityEngine;

using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Events;
using PayingStatus = DRADAFEN.PayingStatus;
using PurchaseResult = DRADAFEN.PurchaseResult;
using Jalbelio.CIL;
using Jalbelio.UserLoginTimes;

namespace AlraVex
{
	public class UserManager : BelriLin
	{
		/// <summary>
		/// Pref key for the local paying status, stored as the enum's int value; a read of -1 means
		/// nothing is stored yet.
		/// </summary>
		protected const string userPayingStatusKey = "ppKeyUserPayingStatus";

		protected Player _userPlayer;
		protected CILManager cilManager;
		protected UserExtraInfo userExtraInfo;
		protected AdvertisingIdManager adIdManager;

		public UserLoginTimesManager loginTimesManager;
		
		protected PayingStatus payingStatus = PayingStatus.nonPayer;

        public UserManager()
        {
            // Runs before the pref read below, so a status moved out of the legacy file is picked
            // up as the stored value.
            CheckOldUserFile();
			InitAdvertisingIdCollector();
			userExtraInfo = new UserExtraInfo();
            int storagedPayingStatus = MHPlayerPrefs.GetPref(userPayingStatusKey, -1);
            if (storagedPayingStatus != -1)
			{
		  		payingStatus = (PayingStatus)storagedPayingStatus;
            }
			else
			{
				// Nothing is stored, so going through the setter writes nonPayer to prefs; the
				// field already holds nonPayer, so no change event is published.
				UserPayingStatus = PayingStatus.nonPayer;
			}

            //NOTE: Ensure its always after paying status
            loginTimesManager = new UserLoginTimesManager();

            // Offers this instance on the provider channel so listeners can obtain it; the
            // CILManager arrives on the same kind of channel below and fills cilManager.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<UserManager>(this));
			// Reading userPlayer here creates the player if it does not exist yet, and then resets
			// its name.
			EventBus.Instance.AddListener<FacebookChannel.Logout>(this, (FacebookChannel.Logout e) => {
				userPlayer.SetDefaultName();
			});
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) => {
				cilManager = ev.instance;
			  });
 
			EventBus.Instance.AddListener(this, (IAPChannel.PurchaseEnd e) => { AtPurchaseEnd(e); });
			EventBus.Instance.AddListener(this, (CilEventChannel.ResetDeviceFlags e) => { AtResetDeviceFlags(e); });
		}

		/// <summary>
		/// Created lazily on first access as the local player with the default name.
		/// </summary>
		public Player userPlayer {
			get {
				if (_userPlayer == null) {
					_userPlayer = new Player();
					_userPlayer.SetDefaultName();
					_userPlayer.isLocalPlayer = true;
				}
				return _userPlayer;
			}
		}

		/// <summary>
		/// Returns whichever of the CIL status and the local field has the larger enum value, and a
		/// CIL nonPayer never overrides. Example: if the CIL reports nonPayer and the field holds
		/// regular, regular is returned. Without a cilManager, this is the field alone.
		/// </summary>
		public virtual PayingStatus UserPayingStatus {
			get {
				PayingStatus cilPayingStatus = PayingStatus.nonPayer;
				if (cilManager != null &&
					cilManager.GetPayingStatus(false) != PayingStatus.nonPayer) {
					cilPayingStatus = cilManager.GetPayingStatus(false);
				}
				if (cilPayingStatus > payingStatus) {
					return cilPayingStatus;
				}
				return payingStatus;
			}
			// Always writes the pref but publishes a change event only when the value differs.
			// Exceptions thrown by listeners are logged rather than passed to the caller.
			set {
				PayingStatus before = payingStatus;
				payingStatus = value;
				MHPlayerPrefs.SetPref(userPayingStatusKey, (int)payingStatus);
				try {
					if (before != payingStatus) {
						EventBus.Instance.Publish(new PlayerPropertiesChannel.PayingStatusPropertyUpdate(before, payingStatus));
					}
				}
				catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Only the device-stored status, with no CIL merge; the purchase rules decide on this
		/// value.
		/// </summary>
		public PayingStatus GetLocalDataPayingStatus()
		{
			return payingStatus;
		}

        protected void CheckOldUserFile()
		{
			string userFile = "/userHelper";
			if (File.Exists(StoragePath.persistentDataPath + userFile))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				// The binder limits deserialization to the PayingStatus type; any other type name
				// throws, and the catch below logs it.
				binaryFormatter.Binder = new PayingStatusBinder();
				FileStream fileStream = File.Open(StoragePath.persistentDataPath + userFile, FileMode.Open);
				try
				{
					PayingStatus oldPayingStatus = (PayingStatus)binaryFormatter.Deserialize(fileStream);
					int currentPayingStatus = MHPlayerPrefs.GetPref(userPayingStatusKey, -1);
					// Migrates only when no pref exists, and then deletes the file so this runs
					// just once.
					if (currentPayingStatus == -1)
					{
						MHPlayerPrefs.SetPref(userPayingStatusKey, (int)oldPayingStatus);
						if (enabledLogging)
						{
							Logger.Warn("UserModel : Found old userHelper save file, moved to player prefs!");
						}
						fileStream.Close();
						File.Delete(StoragePath.persistentDataPath + userFile);
					}
					else{
						// The existing pref wins, and the file stays on disk, so this warning
						// repeats on every launch.
						Logger.Warn("UserModel : Found old payingstatus save file, tried to save to playerprefs but value already present!");
					}
				}
				catch (Exception e)
				{
					// A read or deserialize failure is logged and the file is left in place.
					Logger.Exception(e);
				}
                fileStream.Close();
	   		}
		}

		sealed class PayingStatusBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(PayingStatus).FullName)
				{
					return typeof(PayingStatus);
				}
				throw new SerializationException("Unexpected type in old user file: " + typeName);
			}
		}

		protected void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
		{
			CheckAndUpdatePlayerStatus(e.result, e.package);
		}

		protected void CheckAndUpdatePlayerStatus(PurchaseResult purchaseResult, CurrencyPackage package)
        {
			if (purchaseResult == PurchaseResult.success)
			{
				UpdatePlayerStatus(package);
			}
		}

		/// <summary>
		/// Decides from the local field, not the merged property. A nonPayer becomes regular on any
		/// successful purchase, whatever the price.
		/// </summary>
		protected virtual void UpdatePlayerStatus(CurrencyPackage package)
		{
			if (GetLocalDataPayingStatus() == PayingStatus.nonPayer)
			{
				UserPayingStatus = PayingStatus.regular;
			}
			else if (GetLocalDataPayingStatus() == PayingStatus.regular)
			{
				// Example: a regular player buying a 12.0 package becomes dolphin, and one buying
				// a 5.0 package stays regular. Higher statuses are unchanged here.
				if (package.GetPriceSku() >= 10f)
				{
					UserPayingStatus = PayingStatus.dolphin;
				}
			}
		}

		public Dictionary<TrackingBase.Extras, string> GetUserExtras()
		{
			return userExtraInfo.GetUserExtras();
		}
		/// <summary>
		/// Reads the merged status before anything changes, so every event below reports it as the
		/// previous value.
		/// </summary>
		private void AtResetDeviceFlags(CilEventChannel.ResetDeviceFlags e)
		{
			// Check player paying status
			PayingStatus currentPayingStatus = UserPayingStatus;

			//Very specific cases when AtResetDeviceFlags is for different CILManagers...
			if (cilManager == null)
			{
				// Takes the manager from the event only when none has arrived through the provider
				// channel.
				cilManager = e.manager;
			}

			if (e.newCilDocument != null && e.newCilDocument.success)
			{
				// A missing ai_level leaves the player's level untouched; otherwise the document's
				// level replaces a different local one.
				if (e.newCilDocument.projectFields["ai_level"] == null) {
					this.Log("Received document without ai_level!");
				} else if (userPlayer.GetLevel() != e.newCilDocument.projectFields["ai_level"].AsInt) {
					this.Log("Promote current user ai level - found local default - to " + e.newCilDocument.projectFields["ai_level"].AsInt);
					userPlayer.SetLevel(e.newCilDocument.projectFields["ai_level"].AsInt, true);
				}

				//If it's not coming from a login, we have to consider only if the paying status in CIL is higher
				//If it's from a login, data is already updated across all devices and can change from dolphin to regular...
				if (!e.isFromIdentitySwitch)
				{
					if (e.newCilDocument.GetPayingStatus(true) != PayingStatus.nonPayer)
                    {
                        if (UserPayingStatus != e.newCilDocument.GetPayingStatus(true))
                        {
                            this.Log("Change device paying status from CIL to " + e.newCilDocument.GetPayingStatus(true));
                            // Writes the field and pref directly instead of using the setter, and
                            // publishes the event with an extra false argument.
                            payingStatus = e.newCilDocument.GetPayingStatus(true);
                            MHPlayerPrefs.SetPref(userPayingStatusKey, (int)payingStatus);
                            EventBus.Instance.Publish(new PlayerPropertiesChannel.PayingStatusPropertyUpdate(currentPayingStatus, payingStatus, false));
                        }
					}
                    else
                    {
                        this.Log("ignore changing device paying status because has no data (.nonPayer)");
                    }
				}
				else
				{
					// After an identity switch, the document's status is taken even when it is
					// nonPayer or lower, and the event is published even if nothing changed.
					payingStatus = e.newCilDocument.GetPayingStatus(true);
					this.Log("Change device paying status from CIL to " + payingStatus);
					MHPlayerPrefs.SetPref(userPayingStatusKey, (int)payingStatus);
					EventBus.Instance.Publish(new PlayerPropertiesChannel.PayingStatusPropertyUpdate(currentPayingStatus, payingStatus, false));
				}
			}
		}
		
		private void InitAdvertisingIdCollector()
		{
			adIdManager = new AdvertisingIdManager();
		}
	}

	/// <summary>
	/// Pref-backed user settings. Auto win and auto hint default to on, battery saver defaults to
	/// off, and the language defaults to an empty string.
	/// </summary>
	public static class UserProfileSettings
	{
		private static string autoWinSettingPPKey = "user_auto_win_setting";
		private static string autoHintSettingPPKey = "user_auto_hint_setting";
		private static string batterySaverSettingPPKey = "user_battery_setting";
		private static string languageSettingPPKey = "language_selector";

		public static bool AutoWinSetting {
			get {
				return MHPlayerPrefs.GetPref(autoWinSettingPPKey, true);
			}
			set {
				MHPlayerPrefs.SetPref(autoWinSettingPPKey, value);
			}
		}

		public static bool AutoHintSetting {
			get {
				return MHPlayerPrefs.GetPref(autoHintSettingPPKey, true);
			}
			set {
				MHPlayerPrefs.SetPref(autoHintSettingPPKey, value);
			}
		}

		public static bool BatterySaverSetting {
			get {
				return MHPlayerPrefs.GetPref(batterySaverSettingPPKey, false);
			}
			set {
				MHPlayerPrefs.SetPref(batterySaverSettingPPKey, value);
			}
		}

		public static string LanguageSelectorSetting {
			get {
				return MHPlayerPrefs.GetPref(languageSettingPPKey, string.Empty);
			}
			set {
				MHPlayerPrefs.SetPref(languageSettingPPKey, value);
			}
		}
	}
}

namespace AlraVex
{
	/// <summary>
	/// Event types for changes to those settings; each toggle carries its new bool and the language
	/// event carries the selected language.
	/// </summary>
	public class UserProfileSettingsChannel : Jalbelio.Events.GameEvent {

		public abstract class ToggleSetting : UserProfileSettingsChannel {
			/// <summary>
			/// Set only by the subclass constructors, so each event's value is fixed once it is
			/// created.
			/// </summary>
			public bool value { get; protected set; }			
		}

		public class AutoWin : ToggleSetting {
			public AutoWin (bool value) {
				this.value = value;
			}
		}

		public class AutoHint : ToggleSetting {
			public AutoHint (bool value) {
				this.value = value;
			}
		}

		public class BatterySaver : ToggleSetting {
			public BatterySaver (bool value) {
				this.value = value;
			}
		}

		public class LanguageSelector : UserProfileSettingsChannel {
			public string languageSelected;

			public LanguageSelector (string languageSelected) {
				this.languageSelected = languageSelected;
			}
		}
	}
}
