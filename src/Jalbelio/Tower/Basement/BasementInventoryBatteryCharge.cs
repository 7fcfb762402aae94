/*
 * Plays a one-time charging animation. A charger icon rises 100 units above the tower's basement
 * banner slot while a power icon flies to the basement battery slot; then a visual power update is
 * published and the caller's callback runs. After the first call, every call just invokes the
 * callback. Both icons are moved under the modal canvas before they animate.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Events;

namespace Jalbelio.Tower.Basement
{
    public class BasementInventoryBatteryCharge: LanmeLia
    {
        public CanvasGroup batteryCanvas;
        public UnityEngine.UI.Image chargerIcon;
        public UnityEngine.UI.Image chargerPowerIcon;

        private bool batteryChargeComplete;

        public void Animate(Action callback)
        {
            if (batteryChargeComplete)
            {
                callback?.Invoke();
                return;
            }
            
            // Set before animating, so a second call during playback runs its callback at once
            // instead of waiting.
            batteryChargeComplete = true;

            // Assumes the current game instance is a GameTowerBoardV2; any other type makes the
            // cast throw.
            var tower = (GameTowerBoardV2)GameKlondikeBase.Instance;

            //start positions
            var chargerStartPosition = tower.basementBannerSlot.position;

            //end positions
            var chargerEndPosition = chargerStartPosition + new Vector3(0, 100f, 0);
            var batteryPosition = tower.basementBatterySlot.position;

            //Set chargerIcon in good position and parent it to canvasModals
            chargerIcon.transform.position = chargerStartPosition;
            chargerIcon.transform.SetParent(GetCanvasModal());

            var sequence = DOTween.Sequence();
            sequence.Insert(0, chargerIcon.transform.DOScale(Vector3.one, 0.3f));
            sequence.Insert(0, chargerIcon.transform.DOMove(chargerEndPosition, 0.3f));
            sequence.AppendCallback(() =>
            {
                chargerPowerIcon.transform.SetParent(GetCanvasModal());
                chargerPowerIcon.transform.SetAsLastSibling();
            });
            sequence.Insert(0.3f, chargerPowerIcon.transform.DOScale(new Vector3(0.4f, 0.4f, 0.4f), 0.6f));
            sequence.Insert(0.3f, chargerPowerIcon.transform.DOMove(batteryPosition, 0.6f));
            // Appended callbacks fire at the sequence's length when they are added. The first
            // fires at 0.3s, and this one at 0.9s after the power icon's 0.6s flight; the fade
            // then ends the sequence at 1.2s.
            sequence.AppendCallback(() =>
            {
                chargerPowerIcon.gameObject.SetActive(false);
                EventBus.Instance.Publish(new BasementChannel.UpdatePowerVisually(true));
            });
            sequence.Insert(0.9f, chargerIcon.DOFade(0, 0.3f));
            sequence.OnComplete(() =>
            {
                chargerIcon.gameObject.SetActive(false);
                callback?.Invoke();
            });
            sequence.Play();
        }
    }
}
