/*
 * Makes an upgrade tile that is bought with scraps through its own buy button instead of being
 * toggled. Init attaches the button, and a click runs BuyUpgradeAction. That method has the parent
 * record the selection, deducts the scraps, lets the parent build its upgrade result, and then
 * plays the parent's DoUpgradeAnimation, which calls back into DoHighlightAnimation on this tile.
 * The highlight animation swaps the upgraded value into the current slot using a temporary clone,
 * then refreshes the cost and the button state. AfterStateChange keeps the button's visibility and
 * interactivity in line with the tile state.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using DG.Tweening;

namespace Jalbelio.Tower.Basement
{
    /// <summary>
    /// Basement scraps upgrade tile.
    /// </summary>
	public class BasementScrapsUpgradeTile : BasementUpgradeTile
	{
		#region Private Variables

        private BasementScrapsUpgradeTileButton button;

		#endregion

		#region Public Methods

        public override void Init(BasementInventoryModal.InventoryItemDetails item, BasementUpgradeModalPage_Second parent)
        {
            // AddButton runs first because UpdateBuyButton below uses the button field that
            // AddButton's callback assigns.
            AddButton();
			base.Init (item, parent);

			disabledItemImage.sprite = item.sprite;

            UpdateBuyButton();
		}

        protected override void CheckHightlight(bool highlight)
        {
            // Acts only when the flag changes. Switching highlight on swaps in the glow sprites
            // and shows the background, while switching it off only clears the flag.
            if (highlighted != highlight)
            {
                // Highlight state changed
                if (highlight)  // State changed to highlight
                {
                    UpdateValues(true);

                    itemImage.sprite = myItem.glowSprite;
                    disabledItemImage.sprite = myItem.glowSprite;
                    backgroundHighlight.SetActive(true);
                }

                highlighted = highlight;
            }
        }

        /// <summary>
        /// Process player buying upgrade action
        /// </summary>
        private void BuyUpgradeAction()
        {
            parent.FadeOutButton();
            // SelectionChanged must run before UpgradeChosen so that selectedIndex points at this
            // tile. ConsumeScraps must also run before it so that the affordability checks there
            // see the reduced balance.
            parent.SelectionChanged(this);
            ConsumeScraps();
            parent.UpgradeChosen();
            SetButtonsInteractable(false);
            DisableButtons();
            parent.DoUpgradeAnimation();
        }

        public override void DisableInput()
        {
            canClick = false;
            SetButtonsInteractable(false);
        }

        public override void EnableInput(bool otherInputsEnabled = false)
        {
            canClick = true;
            SetButtonsInteractable(otherInputsEnabled);
        }

        private void SetButtonsInteractable(bool interactable)
        {
            button.SetInteractable(interactable);
        }

        private void DisableButtons()
        {
            button.gameObject.SetActive(false);
        }

        private void UpdateBuyButton()
        {
            button.UpdateUI(myItem.itemType);
		}

        protected void ConsumeScraps()
        {
            if(BasementPlayerStorage.Instance != null)
            {
                // Deducts the upgrade's current cost; affordability is checked by the code that
                // makes the tile Active or Selected, not here.
                BasementPlayerStorage.Instance.scraps -= BasementPlayerStorage.Instance.upgradeManager.GetRequiredCurrency(myItem.itemType);
            }
        }

        public override void ToggleState()
        {
            // No toggle state, even if the toggle happens we do not take any action
        }

		public override void StartToggleAnimation() { }

		public override void StopToggleAnimation() { }

        public override void DoHighlightAnimation()
        {
            Sequence seq = DOTween.Sequence();

            // The clone is made before the original text is hidden, so it keeps its visible alpha
            // and carries the animation while the original stays transparent.
            Text cloneUpgradedValueText = GetCloneObjectToAnimate(upgradedValueText.gameObject).GetComponent<Text>();

            // Fade out the current gfx text in the tile
            upgradedValueText.DOFade(0, 0);

            // Each phase lasts upgradeAnimationStepDuration; the yoyo bounce and the last phase,
            // with its trailing interval, each take two. With four half-second gaps, the whole
            // sequence runs six steps plus 2.0 seconds.
            Sequence seqOne = DOTween.Sequence();

            seqOne.Insert(0, arrow.DOFade(0, upgradeAnimationStepDuration));
            seqOne.Insert(0, info.DOFade(0, upgradeAnimationStepDuration));
            seqOne.Insert(0, currentValueText.DOFade(0, upgradeAnimationStepDuration));
            seq.Append(seqOne);

            seq.AppendInterval(0.5f);

            // Resize and move the new text
            Sequence seqTwo = DOTween.Sequence();

            seqTwo.Insert(0, cloneUpgradedValueText.transform.DOLocalMoveX(0.0f, upgradeAnimationStepDuration));
            // SetRelative moves the clone 30 units down from where it already is, while X goes to
            // the absolute local position 0.
            seqTwo.Insert(0, cloneUpgradedValueText.transform.DOLocalMoveY(-30.0f, upgradeAnimationStepDuration).SetRelative());
            seqTwo.Insert(0, cloneUpgradedValueText.transform.DOScale(newValuesGrowFinalScale, upgradeAnimationStepDuration));
            seq.Append(seqTwo);

            seq.AppendInterval(0.5f);

            // Scale up bounce then restore back
            Sequence seqThree = DOTween.Sequence();

            seqThree.Insert(0, itemImage.transform.DOScale(1.2f, upgradeAnimationStepDuration).SetLoops(2, LoopType.Yoyo));
            seq.Append(seqThree);

            seq.AppendInterval(0.5f);

            // Resize and move the new text, as it will become the new current info
            Sequence seqFour = DOTween.Sequence();

            seqFour.Insert(0, cloneUpgradedValueText.transform.DOScale(1, upgradeAnimationStepDuration));
            seqFour.Insert(0, cloneUpgradedValueText.transform.DOLocalMove(currentValueText.transform.localPosition, upgradeAnimationStepDuration));
            seqFour.AppendInterval(upgradeAnimationStepDuration);
            seqFour.AppendCallback(() =>
            {
                // Resize the current gfx sprites and text
                cloneUpgradedValueText.color = new Color(currentValueText.color.r, currentValueText.color.g, currentValueText.color.b, 1.0f);
                UpdateValues(false);
            });
            seq.Append(seqFour);

            seq.AppendInterval(0.5f);

            seq.OnComplete(() =>
            {
                // Set back colors and clean up
                currentValueText.color = cloneUpgradedValueText.color;
                cloneUpgradedValueText.gameObject.SetActive(false);
                arrow.DOFade(1, upgradeAnimationStepDuration);
                info.DOFade(1, upgradeAnimationStepDuration);
                upgradedValueText.DOFade(1, upgradeAnimationStepDuration);
                Destroy(cloneUpgradedValueText.gameObject);
                parent.FadeInButton();
                // Update buy button so that the cost is updated
                UpdateBuyButton();
                AfterStateChange();
            });
            // Play all of it
            seq.Play();
        }

        public GameObject GetCloneObjectToAnimate(GameObject objectToClone)
        {
            // The clone is created at the original's world position and rotation. SetParent keeps
            // that world position by default, and copying the local scale makes the clone match
            // the original under the same parent.
            var clone = GameObject.Instantiate(objectToClone, objectToClone.transform.position, objectToClone.transform.rotation);
            
            clone.transform.SetParent(objectToClone.transform.parent);
            clone.transform.localScale = objectToClone.transform.localScale;

            return clone;
        }

        public override bool CanBeMadeActive()
        {
            // None and UpgradeCapped tiles never qualify; any other state qualifies when the next
            // upgrade can be afforded.
            return state != State.None && state != State.UpgradeCapped && BasementPlayerStorage.Instance.upgradeManager.CanUpgradeAndHasEnoughCurrency(myItem.itemType);
        }

        protected override void AfterStateChange()
        {
            // The button is shown for every state except None, but it is clickable only when the
            // tile is Active or Selected.
            if (state != State.None)
            {
                button.gameObject.SetActive(true);

                if (state == State.Active || state == State.Selected)
                {
                    SetButtonsInteractable(true);
                }
                else
                {
                    SetButtonsInteractable(false);
                }
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }

        private void AddButton()
        {
            // The button is hidden until AfterStateChange shows it, and a click runs
            // BuyUpgradeAction.
            BasementPrefabHelper.AttachScrapsUpgradeTileButton("basement_scraps_tile_button_slot", (BasementScrapsUpgradeTileButton b) => {
				button = b;

				button.Init(BuyUpgradeAction);

				button.gameObject.SetActive(false);
            }, gameObject, false);
        }

        #endregion
    }
}
