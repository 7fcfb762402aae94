/*
 * Defines the event payloads sent over the board channel. Each one is a class nested in
 * BoardChannel and derived from it, so every payload is a GameEvent and carries the inherited
 * channelName field. Most are plain data holders: a constructor fills them once, and their
 * properties have private or protected setters. The move family is built on
 * MoveCardsFromPileToPile, whose subclasses reuse its card list, piles, source tag and flags.
 * MoveCardSource records where a request came from, and WhichCardWillMoveWithMagic refuses any tag
 * but MAGIC and FREE_MAGIC when it is built. Several payloads also carry an AtFinish or Action
 * delegate supplied by the sender.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Timers;
using AlraVex;
using UnityEngine;
using TorleMex = MHPointerEventData;
							/// <summary>
							/// Base of every event below. Each nested class derives from this
							/// containing class, so all of them inherit channelName alongside
							/// whatever GameEvent provides.
							/// </summary>
							public class BoardChannel : GameEvent
							{
							    /// <summary>
							    /// Public mutable field inherited by every nested event type. It is
							    /// initialized to the channel's name and is not reassigned anywhere
							    /// in these classes.
							    /// </summary>
							    public string channelName = "BoardChannel";
							
								/// <summary>
								/// Tags each request with its origin so receivers can branch on it.
								/// MoveCardsFromPileToPile, DeckReset,
								/// AfterCardsReachedDestination, MoveCardsFromPileToPileStart and
								/// the magic events all store one. The members have no explicit
								/// values, so they are numbered from zero in declaration order.
								/// Inserting a member shifts every later value, which matters
								/// wherever the value is stored or compared as an int.
								/// </summary>
								public enum MoveCardSource {
									DEALER,
									PLAYER_INPUT,
									/// <summary>
									/// MAGIC and FREE_MAGIC are the only two values that
									/// WhichCardWillMoveWithMagic and MoveCardWithMagic accept. Any
									/// other source makes their constructor throw.
									/// </summary>
									MAGIC,
									UNDO,
									HINT,
									AUTO_END,
									MAGNET,
									CONTROLLER,
									FREE_MAGIC
							}
									
									/// <summary>
									/// Completion delegate carried by TouchCard, MagicActionEvent,
									/// MoveCardWithMagic and the callback overloads of
									/// MoveCardsFromPileToPileWithAnimation. It passes a single
									/// bool, named success, to whoever registered it.
									/// </summary>
									public delegate void AtFinish(bool success);
									
									//rollback to pile (undo) || attempt to move card to board || autonomously request movement of cards
									public class MoveCardsFromPileToPile : BoardChannel {
										
										/// <summary>
										/// Each subclass below declares its own functionName, which
										/// hides this field rather than overriding it. Code reading
										/// functionName through a MoveCardsFromPileToPile reference
										/// gets "MoveCardsFromPileToPile" even for a subclass
										/// instance. A reference typed as the subclass gets the
										/// subclass string.
										/// </summary>
										public string functionName = "MoveCardsFromPileToPile";
										
										/// <summary>
										/// Only this overload sets userTargetPile; the other two
										/// constructors leave it null. It has no default arguments,
										/// so a call must supply all eight arguments to reach it.
										/// With seven or fewer arguments, overload resolution picks
										/// one of the defaulted constructors instead.
										/// </summary>
										public MoveCardsFromPileToPile(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback, bool fromAnimation, bool isShortSwipe, CardPileModel userTargetPile)
										{
											// Copies the caller's list, so later changes to that
											// list do not alter the event's cards. A null list
											// makes the List constructor throw
											// ArgumentNullException here.
											this.sentCards = new List<Card>(sentCards);
											this.fromPile = fromPile;
											this.toPile = toPile;
											this.moveCardSource = moveCardSource;
											this.isRollback = isRollback;
											this.fromAnimation = fromAnimation;
											this.isShortSwipe = isShortSwipe;
											this.userTargetPile = userTargetPile;
										}
										
										/// <summary>
										/// Single-card form. It wraps the card in a new one-element
										/// list, so GetLastCard and ToString work the same way as
										/// for the list forms. A null card is still added, which
										/// gives a list holding one null entry.
										/// </summary>
										public MoveCardsFromPileToPile(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) {
											
											sentCards = new List<Card>();
											sentCards.Add(sentCard);

											this.fromPile = fromPile;
											this.toPile = toPile;
											this.moveCardSource = moveCardSource;
											this.isRollback = isRollback;
											this.fromAnimation = fromAnimation;
											this.isShortSwipe = isShortSwipe;
										}
										
										/// <summary>
										/// List form with every flag optional; the subclasses' base
										/// calls use this one. userTargetPile stays null.
										/// </summary>
										public MoveCardsFromPileToPile(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) {
											this.sentCards = new List<Card>(sentCards);
											this.fromPile = fromPile;
											this.toPile = toPile;
											this.moveCardSource = moveCardSource;
											this.isRollback = isRollback;
											this.fromAnimation = fromAnimation;
											this.isShortSwipe = isShortSwipe;
										}
										
										/// <summary>
										/// The setter is public, so a receiver can replace the
										/// whole list after construction. The constructors' copy
										/// only separates the event from the caller's original
										/// list.
										/// </summary>
										public List<Card> sentCards{
											get;
											set;
										}
										public CardPileModel fromPile{
											get;
											set;
										}
										public CardPileModel toPile{
											get;
											set;
										}
										
										/// <summary>
										/// Null unless the eight-argument constructor was used.
										/// </summary>
										public CardPileModel userTargetPile{
											get;
											set;
										}
										
										public MoveCardSource moveCardSource {
											get;
											set;
										}

										public bool isRollback {
											get;
											set;
										}
										
										public bool fromAnimation {
											get;
											set;
										}
										
										public bool isShortSwipe {
											get;
											set;
										}

										/// <summary>
										/// Builds a log line by appending each card's ToString
										/// followed by " | ". If two cards print as A and B and
										/// move from X to Y with DEALER, the result is "MoveCard A
										/// | B |  from X to Y source DEALER". There are two spaces
										/// before "from" because the trailing separator meets "
										/// from ". An empty list gives "MoveCard  from X to Y
										/// source DEALER".
										/// </summary>
										public override string ToString() {
											string cardString = string.Empty;
											foreach (var card in sentCards)
											{
												cardString += card + " | ";
											}
											return "MoveCard " + cardString + " from " + fromPile + " to " + toPile + " source " + moveCardSource;
										}

										/// <summary>
										/// Returns the final entry of sentCards, or null when the
										/// list is empty. For cards [3, 7, 9] it returns 9; for a
										/// single-card event it returns that card.
										/// </summary>
										public Card GetLastCard() {
											return sentCards.Count > 0 ? sentCards[sentCards.Count - 1] : null;
										}

										/// <summary>
										/// Resolves the pile the cards actually left. When fromPile
										/// has pileType Moving and its FromPileModel is set, that
										/// source pile is returned; otherwise fromPile itself is
										/// returned. The cast relies on every pile whose pileType
										/// is Moving being a MovingPileModel. Reading pileType on a
										/// null fromPile throws NullReferenceException.
										/// </summary>
										public CardPileModel GetOriginalFrom() {
											// The FromPileModel null check means a moving pile
											// with no recorded source is returned as is, never
											// null.
											if (fromPile.pileType == CardPileType.Moving && ((MovingPileModel)fromPile).FromPileModel != null) {
												return ((MovingPileModel) fromPile).FromPileModel;
											} else {
												return fromPile;
											}
										}
									}
						
								//rollback to pile (undo) || attempt to move card to board || autonomously request movement of cards
								public class MoveCardsFromPileToPileBeforeBoardAction : MoveCardsFromPileToPile {

									public string functionName = "MoveCardsFromPileToPileBeforeBoardAction";

									/// <summary>
									/// Passes every argument unchanged to the seven-parameter base
									/// constructor, so the card list is copied there. The instance
									/// differs from its base only in its runtime type and its own
									/// functionName.
									/// </summary>
									public MoveCardsFromPileToPileBeforeBoardAction(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) : base(sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe)
									{
									}
								}
								
								/// <summary>
								/// Carries only cards, piles and source. The base constructors it
								/// calls leave isRollback, fromAnimation and isShortSwipe false and
								/// userTargetPile null.
								/// </summary>
								public class UpdateMoveCardViewsFromPileToPile : MoveCardsFromPileToPile {

									public string functionName = "UpdateMoveCardViewsFromPileToPile";
									
									public UpdateMoveCardViewsFromPileToPile(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource) : base(sentCard, fromPile, toPile, moveCardSource)
									{
									}

									public UpdateMoveCardViewsFromPileToPile(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource) : base(sentCards, fromPile, toPile, moveCardSource)
									{
									}
								}
					
					//non game action event : you may want to animate cards after a certain board action
					public class MoveCardsFromPileToPileWithAnimation : MoveCardsFromPileToPile {

						public string functionName = "MoveCardsFromPileToPileWithAnimation";
						/// <summary>
						/// Optional pile supplied by the sender. No constructor takes it, so it
						/// stays null unless assigned after construction.
						/// </summary>
						public MovingPileModel useReservedMovingPile = null;

						/// <summary>
						/// Calls the base with only four arguments, so isRollback, fromAnimation
						/// and isShortSwipe are false for every instance of this type. The
						/// moveCardSource assignment repeats what the base already stored. callback
						/// stays null in this overload.
						/// </summary>
						public MoveCardsFromPileToPileWithAnimation(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool obeyTheRules = true) : base(sentCard, fromPile, toPile, moveCardSource) {
							this.obeyTheRules = obeyTheRules;
							this.moveCardSource = moveCardSource;
							// Every constructor of this type sets alsoMoveCardsBelow to true, and
							// its setter is private, so the property is true on every instance.
							this.alsoMoveCardsBelow = true;
						}
						
						public MoveCardsFromPileToPileWithAnimation(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool obeyTheRules = true) : base(sentCards, fromPile, toPile, moveCardSource) {
							this.obeyTheRules = obeyTheRules;
							this.moveCardSource = moveCardSource;
							this.alsoMoveCardsBelow = true;
						}

						/// <summary>
						/// True unless the caller passes false as the last constructor argument;
						/// the private setter keeps it fixed afterwards.
						/// </summary>
						public bool obeyTheRules {
							get;
							private set;
						}
						public bool alsoMoveCardsBelow {
							get;
							private set;
						}
						
						/// <summary>
						/// Same as the single-card overload above, but it also stores the AtFinish
						/// delegate. The callback comes before obeyTheRules in the parameter list,
						/// so obeyTheRules stays an optional trailing argument.
						/// </summary>
						public MoveCardsFromPileToPileWithAnimation(Card sentCard, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, AtFinish callback, bool obeyTheRules = true) : base(sentCard, fromPile, toPile, moveCardSource) {
							this.obeyTheRules = obeyTheRules;
							this.moveCardSource = moveCardSource;
							this.callback = callback;
							this.alsoMoveCardsBelow = true;
						}
						
						public MoveCardsFromPileToPileWithAnimation(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, AtFinish callback, bool obeyTheRules = true) : base(sentCards, fromPile, toPile, moveCardSource) {
							this.obeyTheRules = obeyTheRules;
							this.moveCardSource = moveCardSource;
							this.callback = callback;
							this.alsoMoveCardsBelow = true;
						}
						/// <summary>
						/// Null when a constructor without the callback parameter was used.
						/// Invoking it directly in that case throws NullReferenceException, so a
						/// receiver has to test it first.
						/// </summary>
						public AtFinish callback {
							get;
							private set;
						}
					}
					//used in case you want to move a specific amount of cards at a specific index (list.Insert()), otherwise use other MoveCardsFromPileToPile constructor function
					public class MoveCardsFromPileToPileAtIndex : MoveCardsFromPileToPile {

						public string functionName = "MoveCardsFromPileToPileAtIndex";
						
						/// <summary>
						/// Insertion position in toPile. It is a public field, stored without any
						/// range check.
						/// </summary>
						public int toPileIndex;
						/// <summary>
						/// Forwards every flag to the seven-parameter base constructor, which
						/// copies the card list; userTargetPile stays null.
						/// </summary>
						public MoveCardsFromPileToPileAtIndex(int toPileIndex, List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) : base(sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe) {
							this.toPileIndex = toPileIndex;
						}
					}

					/// <summary>
					/// Describes an animation of a moving pile toward a target. The constructor
					/// used fills one target property, either the next pile or a specific card, and
					/// leaves the other null.
					/// </summary>
					public class MovingPileAnimateTo : BoardChannel {
						public MovingPileAnimateTo(CardPileModel movingPileModel, CardPileModel toNextCardInPileModel, float animationTime) {
							this.movingPileModel = movingPileModel;
							this.toNextCardInPileModel = toNextCardInPileModel;
							this.animationTime = animationTime;
						}
						/// <summary>
						/// Card-target form. toNextCardInPileModel stays null here, so a receiver
						/// can tell the two forms apart by which target is non-null.
						/// </summary>
						public MovingPileAnimateTo(CardPileModel movingPileModel, Card targetCard, float animationTime) {
							this.movingPileModel = movingPileModel;
							this.animationTime = animationTime;
							this.targetCardModel = targetCard;
						}
												
						public CardPileModel movingPileModel {
							get;
							private set;
						}
						
						public CardPileModel toNextCardInPileModel {
							get;
							private set;
						}
						
						public Card targetCardModel {
							get;
							private set;
						}

						public float animationTime {
							get;
							private set;
						}
						
						public override string ToString()
						{
							// Lists all four properties. The unused target prints as empty because
							// string.Format renders null arguments as empty strings.
							return string.Format("[MovingPileAnimateTo: movingPileModel={0}, toNextCardInPileModel={1}, targetCardModel={2}, animationTime={3}]", movingPileModel, toNextCardInPileModel, targetCardModel, animationTime);
						}
					}

										/// <summary>
										/// Pairs the view of the pile a drag started from with the
										/// view of the moving pile. Both are public fields, so any
										/// receiver can overwrite them.
										/// </summary>
										public class MovingPileStartDrag : BoardChannel {

											public string functionName = "MovingPileStartDrag";

											public MovingPileStartDrag(CardPileViewModel sourcePileView, CardPileViewModel movingPileView) {
												this.sourcePileView = sourcePileView;
												this.movingPileView = movingPileView;
											}
											
											public CardPileViewModel sourcePileView;
											
											public CardPileViewModel movingPileView;
										}
										
										/// <summary>
										/// Carries one drag step's pointer data in the public field
										/// e and holds no other state apart from the inherited
										/// fields.
										/// </summary>
										public class MovingPileDrag : BoardChannel {

											public string functionName = "MovingPileDrag";

											/// <summary>
											/// TorleMex carries the pointer data of the drag step.
											/// </summary>
											public MovingPileDrag(TorleMex e)
											{
												this.e = e;
											}

											public TorleMex e;
										}
										
										public class MovingPileEndDrag : BoardChannel
										{
											/// <summary>
											/// No constructor sets this field, so it starts false.
											/// It is public and writable, so a receiver can record
											/// an outcome on the same instance.
											/// </summary>
											public bool destinationWasValidAndMoveWasMade;

											/// <summary>
											/// isShortSwipe defaults to false. Its setter is
											/// protected, so after construction only this type or a
											/// subclass can change it.
											/// </summary>
											public MovingPileEndDrag(TorleMex e, CardViewModel cardViewModel, bool isShortSwipe = false)
											{
												this.e = e;
												this.cardViewModel = cardViewModel;
												this.isShortSwipe = isShortSwipe;
											}

											public TorleMex e
											{
												get;
												private set;
											}
											
											public CardViewModel cardViewModel
											{
												get;
												private set;
											}
											
											public bool isShortSwipe
											{
												get;
												protected set;
											}
										}
										
										//event sent by a card view, to check which events can be made with that card
										public class TouchCard : BoardChannel {
											/// <summary>
											/// Stores the touched card view, the completion
											/// delegate, whether this touch begins a drag, and the
											/// pointer data. Every setter is private, so the event
											/// cannot change once built.
											/// </summary>
											public TouchCard(CardViewModel touchedCard, AtFinish callback, bool isStartDrag, TorleMex pointerData) {
												this.touchedCard = touchedCard;
												this.callback = callback;
												this.isStartDrag = isStartDrag;
												this.pointerData = pointerData;
											}
											
											public bool isStartDrag{
												get;
												private set;
											}
											public CardViewModel touchedCard {
												get;
												private set;
											}
											public AtFinish callback {
												get;
												private set;
											}
											public TorleMex pointerData
											{
												get;
												private set;
											}
										}
										
										//after pressed cards, if last card is discarded then check if there is a deck reset and all cards turn face down
										public class TouchCardDiscarded : BoardChannel {
											/// <summary>
											/// Holds only the card view, behind a private setter.
											/// </summary>
											public TouchCardDiscarded(CardViewModel touchedCard) {
												this.touchedCard = touchedCard;
											}
											
											public CardViewModel touchedCard {
												get;
												private set;
											}
										}
										
										//after pressed cards, if last card is sent to a destination then check for general board updates
										public class TouchCardSucceded : BoardChannel {
											/// <summary>
											/// Holds only the card view, like TouchCardDiscarded
											/// and TouchCardFailed; the three differ only in their
											/// type.
											/// </summary>
											public TouchCardSucceded(CardViewModel cardViewModel) {
												this.cardViewModel = cardViewModel;
											}
											
											public CardViewModel cardViewModel {
												get;
												private set;
											}
										}
										
										//after pressed cards, if command failed, update control tower (check empty & face piles)
										public class TouchCardFailed : BoardChannel {
											public TouchCardFailed(CardViewModel cardViewModel) {
												this.cardViewModel = cardViewModel;
											}
											
											public CardViewModel cardViewModel {
												get;
												private set;
											}
										}
										
										//used to highlight a card for the duration of a magic animation, available basically only for TouchCard card view models
										public class RequestCardHighlight : BoardChannel {

											/// <summary>
											/// Stores the card view to highlight; nothing else is
											/// carried.
											/// </summary>
											public RequestCardHighlight(CardViewModel cardToHighlight) {
												this.cardToHighlight = cardToHighlight;
											}
											
											public CardViewModel cardToHighlight {
												get;
												private set;
											}
										}
										
										//dehighlights a card after animation
										public class RequestCardDehighlight : BoardChannel {

											public string functionName = "RequestCardDehighlight";

											public RequestCardDehighlight(CardViewModel cardToDehighlight) {
												this.cardToDehighlight = cardToDehighlight;
											}
											
											public CardViewModel cardToDehighlight {
												get;
												private set;
											}
										}
										
										/// <summary>
										/// Pile counterpart of RequestCardHighlight: it holds a
										/// pile view rather than a card view, fixed at
										/// construction.
										/// </summary>
										public class RequestPileHighlight : BoardChannel {

											public string functionName = "RequestPileHighlight";

											public RequestPileHighlight(CardPileViewModel pileToHighlight) {
												this.pileToHighlight = pileToHighlight;
											}
											
											public CardPileViewModel pileToHighlight {
												get;
												private set;
											}
										}
										
										//dehighlights a pile after animation
										public class RequestPileDehighlight : BoardChannel {

											public string functionName = "RequestPileDehighlight";

											public RequestPileDehighlight(CardPileViewModel pileToDehighlight) {
												this.pileToDehighlight = pileToDehighlight;
											}
											
											public CardPileViewModel pileToDehighlight {
												get;
												private set;
											}
										}
										
										//event sent by pressing deck model, check if it should turn from success pile or failed pile
										public class DeckReset : BoardChannel {

											public string functionName = "DeckReset";
											/// <summary>
											/// forceDeckReset defaults to false; moveCardSource
											/// records which MoveCardSource asked for the reset.
											/// </summary>
											public DeckReset(MoveCardSource moveCardSource, bool forceDeckReset = false)
											{
												this.moveCardSource = moveCardSource;
												this.forceDeckReset = forceDeckReset;
											}

											public MoveCardSource moveCardSource {
												get;
												private set;
											}

											public bool forceDeckReset {
												get;
												private set;
											}
										}

						/// <summary>
						/// Carries no payload beyond the inherited fields, so the event's type
						/// alone is the message.
						/// </summary>
						public class UndoDeckReset : BoardChannel
						{
							public string functionName = "UndoDeckReset";
						}
										
										//event which signals hint action, user pressed hint, check if an hint is possible and which
										public class HintActionEvent : BoardChannel
										{
											/// <summary>
											/// Signal-only event with no constructor arguments.
											/// </summary>
											public string functionName = "HintActionEvent";
										}
										
										//event which signals that an hint is available and successfull
										public class HintActionEventValid : BoardChannel {

											public string functionName = "HintActionEventValid";
										}

										//event which signals that an autohint is available and successfull
										public class AutoHintActionEvent : BoardChannel
										{

											public string functionName = "AutoHintActionEvent";
										}
										
										//event which signals that an hint animation is available and is ready to start
										public class HintAnimationRequestEvent : BoardChannel {

											public string functionName = "HintAnimationRequestEvent";
											/// <summary>
											/// Public mutable fields. shouldBeTracked starts true,
											/// and only the two-argument constructor can set it
											/// false during construction.
											/// </summary>
											public HintPowerUp.Hint hint;
											public bool shouldBeTracked = true;

											/// <summary>
											/// Leaves shouldBeTracked at its initializer value,
											/// true.
											/// </summary>
											public HintAnimationRequestEvent(HintPowerUp.Hint hint) {
												this.hint = hint;
											}

											public HintAnimationRequestEvent(HintPowerUp.Hint hint, bool shouldTrack) {
												this.hint = hint;
												this.shouldBeTracked = shouldTrack;
											}
										}
										
										//event which signals that an hint animation was cancelled
										public class HintAnimationCancelled : BoardChannel {
										}
										
										/// <summary>
										/// Carries the HintType and the animated GameObject.
										/// HintAnimationStart below has the same shape.
										/// </summary>
										public class HintAnimationFinish : BoardChannel {
											
											public HintAnimationFinish(HintPowerUp.HintType type, GameObject animatedObject) {
												this.type = type;
												this.animatedObject = animatedObject;
											}
											
											public HintPowerUp.HintType type {
												get;
												private set;
											}
											
											public GameObject animatedObject {
												get;
												private set;
											}
										}
										
										public class HintAnimationStart : BoardChannel {
											
											public HintAnimationStart(HintPowerUp.HintType type, GameObject animatedObject) {
												this.type = type;
												this.animatedObject = animatedObject;
											}
											
											public HintPowerUp.HintType type {
												get;
												private set;
											}
											
											public GameObject animatedObject {
												get;
												private set;
											}
										}
										
										
										//event which signals to other controllers to start animation state or finish it by having hints available or sent
										public class HintStateEvent : BoardChannel {

											public string functionName = "HintStateEvent";
											/// <summary>
											/// HintPowerUp.HintState value held in a public field,
											/// so it can be changed after the event is built.
											/// </summary>
											public HintPowerUp.HintState state;

											public HintStateEvent(HintPowerUp.HintState state) {
												this.state = state;
											}
										}

										//undo an event
										public class UndoActionEvent : BoardChannel {

											public string functionName = "UndoActionEvent";
											/// <summary>
											/// payIfLimited defaults to true, so a parameterless
											/// new UndoActionEvent() carries true. The flag is only
											/// stored here.
											/// </summary>
											public UndoActionEvent(bool payIfLimited = true)
											{
												this.payIfLimited = payIfLimited;
											}

											public bool payIfLimited {
												get;
												private set;
											}
										}
										
										//undo valid
										public class UndoActionEventValid : BoardChannel {

											public string functionName = "UndoActionEventValid";
										}
										
										//event which signals that undo animation is finished so undo practice button might change state
										public class UndoButtonChangeState : BoardChannel {
											
											public string functionName = "UndoButtonChangeState";
											/// <summary>
											/// The constructor parameter active is stored in
											/// shouldBeActive, a public field.
											/// </summary>
											public UndoButtonChangeState(bool active) {
												this.shouldBeActive = active;
											}
											
											public bool shouldBeActive;
										}

										
										//after a card turns face up to flip the next fromPile
										public class AfterCardTurnFace : BoardChannel {
											
											public string functionName = "AfterCardTurnFace";
											
											/// <summary>
											/// Captures the card that turned, its pile and the
											/// board model. All three setters are private.
											/// </summary>
											public AfterCardTurnFace(Card card, CardPileModel pile, SolitaireBoardModel board) {
												this.card = card;
												this.pile = pile;
												this.board = board;
											}
											
											public Card card {
												get;
												private set;
											}
											public CardPileModel pile {
												get;
												private set;
											}
											public SolitaireBoardModel board {
												get;
												private set;
											}
										}
										
										/// <summary>
										/// Card counterpart of AfterPileHighlightChanged. Both
										/// carry the board model along with the item whose
										/// highlight changed.
										/// </summary>
										public class AfterCardHighlightChanged : BoardChannel {

											public string functionName = "AfterCardHighlightChanged";

											public AfterCardHighlightChanged(Card card, SolitaireBoardModel board)
											{
												this.card = card;
												this.board = board;
											}

											public Card card
											{
												get;
												private set;
											}

											public SolitaireBoardModel board
											{
												get;
												private set;
											}
										}
										
										public class AfterPileHighlightChanged : BoardChannel {

											public string functionName = "AfterPileHighlightChanged";

											public AfterPileHighlightChanged(CardPileModel pile, SolitaireBoardModel board)
											{
												this.pile = pile;
												this.board = board;
											}

											public CardPileModel pile
											{
												get;
												private set;
											}

											public SolitaireBoardModel board
											{
												get;
												private set;
											}
										}
												
                                        /// <summary>
                                        /// Single-card event with a read-only card property; it
                                        /// carries nothing else.
                                        /// </summary>
                                        public class AtCardSendFirst : BoardChannel {
                                            public AtCardSendFirst(Card card) {
                                                this.card = card;
                                            }
                                            public Card card{
                                                get;
                                                private set;
                                            }
                                        }

										//after a move, check if tohave to cover or uncover a pile, (receives who, from where, to which pile)
										public class AfterCardsReachedDestination : BoardChannel {

											public string functionName = "AfterCardsReachedDestination";
											
											/// <summary>
											/// Stores the caller's list itself, not a copy, so
											/// later changes to that list show through cards.
											/// MoveCardsFromPileToPile copies its list instead.
											/// </summary>
											public AfterCardsReachedDestination(List<Card> cards, CardPileModel pileFrom, CardPileModel pileTo, SolitaireBoardModel board, MoveCardSource moveCardSource) {
												this.cards = cards;
												this.pileFrom = pileFrom;
												this.pileTo = pileTo;
												this.board = board;
												this.moveCardSource = moveCardSource;
											}
											
											public List<Card> cards {
												get;
												private set;
											}
											public CardPileModel pileFrom {
												get;
												private set;
											}
											public CardPileModel pileTo {
												get;
												private set;
											}
											public SolitaireBoardModel board {
												get;
												private set;
											}
											public MoveCardSource moveCardSource {
												get;
												private set;
											}

											/// <summary>
											/// Returns the MovingPileModel's FromPileModel when
											/// pileFrom has pileType Moving, and pileFrom
											/// otherwise. There is no null check on FromPileModel
											/// here, unlike the method of the same name on
											/// MoveCardsFromPileToPile. A moving pile without a
											/// recorded source therefore yields null.
											/// </summary>
											public CardPileModel GetOriginalFrom() {
												if (pileFrom.pileType == CardPileType.Moving) {
													return ((MovingPileModel) pileFrom).FromPileModel;
												} else {
													return pileFrom;
												}
											}

											/// <summary>
											/// Returns the last card. With an empty list the index
											/// is -1 and List throws ArgumentOutOfRangeException,
											/// unlike the null-returning GetLastCard on
											/// MoveCardsFromPileToPile.
											/// </summary>
											public Card GetLastCard() {
												return cards[cards.Count - 1];
											}

											public override string ToString()
											{
												return "Cards " + cards + " from " + pileFrom + " to " + pileTo + " source " + moveCardSource;
											}
										}
										
										/// <summary>
										/// The four constructors cover every combination of
										/// drawTwoCards and callback. When not given, drawTwoCards
										/// is false and callback is null.
										/// </summary>
										public class MagicActionEvent : BoardChannel {

											public string functionName = "MagicActionEvent";
											public MagicActionEvent()
											{
												drawTwoCards = false;
											}
											
											public MagicActionEvent(bool drawTwoCards)
											{
												this.drawTwoCards = drawTwoCards;
											}

											public MagicActionEvent(AtFinish finishCallback)
											{
												this.drawTwoCards = false;
												this.callback = finishCallback;
											}

											public MagicActionEvent(bool drawTwoCards, AtFinish finishCallback)
											{
												this.drawTwoCards = drawTwoCards;
												this.callback = finishCallback;
											}
											public AtFinish callback {
												get;
												private set;
											}
											
											public bool drawTwoCards {
												get;
												private set;
											}
										}
										
										public class MagicAtChanceActionEvent : BoardChannel {
											/// <summary>
											/// The probability is a plain int, stored in a public
											/// field without a range check.
											/// </summary>
											public MagicAtChanceActionEvent(int probability) {
												this.probabilityToUseMagic = probability;
											}
											
											public int probabilityToUseMagic;
										}

										public class AnimateMagicButton : BoardChannel
									    {
									        /// <summary>
									        /// The empty constructor adds nothing beyond the
									        /// default one; the event's type is the whole message.
									        /// </summary>
									        public AnimateMagicButton()
                                            {
                                            }
									    }

									    public class AnimateBeingBehind : BoardChannel
									    {
									        public bool shouldAnimate;
									        
									        /// <summary>
									        /// shouldAnimate defaults to true, so new
									        /// AnimateBeingBehind() carries true.
									        /// </summary>
									        public AnimateBeingBehind(bool animate = true)
									        {
									            this.shouldAnimate = animate;
									        }
									    }

										//send that top card is ready to be moved by magic and track animation
										public class WhichCardWillMoveWithMagic : BoardChannel {
											
											/// <summary>
											/// Assigns every field first and then validates source.
											/// It throws UnityException for anything but MAGIC or
											/// FREE_MAGIC. Because the throw happens inside the
											/// constructor, an instance with any other source never
											/// reaches the caller.
											/// </summary>
											public WhichCardWillMoveWithMagic(Card card, CardPileModel origin, CardSuit suit, MoveCardSource source) {
												this.cardToMoveWithMagic = card;
												this.fromPile = origin;
												this.cardsuit = suit;
												this.source = source;

												if (source != MoveCardSource.MAGIC && source != MoveCardSource.FREE_MAGIC)
												{
													throw new UnityException("WhichCardWillMoveWithMagic event only supports MoveCardSource.MAGIC and MoveCardSource.FREE_MAGIC");
												}
											}
											
											public Card cardToMoveWithMagic;
											public CardPileModel fromPile;
											public CardSuit cardsuit;
											public MoveCardSource source;
										}
                                        public class MoveCardWithMagic : WhichCardWillMoveWithMagic {

                                            public AtFinish callback;
                                            /// <summary>
                                            /// The base constructor runs first, so the same source
                                            /// check applies here. callback is stored only when
                                            /// that check passes.
                                            /// </summary>
                                            public MoveCardWithMagic(Card card, CardPileModel origin, CardSuit suit, MoveCardSource source, AtFinish callback) : base(card, origin, suit, source) {
                                                this.callback = callback;
                                            }
                                        }
										public class MagicStateEvent : BoardChannel {

											public string functionName = "MagicStateEvent";
											/// <summary>
											/// MagicPowerUp.MagicState value held in a public
											/// field.
											/// </summary>
											public MagicStateEvent(MagicPowerUp.MagicState state) {
												this.state = state;
											}
											
											public MagicPowerUp.MagicState state;
										}
										
										public class ScoreUpdateEvent : BoardChannel {

											public string functionName = "ScoreUpdateEvent";

											/// <summary>
											/// cards defaults to null and isBonus to false.
											/// newScore is stored as score and user as player.
											/// </summary>
											public ScoreUpdateEvent(long newScore, long oldScore, Player user, List<Card> cards = null, bool isBonus = false) {
												this.score = newScore;
												this.oldScore = oldScore;
												this.player = user;
												this.cards = cards;
												this.isBonus = isBonus;
											}

											/// <summary>
											/// True only when score is strictly greater than
											/// oldScore. For example, 120 against 100 gives true,
											/// while 100 against 100 or 80 against 100 gives false.
											/// </summary>
											public bool isPositive() { return score > oldScore; }
											public long oldScore {
												get;
												private set;
											}
											public long score {
												get;
												private set;
											}
											public Player player {
												get;
												private set;
											}
											public List<Card> cards {
												get;
												private set;
											}
											public bool isBonus {
												get;
												private set;
											}
										}

										public class EnableNewGameButton : BoardChannel {

											public string functionName = "EnableNewGameButton";
											/// <summary>
											/// Starts true, so the parameterless constructor
											/// carries true; the bool overload replaces it.
											/// </summary>
											public bool enabled = true;

											public EnableNewGameButton()
											{
											}

											public EnableNewGameButton(bool enabled)
											{
												this.enabled = enabled;
											}
										}
										
										//if dealer asks for a new game, start the timer
										public class StartEndGameTimer : BoardChannel {
											public StartEndGameTimer(Player user) {
												this.player = user;
											}
											/// <summary>
											/// The one-argument overload leaves timer null; this
											/// overload also stores a SmarterTimer.
											/// </summary>
											public StartEndGameTimer(Player user, SmarterTimer timer) {
												this.player = user;
												this.timer = timer;	
											}
											
											public Player player {
												get;
												private set;
											}
											
											public SmarterTimer timer {
												get;
												private set;
											}
										}
										
										public class StartNarrowLossTimer : BoardChannel {

											/// <summary>
											/// Filled from the constructor's time argument
											/// unchanged; no conversion is done here.
											/// </summary>
											public int minutes;
											public string functionName = "StartNarrowLossTimer";

											public StartNarrowLossTimer(int time)
											{
												minutes = time;
											}
										}
										
										public class ElapsedEndGameTimer : BoardChannel {

											public string functionName = "ElapsedEndGameTimer";

											public ElapsedEndGameTimer() {
											}
											
											/// <summary>
											/// player stays null when the parameterless constructor
											/// is used.
											/// </summary>
											public ElapsedEndGameTimer(Player player) {
												this.player = player;
											}
											
											public Player player;
										}
										
										public class Elapsed20SecondsTimer : BoardChannel {

											public string functionName = "Elapsed20SecondsTimer";

											/// <summary>
											/// Signal-only event; it carries nothing beyond the
											/// inherited fields.
											/// </summary>
											public Elapsed20SecondsTimer() {
											}
										}
										
										public class UserFinishedGame : BoardChannel {

											public string functionName = "UserFinishedGame";
											/// <summary>
											/// Sets customResultType to null explicitly, while the
											/// four-argument overload can pass a ResultType.
											/// gotStuck is stored as isStuck.
											/// </summary>
											public UserFinishedGame(Player user, bool finished4k, bool gotStuck) {
												this.user = user;
												this.finished4k = finished4k;
												this.isStuck = gotStuck;
												this.customResultType = null;
											}

											public UserFinishedGame(Player user, bool finished4k, bool gotStuck, ResultType? customResultType) {
												this.user = user;
												this.finished4k = finished4k;
												this.isStuck = gotStuck;
												this.customResultType = customResultType;
											}
											
											public Player user;
											public bool finished4k;
											public bool isStuck;
											public ResultType? customResultType;
										}
										
										public class UserGotStuck : BoardChannel {

											public string functionName = "UserGotStuck";

											/// <summary>
											/// Carries only the player, in a public field.
											/// </summary>
											public UserGotStuck(Player user) {
												this.user = user;
											}
											
											public Player user;
										}
										
										public class PlayerSentAllCards : BoardChannel {

											public string functionName = "PlayerSentAllCards";

											/// <summary>
											/// Carries only the player, in a public field.
											/// </summary>
											public PlayerSentAllCards(Player player) {
												this.player = player;
											}
											
											public Player player;
										}
										
										public class SendToFoundationAnimationStarted : BoardChannel {

											public string functionName = "SendToFoundationAnimationStarted";
										}
										
										public class SendToFoundationAnimationFinished : BoardChannel {

											public string functionName = "SendToFoundationAnimationFinished";
										}

										public class GridLayoutGroupUpdatedSpacing : BoardChannel {

											public string functionName = "GridLayoutGroupUpdatedSpacing";

											/// <summary>
											/// Carries a single float, stored in newSpacing.
											/// </summary>
											public GridLayoutGroupUpdatedSpacing(float spacing) {
												newSpacing = spacing;
											}

											public float newSpacing;
										}
										
										/// <summary>
										/// Derives from BoardChannel directly, not from
										/// MoveCardsFromPileToPile. Code that tests for
										/// MoveCardsFromPileToPile does not match it, and it has
										/// none of that type's helper methods.
										/// </summary>
										public class MoveCardsFromPileToPileStart : BoardChannel
										{
											public MoveCardsFromPileToPileStart(List<Card> sentCards, CardPileModel fromPile,
												CardPileModel toPile, MoveCardSource moveCardSource, bool isRollback, float animationDuration)
											{
												// Keeps the caller's list reference instead of
												// copying it, and its setter is public.
												this.sentCards = sentCards;
												this.fromPile = fromPile;
												this.toPile = toPile;
												this.moveCardSource = moveCardSource;
												this.isRollback = isRollback;
												this.animationDuration = animationDuration;
											}
											
											public List<Card> sentCards
											{
												get;
												set;
											}

											public CardPileModel fromPile
											{
												get;
												private set;
											}

											public CardPileModel toPile
											{
												get;
												private set;
											}
						
											/// <summary>
											/// The three view-model fields are not set by the
											/// constructor, so they stay null until something
											/// assigns them.
											/// </summary>
											public List<CardViewModel> sentCardsVM;

											public CardPileViewModel fromPileVM;

											public CardPileViewModel toPileVM;

											public MoveCardSource moveCardSource
											{
												get;
												protected set;
											}

											public bool isRollback
											{
												get;
												protected set;
											}
											
											public float animationDuration
											{
												get;
												protected set;
											}
										}
										
										//when generate start a new board with given cards
										public class GenerateCardsAfterDeal : BoardChannel {
										}
										
										public class BoardGeneratedCards : BoardChannel {
										}
										
										public class MoveCardFailed : BoardChannel {

											/// <summary>
											/// Holds the caller's list as given, without a copy.
											/// </summary>
											public MoveCardFailed(List<Card> cards)
											{
												this.cards = cards;
											}
											
											public List<Card> cards
											{
												get;
												private set;
											}
										}

                    public class MoveCardFromPileToPileFailed : BoardChannel
                    {
                        public CardPileModel fromPile;
										    public CardPileModel toPile;

										    /// <summary>
										    /// Stores the two piles in public, writable fields.
										    /// </summary>
										    public MoveCardFromPileToPileFailed(CardPileModel fromPile, CardPileModel toPile)
                        {
                            this.fromPile = fromPile;
                            this.toPile = toPile;
                        }
                    }
										
										public class CheckFaceDownCards : BoardChannel
										{
											/// <summary>
											/// hasFaceDownCards is passed in separately and not
											/// derived from the two counts.
											/// numberOfFaceDownOtherCards defaults to 0.
											/// </summary>
											public CheckFaceDownCards(bool hasFaceDownCards, int numberOfFaceDownPlayingCards, int numberOfFaceDownOtherCards = 0)
											{
												this.hasFaceDownCards = hasFaceDownCards;
												this.numberOfFaceDownPlayingCards = numberOfFaceDownPlayingCards;
												this.numberOfFaceDownOtherCards = numberOfFaceDownOtherCards;
											}
											
											public bool hasFaceDownCards;
											public int numberOfFaceDownPlayingCards;
											public int numberOfFaceDownOtherCards;
										}
										
										public class AutoWin : BoardChannel
										{
											public bool searchFaceDownCards;
											
											/// <summary>
											/// searchFaceDownCards defaults to false.
											/// </summary>
											public AutoWin(bool searchFaceDownCards = false)
											{
												this.searchFaceDownCards = searchFaceDownCards;
											}
										}
							
										public class SetInputTouchLocked : BoardChannel
										{
											/// <summary>
											/// sender is a free-form string naming who asked for
											/// the change. Both values are fixed after construction
											/// by their private setters.
											/// </summary>
											public SetInputTouchLocked(bool locked, string sender)
											{
												this.locked = locked;
												this.sender = sender;
											}
											
											public bool locked
											{
												get;
												private set;
											}

											public string sender
											{
												get;
												private set;
											}
										}

										public class StartMagicButtonUseMagicAnimation : BoardChannel
										{
											/// <summary>
											/// callback defaults to null, and toPosition is stored
											/// as given. Both setters are private.
											/// </summary>
											public StartMagicButtonUseMagicAnimation(Vector3 toPosition, Action callback = null)
											{
												this.toPosition = toPosition;
												this.callback = callback;
											}

											public Vector3 toPosition
											{
												get;
												private set;
											}

											public Action callback
											{
												get;
												private set;
											}
										}
				}
