/*
 * Modal that pays out the completed-generator reward. On attach it pays the reward currency at
 * once, shows the first page, attaches the reward item for the event skin and fills the texts.
 * ClaimReward starts the currency-pack animation. The matching animation-finished event switches
 * to the second page and enables closing. Overlay and close clicks are ignored until then, and
 * Play ends the modal.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Currencies;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Jalbelio.Tower.Basement
{
    public class BasementRewardModal : LanmeLia, IModalEventListener
    {
        public GameObject firstPage;
        public GameObject secondPage;

        public Text partsText;
        public Text rewardText;
        public Text checkpointText1;
        public Text checkpointText2;

        private BasementRewardItem rewardItem;
        private BasementMHModule module;

        private ModalViewModel myView;
        /// <summary>
        /// Set only by ShowSecondPage. Until then, overlay and close clicks do nothing.
        /// </summary>
        private bool canClose = false;
        /// <summary>
        /// Keeps repeated claim presses from starting another currency animation.
        /// </summary>
        private bool claimed = false;

        #region interface functions

        public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
            // The module must be set before PayOutReward and UpdateTexts read it.
            module = LanmeLia.GetMHModule<BasementMHModule>();
            myView = e.modalViewModel;
            
			AddListeners();
			// The currency is added here when the modal attaches. ClaimReward only plays the
			// animation.
			PayOutReward();

            firstPage.SetActive(true);
            secondPage.SetActive(false);

            AddRewardItem();
            UpdateTexts();
		}

        public void AtModalShow(ModalChannel.AtModalShow e)
        {

        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
            if (canClose)
                myView.Finish();
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
			if (canClose)
				myView.Finish();
		}

        public void AtModalHide(ModalChannel.AtModalHide e)
        {

        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            RemoveListeners();
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {

        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {

        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {

        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {

        }

        #endregion

        #region private methods

        private void AddListeners()
        {
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtCurrencyAnimationFinished);
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Reshuffle>>(this, AtCurrencyAnimationFinished);
        }

        private void AddRewardItem()
        {
            string model = string.Empty;
            string variation = string.Empty;

            // Only the Basement and TrickOrTreat skins are handled. Any other skin throws
            // NotSupportedException.
            switch (BasementPlayerStorage.Instance.eventSkin) {
                case BasementPlayerStorage.EventSkin.Basement:
                    model = "RewardItemGenerator";
                    variation = "basement_reward_item_generator";
                    break;
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    model = "RewardItemCostume";
                    variation = "basement_reward_item_costume";
                    break;
                default:
                    throw new NotSupportedException();
            }
			// The callback sets rewardItem. If the callback has not run or the prefab has no
			// BasementRewardItem, rewardItem stays null, which ShowSecondPage checks.
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementInventory", model, variation, (GameObject go) => {
                rewardItem = go.GetComponent<BasementRewardItem>();
                if (rewardItem != null) {
                    rewardItem.AnimateItem();   
                }
                
			} , gameObject));
		}

		private void UpdateTexts()
		{
			// Both sides of the fraction use maxGeneratorParts, so the text always shows the full
			// count, such as "5/5".
			partsText.text = BasementPlayerStorage.Instance.maxGeneratorParts + "/" + 
                BasementPlayerStorage.Instance.maxGeneratorParts + " " + Language.Get("BASEMENT_PARTS");
            
            rewardText.text = BasementLocalizations.GetBasementRewardPage1Text(module);
            checkpointText1.text = BasementLocalizations.GetBasementRewardPage2Text1();
            checkpointText2.text = BasementLocalizations.GetBasementRewardPage2Text2();
		}


        #endregion





        /// <summary>
        /// Magic plays the magic animation. For any other currency, a tower menu bar with
        /// noReshuffleButton goes straight to the second page. Otherwise the reshuffle animation
        /// starts from the reward text.
        /// </summary>
        public void ClaimReward()
		{
            if (claimed)
                return;
            
            claimed = true;
            if (module.GetGeneratorPartRewardCurrency() == CurrencyName.Magic) {
                SetMagicAnimationPositionForItem(rewardText.transform.position);
            } else {
                if (MenuBarTowerStyle.Instance != null && MenuBarTowerStyle.Instance.noReshuffleButton) {
                    ShowSecondPage();
                    return;
                }
                SetReshuffleAnimationPositionForItem(rewardText.transform.position);
            }
		}

		public void Play()
		{
            myView.Finish();
		}

        #region listeners

        /// <summary>
        /// One overload per currency listener. Either finished animation leads to the second page.
        /// </summary>
        private void AtCurrencyAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
		{
			ShowSecondPage();
		}

		private void AtCurrencyAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Reshuffle> e)
		{
			ShowSecondPage();
        }

        #endregion

        /// <summary>
        /// Stops the reward item's animation, swaps pages, shows the close button and allows
        /// closing.
        /// </summary>
        private void ShowSecondPage()
		{
            if (rewardItem != null)
				rewardItem.StopAnimation();
            
            firstPage.SetActive(false);
            secondPage.SetActive(true);

            myView.ShowCloseButton();
            canClose = true;
		}

		private void SetReshuffleAnimationPositionForItem(Vector3 pos)
		{
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Reshuffle>(pos));
		}

		private void SetMagicAnimationPositionForItem(Vector3 pos)
		{
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(pos));
		}

        /// <summary>
        /// Reads generator_part_reward for the current event type and sends it as an event reward
        /// in the configured currency. Any currency other than Reshuffle or Magic throws
        /// NotSupportedException.
        /// </summary>
        private void PayOutReward()
		{
            int reward = module.generator_part_reward;

			switch (module.GetGeneratorPartRewardCurrency()) {
				case CurrencyName.Reshuffle:
					EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(reward, CurrencyUpdateSource.EventReward));
					break;
				case CurrencyName.Magic:
					EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(reward, CurrencyUpdateSource.EventReward));
					break;
				default:
                    throw new NotSupportedException();
			}
		}

        /// <summary>
        /// Removes every bus listener this modal added, including both currency-animation
        /// listeners.
        /// </summary>
        private void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
