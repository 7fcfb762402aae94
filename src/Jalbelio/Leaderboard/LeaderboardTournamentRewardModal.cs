/*
 * Runs a three-panel reward flow on top of the single-step reward modal. Panel one shows the
 * reward. After it is claimed and its currency animation ends, that panel slides down out of view.
 * If the shop set up with exactly one piggy bank package, the piggy bank shop panel slides in;
 * otherwise the modal closes. The next animation end moves on to a conversion slider panel, and
 * the one after that closes the modal. currentState records the active panel and is advanced only
 * in AfterCurrencyAnimationFinished, while the inherited canClose flag is cleared for each slide
 * and set again once a panel has arrived.
 */
using System;
using DG.Tweening;
using DRADAFEN;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.TelvoZo;
using UnityEngine;

namespace Jalbelio.Leaderboard {
    public class LeaderboardTournamentRewardModal : LeaderboardTournamentRewardModalFirstPlace {
        /// <summary>
        /// Slide1 is the reward panel, Slide2 the piggy bank shop and Slide3 the conversion slider.
        /// </summary>
        private enum State {
            Slide1,
            Slide2,
            Slide3
        }

        protected const float inOutAnimationDuration = 0.2f;
        public GameObject slide1Container;
        public GameObject slide2Container;
        public GameObject slide3Container;
        public Transform packageContainer;
        /// <summary>
        /// Extra distance added to the panel height when sliding out, so the panel clears the
        /// screen edge.
        /// </summary>
        protected float notchScreenDif = 400f;

        /// <summary>
        /// Starts at Slide1, the enum's default value.
        /// </summary>
        private State currentState;

        private AlraVex.UserManager userManager;

        private ShopModel shopModel;
        private bool packagesLoaded;

        protected override void InitComponents () {
            base.InitComponents ();

            EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.UserManager>> (this, (e) => {
                userManager = e.instance;
            });
            // packagesLoaded feeds the last argument of the shop open and finish events, which is
            // true while packages are not loaded.
            EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () => {
                packagesLoaded = true;
            }));

