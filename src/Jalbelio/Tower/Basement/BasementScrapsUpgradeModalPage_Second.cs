/*
 * Runs the second page of the scraps upgrade modal, where the player spends scraps on upgrade
 * tiles before continuing. The tile prefab slug and slot names are supplied to the base class
 * through overrides. Each tile's buy button calls back into SelectionChanged, UpgradeChosen and
 * DoUpgradeAnimation, and the animation later re-enables the tiles that are still affordable. On
 * fade-out the page publishes a tracking event, then either resets the player storage or reports
 * the tile items to the parent, and finally fades away. userHasUpgrades is a side effect of
 * whichever top-text key the base class last requested, and ResetValuesForUser depends on it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Events;

namespace Jalbelio.Tower.Basement
{
    public class BasementScrapsUpgradeModalPage_Second : BasementUpgradeModalPage_Second
    {
        public CanvasGroup scrapsBalanceHolder;

        protected const string topTextBuyUpgradeKey = "PURCHASE_AN_UPGRADE";
        protected const string continueTextKey = "CONTINUE_TEXT";

        /// <summary>
        /// Set by GetUpgradeTextKey and GetNotUpgradeTextKey, so it reflects whichever of the two
        /// was called last; ResetValuesForUser branches on it.
        /// </summary>
        protected bool userHasUpgrades;

        public override void Init(BasementUpgradeModal modalParent)
        {
            base.Init(modalParent);
            AttachScrapsBalance();
        }

        protected void AttachScrapsBalance()
        {
            EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "BasementInventory",
                "ScrapsBalance",
                "basement_scraps_balance_slot",
                (GameObject go) =>
                {
                    ScrapsBalance balanceText = go.GetComponent<ScrapsBalance>();
                    // Always false here, because no payout is pending on this page.
                    balanceText.Init(false);
                },
                scrapsBalanceHolder.gameObject, true));
        }



        public override void FadeOut()
        {
            // Input is blocked before anything else, so no tile or button can act while the
            // tracking event, storage reset and fade-out run.
            button.GetComponent<Button>().interactable = false;
            inputBlocker.SetActive(true);

            SendTrackinEvents();
            ResetValuesForUser();
            DoPageFadeOutAnimation();
        }

        #region Methods related to tiles

        protected override string GetTilePrefabSlug()
        {
            return "BasementScrapsUpgradeTile";
        }

        protected override string GetTileLeftSlotName()
        {
            return "basement_scraps_upgrade_tile_left";
        }

        protected override string GetTileMiddleSlotName()
        {
            return "basement_scraps_upgrade_tile_middle";
        }

        protected override string GetTileRightSlotName()
        {
            return "basement_scraps_upgrade_tile_right";
        }

        protected override string GetNotUpgradeTextKey()
        {
            userHasUpgrades = false;
            return topTextPointsKey;
        }

        protected override string GetUpgradeTextKey()
        {
            userHasUpgrades = true;
            return topTextBuyUpgradeKey;
        }

        public override void SetTileStateAfterFadeIn(BasementUpgradeTile tile, bool capped, bool highlight)
        {
            // Only affordability decides the state here and the capped argument is not consulted:
            // a tile is Active when its upgrade can be bought and Disabled otherwise.
            bool enoughCurrency = BasementPlayerStorage.Instance.upgradeManager.CanUpgradeAndHasEnoughCurrency(tile.myItem.itemType);

            if (enoughCurrency)
            {
                tile.state = BasementUpgradeTile.State.Active;
            }
            else
            {
                tile.state = BasementUpgradeTile.State.Disabled;
            }

            tile.UpdateUI(highlight);
        }

        protected override void SelectFirstAvailableTile()
        {
            List<int> activeIndexes = new List<int>();

            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i].CanBeMadeActive())
                {
                    activeIndexes.Add(i);
                }
            }

            // Every branch sets the continue text and fades the button in. Only with exactly one
            // affordable tile is that tile preselected and its toggle disabled; with none or
            // several, nothing is selected and selectedIndex keeps its previous value.
            if (activeIndexes.Count == 0)
            {
                buttonText.text = Language.Get(continueTextKey);

                FadeInButton();
            }
            else if (activeIndexes.Count == 1)
            {
                selectedIndex = activeIndexes[0];
                tiles[selectedIndex].state = BasementUpgradeTile.State.Selected;
                tiles[selectedIndex].UpdateUI();
                tiles[selectedIndex].DisableToggle();

                buttonText.text = Language.Get(continueTextKey);

                FadeInButton();
            }
            else
            {
                buttonText.text = Language.Get(continueTextKey);

                FadeInButton();
            }
        }

        public override void SelectionChanged(BasementUpgradeTile selectedItem)
        {
            // Records the index of the tile that was bought and marks it Selected before the other
            // tiles are updated below.
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i] == selectedItem)
                {
                    selectedIndex = i;
                    tiles[i].state = BasementUpgradeTile.State.Selected;
                    tiles[i].UpdateUI();
                }
            }

            for (int i = 0; i < tiles.Length; i++)
            {
                if (selectedIndex != i && tiles[i].state == BasementUpgradeTile.State.Selected || tiles[i].state == BasementUpgradeTile.State.Active)
                {
                    tiles[i].state = BasementUpgradeTile.State.Disabled;
                    tiles[i].UpdateUI();
                }
            }
        }

        protected override bool CanDoubleTheUpgrades()
        {
            return false;
        }

        protected override int GeneratorPartsCap()
        {
            return 2;
        }

        #endregion

        #region Methods related to pressing confirm in different ways.

        protected void SendTrackinEvents()
        {
            // stateChanged becomes true if any tile is Selected or Active, while
            // hadEnoughCurrencyForChange stays true only if every tile is. For example, tiles that
            // are Active, Disabled and UpgradeCapped give (true, false).
            bool stateChanged = false;
            bool hadEnoughCurrencyForChange = true;

            foreach (var tile in tiles)
            {
                if (tile.state == BasementUpgradeTile.State.Selected || tile.state == BasementUpgradeTile.State.Active)
                {
                    stateChanged = true;
                }
                else
                {
                    hadEnoughCurrencyForChange = false;
                }
            }

            EventBus.Instance.Publish<BasementChannel.ScrapsStartOverFlow>(new BasementChannel.ScrapsStartOverFlow(stateChanged, hadEnoughCurrencyForChange));
        }

        protected void ResetValuesForUser()
        {
            // When upgrades are available the parent just resets storage. Otherwise selectedIndex
            // is forced to -1, so UpgradeChosen takes its reset-and-report branch.
            if (userHasUpgrades)
            {
                parent.ResetPlayerStorage();
            }
            else
            {
                selectedIndex = -1;
                UpgradeChosen();
            }
        }

        protected void DoPageFadeOutAnimation()
        {
            foreach (var tile in tiles)
            {
                tile.transform.SetParent(transform);
                tile.DisableInput();
            }

            // Reparenting puts the tiles last among this page's children, so the blocker is moved
            // after them to draw on top and catch clicks during the fade.
            inputBlocker.transform.SetAsLastSibling();

            Sequence sq = DOTween.Sequence();

            sq.AppendCallback(() =>
            {
                AnimationHelper.StartAllAnimationsInChildren(topText, "FADE_OUT");
                AnimationHelper.DoButtonFadeOutAnimation(button, 0.5f);
            });

            // The tiles fade together after the half-second text and button fade, but only when
            // the parent will show a last page; either way FadeOutAnimationFinished runs at the
            // end.
            sq.AppendInterval(0.5f);

            if (!parent.ShouldSkipLastPage())
            {
                Sequence seq = DOTween.Sequence();

                for (int i = 0; i < tiles.Length; i++)
                {
                    seq.Insert(0.0f, tiles[i].GetComponent<CanvasGroup>().DOFade(0.0f, tileFadeOutDuration));
                }

                sq.Append(seq);
            }

            sq.AppendCallback(() =>
            {
                FadeOutAnimationFinished();
            });
            sq.Play();
        }

        public override void DoUpgradeAnimation()
        {
            foreach (var tile in tiles)
            {
                tile.DisableInput();
            }

            inputBlocker.transform.SetAsLastSibling();

            Sequence sq = DOTween.Sequence();

            sq.AppendInterval(0.5f);

            // selectedIndex is -1 when nothing was bought. Otherwise the bought tile's highlight
            // runs and the tiles stay locked for a further 3.0 seconds before being re-enabled.
            if (selectedIndex != -1)
            {
                sq.AppendCallback(() =>
                {
                    tiles[selectedIndex].DoHighlightAnimation();
                });

                sq.AppendInterval(3.0f);
            }

            sq.AppendCallback(() =>
            {
                EnableBackTilesAfterUpgrade();
            });
            sq.Play();
        }

        protected void EnableBackTilesAfterUpgrade()
        {
            foreach (var tile in tiles)
            {
                // Tiles in state None are left untouched. The rest are re-enabled and set Active
                // or Disabled depending on whether their next upgrade is still affordable after
                // the purchase.
                if (tile.state == BasementUpgradeTile.State.None)
                {
                    continue;
                }

                if (BasementPlayerStorage.Instance.upgradeManager.CanUpgradeAndHasEnoughCurrency(tile.myItem.itemType))
                {
                    tile.EnableInput(true);
                    tile.state = BasementUpgradeTile.State.Active;
                    tile.UpdateUI();
                }
                else
                {
                    tile.EnableInput(false);
                    tile.state = BasementUpgradeTile.State.Disabled;
                    tile.UpdateUI();
                }
            }
        }

        public override void UpgradeChosen()
        {
            List<BasementPlayerStorage.InventoryItem> tileItemPoints = new List<BasementPlayerStorage.InventoryItem>();

            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];

                // Collects the item types of tiles that are capped, or disabled and still
                // unaffordable; this list goes to the parent in both branches below.
                if (tile.state == BasementUpgradeTile.State.UpgradeCapped || (tile.state == BasementUpgradeTile.State.Disabled && !BasementPlayerStorage.Instance.upgradeManager.CanUpgradeAndHasEnoughCurrency(tile.myItem.itemType)))
                {
                    tileItemPoints.Add(tile.myItem.itemType);
                }
            }

            if (selectedIndex == -1)
            {
                // The round is read before ResetPlayerStorage, so the value reported to the parent
                // is the one from before the reset.
                int currentRound = BasementPlayerStorage.Instance.round;

                parent.ResetPlayerStorage();
                parent.UpgradeChosen(tileItemPoints, currentRound);
            }
            else
            {
                // inventoryItems is indexed by the tile index, so the two collections must be in
                // the same order.
                BasementPlayerStorage.InventoryItem selectedType = inventoryItems[selectedIndex].itemType;

                parent.UpgradeChosen(selectedType, tileItemPoints);
            }
        }

        #endregion
    }
}
