/*
 * Shows the cards the magic manager offers as face-up choices, lets the player pick one, then uses
 * magic on that card and closes the modal. On attach it stores the board and magic manager,
 * registers listeners, disables the card buttons and spawns pooled card views into the slots in a
 * random order. On show it dims the tower and locks board inputs; once the cards have animated in,
 * the buttons become clickable after a short delay. A pick records the slot index and plays the
 * out animations. Finish unlocks the inputs, optionally applies the magic and publishes selection
 * stats, and releases the views. The shuffled magicCards list is indexed by slot, so slots,
 * buttons, glows and animation cards must all share the same order.
 */
using DG.Tweening;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Magic;
using Jalbelio.DashboardEvents;
using System.Linq;
using Jalbelio.Modals;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Jalbelio.BoardV2.Magic.MagicManagerAndEventsBoardV2;
using static Jalbelio.Events.DebugChannel;

/// <summary>
/// Handles the logic & game-data for the Detective Magic modal
/// </summary>
public class DetectiveMagicModal : Jalbelio.Base.LanmeLia, IModalEventListener
{
    //UI
    public GameObject cardPrefab;
    public GameObject ribbon;

    public GameObject cardNewParent;
    /// <summary>
    /// Containers beyond the number of cards are hidden in AddCardsIntoSlots.
    /// </summary>
    public List<GameObject> cardContainers;
    /// <summary>
    /// Slot i receives the view for magicCards[i], so there must be at least as many slots as
    /// cards; RecycleCardViews empties these slots again.
    /// </summary>
    public List<GameObject> cardSlots;
    public List<GameObject> animationCards;
    public List<Image> cardsGlow;
    public List<Button> cardsButton;

    /// <summary>
    /// Index into magicCards, cardsGlow and animationCards; DoSelectionAction sets it and Finish
    /// reads it, so it stays 0 if Finish(true) runs without a selection.
    /// </summary>
    private int selectedIdex = 0;

    //Data
    private SolitaireBoardModel myBoard;
    private ModalViewModel myModalView;
    private MagicManagerAndEventsBoardV2 magicManager;
    private List<DetectiveMagicCard> magicCards;
    private DashboardEventsManager dashboardEventsManager;

    /// <summary>
    /// A representation of a card with points attached compared to other cards to see which is the best card
    /// </summary>
    private class DetectiveMagicCard
    {
        /// <summary>
        /// AddCardsIntoSlots marks the first two dictionary entries as DefaultMagicCard and every
        /// later entry as CardByAlgorithm.
        /// </summary>
        public enum CardType
        {
            DefaultMagicCard = 0,
            CardByAlgorithm
        }

        public Card card;
        /// <summary>
        /// Score taken from the dictionary value; a higher score gives a better (lower) rank in
        /// GetRankForCard.
        /// </summary>
        public int points;

        //What's the rank in min/max list to give feedback to the player
        public int rank;
        public CardType type;

        public DetectiveMagicCard(Card card, int points, int rank, CardType type)
        {
            this.card = card;
            this.points = points;
            this.rank = rank;
            this.type = type;
        }
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
        // Board and magic manager must be set before AddCardsIntoSlots, which reads magicManager.
        myBoard = GameKlondikeBase.Instance.GetUserBoard();
        magicManager = (MagicManagerAndEventsBoardV2)myBoard.managers.magicManager;

        // A debug close event ends the modal through Finish(false), without any magic.
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.DebugChannel.CloseDetectiveMagicModal>(this, AtCloseDetectiveMagicModal);

        //get manager
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this,
            (ev) => { dashboardEventsManager = ev.instance; });

        // Buttons stay off until CardsInAnimationComplete turns them on, so no card can be picked
        // while views are being placed or animated in.
        SetCardButtons(false);
        AddCardsIntoSlots();
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        // Locks board inputs for as long as the modal is open; Finish passes false to undo this.
        SetTowerUIDisabled(true);
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { }

    public void AtModalHide(ModalChannel.AtModalHide e) { }

