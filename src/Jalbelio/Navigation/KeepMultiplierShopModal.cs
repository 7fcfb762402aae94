/*
 * Drives the modal that offers to buy back the latest tournament score multiplier. Init must run
 * first with the shop model: it caches the tournament score and subscribes to purchase results and
 * balance bubble events. On attach the modal asks for package readiness and shows a loader until a
 * package with a display price exists. Purchase starts the lowest-priced package. Finish resets
 * the latest multiplier unless a purchase happened, then drops all listeners and closes the view
 * model.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Leaderboard;
using Jalbelio.Leaderboard.IAP;
using Jalbelio.Modals;
using DRADAFEN;
using static DRADAFEN.IAPChannel;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Navigation {
    public class KeepMultiplierShopModal : LanmeLia, IModalEventListener {
        private const string scoreMultiplierKey = "SCORE_MULTIPLIER";

        public Text lastMultiplierText;
        public Text buyButtonText;
        public GameObject buyButtonLoader;
        public Text newMultiplierText;

        public GameObject balanceBlocker;

        private LeaderboardTournamentScore tournamentScore;

        private ModalViewModel myViewModel;
        private ShopModel shopModel;
        /// <summary>
        /// Set from purchase outcomes and read by Finish and AtModalDetach to decide whether the
        /// latest multiplier is kept.
        /// </summary>
        private bool userPurchased = false;
        /// <summary>
        /// Keeps the close button inert until the modal has shown, and again while a purchase is
        /// pending.
        /// </summary>
        private bool canClose = false;
        private bool packagesLoaded = false;

        #region Modal Management
        /// <summary>
        /// UpdateUI runs right away, so the loader shows before packages are ready, and runs again
        /// from the readiness callback once they are.
        /// </summary>
        public void AtModalAttach(AtModalAttach e) {
            myViewModel = e.modalViewModel;

            // As soon as packages are loaded,
            // we will consider it ready and we'll replace balance with actual price.
            EventBus.Instance.Publish<PackagesStatus>(new PackagesStatus(this, new PackagesStatus.ReadyCallback(() => {
                packagesLoaded = true;
                UpdateUI();
            } )));

            UpdateUI();
            AddBalanceHolder();
        }

        public void AtModalShow(AtModalShow e) {
            canClose = true;
            // The last argument flags that the shop opened without usable packages, either not yet
            // loaded or empty.
            EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(shopModel, transform, !packagesLoaded || !shopModel.HasPackages()));
        }

        public void AtModalClickOverlay(AtModalClickOverlay e) {
            //Event not supported
        }

        public void AtModalClickClose(AtModalTouchClose e) {
           if(canClose) {
               Finish();
           }
        }

        public void AtModalHide(AtModalHide e) {
        }

        public void AtModalDetach(AtModalDetach e) {
            EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(shopModel, userPurchased, !packagesLoaded || !shopModel.HasPackages()));
        }

        public void AtModalEnter(AtModalEnter e) {
        }

        public void AtModalExit(AtModalExit e) {
        }

        public void AtModalInAnimationFinished(AtModalInAnimationFinished e) {
            //Animation is finished
        }

        public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) {
            //Animation is finished
        }

        #endregion Modal Management

        public void Init(ShopModel shopModel) {
            this.shopModel = shopModel;
            tournamentScore = GetMHModule<LeaderboardTournamentScoreMHModule>().GetLdbTournamentScore();
            AddListeners();
        }

        private void AddListeners() {
            EventBus.Instance.AddListener<PurchaseEnd>(this, AtPurchaseEnd);
            EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);
        }

        /// <summary>
        /// success and notValid both count as bought and close the modal. Any other result hides
        /// the blocker so the player can act again. canClose is restored in both cases.
        /// </summary>
        private void AtPurchaseEnd(PurchaseEnd e) {
            if(e.result == PurchaseResult.success || e.result == PurchaseResult.notValid) {
                userPurchased = true;
                Finish();
            } else {
                userPurchased = false;
                balanceBlocker.SetActive(false);
            }

            canClose = true;
        }

        private void UpdateUI() {
            lastMultiplierText.text = Language.Get(scoreMultiplierKey) + ": " + tournamentScore.GetLatestScoreMultiplier();
            // The offered multiplier is always shown as 1.
            newMultiplierText.text = Language.Get(scoreMultiplierKey) + ": " + 1;

            if(HasValidPackage()) {
                buyButtonLoader.SetActive(false);
                // Only the first package's price is displayed.
                CurrencyPackage package = shopModel.GetPackages()[0];
                buyButtonText.text = package.displayPrice;
            } else {
                buyButtonLoader.SetActive(true);
                buyButtonText.text = string.Empty;
            }
        }

        /// <summary>
        /// Without a purchase the latest multiplier is reset, so leaving through close or MissOut
        /// gives it up. Listeners are removed before the view model finishes, so no later purchase
        /// event reaches the closing modal.
        /// </summary>
        private void Finish() {
            if(!userPurchased) {
                tournamentScore.ResetLatestScoreMultiplier();
            }

            RemoveListeners();
            myViewModel.Finish();
        }


        private void RemoveListeners() {
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Attaches the shared balance prefab into slot_balance, turns on its conversion text when
        /// that child exists, and hands this modal's shop model to its BalanceHolder. A prefab
        /// without a BalanceHolder throws.
        /// </summary>
        private void AddBalanceHolder() {
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", delegate (GameObject go) {
                Transform conversionTextTransfom = go.transform.Find("ConversionText");

                if(conversionTextTransfom != null) {
                    conversionTextTransfom.gameObject.SetActive(true);
                }

                BalanceHolder balanceHolder = go.GetComponent<BalanceHolder>();

                if (balanceHolder != null) {
                    balanceHolder.AddComponentsInHolders(gameObject, shopModel, true, this);
                } else {
                    throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                }
            }, gameObject));
        }

        private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e) {
            balanceBlocker.SetActive(e.bubbleOpened);
        }

        public void OnShopBlockerClick() {
            EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
        }

        /// <summary>
        /// Requires a non-null shop model with packages, whose first package is non-null and has a
        /// non-empty display price.
        /// </summary>
        private bool HasValidPackage() {
            if(shopModel != null && shopModel.HasPackages()) {
                DRADAFEN.CurrencyPackage package = shopModel.GetPackages()[0];
                if(package != null && !string.IsNullOrEmpty(package.displayPrice)) {
                    return true;
                }
            }

            return false;
        }

        public void Purchase() {
            if(!HasValidPackage())
                return;

            // Closing is disabled and the blocker raised until AtPurchaseEnd reports the result.
            canClose = false;
            balanceBlocker.SetActive(true);
            EventBus.Instance.Publish(new PurchaseStart(shopModel.GetLowestPricePackage()));
        }

        /// <summary>
        /// The blocker stays up while Finish resets the latest multiplier and closes the modal.
        /// </summary>
        public void MissOut() {
            balanceBlocker.SetActive(true);
            Finish();
        }
    }
}
