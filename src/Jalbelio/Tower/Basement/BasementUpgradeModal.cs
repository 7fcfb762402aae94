/*
 * Drives a three-step upgrade sequence inside a modal, with page prefabs and background chosen by
 * the storage singleton's upgrade style. On attach it stores the modal view model, listens on the
 * event bus for the tournament manager, and asks the slot system to attach the three page prefabs,
 * leaving only the first active and initialised. When the modal's in-animation ends, each page's
 * OnFadeOutFinished event hides it and shows the next. After step two the third page is skipped
 * when the post-loss floor is 1 and the post-loss score is 0. Finish removes the bus listeners
 * before finishing the modal.
 */
using Jalbelio.Animations;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using AlraVex;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System;

namespace Jalbelio.Tower.Basement
{
    public class BasementUpgradeModal : LanmeLia, IModalEventListener {

        /// <summary>
        /// Prefab slugs and slot names are suffixed with 1 to pageCount, so it must match the
        /// number of page prefabs.
        /// </summary>
        protected const int pageCount = 3;

        /// <summary>
        /// Shared by the pages as the duration of their button fade animations.
        /// </summary>
        public const float buttonAnimationDuration = 0.5f;

        public Transform generatorContainer;
        public GameObject generatorBackground;
        public GameObject scrapsBackground;

        protected ModalViewModel myModalViewModel;
        protected BaseTournamentManager tournamentManager;
        /// <summary>
        /// Filled in the order the attach callbacks run; index 0, 1 and 2 are steps one, two and
        /// three.
        /// </summary>
        protected List<BasementUpgradeModalPage> pages = new List<BasementUpgradeModalPage>(pageCount);

        public void AtModalAttach(ModalChannel.AtModalAttach e) {
            myModalViewModel = e.modalViewModel;

            AddListeners();

            InitPages();
        } 

        protected void AddListeners() {
            // Step2OutAnimationFinished throws if this has not delivered a manager by then.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => {
                tournamentManager = e.instance;
            });
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { }

        public void AtModalHide(ModalChannel.AtModalHide e) { }

        public void AtModalDetach(ModalChannel.AtModalDetach e) { }

        public void AtModalEnter(ModalChannel.AtModalEnter e) { }

        public void AtModalExit(ModalChannel.AtModalExit e) {
            // Exiting the modal always clears the storage's upgradeToken.
            BasementPlayerStorage.Instance.upgradeToken = false;
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
            // The page sequence starts only after the modal's own in-animation completes.
            ShowStep1();
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }

        private void InitPages() {
            SetBackground();
            for (int i = 1; i <= pageCount; ++i) {
                // With the Scraps style, i = 1 gives slug "PageScraps1" and slot
                // "basement_scraps_upgrade_page_1"; any other style gives "Page1" and
                // "basement_upgrade_page_1".
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementUpgrade", GetPrefabSlug() + i, GetSlotName() + i, go => {
                    BasementUpgradeModalPage page = go.GetComponent<BasementUpgradeModalPage>();
                    pages.Add(page);

                    page.gameObject.SetActive(false);
                }, gameObject, false));
            }
            // pages[0] is read straight after the loop, so this relies on the attach callbacks
            // having already added the pages.
            pages[0].gameObject.SetActive(true);
            pages[0].Init(this);
        }

        private string GetPrefabSlug() {
            if (BasementPlayerStorage.Instance.eventUpgradeStyle == BasementPlayerStorage.UpgradeStyle.Scraps) {
                return "PageScraps";
            }
            return "Page";
        }

        private string GetSlotName() {
            if (BasementPlayerStorage.Instance.eventUpgradeStyle == BasementPlayerStorage.UpgradeStyle.Scraps) {
                return "basement_scraps_upgrade_page_";
            }
            return "basement_upgrade_page_";
        }

        private void SetBackground() {
            // Only one background is on, for GeneratorParts or Scraps; any other style leaves both
            // hidden.
            generatorBackground.SetActive(BasementPlayerStorage.Instance.eventUpgradeStyle == BasementPlayerStorage.UpgradeStyle.GeneratorParts);
            scrapsBackground.SetActive(BasementPlayerStorage.Instance.eventUpgradeStyle == BasementPlayerStorage.UpgradeStyle.Scraps);
        }

        private void ShowStep1() {
            // Page 0 was already initialised in InitPages, so step one only subscribes and fades
            // in; it advances when the page raises OnFadeOutFinished.
            pages[0].OnFadeOutFinished += Step1OutAnimationFinished;
            pages[0].FadeIn();
        }

        private void Step1OutAnimationFinished() {
            pages[0].gameObject.SetActive(false);
            ShowStep2();
        }

        private void ShowStep2() {
            pages[1].gameObject.SetActive(true);
            pages[1].Init(this);
            pages[1].OnFadeOutFinished += Step2OutAnimationFinished;
            pages[1].FadeIn();
        }

        private void Step2OutAnimationFinished() {
            if (tournamentManager == null) {
                throw new UnityException("Missing tournament manager!");
            }

            // When skipping, page 1 is not deactivated before the modal finishes.
            if (ShouldSkipLastPage()) {
                Finish();
            }
            else {
                pages[1].gameObject.SetActive(false);
                ShowStep3();
            }
        }

        private void ShowStep3() {
            pages[2].gameObject.SetActive(true);
            pages[2].Init(this);
            pages[2].OnFadeOutFinished += Step3OutAnimationFinished;
            pages[2].FadeIn();
        }

        private void Step3OutAnimationFinished() {
            Finish();
        }

        /// <summary>
        /// Overload with no chosen item: it publishes the pre-upgrade generator parts and capped
        /// items, then adds the round's no-upgrade bonus to the score.
        /// </summary>
        public void UpgradeChosen(List<BasementPlayerStorage.InventoryItem> cappedItems, int roundNumber) {
            int generatorPartsbeforeInstakillUpgrade = BasementPlayerStorage.Instance.generatorParts;
            EventBus.Instance.Publish(new BasementChannel.UpgradeChosen(generatorPartsbeforeInstakillUpgrade, cappedItems));

            int scoreBonusForNoUpgrades = BasementPlayerStorage.Instance.GetScoreBonusForNoUpgrades(roundNumber);
            BasementPlayerStorage.Instance.score += scoreBonusForNoUpgrades;
        }

        /// <summary>
        /// Adds the item's upgrade value to its tier; for example Lamp with value 2 raises
        /// maxHealthPointsTier by 2 and flags multiple tiers, while value 1 does not. Any item
        /// other than these three throws before anything is published.
        /// </summary>
        public void UpgradeChosen(BasementPlayerStorage.InventoryItem chosenUpgrade, List<BasementPlayerStorage.InventoryItem> cappedItems) {
            int generatorPartsbeforeUpgrade = BasementPlayerStorage.Instance.generatorParts;
            int upgradeValue = BasementPlayerStorage.Instance.upgradeManager.GetUpgradeValueForGeneratorParts(chosenUpgrade);
            bool hasMultipleTierNumbers = upgradeValue > 1;

            switch (chosenUpgrade) {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    BasementPlayerStorage.Instance.maxHealthPointsTier += upgradeValue;
                    break;
                case BasementPlayerStorage.InventoryItem.Charger:
                    BasementPlayerStorage.Instance.healthPointRegenerationTier += upgradeValue;
                    break;
                case BasementPlayerStorage.InventoryItem.Battery:
                    BasementPlayerStorage.Instance.healthPointsFromItemTier += upgradeValue;
                    break;
                default:
                    throw new NotImplementedException();
            }

            EventBus.Instance.Publish(new BasementChannel.UpgradeChosen(chosenUpgrade, hasMultipleTierNumbers, generatorPartsbeforeUpgrade, cappedItems));
        }

        public void ResetPlayerStorage() {
            BasementPlayerStorage.Instance.Reset();
        }

        public bool ShouldSkipLastPage() {
            // Both post-loss conditions must hold; floor 1 with any non-zero score still shows the
            // last page.
            return BasementPlayerStorage.Instance.GetNewFloorAfterLoss() == 1 && BasementPlayerStorage.Instance.GetScoreAfterLoss() == 0;
        }

        protected void Finish() {
            // Listeners are removed first, so the tournament-manager handler no longer runs once
            // the modal is finished.
            EventBus.Instance.RemoveAllListeners(this);
            myModalViewModel.Finish();
        }
    }
}
