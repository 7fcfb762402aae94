/*
 * Runs the leaderboard tournament reward modal and serves as the base for the multi-panel version.
 * On attach it listens for the leaderboard provider, for the end of Magic, PiggyBank and Diamonds
 * currency animations, and for the balance info bubble, then builds its contents through
 * InitComponents. A close click, allowed only while canClose is set, claims the reward once. The
 * claim publishes a currency animation and a balance update, then runs the claim callback. When a
 * currency animation ends, AfterCurrencyAnimationFinished closes the modal through Finish. Finish
 * does nothing while canClose is false. On detach it announces the close and Release drops its bus
 * listeners.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Leaderboard {
    public class LeaderboardTournamentRewardModalFirstPlace : LanmeLia, IModalEventListener {
        public Text rewardText;
        public Text rewardQuantityText;
        public Transform currencyAnimationStartPosition;
        // Blocker will block balance holders until the info box is closed
        public GameObject blocker;

        /// <summary>
        /// Assigned by the provider callback with an as-cast, so it is null if the provided
        /// leaderboard is not a tournament manager; UpdateText calls it.
        /// </summary>
        protected LeaderboardManagerTournament ldbManager;

        private int lastRank;
        private long lastPoints;
        private int lastReward;
        private CurrencyName lastRewardCurrency;

        /// <summary>
        /// Never reset, so each instance pays out at most once.
        /// </summary>
        protected bool rewardClaimed;

        protected ModalViewModel myModalView;
        protected Action claimCallback;
        /// <summary>
        /// Gates both close clicks and Finish.
        /// </summary>
        protected bool canClose = true;

        public void AtModalAttach (AtModalAttach e) {
            myModalView = e.modalViewModel;

            // Registered before InitComponents, which reads ldbManager through UpdateText.
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>> (this, (ev) => {
                ldbManager = ev.instance as LeaderboardManagerTournament;
            });

            // All three currency types lead to the same AfterCurrencyAnimationFinished, so the end
            // of any of these animations advances or closes the modal.
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>> (this, AtCurrencyAnimationFinished);
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.PiggyBank>> (this, AtCurrencyAnimationFinished);
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>> (this, AtCurrencyAnimationFinished);
            EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened> (this, EnableBlocker);

            // Runs last so that overrides in subclasses see the listeners and the modal view
            // already set.
            InitComponents ();
        }

        public void AtModalShow (AtModalShow e) {
            EventBus.Instance.Publish (new LeaderboardChannel.LeaderboardRewardOpened ());
        }

        public void AtModalClickOverlay (AtModalClickOverlay e) {

        }

        public void AtModalClickClose (AtModalTouchClose e) {
            // A click while canClose is false is dropped, not queued.
            if (canClose) {
                AtClickClose ();
            }
        }

        public void AtModalHide (AtModalHide e) {

        }

        public void AtModalDetach (AtModalDetach e) {
            EventBus.Instance.Publish (new LeaderboardChannel.LeaderboardRewardClosed ());

            // Release is virtual, so the subclass's override runs here in place of this one.
            Release ();
        }

        public void AtModalEnter (AtModalEnter e) {

        }

        public void AtModalExit (AtModalExit e) {

        }

        public void AtModalInAnimationFinished (AtModalInAnimationFinished e) {

        }

        public void AtModalOutAnimationFinished (AtModalOutAnimationFinished e) {

        }

        // Init reward data
        public void Init (int lastRank, long lastPoints, int lastReward, CurrencyName lastRewardCurrency, Action onClaimed) {
            // These values are read by UpdateText for the texts and by ClaimReward for the payout.
            // onClaimed runs only after a successful claim.
            this.lastRank = lastRank;
            this.lastPoints = lastPoints;
            this.lastReward = lastReward;
            this.lastRewardCurrency = lastRewardCurrency;
            this.claimCallback = onClaimed;
        }

        // Init all variables and data
        protected virtual void InitComponents () {
            UpdateText ();

            AddBalanceHolder ();
        }

        // Claim or finish current state
        protected virtual void AtClickClose () {
            ClaimReward ();
        }

        // Remove components that could cause memory leak
        protected virtual void Release () {
            EventBus.Instance.RemoveAllListeners (this);
        }

        // Slot Prefab

        protected void AddBalanceHolder () {
            // When the slot prefab arrives, the callback shows its ConversionText child if present
            // and hooks the holder to this modal. It throws if the prefab has no BalanceHolder
            // component.
            EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("CurrencyBalance", "BalanceHolderPrefab", "slot_balance_ldb", (go) => {
                var conversionText = go.transform.Find ("ConversionText");
                if (conversionText != null) {
                    conversionText.gameObject.SetActive (true);
                }
                var comp = go.GetComponent<BalanceHolder> ();
                if (comp != null) {
                    comp.AddComponentsInHolders (this.gameObject, null, true, this);
                } else {
                    throw new UnityException ("BalanceHolder prefab missing the BalanceHolder.cs!");
                }
            }, this.gameObject));
        }

        protected void RemoveBalanceHolder () {
            EventBus.Instance.Publish (new SlotChannel.DetachPrefab ("slot_balance_ldb", this.gameObject));
        }

        // Handle L10N

        private void UpdateText () {
            rewardText.text = ldbManager.GetLastResultText (lastPoints, lastRank, lastReward, lastRewardCurrency);
            // The plural flag is lastReward > 1; for example, 1 gives "1" with the singular label
            // and 3 gives "3" with the plural one.
            rewardQuantityText.text = lastReward.ToString () + " " + Currency.GetCurrencyLabel (lastRewardCurrency, lastReward > 1);

        }

        // Update balance data

        public void ClaimReward () {
            // Guard against sending multiple events after pressing multiple times the claim button
            if (rewardClaimed) {
                return;
            }
            // Stays false until a currency animation finishes, blocking further close clicks and
            // Finish while the reward animates.
            canClose = false;

            // Only Magic and PiggyBank pay out. Any other currency throws before rewardClaimed is
            // set, so the callback does not run and canClose stays false.
            switch (lastRewardCurrency) {
                case CurrencyName.Magic:
                    // Start reward animation
                    EventBus.Instance.Publish (new ShopChannel.CurrencyPackReceived<Currency.Magic> (currencyAnimationStartPosition.position));
                    // Change balance by reward
                    EventBus.Instance.Publish (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> (lastReward, CurrencyUpdateSource.LeaderboardReward));
                    break;
                case CurrencyName.PiggyBank:
                    // Start reward animation
                    EventBus.Instance.Publish (new ShopChannel.CurrencyPackReceived<Currency.PiggyBank> (currencyAnimationStartPosition.position));
                    // Change balance by reward
                    EventBus.Instance.Publish (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank> (lastReward, CurrencyUpdateSource.LeaderboardReward));
                    break;
                default:
                    throw new NotSupportedException ("Unsupported reward currency: " + lastRewardCurrency);
            }
            // Set only after both events are published.
            rewardClaimed = true;

            // Runs after the flag is set; the reward node uses it to invalidate itself and clear
            // its stored reward.
            if (claimCallback != null) {
                claimCallback ();
            }
        }

        /// Handle currency animation state

        private void AtCurrencyAnimationFinished (ShopChannel.CurrencyAnimationFinished<Currency.Magic> e) {
            AfterCurrencyAnimationFinished ();
        }

        private void AtCurrencyAnimationFinished (ShopChannel.CurrencyAnimationFinished<Currency.PiggyBank> e) {
            AfterCurrencyAnimationFinished ();
        }

        private void AtCurrencyAnimationFinished (ShopChannel.CurrencyAnimationFinished<Currency.Diamonds> e) {
            AfterCurrencyAnimationFinished ();
        }

        /// <summary>
        /// Single-step behaviour: the first finished animation closes the modal.
        /// </summary>
        protected virtual void AfterCurrencyAnimationFinished () {
            // Enable close click after token animation
            canClose = true;
            Finish ();
        }

        /// Handle finishing the reward modal

        protected void Finish () {
            // Finish is silently skipped during a claim or a panel slide.
            if (!canClose) {
                return;
            }
            myModalView.Finish ();
        }

        // Enable blocker when the bubble is opened and disable it when it is closed
        private void EnableBlocker (ShopChannel.BalanceInfoBubbleOpened e) {
            // The blocker's active state follows bubbleOpened, so the same event both shows and
            // hides it.
            blocker.SetActive (e.bubbleOpened);
        }

        // Pressing on the blocker closes bubbles
        public void OnBlockerClicked () {
            EventBus.Instance.Publish (new ShopChannel.ShopBlockerPressed ());
        }
    }
}
