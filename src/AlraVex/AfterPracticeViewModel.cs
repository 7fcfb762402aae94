/*
 * Drives the modal shown after a practice game. On attach it publishes the tournament origin and
 * an open event, and wires the start button to publish a start-tournament event and then finish
 * the modal. When the modal's in-animation ends, InitUI runs if the FTUE v2 flag is on: it fills
 * the reward text, attaches a currency balance prefab, listens for the balance info bubble to
 * toggle a blocker, and starts a coroutine that animates the magic balance. Touching close
 * publishes an FTUE-closed event and a navigation stack reset. Detach removes every listener this
 * object registered.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Modals;
using Jalbelio.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using Jalbelio;
using AlraVex;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using static Jalbelio.Framework.FTUE.FtueChannel;

namespace AlraVex
{
    public class AfterPracticeViewModel : LanmeLia, IModalEventListener
    {
        /// <summary>
        /// Set in AtModalAttach; the start button's click handler uses it, and that handler exists
        /// only after attach.
        /// </summary>
        private ModalViewModel myModalView;
        /// <summary>
        /// Optional overlay shown while the balance info bubble is open; when unassigned, bubble
        /// events change nothing.
        /// </summary>
        public GameObject infoBubbleBlocker;
        public Text mainText;
        /// <summary>
        /// Its world position is the origin of the currency-pack effect; when unassigned the effect
        /// starts at Vector3.zero.
        /// </summary>
        public Image magicIcon;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            this.Log("AfterPracticeViewModel", "AtModalAttach");

            myModalView = e.modalViewModel;
            // Sets AfterPractice as the origin for a tournament started from this modal; it is
            // published before the open event.
            EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.AfterPractice));

            EventBus.Instance.Publish(new TournamentChannel.AfterPracticeOpen());

            // The prefab needs a Panel/StartButton path under this object; a new click listener is
            // added on each attach.
            var startButton = gameObject.transform.Find("Panel/StartButton");
            startButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                EventBus.Instance.Publish(new TournamentChannel.AfterPracticeStartTournament());
                // The start event is published first, so it fires while the modal is still open.
                myModalView.Finish();
            });
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }


        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalHide(ModalChannel.AtModalHide e) { }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Also drops the BalanceInfoBubbleOpened listener added in InitUI.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            EventBus.Instance.Publish(new FtueChannel.AfterPracticeClosed());
            EventBus.Instance.Publish(new NavigationChannel.ResetStack());
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) { }

        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            // UI setup waits for the in-animation, so the balance prefab and the currency
            // animation start on a fully shown modal.
            InitUI();
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        void InitUI()
        {
            FtueMHModule ftueModule = GetMHModule<FtueMHModule>();
            // When the module is missing or v2 is off, the text, balance slot and currency
            // animation stay as the prefab defines them.
            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool)
            {
                // The localized string's "number" token gets the reward amount; a reward of 50
                // becomes "50".
                Dictionary<string, string> dict = new Dictionary<string, string>
                {
                    ["number"] = ftueModule.ftue_finished_reward.AsInt.ToString()
                };
                mainText.text = Language.Get("FTUE_END_REWARD_MAGIC", dict);

                // Attaches the balance holder into slot "slot_balance" on this object; the
                // callback throws a UnityException if the prefab has no BalanceHolder component.
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", (GameObject go) =>
                {
                    var loader = go.GetComponent<BalanceHolder>();
                    if (loader != null)
                    {
                        loader.AddComponentsInHolders(gameObject, null, true, this);
                    }
                    else
                    {
                        throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                    }
                }, gameObject));

                EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);

                StartCoroutine(TriggerCurrencyAnimationWithDelay());
            }
        }

        private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
        {
            if (infoBubbleBlocker != null)
            {
                // Opening the bubble shows the blocker and closing it hides it.
                infoBubbleBlocker.SetActive(e.bubbleOpened);
            }
        }

        IEnumerator TriggerCurrencyAnimationWithDelay()
        {
            var ftueModule = GetMHModule<FtueMHModule>();

            // A coroutine yield of a non-null value waits one frame before the balance is read.
            yield return true;

            int currentMagic = 0;
            // currentMagic is read right after Publish returns, so it reflects the balance only if
            // the callback runs during the call; otherwise it stays 0.
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
            {
                currentMagic = magic;
            })));

            Vector3 startPosition = Vector3.zero;
            if (magicIcon != null)
            {
                startPosition = magicIcon.transform.position;
            }

            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(startPosition));

            // Start value of the count-up, clamped at zero: with 120 magic and a reward of 50 it
            // is 70, and with 30 magic it is 0.
            int oldValue = Mathf.Max(currentMagic - ftueModule.ftue_finished_reward.AsInt, 0);

            // Animates the displayed balance from oldValue to the current amount, tagged as an
            // FTUE reward.
            EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>(oldValue, currentMagic, CurrencyUpdateSource.FTUEReward));
        }
    }
}
