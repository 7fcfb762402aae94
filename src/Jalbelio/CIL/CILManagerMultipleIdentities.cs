using System;
using UnityEngine;
using DG.Tweening;
using SimpleJSON;

using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;

namespace Jalbelio.CIL
{
	/**
	Implements logic to support Identity Management between Facebook/Device.
	*/
	public class CILManagerMultipleIdentities : CILManager
	{
		/// <summary>
		/// Filled only by the sticky provider event; while null, the server-reset check in
		/// UpdateDocumentToServerSuccessResponse is skipped and the base handling runs.
		/// </summary>
		private PlayerStorageTowerBase storageTower;
		private Action syncCompleteCallback;
		private bool didCheckForChangesAtStart;
		private bool isLoggedInAtAppStart;
		private bool isMigrationInProgress;
		/// <summary>
		/// Stays false until the first server response has been reconciled in
		/// UpdateDocumentToServerSuccessResponse; while false, throttled sends carry only
		/// last-login times and the document, not references, currencies or ftue data.
		/// </summary>
		private bool didClearLocalDataAtStart;

		/// <summary>
		/// PlayerPrefs key of the per-device flag that makes migration to v2 run at most once on
		/// this device.
		/// </summary>
		private string migrateAccountToNewCILKey = "migrateAccountToNewCILKey";
		/// <summary>
		/// Game fields carried from one document to another, both when identities are merged and
		/// when a v1 document is migrated to v2; a field added here is copied on both paths.
		/// </summary>
		private string[] fieldsToCopyFromCIL = new string[]{
			"ai_level",
			"custom_data",
			"currency",
			"ftue",
			"is_payer",
			"is_dolphin",
			"last_purchase",
			"references"
		};

		/// <summary>
		/// Unix seconds when the app paused or the connection dropped; 0 means "not set", so only
		/// the first of several pauses or drops is recorded.
		/// </summary>
		protected int connectionLostTimestamp = 0;

		/* CONSTRUCTOR */

		public CILManagerMultipleIdentities()
		{
			
		}

		/* Initialization */

		protected override void Init()
		{
			this.Log("CILManagerMultipleIdentities init...");
			base.Init();
			didCheckForChangesAtStart = false;
		}

		/// <summary>
		/// Threshold in seconds for both background time and disconnect time. For example, a pause
		/// of 61 seconds triggers a refresh from the server, and a pause of exactly 60 does not.
		/// </summary>
		private int GetMinimumSecondsInBackground()
		{
			return 60;
		}

		/* Controly Flow */

		protected override void InitSendUpdateCallback()
		{
			// One debounced sender shared by every change source, so several triggers inside the
			// throttle window become one upload.
			sendUpdateThrottled = new DebounceCallback(() =>
			{ 
				// While an identity switch is running, an upload would write local state into the
				// wrong document.
				if (identityChangeInProgress)
				{
					this.Log("Ignored sendUpdateThrottled because identity change in progress.");
					return;
				}
				if (!canSendData)
				{
					this.Log("sendUpdateThrottled skipped because CIL cannot send data!");
					return;
				}
				// Before the first reconciliation, project params are emptied so that only the
				// last-login times go up, which stops stale local values from overwriting the
				// server copy.
				if (!didClearLocalDataAtStart)
				{
					updateProjectParams = JSON.Parse("{}");
					UpdateLastLoginTimes();
					UpdateCILDocumentToServer();
					return;
				}
				try
				{
					if (currentDocument != null)
					{
						UpdateReferencesToServer();
						UpdateAllCurrenciesToServer();
						UpdateFtueDataToServer();
						UpdateGamesPlayed();
					}
					else
					{
						// With no document yet, the session is marked as a fresh install, and the
						// upload below still runs to create the document.
						isFreshInstallThisSession = true;
					}
				}
				catch (Exception ex)
				{
                    Debug.LogException(ex);
				}
				// Runs even after an exception in the field updates above, so a failure in one
				// field never blocks the upload.
				UpdateCILDocumentToServer();
			}, module.wait_after_update_sec.AsFloat, "MHAnalyticsTrackerQueue");
		}

		protected override void StartCilIfCan()
		{
			if (!HasFacebookAndEnabled() || userManager == null)
			{
				// not logged or did not set user manager yet
				return;
			}

			// Migrate from V1 to V2
			if (DidMigrateAccountToNewCIL() == false && CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage() != CILManagerMultipleIdentitiesStatus.InProgress)
			{
				// If migration into the new CIL needs to be performed, first download data from server
				WaitForCILDocumentInSplash(true);
				// Splash is held open until syncCompleteCallback releases it after the first
				// successful sync that follows migration.
				MigrateUserToNewCIL(() =>
				{
					this.Log("MigrateUserToNewCIL: migration job done");
					base.StartCilIfCan();
					// once migration is complete, send data up to server
					isMigrationInProgress = true;
					syncCompleteCallback = () =>
					{
						this.Log("MigrateUserToNewCIL: complete");
						isMigrationInProgress = false;
						WaitForCILDocumentInSplash(false);
					};
					sendUpdateThrottled.Trigger();
				});
			}
			else 
			{
				// Normal way, data will be uploaded to server
				base.StartCilIfCan();				
			}
		}

		public override int GetApiVersion()
		{
			return 2;
		}

		public override string GetGameIDCIL()
		{
			return GameUtils.GetGameIDCIL();
		}

