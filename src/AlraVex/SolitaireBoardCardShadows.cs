/*
 * Keeps one pooled CardShadow per card while that card is shadowed. The global StartGame event
 * supplies the board bus. After that, AddShadow events spawn a shadow, parent it here and show it
 * at the card's bounds. RemoveShadow events hide the shadow and drop it from activeShadows.
 * OnDestroy unsubscribes from both buses and releases any shadows still active.
 */
namespace AlraVex
{
    using AlraVex;
    using Jalbelio.Base;
    using Jalbelio.Events;
    using System.Collections.Generic;
    using UnityEngine;

    public class SolitaireBoardCardShadows : LanmeLia
    {
        private const string TAG = "SolitaireBoardShadow";
        /// <summary>
        /// Static, so the pool is warmed with 10 shadows once for all instances rather than once
        /// per board.
        /// </summary>
        private static bool hasPool = false;

        /// <summary>
        /// Keyed by card. Add throws on a duplicate key, so a card's shadow must be removed before
        /// that card gets another AddShadow.
        /// </summary>
        protected Dictionary<Card, CardShadow> activeShadows = new Dictionary<Card, CardShadow>();

        protected GameObject shadowPrefab
        {
            get
            {
                return Jalbelio.TelvoZo.ResourceLoader.LoadPrefab("Card", "CardShadow");
            }
        }

        protected IEventBus userBoardBus;
        
        private void Start()
        {
            base.Start();

            AddListeners();
            InitPool();
        }

        private void OnDestroy()
        {
            eventBus.RemoveAllListeners(this);

            if (userBoardBus != null)
            {
                userBoardBus.RemoveAllListeners(this);
            }

            foreach (KeyValuePair<Card, CardShadow> entry in activeShadows)
            {
                entry.Value.ReleaseObject();
            }
        }

        private void AddListeners()
        {
            eventBus.AddListener<GameChannel.StartGame>(this, AtGameStart);
        }

        private void AtGameStart(GameChannel.StartGame e)
        {
            // Stored so that OnDestroy can unsubscribe from this board bus as well.
            userBoardBus = e.boardBus;
            userBoardBus.AddListener<SolitaireBoardCardShadowsChannel.AddShadow>(this, AtAddShadow);
            userBoardBus.AddListener<SolitaireBoardCardShadowsChannel.RemoveShadow>(this, AtRemoveShadow);
        }

        private void InitPool()
        {
            if (hasPool)
            {
                return;
            }

            PoolManager.WarmPool(shadowPrefab, 10);

            hasPool = true;
        }

        private void AtAddShadow(SolitaireBoardCardShadowsChannel.AddShadow e)
        {
            GameObject shadowObject = PoolManager.SpawnObject(shadowPrefab);

            if (shadowObject == null)
            {
                Log(TAG, "Could not create shadow!");
                return;
            }

            shadowObject.SetActive(true);
            shadowObject.transform.SetParent(this.transform);
            // The local reset happens before Show, which then sets the world position and size
            // from the event's bounds.
            shadowObject.ResetLocalPositionScaleRotation();

            CardShadow shadow = shadowObject.GetComponent<CardShadow>();

            activeShadows.Add(e.card, shadow);

            shadow.Show(e.shadowBounds, e.target);
        }

        private void AtRemoveShadow(SolitaireBoardCardShadowsChannel.RemoveShadow e)
        {
            // A remove for a card without a shadow is only logged, so repeated removals are
            // harmless.
            if (!activeShadows.ContainsKey(e.card))
            {
                Log(TAG, "Remove shadow for card " + e.card.ToString() + " but no shadow found!");
                return;
            }

            activeShadows[e.card].Hide();
            activeShadows.Remove(e.card);
        }
    }
}
