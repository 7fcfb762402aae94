/*
 * Decides whether the welcome package offer applies to the current player, and records in the CIL
 * document's custom data that it was shown or claimed. The constructor listens for the CIL
 * manager, the FTUE storage and document updates, and each arrival calls Ready. Ready marks the
 * manager ready once its preconditions hold, then publishes the manager as a provider. IsValid
 * runs a chain of checks and returns false at the first one that fails. AlertIconShown, Claim and
 * Reset write the "v" and "c" flags under one custom data key by publishing CustomDataUpdated.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.Shops
{
	/* ==================== ========================= ==================== */
	public class WelcomePackageManager : BelriLin
	{
		/* ==================== ========================= ==================== */
		public static bool	useLocalTime = false;

		/// <summary>
		/// Set from its provider event; Ready and IsWelcomeGiftValid need it.
		/// </summary>
		private Framework.FTUE.IFtueStorage ftueStorage;

		/// <summary>
		/// Set from its provider event, or from a DocumentUpdate if the provider has not answered
		/// yet.
		/// </summary>
		private CIL.CILManager	cilManager;

		private WelcomePackageModule module;

		/// <summary>
		/// Set once by Ready; until then IsValid returns false.
		/// </summary>
		private bool isReady;

		/// <summary>
		/// Makes IsClaimed return true right after Claim, even before the document carries the "c"
		/// flag.
		/// </summary>
		private bool claimedInThisSession;

		/// <summary>
		/// Key in projectCustomDataFields whose JSON object holds the "v" flag (set by
		/// AlertIconShown and Claim) and the "c" flag (set by Claim).
		/// </summary>
		private const string cilClaimedKey = "welcomePackage";

		public WelcomePackageManager()
		{
			module = BelriLin.GetMHModule<WelcomePackageModule>();

			EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<CIL.CILManager>>
			(this, (e) => {
				cilManager = e.instance;
				// The dependencies can arrive in any order, so every handler retries Ready, and
				// Ready goes on only when all of them are present.
				Ready();
			});

			EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<Framework.FTUE.IFtueStorage>>
			(this, (e) => {
				ftueStorage = e.instance;
				Ready();
			});

			EventBus.Instance.AddListener<CIL.CilEventChannel.DocumentUpdate>(this, (e) =>
			{
				if (cilManager == null)
				{
					// A document update fills the manager only if the provider has not delivered
					// it yet, so an instance that is already set is never replaced.
					cilManager = e.cilManager;
				}

				Ready();
			});
	    }

        private void AddListeners()
        { }

        private void Ready()
		{
			// Stops the provider from being published more than once.
			if (isReady)
				return;

			if (ftueStorage == null)
				return;

			if (cilManager == null)
				return;

			// Without a current document or an active manager, this returns and waits for a later
			// DocumentUpdate to try again.
			if (cilManager.currentDocument == null)
				return;

			if (cilManager.isActive == false)
				return;

			isReady = true;

		    AddListeners();
			
			// WelcomePackageNode listens for this event to get its reference to the manager.
			EventBus.Instance.Publish(new Events.StickyChannel.ProviderRequestAsync<WelcomePackageManager>(this));
		}

		/// <summary>
		/// Pass ignoreRegisterDate as true to skip the time window since registration;
		/// WelcomePackageNode does this.
		/// </summary>
		public bool IsValid(bool ignoreRegisterDate = false)
		{
		    if (!isReady || !module.enabled.AsBool)
		        return false;

		    if (!ignoreRegisterDate && !IsRegisterDateValid())
		        return false;

		    if (!IsMagicQuantityValid())
		        return false;

		    if (IsClaimed())
		        return false;

		    if (!IsPayingStatusValid())
		        return false;

		    if (!IsWelcomeGiftValid())
		        return false;

		    return true;
		}

		private bool IsRegisterDateValid()
		{
			var timestamp = cilManager.currentDocument.GetRegisterDate();

			var registerDate = DateTimeUtil.UnixTimeStampToDateTimeUtc(timestamp);

		    var responseDate = cilManager.currentDocument.GetResponseDate();

            var responseDateTime = DateTimeUtil.UnixTimeStampToDateTimeUtc(responseDate);

            // Hours between registration and the document's response date, compared with the
            // module limit (created with 72). Example: registered at T and response at T+80h gives
            // 80 > 72, so it fails; exactly 72 hours still passes.
            if ((responseDateTime - registerDate).TotalHours > module.max_hours_after_register.AsInt)
            {
                return false;
            }

            return true;
		}

		private bool IsMagicQuantityValid()
		{
		    int availableMagic = 0;

		    // The callback writes into the local variable. If no handler calls the callback during
		    // Publish, availableMagic stays 0 and the check passes.
		    EventBus.Instance.Publish(new Currencies.CurrenciesChannel.GetAvailableCurrency<Currencies.Currency.Magic>(
		        new Currencies.CurrenciesChannel.UserAvailableCurrency((quantity, timestamp) =>
		        {
                    availableMagic = quantity;
                })));

            return availableMagic == 0;
		}

		public bool IsClaimed()
		{
            // When the manager or document is missing, this counts as claimed, so the offer stays
            // hidden.
            if (cilManager == null || cilManager.currentDocument == null || claimedInThisSession)
            {
                return true;
            }

			if (cilManager.currentDocument.projectCustomDataFields != null && cilManager.currentDocument.projectCustomDataFields[cilClaimedKey] != null)
			{
                var jclass = cilManager.currentDocument.projectCustomDataFields[cilClaimedKey].AsObject;

                // Only a true "c" flag counts as claimed; a "v" flag alone does not.
                return jclass != null && jclass["c"] != null && jclass["c"].AsBool;
			}

			return false;
		}

		private bool IsPayingStatusValid()
		{
			var payingStatus = cilManager.GetPayingStatus(false);

			// Only players whose paying status is nonPayer qualify.
			return payingStatus == DRADAFEN.PayingStatus.nonPayer;
		}

		private bool IsWelcomeGiftValid()
		{
		  bool welcomeGiftShown = true;

		    // Passes only when the "welcome_gift" FTUE step has finished.
		    return ftueStorage.HasFinished("welcome_gift") == welcomeGiftShown;
		}

		public void AlertIconShown()
		{
            if (cilManager == null || cilManager.currentDocument == null)
            {
                return;
            }

		    SimpleJSON.JSONClass jclass = null;

		    if (cilManager.currentDocument.projectCustomDataFields != null && cilManager.currentDocument.projectCustomDataFields[cilClaimedKey] != null)
		    {
		        jclass = cilManager.currentDocument.projectCustomDataFields[cilClaimedKey].AsObject;
		    }
		    else
		    {
		        jclass = new SimpleJSON.JSONClass();
		    }

		    // WelcomePackageAvailable is published only while "v" is missing or false, so it fires
		    // once per stored state before "v" is saved as true.
		    if (jclass["v"] == null || !jclass["v"].AsBool)
		    {
                EventBus.Instance.Publish(new ShopChannel.WelcomePackageAvailable());

                jclass.Add("v", new SimpleJSON.JSONData(true));

                EventBus.Instance.Publish(new CIL.CilEventChannel.CustomDataUpdated(cilClaimedKey, jclass, true));
		    }
		}

		public void Claim()
		{
            if (cilManager == null || cilManager.currentDocument == null)
            {
                return;
            }

            // Set before the document write so that IsClaimed turns true at once.
            claimedInThisSession = true;

            SimpleJSON.JSONClass jclass = null;

			if (cilManager.currentDocument.projectCustomDataFields != null && cilManager.currentDocument.projectCustomDataFields[cilClaimedKey] != null)
			{
                jclass = cilManager.currentDocument.projectCustomDataFields[cilClaimedKey].AsObject;
			}
			else
			{
				jclass = new SimpleJSON.JSONClass();
			}

		    jclass.Add("v", new SimpleJSON.JSONData(true));

		    jclass.Add("c", new SimpleJSON.JSONData(true));

            EventBus.Instance.Publish(new CIL.CilEventChannel.CustomDataUpdated(cilClaimedKey, jclass, true));
		}

		public void Reset()
		{
			// Outside debug builds Reset does nothing; in debug builds it publishes a new object
			// with both flags false.
			if (!Debug.isDebugBuild)
			{
				return;
			}

			var jclass = new SimpleJSON.JSONClass();

		    jclass.Add("v", new SimpleJSON.JSONData(false));

		    jclass.Add("c", new SimpleJSON.JSONData(false));

            EventBus.Instance.Publish(new CIL.CilEventChannel.CustomDataUpdated(cilClaimedKey, jclass, true));
		}
	}
}
