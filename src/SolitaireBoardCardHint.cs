/*
 * Shows pooled hint markers on piles for players early in their play history. The global StartGame
 * event supplies the board bus. Hints are added after failed moves (using the destination pile's
 * top card), failed touches on a tableau's top card, and discards on a foundation. Hint events,
 * successful moves and touches, and cards arriving at a pile remove them. Hints are keyed by pile
 * and queued, so the oldest is evicted past maxNumberOfCardHintsOnBoard. Finish runs on
 * BeforeStopGame or destroy; it unsubscribes and releases every hint.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

public class SolitaireBoardCardHint : LanmeLia
{
    private const string TAG = "SolitaireBoardHint";
    /// <summary>
    /// Static, so the hint pool is warmed with 10 objects once for all instances.
    /// </summary>
    private static bool hasPool = false;
    private SolitaireBoardKlondikeVM boardViewModel;

    /// <summary>
    /// Every hint is added to both activeHints and cardQueue, and RemoveCardHintFromPile takes it
    /// out of both, so the two hold the same piles.
    /// </summary>
    protected Dictionary<CardPileModel, CardHintViewModel> activeHints = new Dictionary<CardPileModel, CardHintViewModel>();
    protected LinkedQueue<CardPileModel> cardQueue = new LinkedQueue<CardPileModel>();
    private StatsManager statsManager;

    /////////////////////////////////////////////////////////////////////
    /// PUBLIC
    /////////////////////////////////////////////////////////////////////

    public int numberOfGamesCardHintActive = 3;
    /// <summary>
    /// With a value of 2, adding a hint on a third pile removes the hint on the pile queued first.
    /// </summary>
    public int maxNumberOfCardHintsOnBoard = 2;
    /// <summary>
    /// Seconds of display after which another add on the same pile removes the hint instead of
    /// keeping it.
    /// </summary>
    public float timeForCardHintToBeRemoved = 2f;

    protected GameObject hintPrefab
    {
        get
        {
            return Jalbelio.TelvoZo.ResourceLoader.LoadPrefab("Card", "CardHint");
        }
    }
    protected IEventBus userBoardBus;
    private CardHintMHModule module;
    /// <summary>
    /// This is the only place module is set, so hints can be added only after this runs. The board
    /// handlers also return early until this has set boardViewModel.
    /// </summary>
    public void AttachBoardModel(SolitaireBoardKlondikeVM boardViewModel)
    {
        this.boardViewModel = boardViewModel;
        module = LanmeLia.GetMHModule<CardHintMHModule>();
    }

    /////////////////////////////////////////////////////////////////////
    /// BASE
    /////////////////////////////////////////////////////////////////////

    private void Start()
    {
        base.Start();

        AddListeners();
        InitPool();
    }

    private void InitPool()
    {
        if (hasPool)
        {
            return;
        }

        PoolManager.WarmPool(hintPrefab, 10);

        hasPool = true;
    }

    private void OnDestroy()
    {
        Finish();
    }

    void AddListeners()
    {
        // statsManager is set in this callback, so the check below sees it only if the callback
        // already ran inside AddListener. Otherwise no game listeners are added and no hints
        // appear.
        eventBus.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, (e) =>
        {
            statsManager = e.instance;
        });
        // The limit is inclusive: with 3, players with 0 to 3 played games get hints.
        if (statsManager != null && statsManager.GetNumPlayedGames() <= numberOfGamesCardHintActive)
        {
            eventBus.AddListener<GameChannel.StartGame>(this, AtGameStart);
            eventBus.AddListener<GameChannel.BeforeStopGame>(this, Finish);
        }
    }

    private void AtGameStart(GameChannel.StartGame e)
    {
        userBoardBus = e.boardBus;
        userBoardBus.AddListener<SolitaireBoardCardHintChannel.AddCardHint>(this, AtAddHint);
        userBoardBus.AddListener<SolitaireBoardCardHintChannel.RemoveCardHint>(this, AtRemoveHint);
        userBoardBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
        userBoardBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCardsFromPileToPileWithAnimation);
        userBoardBus.AddListener<BoardChannel.MoveCardFromPileToPileFailed>(this, AtMovedCardFromPileToPileFailed);
        userBoardBus.AddListener<BoardChannel.TouchCardFailed>(this, AtTouchCardFailed);
        userBoardBus.AddListener<BoardChannel.TouchCardSucceded>(this, AtTouchCardSucceded);
        userBoardBus.AddListener<BoardChannel.TouchCardDiscarded>(this, AtTouchCardDiscarded);
        userBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AfterCardsReachedDestination);
    }

    private void AddHintObject(CardPileModel pile, CardHint card, Transform target)
    {
        // Hint types switched off in CardHintMHModule are dropped before anything is spawned.
        if (!CardHintActiveInModule(card))
        {
            return;
        }
        if (!DoesPileHaveHintCards(pile))
        {
            GameObject hintObject = PoolManager.SpawnObject(hintPrefab);
            if (hintObject == null)
            {
                Log(TAG, "Could not create card hint!");
                return;
            }
            hintObject.SetActive(true);
            hintObject.transform.SetParent(this.transform);
            hintObject.ResetLocalPositionScaleRotation();
            CardHintViewModel cardHintScript = hintObject.GetComponent<CardHintViewModel>();
            cardHintScript.SetCardHint(card);
            activeHints.Add(pile, cardHintScript);
            cardHintScript.Show(pile, card, target, this);

            // Example with a cap of 2: piles A and B already have hints and C is added. The queue
            // then holds A, B, C, and a count of 3 exceeds 2, so A is dequeued and its hint
            // removed.
            cardQueue.Enqueue(pile);
            if (cardQueue.Count > maxNumberOfCardHintsOnBoard)
            {
                CardPileModel removedPile = cardQueue.Dequeue();
                RemoveCardHintFromPile(removedPile);
            }
        }
        else
        {
            CardHintViewModel cardHintScript = activeHints[pile];
            // A repeat add does not refresh the hint. Once the hint has been visible longer than
            // timeForCardHintToBeRemoved it is removed; otherwise nothing changes.
            if (cardHintScript.GetViewTimeElapsed() > timeForCardHintToBeRemoved)
            {
                RemoveCardHintFromPile(pile);
            }
        }
    }

    private bool CardHintActiveInModule(CardHint hint)
    {
        // Kings read empty_plie_hint_active. Other cards read foundation_hint_active when
        // fromFoundation is false and regular_card_hint_active when it is true.
        if (hint.Value == CardValue.KING)
        {
            return module.empty_plie_hint_active.AsBool;
        }
        else
        {
            if (hint.fromFoundation == false)
            {
                return module.foundation_hint_active.AsBool;
            }
            else
            {
                return module.regular_card_hint_active.AsBool;
            }
        }
    }

    /// <summary>
    /// Null piles and piles without a hint return silently, so handlers can call this for any pile.
    /// removedFromExpiredTime is only passed on to the view's Hide.
    /// </summary>
    public void RemoveCardHintFromPile(CardPileModel pile, bool removedFromExpiredTime = false)
    {
        if (!DoesPileHaveHintCards(pile))
        {
            return;
        }

        activeHints[pile].Hide(removedFromExpiredTime);
        activeHints.Remove(pile);
        cardQueue.Remove(pile);
    }

    private bool DoesPileHaveHintCards(CardPileModel pile)
    {
        if (pile != null && activeHints.ContainsKey(pile))
        {
            return true;
        }
        return false;
    }

    /////////////////////////////////////////////////////////////////////
    /// HANDLERS
    /////////////////////////////////////////////////////////////////////

    private void AtRemoveHint(SolitaireBoardCardHintChannel.RemoveCardHint e)
    {
        RemoveCardHintFromPile(e.pile);
    }

    private void AtAddHint(SolitaireBoardCardHintChannel.AddCardHint e)
    {
        AddHintObject(e.pile, e.cardHint, e.target);
    }

    private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile e)
    {
        // A move clears the hints on both the source and destination piles; the animated variant
        // below does the same.
        RemoveCardHintFromPile(e.fromPile);
        RemoveCardHintFromPile(e.toPile);
    }

    private void AtMoveCardsFromPileToPileWithAnimation(BoardChannel.MoveCardsFromPileToPileWithAnimation e)
    {
        RemoveCardHintFromPile(e.fromPile);
        RemoveCardHintFromPile(e.toPile);
    }

    private void AtMovedCardFromPileToPileFailed(BoardChannel.MoveCardFromPileToPileFailed e)
    {
        if(boardViewModel == null)
        {
            return;
        }

        // After a failed move, only the destination pile's top card is considered for a hint.
        CardPileModel tableauPile = e.toPile;
        if (tableauPile != null && tableauPile.cards.Count > 0)
        {
            Card lastCard = tableauPile.cards[tableauPile.cards.Count - 1];
            CardHint hint = boardViewModel.getModel().cardRules.GetCardHintForCard(lastCard, tableauPile);
            // Hints with a Value of 0 are not shown.
            if (hint.Value != 0)
            {
                AddHintObject(tableauPile, hint, boardViewModel.cardModelToViewModel[lastCard].transform);
            }
        }
    }

    private void AtTouchCardFailed(BoardChannel.TouchCardFailed e)
    {
        if (boardViewModel == null)
        {
            return;
        }

        Card card = e.cardViewModel.GetCard();
        CardPileModel tableauPile = boardViewModel.getModel().GetTableauPileForCard(card);
        // The touched card must be the top card of its tableau pile; touches on buried cards add
        // no hint.
        if (tableauPile != null && tableauPile.GetLastCard() != null && tableauPile.GetLastCard() == card)
        {
            CardHint hint = boardViewModel.getModel().cardRules.GetCardHintForCard(card, tableauPile);
            if (hint.Value != 0)
            {
                AddHintObject(tableauPile, hint, boardViewModel.cardModelToViewModel[card].transform);
            }
        }

    }

    private void AtTouchCardSucceded(BoardChannel.TouchCardSucceded e)
    {
        if (boardViewModel == null)
        {
            return;
        }

        Card card = e.cardViewModel.GetCard();
        CardPileModel tableauPile = boardViewModel.getModel().GetTableauPileForCard(card);
        if (tableauPile != null)
        {
            RemoveCardHintFromPile(tableauPile);
        }

    }

    private void AtTouchCardDiscarded(BoardChannel.TouchCardDiscarded e)
    {
        if (boardViewModel == null)
        {
            return;
        }

        Card card = e.touchedCard.GetCard();
        CardPileModel pile = boardViewModel.getModel().GetPileForCard(card);
        if (pile != null)
        {
            // Only discards onto foundation piles add a hint. Unlike the failure handlers, this
            // path does not skip a Value of 0.
            if (pile.pileType == CardPileType.Foundation)
            {
                CardHint hint = boardViewModel.getModel().cardRules.GetCardHintForCard(card, pile);
                AddHintObject(pile, hint, boardViewModel.cardModelToViewModel[card].transform);
            }
        }
    }

    private void AfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
    {
        RemoveCardHintFromPile(e.pileTo);
    }

    /////////////////////////////////////////////////////////////////////
    /// HELPERS
    /////////////////////////////////////////////////////////////////////

    private void Finish(GameChannel.BeforeStopGame e)
    {
        Finish();
    }

    private void Finish()
    {
        // Removing the global listeners also drops StartGame, so after a BeforeStopGame this
        // component reacts to no later games.
        eventBus.RemoveAllListeners(this);
        cardQueue.Clear();

        if (userBoardBus != null)
        {
            userBoardBus.RemoveAllListeners(this);
        }

        // Hints go straight back to the pool through ReleaseObject rather than Hide. The
        // dictionary is then cleared to match the emptied queue.
        foreach (KeyValuePair<CardPileModel, CardHintViewModel> entry in activeHints)
        {
            entry.Value.ReleaseObject();
        }
        activeHints.Clear();
    }
}
