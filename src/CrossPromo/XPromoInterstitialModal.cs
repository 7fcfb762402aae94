/*
 * Runs a modal that shows a cross-promo or third-party interstitial ad. The At* methods are the
 * modal lifecycle hooks. AtModalAttach stores the view model that the other hooks and ad handlers
 * use. AtModalShow subscribes to app resume, marks miss-out versions and hands banners[0] to
 * AppLovin, AdMob (interstitial or rewarded) or FAN. Ad-network handlers report to the callbacks
 * object, finish the view and publish XPromoClosed. AtModalDetach kills the pending delay tweens
 * and drops every event-bus listener this modal registered. Banners and versions are paired by
 * index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Frankfort.Threading;

using RalraLio = CrossPromo.RalraLio;
using MHBannerVersion = CrossPromo.MHBannerVersion;
using RalraLioCallback = CrossPromo.RalraLioCallback;
namespace CrossPromo {
  public class XPromoInterstitialModal : LanmeLia, IModalEventListener {

    /// <summary>
    /// Receives view, close, click and ad events for the shown banners; the view and close runners
    /// skip it when it is null.
    /// </summary>
    public RalraLioCallback callbacks;
    /// <summary>
    /// Only banners[0] picks the ad network and receives ad callbacks, while view and close
    /// callbacks pair banners[i] with versions[i].
    /// </summary>
    public List<Banner> banners;
    public List<MHBannerVersion> versions;
    /// <summary>
    /// Assigned in AtModalAttach; Close, the ad handlers and the delayed actions all call into it,
    /// so they depend on attach having run.
    /// </summary>
    protected ModalViewModel myModalView;
    /// <summary>
    /// True from attach until detach; OnAdFailedToLoad reads it so a late load failure closes only
    /// a modal that is still attached.
    /// </summary>
    protected bool isAttached = false;
    /// <summary>
    /// Kept so a second scheduling or a detach can kill a pending delayed action before it fires.
    /// </summary>
    private Sequence showCloseButtonWithDelay;
    private Sequence showErrorMessageWithDelay;
    /// <summary>
    /// Delays in seconds, passed to DOTween AppendInterval.
    /// </summary>
    private float nativeInterstitialAdShowCloseButtonDelay = 2f;
    private float nativeInterstitialAdShowErrorMessageDelay = 2f;

    public void AtModalAttach(ModalChannel.AtModalAttach e) {
      this.myModalView = e.modalViewModel;
      this.myModalView.ShowCloseButton();
      this.isAttached = true;
    }

    public void AtModalShow(ModalChannel.AtModalShow e) {
      EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);
      bool isMissOut = false;
      // The break leaves only the zone loop, so every version is scanned and each one that has a
      // closeModal zone gets isMissOut; if any version matches, the close button is hidden.
      if (versions != null && versions.Count > 0) {
        foreach (MHBannerVersion version in versions) {
          foreach (MHBannerVersionZone zone in version.zones) {
            if (zone.closeModal) {
              version.isMissOut = true;
              isMissOut = true;
              break;
            }
          }
        }
        if (isMissOut) {
          myModalView.HideCloseButton();
        }
      }

      // Only the runtime type of banners[0] chooses a network. A banner of another type still
      // publishes XPromoOpened but shows nothing here. Each network path hides the close button
      // and schedules the error message 2 seconds later.
      if (banners != null && banners.Count > 0) {
        EventBus.Instance.Publish<XPromoChannel.XPromoOpened>(new XPromoChannel.XPromoOpened());
        if (banners[0] is AppLovinBanner) {
          myModalView.HideCloseButton();
          ShowErrorMessageWithDelay();
          AppLovin.SetUnityAdListener(gameObject.name);
          AppLovin.ShowInterstitial();
        }
        else if (banners[0] is AdMobInterstitial) {
          myModalView.HideCloseButton();
          ShowErrorMessageWithDelay();
          AddAdMobCallbacksAndShow();
        }
        else if (banners[0] is AdMobRewarded) {
          myModalView.HideCloseButton();
          ShowErrorMessageWithDelay();
          AddAdMobRewardedCallbacksAndShow();
        }
        else if (banners[0] is Jalbelio.FAN.AdFANInterstitial) {
          myModalView.HideCloseButton();
          ShowErrorMessageWithDelay();
          AddAdFANCallbacksAndShow();
        }
      }
      else {
        Log("No interstitials to display in modal!");
      }
      // Started even when there are no banners; the coroutine does its own checks and then does
      // nothing.
      StartCoroutine(RunViewCallbacks());
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
      Close();
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
      Close();
    }

    /// <summary>
    /// Three separate try blocks mean that a throw while publishing XPromoClosed or finishing the
    /// view still lets the later steps run. XPromoClosed carries versions[0] when there is one,
    /// else null.
    /// </summary>
    public void Close() {
      try {
        if (banners != null && banners.Count > 0) {
          if (versions != null && versions.Count > 0) {
            EventBus.Instance.Publish<XPromoChannel.XPromoClosed>(new XPromoChannel.XPromoClosed(banners[0], versions[0]));
          }
          else {
            EventBus.Instance.Publish<XPromoChannel.XPromoClosed>(new XPromoChannel.XPromoClosed(banners[0], null));
          }
        }
      }
      catch (Exception e) {
        Debug.LogException(e);
      }

      try {
        myModalView.Finish();
        myModalView.node.AfterExitAnimationFinished();
      }
      catch (Exception e) {
        Debug.LogException(e);
      }

      try {
        RunCloseCallbacks();
      }
      catch (Exception e) {
        Debug.LogException(e);
      }
    }

    public void AtModalHide(ModalChannel.AtModalHide e) {
    }

    /// <summary>
    /// Killing both sequences keeps their callbacks from touching the view after detach.
    /// </summary>
    public void AtModalDetach(ModalChannel.AtModalDetach e) {
      this.isAttached = false;
      if (showCloseButtonWithDelay != null) {
        showCloseButtonWithDelay.Kill();
      }
      if (showErrorMessageWithDelay != null) {
        showErrorMessageWithDelay.Kill();
      }
      // Also removes the resume listener from AtModalShow and any provider listeners added by the
      // Add*CallbacksAndShow methods.
      RemoveListeners();
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e) {
      // Reports the enter animation as finished as soon as the enter hook runs; AtModalExit does
      // the same for exit.
      myModalView.node.AfterEnterAnimationFinished();
    }

    public void AtModalExit(ModalChannel.AtModalExit e) {
      myModalView.node.AfterExitAnimationFinished();
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
    }

    /// <summary>
    /// Example: with 3 banners and 2 versions, onView runs for indices 0 and 1 only and always gets
    /// a null zone; nothing runs unless both lists are non-empty and onView is set.
    /// </summary>
    IEnumerator RunViewCallbacks() {
      if (banners != null && banners.Count > 0 && versions != null && versions.Count > 0 && callbacks != null && callbacks.onView != null) {
        // need to wait so that YieldInstructions in app can subscribe
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < banners.Count; i++) {
          if (i < versions.Count) {
            callbacks.onView(banners[i], versions[i], null);
          }
        }
      }
    }

    /// <summary>
    /// Same pairing as RunViewCallbacks but without the delay; with 2 banners and 3 versions,
    /// onClose runs for indices 0 and 1.
    /// </summary>
    void RunCloseCallbacks() {
      if (banners != null && banners.Count > 0 && versions != null && versions.Count > 0 && callbacks != null && callbacks.onClose != null) {
        for (int i = 0; i < banners.Count; i++) {
          if (i < versions.Count) {
            callbacks.onClose(banners[i], versions[i], null);
          }
        }
      }
    }

    /// <summary>
    /// Matches AppLovin event strings by substring in this order, and the first match wins.
    /// HIDDENINTER finishes the view, publishes XPromoClosed unless the banner is MOBILE_SALE, then
    /// preloads the next interstitial. LOADEDINTER is ignored, and LOADINTERFAILED must match
    /// exactly.
    /// </summary>
    void onAppLovinEventReceived(string ev) {

      if (banners != null && banners.Count > 0) {
        if (ev.Contains("DISPLAYEDINTER")) {
          callbacks.onAdView(banners[0]);
        }
        else if (ev.Contains("HIDDENINTER")) {
          callbacks.onAdClose(banners[0]);
          myModalView.Finish();
          if (banners[0].type != RalraLio.Type.MOBILE_SALE) {
            EventBus.Instance.Publish<XPromoChannel.XPromoClosed>(new XPromoChannel.XPromoClosed(banners[0], null));
          }
          AppLovin.PreloadInterstitial(null);
        }
        else if (ev.Contains("CLICKED")) {
          callbacks.onAdClick(banners[0]);
        }
        else if (ev.Contains("LOADEDINTER")) {

        }
        else if (string.Equals(ev, "LOADINTERFAILED")) {
          myModalView.Finish();
          callbacks.onAdFail(banners[0]);
        }
      }
    }


    /// <summary>
    /// The handler runs when the provider event delivers an AdMobManager. It shows the ad only if
    /// the callbacks attach; otherwise it finishes the view at once. No handler is passed for the
    /// loaded slot.
    /// </summary>
    void AddAdMobCallbacksAndShow() {
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.AdMobManager>>(this, (e) => {

        if (
          e.instance.AddInterstitialCallbacks(
            null,
            OnAdFailedToLoad,
            OnAdOpening,
            OnAdClosed,
            OnAdLeavingApp
          )
        ) {
          e.instance.ShowInterstitial();
        }
        else {
          myModalView.Finish();
          Debug.LogError("Could not add callbacks to interstitial ad (admob), hiding modal!");
        }
      });
    }

    void AddAdMobRewardedCallbacksAndShow() {
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.AdMob.Rewarded.AdMobRewardedManager>>(this, (e) => {

        if (
          e.instance.AddRewardedVideoCallbacks(
            null,
            OnAdFailedToLoad,
            OnAdOpening,
            OnRewardedAdClosed,
            OnAdLeavingApp
          )
        ) {
          e.instance.ShowRewardedVideo();
        }
        else {
          // Reports a failed reward so listeners waiting on the rewarded result still get an
          // answer when the ad cannot be shown.
          EventBus.Instance.Publish<Jalbelio.AdsFree.RewardedAdChannel.RewardedAdFinished>(new Jalbelio.AdsFree.RewardedAdChannel.RewardedAdFinished(false));
          myModalView.Finish();
          Debug.LogError("Could not add callbacks to rewarded ad (admob), hiding modal!");
        }
      });
    }

    /// <summary>
    /// Follows the AdMob interstitial path with FANManager, whose ShowInterstitial takes this
    /// GameObject.
    /// </summary>
    void AddAdFANCallbacksAndShow()
    {
      Log("AddAdFANCallbacksAndShow");
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.FAN.FANManager>>(this, (e) => {

        if (
          e.instance.AddInterstitialCallbacks(
            null,
            OnAdFailedToLoad,
            OnAdOpening,
            OnAdClosed,
            OnAdLeavingApp
          )
        )
        {
          Log("AddAdFANCallbacksAndShow ShowInterstitial");
          e.instance.ShowInterstitial(this.gameObject);
        }
        else {
          myModalView.Finish();
          Debug.LogError("Could not add callbacks to interstitial ad (fan), hiding modal!");
        }
      });
    }

    #region AdMob callbacks
    /// <summary>
    /// The five handlers below are also passed to the AdMob rewarded and FAN registrations.
    /// </summary>
    void OnAdFailedToLoad(object sender, EventArgs args) {
      Loom.DispatchToMainThread(() => {						// Dispatch to main thread to make sure we're allway updating UI elements in Main Thread
        if (callbacks != null && callbacks.onAdFail != null && banners != null && banners.Count > 0) {
          callbacks.onAdFail(banners[0]);
        }
        // Uses isAttached so a failure reported after detach does not call Close again.
        if (isAttached) {
          Log("Closing Ad because it failed to load after it was shown!");
          Close();
        };

      });
    }

    void OnAdOpening(object sender, EventArgs args) {
      Loom.DispatchToMainThread(() => {						// Dispatch to main thread to make sure we're allway updating UI elements in Main Thread
        if (callbacks != null && callbacks.onAdView != null && banners != null && banners.Count > 0) {
          callbacks.onAdView(banners[0]);
        }
      });
    }

    void OnAdClosed(object sender, EventArgs args) {
      Loom.DispatchToMainThread(() => {						// Dispatch to main thread to make sure we're allway updating UI elements in Main Thread
        if (callbacks != null && callbacks.onAdClose != null && banners != null && banners.Count > 0) {
          callbacks.onAdClose(banners[0]);
        }
        // The view finishes before XPromoClosed is published.
        myModalView.Finish();
        // For Sale promo, we will only hide modal view here
        if (banners[0].type != RalraLio.Type.MOBILE_SALE) {
          EventBus.Instance.Publish<XPromoChannel.XPromoClosed>(new XPromoChannel.XPromoClosed(banners[0], null));
        }
      });
    }

    void OnAdLeavingApp(object sender, EventArgs args) {
      Loom.DispatchToMainThread(() => {						// Dispatch to main thread to make sure we're allway updating UI elements in Main Thread
        if (callbacks != null && callbacks.onAdClick != null && banners != null && banners.Count > 0) {
          callbacks.onAdClick(banners[0]);
        }
      });
    }

    void OnRewardedAdClosed(object sender, EventArgs args) {
      Loom.DispatchToMainThread(() => {						// Dispatch to main thread to make sure we're allway updating UI elements in Main Thread
        // Stays false unless args is RewardedAdResultEventArgs; for example, plain EventArgs gives
        // RewardedAdFinished(false), which is published before onAdClose.
        bool result = false;
        try {
          if (args is Jalbelio.AdsFree.RewardedAdResultEventArgs) {
            result = ((Jalbelio.AdsFree.RewardedAdResultEventArgs)args).result;
          }
        }
        catch (Exception e) {
          Log("Failed to parse args as RewardedAdResult. " + e.Message);
        }

        EventBus.Instance.Publish<Jalbelio.AdsFree.RewardedAdChannel.RewardedAdFinished>(new Jalbelio.AdsFree.RewardedAdChannel.RewardedAdFinished(result));
        if (callbacks != null && callbacks.onAdClose != null && banners != null && banners.Count > 0) {
          callbacks.onAdClose(banners[0]);
        }
        myModalView.Finish();
        // For Sale promo, we will only hide modal view here
        if (banners[0].type != RalraLio.Type.MOBILE_SALE) {
          EventBus.Instance.Publish<XPromoChannel.XPromoClosed>(new XPromoChannel.XPromoClosed(banners[0], null));
        }
      });
    }
    #endregion

		#region Native Interstitial Ad
		/// <summary>
		/// Kills any pending sequence so only one delayed show is queued, then shows the close
		/// button after 2 seconds.
		/// </summary>
		void ShowCloseButtonWithDelay() {
			if (this.showCloseButtonWithDelay != null) {
        this.showCloseButtonWithDelay.Kill();
      }

      this.showCloseButtonWithDelay = DOTween.Sequence();
      this.showCloseButtonWithDelay.AppendInterval(this.nativeInterstitialAdShowCloseButtonDelay);
      this.showCloseButtonWithDelay.AppendCallback(
        () => {
          this.myModalView.ShowCloseButton();
        }
      );
      this.showCloseButtonWithDelay.Play();
		}

		void ShowErrorMessageWithDelay() {
			// If there is no child named ErrorMessage, nothing is scheduled; otherwise the child
			// is activated after 2 seconds unless a rerun or detach kills the sequence first.
			Transform errorMessageContainer = this.transform.Find("ErrorMessage");
			if (errorMessageContainer == null) return;

      if (this.showErrorMessageWithDelay != null) {
        this.showErrorMessageWithDelay.Kill();
      }

      this.showErrorMessageWithDelay = DOTween.Sequence();
      this.showErrorMessageWithDelay.AppendInterval(this.nativeInterstitialAdShowErrorMessageDelay);
      this.showErrorMessageWithDelay.AppendCallback(
        () => {
          errorMessageContainer.gameObject.SetActive(true);
        }
      );
      this.showErrorMessageWithDelay.Play();
		}
		#endregion

    #region callback from AppLovin
    void AtApplicationResumed(ApplicationChannel.ApplicationResumed e) {
      if (banners != null && banners.Count > 0) {
        // When the app resumes, the modal closes for INTERSTITIAL and MOBILE_SALE banners; it
        // stays open for other types or when there are no banners.
        if (banners[0].type == RalraLio.Type.INTERSTITIAL || banners[0].type == RalraLio.Type.MOBILE_SALE) {
          Close();
        }
      }
    }

    #endregion

    void RemoveListeners()
    {
      EventBus.Instance.RemoveAllListeners(this);
    }
  }
}
