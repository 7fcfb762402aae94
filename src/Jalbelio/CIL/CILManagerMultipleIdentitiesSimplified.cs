/*
 * Keeps a player's CIL document in step with a server, switches it between a device (guest)
 * identity and a Facebook identity, and runs a one-time move of the player's data from API version
 * 1 to version 2. Init checks the module, collects manager references from sticky provider events,
 * listens for Facebook session events and holds the splash screen. Those Facebook events call
 * StartCilIfCan, which restores a backup, migrates, or fetches the latest server document, and
 * then CILReady registers the game-data listeners and marks the manager active. Game events then
 * trigger a debounced callback that gathers pending fields into updateProjectParams and sends
 * them. Identity switches toggle the "btoken" entry of queryParams to fetch both documents and
 * merge them. The isActive, canSendData and identityChangeInProgress flags, together with
 * connectionLostTimestamp, gate which of these paths may run.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using SimpleJSON;
using UnityEngine;
using DRADAFEN;
using Jalbelio.Currencies;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.UniqueActiveSession;
using Jalbelio.MyAccount;

namespace Jalbelio.CIL
{
    /// <summary>
    /// Builds on base-class state such as currentDocument, previousDocument, queryParams,
    /// updateProjectParams and sendUpdateThrottled, and overrides the base hooks to change when
    /// they are filled and sent.
    /// </summary>
    public class CILManagerMultipleIdentitiesSimplified : CILManager
	{

		#region FIELDS

		// CIL PARAMS
		private const int minumumSecondsInBackground = 30; //when responing from pause with appStartTimeout == 0 before considering the app is resuming from Background

		// CIL INTERNAL CONTROL
		private string[] fieldsToCopyFromCIL = { "ai_level", "custom_data", "currency", "ftue", "is_payer", "is_dolphin", "is_whale", "last_purchase", "references" };
		/// <summary>
		/// A subset of fieldsToCopyFromCIL. During a two-document merge these paying fields go
		/// through HelperCopyCILDocDataAndReset with a 0 value, while the other listed fields use
		/// the plain copy helper.
		/// </summary>
		private string[] fieldsToResetFromCIL = { "is_payer", "is_dolphin", "is_whale", "last_purchase" };
		/// <summary>
		/// Set only when a connected Facebook session starts. The first LoginUserData or
		/// LoginFailed event after that clears it and starts CIL, and the handlers ignore later
		/// login events.
		/// </summary>
		private bool waitForFBEventAtAppStart;
		/// <summary>
		/// Set by the splash-finished listener. Once it is true, WaitForCILDocumentInSplash
		/// publishes nothing.
		/// </summary>
		private bool splashFinished;

		// CONNECTION
		protected IPersistentConnectionManager connectionManager;
		/// <summary>
		/// Read only in GetLatestDataFromCILServerFail, to decide whether a retry blocker may be
		/// shown over its modal.
		/// </summary>
		protected UniqueActiveSessionManager uniqueActiveSessionManager;
		/// <summary>
		/// Unix time of the first disconnect or pause still waiting for a refresh, with 0 meaning
		/// none. It is written only while it is 0, so the earliest loss is kept. A successful fetch
		/// or a reconnect clears it.
		/// </summary>
		protected int connectionLostTimestamp;

		/// <summary>
		/// PlayerPrefs key whose true value records that the v1-to-v2 migration finished on this
		/// device. Until it is set, every StartCilIfCan runs the migration.
		/// </summary>
		private string migrateAccountToNewCILKey = "migrateAccountToNewCILKey";

		#endregion

		#region INIT

		public CILManagerMultipleIdentitiesSimplified() : base()
		{

		}

		/// <summary>
		/// Starts inactive and returns early, with nothing registered, when the module is missing
		/// or disabled. It throws when the module's facebook_connection flag is off, because
		/// starting depends on Facebook session events. The callbacks are built after this.module
		/// is assigned because InitSendUpdateCallback reads module.wait_after_update_sec.
		/// </summary>
		protected override void Init()
		{
			this.isActive = false;
			this.canSendData = true;

			this.module = BelriLin.GetMHModule<CILMHModule>();
			if (this.module == null || !this.module.enabled.AsBool)
			{
				return;
			}

			if (!module.facebook_connection.AsBool)
			{
				throw new UnityException("CIL with multiple identities requires facebook connection. Check module!");
			}

			this.cilProvider = new CILProvider();
			this.currentDocument = null;

			this.InitSaveDocumentCallback();
			this.InitSendUpdateCallback();
			this.InitQueryParams();
			this.InitRequiredManagers();
			// Facebook listeners are registered here, before activation, because their events are
			// what start CIL. Game-data listeners wait for CILReady.
			this.AddFacebookListeners();

            EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, (SplashScreenLoaderChannel.SplashScreenLoaderFinished e) =>
            {
                this.splashFinished = true;
            });

            // Holds the splash until CILReady or a final fetch failure publishes
            // SplashFinishedLoading.
            this.WaitForCILDocumentInSplash(true);
		}

		/// <summary>
		/// Normal traffic uses version 2 with GetGameIDCIL(). Only the migration passes version 1
		/// with GameUtils.GetGameID() explicitly.
		/// </summary>
		public override int GetApiVersion()
		{
			return 2;
		}

		public override string GetGameIDCIL()
		{
			return GameUtils.GetGameIDCIL();
		}

		/// <summary>
		/// Manager references arrive asynchronously through sticky provider events. StartCilIfCan
		/// returns without doing anything until both fbManager and userManager are set.
		/// </summary>
		void InitRequiredManagers()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (StickyChannel.ProviderRequestAsync<UserManager> ev) =>
			{
				this.userManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FacebookManager>>(this, (StickyChannel.ProviderRequestAsync<FacebookManager> ev) =>
			{
				this.fbManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IPersistentConnectionManager>>(this, (StickyChannel.ProviderRequestAsync<IPersistentConnectionManager> ev) =>
			{
				this.connectionManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UniqueActiveSessionManager>>(this, (StickyChannel.ProviderRequestAsync<UniqueActiveSessionManager> ev) =>
			{
				this.uniqueActiveSessionManager = ev.instance;
			});
		}

		private void AddFacebookListeners()
		{
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.SessionStart>(this, this.AtSessionStart);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginUserData>(this, this.AtLoginUserData);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.Logout>(this, this.AtFacebookLogout);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginFailed>(this, this.AtLoginFailed);
		}

		/// <summary>
		/// Called only from CILReady, so purchases, currencies, FTUE steps and other data changes
		/// cannot queue sends before a document is ready.
		/// </summary>
		private void AddDefaultListeners()
		{
			EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseEnd>(this, this.AtPurchaseEnd);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, this.AtPayingStatusUpdate);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.AiLevelPropertyUpdate>(this, this.AtAiLevelUpdate);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.TowerServerDataUpdated>(this, this.AtTowerDataUpdated);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.PiggyBankServerDataUpdated>(this, this.AtPiggyBankDataUpdated);
            EventBus.Instance.AddListener<CilEventChannel.CustomDataUpdated>(this, this.AtCustomDataUpdated);
            EventBus.Instance.AddListener<CilEventChannel.RemoveCustomData>(this, this.AtRemoveCustomData);
			EventBus.Instance.AddListener<Jalbelio.Framework.FTUE.FtueChannel.FtueStepUpdated>(this, this.AtFTUEStepUpdated);
            EventBus.Instance.AddListener<CilEventChannel.SyncCILNow>(this, (CilEventChannel.SyncCILNow e) =>
			{
                // Forces a send through the same debounce and gates as any other data change.
                this.sendUpdateThrottled.Trigger();
			});

            EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.FacebookButtonPressed>(this, this.AtFacebookButtonPressed);

            //appstart timeout
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, this.AtApplicationPaused);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, this.AtApplicationResumed);

            //connection
            EventBus.Instance.AddListener<PersistentConnectionChannel.OnDisconnected>(this, (PersistentConnectionChannel.OnDisconnected e) =>
            {
                // Keeps the earliest loss time, so repeated disconnects before a reconnect do not
                // move it forward.
                if (this.connectionLostTimestamp == 0)
                {
                    this.connectionLostTimestamp = DateTimeUtil.GetUnixTimestamp();
                }
			});

            EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, (PersistentConnectionChannel.OnConnectRequestFinished e) =>
            {
                // A refresh with a loading blocker runs only when a loss or pause was recorded. A
                // first connect with the timestamp at 0 does not fetch.
                if (e.connected && this.connectionLostTimestamp != 0)
                {
                    this.connectionLostTimestamp = 0;
                    this.GetLatestDataFromCILServer(null, true);
                }
			});

            //currencies
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, (CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e) =>
            {
                this.sendUpdateThrottled.Trigger();
			});
			
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Reshuffle>>(this, (CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Reshuffle> e) =>
            {
                this.sendUpdateThrottled.Trigger();
            });
            
            // The fetch runs only when sending had been disabled. For example, going from false to
            // true fetches fresh data. Going from false to false also calls the fetch, but
            // GetLatestDataFromCILServer returns at its canSendData check. Going from true to
            // anything skips it.
            EventBus.Instance.AddListener<CilEventChannel.SetCILCanSendData>(this, (CilEventChannel.SetCILCanSendData e) =>
            {
                bool couldSendData = this.canSendData;
                this.canSendData = e.enabled;

                if (!couldSendData)
                {
                    this.GetLatestDataFromCILServer(() => { });
                }
            });
		}

		/// <summary>
		/// Compared with secondsPaused in AtApplicationResumed. The pause must be strictly longer
		/// than 30 seconds, so a 30-second pause does not refresh.
		/// </summary>
		int GetMinimumSecondsInBackground()
		{
			return CILManagerMultipleIdentitiesSimplified.minumumSecondsInBackground;
		}

		/// <summary>
		/// Runs in this order: release the splash, register the game listeners, mark active, and
		/// set the send permission. Only then is the manager published to waiting providers, and
		/// finally the persistent connection is asked to connect. A false argument leaves the
		/// manager active but skips every debounced send and fetch until SetCILCanSendData enables
		/// it.
		/// </summary>
		void CILReady(bool isReadyToSendData)
		{
			this.WaitForCILDocumentInSplash(false);
			this.AddDefaultListeners();
			this.isActive = true;
			this.canSendData = isReadyToSendData;
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<CILManager>(this));
			this.Log("LIVE AND KICKING!");
			EventBus.Instance.Publish(new PersistentConnectionChannel.Connect());
		}

        protected override void InitSendUpdateCallback()
        {
            // The debounced send is skipped when the manager is inactive, cannot send, or is in
            // the middle of an identity change. Rapid triggers collapse into one call after
            // module.wait_after_update_sec seconds.
            this.sendUpdateThrottled = new DebounceCallback(() =>
            {
                if (this.isActive == false)
                {
                    this.Log("sendUpdateThrottled skipped because CIL is not active!");
                    return;
                }

                if (this.canSendData == false)
                {
                    this.Log("sendUpdateThrottled skipped because CIL cannot send data!");
                    return;
                }

                if (this.identityChangeInProgress == true)
                {
                    this.Log("sendUpdateThrottled skipped because CIL identity change in progress!");
                    return;
                }

                try
                {
                    // Collectors that read the document run only once a document exists. An
                    // exception in any collector is logged, and the remaining collectors in the
                    // block are skipped.
                    if (this.currentDocument != null)
                    {
                        this.UpdateReferencesToServer();
                        this.UpdateAllCurrenciesToServer();
                        this.UpdateFtueDataToServer();
                        this.UpdateGamesPlayed();
                        this.UpdatePlatformsPlayed();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // Runs even when there is no document or a collector threw, so values already
                // queued in updateProjectParams are still sent.
                this.UpdateCILDocumentToServer();
            }, this.module.wait_after_update_sec.AsFloat, "CILManagerSendUpdateThrottle");
        }

		/// <summary>
		/// Chooses one of three start routes: run the migration if it has never completed; start
		/// without sending if an identity change was persisted as InProgress; otherwise fetch the
		/// server document and then become ready. In the last route a failed fetch never reaches
		/// CILReady and ends at the retry blocker instead.
		/// </summary>
		protected override void StartCilIfCan()
		{
			if (this.fbManager == null || this.userManager == null)
			{
				return;
			}

			// A backup is restored only when nothing is in memory, so a live document is never
			// replaced by it.
			if (MHPlayerPrefs.HasKey("cil_backup") && this.currentDocument == null)
			{
				this.RestoreDocumentFromBackup();
			}

			if (!DidMigrateAccountToNewCIL())
			{
				this.MigrateUserToNewCIL();
			}
			else if (CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage() == CILManagerMultipleIdentitiesStatus.InProgress)
			{
				// A persisted InProgress status means the My Account flow was opened before a
				// restart. CIL becomes active with sending off and does no fetch.
				this.CILReady(false);
			}
			else
			{
				this.GetLatestDataFromCILServer(() => {
					this.CILReady(true);
				});
			}
		}

		/// <summary>
		/// Publishes only while the module's splash_wait_for_cil flag is on and the splash has not
		/// finished. Both events carry the same type name, so the wait and its release pair up.
		/// </summary>
		private void WaitForCILDocumentInSplash(bool waitForCIL)
		{
			if (this.module.splash_wait_for_cil.AsBool == true && this.splashFinished == false)
			{
				if (waitForCIL)
				{
					EventBus.Instance.Publish(new StickyChannel.SplashWaitForLoad(this.GetType().Name));
				}
				else
				{
					EventBus.Instance.Publish(new StickyChannel.SplashFinishedLoading(this.GetType().Name));
				}
			}
		}

		#endregion

		#region IDENTITIES

		/// <summary>
		/// An InProgress identity change skips the Facebook wait entirely. Otherwise a disconnected
		/// session starts CIL at once as a guest. A connected session defers the start until login
		/// data or a login failure arrives, so that "btoken" can be set first.
		/// </summary>
		protected override void AtSessionStart(Jalbelio.Events.FacebookChannel.SessionStart ev)
		{
			if (CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage() == CILManagerMultipleIdentitiesStatus.InProgress)
			{
				this.StartCilIfCan();
				return;
			}

			if (!ev.connected)
			{
				this.waitForFBEventAtAppStart = false;
				this.StartCilIfCan();
			}
			else
			{
				this.waitForFBEventAtAppStart = true;
			}
		}

		protected override void AtLoginFailed(Jalbelio.Events.FacebookChannel.LoginFailed e)
		{
			if (this.waitForFBEventAtAppStart == true)
			{
				this.waitForFBEventAtAppStart = false;

				// After a deferred login fails, CIL starts without "btoken" only when there is no
				// document or the current one is not a guest document. With a guest document
				// already loaded, this handler starts nothing.
				if (this.currentDocument == null || !this.currentDocument.IsGuest())
				{
					this.queryParams.Remove("btoken");
					this.StartCilIfCan();
				}
			}
			else
			{

			}
		}

		protected override void AtLoginUserData(Jalbelio.Events.FacebookChannel.LoginUserData e)
		{
			if (this.waitForFBEventAtAppStart == true)
			{
				this.waitForFBEventAtAppStart = false;
				// The business token goes into the query before the first request, so the server
				// resolves the Facebook identity rather than the device one.
				this.queryParams["btoken"] = e.user.TokenForBusiness;
				this.StartCilIfCan();
			}
			else
			{

			}
		}

		/// <summary>
		/// While true, debounced sends are skipped and AtApplicationResumed does not refresh. The
		/// two-document merge clears it.
		/// </summary>
		public void SetIdentityChangeInProgress(bool newValue)
		{
			this.identityChangeInProgress = newValue;
		}

		public void MergeIdentitiesAndUpdateCILManager(JSONNode fromDocument, JSONNode toDocument)
		{
			this.Log("MergeIdentitiesAndUpdateCILManager");

			List<string> fieldsToReset = new List<string>(this.fieldsToResetFromCIL);

			foreach (string fieldName in this.fieldsToCopyFromCIL)
			{
				if (fieldsToReset.Contains(fieldName))
				{
					JSONHelper.HelperCopyCILDocDataAndReset(fromDocument, toDocument, this.GetGameIDCIL(), fieldName, new JSONData(0));
				}
				else
				{
					JSONHelper.HelperCopyCILDocData(fromDocument, toDocument, this.GetGameIDCIL(), fieldName);
				}
			}

			this.Log("MergeIdentitiesAndUpdateCILManager merge complete");


			this.identityChangeInProgress = false;

			this.SyncResultSuccessAfterMergeIdentities(toDocument);
		}

		/// <summary>
		/// Adopts fromDocument unchanged, after publishing ResetDeviceFlags with this document as
		/// the source. Unlike the two-document overload, it leaves identityChangeInProgress as it
		/// is.
		/// </summary>
		public void MergeIdentitiesAndUpdateCILManager(JSONNode fromDocument)
		{
			CILDocument newCilDocument = new CILDocument(fromDocument, this.GetGameIDCIL());

			this.ResetAllDeviceFlags(newCilDocument, true);

			this.SyncResultSuccessAfterMergeIdentities(fromDocument);
		}

		/// <summary>
		/// Adopts result through SyncResultSuccess, then queues the last-login placeholders and
		/// every copied field from result into updateProjectParams, so the next debounced send
		/// writes the merged values back to the server. Any exception is logged and stops the
		/// remaining steps, including the trigger.
		/// </summary>
		private void SyncResultSuccessAfterMergeIdentities(JSONNode result)
		{
			try
			{
				this.Log("SyncResultSuccessAfterMergeIdentities: SyncResultSuccess");

				this.SyncResultSuccess(result);

				this.UpdateGameField("last_login", this.dateRoundedPlaceholder);
				this.UpdateGameField("last_login_time", this.dateAndTimePlaceholder);

				foreach (string fieldName in this.fieldsToCopyFromCIL)
				{
					JSONHelper.HelperCopyCILDocDataToUpdateParams(result, this.updateProjectParams, this.GetGameIDCIL(), fieldName);
				}

				this.Log("SyncResultSuccessAfterMergeIdentities: sendUpdateThrottled.Trigger");

				this.sendUpdateThrottled.Trigger();

			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Empties the pending parameters both before and after publishing ResetDeviceFlags.
		/// Handlers therefore start from an empty set, and nothing pending survives the call.
		/// </summary>
		protected void ResetAllDeviceFlags(CILDocument fromDocument, bool isFromIdentitySwitch)
		{
			this.Log("ResetAllDeviceFlags");

			this.updateProjectParams = JSON.Parse("{}");

			EventBus.Instance.Publish(new CilEventChannel.ResetDeviceFlags(this, this.currentDocument, fromDocument, isFromIdentitySwitch));

			this.updateProjectParams = JSON.Parse("{}");
		}

		/// <summary>
		/// Sends pending data straight to the server with the given version and game ID. It does
		/// not check isActive or canSendData, which lets the migration and identity switches use it
		/// before CILReady. It collects the same fields as the debounced send except platforms
		/// played. Both failure paths, after the request or before it, call failedCallback.
		/// </summary>
		public void UpdateCurrentIdentityToServer(int apiVersion, string gameID, System.Action<JSONNode> successCallback, System.Action failedCallback)
		{
			this.Log("UpdateCurrentIdentityToServer");

			try
			{
				if (this.currentDocument != null)
				{
					this.UpdateReferencesToServer();
					this.UpdateAllCurrenciesToServer();
					this.UpdateFtueDataToServer();
					this.UpdateGamesPlayed();
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			this.cilProvider.UpdateDocumentToServer(apiVersion, gameID, ref this.updateProjectParams, this.queryParams, (resultSuccess, expectingNewIdentity) =>
			{
				this.Log("UpdateCurrentIdentityToServer OK");

				if (successCallback != null)
				{
					successCallback(resultSuccess);
				}
			}, (resultFailed, projectParamsCopy, expectingNewIdentity) =>
			{
				this.Log("UpdateCurrentIdentityToServer FAIL");

				if (failedCallback != null)
				{
					failedCallback();
				}
			}, useThreads: this.useThreads, updateFailedBeforeRequest: () =>
			{
				this.Log("UpdateCurrentIdentityToServer FAIL before request");

				if (failedCallback != null)
				{
					failedCallback();
				}
			});
		}

		/// <summary>
		/// Makes two requests in sequence with opposite "btoken" states. For a login, the first
		/// request goes without the token and gets the device document, and the second goes with it
		/// and gets the Facebook document. A logout does the reverse. Both documents, and whether
		/// the user must choose between them, are handed to successCallback in a CILDocumentWallet.
		/// </summary>
		public void GetAllIdentities(bool isLogin, string deviceID, string facebookID, System.Action<CILDocumentWallet> successCallback, System.Action failedCallback)
		{
			this.Log("GetAllIdentities");

			// Stops debounced sends until a merge clears the flag.
			this.identityChangeInProgress = true;

			CILDocument newDocument = null;
			CILDocumentWallet cilDocumentWallet = null;

			//if user is login need to change the query
			try
			{
				if (isLogin)
				{
					this.queryParams.Remove("btoken");
				}
				else
				{
					this.queryParams["btoken"] = facebookID;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			// The first request also carries everything pending in updateProjectParams, so local
			// changes land on the identity being left.
			this.cilProvider.UpdateDocumentToServer(this.GetApiVersion(), this.GetGameIDCIL(), ref this.updateProjectParams, this.queryParams, (resultOldDocSuccess, expectingNewIdentityOldDoc) =>
			{
				if (resultOldDocSuccess == null)
				{
					Debug.LogError("Server returned NULL for local CIL identity!");
					if (failedCallback != null)
					{
						failedCallback();
					}
					return;
				}

				this.Log("LocalDocument OK: " + resultOldDocSuccess.ToString());

				CILDocument oldDocument = new CILDocument(resultOldDocSuccess, this.GetGameIDCIL());

				//if user is login need to change the query to old value
				try
				{
					if (isLogin)
					{
						this.queryParams["btoken"] = facebookID;
					}
					else
					{
						this.queryParams.Remove("btoken");
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}

				// The second request carries only the login timestamps, so fetching the other
				// identity does not write the pending data into it.
				JSONNode newApiCustomData = JSON.Parse("{}");
				newApiCustomData["last_login"] = this.dateRoundedPlaceholder;
				newApiCustomData["last_login_time"] = this.dateAndTimePlaceholder;

				this.cilProvider.UpdateDocumentToServer(this.GetApiVersion(), this.GetGameIDCIL(), ref newApiCustomData, this.queryParams, (resultNewDocSuccess, expectingNewIdentityNewDoc) =>
				{
					if (resultNewDocSuccess == null)
					{
						Debug.LogError("Server returned NULL for other CIL identity!");
						if (failedCallback != null)
						{
							failedCallback();
						}
						return;
					}

					this.Log("OtherDocument OK: " + resultNewDocSuccess.ToString());
					newDocument = new CILDocument(resultNewDocSuccess, this.GetGameIDCIL());

					if (successCallback != null)
					{
						cilDocumentWallet = new CILDocumentWallet();
						cilDocumentWallet.oldDocument = oldDocument;
						cilDocumentWallet.newDocument = newDocument;
						cilDocumentWallet.isLoginTriggered = isLogin;
						cilDocumentWallet.showDocumentSelectionModal = this.ShouldShowDocumentSelectionModal(isLogin, facebookID, oldDocument, newDocument);
						successCallback(cilDocumentWallet);
					}
				}, (resultFailed, projectParamsCopy, expectingNewIdentity) =>
				{
					this.Log("OtherDocument FAIL: " + ((resultFailed != null) ? resultFailed.ToString() : "null") + " canRetry? " + this.cilProvider.DidNotExceedMaxRetries());

					//reset query
					if (isLogin)
					{
						this.queryParams.Remove("btoken");
					}
					else
					{
						this.queryParams["btoken"] = facebookID;
					}

					// Retries stop once cilProvider's retry limit is reached, and the caller's
					// failedCallback then lets it offer a retry.
					if (this.cilProvider.DidNotExceedMaxRetries())
					{
						this.GetAllIdentities(isLogin, deviceID, facebookID, successCallback, failedCallback);
					}
					else
					{
						this.Log("OtherDocument show retry button...");
						if (failedCallback != null)
						{
							failedCallback();
						}
					}
				}, useThreads: this.useThreads, updateFailedBeforeRequest: () =>
				{
					this.Log("OtherDocument FAIL before actual request!");
					if (failedCallback != null)
					{
						failedCallback();
					}
				});

			}, (resultFailed, projectParamsCopy, expectingNewIdentity) =>
			{
				this.Log("LocalDocument FAIL: " + ((resultFailed != null) ? resultFailed.ToString() : "null") + " canRetry? " + this.cilProvider.DidNotExceedMaxRetries());

				if (this.cilProvider.DidNotExceedMaxRetries())
				{
					this.GetAllIdentities(isLogin, deviceID, facebookID, successCallback, failedCallback);
				}
				else
				{
					this.Log("LocalDocument show retry button...");
					if (failedCallback != null)
					{
						failedCallback();
					}
				}
			}, useThreads: this.useThreads, updateFailedBeforeRequest: () =>
			{
				this.Log("LocalDocument FAIL before actual request!");
				if (failedCallback != null)
				{
					failedCallback();
				}
			});
		}

		/// <summary>
		/// Returns false when the other document is brand new or has the same cilID. A different
		/// existing document is only valid if it matches the expected identity: on login its
		/// business token must equal facebookID, and on logout it must be a guest document. Either
		/// case returns true. A mismatch in either case throws a UnityException.
		/// </summary>
		private bool ShouldShowDocumentSelectionModal(bool isLogin, string facebookID, CILDocument oldDocument, CILDocument newDocument)
		{
			this.Log("ShouldShowDocumentSelectionModal ?");

			if (!newDocument.isNewUser)
			{
				if (oldDocument.cilID != newDocument.cilID)
				{
					if (isLogin)
					{
						if (!string.IsNullOrEmpty(facebookID) && facebookID == newDocument.GetFacebookBusinessToken())
						{
							this.Log("ShouldShowDocumentSelectionModal TRUE: received an old doc at login!");
							return true;
						}
						else
						{
							throw new UnityException("User is FB logged in and server returned a document with different or empty FB id!");
						}
					}
					else
					{
						if (newDocument.IsGuest())
						{
							this.Log("ShouldShowDocumentSelectionModal TRUE: received an old guest doc at logout!");
							return true;
						}
						else
						{
							throw new UnityException("Server returned a document that has FB id even if user is logged out!");
						}
					}
				}
				else
				{
					this.Log("ShouldShowDocumentSelectionModal FALSE : same cilID");
					return false;
				}
			}
			else
			{
				this.Log("ShouldShowDocumentSelectionModal FALSE : just a new identity...");
				return false;
			}
		}

		/// <summary>
		/// Sets the query's "btoken" so later requests resolve the Facebook identity. An exception
		/// is logged, not rethrown.
		/// </summary>
		public void AddFacebookBusinessToken(string facebookID)
		{
			try
			{
				this.queryParams["btoken"] = facebookID;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Removes "btoken" so later requests resolve the device identity. An exception is logged,
		/// not rethrown.
		/// </summary>
		public void RemoveFacebookBusinessToken()
		{
			try
			{
				this.queryParams.Remove("btoken");
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Before switching, the pending data is first sent to the identity being left. On login
		/// "btoken" is removed, and on logout the outgoing Facebook token is set. The method then
		/// fetches both documents. When no choice is needed, the old document is merged into the
		/// new one at once. Otherwise the wallet goes to successCallback with
		/// identityChangeInProgress still set. Both callbacks are invoked without a null check.
		/// </summary>
		public void ChangeFacebookIdentity(MyAccountActionType type, string facebookBusinessToken, Action<MyAccountActionType, CILDocumentWallet> successCallback, Action failedCallback)
		{
			if (type == MyAccountActionType.Login)
			{
				this.RemoveFacebookBusinessToken();
			}
			else if (type == MyAccountActionType.Logout)
			{
				this.AddFacebookBusinessToken(facebookBusinessToken);
			}

			this.UpdateCurrentIdentityToServer(this.GetApiVersion(), this.GetGameIDCIL(), (resultSuccess) =>
			{
				this.SetIdentityChangeInProgress(true);

				this.GetAllIdentities(type == MyAccountActionType.Login, DeviceUtils.GetDeviceID(), facebookBusinessToken, (cilDocumentWallet) =>
				{
					if (!cilDocumentWallet.showDocumentSelectionModal)
					{
						this.MergeIdentitiesAndUpdateCILManager(cilDocumentWallet.oldDocument.GetServerResponse(), cilDocumentWallet.newDocument.GetServerResponse());
					}

					successCallback(type, cilDocumentWallet);
				}, () =>
				{
					failedCallback();
				});
			}, () =>
			{
				failedCallback();
			});
		}

		protected void AtFacebookButtonPressed(Jalbelio.Events.FacebookChannel.FacebookButtonPressed e)
		{
			// The status is persisted before the screen opens, so a restart during the flow takes
			// the CILReady(false) route in StartCilIfCan.
			CILManagerMultipleIdentitiesStatusHadler.SaveStatusOnStorage(CILManagerMultipleIdentitiesStatus.InProgress);

			EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new Jalbelio.Tower.SinglePlayerNavigationChannel.MyAccountScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
          
		}

		#endregion

		#region MIGRATE CIL care!!

		private void SaveMigrationToNewCILComplete()
		{
			try
			{
				this.Log("SaveMigrationToNewCILComplete");
				MHPlayerPrefs.SetPref(this.migrateAccountToNewCILKey, true);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		/// <summary>
		/// Reports false when reading the preference throws, so a read error leads to the migration
		/// running again.
		/// </summary>
		private bool DidMigrateAccountToNewCIL()
		{
			try
			{
				bool didMigrateAccountToNewID = MHPlayerPrefs.GetPref(this.migrateAccountToNewCILKey, false);
				return didMigrateAccountToNewID;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}

			this.Log("DidMigrateAccountToNewCIL: " + false);
			return false;
		}

		/// <summary>
		/// Reads the version 1 document first and then takes one of three branches. With no version
		/// 1 data, it only flags the version 1 document. When version 1 is already flagged, it
		/// treats the run as a reinstall. Otherwise it copies the version 1 fields to version 2 and
		/// then flags version 1. Each failure shows a retry blocker that restarts from the version
		/// 1 read.
		/// </summary>
		private void MigrateUserToNewCIL()
		{
			this.Log("MigrateUserToNewCIL: started");

			this.UpdateLastLoginTimes();

			this.Log("MigrateUserToNewCIL: get v1 document");

			this.UpdateCurrentIdentityToServer(apiVersion: 1, gameID: GameUtils.GetGameID(), (responseCILv1) =>
			{
				this.Log("MigrateUserToNewCIL: success to get v1 document");
				// currentDocument briefly holds the version 1 document, keyed by the old game ID,
				// so the branches below can inspect it.
				this.currentDocument = new CILDocument(responseCILv1, GameUtils.GetGameID());

				// A new user has nothing to copy. After version 1 is flagged, the document is
				// cleared, so MigrationFinishedWithSuccess falls through to StartCilIfCan, which
				// now sees the saved preference and fetches the version 2 document.
				if (currentDocument.isNewUser == true)
				{
					this.Log("MigrateUserToNewCIL: fresh install, the user does not have any data in v1");

					this.UpdateLastLoginTimes();
					this.UpdateCustomDataGameField("migration_to_v2", new JSONData(true));

					this.UpdateCurrentIdentityToServer(apiVersion: 1, gameID: GameUtils.GetGameID(), successCallback: (response2CILv1) =>
					{
						this.Log("MigrateUserToNewCIL: success to get v1 document and update it with migration flag!");

						this.SaveMigrationToNewCILComplete();

						this.currentDocument = this.previousDocument = null;
						this.DeleteBackupDocument();

						this.Log("MigrateUserToNewCIL: send callback");
						MigrationFinishedWithSuccess();

					}, () =>
					{
						this.Log("MigrateUserToNewCIL: failed to update v1 document with migration_to_v2 flag!");
						MigrationFailedShowRetryBLocker();
					});

				}
				else if (this.currentDocument.projectFields != null &&
				         this.currentDocument.projectFields["custom_data"] != null &&
				         this.currentDocument.projectFields["custom_data"]["migration_to_v2"] != null &&
				         this.currentDocument.projectFields["custom_data"]["migration_to_v2"].AsBool == true)
				{
					// The migration_to_v2 flag in custom_data means the data was copied on an
					// earlier install, so only the local preference is saved.
					this.Log("MigrateUserToNewCIL: was done before, is just a reinstall...");

					this.currentDocument = this.previousDocument = null;
					this.DeleteBackupDocument();

					this.SaveMigrationToNewCILComplete();

					this.Log("MigrateUserToNewCIL: send callback and return");

					this.MigrationFinishedWithSuccess();
					this.StartCilIfCan();
				}
				else
				{
					this.Log("MigrateUserToNewCIL: get v2 document");

					// Queues the version 1 fields as pending parameters so the following version 2
					// request carries them.
					this.AddAllMissingParamsForCILv2Migration(responseCILv1);
					this.UpdateLastLoginTimes();

					this.UpdateCurrentIdentityToServer(apiVersion: this.GetApiVersion(), gameID: this.GetGameIDCIL(), successCallback: (responseCILv2) =>
					{
						this.Log("MigrateUserToNewCIL: success to get v2 document");

						this.currentDocument = this.previousDocument = null;
						this.DeleteBackupDocument();

						this.Log("MigrateUserToNewCIL: SyncResultSuccess");
						this.SyncResultSuccess(responseCILv2);

						// Queued after SyncResultSuccess, so the flag travels with the next
						// request, which is the version 1 update below.
						this.UpdateCustomDataGameField("migration_to_v2", new JSONData(true));

						this.UpdateCurrentIdentityToServer(apiVersion: 1, gameID: GameUtils.GetGameID(), successCallback: (response2CILv1) =>
						{
							this.Log("MigrateUserToNewCIL: success to get v1 document and update it with migration flag!");

							this.SaveMigrationToNewCILComplete();

							this.UpdateLastLoginTimes();

							this.Log("MigrateUserToNewCIL: send callback");
							this.MigrationFinishedWithSuccess();
						},
						() =>
						{
							this.Log("MigrateUserToNewCIL: failed to update v1 document with migration_to_v2 flag!");
							this.MigrationFailedShowRetryBLocker();
						});

					}, () =>
					{
						this.Log("MigrateUserToNewCIL: failed to get v2 document");
						this.MigrationFailedShowRetryBLocker();
					});
				}
			}, () =>
			{
				this.Log("MigrateUserToNewCIL: failed to get v1 document");
				this.MigrationFailedShowRetryBLocker();
			});
		}

		/// <summary>
		/// Adds the Facebook business token when the user is logged in with data, so the version 2
		/// request reaches the Facebook identity. Each field in fieldsToCopyFromCIL is then read
		/// from the version 1 response under the old game ID into updateProjectParams.
		/// </summary>
		private void AddAllMissingParamsForCILv2Migration(JSONNode responseCILv1)
		{
			//facebok
			if (this.fbManager != null &&
			    this.fbManager.isLoggedInAndHasData())
			{
				this.queryParams["btoken"] = this.fbManager.userData.TokenForBusiness;
			}

			//copy data in updateProj params
			this.Log("MigrateUserToNewCIL: copy data from v1 to v2 server");

			foreach (string fieldName in this.fieldsToCopyFromCIL)
			{
				JSONHelper.HelperCopyCILDocDataToUpdateParams(responseCILv1, this.updateProjectParams, GameUtils.GetGameID(), fieldName);
			}
		}

		/// <summary>
		/// Becomes ready directly when the current document reports success. Otherwise it goes
		/// through StartCilIfCan, which fetches the version 2 document now that the preference is
		/// saved.
		/// </summary>
		private void MigrationFinishedWithSuccess()
		{
			this.Log("MigrateUserToNewCIL: migration job done");

			if (this.currentDocument != null && currentDocument.success == true)
			{
				this.CILReady(true);
			}
			else
			{
				this.StartCilIfCan();
			}
		}

		private void MigrationFailedShowRetryBLocker()
		{
			// The retry action reruns the whole migration from the version 1 read.
			var retryBlockerEvent = new RetryBlockerChannel.ShowRetryBlocker(this.MigrateUserToNewCIL, showConnectYourAccountBtn: true);
			EventBus.Instance.Publish(retryBlockerEvent);
		}

		#endregion

		#region LIBRARY CARE!!!

		/// <summary>
		/// Only the "references" array is carried over: its string values are stored in the
		/// "cil_refs" preference. A missing or empty array leaves the preference as it was, and
		/// exceptions are logged.
		/// </summary>
		protected override void OverrideDeviceFlags(CILDocument fromDocument, bool forceOverride = false)
		{
			try
			{
				if (fromDocument.projectFields["references"] != null && fromDocument.projectFields["references"].AsArray != null && fromDocument.projectFields["references"].AsArray.Count > 0)
				{
					List<string> str = new List<string>(fromDocument.projectFields["references"].AsArray.Count);
					foreach (JSONNode node in fromDocument.projectFields["references"].Childs)
					{
						str.Add(node.Value);
					}
					MHPlayerPrefs.SetPref("cil_refs", str.ToArray());
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		#endregion

		#region TIMEOUT AND NETWORK

		protected override void StartIdleTimer()
		{
			
		}

		/// <summary>
		/// Only one fetch runs at a time, gated by blankRequestRunning, and no fetch runs while
		/// sending is disabled. The request carries only the login placeholders plus queryParams,
		/// and the response is the server's current document. A null success response is handled as
		/// a failure.
		/// </summary>
		protected override void GetLatestDataFromCILServer(System.Action callback, bool showLoadingBlocker = false)
		{
			if (this.blankRequestRunning == true)
			{
				this.Log("Ignoring GetLatestDataFromCILServer because blankRequestRunning");
				return;
			}

			if (this.canSendData == false)
			{
				this.Log("Ignoring GetLatestDataFromCILServer because canSendData = false");
				return;
			}

			if (showLoadingBlocker == true)
			{
				EventBus.Instance.Publish(new LoadingBlockerChannel.ShowLoadingBlocker());
			}

			this.blankRequestRunning = true;
			JSONNode updateRequestParams = JSON.Parse("{}");
			updateRequestParams["last_login"] = this.dateRoundedPlaceholder;
			updateRequestParams["last_login_time"] = this.dateAndTimePlaceholder;

			this.cilProvider.UpdateDocumentToServer(this.GetApiVersion(), this.GetGameIDCIL(), ref updateRequestParams, this.queryParams, (resultSuccess, expectingNewIdentity) =>
			{
				this.blankRequestRunning = false;

				//if result is not null we are good
				if (resultSuccess != null)
				{
					this.GetLatestDataFromCILServerSuccess(resultSuccess, callback);
				}
				//otherwise its a bad server response
				else
				{
					this.GetLatestDataFromCILServerFail(resultSuccess, null, callback);
				}
			}, (resultFailed, projectParmsCopy, expectingNewIdentity) =>
			{
				this.blankRequestRunning = false;
				this.GetLatestDataFromCILServerFail(resultFailed, projectParmsCopy, callback);
			}, useThreads: this.useThreads);
		}

		/// <summary>
		/// Drops the result if sending was disabled while the request was in flight.
		/// ResetAllDeviceFlags runs before SyncResultSuccess, so the event pairs the old
		/// currentDocument with the new one. The callback runs before the server time is published,
		/// and the time is published only when data.now is present.
		/// </summary>
		private void GetLatestDataFromCILServerSuccess(JSONNode result, System.Action callback)
		{
			if (this.canSendData == false)
			{
				return;
			}

			var newDocument = new CILDocument(result, this.GetGameIDCIL());

			this.DeleteBackupDocument();
			this.ResetAllDeviceFlags(newDocument, isFromIdentitySwitch: false);
			this.SyncResultSuccess(result);

			this.connectionLostTimestamp = 0;

			EventBus.Instance.Publish(new LoadingBlockerChannel.HideLoadingBlocker());

			if (callback != null)
			{
				callback();
			}

			if (result != null && result["data"] != null && result["data"]["now"] != null)
			{
				int now = result["data"]["now"].AsInt;
				EventBus.Instance.Publish(new PersistentConnectionChannel.ReceivedServerTimeStamp(now));
			}
		}

		/// <summary>
		/// Retries silently until the provider's retry limit is reached. After that it hides the
		/// loading blocker, releases the splash and shows a retry blocker that reruns this fetch.
		/// Once the manager is active, the blocker is skipped while the unique-session modal is
		/// showing.
		/// </summary>
		private void GetLatestDataFromCILServerFail(JSONNode result, JSONNode projectParmsCopy, System.Action callback)
		{
			if (this.canSendData == false)
			{
				return;
			}

			if (this.cilProvider.DidNotExceedMaxRetries())
			{
				this.GetLatestDataFromCILServer(callback);
			}
			else
			{
				Logger.Error("CIL Failed in getting latest data from CIL");
				EventBus.Instance.Publish(new LoadingBlockerChannel.HideLoadingBlocker());
                this.WaitForCILDocumentInSplash(false);
				if (!this.isActive)
				{
					EventBus.Instance.Publish(new RetryBlockerChannel.ShowRetryBlocker(() => { this.GetLatestDataFromCILServer(callback); }, showConnectYourAccountBtn:true));
				}
				else
				{
					if (this.uniqueActiveSessionManager != null && this.uniqueActiveSessionManager.modalShowing)
					{
                        // if there is a modal showing due o connection issues
                        // do not re-run the get latest cil to eliminate user from 
                        // doing unwanted actions
					}
					else
					{
						EventBus.Instance.Publish(new RetryBlockerChannel.ShowRetryBlocker(() => { this.GetLatestDataFromCILServer(callback); }, showConnectYourAccountBtn:true));
					}
				}
			}
		}

		protected override void UpdateDocumentToServerSuccessResponse(JSONNode resultSuccess, bool expectingNewIdentity)
		{
			// Clears syncInProgress before SyncFinished is published, so listeners reacting to the
			// event see no sync running.
			this.syncInProgress = false;
			EventBus.Instance.Publish(new CilEventChannel.SyncFinished(true, this));
		}

		protected override void UpdateDocumentToServerFailedResponse(JSONNode resultFailed, JSONNode projectParamsCopy, bool expectingNewIdentity)
		{
			this.syncInProgress = false;

			if (resultFailed != null)
			{
				this.Log("RESPONSE FAILED: " + resultFailed.ToString());
			}
			else
			{
				this.Log("RESPONSE FAILED");
			}

			// Puts the parameters from the failed request back into the pending set, so the next
			// send tries them again.
			this.ReAddFailedParameters(projectParamsCopy);
			EventBus.Instance.Publish(new CilEventChannel.SyncFinished(false, this));
		}

		#endregion

		#region APP START TIMEOUT

		protected void AtApplicationPaused(ApplicationChannel.ApplicationPaused e)
		{
			this.Log("AtApplicationPaused");

			// A pause counts like a connection loss, so a later successful reconnect triggers a
			// refresh even when the resume check does not.
			if (this.connectionLostTimestamp == 0)
			{
				this.connectionLostTimestamp = DateTimeUtil.GetUnixTimestamp();
			}
		}

		protected void AtApplicationResumed(ApplicationChannel.ApplicationResumed e)
		{
			this.Log("AtApplicationResumed : " + e.secondsPaused);

			// Refreshes with a loading blocker only after more than 30 seconds away, with no
			// identity change in progress, sending allowed and the persistent connection up.
			// Otherwise the pause timestamp stays set for the reconnect listener.
			if (e.secondsPaused > this.GetMinimumSecondsInBackground() &&
				this.identityChangeInProgress == false &&
			    this.canSendData == true &&
			    this.connectionManager.GetCurrentStatus() == PersistentConnectionStatus.Connected)
			{
				this.GetLatestDataFromCILServer(null, true);
			}
			else
			{

			}
		}

		#endregion

		#region SEND TO SERVER

		/// <summary>
		/// Paying flags are only raised to "1" here, never lowered. Each flag is set when either
		/// the local paying status or the previous identity shows it. For example, a local dolphin
		/// status sets is_dolphin and is_payer but leaves is_whale alone. Each block catches its
		/// own exceptions, so a failure in the paying checks still lets ai_level be queued.
		/// </summary>
		protected override void UpdateAllKnownParams()
		{
			//we need to read the local state of the DB instead of the query param

			try
			{
				if (this.userManager.GetLocalDataPayingStatus() == PayingStatus.whale)
				{
					this.Log("overwrite server data (local cil) with local device (is_whale true)");
					this.UpdateGameField("is_whale", "1", true);
				}
				else if (this.previousIdentity != null &&
						 this.previousIdentity.IsWhale(onlyLocal:false))
				{
					this.Log("overwrite server data (local cil) with previous identity (is_whale true)");
					this.UpdateGameField("is_whale", "1", true);
				}

				// The integer comparison relies on the enum order, where whale counts as at least
				// dolphin.
				if ((int)this.userManager.GetLocalDataPayingStatus() >= (int)PayingStatus.dolphin)
				{
					this.Log("overwrite server data (local cil) with local device (is_dolphin true)");
					this.UpdateGameField("is_dolphin", "1", true);
				}
				else if (this.previousIdentity != null &&
				         this.previousIdentity.IsDolphin(onlyLocal:false))
				{
					this.Log("overwrite server data (local cil) with previous identity (is_dolphin true)");
					this.UpdateGameField("is_dolphin", "1", true);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			try
			{
				if (this.userManager.GetLocalDataPayingStatus() == PayingStatus.regular || this.userManager.GetLocalDataPayingStatus() == PayingStatus.dolphin || this.userManager.GetLocalDataPayingStatus() == PayingStatus.whale)
				{
					this.Log("overwrite server data (local cil) with local device (is_payer true)");
					this.UpdateGameField("is_payer", "1", true);
				}
				else if (this.previousIdentity != null)
				{
					if (this.previousIdentity.IsPayer(onlyLocal:false) ||
					    this.previousIdentity.IsDolphin(onlyLocal:false) ||
					    this.previousIdentity.IsWhale(onlyLocal:false))
					{
						this.Log("overwrite server data (local cil) with previous identity (is_payer true)");
						this.UpdateGameField("is_payer", "1", true);
					}
					else
					{
						//if server is payer=true and client is payer=false then just pass it to server
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			try
			{
				this.UpdateGameField("ai_level", this.userManager.userPlayer.GetLevel(false).ToString(), true);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// With no document, all three flags are written explicitly from the new status. With a
		/// document, only flags that differ from the document's local value are written. For
		/// example, a new status of dolphin against a document showing payer only writes just
		/// is_dolphin "1".
		/// </summary>
		protected override void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev)
		{
			try
			{
                if (this.currentDocument == null)
                {
                    if (ev.newValue == PayingStatus.whale)
                    {
                        this.UpdateGameField("is_whale", "1", true);
                    }
                    else
                    {
                        this.UpdateGameField("is_whale", "0", true);
                    }

                    if ((int)ev.newValue >= (int)PayingStatus.dolphin)
                    {
                        this.UpdateGameField("is_dolphin", "1", true);
                    }
                    else
                    {
                        this.UpdateGameField("is_dolphin", "0", true);
                    }

                    if ((int)ev.newValue >= (int)PayingStatus.regular)
                    {
                        this.UpdateGameField("is_payer", "1", true);
                    }
                    else
                    {
                        this.UpdateGameField("is_payer", "0", true);
                    }
                }
                else
                {
                    if (ev.newValue == PayingStatus.whale)
                    {
                        if (this.currentDocument.IsWhale(onlyLocal:true) == false)
                        {
                            this.UpdateGameField("is_whale", "1", true);
                        }
                    }
                    else
                    {
                        if (this.currentDocument.IsWhale(onlyLocal:true) == true)
                        {
                            this.UpdateGameField("is_whale", "0", true);
                        }
                    }

                    if ((int)ev.newValue >= (int)PayingStatus.dolphin)
                    {
                        if (this.currentDocument.IsDolphin(onlyLocal:true) == false)
                        {
                            this.UpdateGameField("is_dolphin", "1", true);
                        }
                    }
                    else
                    {
                        if (this.currentDocument.IsDolphin(onlyLocal:true) == true)
                        {
                            this.UpdateGameField("is_dolphin", "0", true);
                        }
                    }

                    if ((int)ev.newValue >= (int)PayingStatus.regular)
                    {
                        if (this.currentDocument.IsPayer(onlyLocal:true) == false)
                        {
                            this.UpdateGameField("is_payer", "1", true);
                        }
                    }
                    else
                    {
                        if (this.currentDocument.IsPayer(onlyLocal:true) == true)
                        {
                            this.UpdateGameField("is_payer", "0", true);
                        }
                    }
                }
			}
			catch (Exception ev2)
			{
				Debug.LogException(ev2);
			}
		}

		/// <summary>
		/// Reports nonPayer while there is no data, and otherwise defers to the current document.
		/// </summary>
		public override PayingStatus GetPayingStatus(bool onlyLocal = false)
		{
			if (!this.HasData())
			{
				return PayingStatus.nonPayer;
			}
			return this.currentDocument.GetPayingStatus(onlyLocal);
		}

		#endregion
	}
}
