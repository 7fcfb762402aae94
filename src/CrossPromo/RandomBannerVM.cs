/*
 * Keeps one randomly chosen cross-promotion banner in a placeholder slot under this object, and
 * shows or hides it as the event bus reports modal changes, toasts, debug menu toggles and game
 * start or end. Init records the placeholder's anchors, registers listeners, then runs
 * CreateAndFillSlot. That coroutine rebuilds a used placeholder with the same anchors and asks the
 * cross-promo manager to fill it with an XPromoSlot of a random banner type. The banner comes back
 * as an IBannerAttacher through FillNewSlotCallback; Show and Hide do nothing while it is null.
 * Failures, a missing campaign or a paying-status change restart the fill, with a 20-second wait
 * after failures and missing campaigns.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.XPromoChannel;
using Jalbelio.Navigation;
using Jalbelio.ToastNotifications;
using System;
using System.Collections;
using UnityEngine;

namespace CrossPromo
{
	public class RandomBannerVM : LanmeLia
	{
		/// <summary>
		/// Null whenever no filled banner is held; set by FillNewSlotCallback and cleared by
		/// RemoveOldBanner and Release.
		/// </summary>
		protected IBannerAttacher bannerAttacher;

		public bool autoInit;

		public bool autoReleaseAtGameEnd;

		/// <summary>
		/// Destroyed and replaced by a new object whenever it already carries an XPromoSlot, so
		/// outside references to it go stale after a refill.
		/// </summary>
		public GameObject dummySlotGO;

		/// <summary>
		/// Parsed into a placement zone when filling and compared with the ToString of AdsFailed
		/// zones, so it must match that string form.
		/// </summary>
		public string placementZoneString;

		/// <summary>
		/// Top navigation node captured from the provider event; modal changes are compared against
		/// it.
		/// </summary>
		private Node parentNode;

		/// <summary>
		/// Wanted visibility; ShowWithDelay checks it, so a Hide during the delay cancels the
		/// pending show.
		/// </summary>
		private bool bannerShowing;

		private const float bannerFailRecreateDelay = 20f;

		/// <summary>
		/// Copied in Init so a rebuilt placeholder keeps the original layout.
		/// </summary>
		private Vector2 dummySlotOriginalAnchorMin;

		private Vector2 dummySlotOriginalAnchorMax;

		protected bool destroyed;

		public float showDelay;

		public bool listenToToastEvents;

		private bool closedByToast;

		/// <summary>
		/// Toast events set this to false, so closing the debug menu never reopens a banner that
		/// toasts hid.
		/// </summary>
		private bool statusBeforeDebugMenuOpened;

		private void Start()
		{
			// Auto setup needs cross promo enabled and its banner manager initialized; otherwise
			// the caller must call Init, and no StartGame listener is added.
			if (autoInit && MHCrossPromo.isEnabled && MHCrossPromo.GetInstance().bannerManager.initialized)
			{
				Init();
				EventBus.Instance.AddListener(this, delegate(GameChannel.StartGame e)
				{
					Show();
				});
			}
		}

		public void Init()
		{
			AddListeners();
			// Without a RectTransform the stored anchors stay at (0,0), and a rebuilt slot
			// collapses to that corner.
			RectTransform component = dummySlotGO.GetComponent<RectTransform>();
			if (component != null)
			{
				dummySlotOriginalAnchorMin = component.anchorMin;
				dummySlotOriginalAnchorMax = component.anchorMax;
			}
			StartCoroutine(CreateAndFillSlot());
		}

		private void AddListeners()
		{
			EventBus.Instance.AddListener(this, delegate(ProviderRequestAsync<NodeTransitionsViewModel> e)
			{
				parentNode = e.instance.GetTopNode();
			});
			EventBus.Instance.AddListener<AdsFailed>(this, AtBannerFailed);
			EventBus.Instance.AddListener(this, delegate(SlotChannel.CurrentModalChanged e)
			{
				if (parentNode != null)
				{
					// Another modal on top hides the banner; returning to the parent node shows
					// it, unless toasts are listened to and currently hid it.
					if (e.modalVM.node != parentNode)
					{
						Hide();
					}
					else if (!listenToToastEvents)
					{
						Show();
					}
					else if (!closedByToast)
					{
						Show();
					}
				}
			});
			EventBus.Instance.AddListener(this, delegate(QuitScreenChannel.QuitAppMenuClosed e)
			{
				if (e.exitingApp)
				{
					Release();
				}
			});
			if (listenToToastEvents)
			{
				EventBus.Instance.AddListener(this, delegate(ToastNotificationsChannel.ToastsStarted e)
				{
					statusBeforeDebugMenuOpened = false;
					closedByToast = true;
					Hide();
				});
				EventBus.Instance.AddListener(this, delegate(ToastNotificationsChannel.ToastsResumed e)
				{
					statusBeforeDebugMenuOpened = false;
					closedByToast = true;
					Hide();
				});
				EventBus.Instance.AddListener(this, delegate(ToastNotificationsChannel.ToastsFinished e)
				{
					closedByToast = false;
					Show();
				});
			}
			// Debug-menu handling exists only in debug builds.
			if (Debug.isDebugBuild)
			{
				EventBus.Instance.AddListener(this, delegate(EnabledMenu ev)
				{
					statusBeforeDebugMenuOpened = bannerShowing;
					Hide();
				});
				EventBus.Instance.AddListener(this, delegate(DisabledMenu ev)
				{
					if (statusBeforeDebugMenuOpened)
					{
						Show();
					}
				});
			}
			if (autoReleaseAtGameEnd)
			{
				EventBus.Instance.AddListener(this, delegate(GameChannel.BeforeStopGame e)
				{
					Release();
				});
			}
			EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdate);
		}

		/// <summary>
		/// Publishes an AdsFailed for this zone after 3 seconds, which AtBannerFailed answers with
		/// a 20-second refill.
		/// </summary>
		private IEnumerator FailBannerWithDelay()
		{
			yield return new WaitForSeconds(3f);
			EventBus.Instance.Publish(new AdsFailed(RalraLio.PlacementZone.GetEnum(placementZoneString)));
		}

		private IEnumerator CreateAndFillSlot(float ttwait = 0.1f)
		{
			// Only a placeholder already holding an XPromoSlot is rebuilt; the frame yield lets
			// the deferred Destroy finish before the replacement is created.
			if (dummySlotGO != null && dummySlotGO.GetComponent<XPromoSlot>() != null)
			{
				RemoveOldBanner();
				yield return null;
				AddNewBanner();
			}
			// 0.1 seconds by default, 20 seconds on failure retries.
			yield return new WaitForSeconds(ttwait);
			FillNewSlot();
		}

		private void RemoveOldBanner()
		{
			try
			{
				if (bannerAttacher != null)
				{
					bannerAttacher.Release();
					bannerAttacher = null;
				}
				UnityEngine.Object.Destroy(dummySlotGO);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
			dummySlotGO = null;
		}

		private void AddNewBanner()
		{
			try
			{
				dummySlotGO = new GameObject("dummySlotNew");
				// Parenting before resetting the local transform places the new slot at this
				// object's origin.
				dummySlotGO.transform.parent = base.transform;
				RectTransform rectTransform = dummySlotGO.AddComponent<RectTransform>();
				GameObjectHelper.ResetLocalPositionScaleRotation(dummySlotGO, true);
				rectTransform.anchorMin = dummySlotOriginalAnchorMin;
				rectTransform.anchorMax = dummySlotOriginalAnchorMax;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		private void FillNewSlot()
		{
			if (dummySlotGO == null)
			{
				Debug.LogError("RandomBannerVM cannot fill slot because dummySlotGO is null");
				return;
			}
			try
			{
				RalraLio.PlacementZone placementZone = (RalraLio.PlacementZone)placementZoneString;
				RalraLio.Type randomBannerTypeForPlacement = MHCrossPromo.GetInstance().GetRandomBannerTypeForPlacement(placementZone);
				// No campaign for the zone schedules another attempt in 20 seconds; this retry
				// does not check destroyed.
				if (randomBannerTypeForPlacement == null)
				{
					Logger.Warn("RandomBannerVM no random type campaign for " + placementZone);
					StartCoroutine(CreateAndFillSlot(20f));
				}
				else
				{
					dummySlotGO.AddComponent<XPromoSlot>();
					XPromoSlot slot = dummySlotGO.GetComponent<XPromoSlot>();
					slot.typeString = randomBannerTypeForPlacement.ToString();
					slot.placementZoneString = placementZone.ToString();
					slot.labels = new string[1] { XPromoUtils.GetDefaultLabel(slot) };
					// The fill runs when the cross-promo manager is delivered through a
					// ProviderRequestAsync event, not immediately.
					EventBus.Instance.AddListener(this, delegate(ProviderRequestAsync<MHCrossPromoManager> ev)
					{
						ev.instance.FillXpromoSlot(dummySlotGO, slot, FillNewSlotCallback);
					});
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		private void FillNewSlotCallback(IBannerAttacher instance)
		{
			bannerAttacher = instance;
			// A null attacher means the fill failed; a successful one is hidden at once and waits
			// for a Show trigger.
			if (bannerAttacher == null && !destroyed)
			{
				Logger.Info("Banner failed in " + placementZoneString + ". Trying to recreate it in " + 20f + " seconds");
				StartCoroutine(CreateAndFillSlot(20f));
			}
			else
			{
				Hide();
			}
		}

		protected void AtBannerFailed(AdsFailed ev)
		{
			if (ev.placementZone.ToString() == placementZoneString && !destroyed)
			{
				Logger.Info("Banner failed in " + placementZoneString + " trying to recreate it in " + 20f + " seconds");
				StartCoroutine(CreateAndFillSlot(20f));
			}
		}

		public virtual void Show()
		{
			try
			{
				if (bannerAttacher != null)
				{
					bannerShowing = true;
					// Only an exact zero skips the coroutine.
					if (showDelay == 0f)
					{
						bannerAttacher.Show();
						this.Log("Showing random banner!");
					}
					else
					{
						StartCoroutine(ShowWithDelay(showDelay));
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		private IEnumerator ShowWithDelay(float delay = 0f)
		{
			yield return new WaitForSeconds(delay);
			if (!bannerShowing || bannerAttacher == null)
			{
				yield break;
			}
			bannerAttacher.Show();
			this.Log("Showing random banner!");
		}

		public virtual void Hide()
		{
			try
			{
				if (bannerAttacher != null)
				{
					bannerShowing = false;
					bannerAttacher.Hide();
					this.Log("Hiding random banner!");
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		/// <summary>
		/// Permanent: listeners and coroutines are removed and destroyed is set, so no later event
		/// or retry brings the banner back.
		/// </summary>
		public virtual void Release()
		{
			try
			{
				if (bannerAttacher != null)
				{
					bannerAttacher.Release();
				}
				bannerAttacher = null;
				bannerShowing = false;
				this.Log("Releasing random banner!");
				EventBus.Instance.RemoveAllListeners(this);
				StopAllCoroutines();
				parentNode = null;
				destroyed = true;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		private void OnDestroy()
		{
			destroyed = true;
			EventBus.Instance.RemoveAllListeners(this);
			parentNode = null;
		}

		private void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate e)
		{
			// Only a real change rebuilds the slot, picking a new random type after 0.1 seconds.
			if (e.oldValue != e.newValue)
			{
				StartCoroutine(CreateAndFillSlot());
			}
		}
	}
}