		protected override void AddListeners()
		{
			base.AddListeners();
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);
			EventBus.Instance.AddListener<FacebookChannel.FacebookButtonPressed>(this, AtFacebookButtonPressed);
			EventBus.Instance.AddListener<PersistentConnectionChannel.OnDisconnected>(this, e =>  
			{ 
				// Only the first disconnect is kept, so repeated drops do not move the start of
				// the outage forward.
				if (connectionLostTimestamp == 0)
				{
					connectionLostTimestamp = DateTimeUtil.GetUnixTimestamp();
				}
			});
			EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, e =>  
			{ 
				// To use it when user reconnects to persistent connection if missing <MINIMUM_SECONDS_IN_BACKGROUND> seconds
				// and connection is OK
				if (e.connected && connectionLostTimestamp != 0)
				{
					if (DateTimeUtil.GetUnixTimestamp() - connectionLostTimestamp > GetMinimumSecondsInBackground())
					{
						// We need to reset connectionLostTimestamp value ONLY if it was set (not 0)
						connectionLostTimestamp = 0;

						// Show loading block until GetLatestDataFromCILServer is done
						EventBus.Instance.Publish(new LoadingBlockerChannel.ShowLoadingBlocker());

						GetLatestDataFromCILServer(null, false);
					}
				}
			});
			// Storage tower arrives through a sticky provider request, so it may be null until
			// that event fires.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e =>
			{
				storageTower = e.instance;
			});
			EventBus.Instance.AddListener<PersistentConnectionChannel.BeforeJoinRoom>(this, e =>
            {
                Logger.Info("Setting didCheckForChangesAtStart to false");
                // Joining a room re-arms the identity and reset check on the next server response.
                didCheckForChangesAtStart = false;
            });

			// Identity Manager Flow
			EventBus.Instance.AddListener<Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currencies.Currency.Magic>>(this, e =>
			{ 
				sendUpdateThrottled.Trigger();
			});

			EventBus.Instance.AddListener<CilEventChannel.SetCILCanSendData>(this, e =>  
			{
				if (e.enabled)
				{
					// First time we go in game. Need to get latest data and then enable canSendData
					GetLatestDataFromCILServer(() =>  
					{ 
						canSendData = true;
					}, false);
				}
				else
				{
					// We are going in transaction or ftue. Need to disable canSendData
					canSendData = false;
				}
			});
		}
		
		/* Events Listeting */

		protected void AtFacebookButtonPressed(FacebookChannel.FacebookButtonPressed e)
		{
			// Drops any pending completion action, such as the one that releases the migration
			// splash, because the account screen now owns the flow.
			syncCompleteCallback = null;

			// Now open Account Screen to select the identity
			CILManagerMultipleIdentitiesStatusHadler.SaveStatusOnStorage(CILManagerMultipleIdentitiesStatus.InProgress);
			EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(
				new Tower.SinglePlayerNavigationChannel.MyAccountScreen(Navigation.Manager.ScreenType.Modal)
			));
		}

		protected void AtApplicationPaused(ApplicationChannel.ApplicationPaused e)
		{
			this.Log("AtApplicationPaused");
			Logger.Info("Setting didCheckForChangesAtStart to false");
			didCheckForChangesAtStart = false;

			if (connectionLostTimestamp == 0)
			{
				connectionLostTimestamp = DateTimeUtil.GetUnixTimestamp();
			}
		}
		
		protected void AtApplicationResumed(ApplicationChannel.ApplicationResumed e)
		{
			this.Log("AtApplicationResumed : " + e.secondsPaused);
			// Refresh runs only after more than 60 seconds in the background, with no identity
			// switch running and sends enabled. Any other resume marks the next server response as
			// routine.
			if (e.secondsPaused > GetMinimumSecondsInBackground() && !identityChangeInProgress && canSendData)
			{
				// Show loading block until GetLatestDataFromCILServer is done
				EventBus.Instance.Publish(new LoadingBlockerChannel.ShowLoadingBlocker());

				GetLatestDataFromCILServer(null, false);
			}
			else
			{
                Logger.Info("Setting didCheckForChangesAtStart to true");
                // Lets inform that this change should not trigger an Identity Management
                didCheckForChangesAtStart = true;
			}
		}

		/// <summary>
		/// Intentionally empty: logout is reconciled when the next server response arrives.
		/// </summary>
		protected override void AtFacebookLogout(FacebookChannel.Logout e)
		{
			// **** VALIDATIONS ARE DONE USING UpdateDocumentToServerSuccessResponse() ****
		}

		protected override void AtSessionStart(FacebookChannel.SessionStart ev)
		{
			// This event will be received always after login or logout

			if (CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage() == CILManagerMultipleIdentitiesStatus.InProgress)
			{
				// If storage is InProgress it means user was in the middle of Fb login + identity selection in previous PLAY SESSION. Or
				// the background time was not enough to go over this part. 
				// In this cases we don't need to do anything.  
				this.Log("AtSessionStart return - identity selection in progress");
				// Status InProgress stops both the login and the device-only startup paths until
				// identity selection finishes.
				return;
			}			
			
			if (ev.connected)
			{
				this.Log("Start Session - wait for LoginUserData - login FB");
				isLoggedInAtAppStart = true;
			}
			else
			{
				this.Log("Start Session with DEVICE ID - not logged to FB");
				UpdateLocalData();
			}
		}

		protected override void AtLoginFailed(FacebookChannel.LoginFailed e)
		{
			// Login results are forwarded only once, and only for a session that started already
			// logged in; logins started later go through the identity flow.
			if (isLoggedInAtAppStart == true)
			{
				isLoggedInAtAppStart = false;
				base.AtLoginFailed(e);		
			}
		}

		protected override void AtLoginUserData(FacebookChannel.LoginUserData e)
		{
			if (isLoggedInAtAppStart == true)
			{
				isLoggedInAtAppStart = false;
				base.AtLoginUserData(e);
			}
		}
		
		/* Server API - Success */

		public override void SyncResultSuccess(JSONNode result)
		{
			base.SyncResultSuccess(result);
			// The callback is one-shot: it is cleared after the first successful sync.
			if (syncCompleteCallback != null)
			{
				syncCompleteCallback();
				syncCompleteCallback = null;
			}
		}

		protected override void SyncResultFailed(JSONNode result,  JSONNode projectParamsCopy, bool expectingNewIdentity = false)
		{
			base.SyncResultFailed(result, projectParamsCopy, expectingNewIdentity);
			// Some error happened on server. Show blocker.
			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(1f);
			seq.AppendCallback(() =>
			{
				EventBus.Instance.Publish(new CilEventChannel.ShowRetryForFail(() =>
				{
					sendUpdateThrottled.Trigger();
				}));

				if (isMigrationInProgress == true)
				{
					EventBus.Instance.Publish(new RetryBlockerChannel.ShowRetryBlocker(() =>
					{
						sendUpdateThrottled.Trigger();
					}, true));
				}
			});
			seq.Play();
		}
		
		// PUBLIC 

		public void SetIdentityChangeInProgress(bool newValue)
		{
			identityChangeInProgress = newValue;
		}

		// SPLASH

		/// <summary>
		/// NO Trigger Send Update - CALLS SyncResultSuccess
		/// </summary>
		/// <param name="resultOld">Result old.</param>
		/// <param name="resultNew">Result new.</param>
		/// <param name="completeCallback">Complete callback.</param>
		public void SyncResultSuccessAndMerge(JSONNode resultOld, JSONNode resultNew, Action completeCallback = null)
		{
			try
			{
				this.Log("SyncResultSuccessAndMerge");

				// Only custom_data is copied from the old document into the new one before the new
				// one is applied.
				JSONHelper.HelperCopyCILDocData(resultOld, resultNew, GetGameIDCIL(), "custom_data");

				this.Log("SyncResultSuccessAndMerge resultOld: " + resultOld.ToString());
				this.Log("SyncResultSuccessAndMerge resultNew: " + resultNew.ToString());

				identityChangeInProgress = false;

				this.Log("SyncResultSuccessAndMerge: SyncResultSuccess");
				SyncResultSuccess(resultNew);

				// Last-login fields are re-set after SyncResultSuccess because applying the server
				// result replaces local fields.
				UpdateGameField("last_login", dateRoundedPlaceholder, true);
				UpdateGameField("last_login_time", dateAndTimePlaceholder, true);

				this.Log("SyncResultSuccessAndMerge: sendUpdateThrottled.Trigger");
				sendUpdateThrottled.Trigger();

				// Only in cases when callback is provided as a parameter MavenTower finishes the login routine
				if (completeCallback != null)
				{
					// Stored here and run by the next SyncResultSuccess, so the caller is notified
					// only after the triggered upload succeeds.
					syncCompleteCallback = completeCallback;
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// NO Trigger Send Update - CALLS UpdateCILManager ResetDeviceFlags
		/// </summary>
		/// <param name="result">Result.</param>
		/// <param name="completeCallback">Complete callback.</param>
		public void SyncResultSuccessAfterMergeIdentities(JSONNode result, Action completeCallback = null)
		{
			try
			{
				this.Log("SyncResultSuccessAfterMergeIdentities OverrideDeviceFlags");
				// Flags are taken from the merged document with force override, because the
				// identity has changed and the device's old flags no longer apply.
				CILDocument documentMerged = new CILDocument(result, GetGameIDCIL());
                // We force device flags here because identity had to change...
				ResetAllDeviceFlags(documentMerged, true, () => 
				{
					identityChangeInProgress = false;

					this.Log("SyncResultSuccessAfterMergeIdentities: SyncResultSuccess");
					SyncResultSuccess(result);
					
					// We need to set data again in local data, because
					// Player are way ahead of this code and will set it's own data one more time
					UpdateGameField("last_login", dateRoundedPlaceholder, true);
					UpdateGameField("last_login_time", dateAndTimePlaceholder, true);

					this.Log("SyncResultSuccessAfterMergeIdentities: sendUpdateThrottled.ForceFinish");
					// This is a debounced Trigger, not ForceFinish, despite the log text.
					sendUpdateThrottled.Trigger();

					// Only in cases when callback is provided as a parameter MavenTower finishes the login routine
					if (completeCallback != null)
					{
						syncCompleteCallback = completeCallback;
					}
				});
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		protected void ResetAllDeviceFlags(CILDocument fromDocument, bool forceOverride = false, Action completeCallback = null)
		{
			this.Log("ResetAllDeviceFlags: OverrideDeviceFlags");
			OverrideDeviceFlags(fromDocument, forceOverride);

			// empty project params so we don't override values that were force overriden
			updateProjectParams = JSON.Parse("{}");

			try
			{
				this.Log("ResetAllDeviceFlags");
				// Listeners receive both the current and the source document to reset their own
				// device state.
				EventBus.Instance.Publish(new CilEventChannel.ResetDeviceFlags(this, currentDocument, fromDocument, true));
				EventBus.Instance.Publish(new CilEventChannel.FinishedResettingDeviceFlags(false, fromDocument)); // false, as a temp solution for v1 of this logic. Only returns the boolean to have updated version of the ResetDeviceFlags Event and keep old code running.
				if (completeCallback != null) {
					completeCallback();
				}
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		#region Update To Server (Add Identity Updates)

		protected override void UpdateDocumentToServerFailedResponse(JSONNode resultFailed, JSONNode projectParamsCopy, bool expectingNewIdentity)
		{
			base.UpdateDocumentToServerFailedResponse(resultFailed, projectParamsCopy, expectingNewIdentity);
			EventBus.Instance.Publish(new LoadingBlockerChannel.HideLoadingBlocker());
		}
		
		protected override void UpdateDocumentToServerSuccessResponse(JSONNode resultSuccess, bool expectingNewIdentity)
		{
			this.Log("UpdateDocumentToServerSuccessResponse didCheckForChangesAtStart = " + didCheckForChangesAtStart);
			// Splash is held for the whole reconciliation and released at the end of every branch.
			WaitForCILDocumentInSplash(true);
			if (didCheckForChangesAtStart)
			{
				// Basic way, nothing is changing but could have been with INFO from the SERVER
				base.UpdateDocumentToServerSuccessResponse(resultSuccess, expectingNewIdentity);
			}
			else
			{
				// We need to check if we should reset values that are comming from SERVER
				if (storageTower != null)
				{
					CILDocument serverDocument = new CILDocument(resultSuccess, GetGameIDCIL());
					// Reset flow runs when the storage tower reports stats that need resetting, or
					// on the first response of a launch while no identity selection is pending
					// (status NotStarted). && binds tighter than ||, so the second condition is the
					// pair together.
					if (storageTower.ShouldResetLocalStats(currentDocument, serverDocument) == true || didClearLocalDataAtStart == false && CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage() == CILManagerMultipleIdentitiesStatus.NotStarted)
					{
                        // go get the backup, maybe it can help us
                        if (didClearLocalDataAtStart == false)
                        {
		                    this.Log("UpdateDocumentToServerSuccessResponse: DeleteBackupDocument");
                            // On the first response the server document becomes current and the
                            // local backup is dropped before the reset.
                            currentDocument = serverDocument;
                            DeleteBackupDocument();
                        }

						// ***
						// Same step as anywhere ResetAllDeviceFlags and SyncResultSuccess are called
						// ***
						// Something was reset, need to apply identity change flow here. 
						// NOTES: 
						// - Device document information (product prices, ads, gifts) are not reset as it does not contain player information
						// - This is done exclusivelly in SPLASH SCREEN        
						this.Log("UpdateDocumentToServerSuccessResponse: ResetAllDeviceFlags");
						ResetAllDeviceFlags(serverDocument, true, () => 
						{ 
							// Reset variables has to be done after the blocker is exited (otherwise data might be sent)
							didClearLocalDataAtStart = true;
							identityChangeInProgress = false;
							didCheckForChangesAtStart = false;

							this.Log("UpdateDocumentToServerSuccessResponse: SyncResultSuccess");
							SyncResultSuccess(resultSuccess);

							this.Log("UpdateDocumentToServerSuccessResponse: sendUpdateThrottled.ForceFinish");
							// Flushes at once instead of waiting out the throttle, so the
							// reconciled state is uploaded straight away.
							sendUpdateThrottled.ForceFinish();
						});
					}
					else
					{
						// Nothing was changed, apply basig way
						this.Log("UpdateDocumentToServerSuccessResponse nothing is changed...");
						base.UpdateDocumentToServerSuccessResponse(resultSuccess, expectingNewIdentity);
					}
				}
				else
				{
					// No idea about what could have been done
					this.Log("UpdateDocumentToServerSuccessResponse storageTower is NULL!");
					base.UpdateDocumentToServerSuccessResponse(resultSuccess, expectingNewIdentity);
				}
			}

			EventBus.Instance.Publish(new LoadingBlockerChannel.HideLoadingBlocker());
			WaitForCILDocumentInSplash(false);
		}
		#endregion

		private void WaitForCILDocumentInSplash(bool waitForCIL)
		{
			// Splash wait and release events are published only when splash_wait_for_cil is
			// enabled; otherwise this method does nothing.
			if (module.splash_wait_for_cil.AsBool)
			{
				if (waitForCIL == true)
				{
					EventBus.Instance.Publish(new StickyChannel.SplashWaitForLoad(this.GetType().Name));
				}
				else
				{
					EventBus.Instance.Publish(new StickyChannel.SplashFinishedLoading(this.GetType().Name));
				}
			}
		}

		/// <summary>
		/// Merges the identities and update CILManager.
		/// </summary>
		/// <param name="fromDocument">From document.</param>
		/// <param name="toDocument">To document.</param>
		/// <param name="completeCallback">Complete callback.</param>
		public void MergeIdentitiesAndUpdateCILManager(JSONNode fromDocument, JSONNode toDocument, Action completeCallback)
		{
			this.Log("MergeIdentitiesAndUpdateCILManager");

			// Listed fields are copied from the chosen source into the target before the target is
			// applied as current.
			foreach(string field in fieldsToCopyFromCIL)
			{
				JSONHelper.HelperCopyCILDocData(fromDocument, toDocument, GetGameIDCIL(), field);
			}

			this.Log("MergeIdentitiesAndUpdateCILManager merge complete");

			identityChangeInProgress = false;

			// clearing data happens here...
			SyncResultSuccessAfterMergeIdentities(toDocument, () => 
			{ 
				// login routine is OVER
				if (completeCallback != null)
				{
					completeCallback();
				}
			});
		}

		// Wallet Settings - Very Specific Targeted Update Code
		public void UpdateCurrentIdentityToServer(int apiVersion,
		                                          string gameID,
		                                          Action<JSONNode> successCallback,
		                                          Action failedCallback)
		{
			this.Log("UpdateCurrentIdentityToServer");
			// ensure that current document has the appropriate values up to date
			DebounceCallback q = new DebounceCallback(() =>  
			{ 
				// Same code as UpdateCILDocumentToServer
				try
				{
					if (currentDocument != null)
					{
						UpdateReferencesToServer();
						UpdateAllCurrenciesToServer();
						UpdateFtueDataToServer();
						UpdateGamesPlayed();
					}
				}
				catch (Exception ex)
				{
                    Debug.LogException(ex);
				}

				// update on server
				cilProvider.UpdateDocumentToServer(apiVersion, gameID, ref updateProjectParams, queryParams,
					new Action<JSONNode, bool>(
						(resultSuccess, expectingNewIdentity) => 
						{
							this.Log("UpdateCurrentIdentityToServer OK");
							if (successCallback != null)
							{
								successCallback(resultSuccess);
							}
						}), 
					new Action<JSONNode, JSONNode, bool>(
						(resultFailed,  projectParamsCopy, expectingNewIdentity) => 
						{
							this.Log("UpdateCurrentIdentityToServer FAIL");
							if (failedCallback != null)
							{
								failedCallback();
							}
						}), 
					useThreads,
					() => // Pre request for now, still on game thread
					{
						this.Log("UpdateCurrentIdentityToServer FAIL before request");
						if (failedCallback != null)
						{
							failedCallback();
						}
					});
			}, "UpdateCurrentIdentityToServer");
			q.ForceFinish();
		}

		public void GetAllIdentities(bool isLogin,
		                             string deviceID,
		                             string facebookID,
		                             Action<CILDocumentWallet> successCallback,
		                             Action failedCallback)
		{
			this.Log("GetAllIdentities");

			// Pauses throttled uploads until the chosen identity is applied; the failure paths
			// here do not clear this flag.
			identityChangeInProgress = true;

			CILDocument oldDocument;
			CILDocument newDocument = null;

			// Start coroutine to query server
			try
			{
				// if logged in set btoken = null and make query!
				if (isLogin == true)
				{
					queryParams.Remove("btoken");
				}
				else
				{
					queryParams["btoken"] = facebookID;
				}
			} catch (Exception ex) {
                Debug.LogException(ex);
			}

			// fetch latest cil data as old document
			cilProvider.UpdateDocumentToServer(GetApiVersion(), GetGameIDCIL(), ref updateProjectParams, queryParams,
				new Action<JSONNode, bool>(
					(resultOldDocSuccess, expectingNewIdentityOldDoc) => 
					{ 
						// Error is not triggered by the APPS is some requests if fail, since it is triggered quite on the beginning of the app, 
						// should sadly show the error message.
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
						
						oldDocument = new CILDocument(resultOldDocSuccess, GetGameIDCIL());

						// check for otherCILID
						try
						{
							// if logged in set btoken = facebookID = make query
							// if logout set btoken = null and make query!
							if (isLogin == true)
							{
								queryParams["btoken"] = facebookID;
							}
							else
							{
								queryParams.Remove("btoken");
							}
						} catch (Exception ex) {
                            Debug.LogException(ex);
						}

						// fetch cil data for the other doc (empty params)
						JSONNode docParams = JSON.Parse("{}");
						cilProvider.UpdateDocumentToServer(GetApiVersion(), GetGameIDCIL(), ref docParams, queryParams,
							new Action<JSONNode, bool>(
								(resultNewDocSuccess, expectingNewIdentityNewDoc) => 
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

									newDocument = new CILDocument(resultNewDocSuccess, GetGameIDCIL());
									if (successCallback != null)
									{
										CILDocumentWallet documentsWallet = new CILDocumentWallet();
										documentsWallet.oldDocument = oldDocument;
										documentsWallet.newDocument = newDocument;

										documentsWallet.isLoginTriggered = isLogin;

										documentsWallet.showDocumentSelectionModal = ShouldShowDocumentSelectionModal(isLogin, facebookID, oldDocument, newDocument);

										successCallback(documentsWallet);
									}
								}), 
							 	// Error on server, show retry window
								new Action<JSONNode, JSONNode, bool>(
									(resultFailed,  projectParamsCopy, expectingNewIdentity) => 
									{
										this.Log("OtherDocument FAIL: " + (resultFailed != null ? resultFailed.ToString() : "null") + " canRetry? " + cilProvider.DidNotExceedMaxRetries());
										// btoken is restored to its state before the first
										// request, so the recursive retry starts from the same
										// query state.
										if (isLogin)
										{
											queryParams.Remove("btoken");
										}
										else
										{
											queryParams["btoken"] = facebookID;
										}

										if (cilProvider.DidNotExceedMaxRetries())
										{
											// Retries restart from the first request; the
											// provider's retry counter limits this recursion.
											GetAllIdentities(isLogin, deviceID, facebookID, successCallback, failedCallback);
										}
										else
										{
											this.Log("OtherDocument show retry button...");
											if (failedCallback != null)
											{
												failedCallback();
											}
										}
									}), 
								useThreads,
								() => // Pre request for now, still on game thread
								{
									this.Log("OtherDocument FAIL before actual request!");
									if (failedCallback != null)
									{
										failedCallback();
									}
								});
					}), 
				// Error on server, show retry window
		     	new Action<JSONNode, JSONNode, bool>(
					(resultFailed,  projectParamsCopy, expectingNewIdentity) => 
					{
						this.Log("LocalDocument FAIL: " + (resultFailed != null ? resultFailed.ToString() : "null") + " canRetry? " + cilProvider.DidNotExceedMaxRetries());
						if (cilProvider.DidNotExceedMaxRetries())
						{
							GetAllIdentities(isLogin, deviceID, facebookID, successCallback, failedCallback);
						}
						else
						{
							this.Log("LocalDocument show retry button...");
							if (failedCallback != null)
							{
								failedCallback();
							}
						}
					}), 
				useThreads,
				() => // Pre request for now, still on game thread		
				{
					this.Log("LocalDocument FAIL before actual request!");
					if (failedCallback != null)
					{
						failedCallback();
					}
				});
		}

		private bool ShouldShowDocumentSelectionModal(bool isLogin, string facebookID, CILDocument oldDocument, CILDocument newDocument)
		{
			this.Log("ShouldShowDocumentSelectionModal ?");

			// if cilID are the same, OR this is a new user, no modal
			if (!newDocument.isNewUser)
			{
				// if cilid are not the same, then we need to select appropriate modal
				if (oldDocument.cilID != newDocument.cilID)
				{
					if (isLogin)
					{
						// IF at login user gets a blank or document with different facebook ID, error on server
						if (!String.IsNullOrEmpty(facebookID) && facebookID == newDocument.GetFacebookBusinessToken())
						{
							this.Log("ShouldShowDocumentSelectionModal TRUE: received an old doc at login!");
							return true;
						}
						else
						{
							// For android, FB sometimes dont find token
							throw new UnityException("User is FB logged in and server returned a document with different or empty FB id!");
						}
					}
					else
					{
						// If at logout user gets doc with FB id being given, or FB id is empty, error on server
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
					// ARRIVING HERE - server responded with the same document but device id updated. 
					// User is loging for the first time. Or, user is - IMPOSSIBLE Case - logging out and got a guest user with the same guest id.
					this.Log("ShouldShowDocumentSelectionModal FALSE : same cilID");
					return false;
				}	
			}
			else
			{
				// ARRIVING HERE - fresh new identity...
				this.Log("ShouldShowDocumentSelectionModal FALSE : just a new identity...");
				return false;
			}
		}

		/// <summary>
		/// Adds the facebook business token.
		/// </summary>
		/// <param name="facebookID">Facebook ID.</param>
		public void AddFacebookBusinessToken(string facebookID)
		{
			try
			{
				queryParams["btoken"] = facebookID;
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		public void RemoveFacebookBusinessToken()
		{
			try
			{
				queryParams.Remove("btoken");
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		// MIGRATION TO V2
		private void SaveMigrationToNewCILComplete()
		{
			try
			{
				this.Log("SaveMigrationToNewCILComplete");
				MHPlayerPrefs.SetPref(migrateAccountToNewCILKey, true);
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
		}

		private bool DidMigrateAccountToNewCIL()
		{
			try
			{
				// A read failure counts as "not migrated", so migration is attempted again.
				bool didMigrate = MHPlayerPrefs.GetPref(migrateAccountToNewCILKey, false);	
				this.Log("DidMigrateAccountToNewCIL: " + didMigrate);
				return didMigrate;
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
			this.Log("DidMigrateAccountToNewCIL: " + false);
			return false;
		}

		private void MigrateUserToNewCIL(Action completeCallback)
		{
			// If migration from V1 to V2 is NOT performed, we need to:
			// 1. Get data from V1 of the server
			// 2. Check the data, what was saved there.
			// 3. Send data to server V2 with command cil.
			// 4. Start data flow with CILManagerMultipleIdentities.
			this.Log("MigrateUserToNewCIL: started");

			// need to update this so the server doesnt reset without us knowing...
			UpdateLastLoginTimes();

			// get the document from the server version 1.
			this.Log("MigrateUserToNewCIL: get v1 document");
			UpdateCurrentIdentityToServer(1,
				GameUtils.GetGameID(), 
				(responseCILv1) =>
				{
					// v1 document is received.
					this.Log("MigrateUserToNewCIL: success to get v1 document" );
					// The v1 document is read with the v1 game id, not the CIL game id.
					currentDocument = new CILDocument(responseCILv1, GameUtils.GetGameID());

					// Is fresh install? Is first time call for V1?
					if (currentDocument.isNewUser == true)
					{
						// There is not document for this user. USER IS NEW. just save flag on v1, delete backup and call it a day
						this.Log("MigrateUserToNewCIL: fresh install, the user does not have any data in v1");

						// need to update this so the server doesnt reset without us knowing...
						UpdateLastLoginTimes();

						// nothing to copy, just save flag to v1...
						UpdateCustomDataGameField("migration_to_v2", new JSONData(true), false);
						UpdateCurrentIdentityToServer(1,
							GameUtils.GetGameID(), 
							(response2CILv1) =>
							{
								// v1 document is received with migration flag!
								this.Log("MigrateUserToNewCIL: success to get v1 document and update it with migration flag!" );

								// save flag on storage in this device, to avoid both CIL versions communication
								SaveMigrationToNewCILComplete();

								// Delete backup data so the game could start again from scratch
								currentDocument = null;
								DeleteBackupDocument();

								// Stop here, not data to handle...
								this.Log("MigrateUserToNewCIL: send callback");
								if (completeCallback != null)
								{
									completeCallback();
								}
							},
							() =>
							{
								// Document with migration_to_v2 flag was NOT received.
								this.Log("MigrateUserToNewCIL: failed to update v1 document with migration_to_v2 flag!" );
								MigrateFailedShowRetryBLocker(completeCallback);
							});
					}
					else if (currentDocument.projectFields != null && 
						currentDocument.projectFields["custom_data"] != null && 
						currentDocument.projectFields["custom_data"]["migration_to_v2"] != null && 
						currentDocument.projectFields["custom_data"]["migration_to_v2"].AsBool == true)
					{
						// migration was done before. 
						// device was updated, or reinstall happened! 
						this.Log("MigrateUserToNewCIL: was done before, is just a reinstall...");
						currentDocument = null;
						DeleteBackupDocument();

						// save flag on storage in this device, to avoid both CIL versions communication
						SaveMigrationToNewCILComplete();

						// Stop here, not data to handle...
						this.Log("MigrateUserToNewCIL: send callback and return");
						if (completeCallback != null)
						{
							completeCallback();
						}
					}
					else
					{
						// Document was received, and migration was NOT done before. Read data, and get it into v2 cil.
						this.Log("MigrateUserToNewCIL: get v2 document");
						
						// copy data from v1 to the new format one
						AddAllMissingParamsForCILv2Migration(responseCILv1);

						// need to update this so the server doesnt reset without us knowing...
						UpdateLastLoginTimes();

						// get the document from the server version v2 with updated information
						UpdateCurrentIdentityToServer(
							2, 
							GetGameIDCIL(), 
							(responseCILv2) =>
							{
								this.Log("MigrateUserToNewCIL: success to get v2 document" );

								// remove references to documents, and delete backup files
								currentDocument = previousDocument = null;
								DeleteBackupDocument();

								// Player information is loaded AT THIS POINT. Right here. CONTINUE TO ADD ON SYSTEM...
								this.Log("MigrateUserToNewCIL: SyncResultSuccess");
								SyncResultSuccess(responseCILv2);

								// need to notify that migration to v2 was done since both v1 or v2 needs to know.
								UpdateCustomDataGameField("migration_to_v2", new JSONData(true), false);
								// The v1 document is flagged only after v2 has been applied, so a
								// failure before this point repeats the whole migration on retry.
								UpdateCurrentIdentityToServer(
									1,
									GameUtils.GetGameID(), 
									(response2CILv1) =>
									{
										// document to v1 was received, WITHOUT COPYING OVER, should consume v1 document
										this.Log("MigrateUserToNewCIL: success to get v1 document and update it with migration flag!" );

										// save flag on storage in this device, to avoid both CIL versions communication
										SaveMigrationToNewCILComplete();

										// save last update as the time that USER migrated to V2
										UpdateLastLoginTimes();

										// Stop here, not data to handle...
										this.Log("MigrateUserToNewCIL: send callback");
										if (completeCallback != null)
										{
											completeCallback();
										}
									},
									() =>
									{
										this.Log("MigrateUserToNewCIL: failed to update v1 document with migration_to_v2 flag!" );
										MigrateFailedShowRetryBLocker(completeCallback);
									});
							},
							() =>
							{
								this.Log("MigrateUserToNewCIL: failed to get v2 document" );
								MigrateFailedShowRetryBLocker(completeCallback);
							});
					}

				},
				() =>
				{
					// Document was NOT received, error...
					this.Log("MigrateUserToNewCIL: failed to get v1 document" );
					MigrateFailedShowRetryBLocker(completeCallback);
				});
		}

		/// <summary>
		/// Retry restarts the whole migration from the v1 fetch.
		/// </summary>
		private void MigrateFailedShowRetryBLocker(Action callback)
		{
			EventBus.Instance.Publish(new RetryBlockerChannel.ShowRetryBlocker(() =>
			{
				MigrateUserToNewCIL(callback);
			}, true));
		}

		private void AddAllMissingParamsForCILv2Migration(JSONNode responseCILv1)
		{
			// add query to store FB info in server if needed
			if (fbManager != null && fbManager.isLoggedInAndHasData())
			{
				// store info that there is fb token
				queryParams["btoken"] = fbManager.userData.TokenForBusiness;
			}

			// going to copy params from V1 TO V2 doc in order to migrate all data from v1 to v2.
			this.Log("MigrateUserToNewCIL: copy data from v1 to v2 server");
			foreach(string field in fieldsToCopyFromCIL)
			{
				// Fields are read under the v1 game id and written into the pending v2 params.
				JSONHelper.HelperCopyCILDocDataToUpdateParams(responseCILv1, updateProjectParams, GameUtils.GetGameID(), field);
			}
		}

		/// <summary>
		/// Payer flags are only ever raised to "1" here, from local status or the previous
		/// identity; they are never lowered. So merging in a non-paying identity never clears
		/// paying status.
		/// </summary>
		protected override void UpdateAllKnownParams()
		{
			try
			{
				if (userManager.GetLocalDataPayingStatus() == DRADAFEN.PayingStatus.whale)
				{
					this.Log("overwrite server data (local cil) with local device (is_whale true)");
					UpdateGameField("is_whale", "1", true);
				}
				else
				{
					if (previousIdentity != null && previousIdentity.IsWhale(false))
					{
						this.Log("overwrite server data (local cil) with previous identity (is_whale true)");
						UpdateGameField("is_whale", "1", true);
					}
				}

				// Uses >= so that a whale also counts as a dolphin, which relies on the enum order
				// nonPayer < regular < dolphin < whale used throughout.
				if (userManager.GetLocalDataPayingStatus() >= DRADAFEN.PayingStatus.dolphin)
				{
					this.Log("overwrite server data (local cil) with local device (is_dolphin true)");
					UpdateGameField("is_dolphin", "1", true);
				}
				else
				{
					if (previousIdentity != null && previousIdentity.IsDolphin(false))
					{
						this.Log("overwrite server data (local cil) with previous identity (is_dolphin true)");
						UpdateGameField("is_dolphin", "1", true);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			try
			{
				// Update is_payer value
				if (userManager.GetLocalDataPayingStatus() == DRADAFEN.PayingStatus.regular || 
					userManager.GetLocalDataPayingStatus() == DRADAFEN.PayingStatus.dolphin ||
					userManager.GetLocalDataPayingStatus() == DRADAFEN.PayingStatus.whale)
				{
					this.Log("overwrite server data (local cil) with local device (is_payer true)");
					UpdateGameField("is_payer", "1", true);
				}
				else
				{
					if (previousIdentity != null && (previousIdentity.IsPayer(false) || previousIdentity.IsDolphin(false) || previousIdentity.IsWhale(false)))
					{
						this.Log("overwrite server data (local cil) with previous identity (is_payer true)");
						UpdateGameField("is_payer", "1", true);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			try
			{
				// Update ai_level value.
				// This value is commonly forgotten to be sent when we create a new account.
				// Overriden here because its needed both for update and create...
				UpdateGameField("ai_level", userManager.userPlayer.GetLevel(false).ToString(), true);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}

		}
		protected override void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev)
		{
			// Check for paying status changes and update local is_paying, is_dolphin, is_whale values.
			try
			{
				// Without a document, every flag is written both ways. With one, a flag is written
				// only when it differs from the document, to avoid needless syncs.
				if (currentDocument == null)
				{
					if (ev.newValue == DRADAFEN.PayingStatus.whale)
					{
						UpdateGameField("is_whale", "1", ev.triggerCILSync);
					}
					else
					{
						UpdateGameField("is_whale", "0", ev.triggerCILSync);
					}
					
					if (ev.newValue >= DRADAFEN.PayingStatus.dolphin)
					{
						UpdateGameField("is_dolphin", "1", ev.triggerCILSync);
					}
					else
					{
						UpdateGameField("is_dolphin", "0", ev.triggerCILSync);
					}
					
					if (ev.newValue >= DRADAFEN.PayingStatus.regular)
					{
						UpdateGameField("is_payer", "1", ev.triggerCILSync);
					}
					else
					{
						UpdateGameField("is_payer", "0", ev.triggerCILSync);
					}
				}
				else
				{
					if (ev.newValue == DRADAFEN.PayingStatus.whale)
					{
						if (currentDocument.IsWhale(true) == false)
						{
							UpdateGameField("is_whale", "1", ev.triggerCILSync);
						}
					}
					else
					{
						if (currentDocument.IsWhale(true) == true)
						{
							UpdateGameField("is_whale", "0", ev.triggerCILSync);
						}
					}
					
					if (ev.newValue >= DRADAFEN.PayingStatus.dolphin)
					{
						if (currentDocument.IsDolphin(true) == false)
						{
							UpdateGameField("is_dolphin", "1", ev.triggerCILSync);
						}
					}
					else
					{
						if (currentDocument.IsDolphin(true) == true)
						{
							UpdateGameField("is_dolphin", "0", ev.triggerCILSync);
						}
					}
					
					if (ev.newValue >= DRADAFEN.PayingStatus.regular)
					{
						if (currentDocument.IsPayer(true) == false)
						{
							UpdateGameField("is_payer", "1", ev.triggerCILSync);
						}
					}
					else
					{
						if (currentDocument.IsPayer(true) == true)
						{
							UpdateGameField("is_payer", "0", ev.triggerCILSync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		public override DRADAFEN.PayingStatus GetPayingStatus(bool onlyLocal = false)
		{
			// Without data the status is nonPayer. Otherwise it is the highest flag set, checked
			// from whale down to regular.
			if (!HasData())
			{
				return DRADAFEN.PayingStatus.nonPayer;
			}
			
			if (currentDocument.IsWhale(onlyLocal))
			{
				return DRADAFEN.PayingStatus.whale;
			}
			else if (currentDocument.IsDolphin(onlyLocal))
			{
				return DRADAFEN.PayingStatus.dolphin;
			}
			else if (currentDocument.IsPayer(onlyLocal))
			{
				return DRADAFEN.PayingStatus.regular;
			}
			else
			{
				return DRADAFEN.PayingStatus.nonPayer;
			}
		}
	}
}
