/*
 * Shows a basement tutorial popup whose text and position depend on whether the current tutorial
 * step is about power or about a light card. The modal system drives it through the
 * IModalEventListener callbacks. On attach it gathers the tutorial manager, game board and player
 * storage and fills in the text. After the in-animation it may play a battery animation, and it
 * unlocks the button half a second later. A button click, or a missing dependency at attach time,
 * ends in Finish, which stops listening and closes the view.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.BoardV2;

namespace Jalbelio.Tower.Basement
{
    public class BasementTutorialPopupModal : LanmeLia, IModalEventListener
    {
        public Button popupButton;
        public GameObject contentHolder;
        public Text popupText;
        public Image popupOverlay;
        public GameObject batteryHolder;

        private GameTowerBoardV2 gameBoardV2;
        private BasementTutorialManager tutorialManager;
        private ModalViewModel myView;
        private BasementPlayerStorage playerStorage;

        private float smallDelay = 0.1f;
        private float animationDuration = 0.5f;

        /// <summary>
        /// lightCardPosition and powerPosition place the popup content for the two tutorial kinds;
        /// batteryDestination is where the battery clone ends up inside batteryHolder.
        /// </summary>
        private Vector3 lightCardPosition = new Vector3(10.0f, -535.0f, 0.0f);
        private Vector3 powerPosition = new Vector3(10.0f, -282.0f, 0.0f);
        private Vector3 batteryDestination = new Vector3(-152.0f, -345.0f, 0.0f);
        /// <summary>
        /// White at alpha 80 of 255, about 31 percent opacity, applied to the cloned battery's
        /// background.
        /// </summary>
        private Color32 batteryBackgroundColor = new Color32(255, 255, 255, 80);

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            // myView is stored first because Finish, which may run just below, calls
            // myView.Finish.
            myView = e.modalViewModel;
            tutorialManager = BasementTutorialManager.Instance;

            popupButton.interactable = false;

            gameBoardV2 = GameTowerBoardV2.Instance as GameTowerBoardV2;
			playerStorage = BasementPlayerStorage.Instance;
            popupOverlay.gameObject.SetActive(false);

			// Closes at once when any dependency is missing or the storage is not active, before
			// UpdateUI would use the tutorial manager.
			if (tutorialManager == null || gameBoardV2 == null || playerStorage == null || !playerStorage.IsActive())
			{
				Finish();
				return;
			}

			UpdateUI();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
			// The overlay and battery animation appear only for the power tutorial. For both
			// kinds, the button becomes clickable 0.5 seconds after the modal has animated in, so
			// a tap during that half second does nothing.
			if(tutorialManager.IsPowerTutorial())
			{
                popupOverlay.gameObject.SetActive(true);
                DoBatteryAnimation();
            }

            Sequence seq = DOTween.Sequence();

            seq.AppendInterval(0.5f);
            seq.AppendCallback(() =>
            {
                popupButton.interactable = true;
            });
            seq.Play();
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        private void UpdateUI()
        {
            if (tutorialManager.IsPowerTutorial())
            {
                // Only steps 1 to 3 set the text; any other step leaves popupText as it was,
                // though the position is still set.
                switch (tutorialManager.GetPowerFTUEStep())
                {
                    case 1:
                        popupText.text = Language.Get("BASEMENT_FTUE_POWER_FULL");
                        break;

                    case 2:
                        popupText.text = Language.Get("BASEMENT_FTUE_POWER_LOW");
                        break;

                    case 3:
                        popupText.text = BasementLocalizations.GetEmptyPowerFTUEInfo();
                        break;
                }
                // This assigns a local position, so these coordinates are relative to the
                // parent.
                contentHolder.transform.localPosition = powerPosition;
            }
            else
            {
                // Light types not listed here also leave the text unchanged.
                switch (tutorialManager.GetLightCardType())
                {
                    case LightCard.LightType.Charger:
                        popupText.text = Language.Get("BASEMENT_FTUE_CHARGER");
                        break;

                    case LightCard.LightType.Lamp:
                        popupText.text = BasementLocalizations.GetLampFTUEInfo();
                        break;

                    case LightCard.LightType.Battery:
                        popupText.text = Language.Get("BASEMENT_FTUE_BATTERY");
                        break;

                    case LightCard.LightType.Generator:
                        popupText.text = BasementLocalizations.GetGeneratorFTUEInfo();
                        break;
                }
                contentHolder.transform.localPosition = lightCardPosition;
            }


        }

        public void ButtonClicked()
        {
            Finish();
        }

        private void DoBatteryAnimation()
        {
			
            // A missing clone is logged and the animation is skipped; the popup itself still
            // works.
            GameObject go = gameBoardV2.GetBasementInventoryBatteryMaker().GetBatteryClone();

            if (go == null)
            {
                Debug.LogError("Did not find battery in scene to animate at power FTUE!");
                return;
            }

			// SetParent keeps the clone's world position, so the tween below moves it from where
			// it appeared to batteryDestination in batteryHolder's local space.
			go.transform.SetParent(batteryHolder.transform);
			BasementInventoryBatteryMaker batteryMaker = go.GetComponent<BasementInventoryBatteryMaker>();

			if (batteryMaker != null)
			{
                batteryMaker.SetBatteryForTutorial();

                Image batteryBackground = batteryMaker.GetBatteryBackground();

                if(batteryBackground != null)
                {
                    batteryBackground.color = batteryBackgroundColor;
                }

				GameObject stormObject = batteryMaker.GetBatteryObjectToAnimate();

				if (stormObject != null)
				{
					Sequence seq = DOTween.Sequence();

					// Both tweens start after 0.1 seconds and last 0.5 seconds, so the battery
					// grows to full scale while it travels.
					seq.Insert(smallDelay, stormObject.transform.DOScale(Vector3.one, animationDuration));
					seq.Insert(smallDelay, stormObject.transform.DOLocalMove(batteryDestination, animationDuration));
					seq.Play();
				}
			}
        }

        private void Finish()
        {
            // Removes this popup's listeners first, so no further events reach it while the view
            // closes.
            EventBus.Instance.RemoveAllListeners(this);
            popupOverlay.gameObject.SetActive(false);
            myView.Finish();
        }
    }
}
