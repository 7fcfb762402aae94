using System.Collections.Generic;

namespace AlraVex
{
    // PlayerAutoController is a class that provides the functionality for a Player to 'play' the game. It
    // responds to PLAY, STOP and PAUSE commands that define the behavior of the controller.
    // When the controller is in PLAY state, it can MOVE CARDS, DRAW CARD, UPDATE the pile that the card should be
    // moved to and others. PlayerAutoControllerBoardV2.Instance represents a class that extends PlayerAutoController that is used
    // for card battles.
    public interface IPlayerAutoController
    {
        void Enable();

        void Disable();

        void Start();

        void Stop();

        Player GetPlayer();

        int GetCardsSentToFoundation();

        int GetMagicUsed();

        void MoveCards(List<Card> cards, CardPileModel fromPile, CardPileModel toPile, System.Action callback = null);

        /// <summary>
        /// Same as the overload above, plus the index of the destination pile.
        /// </summary>
        void MoveCards(int toPileIndex, List<Card> cards, CardPileModel fromPile, CardPileModel toPile, System.Action callback = null);

        void SetStuck(bool newStuckValue, System.Action callback = null);

        /// <summary>
        /// forceReset defaults to false.
        /// </summary>
        void ResetDeck(bool forceReset = false, System.Action callback = null);

        /// <summary>
        /// chance is an int, and the callback gets a bool result.
        /// </summary>
        void UseMagicAtChance(int chance, System.Action<bool> callback = null);

        void DrawCard(System.Action callback = null);

        /// <summary>
        /// Holds the move numbers recorded through AddMagicUsedAtMove.
        /// </summary>
        List<int> GetMoveMagicUsage();

        void AddMagicUsedAtMove(int moveNumber);
    }

    /// <summary>
    /// Adds Pause and Resume to Start and Stop. Its states are listed in
    /// PlayerAutoControllerStrategyState.
    /// </summary>
    public interface IPlayerAutoControllerStrategy
    {
        void Start();

        void Stop();

        void Pause();

        void Resume();
    }
}
