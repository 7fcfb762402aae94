/*
 * Scores one player's cards as they land on foundation piles and takes the points back when a card
 * leaves a foundation. The constructor zeroes the score and counters in the player's game data and
 * subscribes to the board bus and the global EventBus. StartGame enables scoring; StopGame
 * disables it and unsubscribes. Each scored card's points are stored in gameData.trackPoints so an
 * undo subtracts the exact amount, and every score change is published as a ScoreUpdateEvent on
 * the board bus. A BonusManager, passed in or set later, decides the first-sent bonus and whether
 * the opponent has also sent all cards.
 */
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Utils;
using AlraVex;

public class PlayerScore : BelriLin, IPlayerScore 
{
	protected static int BASE_POINTS = 1; // each card sent to the foundation pile
	protected static int SCORE_FIRST_BONUS = 1; // if card wasn't sent yet to its foundation by the other player
	protected static int ROUND_WIN_4K_BONUS = 50; // when player sends all the cards in the deck
	
	protected SolitaireBoardModel playerBoard;
	protected Player player;
	/// <summary>
	/// While this is null, foundation moves are counted but earn no points.
	/// </summary>
	protected BonusManager bonusManager;

	/// <summary>
	/// Set by the StartGame event or SetGameStarted, cleared by StopGame.
	/// </summary>
	protected bool gameStarted;

	public PlayerScore(Player player, BonusManager bonusManager = null)
	{
		this.playerBoard = player.gameData.board;
		this.player = player;
		this.bonusManager = bonusManager;

		player.gameData.SetPlayerScore(0);
		player.gameData.CardsSent = 0;
		player.gameData.CardsSentFirst = 0;
		player.gameData.KingsBonus = 0;

		AttachListeners();
	}

	public void SetBonusManager(BonusManager bonusManager)
	{
		this.bonusManager = bonusManager;
	}

