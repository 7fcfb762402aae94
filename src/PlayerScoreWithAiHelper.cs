/*
 * Scores a player's card moves whenever cards reach a destination pile. A move out of a foundation
 * lowers the sent-card count and a move into one raises it. Before the game starts, or when there
 * is no bonus manager, the card is recorded with zero points; otherwise its first arrival earns
 * base points plus a possible first-scorer bonus. When the sent count equals the deck's item
 * count, a one-time bonus is added.
 */
using AlraVex;
public class PlayerScoreWithAiHelper : PlayerScore
{
    private bool allCardsBonusGiven;

    public PlayerScoreWithAiHelper(Player player, BonusManager bonusManager = null) : base(player, bonusManager)
    {
    }

    public override void AtAfterCardReachedDestination(BoardChannel.AfterCardsReachedDestination e)
    {
        long playerScore = 0;
        long newPlayerScore = 0;
        long scoreForPlay = 0;
        // Only the count is undone here; the card's trackPoints entry remains, so sending it back
        // scores nothing.
        if (e.GetOriginalFrom().pileType == CardPileType.Foundation)
        {
            player.gameData.CardsSent--;
        }
        if (e.pileTo.pileType == CardPileType.Foundation)
        {
            player.gameData.CardsSent++;
            if (!gameStarted || bonusManager == null)
            {
                // Recording zero means this card will never score later, because the ContainsKey
                // check below then skips it.
                if (!player.gameData.trackPoints.ContainsKey(e.cards[0]))
                    player.gameData.trackPoints.Add(e.cards[0], scoreForPlay);
                player.gameData.CardsSentByAiHelper++;
                return;
            }
            if (!player.gameData.trackPoints.ContainsKey(e.cards[0]))
            {
                scoreForPlay += PlayerScore.BASE_POINTS;
                // XOR with true inverts the call's result, so the bonus applies when the call
                // returns false.
                bool hasOpponentScoredFirst = bonusManager.HasOpponentScoredFirst(e.cards[0], player) ^ true;
                if (hasOpponentScoredFirst)
                {
                    scoreForPlay += PlayerScore.SCORE_FIRST_BONUS;
                    player.gameData.CardsSentFirst++;
                    playerBoard.myBus.Publish(new BoardChannel.AtCardSendFirst(e.cards[0]));
                }
                playerScore = player.gameData.GetPlayerScore();
                newPlayerScore = playerScore + scoreForPlay;
                player.gameData.SetPlayerScore(newPlayerScore);
                player.gameData.trackPoints.Add(e.cards[0], scoreForPlay);
                playerBoard.myBus.Publish(new BoardChannel.ScoreUpdateEvent(newPlayerScore, playerScore, player, e.cards, false));
            }
        }
        // The flag limits this bonus to once per instance.
        if (!allCardsBonusGiven && player.gameData.CardsSent == player.gameData.board.deckModel.GetItemsCount())
        {
            allCardsBonusGiven = true;
            Logger.Info("ScoreManager - player sent all the cards to foundation bonus");
            playerScore = player.gameData.GetPlayerScore();
            newPlayerScore = playerScore + PlayerScore.ROUND_WIN_4K_BONUS;
            player.gameData.SetPlayerScore(newPlayerScore);
            playerBoard.myBus.Publish(new BoardChannel.ScoreUpdateEvent(newPlayerScore, playerScore, player, e.cards, true));
            player.gameData.KingsBonus += PlayerScore.ROUND_WIN_4K_BONUS;
            // Both players get the bonus, but only the first to finish publishes
            // PlayerSentAllCards.
            if (bonusManager.DidOtherPlayerSendAllCards(player))
            {
                return;
            }
            playerBoard.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
        }
    }
}
