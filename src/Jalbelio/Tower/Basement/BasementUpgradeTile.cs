/*
 * Shows one upgradeable basement item (lamp, charger or battery) as a tile whose containers switch
 * with its State. Init stores the item and the owning page, fills texts and sprites from
 * BasementPlayerStorage, and starts the tile Locked; state is public, and UpdateUI redraws from
 * it. Clicking the bottom toggles between Selected and Disabled and reports back through
 * parent.SelectionChanged, while clicking the top opens the item's details popup. Highlighting
 * swaps in glow sprites and previews a doubled upgrade, and DOTween drives both the looping toggle
 * glow and the one-shot highlight animation.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement
{
    public class BasementUpgradeTile : Jalbelio.Base.LanmeLia
    {
        /// <summary>
        /// Appended after every power value the tile shows, and passed to the cap text as
        /// power_icon.
        /// </summary>
        protected const char powerSymbol = '⅔';
        protected const float upgradeAnimationStepDuration = 0.2f;
        protected const float imageGrowFinalScale = 1.2f;
        protected const float newValuesGrowIntermediateScale = 1.2f;
        protected const float newValuesGrowFinalScale = 1.4f;
        /// <summary>
        /// Relative downward move, in local units, applied to the upgraded value during the
        /// highlight animation.
        /// </summary>
        protected const float newValuesYOffset = -30;
        protected const float toggleGlowAnimationDuration = 1f;
        /// <summary>
        /// Localization key for the capped message; its parameters are filled in UpdateValues.
        /// </summary>
        protected const string capTextKey = "REACH_FLOOR_TO_UPGRADE";

        protected BasementUpgradeModalPage_Second parent;
        protected Tween toggleAnimation;

        /// <summary>
        /// Tracks whether glow sprites and doubled upgrade values are currently applied; UpdateUI()
        /// without arguments reuses it.
        /// </summary>
        protected bool highlighted;

        /// <summary>
        /// Locked and UpgradeCapped tiles cannot be made active or toggled. Active and Disabled
        /// toggle to Selected, and Selected toggles back to Disabled. None has no case in UpdateUI,
        /// which leaves the containers as they were.
        /// </summary>
        public enum State
        {
            Locked = 0,
            Disabled = 1,
            Active = 2,
            Selected = 3,
            UpgradeCapped = 4,
            None = 5,
        }

        public GameObject backgroundHighlight;
        public GameObject lockedContainer;
        public GameObject disabledContainer;
        public GameObject selectedContainer;
        public GameObject cappedContainer;

        public Text partsRequiredText;
        public GameObject itemImageContainer;
        public Image itemImage;
        public Text itemNameText;
        public Text currentValueText;
        public Text upgradedValueText;

        public Image disabledItemImage;
        public Image cappedItemImage;
        public Text disabledItemNameText;
        public Text disabledCurrentValueText;
        public Text disabledUpgradedValueText;
        public Text cappedText;

        public GameObject blankToggle;
        public GameObject selectedToggle;

        public Image blankToggleGlow;

        public Image arrow;
        public Image info;

        /// <summary>
        /// Once cleared by DisableToggle, no method in this class sets it back to true.
        /// </summary>
        protected bool canToggle = true;
        protected bool canClick = true;

        [NonSerialized]
        [HideInInspector]
        public BasementInventoryModal.InventoryItemDetails myItem;

        [NonSerialized]
        [HideInInspector]
        public State state;

        /// <summary>
        /// myItem must be set before UpdateValues, which reads it along with
        /// BasementPlayerStorage.Instance. An item type other than the three handled throws
        /// NotImplementedException.
        /// </summary>
        public virtual void Init(BasementInventoryModal.InventoryItemDetails item, BasementUpgradeModalPage_Second parent)
        {
            this.parent = parent;
            myItem = item;

            int requiredGeneratorParts = GetRequiredGeneratorParts(myItem);
            partsRequiredText.text = BasementLocalizations.GetNeedGeneratorParts(requiredGeneratorParts);

            itemImage.sprite = item.sprite;
            disabledItemImage.sprite = item.disabledSprite;
            disabledItemNameText.text = itemNameText.text = BasementLocalizations.GetInventoryItemTitle(item.itemType);
            cappedItemImage.sprite = item.disabledSprite;
            UpdateValues(false);

            // Hidden explicitly because CheckHightlight never turns the background off.
            backgroundHighlight.SetActive(false);

            state = State.Locked;
            UpdateUI(false);
        }

        /// <summary>
        /// Acts only when the requested highlight differs from the current one. Turning it on
        /// recomputes values with the doubled upgrade and swaps both item images to glow sprites.
        /// Turning it off only clears the flag, so sprites, values and background stay as they
        /// were.
        /// </summary>
        protected virtual void CheckHightlight(bool highlight)
        {
            if (highlighted != highlight)
            {
                if (highlight)
                {
                    UpdateValues(true);
                    itemImage.sprite = myItem.glowSprite;
                    disabledItemImage.sprite = myItem.disabledGlowSprite;
                    backgroundHighlight.SetActive(true);
                }

                highlighted = highlight;
            }
        }

        public void UpdateUI()
        {
            UpdateUI(highlighted);
        }

        public void UpdateUI(bool highlight)
        {
            // The highlight is applied before the container switch, and AfterStateChange runs last
            // as a hook for subclasses; the base version is empty.
            CheckHightlight(highlight);

            switch (state)
            {
                case State.Locked:
                    lockedContainer.SetActive(true);
                    disabledContainer.SetActive(false);
                    selectedContainer.SetActive(false);
                    cappedContainer.SetActive(false);
                    break;
                case State.Disabled:
                    lockedContainer.SetActive(false);
                    disabledContainer.SetActive(true);
                    selectedContainer.SetActive(false);
                    cappedContainer.SetActive(false);
                    break;
                case State.Active:
                    lockedContainer.SetActive(false);
                    disabledContainer.SetActive(false);
                    selectedContainer.SetActive(true);
                    cappedContainer.SetActive(false);

                    // Toggle objects are optional, so they are null-checked, while the containers
                    // are assumed to be assigned.
                    if (blankToggle != null)
                    {
                        blankToggle.SetActive(true);
                    }

                    if (selectedToggle != null)
                    {
                        selectedToggle.SetActive(false);
                    }
                    break;
                case State.Selected:
                    lockedContainer.SetActive(false);
                    disabledContainer.SetActive(false);
                    selectedContainer.SetActive(true);
                    cappedContainer.SetActive(false);

                    if (blankToggle != null)
                    {
                        blankToggle.SetActive(false);
                    }

                    if (selectedToggle != null)
                    {
                        selectedToggle.SetActive(true);
                    }
                    break;
                case State.UpgradeCapped:
                    lockedContainer.SetActive(false);
                    disabledContainer.SetActive(false);
                    selectedContainer.SetActive(false);
                    cappedContainer.SetActive(true);
                    break;
            }

            AfterStateChange();
        }

        protected virtual void AfterStateChange()
        {
        }

        public void DisableToggle()
        {
            canToggle = false;
        }

        public virtual void DisableInput()
        {
            canClick = false;
        }

        public virtual void EnableInput(bool otherInputsEnabled = false)
        {
            canClick = true;
        }

        /// <summary>
        /// Parts needed per item: lamp 0, charger 1, battery 2; any other type throws
        /// NotImplementedException.
        /// </summary>
        protected int GetRequiredGeneratorParts(BasementInventoryModal.InventoryItemDetails item)
        {
            switch (item.itemType)
            {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    return 0;
                case BasementPlayerStorage.InventoryItem.Charger:
                    return 1;
                case BasementPlayerStorage.InventoryItem.Battery:
                    return 2;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reads the item's current stat from BasementPlayerStorage and writes it to both the
        /// normal and disabled texts. It then adds one upgrade step, or two when highlighted, for
        /// the upgraded texts. For example, a charger with regeneration 3 and upgrade value 2 shows
        /// "+3" then "+5", or "+7" with highlight, each followed by powerSymbol; the lamp gets no
        /// plus sign.
        /// </summary>
        protected void UpdateValues(bool withHighlight)
        {
            int currentValue;
            bool useSignInFront = false;
            switch (myItem.itemType)
            {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    currentValue = BasementPlayerStorage.Instance.maxHealthPoints;
                    useSignInFront = false;
                    break;
                case BasementPlayerStorage.InventoryItem.Charger:
                    currentValue = BasementPlayerStorage.Instance.healthPointRegeneration;
                    useSignInFront = true;
                    break;
                case BasementPlayerStorage.InventoryItem.Battery:
                    currentValue = BasementPlayerStorage.Instance.healthPointsFromItem;
                    useSignInFront = true;
                    break;
                default:
                    throw new NotImplementedException();
            }
            string powerText = (useSignInFront ? "+" : string.Empty) + currentValue.ToString() + powerSymbol;
            disabledCurrentValueText.text = currentValueText.text = powerText;

            int upgradePoints = 0;
            if (!withHighlight)
            {
                upgradePoints = currentValue + BasementPlayerStorage.Instance.GetUpgradeValue(myItem.itemType);
            }
            else
            {
                upgradePoints = currentValue + 2 * BasementPlayerStorage.Instance.GetUpgradeValue(myItem.itemType);
            }
            powerText = (useSignInFront ? "+" : string.Empty) + upgradePoints + powerSymbol;
            disabledUpgradedValueText.text = upgradedValueText.text = powerText;

            // The floor cap goes into the cap message prefixed with a minus sign, so a cap of 10
            // becomes "-10", together with the item name and current value.
            int upgradeFloorCap = BasementPlayerStorage.Instance.upgradeManager.GetFloorCap(myItem.itemType);

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("number", "-" + upgradeFloorCap.ToString());
            parameters.Add("item_name", BasementLocalizations.GetInventoryItemTitle(myItem.itemType));
            parameters.Add("power_value", currentValue.ToString());
            parameters.Add("power_icon", powerSymbol.ToString());

            cappedText.text = Language.Get(capTextKey, parameters);
        }

        /// <summary>
        /// Top and bottom clicks both respect canClick; the bottom click also needs canToggle.
        /// </summary>
        public void TopClick()
        {
            if (!canClick)
            {
                return;
            }

            OpenDetailsPopup();
        }

        public void BottomClick()
        {
            if (!canClick)
            {
                return;
            }

            if (canToggle)
            {
                ToggleState();
            }
        }

        protected void OpenDetailsPopup()
        {
            // Announces the popup with the item type first, then asks navigation to open the
            // inventory popup as a modal screen for this item.
            Events.EventBus.Instance.Publish(new BasementChannel.InventoryPopupOpened(myItem.itemType, false));
            Events.EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new BasementNavigationChannel.InventoryPopupScreen(Navigation.Manager.ScreenType.Modal, myItem)));
        }

        /// <summary>
        /// Only Active, Disabled and Selected change anything. Selecting rewinds the looping glow
        /// tween and makes the glow fully transparent, so the blank toggle stops pulsing. The
        /// parent is told about the change before the tile redraws with its current highlight.
        /// </summary>
        public virtual void ToggleState()
        {
            bool changed = false;
            if (state == State.Active || state == State.Disabled)
            {
                state = State.Selected;
                changed = true;

                if (toggleAnimation != null)
                {
                    toggleAnimation.Rewind();
                }
                if (blankToggleGlow != null)
                {
                    blankToggleGlow.color = new Color(1, 1, 1, 0);
                }
            }
            else if (state == State.Selected)
            {
                // Deselecting goes to Disabled, not back to Active.
                state = State.Disabled;
                changed = true;
            }

            if (changed)
            {
                parent.SelectionChanged(this);
                UpdateUI(highlighted);
            }
        }

        /// <summary>
        /// Plays once, about 1.8 seconds in total. First 0.2 s fades out the arrow, info, current
        /// value and selected toggle together, followed by a 0.5 s pause. Next 0.2 s moves the
        /// upgraded value to local X 0, 30 units down and to scale 1.4, followed by another 0.5 s
        /// pause. Last, the item image grows to 1.2 and back over 0.4 s. The sequence is not
        /// stored, so nothing here can stop it.
        /// </summary>
        public virtual void DoHighlightAnimation()
        {
            Sequence mainSequence = DOTween.Sequence();
            Sequence stepOneSequnece = DOTween.Sequence();
            stepOneSequnece.Insert(0, arrow.DOFade(0, upgradeAnimationStepDuration));
            stepOneSequnece.Insert(0, info.DOFade(0, upgradeAnimationStepDuration));
            stepOneSequnece.Insert(0, currentValueText.DOFade(0, upgradeAnimationStepDuration));
            if (selectedToggle != null)
            {
                // The selected toggle fades through whatever Graphic component its GameObject
                // carries.
                stepOneSequnece.Insert(0, selectedToggle.GetComponent<Graphic>().DOFade(0, upgradeAnimationStepDuration));
            }
            mainSequence.Append(stepOneSequnece);
            mainSequence.AppendInterval(0.5f);

            Sequence stepTwoSequnece = DOTween.Sequence();
            stepTwoSequnece.Insert(0, upgradedValueText.transform.DOLocalMoveX(0, upgradeAnimationStepDuration));
            stepTwoSequnece.Insert(0, upgradedValueText.transform.DOLocalMoveY(newValuesYOffset, upgradeAnimationStepDuration).SetRelative());
            stepTwoSequnece.Insert(0, upgradedValueText.transform.DOScale(newValuesGrowFinalScale, upgradeAnimationStepDuration));
            mainSequence.Append(stepTwoSequnece);
            mainSequence.AppendInterval(0.5f);

            Sequence stepThreeSequnece = DOTween.Sequence();
            // Two yoyo loops grow the image and return it to its starting scale.
            stepThreeSequnece.Insert(0, itemImage.transform.DOScale(imageGrowFinalScale, upgradeAnimationStepDuration).SetLoops(2, LoopType.Yoyo));
            mainSequence.Append(stepThreeSequnece);

            mainSequence.Play();
        }

        /// <summary>
        /// Returns just the upgrade step for the item, not the resulting total. A battery with
        /// upgrade value 5 gives "+5" followed by powerSymbol, while the lamp's step has no plus
        /// sign. Unknown item types throw.
        /// </summary>
        public string GetUpgradeText()
        {
            int value;
            bool useSignInFront = false;
            switch (myItem.itemType)
            {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    value = BasementPlayerStorage.Instance.maxHealthPoints;
                    useSignInFront = false;
                    break;
                case BasementPlayerStorage.InventoryItem.Charger:
                    value = BasementPlayerStorage.Instance.healthPointRegeneration;
                    useSignInFront = true;
                    break;
                case BasementPlayerStorage.InventoryItem.Battery:
                    value = BasementPlayerStorage.Instance.healthPointsFromItem;
                    useSignInFront = true;
                    break;
                default:
                    throw new NotImplementedException();
            }
            string powerText = (useSignInFront ? "+" : string.Empty) + BasementPlayerStorage.Instance.GetUpgradeValue(myItem.itemType) + powerSymbol;

            return powerText;
        }

        /// <summary>
        /// The glow tween is created once and reused: it fades the glow to full opacity over one
        /// second and loops back and forth forever. Each call restarts it from the beginning.
        /// </summary>
        public virtual void StartToggleAnimation()
        {
            if (toggleAnimation == null)
            {
                toggleAnimation = blankToggleGlow.DOFade(1, toggleGlowAnimationDuration).SetLoops(-1, LoopType.Yoyo);
            }

            toggleAnimation.Restart(true, -1);
            toggleAnimation.Play();
        }

        /// <summary>
        /// Rewind returns the glow to its starting alpha and pauses the tween rather than killing
        /// it, so StartToggleAnimation can restart it.
        /// </summary>
        public virtual void StopToggleAnimation()
        {
            if (toggleAnimation != null)
            {
                toggleAnimation.Rewind();
            }
        }

        /// <summary>
        /// True for Disabled, Active, Selected and None; false only for Locked and UpgradeCapped.
        /// </summary>
        public virtual bool CanBeMadeActive()
        {
            return !(state == State.Locked || state == State.UpgradeCapped);
        }
    }
}