	private void AttachListeners()
	{
		playerBoard.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardReachedDestination);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);		
	}

	private void RemoveListeners()
	{
		// The board and player references are cleared only once; a second call goes straight to
		// the global bus.
		if(playerBoard != null)
		{
			playerBoard.myBus.RemoveAllListeners(this);
			playerBoard = null;
			player = null;
		}

		Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
	}

	public virtual void AtAfterCardReachedDestination(BoardChannel.AfterCardsReachedDestination e)
	{
		long playerOldScore;
		long playerNewScore = 0;

		//UNDO ACTION
		if(e.pileFrom.pileType == CardPileType.Foundation)
		{
			// A move out of a foundation is refunded before the destination check, so a move from
			// one foundation to another refunds the first card and then scores it again.
			Card undidCard = e.cards[0];  
			Logger.Info("ScoreManager - undo action from foundation event happened on card " + undidCard);
			SubstractPointsOnUndoAction(undidCard);
		}

		if(e.pileTo.pileType != CardPileType.Foundation)
		{
			return;
		}

		// A card that already has a trackPoints entry is ignored, so one card is never scored
		// twice.
		if(player.gameData.trackPoints.ContainsKey(e.cards[0]))
		{
			Logger.Error("trackPoints already contains this card " + player.isLocalPlayer + " " + player.gameData.trackPoints.Keys.Count);
			return;
		}
		
		player.gameData.CardsSent++;

		// Such moves count toward CardsSent and CardsSentByAiHelper but get no trackPoints entry,
		// so a later undo of that card finds nothing to refund.
		if(!gameStarted || bonusManager == null) // on recovery bonusManager is set later
		{
			player.gameData.CardsSentByAiHelper++;
			return;
		}
		
		// A card earns 1 point, or 2 with the first-sent bonus; e.g. a score of 10 with the
		// opponent not first on this card gives 10 + 2 = 12.
		playerNewScore += BASE_POINTS;

		bool cardWasntSentFirstByEnemy = !bonusManager.HasOpponentScoredFirst(e.cards[0], player);
		if(cardWasntSentFirstByEnemy)
		{
			playerNewScore += SCORE_FIRST_BONUS;
			player.gameData.CardsSentFirst++;

			playerBoard.myBus.Publish(new BoardChannel.AtCardSendFirst(e.cards[0]));
		}

		playerOldScore = player.gameData.GetPlayerScore();
		
		long totalScore = playerOldScore + playerNewScore;

		player.gameData.SetPlayerScore(totalScore);
		
		if(player.gameData.trackPoints.ContainsKey(e.cards[0]))
		{
			UnityEngine.Debug.LogError("trackPoints already contains this card " + player.isLocalPlayer + " " + e.cards[0].ToString() + " " + e.moveCardSource.ToString());
		}
		else
		{
			// This stored amount is exactly what SubstractPointsOnUndoAction subtracts when the
			// card is undone.
			player.gameData.trackPoints.Add(e.cards[0], playerNewScore);
		}

		// The last argument is false for a plain card score and true for the all-cards bonus
		// update below.
		playerBoard.myBus.Publish(new BoardChannel.ScoreUpdateEvent(totalScore, playerOldScore, player, e.cards, false));
		
		// The all-cards bonus compares the running CardsSent with the deck size; an undo that
		// lowers CardsSent takes the bonus back, so it can be earned again.
		bool localPlayerHasSentAllCards = player.gameData.CardsSent == player.gameData.board.deckModel.GetItemsCount();
		
		// E.g. a score of 12 on the card that makes CardsSent equal the deck count becomes 62,
		// published as a second update from 12 to 62.
		if(localPlayerHasSentAllCards)
		{
			Logger.Info("ScoreManager - player sent all the cards to foundation bonus");
			playerOldScore = totalScore;
			
			totalScore += ROUND_WIN_4K_BONUS;
			
			player.gameData.SetPlayerScore(totalScore);
			
			playerBoard.myBus.Publish(new BoardChannel.ScoreUpdateEvent(totalScore, playerOldScore, player, e.cards, true));
			
			player.gameData.KingsBonus += ROUND_WIN_4K_BONUS;
			bool opponentPlayerHasNotSentAllCards = !bonusManager.DidOtherPlayerSendAllCards(player);
			// PlayerSentAllCards is published only when the opponent has not already sent all its
			// cards.
			if(opponentPlayerHasNotSentAllCards)
			{
				playerBoard.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
			}
		}
	}

	/// <summary>
	/// Subtracts whatever the card earned, and the all-cards bonus when every card was sent; a card
	/// missing from trackPoints changes nothing.
	/// </summary>
	private void SubstractPointsOnUndoAction(Card undidCard) 
	{
		foreach (var item in player.gameData.trackPoints) 
		{
			if(item.Key == undidCard)
			{
				long oldScore = player.gameData.GetPlayerScore();
				// This is checked before CardsSent is decremented below. E.g. a score of 62, a
				// card tracked at 2 and KingsBonus 50 give 62 - 2 - 50 = 10 and KingsBonus 0;
				// decrementing first would miss the bonus.
				int allCardsBonus = (player.gameData.CardsSent == player.gameData.board.deckModel.GetItemsCount() && player.gameData.KingsBonus >= ROUND_WIN_4K_BONUS) ? ROUND_WIN_4K_BONUS : 0;
				player.gameData.KingsBonus -= allCardsBonus;
				long newScore = oldScore - item.Value - allCardsBonus;
				player.gameData.SetPlayerScore(newScore);

				playerBoard.myBus.Publish(new BoardChannel.ScoreUpdateEvent(newScore, oldScore, player, new List<Card>(){undidCard}, false));

				Logger.Info("ScoreManager - " + player.GetFirstName() + "performed undo - substracted " + item.Value + "points");

				player.gameData.CardsSent --;
				// A tracked value above BASE_POINTS means the first-sent bonus was included, so
				// the first-sent count is rolled back as well.
				if(item.Value > BASE_POINTS)
					player.gameData.CardsSentFirst--;

				((ICollection<KeyValuePair<Card, long>>)player.gameData.trackPoints).Remove(item);
				// Removing through the pair collection drops the entry only when both card and
				// value match. Leaving the loop at once is required because the dictionary must
				// not change while foreach is still enumerating it.
				break;
			}
		}
	}

	/// <summary>
	/// Lets scoring be switched on or off without a StartGame or StopGame event.
	/// </summary>
	public void SetGameStarted(bool gameStarted)
	{
		this.gameStarted = gameStarted;
	}

	private void AtStartGame(GameChannel.StartGame e)
	{
		gameStarted = true;
	}

	private void AtPauseGame(GameChannel.PauseGame e)
	{

	}

	private void AtResumeGame(GameChannel.ResumeGame e)
	{
	}

	private void AtStopGame(GameChannel.StopGame e)
	{
		gameStarted = false;
		RemoveListeners();
	}
}