    public void AtModalDetach(ModalChannel.AtModalDetach e) { }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {

    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {

    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
        AnimateInCards();
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }

    private void AddCardsIntoSlots()
    {
        // Maps each candidate card to its points.
        var rawCards = magicManager.GetCardsForMagic();

        // With no candidates the modal closes at once through Finish(false), so no card views are
        // spawned.
        if (rawCards == null || rawCards.Count == 0)
        {
            Debug.LogError("No cards for magic during Detective Magic event!");
            Finish(false);
            return;
        }

        magicCards = new List<DetectiveMagicCard>();
        // With three entries, entries 0 and 1 become DefaultMagicCard and entry 2 becomes
        // CardByAlgorithm, each given its points and its rank among all entries.
        for (var i = 0; i < rawCards.Keys.Count; i++)
        {
            if (i < 2)
            {
                magicCards.Add(new DetectiveMagicCard(rawCards.Keys.ElementAt(i), rawCards[rawCards.Keys.ElementAt(i)], GetRankForCard(rawCards.Keys.ElementAt(i), rawCards), DetectiveMagicCard.CardType.DefaultMagicCard));
            }
            else
            {
                magicCards.Add(new DetectiveMagicCard(rawCards.Keys.ElementAt(i), rawCards[rawCards.Keys.ElementAt(i)], GetRankForCard(rawCards.Keys.ElementAt(i), rawCards), DetectiveMagicCard.CardType.CardByAlgorithm));
            }
        }

        //Order cards randomly
        magicCards = magicCards.OrderBy(x => Random.value).ToList();

        if (cardContainers.Count > magicCards.Count)
        {
            // Example: 3 containers and 2 cards gives i = 1 only, hiding the container at index 2.
            for (var i = cardContainers.Count - magicCards.Count; i > 0; i--)
            {
                cardContainers[cardContainers.Count - i].SetActive(false);
            }
        }

        for (var i = 0; i < magicCards.Count; i++)
        {
            var cardGO = PoolManager.SpawnObject(cardPrefab);
            var cardView = cardGO.GetComponent<CardView>();
            // The view is given a clone with its face set Up, so the choice is shown open
            // regardless of the card's face on the board.
            var clone = magicCards[i].card.Clone();
            clone.face = Card.Face.Up;

            cardView.AttachCard(clone);

            cardView.transform.SetParent(cardSlots[i].transform);
            // Pooled objects may keep an old transform, so position, scale and rotation are reset
            // after parenting.
            GameObjectHelper.ResetLocalPositionScaleRotation(cardGO);
            GameObjectHelper.ResetAnchoredPositionIfStretched(cardGO);
        }
    }

    private void RecycleCardViews()
    {
        foreach (var slots in cardSlots)
        {
            // Only the first CardView found under each slot is released to the pool.
            var view = slots.GetComponentInChildren<CardView>();
            if (view != null)
            {
                PoolManager.ReleaseObject(view.gameObject);
            }
        }
    }

    private void AnimateInCards()
    {
        AnimationHelper.StartAllAnimationsInChildren(gameObject, "CARDS_IN_ANIMATION");
    }

    private void AnimateOutCards()
    {
        AnimationHelper.StartAllAnimationsInChildren(gameObject, "CARDS_OUT_ANIMATION");
    }
   
    private DetectiveMagicEventManager GetDetectiveMagicManager()
    {
        // Looks up the event manager registered under "magic_discover" and casts it; null means
        // that event has no manager.
        var manager = dashboardEventsManager.GetEventInternalManager("magic_discover");
        if (manager != null)
        {
            return (DetectiveMagicEventManager)manager;
        }
        return null;
    }

    public void SetTowerUIDisabled(bool disable)
    {
        var detectiveMagicManager = GetDetectiveMagicManager();

        // Toggles the tower overlay, tinted black with alpha 160 of 255.
        Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.DashboardEvents.DashboardEventsChannel.SetTowerOverlayForEvent(disable, true, new Color32(0, 0, 0, 160)));

        if (disable)
        {          
            // While the event's first-time flow is not complete, only Magic is locked, owned by
            // the event manager; otherwise Magic, Undo, Reshuffle, NewGame and Menu are locked,
            // owned by this modal.
            if (detectiveMagicManager != null && !detectiveMagicManager.IsFTUEComplete())
            {
                myBoard.managers.inputBlocker.LockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Magic, detectiveMagicManager);
            }
            else
            {
                myBoard.managers.inputBlocker.LockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Magic, this);
                myBoard.managers.inputBlocker.LockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Undo, this);
                myBoard.managers.inputBlocker.LockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Reshuffle, this);
                myBoard.managers.inputBlocker.LockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.NewGame, this);
                myBoard.managers.inputBlocker.LockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Menu, this);
            }

        }
        else
        {
            // Picks the owner with the same first-time-flow test as the lock branch and unlocks
            // all five components with it.
            object lockObject = null;
            if (detectiveMagicManager != null && !detectiveMagicManager.IsFTUEComplete())
            {                
                lockObject = detectiveMagicManager;
            }
            else
            {
                lockObject = this;
            }

            myBoard.managers.inputBlocker.UnlockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Magic, lockObject);
            myBoard.managers.inputBlocker.UnlockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Undo, lockObject);
            myBoard.managers.inputBlocker.UnlockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Reshuffle, lockObject);
            myBoard.managers.inputBlocker.UnlockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.NewGame, lockObject);
            myBoard.managers.inputBlocker.UnlockItem(Jalbelio.BoardV2.InputBlocker.BlockedComponent.Menu, lockObject);
        }
    }


    /// <summary>
    /// After cards are animated in, set a small delay for input.
    /// Start glow animation.
    /// </summary>
    public void CardsInAnimationComplete()
    {
        var sequence = DOTween.Sequence();
        // Input opens 0.4 s after the cards land, while the glow pulse starts at once.
        sequence.AppendInterval(0.4f);
        sequence.AppendCallback(() => {
            SetCardButtons(true);
        });

        sequence.Play();

        AnimationHelper.StartAllAnimationsInChildren(gameObject, "CARDS_GLOW_PULSE");
    }


    public void CardsOutAnimationComplete()
    {
    }

    /// <summary>
    /// Select cards
    /// </summary>
    public void Card_0_Selected()
    {
        DoSelectionAction(0);
    }

    public void Card_1_Selected()
    {
        // Each handler passes its fixed slot index, which must match the position of its button,
        // glow and animation card.
        DoSelectionAction(1);
    }

    public void Card_2_Selected()
    {
        DoSelectionAction(2);
    }

    /// <summary>
    /// The animation of the card is all done, recycle the cards and let the magic happen
    /// </summary>
    public void SelectedCardFadeOutComplete()
    {
        Finish(true);
    }

    /// <summary>
    /// Set some stuff, set what card is selected and start animating the cards out
    /// </summary>
    /// <param name="index"></param>
    private void DoSelectionAction(int index)
    {
        selectedIdex = index;
        ribbon.SetActive(false);

        SetCardButtons(false);        
        // Stops running tweens, including the glow pulse, before the glow alphas are set by hand.
        AnimationHelper.StopDOTweenAnimationsInChildren(gameObject, true, true);

        for (var i = 0; i < cardsGlow.Count; i++)
        {
            // The chosen glow gets a nonzero alpha and every other glow alpha 0, so only the
            // picked card stays lit.
            if (i == index)
            {
                cardsGlow[i].color = new Color(cardsGlow[i].color.r, cardsGlow[i].color.g, cardsGlow[i].color.b, 255);
            }
            else
            {
                cardsGlow[i].color = new Color(cardsGlow[i].color.r, cardsGlow[i].color.g, cardsGlow[i].color.b, 0);
            }
        }

        // Moves the chosen card's parent under cardNewParent, out of its container, before the
        // containers animate out; its own tween then plays.
        animationCards[index].transform.parent.SetParent(cardNewParent.transform);

        var animation = animationCards[index].GetComponent<DOTweenAnimation>();
        animation.tween.Play();

        AnimateOutCards();

        AnimationHelper.StartAllAnimationsInChildren(gameObject, "SELECTED_CARD_FADE_OUT");
    }

    private void SetCardButtons(bool interactable)
    {
        foreach (var button in cardsButton)
        {
            button.interactable = interactable;
        }
    }

    /// <summary>
    /// GM event for closing the modal
    /// </summary>
    /// <param name="e"></param>
    private void AtCloseDetectiveMagicModal(Jalbelio.Events.DebugChannel.CloseDetectiveMagicModal e)
    {
        Finish(false);
    }

    /// <summary>
    /// Returns the rank of the first card chosen by the algorithm
    /// Fallback: returns 3 when there are fewer than 3 cards
    /// </summary>
    /// <returns></returns>
    private int GetUsefulRank()
    {
        // With three or more cards and no algorithm card in the list, the result stays 0.
        int returnValue = 0;

        // With fewer than 3 cards there is no algorithm card, since only entries past the first
        // two get that type, so 3 is returned.
        if (magicCards.Count < 3)
        {
            returnValue = 3;
        }
        else
        {
            // Takes the first algorithm card in the shuffled order, not in dictionary order.
            var usefulCards = magicCards.Where(cardToCheck => cardToCheck.type == DetectiveMagicCard.CardType.CardByAlgorithm).ToList();

            if (usefulCards != null && usefulCards.Count > 0)
            {
                var card = usefulCards[0];

                if (card != null)
                {
                    returnValue = card.rank;
                }
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Returns the rank of the given card
    /// If something fails, it returns 0 which means: card is either not found OR something went wrong
    /// </summary>
    /// <param name="selectedCard"></param>
    /// <param name="rawCards"></param>
    /// <returns></returns>
    private int GetRankForCard(Card selectedCard, Dictionary<Card, int> rawCards)
    {
        var rank = 0;

        // Groups cards by point value, so tied cards share one group.
        var sortedPointsDictionary = new Dictionary<int, List<Card>>();
        foreach (var c in rawCards)
        {
            if (sortedPointsDictionary.ContainsKey(c.Value))
            {
                sortedPointsDictionary[c.Value].Add(c.Key);
            }
            else
            {
                sortedPointsDictionary.Add(c.Value, new List<Card> { c.Key } );
            }
        }

        // Groups sorted by points, highest first; the rank is the group's position plus one.
        // Example: {A:10, B:10, C:5} gives A and B rank 1 and C rank 2.
        var rankPointsDictionary = sortedPointsDictionary.OrderByDescending(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

        for (var i = 0; i < rankPointsDictionary.Count; i++)
        {
            var entry = rankPointsDictionary.ElementAt(i);
            // A card found in no group keeps rank 0.
            if (entry.Value.Contains(selectedCard))
            {
                rank = i+1;
                break;
            }
        }

        return rank;
    }

    /// <summary>
    /// Disable tower - close modal
    /// </summary>
    public void Finish(bool doMagicAction)
    {
        // Listeners are removed first, so a later debug close event no longer reaches this modal.
        Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        SetTowerUIDisabled(false);

        if (doMagicAction)
        {
            // selectedIdex indexes the shuffled list, the same order used to fill the slots.
            var selectedMagicCard = magicCards[selectedIdex];
            magicManager.UserMagicForCardSelectedByUser(selectedMagicCard.card);

           // Reports how many cards were offered, the algorithm card's rank and the picked card's
           // rank.
           EventBus.Instance.Publish(new DashboardEventsChannel.DetectiveMagicCardSelected(magicCards.Count, GetUsefulRank(), selectedMagicCard.rank));

        }
        RecycleCardViews();
        // Card views are returned to the pool before the modal view finishes.
        myModalView.Finish();
    }
}
