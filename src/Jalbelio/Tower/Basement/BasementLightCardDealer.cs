/*
 * Creates light cards for the basement event and places them on the board. CreateCards builds as
 * many light cards as the basement board manager asks for. DealCards expects the LightDeck pile to
 * hold exactly that many; it seeds a random generator from the tower seed plus the round and puts
 * each light card into a random face-down slot of a random non-empty tableau pile. Creating and
 * dealing do nothing unless the basement storage is active, and DealComplete reports whether a
 * deal pass has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Framework.MHRandom;

namespace Jalbelio.Tower.Basement
{
    public class BasementLightCardDealer : SolitaireBoardComponent
    {
        private MHRandom random;
        private bool dealComplete;
        /// <summary>
        /// Captured once in the constructor; a null or inactive storage disables both creating and
        /// dealing.
        /// </summary>
        private BasementPlayerStorage basementStorage;

        public BasementLightCardDealer(SolitaireBoardModel board) : base(board)
        {
            dealComplete = false;
            basementStorage = BasementPlayerStorage.Instance;
        }

        public List<Card> CreateCards()
        {
            List<Card> newBeamCards = new List<Card>();

            // Any missing link gives an empty list instead of throwing.
            if (IsBasementEventActive() && myBoard != null && myBoard.managers != null && myBoard.managers.basementBoardManager != null)
            {
                BasementBoardManager basementBoardManager = myBoard.managers.basementBoardManager;
                int numberOfLightCards = basementBoardManager.GetNumberOfLightCardsToDeal();
                if (numberOfLightCards > 0)
                {
                    // Counts down, so with three cards to deal the list holds cards built with 3,
                    // 2 and 1, in that order.
                    for (; numberOfLightCards > 0; numberOfLightCards--)
                    {
                        Card lightCard = new LightCard(myBoard, numberOfLightCards);
                        newBeamCards.Add(lightCard);
                    }
                }
            }

            return newBeamCards;
        }

        public void DealCards()
        {
            if (IsBasementEventActive())
            {
                // The same tower seed and round always give the same placements; for example, seed
                // 1000 in round 3 always seeds 1003.
                InitRandom(basementStorage.towerSeed + basementStorage.round);
                DealLightCardsToPiles();
            }
        }

        private void InitRandom(int seed)
        {
            random = new MHRandom(seed);
        }

        private void DealLightCardsToPiles()
        {
            BasementBoardManager basementBoardManager = myBoard.managers.basementBoardManager;
            int numberOfLightCards = basementBoardManager.GetNumberOfLightCardsToDeal();

            if (numberOfLightCards > 0)
            {
                Jalbelio.BoardV2.BoardState boardState = myBoard.boardController.boardState;
                List<Pile> tableauPiles = boardState.GetTableauPiles();
                List<Pile> validTableauPiles = new List<Pile>();
                foreach (Pile tableauPile in tableauPiles)
                {
                    // Empty tableau piles are skipped, so every candidate pile has cards to insert
                    // among.
                    if (tableauPile.cards.Count > 0)
                    {
                        validTableauPiles.Add(tableauPile);
                    }
                }

                if (validTableauPiles.Count == 0)
                {
                    Debug.LogError("No valid piles found to deal light cards!");
                }
                else
                {
                    Pile initialPile = boardState.GetPile(Pile.Type.LightDeck, 0);
                    // The LightDeck pile must hold exactly as many cards as are to be dealt;
                    // otherwise nothing is dealt and an exception is thrown.
                    if (numberOfLightCards != initialPile.Count)
                    {
                        throw new UnityException("Not enough cards to deal! Cards to deal: " + numberOfLightCards + " cards in pile: " + initialPile.Count);
                    }

                    for (; numberOfLightCards > 0; numberOfLightCards--)
                    {
                        // A pile is drawn from the valid ones on every pass, so several light
                        // cards can land in the same pile.
                        int tableauIndex = random.Range(0, validTableauPiles.Count - 1);
                        Pile tableauPile = validTableauPiles[tableauIndex];

                        // Find down-face cards
                        int downIndex = 0;
                        // Scans from index 0 and stops at the first face-up card, so downIndex
                        // ends as the index of the last card in the leading face-down run. For
                        // example, faces Down, Down, Down, Up give 2, and it stays 0 if the first
                        // card is face up.
                        for (int cardIndex = 0; cardIndex < tableauPile.cards.Count; cardIndex++)
                        {
                            if (tableauPile.cards[cardIndex].face == Card.Face.Down)
                            {
                                downIndex = cardIndex;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Generate slot
                        int positionIndex = random.Range(0, downIndex);

                        // The slot drawn just above is bounded by 0 and downIndex, inside the
                        // face-down part of the pile. The first LightDeck card is always taken, so
                        // each pass gets a new card only because processing the deal removes it
                        // from that pile.
                        Card lightCard = initialPile.cards[0];
                        MovePayload payload = MovePayload.LightCardDeal(lightCard, 0, positionIndex, initialPile, tableauPile);
                        payload.releaseAfterProcessing = true;
                        myBoard.ProcessMovePayload(payload);
                    }
                }
            }

            // Set even when nothing was dealt or no pile was valid; it stays false only if
            // DealCards skipped the deal or an exception was thrown.
            dealComplete = true;
        }

        private bool IsBasementEventActive()
        {
            if (basementStorage != null && basementStorage.IsActive())
            {
                return true;
            }

            return false;
        }

        public bool DealComplete()
        {
            return dealComplete;
        }

        /// <summary>
        /// Resets for pooling and removes every event listener registered for this object.
        /// </summary>
        protected override void CustomRelease()
        {
            dealComplete = false;
            basementStorage = null;
            Events.EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
