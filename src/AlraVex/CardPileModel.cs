/*
 * Keeps one pile's cards as an ordered list, with index 0 at the bottom and the last element on
 * top, and answers queries about face-up, blocked and in-transit cards. Adds into foundation, pile
 * and moving piles are checked against their ordering rules, but a violation is only logged and
 * the card is still added. Highlight changes go out on the pile's own event bus as one reused
 * PropertyUpdate that holds the old and new value.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using static Jalbelio.Events.PrivateChannel;
using Jalbelio.Base;
namespace AlraVex
{
	[System.Serializable]
	public class CardPileModel : BelriLin
	{
		public IEventBus pileBus = EventBus.BusFactory();
		
		[UnityEngine.HideInInspector]
		public List<Card> cards = new List<Card>();
		public CardPileType pileType { get; private set;}
		/// <summary>
		/// One instance is reused for every publish, so a subscriber that keeps it sees its values
		/// overwritten by the next change. Both constructors set sender.
		/// </summary>
		private PropertyUpdate<PileHighlight> pileHighlightChanged = new PropertyUpdate<PileHighlight>();
		
		private PileHighlight _pileHighlight = PileHighlight.NOT_HIGHLIGHTED;
		
		public CardPileModel(CardPileType type)
		{
			pileType = type;
			pileHighlightChanged.sender = this;
		}

		public CardPileModel (CardPileType type, List<Card> cards)
		{
			pileType = type;
			// The caller's list is kept rather than copied, so a later change through either
			// reference affects this pile.
			this.cards = cards;
			pileHighlightChanged.sender = this;

		}

		public Card GetFirstCard()
		{
			if(cards.Count > 0)
				return cards[0];
			return null;
		}
		public Card GetLastCard()
		{
			if(cards.Count > 0)
				return cards[cards.Count - 1];
			return null;
		}
		/// <summary>
		/// Scans from the bottom and returns the lowest face-up card, which starts the visible run.
		/// It returns null when no card is face up.
		/// </summary>
		public Card GetFirstVisibleCard()
		{
			if(cards.Count == 0)
				return null;
			for(byte i = 0; i<cards.Count; i++)
			{
				if(cards[i].IsFaceUp())
				{
					return cards[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the given card and every card above it without checking their face, so for
		/// [A,B,C,D] and B the result is [B,C,D]. A card that is not in the pile is logged and
		/// gives an empty list.
		/// </summary>
		public List<Card> GetVisibleCardsAfter(Card card)
		{
			if(cards.Count == 0)
				return new List<Card>();
			int index = cards.IndexOf(card);
			if(index<0)
			{
				Logger.Error("GetVisibleCardsAfter called with a card that is not in this pilemodel "+LogCards());
				return new List<Card>();
			}
			return cards.GetRange(index, cards.Count - index);

		}

		/// <summary>
		/// Returns everything from the lowest face-up card to the top as a new list, or an empty
		/// list when no card is face up.
		/// </summary>
		public List<Card> GetListOfVisibleCards()
		{
			for(byte i = 0; i<cards.Count; i++)
			{
				if(cards[i].IsFaceUp())
				{
					return cards.GetRange(i, cards.Count - i);
				}
			}
			return new List<Card>();
		}
		
		public int GetCardsCount()
		{
			return cards.Count;
		}

		/// <summary>
		/// Returns the live list, so a caller that modifies it changes the pile directly.
		/// </summary>
		public List<Card> GetCardsList()
		{
			return cards;
		}

		/// <summary>
		/// For [A,B,C] and C the result is B. The bottom card, or a pile of fewer than two cards,
		/// gives null.
		/// </summary>
		public Card GetCardBelow(Card card)
		{
			if (cards.Count < 2)
				return null;

			int index = cards.IndexOf(card);
			if (index == 0)
				return null;

			return cards[index - 1];
		}

		/// <summary>
		/// On foundations and piles a new card should match the top card's suit and be exactly one
		/// value higher, for example a 6 over a 5 of the same suit. A mismatch is only logged. A
		/// moving pile is expected to be empty before a single add.
		/// </summary>
		public virtual void AddCard(Card newCard)
		{
			if((pileType == CardPileType.Foundation) || (pileType == CardPileType.Pile))
			{
				if(cards.Count > 0)
				{
					if (((byte)cards[cards.Count - 1].Value) != ((byte)(newCard.Value - 1)))
					{
						UnityEngine.Debug.LogError("Added a card in pile breaking the value " + newCard + " over " + cards[cards.Count - 1]);
					}
					if (cards[cards.Count - 1].Suit != newCard.Suit)
					{
						UnityEngine.Debug.LogError("Added a card in pile breaking the suit " + newCard + " over " + cards[cards.Count - 1]);
					}
				}
			}
			if((pileType == CardPileType.Moving)&&(cards.Count > 0))
			{
				UnityEngine.Debug.LogError("Adding card to moving pile, but already has cards " + cards[0].ToString() + " and  now " + newCard.ToString() + " name " + ToString());
			}
			cards.Add(newCard);
		}
		/// <summary>
		/// Bulk adds skip the suit and value checks and only log the moving-pile emptiness check.
		/// </summary>
		public virtual void AddCards(List<Card> newCards)
		{
			if((pileType == CardPileType.Moving)&&(cards.Count > 0))
			{
				UnityEngine.Debug.LogError("Adding cards to moving pile, but already has cards " + cards[0].ToString() + " and  now " + newCards[0].ToString()+ " name " + ToString());
			}
			cards.AddRange(newCards);
		}
		
		/// <summary>
		/// Add a list of cards at a specified index (cards[index] is where the first one (list[0]) will be inserted, and inserter 
		/// cards will be pushed to make space)
		/// cards[index] will become cards[index+list.Count]
		/// </summary>
		/// <param name="index">Index at which the card list will be inserted</param>
		/// <param name="newCards">List of cards to be inserted</param>
		public void InsertCards(int index, List<Card> newCards)
		{
			// A null or empty list returns before the index is validated, so it never throws.
			if(newCards == null || newCards.Count == 0) 
			{
				return;
			}
			
			// An index equal to Count is allowed and appends at the top.
			if(index < 0 || index > cards.Count)
			{
				throw new System.ArgumentOutOfRangeException("index", "Invalid index when inserting cards in pile model!");
			}
			
			if((pileType == CardPileType.Moving)&&(cards.Count > 0))
			{
				UnityEngine.Debug.LogError("Adding cards to moving pile, but already has cards " + cards[0].ToString() + " and  now " + newCards[0].ToString()+ " name " + ToString());
			}
			
			cards.InsertRange(index, newCards);
		}

		public void RemoveLastCard()
		{			
			if(cards.Count>0) 
			{
				cards.RemoveAt(cards.Count-1);
			}
		}
		/// <summary>
		/// Removes only the first match, and a card that is not in the pile is ignored.
		/// </summary>
		public void RemoveCard(Card toRemove)
		{
			cards.Remove(toRemove);
		}
		public void RemoveCards(List<Card> toRemoveCards)
		{
			for(int i = 0; i<toRemoveCards.Count; i++)
			{
				cards.Remove(toRemoveCards[i]);
			}
		}
		/// <summary>
		/// For five cards and startIndex 3, indexes 3 and 4 are removed. A start at or past Count
		/// does nothing.
		/// </summary>
		public void RemoveCardsStartingIndex(int startIndex)
		{
			if(startIndex<cards.Count)
			{
				cards.RemoveRange(startIndex,cards.Count-startIndex);
			}
		}
		
		/// <summary>
		/// Draw-deck cards are never turned here. The result is true only when the top card was
		/// face down and got turned.
		/// </summary>
		public bool TurnFaceUpLastCard(bool withAnimation=false)
		{
			if(pileType == CardPileType.Deck_Draw)
				return false;
			Card card = GetLastCard();
			if((card!= null) && card.IsFaceDown())
			{
				card.TurnFaceUp(withAnimation);
				return true;
			}
			return false;
		}

		public bool TurnFaceDownLastCard()
		{
			Card card = GetLastCard();
			if((card != null) && (card.IsFaceUp()))
			{
				card.TurnFaceDown();
				return true;
			}
			return false;
		}

		public bool TurnFaceDownCardAt(int indexCard)
		{
			if (indexCard < cards.Count)
			{
				Card card = cards[indexCard];
					if((card != null) && (card.IsFaceUp()))
				{
					card.TurnFaceDown();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Blocked means not interactable. A face-down card that is still interactable while its
		/// view is not moving gets logged, because face-down cards are expected to be blocked.
		/// </summary>
		public List<Card> GetBlockedCards()
		{
			List<Card> toRet = new List<Card>();
			for(int i=0; i<cards.Count; i++)
			{
				if(!cards[i].IsInteractable)
				{
					toRet.Add(cards[i]);
				}
				else
				{
					if(cards[i].IsFaceDown() && !cards[i].hasViewInTransit)
					{
						UnityEngine.Debug.LogError("Found Card " + cards[i] + " faceDown but interactable == bug");
					}
				}
			}
			return toRet;
		}
		public List<Card> GetFaceDownCards()
		{
			List<Card> toRet = new List<Card>();
			for(int i=0; i<cards.Count; i++)
			{
				if(cards[i].IsFaceDown())
				{
					toRet.Add(cards[i]);
				}
			}
			return toRet;
		}
		public List<Card> GetCardsInTransit()
		{
			List<Card> toRet = new List<Card>();
			for(int i=0; i<cards.Count; i++)
			{
				if(cards[i].hasViewInTransit)
				{
					toRet.Add(cards[i]);
				}
			}
			return toRet;
		}
		
		public Card SearchCard(CardSuit suit, CardValue value)
		{
			if(cards.Count == 0)
				return null;
			// Searches from the top down, so the topmost match is returned.
			for(int i=cards.Count-1; i>=0; i--)
			{
				if((cards[i].Suit == suit)&&(cards[i].Value == value))
				{
					return cards[i];
				}
			}
			return null;
		}
		
		public void SetHighlight(PileHighlight highlighted)
		{
			// Foundations never take the highlighted state. Any other request publishes only when
			// the state actually changes.
			if ((pileType == CardPileType.Foundation) && (highlighted == PileHighlight.HIGHLIGHTED))
				return;
			
			if (_pileHighlight != highlighted)
			{
				pileHighlightChanged.oldValue = _pileHighlight;
				_pileHighlight = highlighted;
				pileHighlightChanged.newValue = _pileHighlight;
				pileBus.Publish(pileHighlightChanged);
			}
		}
		
		public bool IsHighlighted()
		{
			return _pileHighlight == PileHighlight.HIGHLIGHTED;
		}
		
		public override string ToString()
		{
			return "Card Pile Model "+ pileType + " has "+cards.Count+" cards and "+GetListOfVisibleCards().Count+" are visible";
		}
		public string LogCards()
		{
			string ret = pileType.ToString() + " ";
			for(int i=0; i<cards.Count; i++)
			{
				// Each card appends its value and suit text from CardDebug and then a comma, so
				// the string ends with a comma.
				ret += CardDebug.CardValueText[cards[i].Value]+CardDebug.CardSuitText[cards[i].Suit]+",";
			}
			return ret;
		}

		public byte GetFaceDownCardsCount()
		{
			return (byte)GetFaceDownCards().Count;
		}
		public byte GetBlockedCardsCount()
		{
			return (byte)GetBlockedCards().Count;
		}
		public byte GetIntransitCardsCount()
		{
			return (byte)GetCardsInTransit().Count;
		}

		public void SetInteractableToAll(bool newState)
		{
			foreach(Card c in cards)
			{
				// Cards flagged ignoreArrangeCardForMagicCard keep their current state.
				if(!c.ignoreArrangeCardForMagicCard)
					c.IsInteractable = newState;
			}
		}
		/// <summary>
		/// Walks down from the top and sets each card, but counts only cards whose view is not
		/// moving. With count 2 and the top card in transit, the top three cards are set. A count
		/// of 0 or less stops after setting the first non-moving card from the top.
		/// </summary>
		public void SetInteractableToLast(int count, bool newState)
		{
			int numberOfCards = 0;
			for(int i=cards.Count-1; i>=0; i--)
			{
				cards[i].IsInteractable = newState;
				if(!cards[i].hasViewInTransit)
				{
					numberOfCards ++;
					if(numberOfCards >= count)
						break;
				}
			}
		}
	}
}
