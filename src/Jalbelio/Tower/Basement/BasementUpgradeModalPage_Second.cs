/*
 * Drives the second page of the basement upgrade modal: three upgrade tiles, the generator counter
 * and a confirm button. Init borrows the generator view from the parent modal, asks the slot
 * system to attach one tile per entry of inventoryItems, and sets the headline text. FadeIn and
 * then FadeInAnimationFinished reveal the tiles and fly copies of item images or upgraded values
 * from the generator to the tiles while counting the generator down, and only then hand input to
 * the player. SelectionChanged follows the tiles' states to track selectedIndex and the button.
 * FadeOut commits the choice to the parent through UpgradeChosen, then plays the exit animation,
 * which ends in FadeOutAnimationFinished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using Jalbelio.Animations;
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace Jalbelio.Tower.Basement
{
    public class BasementUpgradeModalPage_Second : BasementUpgradeModalPage
    {
        /// <summary>
        /// Durations and delays in seconds for the DOTween sequences below. Tile fade-ins start
        /// tileFadeInDelay apart, so the three tiles start fading at 0, 0.2 and 0.4 and the last
        /// one is fully shown at 0.8.
        /// </summary>
        protected const float tileFadeInDelay = 0.2f;
        protected const float tileFadeInDuration = 0.4f;
        protected const float itemAnimationFastDuration = 0.5f;
        protected const float itemAnimationDuration = 0.75f;
        protected const float itemAnimationDelay = 0.1f;
        protected const float tileFadeOutDuration = 0.3f;
        protected const float tileCenterDuration = 0.2f;
        protected const float highlightAnimationDuration = 3f;
        /// <summary>
        /// Applied relative to the chosen tile's current local Y during the exit animation.
        /// </summary>
        protected const float selectedTileYOffset = 100;
        /// <summary>
        /// Flown value texts start at this scale and shrink to the tile text's own scale.
        /// </summary>
        protected const float newValueStartingScale = 1.3f;

        protected const string topTextUpgradeKey = "CHOOSE_AN_UPGRADE";
        protected const string topTextPointsKey = "START_GAME_BONUS_POINTS";
        public Transform myGeneratorSlot;
        public GameObject topText;
        public GameObject button;
        public Text buttonText;
        public GameObject inputBlocker;

        /// <summary>
        /// Indexed in step with tiles: entries 0, 1 and 2 feed the left, middle and right tile, so
        /// at least three entries are needed. UpgradeChosen maps selectedIndex back to an item
        /// through this array.
        /// </summary>
        public BasementInventoryModal.InventoryItemDetails[] inventoryItems;

        /// <summary>
        /// Filled by the attach callbacks in Init; the animation and selection code reads all three
        /// slots.
        /// </summary>
        protected BasementUpgradeTile[] tiles = new BasementUpgradeTile[3];
        protected Transform generatorContainer;
        /// <summary>
        /// -1 means no tile is chosen, which UpgradeChosen and DoUpgradeAnimation treat as the
        /// no-upgrade path.
        /// </summary>
        protected int selectedIndex = -1;
        protected BasementInventoryGeneratorMaker generatorComponent;
        protected Text generatorText;
        protected BasementUpgradeModal parent;

        public override void Init(BasementUpgradeModal modalParent)
        {
            this.parent = modalParent;

            // Input and the button stay locked until the reveal sequence ends and
            // SelectFirstAvailableTile runs.
            inputBlocker.SetActive(true);
            button.GetComponent<Button>().interactable = false;

            generatorContainer = modalParent.generatorContainer;
            // The generator view is the first child of the parent's container. It is moved under
            // myGeneratorSlot so it shows on this page, and its text and maker are kept for the
            // countdown.
            Transform generatorTransform = generatorContainer.GetChild(0);
            generatorText = generatorTransform.Find("GeneratorProgressText").GetComponent<Text>();
            generatorComponent = generatorTransform.GetComponentInChildren<BasementInventoryGeneratorMaker>();
            generatorTransform.SetParent(myGeneratorSlot);

            // Each request names the prefab slug and a slot. Its callback names the new tile after
            // its item type, initialises it with the matching inventoryItems entry and stores it
            // at the same index in tiles.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementUpgrade", GetTilePrefabSlug(), GetTileLeftSlotName(), new SlotChannel.CustomModalSetup(go =>
            {
                go.name = "Tile " + inventoryItems[0].itemType.ToString();
                BasementUpgradeTile item = go.GetComponent<BasementUpgradeTile>();
                item.Init(inventoryItems[0], this);
                tiles[0] = item;
            }), gameObject, false));

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementUpgrade", GetTilePrefabSlug(), GetTileMiddleSlotName(), new SlotChannel.CustomModalSetup(go =>
            {
                go.name = "Tile " + inventoryItems[1].itemType.ToString();
                BasementUpgradeTile item = go.GetComponent<BasementUpgradeTile>();
                item.Init(inventoryItems[1], this);
                tiles[1] = item;
            }), gameObject, false));

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementUpgrade", GetTilePrefabSlug(), GetTileRightSlotName(), new SlotChannel.CustomModalSetup(go =>
            {
                go.name = "Tile " + inventoryItems[2].itemType.ToString();
                BasementUpgradeTile item = go.GetComponent<BasementUpgradeTile>();
                item.Init(inventoryItems[2], this);
                tiles[2] = item;
            }), gameObject, false));

            UpdateTopText();
        }

        /// <summary>
        /// These virtual slugs and keys let a derived page use other prefabs, slots or headline
        /// texts with the same flow.
        /// </summary>
        protected virtual string GetTilePrefabSlug()
        {
            return "BasementUpgradeTile";
        }

        protected virtual string GetTileLeftSlotName()
        {
            return "basement_upgrade_tile_left";
        }

        protected virtual string GetTileMiddleSlotName()
        {
            return "basement_upgrade_tile_middle";
        }

        protected virtual string GetTileRightSlotName()
        {
            return "basement_upgrade_tile_right";
        }
        
        protected virtual string GetNotUpgradeTextKey()
        {
            return topTextPointsKey;
        }

        protected virtual string GetUpgradeTextKey()
        {
            return topTextUpgradeKey;
        }

        protected virtual void UpdateTopText()
        {
            // If the upgrade manager does not allow upgrading the Lamp, Charger and Battery list
            // with the currency held, the headline shows the bonus for taking no upgrade in the
            // current round as its "number" argument.
            bool canUpgradeTier = BasementPlayerStorage.Instance.upgradeManager.CanUpgradeAndHasEnoughCurrency(new List<BasementPlayerStorage.InventoryItem>() { BasementPlayerStorage.InventoryItem.Lamp, BasementPlayerStorage.InventoryItem.Charger, BasementPlayerStorage.InventoryItem.Battery });
            if (!canUpgradeTier)
            {
                Dictionary<string, string> languageArgs = new Dictionary<string, string>();
                languageArgs.Add("number", BasementPlayerStorage.Instance.GetScoreBonusForNoUpgrades(BasementPlayerStorage.Instance.round).ToString());
                topText.GetComponent<Text>().text = Language.Get(GetNotUpgradeTextKey(), languageArgs);
            }
            else
            {
                topText.GetComponent<Text>().text = Language.Get(GetUpgradeTextKey());
            }
        }

        public override void FadeIn()
        {
            // Tiles are made active but fully transparent so the reveal can fade them in, and the
            // button is hidden until a choice is possible.
            for (int i = 0; i < tiles.Length; i++)
            {
                BasementUpgradeTile tile = tiles[i];
                CanvasGroup canvasGroup = tile.GetComponent<CanvasGroup>();
                canvasGroup.alpha = 0;
                tile.gameObject.SetActive(true);
            }
			ButtonAnimator.Hide(button);

			// A 0.05 s delay comes before the main reveal sequence is built and played.
			Sequence s = DOTween.Sequence();
            s.AppendInterval(0.05f);
			s.AppendCallback(() => FadeInAnimationFinished());

			s.Play();
        }

        public void FadeOutButton()
        {
            button.GetComponent<Button>().interactable = false;
            AnimationHelper.DoButtonFadeOutAnimation(button.gameObject, 0.5f, null);
        }

        public void FadeInButton()
        {
            AnimationHelper.DoButtonFadeInAnimation(button.gameObject, 0.5f, () =>
            {
                button.GetComponent<Button>().interactable = true;
            });
        }

        public override void FadeOut()
        {
            button.GetComponent<Button>().interactable = false;
            inputBlocker.SetActive(true);
            UpgradeChosen();
            DoUpgradeAnimation();
        }

        protected virtual bool CanDoubleTheUpgrades()
        {
            return true;
        }

        /// <summary>
        /// The reveal loop only flies copies for passes up to this cap. The base value equals the
        /// part count, so every pass flies; a lower cap turns the later passes into just hiding the
        /// generator.
        /// </summary>
        protected virtual int GeneratorPartsCap()
        {
            return BasementPlayerStorage.Instance.generatorParts;
        }

        public override void FadeInAnimationFinished()
        {
            // Every step goes into the one sequence s. Tile fades are inserted at fixed times, and
            // each later step is appended after the longest step so far, so the flights start only
            // once the last tile has faded in.
            Sequence s = DOTween.Sequence();
            float start = 0f;
            for (int i = 0; i < tiles.Length; i++)
            {
                BasementUpgradeTile item = tiles[i];
                CanvasGroup canvasGroup = item.GetComponent<CanvasGroup>();
                s.Insert(start, canvasGroup.DOFade(1, tileFadeInDuration));

                start += tileFadeInDelay;
            }

            // The loop runs generatorParts + 1 passes and cycles over the tiles with i % 3. Passes
            // 0 to 2 fly a copy of a tile's item image. From pass 3 on, highlight is set when
            // CanDoubleTheUpgrades allows it, and a copy of the upgraded value text flies instead.
            // Example: with 4 parts the passes are 0 to 4, which hit tiles 0, 1 and 2 with images,
            // then tiles 0 and 1 with doubled values.
            int generatorParts = BasementPlayerStorage.Instance.generatorParts;
            for (int i = 0; i <= generatorParts; i++)
            {
                int currentTileIndex = i % tiles.Length;
                // cGP copies the loop variable so that each callback sees its own pass number.
                int cGP = i;
                // capped is true while the current round is below the floor cap that the upgrade
                // manager gives for the tile's item type.
                bool capped = BasementPlayerStorage.Instance.round < BasementPlayerStorage.Instance.upgradeManager.GetFloorCap(tiles[currentTileIndex].myItem.itemType);
                bool highlight = cGP >= tiles.Length && CanDoubleTheUpgrades();

                Transform itemToAnimate;
                Vector3 endScale;
                Vector3 endPosition;
                // A capped tile gets no doubled value. Only the generator counter is stepped down,
                // inside the sequence at this pass's turn, and no delay is added.
                if (highlight && capped)
                {
                    s.AppendCallback(() => {
                    int newGenParts = BasementPlayerStorage.Instance.generatorParts - cGP - 1;
                    if (newGenParts >= 0)
                    {
                        generatorText.text = newGenParts.ToString() + " / " + BasementPlayerStorage.Instance.maxGeneratorParts;
                        generatorComponent.MakeGenerator(newGenParts);
                    }
                    else
                    {
                        generatorText.gameObject.SetActive(false);
                        myGeneratorSlot.gameObject.SetActive(false);
                    }
                    });
                }
                else
                {
                    if (!highlight)
                    {
                        // Image copies start at zero scale at the generator and grow to the tile
                        // image's scale and position.
                        endScale = tiles[currentTileIndex].itemImageContainer.transform.localScale;
                        endPosition = tiles[currentTileIndex].itemImageContainer.transform.position;
                        itemToAnimate = Instantiate<Transform>(tiles[currentTileIndex].itemImageContainer.transform);
                        itemToAnimate.SetParent(this.transform);
                        itemToAnimate.localScale = Vector3.zero;
                    }
                    else
                    {
                        // Value copies show the tile's upgrade text with its outline on and start
                        // at newValueStartingScale. They stay hidden until their own pass begins,
                        // so they do not show over the generator while earlier passes play.
                        endScale = tiles[currentTileIndex].upgradedValueText.transform.localScale;
                        endPosition = tiles[currentTileIndex].upgradedValueText.transform.position;
                        itemToAnimate = Instantiate<Transform>(tiles[currentTileIndex].upgradedValueText.transform);
                        itemToAnimate.SetParent(this.transform);
                        itemToAnimate.GetComponent<Text>().text = tiles[currentTileIndex].GetUpgradeText();
                        Outline itemOutline = itemToAnimate.gameObject.GetComponent<Outline>();
                        if (itemOutline != null)
                        {
                            itemOutline.enabled = true;
                        }
                        itemToAnimate.localScale = new Vector3(newValueStartingScale, newValueStartingScale, 1);
                        itemToAnimate.gameObject.SetActive(false);
                    }

                    // Both kinds of copy start at the generator's world position.
                    itemToAnimate.position = myGeneratorSlot.position;
                    if (i <= GeneratorPartsCap())
                    {
                        Sequence fiq = DOTween.Sequence();
                        fiq.AppendCallback(() => {
                            // The count is read from storage at callback time as generatorParts
                            // minus this pass minus one. With 4 parts, pass 0 shows 3 and pass 4
                            // gets -1, which hides the generator text and slot instead of
                            // rebuilding the generator.
                            int newGenParts = BasementPlayerStorage.Instance.generatorParts - cGP - 1;
                            if (newGenParts >= 0)
                            {
                                generatorText.text = newGenParts.ToString() + " / " + BasementPlayerStorage.Instance.maxGeneratorParts;
                                generatorComponent.MakeGenerator(newGenParts);
                            }
                            else
                            {
                                generatorText.gameObject.SetActive(false);
                                myGeneratorSlot.gameObject.SetActive(false);
                            }
                        });
                        // Image flights take 0.5 s when the part count is three or more and 0.75 s
                        // otherwise; value flights always take 0.75 s.
                        float duration = itemAnimationDuration;
                        if (!highlight && generatorParts >= tiles.Length)
                        {
                            duration = itemAnimationFastDuration;
                        }

                        fiq.AppendCallback(() => {
                            if (!itemToAnimate.gameObject.activeSelf)
                            {
                                itemToAnimate.gameObject.SetActive(true);
                            }
                        });

                        // The scale tween is appended after the zero-length callbacks and the move
                        // is inserted at time 0, so both run together over the same duration.
                        fiq.Append(itemToAnimate.DOScale(endScale, duration));
                        fiq.Insert(0, itemToAnimate.DOMove(endPosition, duration));
                        // When the flight ends, the tile gets its final state and UI and the copy
                        // is destroyed.
                        fiq.AppendCallback(() => {
                            SetTileStateAfterFadeIn(tiles[currentTileIndex], capped, highlight);
                            Destroy(itemToAnimate.gameObject);
                        });
                        // Appending fiq makes the passes run one after another, each followed by
                        // itemAnimationDelay.
                        s.Append(fiq);
                    }
                    else
                    {
                        // A pass past the cap only hides the generator.
                        s.AppendCallback(() => {
                            generatorText.gameObject.SetActive(false);
                            myGeneratorSlot.gameObject.SetActive(false);
                        });
                    }

                    s.AppendInterval(itemAnimationDelay);
                }
            }

            // Add the enter animation for the top text
            s.AppendCallback(() => {
                AnimationHelper.StartAllAnimationsInChildren(topText, "FADE_IN");
            });
            // The blocker is released 0.5 s after the headline starts fading in, and only then is
            // a tile chosen for the player.
            s.AppendInterval(0.5f);
            s.AppendCallback(() => {
                inputBlocker.SetActive(false);
                SelectFirstAvailableTile();
            });

            s.Play();
        }

        /// <summary>
        /// capped leads to UpgradeCapped and otherwise to Active. highlight, which is true for
        /// passes from the fourth on, is passed on to UpdateUI.
        /// </summary>
        public virtual void SetTileStateAfterFadeIn(BasementUpgradeTile tile, bool capped, bool highlight)
        {
            if (!capped)
            {
                tile.state = BasementUpgradeTile.State.Active;
            }
            else
            {
                tile.state = BasementUpgradeTile.State.UpgradeCapped;
            }
            tile.UpdateUI(highlight);
        }

        /// <summary>
        /// The button text always names the tapped item, but the selection changes only while
        /// generator parts remain. A tile that is now Selected becomes selectedIndex, disables the
        /// others and fades the button in. A tile that is now Disabled clears the selection, fades
        /// the button out and makes the others Active again.
        /// </summary>
        public virtual void SelectionChanged(BasementUpgradeTile selectedItem)
        {
            Dictionary<string, string> languageArgs = new Dictionary<string, string>();
            languageArgs.Add("item_name", BasementLocalizations.GetInventoryItemTitle(selectedItem.myItem.itemType));
            buttonText.text = Language.Get("UPGRADE_ITEM", languageArgs);

            if (BasementPlayerStorage.Instance.generatorParts > 0)
            {
                // This local shadows the field; the field is written only in the branches below.
                int selectedIndex = -1;
                for (int i = 0; i < tiles.Length; i++)
                {
                    if (tiles[i] == selectedItem)
                    {
                        selectedIndex = i;
                        break;
                    }
                }

                if (tiles[selectedIndex].state == BasementUpgradeTile.State.Disabled)
                {
                    FadeOutButton();
                    this.selectedIndex = -1;
                    SetAllTiles(this.selectedIndex, BasementUpgradeTile.State.Active);
                }
                else if (tiles[selectedIndex].state == BasementUpgradeTile.State.Selected)
                {
                    FadeInButton();
                    this.selectedIndex = selectedIndex;
                    SetAllTiles(this.selectedIndex, BasementUpgradeTile.State.Disabled);
                }
            }
        }

        public virtual void UpgradeChosen()
        {
            // Tiles left UpgradeCapped after the reveal are reported to the parent in both paths.
            List<BasementPlayerStorage.InventoryItem> cappedItems = new List<BasementPlayerStorage.InventoryItem>();
            for (int i = 0; i < tiles.Length; i++)
            {
                BasementUpgradeTile tile = tiles[i];
                if (tile.state == BasementUpgradeTile.State.UpgradeCapped)
                {
                    cappedItems.Add(tile.myItem.itemType);
                }
            }

            if (selectedIndex == -1)
            {
                // With no selection, the round is read before ResetPlayerStorage, so the level
                // passed on is the one from before the reset. With a selection, the parent gets
                // the choice first and the reset follows.
                int level = BasementPlayerStorage.Instance.round;
                parent.ResetPlayerStorage();
                parent.UpgradeChosen(cappedItems, level);
            }
            else
            {
                BasementPlayerStorage.InventoryItem playerPickedItem = inventoryItems[selectedIndex].itemType;
                parent.UpgradeChosen(playerPickedItem, cappedItems);
                parent.ResetPlayerStorage();
            }
        }

        public virtual void DoUpgradeAnimation()
        {
            int midIndex = 1;
            // A chosen side tile slides to the middle tile's position.
            Vector3 centerPosition = tiles[midIndex].transform.position;

            for (int i = 0; i < tiles.Length; i++)
            {
                // Tiles are reparented to this page and lose input. Making the blocker the last
                // sibling puts it after them in drawing and hit order.
                tiles[i].transform.SetParent(this.transform);
                tiles[i].DisableInput();
            }

            inputBlocker.transform.SetAsLastSibling();

            Sequence s = DOTween.Sequence();
            s.AppendCallback(() => {
                // Play the topText fade out animation
                AnimationHelper.StartAllAnimationsInChildren(topText, "FADE_OUT");
                AnimationHelper.DoButtonFadeOutAnimation(button, 0.5f);
            });
            s.AppendInterval(0.5f);

            // Fade out the ones that aren't selected
            if (selectedIndex != -1)
            {
                Sequence subFadeSequence = DOTween.Sequence();
                for (int i = 0; i < tiles.Length; i++)
                {
                    if (i != selectedIndex)
                    {
                        subFadeSequence.Insert(0, tiles[i].GetComponent<CanvasGroup>().DOFade(0, tileFadeOutDuration));
                    }
                }
                s.Append(subFadeSequence);
                if (selectedIndex != midIndex)
                {
                    s.Append(tiles[selectedIndex].transform.DOMove(centerPosition, tileCenterDuration));
                }
                s.AppendCallback(() => {
                    tiles[selectedIndex].DoHighlightAnimation();
                });
                s.AppendInterval(highlightAnimationDuration);
            }

            // Unless the parent skips the last page, the chosen tile fades while rising by
            // selectedTileYOffset, or all tiles fade when nothing was chosen.
            if (!parent.ShouldSkipLastPage())
            {
                Sequence s5 = DOTween.Sequence();
                if (selectedIndex != -1)
                {
                    CanvasGroup canvasGroup = tiles[selectedIndex].GetComponent<CanvasGroup>();
                    s5.Append(canvasGroup.DOFade(0, tileFadeInDuration));
                    s5.Insert(0, tiles[selectedIndex].transform.DOLocalMoveY(selectedTileYOffset, tileFadeInDuration).SetRelative());
                }
                else
                {
                    for (int i = 0; i < tiles.Length; i++)
                    {
                        s5.Insert(0, tiles[i].GetComponent<CanvasGroup>().DOFade(0, tileFadeOutDuration));
                    }
                }
                s.Append(s5);
            }

            // FadeOutAnimationFinished runs only after every step above.
            s.AppendCallback(() => {
                FadeOutAnimationFinished();
            });

            s.Play();
        }

        /// <summary>
        /// Skips selectedIndex and any tile that cannot be made active; passing -1 changes every
        /// eligible tile. Tiles set Active start their toggle animation and tiles set Disabled stop
        /// it.
        /// </summary>
        protected void SetAllTiles(int selectedIndex, BasementUpgradeTile.State newState)
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                if (i != selectedIndex && tiles[i].CanBeMadeActive())
                {
                    tiles[i].state = newState;
                    tiles[i].UpdateUI();

                    // If the tile is going to be active, start the toggle animation. If it's going to be disabled, stop the toggle animation.
                    if (newState == BasementUpgradeTile.State.Active)
                    {
                        tiles[i].StartToggleAnimation();
                    }
                    else if (newState == BasementUpgradeTile.State.Disabled)
                    {
                        tiles[i].StopToggleAnimation();
                    }
                }
            }
        }

        /// <summary>
        /// No eligible tile turns the button into a reward claim. A single eligible tile is
        /// selected for the player, its toggle is disabled and the button shows. Several leave the
        /// choice open with all of them Active, and the button stays hidden until SelectionChanged
        /// fades it in.
        /// </summary>
        protected virtual void SelectFirstAvailableTile()
        {
            // Make a list of all the indices that we can interact with and do the button animation if the player can.
            List<int> activeIndices = new List<int>();
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i].CanBeMadeActive())
                {
                    activeIndices.Add(i);
                }
            }

            if (activeIndices.Count == 0)
            {
                // No tile can be upgraded: have the player press "Claim Reward"
                buttonText.text = Language.Get("CLAIM_REWARD");
                FadeInButton();
            }
            else if (activeIndices.Count == 1)
            {
                this.selectedIndex = activeIndices[0];
                tiles[this.selectedIndex].state = BasementUpgradeTile.State.Selected;
                tiles[this.selectedIndex].UpdateUI();
                tiles[this.selectedIndex].DisableToggle();

                Dictionary<string, string> languageArgs = new Dictionary<string, string>();
                languageArgs.Add("item_name", BasementLocalizations.GetInventoryItemTitle(tiles[this.selectedIndex].myItem.itemType));
                buttonText.text = Language.Get("UPGRADE_ITEM", languageArgs);
                FadeInButton();
            }
            else
            {
                selectedIndex = -1;
                SetAllTiles(selectedIndex, BasementUpgradeTile.State.Active);
            }
        }
    }
}