            // The base call runs first to fill the reward texts and attach the balance holder;
            // then the shop is built and the slider is attached into slide3Container before any
            // panel moves.
            InitShop ();
            InitConversionSlider ();
        }

        /// <summary>
        /// On Slide1 the click claims the reward, and the panel advance happens later when the
        /// currency animation ends. On Slide2 the click closes the whole modal, so Slide3 is not
        /// shown.
        /// </summary>
        protected override void AtClickClose () {
            switch (currentState) {
                case State.Slide1:
                    // Claim reward now
                    ClaimReward ();
                    break;
                // Close now
                case State.Slide2:
                case State.Slide3:
                    Finish ();
                    break;
            }
        }

        /// <summary>
        /// Each finished currency animation advances exactly one panel, whereas the base class
        /// closes at once.
        /// </summary>
        protected override void AfterCurrencyAnimationFinished () {
            switch (currentState) {
                case State.Slide1:
                    Slide1Out ();
                    // The state changes while the slide is still running; canClose stays false
                    // until the next panel has arrived, so close clicks are ignored in between.
                    currentState = State.Slide2;
                    break;
                case State.Slide2:
                    Slide2Out ();
                    currentState = State.Slide3;
                    break;
                case State.Slide3:
                    Finish ();
                    break;
            }
        }

        private void InitShop () {
            shopModel = new ShopModel (ShopType.leaderboardRewardShop, OfferType.none, userManager.UserPayingStatus, null, true);
            // Shop must have only one product-piggybank
            var packages = shopModel.GetPackages ();
            // A null shopModel is what makes Slide1OutFinished close the modal instead of showing
            // the shop panel.
            if (packages.Count != 1) {
                Logger.Error ("Leaderboard Reward shop has incorrect number of packages! Skipping shop!");
                shopModel = null;
                return;
            }
            var piggyPackage = shopModel.GetPiggyBankPackage ();
            if (piggyPackage == null) {
                Logger.Error ("Leaderboard Reward piggy bank package missing! Skipping shop!");
                shopModel = null;
                return;
            }
        }

        private void InitConversionSlider () {
            // The slider is placed in slide3Container at init, so it is already in place when that
            // panel slides in.
            EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("ShopModals", "ConversionSlider", "slot_convert_slider", null, slide3Container));
        }

        private GameObject AddPiggyBankViewForPackage (CurrencyPackage package) {
            // The view is spawned from the pool and parented under packageContainer, which is
            // where Release finds it to return it.
            var go = PoolManager.SpawnObject (ResourceLoader.LoadPrefab ("ShopModals", "PiggyBankProductPrefab"));
            go.gameObject.transform.SetParent (packageContainer);
            go.name = "PiggyBankProductPrefab " + package.GetSku ();
            // Resets the local transform after reparenting so the view sits at the container's
            // origin with unit scale.
            GameObjectHelper.ResetLocalPositionScaleRotation (go);

            var cpvm = go.GetComponent<AlraVex.CurrencyPackageVM> ();
            cpvm.AttachPackage (package);
            cpvm.EnableTagOnProduct (package.GetTags ());

            return go;
        }

        // Handle reward currency

        private void Slide1Out () {
            // While canClose is false, Finish returns early and close clicks are ignored.
            canClose = false;
            SlideOut (slide1Container, inOutAnimationDuration, Slide1OutFinished);
        }

        public void Slide1OutFinished () {
            if (shopModel != null) {
                Slide2In ();
            } else {
                // canClose is still false here from Slide1Out, so it is re-enabled before Finish
                // closes the modal.
                canClose = true;
                Finish ();
            }
        }

        // Handle piggy bank

        private void Slide2In () {
            // Opens the shop
            EventBus.Instance.Publish (new ShopChannel.ShopModalOpened (shopModel, this.transform, !packagesLoaded || !shopModel.HasPackages ()));

            var package = shopModel.GetPiggyBankPackage ();
            AddPiggyBankViewForPackage (package);

            // The close button and close clicks are only enabled in Slide2InFinished, once the
            // panel has finished arriving.
            canClose = false;
            SlideIn (slide2Container, inOutAnimationDuration, Slide2InFinished);
        }

        public void Slide2InFinished () {
            myModalView.ShowCloseButton ();
            canClose = true;
        }

        private void Slide2Out () {
            canClose = false;
            SlideOut (slide2Container, inOutAnimationDuration, Slide2OutFinished);
        }

        public void Slide2OutFinished () {
            // Close the shop without using anything
            EventBus.Instance.Publish (new ShopChannel.ShopModalFinished (shopModel, true, !packagesLoaded || !shopModel.HasPackages ()));

            // canClose stays false from Slide2Out until Slide3InFinished.
            Slide3In ();
        }

        // Handle conversion

        private void Slide3In () {
            SlideIn (slide3Container, inOutAnimationDuration, Slide3InFinished);
        }

        public void Slide3InFinished () {
            canClose = true;
        }

        protected override void Release () {
            // Returns every pooled piggy bank view under packageContainer. Listener removal is
            // repeated here instead of calling base.Release.
            var ipools = packageContainer.GetComponentsInChildren<IPoolRelease> ();
            foreach (var ipool in ipools) {
                ipool.ReleaseObject ();
            }

            EventBus.Instance.RemoveAllListeners (this);
        }

        // Animation methods

        private void SlideOut (GameObject container, float duration, Action callback) {
            var rt = container.GetComponent<RectTransform> ();
            var height = rt.rect.height;
            // The target is -(height + notchScreenDif); for a 600-high panel that is y = -1000,
            // with x reset to 0.
            rt.DoLocalMoveAnchoredPosition (new Vector3 (0, -(height + notchScreenDif), 0), duration, Ease.OutQuart)
                .OnComplete (() => {
                    if (callback != null) {
                        callback ();
                    }
                }).Play ();
        }

        private void SlideIn (GameObject container, float duration, Action callback) {
            var rt = container.GetComponent<RectTransform> ();
            // Brings a panel in by tweening its anchored position back to zero.
            rt.DoLocalMoveAnchoredPosition (Vector3.zero, duration, Ease.OutQuart)
                .OnComplete (() => {
                    if (callback != null) {
                        callback ();
                    }
                }).Play ();
        }

        // IAP

        private void AtPurchaseStart (IAPChannel.PurchaseStart e) {
            // Disable close click during purchase
            canClose = false;
        }

        private void AtPurchaseEnd (IAPChannel.PurchaseEnd e) {
            // Enable close click again unless the purchase succeeded or was not valid
            if ((e.result != PurchaseResult.success) && (e.result != PurchaseResult.notValid)) {
                canClose = true;
            }
        }
    }
}
